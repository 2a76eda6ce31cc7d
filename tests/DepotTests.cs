/*
 * Drives the crate depot through the Main scene. It checks that factory crates are imported on
 * first start, that only the newest build is kept on restart, and that a crate file imports. It
 * also loads prefabs, icons and skyboxes by asset URI, gives unknown assets a placeholder and
 * refuses a crate URI containing "..". Start loads Main and waits until the depot exists with the
 * factory crates installed, so tests call it before any depot method. Helpers build a crate zip in
 * the layout the depot reads and turn callbacks and tasks into waits by pumping frames with
 * RunUntil.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DrabeTo.Crates;
using Google.Protobuf;
using Plan;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class DepotTests
	{
		// Loads the main view and runs frames until AppSession's depot has the factory crates installed
		internal static CrateDepot Start(TestPlayer p)
		{
			p.Load("Main");
			// Waits for both the instance and every factory crate URI to report installed.
			p.RunUntil(() => CrateDepot.Instance != null && CrateDepot.kFactoryCrateURIs.All(uri => CrateDepot.Instance.GetCrate(uri, out var c) && c.IsInstalled));
			return CrateDepot.Instance;
		}

		// A crate file as a publisher makes it: its info, its manifest and one bundle holding the view "box"
		internal static string MakeCrate(string dir, string crateURI, string crateName = "Things")
		{
			var info = new CrateInfo { CrateURI = crateURI, CrateName = crateName, PublisherName = "Test", BuildID = "2022.01" };
			// One bundle, "things", holds a single asset "box" flagged as placeable; the same info
			// object goes into the manifest and the info entry.
			var manifest = new CrateManifest { Info = info, Bundles = { new BundleManifest { BundleTitle = "Things", BundleNameID = "things",
				Assets = { new AssetEntry { AssetID = "box", Flags = (uint)AssetFlags.IsPlaceable } } } } };
			var bundle = new MemoryStream();
			// The inner zip keeps its MemoryStream open, so ToArray can read it after the archive
			// is disposed and has written its end records.
			using (var b = new ZipArchive(bundle, ZipArchiveMode.Create, true)) put(b, "box.prefab", Encoding.UTF8.GetBytes("{\"name\":\"box\"}"));
			// The file name is fixed whatever the URI, so callers needing two crates use separate
			// directories.
			string path = Path.Combine(dir, "things.macOS.crate");
			using (var zip = ZipFile.Open(path, ZipArchiveMode.Create)) {
				// Every entry sits under "macOS/": the info, the manifest, and the bundle named by
				// its BundleNameID plus ".assetbundle".
				put(zip, "macOS/_CrateInfo.pb", info.ToByteArray());
				put(zip, "macOS/_CrateManifest.pb", manifest.ToByteArray());
				put(zip, "macOS/things.assetbundle", bundle.ToArray());
			}
			return path;
		}

		static void put(ZipArchive zip, string name, byte[] bytes) { using var s = zip.CreateEntry(name).Open(); s.Write(bytes); }

		/// <summary>
		/// Frames are pumped until the task completes, so reading Result does not block the frame
		/// loop.
		/// </summary>
		static T Wait<T>(TestPlayer p, Task<T> task) { p.RunUntil(() => task.IsCompleted); return task.Result; }

		internal static Transform LoadPrefab(TestPlayer p, string assetURI, Action<AssetReq> onReq = null)
		{
			Transform prefab = null;
			// The callback runs on a later frame; RunUntil keeps pumping until it has set the
			// prefab.
			CrateDepot.Instance.LoadPrefab(assetURI, (t, req) => { prefab = t; onReq?.Invoke(req); });
			p.RunUntil(() => prefab != null);
			return prefab;
		}

		[Fact]
		public void FirstStartImportsTheFactoryCratesAndTheNextRegistersTheNewestBuild()
		{
			using var log = new TestPlayer.Log();
			// Substring(15) removes the 15-character "Imported Crate " prefix, leaving the crate
			// build URI.
			string[] imported() => log.Lines.Where(m => m.StartsWith("Imported Crate ")).Select(m => m.Substring(15)).ToArray();
			using var p = new TestPlayer();
			Start(p);
			Assert.Equal(new[] { "beltelix.org/core.app.ui/2021.06", "beltelix.org/environments-skies-spaces/2021.06", "beltelix.org/models-glyphs/2021.06" }, imported());

			// Before restarting, an empty older build folder (2020.01) is added. The restart must
			// import nothing new, the log still holds 3 lines, and the depot must delete the older
			// folder and register 2021.06.
			Player.Quit();
			string crateDir = Path.Combine(p.DataDir, "CrateDepot", "beltelix.org", "models-glyphs");
			Directory.CreateDirectory(Path.Combine(crateDir, "2020.01", "macOS"));
			using var again = new TestPlayer(p.DataDir);
			var depot = Start(again);
			Assert.Equal(3, imported().Length);
			Assert.Equal(new[] { "2021.06" }, Directory.GetDirectories(crateDir).Select(Path.GetFileName));
			Assert.True(depot.GetCrate("beltelix.org/models-glyphs", out var crate) && crate.Info.BuildID == "2021.06");
		}

		[Fact]
		public void ACrateFileImportsIsListedAndItsAssetsLoad()
		{
			using var p = new TestPlayer();
			var depot = Start(p);
			var report = Wait(p, depot.ImportCrateFromFile(MakeCrate(p.DataDir, "test.org/things")));
			Assert.True(report.Imported);
			Assert.True(depot.GetCrate("test.org/things", out var crate) && crate.IsInstalled);
			Assert.Equal("test.org/things/2022.01", crate.CrateBuildURI);

			var crates = new List<AssetCrate>();
			// Recommended scope leaves out the core crate, so only three names are listed.
			depot.GetCrates(CrateScope.Recommended, crates);	// the core crate is private
			Assert.Equal(new[] { "Models and Glyphs", "Skies and Spaces", "Things" }, crates.Select(c => c.CrateName).OrderBy(n => n));
			Assert.Equal("box", LoadPrefab(p, "/test.org/things/box").name);
		}

		[Fact]
		public void PrefabsIconsAndSkyboxesLoadByAssetURI()
		{
			using var p = new TestPlayer();
			var depot = Start(p);
			CrateAsset cube = default;
			// The callback captures the asset record, whose bounds (center 0, 0.5, 0, size one)
			// and flags are checked next.
			Assert.Equal("cube", LoadPrefab(p, "/beltelix.org/models-glyphs/shapes/cube", req => cube = req.CrateAsset).name);
			Assert.Equal(new Bounds(new Vector3(0, 0.5f, 0), Vector3.one), cube.Bounds);
			Assert.True(cube.Flags.HasFlag(AssetFlags.IsPlaceable | AssetFlags.AutoScale));

			var img = new GameObject("Icon").AddComponent<Image>();
			// The synchronous call returns the applied icon's size, 64 by 64.
			Assert.Equal(new Vector2(64, 64), depot.ApplyIconSync(AppSession.FormChGlyphURI("plan/ch/talk"), img));
			Assert.Equal("plan-ch-talk", img.sprite.name);
			depot.ApplyIconAsync("/beltelix.org/models-glyphs/glyphs/star", img);
			p.RunUntil(() => img.sprite.name == "star");

			var cam = new GameObject("Camera").AddComponent<Camera>();
			depot.LoadAndApplySkybox("/beltelix.org/environments-skies-spaces/sky-blank", cam);
			p.RunUntil(() => cam.GetComponent<Skybox>()?.material?.name == "sky-blank");
			Assert.Equal(CameraClearFlags.Skybox, cam.clearFlags);
		}

		[Fact]
		public void AnUnknownAssetGetsThePlaceholder()
		{
			using var log = new TestPlayer.Log();
			using var p = new TestPlayer();
			var depot = Start(p);
			Assert.Equal(CrateDepot.kAssetMissing, LoadPrefab(p, "/beltelix.org/models-glyphs/shapes/nope").name);
			var img = new GameObject("Icon").AddComponent<Image>();
			depot.ApplyIconSync("/nobody.org/nothing/thing", img);
			Assert.Equal(CrateDepot.kAssetMissing, img.sprite.name);
			Assert.Contains("[Warning] crate not found: 'nobody.org/nothing'", log.Lines);
		}

		[Fact]
		public void ACrateFileWithABadBuildURIIsRefused()
		{
			using var p = new TestPlayer();
			var depot = Start(p);
			// With ".." as its last segment, test.org/../2022.01 would resolve to
			// CrateDepot/2022.01. The import must be refused, no crate must be registered, and
			// that folder must not exist.
			var report = Wait(p, depot.ImportCrateFromFile(MakeCrate(p.DataDir, "test.org/..")));
			Assert.False(report.Imported);
			Assert.False(depot.GetCrate("test.org/..", out _));
			Assert.False(Directory.Exists(Path.Combine(p.DataDir, "CrateDepot", "2022.01")));
		}
	}
}
