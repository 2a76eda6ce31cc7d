/*
 * Visor actor that supplies the System root menu. The menu is built on first request and the same
 * instance is returned every time after. Its entries open the status panel, a settings menu, a
 * channels menu that is rebuilt each time it is shown, an optional website link and shutdown. The
 * actor also records a seats directory under persistent data and can open a file dialog for .plan
 * seed files.
 */
using UnityEngine;
using DrabeTo;
using System;

namespace Plan
{
using Cmdr;
using Common;

public class SysMenu : VisorActor
{
	/// <summary>
	/// The actor's id, menu provider, affinity and seat directory are all assigned before
	/// base.Awake is called.
	/// </summary>
	protected override void Awake()
	{
		ActorAssetID   = "sys/sys";
		GetRootMenu    = () =>
		{
			if (_singletonMenu == null) {
				_singletonMenu = newSysRootMenu();
			}
			return _singletonMenu;
		};
		SelfAffinity   = CmdrDispatch.kInterchangable;

		_hostSeatDir   = Application.persistentDataPath + "/seats/";
		base.Awake();
	}

	void Start()
	{
	}

	// Singleton instance for the main menu
	private CmdrRoot _singletonMenu;

	private CmdrRoot newSysRootMenu()
	{
		var r = new CmdrRoot();
		r.Title = "System";

		r.AddItem("System Status", "sys/status-panel").BindInvoke((ref CmdrEvent evt) => {
			SRDebug.Instance.ShowDebugPanel(true);
		});

		// Setting Store to App.Settings makes the listed settings items and the skybox text edit
		// read and write that store.
		r.AddMenu("Settings", "sys/settings", (ref CmdrEvent evt) => {
			CmdrItem settings = evt.Item;
			settings.Store = DrabeTo.App.Settings;

			// Add items from settings plo
			settings.AddItems("menus/ui_settings");

			// Add additional custom text edit cells
			CmdrTextEdit.AddToMenu(settings, "Default Skybox", "ch/space/skybox/default", App.Settings).IconID = "sys/skybox";
		});

		// Rebuilt on each presentation. Its two text edits change the "Home Space" and "Shared
		// Space" settings keys, which SysPanel uses to open channels.
		r.AddMenu("Channels", "sys/connection", CmdrItemFlags.RegenOnPresent, (ref CmdrEvent evt) => {
			// Settings menu ref
			CmdrItem settings = evt.Item;

			// Add buttons for "special channels starting with AppSession.Vars.Home or Shared"
			CmdrTextEdit.AddToMenu(settings, "Home Channel", "Home Space", App.Settings);
			CmdrTextEdit.AddToMenu(settings, "Shared Channel", "Shared Space", App.Settings);
		});


		// About menu
		{
			// The website item is added only when a home URL is configured. The URL is captured
			// once, when the menu is built.
			string aboutURL = DrabeTo.App.Vars.AppHomeURL;
			if (!string.IsNullOrEmpty(aboutURL)) {
				r.AddItem("PLAN Website", "sys/app", CellTypeID.StdCell, aboutURL).BindInvoke((ref CmdrEvent evt) => AppSession.OpenURL(aboutURL));
			}
		}

		r.AddItem("Shutdown", "sys/shutdown").BindInvoke((ref CmdrEvent evt) => {
			AppSession.Instance.InitiateShutdown();
		});

		return r;
	}

	private string _hostSeatDir;

	public void CreateNewSeat()
	{
		FSBrowser selFilter = new FSBrowser();
		// The dialog offers files with the ".plan" extension.
		selFilter.AddFilter("PLAN Member Seed", ".plan", true);

		Action<string, byte[]> loadedSeedAction = (seedURI, seedBuf) => {};

		selFilter.StartLoadDialog(loadedSeedAction, null, "Select PLAN Seed", "Open");
	}

	private const string kCurSeatID = "sys/cur_seat_id";
}

} // namespace
