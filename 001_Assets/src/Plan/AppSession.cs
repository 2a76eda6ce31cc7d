using System.Collections.Generic;
using DrabeTo;
using DrabeTo.Crates;
using DrabeTo.Repo;
using Plan.Glyph;
using UnityEngine;

namespace Plan
{
	/// <summary>
	/// The app's start: the scene holds one. It starts the app's services, ticks them each frame and shuts them down on quit.
	/// </summary>
	public class AppSession : MonoBehaviour
	{
		public const string kAppDomainName = "plan-systems.org";

		public static AppSession Instance { get; private set; }

		/// <summary>The visors (desktops of docked panels) in the scene; each adds itself as it wakes.</summary>
		public static readonly List<Visor> Visors = new List<Visor>();

		/// <summary>The channel adapters (Talk, Notes, Sheets, Space) by name and by channel type.</summary>
		public static ChAdapterRegistry CARegistry { get; private set; }

		/// <summary>The session with the repo server named by the "repo/grpc-host" setting, once connected.</summary>
		public RepoSession RepoSess { get; private set; }

		async void Awake()
		{
			Instance = this;
			CARegistry = new ChAdapterRegistry();
			CARegistry.RegisterAdapters();
			DownloadMgr.Startup();
			await App.Startup(new AppParams { AppDomainName = kAppDomainName });
			App.Settings.SetDefault("Home Space", kAppDomainName + "/home-space");
			App.Settings.SetDefault(NodeSpace.kNewLocationGlyph, "/beltelix.org/models-glyphs/glyphs/ring");
			App.Settings.SetDefault("ch/space/skybox/default", "/beltelix.org/environments-skies-spaces/sky-blank");
			await CrateDepot.Startup();
			var repoSess = new RepoSession { GrpcHostAddr = App.Settings.GetStr("repo/grpc-host") };
			await repoSess.AutoConnect();
			RepoSess = repoSess;
		}

		void Update()
		{
			Runtime.Instance.Tick(Time.deltaTime);
		}

		IGlyphRenderer		_glyphRenderer;
		CPURasterizer		_glyphRasterizer;

		/// <summary>
		/// A glyph picture generated from seed bytes (e.g. a channel's ID): the same seed gives the same pixels.
		/// vp sets the picture's size and extent (null: the default viewport).
		/// </summary>
		public Texture2D GenerateGlyph(byte[] seed, GlyphViewport vp)
		{
			if (_glyphRenderer == null) {
				_glyphRenderer = ScriptableObject.CreateInstance<HexDot>();
				_glyphRenderer.SetupRenderer(new MersenneTwister());
				_glyphRasterizer = new CPURasterizer();
			}
			_glyphRenderer.ResetSeed(seed);
			_glyphRasterizer.ResetViewport(vp ?? new GlyphViewport());
			_glyphRenderer.ExportGlyph(0f, _glyphRasterizer.ResetGlyphPts());
			return _glyphRasterizer.RasterizeToTex();
		}

		/// <summary>Opens a deep link as its channel, any other URL in a web browser panel.</summary>
		public static void OpenURL(string url)
		{
			if (!TryOpenDeepLink(url))
				Visors[0].OpenWebURL(url);
		}

		/// <summary>If url is a deep link (plan://..., or https://HostDomain/link/...), opens its channel.</summary>
		public static bool TryOpenDeepLink(string url)
		{
			string chURI = App.UnwrapDeepLink(url);
			if (chURI == null)
				return false;
			Instance.OpenChannel(chURI);
			return true;
		}

		/// <summary>Opens the channel whose URI the setting holds (e.g. "Home Space").</summary>
		public void OpenChFromSettingsKey(string settingsKey)
		{
			string chURI = App.Settings.GetStr(settingsKey);
			if (string.IsNullOrEmpty(chURI))
				Debug.LogWarning("no channel is set for '" + settingsKey + "'");
			else
				OpenChannel(chURI);
		}

		/// <summary>
		/// Opens a channel into a panel: its index entry is read, then the adapter for its type is put in a new panel of
		/// the first visor, bound to the channel, and started (a frame later, once its views have started).
		/// </summary>
		public void OpenChannel(string chURI)
		{
			if (RepoSess == null) {
				Debug.LogWarning("can't open channel " + chURI + ": not connected");
				return;
			}
			new ChRoot().Reset(RepoSess, chURI, (chRoot, err) => {
				string chTypeID = chRoot.IndexNode?.TypeID;
				ChAdapterInfo info = err == null ? CARegistry.GetAdapterForChTypeID(chTypeID) : null;
				if (info == null) {
					Debug.LogWarning("can't open channel " + chURI + ": " + (err != null ? err.Code + " " + err.Msg : "no adapter for type '" + chTypeID + "'"));
					return;
				}
				Visors[0].AddPanel(panel => {
					ChAdapter ca = info.InstantiateCA(null);
					ca.BindToChRoot(chRoot);
					panel.Content = ca;
					panel.Tab.Text = ca.ChannelName;
					Runtime.EnqueueAction(ca.OnChannelStart);
				});
			});
		}

		/// <summary>The asset URI of a channel type's glyph, e.g. "plan/ch/talk" → "/beltelix.org/core.app.ui/plan-ch-talk".</summary>
		public static string FormChGlyphURI(string chTypeID)
		{
			return CrateDepot.kAppCoreCrate + "/" + chTypeID.Replace('/', '-');
		}

		public void InitiateShutdown()
		{
			Application.Quit();
		}

		void OnDestroy()
		{
			Visors.Clear();
		}

		void OnApplicationQuit()
		{
			Runtime.Instance.Shutdown();	// App flushes its settings as its timer is removed
			CrateDepot.Instance?.Shutdown();
			DownloadMgr.Shutdown();
			RepoSess?.ShutdownAsync();
		}
	}
}
