/*
 * Content panel that lists every crate known to the depot, one CrateCell per crate. When the panel
 * is added, it names the tab, supplies the tab's menu, builds the list and requests a remote crate
 * snapshot. A successful fetch registers the snapshot's crates with the depot, rebuilds the list
 * and stores the check time in settings. The menu's local import runs a multi-select file dialog
 * and appends one result item per chosen file to that menu entry.
 */
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DrabeTo;
using DrabeTo.Crates;

namespace Plan
{
using Cmdr;

/// <summary>
/// Crate manager lists crates supported (some may not be installed). Installation of a crate
/// is handled by the platform owner:
/// - for the current Mac App Store build, the embedded crates are already installed
/// </summary>
public class CrateMgr : ContentRect
{
	[SerializeField] ScrollRect	_scroller;
	[SerializeField] CrateCell	_cellPrototype;

	HashSet<uint>            _crateInDepot;

	private CrateSnapshot    _latestSnapshot;

	public override void OnAddedToPanel()
	{
		base.OnAddedToPanel();
		ParentPanel.Tab.Text = "Crate Manager";
		ParentPanel.Tab.VisorActor.ActorAssetID  = "sys/crate";
		ParentPanel.Tab.VisorActor.GetRootMenu   = GetCrateMgrMenu;

		repopulateScroller();
		ReloadLatestSnapshot();
	}

	public CmdrRoot GetCrateMgrMenu()
	{
		CmdrRoot root = new CmdrRoot() {
			Title = "Crate Manager"
		};
		root.AddMenu("Import Crate Locally",
			"sys/crate",
			CmdrItemFlags.RegenOnPresent,
			(ref CmdrEvent evt) =>
			{
				CmdrItem resultMenu = evt.Item;

				// Import a crate using a file selector
				var selFilter = new FSBrowser();
				
				// macOS app specific rule
				string suffix = ".macOS.crate";
				// Only file names ending in ".macOS.crate" are offered for selection.
				bool filter(string path, string filename) { return filename.EndsWith(suffix); }
				selFilter.AddFilter("Crates", filter);

				FSBrowser.SelectOpts selOpts = new FSBrowser.SelectOpts() {
					Prompt      = "Import Crate(s)",
					MultiSelect = true,
					SelectVerb  = "Import",
				};
                selFilter.StartSelectDialog(selOpts, (string[] URIs, string error) =>
				{
					// The error argument is not used. importCrates returns at once when URIs is
					// null.
					importCrates(URIs, resultMenu);
				});
			});

		return root;
	}

	/// <summary>
	/// Files are imported one at a time, each awaited before the next. On success the item uses the
	/// depot's record for the crate. On failure it falls back to the report's name, or the raw URI
	/// when there is no CrateInfo, with a failure icon. For example, a null CrateInfo gives the URI
	/// as title and an empty subtitle. The menu regen is queued once, after all files.
	/// </summary>
	private static async void importCrates(string[] URIs, CmdrItem resultMenu)
	{
		if (URIs == null) {
			return;
		}
		foreach (string URI in URIs) {
			var report = await CrateDepot.Instance.ImportCrateFromFile(URI);
			bool imported = report.Imported;
			CrateInfo crateInfo = report.CrateInfo;
			if (imported && CrateDepot.Instance.GetCrate(crateInfo.CrateURI, out AssetCrate ac)) {
				resultMenu.AddItem(ac.CrateName, ac.IconURI, CellTypeID.StdCell, ac.CrateBuildURI + "\nImport successful");
			}
			else {
				string subtitle = crateInfo?.CrateBuildURI;
				subtitle = string.IsNullOrEmpty(subtitle) ? "" : subtitle + "\nImport failed";
				resultMenu.AddItem(crateInfo?.CrateName ?? URI, "sys/result/failure", CellTypeID.StdCell, subtitle);
			}
		}
		resultMenu.Ctx.QueueRegen();
	}

	public override void OnRemovingFromPanel()
	{
	}

	// Cells are based on _cellPrototype
	private void repopulateScroller()
	{
		// Old cells are removed first, so repeated calls never duplicate entries.
		_scroller.content.transform.DestroyChildren();

		List<AssetCrate> crates = new List<AssetCrate>();
		CrateDepot.Instance.GetCrates(CrateScope.All, crates);

		foreach (var crate in crates) {
			var c = GameObject.Instantiate<CrateCell>(_cellPrototype, _scroller.content, false);
			c.AssignCrate(crate);
		}
	}

	private List<string> _downloadQueue = new List<string>();

	private UnityWebRequest _getLatest;
	const string kLatestSnaphot = "latest.CrateSnapshot.json";

	/// <summary>
	/// Reload the latest crate snapshot if an update is available.
	/// </summary>
	public void ReloadLatestSnapshot()
	{
		string latestCrateSnapshotUrl = App.Vars.CrateSnapshotURL;
		// A non-null _getLatest marks a request already in flight. An empty snapshot URL turns the
		// check off.
		if (_getLatest != null || string.IsNullOrEmpty(latestCrateSnapshotUrl)) {
			return;
		}
		_getLatest = UnityWebRequest.Get(latestCrateSnapshotUrl);

		// Parse or registration errors are logged as warnings and leave the list unchanged. In
		// every case the request is disposed and cleared, so a later call can fetch again.
		_getLatest.SendWebRequest().completed += (o) => {
			if (o.isDone) {
				if (_getLatest.result == UnityWebRequest.Result.Success) {
					try{
						string jsonStr = _getLatest.downloadHandler.text;
						var cs = CrateSnapshot.Parser.ParseJson(jsonStr);
						CrateDepot.Instance.RegisterCrates(cs);
						repopulateScroller();
						// Stash the fact that we've successfully checked for updates
						long utcNow = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
						// Stored as Unix seconds in text form, and written only after a successful
						// registration.
						App.Settings.PutStr("app-crate-check", utcNow.ToString());
					} catch (System.Exception e) {
						Debug.LogWarning(e);
					}
				}

				_getLatest.Dispose();
				_getLatest = null;
			}
		};
	}
}

} // namespace
