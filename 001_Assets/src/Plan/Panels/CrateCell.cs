/*
 * Shows one crate's icon, name, publisher and build, and lets the user download and install an
 * available update. AssignCrate stores the crate and calls regen, which fills the text fields and
 * then calls updateVisState to choose between the action button and the progress ring. The action
 * button starts a Download into a directory that the depot reserves. Each status event updates the
 * message and progress disc until the download finishes; finish then imports the file, deletes it,
 * fetches the crate's current record from the depot and calls regen again. Destroying the cell
 * while a download is running aborts it.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shapes;
using DrabeTo;
using DrabeTo.Crates;

namespace Plan
{
using Common;

/// <summary>
/// Visualization for a single Crate
/// </summary>
public class CrateCell : MonoBehaviour
{
	private AssetCrate					_crate;
	private Download					_download;

	[SerializeField] Image				_crateIcon;
	[SerializeField] TextMeshProUGUI	_Title;
	[SerializeField] TextMeshProUGUI	_Subtitle;
	[SerializeField] TextMeshProUGUI	_Desc;
	[SerializeField] Button				_ActionBtn;
	[SerializeField] TextMeshProUGUI	_StatusMsg;
	[SerializeField] Disc				_Progress;
	private static readonly StringBuilder _str = new StringBuilder();

	/// <summary>
	/// Icon tint for crates that are not installed: white at 0.55 alpha, so the icon shows dimmed.
	/// </summary>
	private static readonly Color _notInstalledColor = new Color(1, 1, 1, 0.55f);

	void Awake()
	{
		_ActionBtn.onClick.AddListener(onActionButton);
	}

	public void AssignCrate(AssetCrate crate)
	{
		_crate = crate;
		regen();
	}

	/// <summary>
	/// _download is non-null only while a transfer is in flight, because finish clears it. A cell
	/// destroyed mid-transfer therefore aborts the download and stops listening to it.
	/// </summary>
	private void OnDestroy()
	{
		if (_download != null) {
			_download.Abort();
			_download.OnStatusUpdate -= onStatusUpdate;
		}
	}

	private CrateMgr CrateMgr
	{
		get { return GetComponentInParent<CrateMgr>(); }
	}

	/// <summary>
	/// A null crate makes the cell remove itself rather than show stale data.
	/// </summary>
	private void regen()
	{
		if (_crate != null) {
			CrateInfo info       = _crate.Info;
			CrateInfo hasUpdate  = _crate.HasUpdate;

			// Refreshed, so visible
			gameObject.SetActive(true);
			UITheme.Instance.ApplySprite(_crate.IconURI, _crateIcon);
			_crateIcon.color = _crate.IsInstalled ? Color.white : _notInstalledColor;

			_Title.text        = _crate.CrateName;
			_str.Clear();
			_Subtitle.text     = info.PublisherName + " (" + _crate.PublisherID + ")";
			_str.Clear();
			if (_crate.IsInstalled) {
				if (hasUpdate != null) {
					_Desc.text = info.BuildID + "  (Update: " + hasUpdate.BuildID + ")";
				}
				else {
					_Desc.text = info.BuildID ?? "";
				}
			}
			else {
				_Desc.text = "<i>Not installed</i>";
			}

			updateVisState();
		}
		else {
			GameObject.Destroy(gameObject);
		}
	}

	private void onActionButton()
	{
		string crateURL = _crate?.HasUpdate.URL;

		// A second click while a download is running does nothing, because _download is already
		// set.
		if (crateURL.Length > 0 && _download == null) {
			// Reserve an empty dst filespace for the recevied download
			string dstDir;
			if (CrateDepot.Instance.SetupDownloadDir(_crate.HasUpdate, out dstDir)) {
				_download = new Download(crateURL);
				_download.OnStatusUpdate += onStatusUpdate;
				_download.DstDir = dstDir;
				_download.AddToQueue();
				updateVisState();
			}
			else {
				_StatusMsg.text = "File system error";
			}
		}
	}

	private void updateVisState()
	{
		bool isDownloading = _download != null;
		// The button is hidden while downloading, even when an update exists, so only one download
		// per cell can be started.
		bool hasUpdate     = _crate.HasUpdate != null && ! isDownloading;

		_ActionBtn.gameObject.SetActive(hasUpdate);
		if (hasUpdate) {
			_ActionBtn.GetComponentInChildren<TextMeshProUGUI>().text = _crate.IsInstalled ? "UPDATE" : "GET";
		}
		_Progress.transform.parent.gameObject.SetActive(isDownloading);
	}

	private void onStatusUpdate(Download download)
	{
		// Events from any download other than the current one are dropped, including events that
		// arrive after finish has cleared _download.
		if (_download == null || download != _download) {
			return;
		}

		string status = download.StatusMsg;
		if (download.Status == DownloadStatus.Completed) {
			status             = "Unpacking";
		}
		_StatusMsg.text        = status;
		// The end angle falls linearly with progress, from 0.25 of k2PI at progress 0 to -0.75 of
		// k2PI at progress 1, so the arc sweeps one k2PI.
		_Progress.AngRadiansEnd= PlanMath.k2PI * (0.25f - download.Progress); 
	
		if (download.IsFinished) {
			finish();
		}
	}

	/// <summary>
	/// _download is cleared before the first await, so status events and OnDestroy stop treating
	/// the transfer as active. The file is imported only on Completed. It is then deleted whether
	/// or not the import succeeded, and any delete error is ignored.
	/// </summary>
	private async void finish()
	{
		Download download = _download;

		if (download == null || _crate == null) {
			return;
		}
		_download = null;

		// Stash result
		if (download.Status == DownloadStatus.Completed) {
			CrateDepot.ImportReport r = await CrateDepot.Instance.ImportCrateFromFile(download.DstPathname);
			if (r.Imported) {
				_StatusMsg.text = null;
			}
			else {
				_StatusMsg.text = "Import Error";
			}
			try {
				System.IO.File.Delete(download.DstPathname);
			} catch {}
		}
		download.Dispose();

		// The crate is looked up again by URI so that regen shows the depot's current install and
		// update state.
		CrateDepot.Instance.GetCrate(_crate.CrateURI, out _crate);
		regen();
	}
}

} // namespace
