/*
 * Keeps a single registry of asset crates and serves asset requests from their Unity AssetBundles.
 * Startup scans the on-disk depot, registers the newest version of each crate and imports any
 * factory crate still missing. LoadAsset splits an asset URI into a crate key and an asset name,
 * falls back to a placeholder in the core crate when lookup fails, and hands the request to a
 * CrateBundle. A CrateBundle loads its bundle sync or async and queues requests until it arrives.
 * Imports decompress an archive off the main thread, check its CrateInfo against the factory
 * catalog and registered crates, move it into the depot and register it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using System.Collections.Generic;

using Google.Protobuf;
using UnityAsync;
using UnityEngine;

namespace DrabeTo.Crates
{

	public class CrateDepot
	{
		/// <summary>
		/// Set once by Startup; later Startup calls return before touching it.
		/// </summary>
		public static CrateDepot Instance;

		// Implicit, non-aliased usage of this URI is always mapped to a vanilla mono-colored icon
		public const string             kDefaultCrateIconURI = "sys/crate";

		// CrateDepot.GetCrates() iterators
		SuperTrieItr<AssetCrate>        _cratesItr;         // for GetCrates()

		/// <summary>
		/// Filled by registerCratesInDepot as AppDataPath/CrateDepot; every import destination must
		/// resolve inside this directory.
		/// </summary>
		string				            _crateDepotPath;

		public const string             kAppCoreCrate = "/beltelix.org/core.app.ui";

		// Known asset URIs
		public const string				kAssetMissing = "placeholder-missing"; // alt. subsistute for any missing asset
		public const string				kAssetFetching = "placeholder-fetching"; // alt. temp ui asset  URIs (just a mono-colored circle)

		// the latest factory revisions
		private CrateArchive			_factoryCatalog;
		/// <summary>
		/// Used both as the subdirectory under the factory path and under the app data path.
		/// </summary>
		public static readonly string	kCratesPath = "CrateDepot";
		// these crates are ensure a present at startup
		public static readonly string[] kFactoryCrateURIs = { CrateDepot.kAppCoreCrate, "/beltelix.org/environments-skies-spaces", "/beltelix.org/models-glyphs" };


		/// <summary>
		/// Order matters: registerCratesInDepot builds _factoryCatalog, which ShouldIgnoreCrate
		/// needs, and fills the registry that checkFactoryCrates inspects to decide what is
		/// missing. DownloadMgr.Startup runs on every call, even when the depot already exists.
		/// </summary>
		public static async Task Startup ()
		{
			DownloadMgr.Startup();

			if (Instance != null) {
				return;
			}
			
			// Assigned before the awaits, so a second Startup made while they are pending returns
			// at once with a depot that may still be filling.
			Instance = new CrateDepot();


			await Instance.registerCratesInDepot();

			await Instance.checkFactoryCrates();
		}

		public void Shutdown ()
		{
		}

		/// <summary>
		/// A null material leaves the camera untouched; otherwise a Skybox component is added if
		/// absent and the camera switches to skybox clearing.
		/// </summary>
		public void LoadAndApplySkybox (string assetURI, Camera camera)
		{
			AssetReq req = new AssetReq {
				RequestedURI = assetURI,
				ReqFlags = AssetFlags.IsSkybox,
				OnMaterial = (Material skyMaterial) => {
					if (skyMaterial != null) {
						var skybox = camera.GetComponent<Skybox>();
						if (skybox == null) {
							skybox = camera.gameObject.AddComponent<Skybox>();
						}
						skybox.material = skyMaterial;
						camera.clearFlags = CameraClearFlags.Skybox;
					}
				}
			};

			LoadAsset (ref req);
		}

		public void ApplyIconAsync (string assetURI, UnityEngine.UI.Image dstImage, float scaleWidthForHeight = 0.0f)
		{
			AssetReq req = new AssetReq {
				RequestedURI = assetURI,
				dstImg = dstImage,
				scaleWidthForHeight = scaleWidthForHeight,
				loadIcon = true
			};
			LoadAsset (ref req);
		}

		/// <summary>
		/// AssetReq is passed by ref, so whatever the synchronous load wrote into req.outImgSz is
		/// visible when it is returned here.
		/// </summary>
		public Vector2 ApplyIconSync (string assetURI, UnityEngine.UI.Image dstImage, float scaleWidthForHeight = 0.0f)
		{
			AssetReq req = new AssetReq {
				RequestedURI = assetURI,
				dstImg = dstImage,
				scaleWidthForHeight = scaleWidthForHeight,
				doSync = true,
				loadIcon = true
			};
			LoadAsset (ref req);

			return req.outImgSz;
		}

		public void LoadPrefab (string assetURI, PrefabCallback onPrefab)
		{
			AssetReq req = new AssetReq {
				RequestedURI = assetURI,
				OnPrefab = onPrefab
			};
			LoadAsset (ref req);
		}

		/// <summary>
		/// Example: "/beltelix.org/core.app.ui/placeholder-missing" gives crateURIStart 1,
		/// crateURIEnd 13, assetNameStart 25 and assetNameLen 45-25-1 = 19. The crate key is then
		/// "beltelix.org/core.app.ui" and the asset name is "placeholder-missing".
		/// </summary>
		public void LoadAsset (ref AssetReq req)
		{
			string assetURI = req.RequestedURI = Plan.Common.UIThemeLayer.RemapAssetURI (req.RequestedURI);

			int crateURIStart = 0;
			// The leading slash is optional and is excluded from the crate key.
			if (assetURI[0] == '/') {
				crateURIStart = 1;
			}

			int crateURIEnd = assetURI.IndexOf ('/', crateURIStart);
			// IndexOf returning -1 also fails here: for example, -1 - 1 = -2 is less than 2.
			if (crateURIEnd - crateURIStart < 2) {
				req.Fail ("invalid crate URI (missing crate domain)");
				return;
			}

			int assetNameStart = assetURI.IndexOf ('/', crateURIEnd + 1);
			if (assetNameStart < 0) {
				req.Fail ("invalid crate URI (missing crate name id)");
				return;
			}

			int assetNameLen = assetURI.Length - assetNameStart - 1;
			if (assetNameLen <= 0) {
				req.Fail ("missing crate asset name ID");
				return;
			}

			bool ftFound = false;

			// The crate key spans domain and crate name, such as "domain/name", without a trailing
			// slash.
			ReadOnlySpan<char> crateNameID = assetURI.AsSpan(crateURIStart, assetNameStart - crateURIStart);

			AssetCrate crate;
			GetCrate (crateNameID, out crate);

			if (crate == null) {
				Debug.LogWarning("crate not found: '" + crateNameID.ToString() + "'");
			} else {
				ReadOnlySpan<char> assetNameID = assetURI.AsSpan(assetURI.Length - assetNameLen, assetNameLen);
				if (crate.GetAssetByNameID (assetNameID, out req.CrateAsset)) {
					ftFound = true;
				} else {
					Debug.LogWarning("asset '" + assetNameID.ToString() + "' not found in crate " + crate.CrateURI);
				}
			}

			// Both a missing crate and a missing asset end here. crate is reassigned to the core
			// crate, so icon requests then use the core crate's icon bundle.
			if (!ftFound) {
				GetCrate (kAppCoreCrate, out crate);
				crate.GetAssetByNameID (kAssetMissing.AsSpan(), out req.CrateAsset);
			}

			// Icon requests go through the crate's icon bundle; all others go through the bundle
			// that owns the asset.
			if (req.LoadingIcon) {
				crate.IconBundle.LoadAsset (ref req);
			} else {
				req.CrateAsset.ParentBundle.LoadAsset (ref req);
			}

		}

		/// <summary>
		/// Lookups use the case-sensitive URI trie; the span overload lets LoadAsset look up a
		/// slice of the URI without building a substring.
		/// </summary>
		public bool GetCrate (string crateURI, out AssetCrate crate)
		{
			return _cratesByURI.TryGetValue (crateURI.AsSpan(), out crate);
		}

		public bool GetCrate (ReadOnlySpan<char> crateURI, out AssetCrate crate)
		{
			return _cratesByURI.TryGetValue (crateURI, out crate);
		}

		/// <summary>
		/// Walks the case-insensitive name trie through one iterator reused across calls. Results
		/// are appended and the caller's list is not cleared. Any scope other than All skips crates
		/// tagged "private".
		/// </summary>
		public void GetCrates (CrateScope scope, List<AssetCrate> ioCrateList)
		{
			if (_cratesItr == null) {
				_cratesItr = _cratesByName.NewIterator ();
			}
			_cratesItr.Reset ();

			while (_cratesItr.MoveNext ()) {
				AssetCrate crate = _cratesItr.Current;
				if (scope == CrateScope.All || !crate.HasTag("private")) {
					ioCrateList.Add (_cratesItr.Current);
				}
			}
		}

		
		/// <summary>
		/// Only clears the tracker's bundle dependency list; a null tracker or null list is
		/// ignored.
		/// </summary>
		public void OnAssetsReleased (AssetTracker assetTracker)
		{
			var bundleDepList = assetTracker?.BundleDepList;
			if (bundleDepList != null) {
				bundleDepList.Clear ();
			}
		}

		/// <summary>
		/// Returns true when the shipped factory version is an update to the candidate, or when an
		/// installed crate with the same URI exists and the candidate is not newer. A crate
		/// registered from a snapshot without files does not block the candidate. Requires
		/// _factoryCatalog, so it must not run before registerCratesInDepot.
		/// </summary>
		public bool ShouldIgnoreCrate (CrateInfo candidate)
		{
			CrateInfo factoryCrrateVer = _factoryCatalog.GetCrateInfo(candidate.CrateURI, "_");
			if (factoryCrrateVer != null && factoryCrrateVer.IsUpdateTo (candidate)) {
				return true; // factory crates are always the latest
			}
			
			AssetCrate alreadyRegistered; 
			if (_cratesByURI.TryGetValue (candidate.CrateURI, out alreadyRegistered) && alreadyRegistered.IsInstalled) {

				if (!candidate.IsUpdateTo (alreadyRegistered.Info)) {
					Debug.Log ("Ignoring crate " + candidate.CrateBuildURI + " (already using " + alreadyRegistered.Info.BuildID + ")");
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Decompression runs on a background context; execution returns to the Unity context
		/// before any depot state is touched. A result other than 1 yields a default report with
		/// Imported false and CrateInfo null.
		/// </summary>
		public async Task<ImportReport> ImportCrateFromFile (string crateFileToImport, ImportCrateOpts opts = null)
		{
			ImportReport report;

			using (var tmpDecompDir = new TempDir ()) {

				await Await.BackgroundSyncContext();

				string errMsg = null;
				int result = lzip.decompress_File (
					crateFileToImport,
					tmpDecompDir.Pathname,
					null, null, null, null
					);
				
				await Await.UnitySyncContext();

				if (result != 1) {
					errMsg = string.Format ("lzip.decompress error (result=${0})", result);
				}

				if (errMsg == null) {
					report = ImportCrateFromDir (tmpDecompDir.Pathname, opts);
				} else {
					report = new ImportReport ();
					Debug.LogWarning ("ImportCrateFromFile failed\n" + crateFileToImport + "\n" + errMsg);
				}
			}

			return report;
		}

		/// <summary>
		/// Shared instance; changing its fields changes every import that passes no options.
		/// </summary>
		public static readonly ImportCrateOpts kDefaultImportOpts = new ImportCrateOpts();
		public class ImportCrateOpts
		{
			public bool ForceOverwrite = false;
			public bool AutoLoad = true;
		}

		/// <summary>
		/// CrateInfo stays null when the info file could not be read or parsed. Ignored and
		/// Imported are then both false.
		/// </summary>
		public struct ImportReport
		{
			public CrateInfo	CrateInfo;
			public bool			Ignored;
			public bool			Imported;
		}

		/// <summary>
		/// Reads _CrateInfo.pb, checks it with ShouldIgnoreCrate, moves the directory to
		/// depot/CrateBuildURI, then optionally registers it. Every failure is logged and reported
		/// through the flags rather than thrown.
		/// </summary>
		private ImportReport ImportCrateFromDir (string crateDirToImport, ImportCrateOpts opts = null)
		{
			ImportReport report = new ImportReport();

			if (opts == null) {
				opts = kDefaultImportOpts;
			}

			// Only the macOS subdirectory of the import is read.
			string crateTagSourceDir = Paths.Join(crateDirToImport, "macOS");


            try {
				byte[] protoBuf = File.ReadAllBytes (crateTagSourceDir + "/_CrateInfo.pb");
				report.CrateInfo = CrateInfo.Parser.ParseFrom (protoBuf);

			} catch (Exception e) {
				Debug.LogWarning (e);
			}

			if (report.CrateInfo == null) {
				return report;
			}

			if (ShouldIgnoreCrate(report.CrateInfo)) {
				report.Ignored = true;
				return report;
			}

			string crateTagDestDir = null;
			try {
				CrateInfo crateTag = report.CrateInfo;

				// The build URI must split into exactly three segments, such as "pub/name/build";
				// "a/b" or "a/b/c/d" are rejected. "." and ".." segments are rejected too, and
				// IsWithinDir checks the joined path as well.
				string[] bldName = crateTag.CrateBuildURI.Split ('/');
				if (bldName.Length != 3) {
					throw new Exception("Crate import error: invalid CrateBuildURI '" + crateTag.CrateBuildURI + "'");
				}
				foreach (string part in bldName) {
					if (part == "." || part == "..") {
						throw new Exception("Crate import error: invalid CrateBuildURI '" + crateTag.CrateBuildURI + "'");
					}
				}

				crateTagDestDir = Paths.Join(_crateDepotPath, crateTag.CrateBuildURI);
				if (!IsWithinDir (_crateDepotPath, crateTagDestDir)) {
					throw new Exception("Crate import error: invalid CrateBuildURI '" + crateTag.CrateBuildURI + "'");
				}

				// An existing destination aborts the import unless ForceOverwrite is set, in which
				// case it is deleted first.
				if (Directory.Exists (crateTagDestDir)) {
					if (!opts.ForceOverwrite) {
						throw new Exception("Crate path " + crateTagDestDir + " already exists");
					}
					Directory.Delete (crateTagDestDir, true);
				}

				// Only the parent (publisher/name) is created, because Directory.Move needs the
				// final directory to be absent.
				Directory.CreateDirectory (Path.GetDirectoryName (crateTagDestDir));

				// On the same volume, this will effectively be a single file/folder rename op
				MoveDir (crateDirToImport, crateTagDestDir);
				report.Imported = true;
			}
			catch (Exception e) {
				Debug.LogWarning (e);
			}

			// If RegisterCrate returns null (ignored or bad manifest), Imported is reset to false
			// while the moved files remain in the depot.
			if (report.Imported && opts.AutoLoad) {
				// Now load the crate
				AssetCrate imported = RegisterCrate (crateTagDestDir);
				if (imported != null) {
					Debug.Log ("Imported Crate " + report.CrateInfo.CrateBuildURI);

					// The report then carries the manifest's Info rather than the one read from
					// _CrateInfo.pb.
					report.CrateInfo = imported.Info;

				} else {
					report.Imported = false;
				}
			}



			return report;
		}

		/// <summary>
		/// The base gets a trailing separator, so "/d/CrateDepotX/a" is not treated as inside
		/// "/d/CrateDepot". The comparison is ordinal and therefore case-sensitive.
		/// </summary>
		private static bool IsWithinDir (string baseDir, string path)
		{
			string basePath = Path.GetFullPath (baseDir).TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath (path);
			return fullPath.StartsWith (basePath, StringComparison.Ordinal);
		}

		/// <summary>
		/// Directory.Move throws IOException in cases such as a move across volumes; the fallback
		/// copies the tree and then deletes the source.
		/// </summary>
		public static void MoveDir (string srcDir, string dstDir)
		{
			try {
				Directory.Move (srcDir, dstDir);

			} catch (IOException) {
				CopyDir(srcDir, dstDir);
				Directory.Delete (srcDir, true);
			}
		}

		/// <summary>
		/// Recursive copy; File.Copy is called without overwrite, so an existing destination file
		/// throws.
		/// </summary>
		public static void CopyDir (string srcDir, string dstDir)
		{
			if (!Directory.Exists (dstDir)) {
				Directory.CreateDirectory (dstDir);
			}

			foreach (string file in Directory.GetFiles (srcDir)) {
				string fileName = Path.GetFileName (file);
				string destFile = Path.Combine (dstDir, fileName);
				File.Copy (file, destFile);
			}

			foreach (string dir in Directory.GetDirectories (srcDir)) {
				string slnFolderName = Path.GetFileName (dir);
				string destTarget = Path.Combine (dstDir, slnFolderName);
				CopyDir (dir, destTarget);
			}

		}

		/// <summary>
		/// Every crate gets the same temporary-cache directory. Returns false only when creating it
		/// throws.
		/// </summary>
		public bool SetupDownloadDir (CrateInfo info, out string downloadDir)
		{
			downloadDir = Paths.Join(Application.temporaryCachePath, "crate-downloads");

			bool setupGood = false;

			try {
				Directory.CreateDirectory (downloadDir);
				setupGood = true;
			} catch (Exception e) {
				Debug.LogError (string.Format ("CrateDepot SetupDownloadDir error: {0}", e));
			}

			return setupGood;
		}

		/// <summary>
		/// With a directory, the manifest there supplies the CrateInfo and replaces the argument.
		/// With null, an uninstalled crate (no files dir, no assets) is registered from the given
		/// info. Any exception is logged and yields null.
		/// </summary>
		public AssetCrate RegisterCrate (string crateDir, CrateInfo crateInfo = null)
		{
			AssetCrate newCrate = null;
			
			try {

				string crateFilesDir = null;
				CrateManifest manifest = null;
				
				if (crateDir != null) {
					crateFilesDir = crateDir + "/macOS";

					byte[] protoBuf = File.ReadAllBytes (crateFilesDir + "/_CrateManifest.pb");
					manifest = CrateManifest.Parser.ParseFrom (protoBuf);
					crateInfo = manifest.Info;
				}

				if (ShouldIgnoreCrate(crateInfo)) {
					return newCrate;
				}

				newCrate = new AssetCrate (crateInfo, crateFilesDir);
				if (manifest != null) {
					newCrate.applyCrateManifest (manifest);
				}
				
				// Overwrites any earlier crate stored under the same URI or name.
				_cratesByURI [newCrate.CrateURI] = newCrate;
                _cratesByName [newCrate.CrateName] = newCrate;
            
			} catch (Exception e) {
				Debug.LogWarning (e);
				newCrate = null;
			}

			return newCrate;
		}

        /// <summary>
        /// Unknown URIs are registered without files. Known crates get HasUpdate only when the
        /// candidate is newer than both the current info and any update already recorded: with
        /// current 1, pending 2 and candidate 3, the update becomes 3, while a candidate 2 changes
        /// nothing.
        /// </summary>
        public void RegisterCrates(CrateSnapshot snapshot)
        {
            StringBuilder sb = new StringBuilder(200);

			foreach (CrateInfo candidate in snapshot.Crates) {
				// if CrateBuildURI not found or found with different hash, mark as having update
				AssetCrate crate;
				bool shouldRegisterCrate = false;
				if (_cratesByURI.TryGetValue (candidate.CrateURI, out crate)) {
					if (candidate.IsUpdateTo (crate.Info) && (crate.HasUpdate == null || candidate.IsUpdateTo (crate.HasUpdate))) {
						shouldRegisterCrate = true; // crate already registered, this just an update
					}
				} else {
					// RegisterCrate may return null (ignored or failed); the check below then
					// skips setting the update.
					crate = RegisterCrate (null, candidate);
					shouldRegisterCrate = true;
				}

				if (shouldRegisterCrate && crate != null) {
					// The download URL is filled from the snapshot's template only for candidates
					// recorded as updates; one builder is reused across the loop.
					candidate.SetURLFromTemplate (snapshot.CrateURL, sb);
					crate.HasUpdate = candidate;
				}
			}
		}
		
		/// <summary>
		/// The factory catalog is built first and stays empty if the snapshot cannot be read. The
		/// depot layout is publisher/crate-name/version.
		/// </summary>
		private async Task  registerCratesInDepot ()
		{
			string factoryPath = App.GetFactoryPath (kCratesPath);
			var factorySnapshot = await ReadSnapshot (factoryPath);
			_factoryCatalog = new CrateArchive();
			if (factorySnapshot == null) {
				Debug.LogError("ReadSnapshot failed for '" + factoryPath + "'");
			} else {
				_factoryCatalog.ApplySnapshot(factorySnapshot);
			}

			_crateDepotPath = Paths.Join(App.Instance.AppDataPath, kCratesPath);
			Directory.CreateDirectory (_crateDepotPath);

			// one dir level: publishers
			foreach (string pubDir in Directory.GetDirectories (_crateDepotPath)) {
				// Two dir levels: crate name + versions
				foreach (string crateNameDir in Directory.GetDirectories (pubDir)) {

					// sort in desending order
					string[] versionsDir = Directory.GetDirectories (crateNameDir);
					// Sorts descending by string comparison, not by number: "9" is placed ahead of
					// "10".
					Array.Sort (versionsDir, delegate(string a, string b) {
						return b.CompareTo(a);
					});

					// Only register the most recent crate for now (and delete any others)
					bool hasRegisteredTopCrate = false;
					// The first version that registers is kept. Every other version directory is
					// deleted, including newer ones that failed to register.
					for (int i = 0; i < versionsDir.Length; i++) {
						if (!hasRegisteredTopCrate && RegisterCrate (versionsDir [i]) != null) {
							hasRegisteredTopCrate = true;
						} else {
							Directory.Delete (versionsDir [i], true);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Reads the factory snapshot again into a separate archive and imports each missing crate
		/// from its URL, one at a time. Import results are not checked.
		/// </summary>
		private async Task checkFactoryCrates ()
		{
			List<string> missingCrates = new List<string>();
			foreach (var crateURI in kFactoryCrateURIs) {
				AssetCrate crate;
				if (!GetCrate(crateURI, out crate)) {
					missingCrates.Add(crateURI);
				}
			}

			if (missingCrates.Count == 0) {
				return;
			}

			var factorySnapshot = await ReadSnapshot (App.GetFactoryPath (kCratesPath));
			if (factorySnapshot == null) {
				return;
			}

			var archive = new CrateArchive ();
			archive.ApplySnapshot (factorySnapshot);

			foreach (var crateURI in missingCrates) {
				CrateInfo crateInfo = archive.GetCrateInfo (crateURI, "_");
				if (crateInfo == null) {
					Debug.LogWarning("factory crate URI not found: '" + crateURI + "'");
				} else {
					await ImportCrateFromFile(crateInfo.URL);
				}
			}
		}
		

		/// <summary>
		/// Prefers _CrateSnapshot.pb and reads _CrateSnapshot.json only when the binary file yields
		/// no bytes. Both results go to ParseAndProcess.
		/// </summary>
		private static async Task<CrateSnapshot> ReadSnapshot(string path)
		{
			CrateSnapshot snapshot;
			string json = null, expMsg = null;
			byte[] protoBuf = null;

            if (json == null) {
                protoBuf = await App.ReadAllBytes (Paths.Join(path, "_CrateSnapshot.pb"), true);
            }

            if (protoBuf == null) {
			    json = await App.ReadAllText (Paths.Join(path, "_CrateSnapshot.json"), true);
            }
			snapshot = CrateSnapshot.ParseAndProcess (path, protoBuf, json);
			if (snapshot == null && expMsg != null) {
				Debug.LogWarning (expMsg);
			}

			return snapshot;
		}

		/// <summary>
		/// URI keys are case-sensitive, while the name trie below ignores case.
		/// </summary>
		private   SuperTrie<AssetCrate>		_cratesByURI = new SuperTrie<AssetCrate>(SuperTrieOpts.kCaseSensitiveNoCatalog, 255);
		private   SuperTrie<AssetCrate>		_cratesByName = new SuperTrie<AssetCrate>(SuperTrieOpts.kCaseInsensitiveStrings, 255);


	}



	/// <summary>
	/// Holds one registered crate: its CrateInfo, bundles, icon bundle, asset lookup by name ID and
	/// browsable asset tree. The lookup and tree exist only after applyCrateManifest.
	/// </summary>
	public class AssetCrate
	{
		/// <summary>
		/// Static counter; each constructed crate stamps the next value into its CrateInfo.InstID.
		/// </summary>
		static uint		_nextCrateInstID = 1;

		/// <summary>
		/// True only for crates registered from a directory; snapshot-only crates have a null files
		/// dir.
		/// </summary>
		public bool IsInstalled {
			get {
				return CrateFilesDir != null;
			}
		}

		public CrateInfo Info	{ 
			get {
				return _crateInfo;
			}
		}	// info used during registration (mix of imported and non-imported sources)

		public CrateBundle IconBundle {
			get {
				return _iconBundle;
			}
		}	

		public string CrateFilesDir { get; private set; } // non-null if installed
		public string CrateURI			{ get { return _crateInfo.CrateURI; } }
		public string PublisherID		{ get; private set; }
		public string CrateBuildURI		{ get; private set; }
		public string CrateName			{ get { return _crateInfo.CrateName; } }

		/// <summary>
		/// Replaced by the crate's own icon URI when applyCrateManifest finds the crate icon asset.
		/// </summary>
		public string IconURI        { get; private set; }  // crate-relative, holds a placeholder until crate is resolved and manifest is read



		public bool HasTag (string tag)
		{
			return _crateInfo.Tags.Contains(tag);
		}

		public AssetNode RootAssetNode {
			get { return _assetRoot; }
		}

		/// <summary>
		/// Newer CrateInfo known from a snapshot; null when none has been recorded by
		/// RegisterCrates.
		/// </summary>
		public CrateInfo HasUpdate;


		private CrateBundle		        _iconBundle;
		private List<CrateBundle>       _bundles;
		private CrateInfo		        _crateInfo;

		/// <summary>
		/// Null until a manifest is applied.
		/// </summary>
		private SuperTrie<CrateAsset>	_assetsByNameID;
		private AssetNode		        _assetRoot;

		public AssetCrate (CrateInfo crateInfo, string crateFilesDir)
		{
			IconURI = CrateDepot.kDefaultCrateIconURI;

			_crateInfo = crateInfo;
			_crateInfo.InstID = _nextCrateInstID++;
			CrateFilesDir = crateFilesDir;
			CrateBuildURI = _crateInfo.CrateBuildURI;
			PublisherID = _crateInfo.PublisherID;
		}

		/// <summary>
		/// Without a manifest, it logs, returns false and yields an empty CrateAsset. Callers such
		/// as LoadAsset log their own warning as well on a miss.
		/// </summary>
		public bool GetAssetByNameID (ReadOnlySpan<char> assetNameID, out CrateAsset asset)
		{
			bool ftFound = false;

			if (_assetsByNameID != null) {
				ftFound = _assetsByNameID.TryGetValue (assetNameID, out asset);
				if (!ftFound) {
					Debug.LogWarning("asset '" + assetNameID.ToString() + "' not found in crate " + CrateURI);
				}
			} else {
				Debug.LogWarning("assets for crate " + CrateURI + " are not currently loaded. Update this crate and/or restart PLAN.");
				asset = new CrateAsset();
			}

			return ftFound;
		}

		/// <summary>
		/// Indexes non-empty asset IDs from every bundle except the icon bundle. From the icon
		/// bundle, only the crate icon asset is indexed, and it also sets IconURI. Non-icon bundles
		/// each add a top node to the asset tree when BuildAssetRoot returns a non-null node. The
		/// root is named after the crate.
		/// </summary>
		internal void applyCrateManifest(CrateManifest manifest)
		{
			_assetsByNameID = new SuperTrie<CrateAsset>(SuperTrieOpts.kCaseSensitive);


			int nBundles = manifest.Bundles.Count;
			_bundles = new List<CrateBundle>(nBundles);
			List<AssetNode> topNodes = new List<AssetNode>(nBundles);

			for (int i = 0; i < nBundles; i++) {
				BundleManifest manifestBundle = manifest.Bundles[i];
				CrateBundle bundle = new CrateBundle (this, manifestBundle);

                bool isIconBundle = manifestBundle.BundleNameID == manifest.IconBundleName;

				foreach ( var asset in manifestBundle.Assets) {
					if (string.IsNullOrEmpty(asset.AssetID)) {
						continue;
					}

					bool doPutAssetTag = !isIconBundle;
					if (isIconBundle && asset.AssetID == CrateManifest.kCrateIconID) {
                        doPutAssetTag = true;
						IconURI = "/" + this.CrateURI + "/" + CrateManifest.kCrateIconID;
					}
				
					if (doPutAssetTag) {
						_assetsByNameID.Put(asset.AssetID, new CrateAsset(bundle, asset));
					}
				}

				_bundles.Add (bundle);

                if (isIconBundle) {
					_iconBundle = bundle;
                } else {
					AssetNode topNode = AssetNode.BuildAssetRoot(manifestBundle.BundleTitle, "/" + CrateURI, manifestBundle.Assets);
					if (!topNode.IsNull) {
						topNodes.Add(topNode);
					}
				}
			}
			

			_assetRoot = new AssetNode(CrateName, null, AssetFlags.NoFlags, topNodes.ToArray());

		}

		public string GetAssetBundlePathname(string bundleBuildname) {
			return CrateFilesDir + "/" + bundleBuildname + ".assetbundle";
		}

		/// <summary>
		/// Returns null when the crate has no _aux_files_ directory.
		/// </summary>
		public string GetAuxFilesRoot() {
			string root = CrateFilesDir + "/_aux_files_";
			if (!Directory.Exists (root)) {
				return null;
			}
			return root;
		}


	}

	/// <summary>
	/// Loads its Unity AssetBundle lazily on the first request and serves later requests from it.
	/// It also counts instantiated objects.
	/// </summary>
	public class CrateBundle
	{
		/// <summary>
		/// Non-null only while an async bundle load is in flight.
		/// </summary>
		private AssetBundleCreateRequest	_crateReq;
		private readonly AssetCrate			_parentCrate;
		private AssetBundle					_assetBundle;
		private int							_refsOutstanding = 0;
		private bool						_queuedForUnload = false;
		/// <summary>
		/// Requests that arrive during an async load; drained in FIFO order by onBundleLoaded.
		/// </summary>
		private Queue<AssetReq>				_pendingReqs;

		public bool LoadAllHint { get; private set; }
		public string BundleTitle { get; private set; }
		public string BundleNameID { get; private set; }
		public AssetCrate ParentCrate { get { return _parentCrate;  } }

		private string _bundleName;

		public CrateBundle (AssetCrate parentCrate, BundleManifest manifest)
		{
			_parentCrate = parentCrate;

			BundleTitle = manifest.BundleTitle;
			BundleNameID = manifest.BundleNameID;
			LoadAllHint = manifest.LoadAllHint;
		}


		/// <summary>
		/// Three states: bundle loaded, load directly; no load started, load synchronously when the
		/// request is sync or LoadAllHint is set, otherwise start an async load and queue; load in
		/// flight, a sync request takes the bundle from the pending request at once, while async
		/// ones join the queue.
		/// </summary>
		internal string LoadAsset (ref AssetReq req)
		{
			if (_assetBundle == null) {

				if (_crateReq == null) {
					string bundlePathname = _parentCrate.GetAssetBundlePathname (this.BundleNameID);


					bool loadBundleSync = req.doSync || LoadAllHint;
					if (loadBundleSync) {

						var bundle = AssetBundle.LoadFromFile (bundlePathname);

						onBundleLoaded(bundle);
                        loadAsset (ref req);


					} else {
						_crateReq = AssetBundle.LoadFromFileAsync (bundlePathname);
						_pendingReqs = new Queue<AssetReq> ();
						_pendingReqs.Enqueue (req);

						// Only the completion callback drains the queued requests.
						_crateReq.completed += delegate (AsyncOperation op) {
                            if (op.isDone) {
                                var bundle = op as AssetBundleCreateRequest;
								onBundleLoaded(bundle.assetBundle);
							}
						};
					}
				} else if (req.doSync) {
					onBundleLoaded (_crateReq.assetBundle);
					loadAsset (ref req);
				} else {
					_pendingReqs.Enqueue (req);
				}
			} else {
				loadAsset (ref req);
			}
                
            return null;
        }

		/// <summary>
		/// Clears the in-flight marker, stores the bundle and serves queued requests in order. On a
		/// null bundle, the warning is logged and queued requests stay unserved.
		/// </summary>
		void onBundleLoaded(AssetBundle bundle)
		{
			_crateReq = null;
			_assetBundle = bundle;

			if (_assetBundle != null) {

				if (_pendingReqs != null) {

					while (_pendingReqs.Count > 0) {
						AssetReq req = _pendingReqs.Dequeue ();
						loadAsset (ref req);
					}
					_pendingReqs.Clear ();
					_pendingReqs = null;
				}

			} else {
				Debug.LogWarning ("AssetBundle '" + BundleTitle + "' (" + BundleNameID + ") failed to load");

			}
		}

		/// <summary>
		/// Sync loads pick the typed call by ExpectingSprite, then ExpectingMaterial, and report
		/// through the matching callback. Async loads pick the typed call the same way but always
		/// report through OnAsset.
		/// </summary>
		string loadAsset (ref AssetReq req)
        {
			if (_assetBundle == null) {
				return "AssetBundle failed to load";
			}

			string assetNameID = req.CrateAsset.AssetID;
			if (req.doSync) {

				if (req.ExpectingSprite) {
					Sprite assetSprite = _assetBundle.LoadAsset<Sprite> (assetNameID);
					req.OnSprite (assetSprite);

				} else if (req.ExpectingMaterial) {
					Material assetMat = _assetBundle.LoadAsset<Material> (assetNameID);
					req.OnMaterial (assetMat);

                } else {
                    UnityEngine.Object asset = _assetBundle.LoadAsset(assetNameID);
					req.OnAsset (asset);
				}

			} else { // doAsync
				AssetBundleRequest unityReq;
				if (req.ExpectingSprite) {
					unityReq = _assetBundle.LoadAssetAsync<Sprite> (assetNameID);
				} else if (req.ExpectingMaterial) {
					unityReq = _assetBundle.LoadAssetAsync<Material> (assetNameID);
                } else {
                    unityReq = _assetBundle.LoadAssetAsync(assetNameID);
				}

				if (unityReq != null) {
					// A ref parameter cannot be captured by a lambda in C#, so the request is
					// copied into a local first.
					var srcReq = req;
					unityReq.completed += delegate (AsyncOperation op) {
						// HACK: completed is calling this twice
						if (op.progress >= 1.0f && op.isDone) {
							var bundleReq = op as AssetBundleRequest;
							srcReq.OnAsset (bundleReq.asset);
						}
					};
				}
			}

			return null;
		}

		/// <summary>
		/// Unload(true) also destroys objects loaded from the bundle; clearing the field makes the
		/// next LoadAsset reload it from disk.
		/// </summary>
		public void UnloadAllAssets ()
        {
            _assetBundle?.Unload(true);
            _assetBundle = null;
		}

		/// <summary>
		/// Needs the bundle already loaded. Each successful instantiation adds one outstanding ref.
		/// The name is copied so the instance lacks Unity's "(Clone)" suffix. Returns null when no
		/// GameObject has that name.
		/// </summary>
		public Transform InstantiateByName (string assetName, Transform parent)
		{
			GameObject goInst = null;
			GameObject asset = _assetBundle.LoadAsset<GameObject> (assetName);
			if (asset) {
				goInst = UnityEngine.Object.Instantiate (asset, parent, false);
				goInst.name = asset.name;
				_refsOutstanding++;
			}

			return goInst?.transform;
		}

		/// <summary>
		/// Balances the count taken in InstantiateByName.
		/// </summary>
		public void OnAssetsReleased(int refsReleased) {
			_refsOutstanding -= refsReleased;
		}

		/// <summary>
		/// Only marks the bundle for unloading when it is loaded and no refs are outstanding;
		/// nothing here clears the mark or unloads.
		/// </summary>
		public void PutAway()
		{
			if (_refsOutstanding == 0 && _assetBundle != null) {
				if (!_queuedForUnload) {
					_queuedForUnload = true;
				}
			}
		}


	}
}
