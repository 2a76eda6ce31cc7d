using DrabeTo;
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

		async void Awake()
		{
			Instance = this;
			DownloadMgr.Startup();
			await App.Startup(new AppParams { AppDomainName = kAppDomainName });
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

		void OnApplicationQuit()
		{
			Runtime.Instance.Shutdown();	// App flushes its settings as its timer is removed
			DownloadMgr.Shutdown();
		}
	}
}
