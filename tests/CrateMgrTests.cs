using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using DrabeTo;
using DrabeTo.Crates;
using Plan;
using Plan.Cmdr;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// Part 7: the crate manager panel (a snapshot served on 127.0.0.1, GET, a local import) and the asset picker menu.
	public class CrateMgrTests
	{
		const string kVisor = "Main/Canvas/Visor/", kStack = kVisor + "CmdrStacks/CmdrRect/CmdrStack/";
		const string kCells = kVisor + "Dock/Region/Content/DockPanel(Clone)/Content/CrateMgr(Clone)/Scroller/Content/";
		static string level(string ctx) => kStack + ctx + "/Scroller/Content/MenuLevel(Clone)/";

		static GameObject find(string path) => Player.FindPath(path) ?? throw new Xunit.Sdk.XunitException("nothing at " + path);
		/// <summary>
		/// Every click is followed by 60 frames; later lookups expect the UI's response to be in
		/// place by then.
		/// </summary>
		static void click(TestPlayer p, string path) { PointerInput.Click(find(path)); p.Frames(60); }
		static void item(TestPlayer p, string title, string ctx) => click(p, level(ctx) + title + "/_cell-background_");
		/// <summary>
		/// Empty texts are dropped, so the arrays list only visible strings.
		/// </summary>
		static string[] texts(string path) => find(path).GetComponentsInChildren<TMP_Text>().Select(t => t.text).Where(t => !string.IsNullOrEmpty(t)).ToArray();


		// Serves the files of a folder on 127.0.0.1
		static HttpListener serve(string dir, out string baseURL) => TestPlayer.Serve(ctx => {
			// The request path maps directly to a file under dir.
			string file = Path.Combine(dir, ctx.Request.Url.AbsolutePath.TrimStart('/'));
			if (!File.Exists(file))
				return false;
			byte[] body = File.ReadAllBytes(file);
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body);
			return true;
		}, out baseURL);

		// Main view loaded with the (factory) app vars pointing the crate snapshot at url, depot started, crate manager opened
		static void openCrateMgr(TestPlayer p, string url)
		{
			string factory = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "_factory/plan-systems.org", App.kAppVarsFilename));
			string vars = Directory.CreateDirectory(Path.Combine(p.DataDir, "plan-systems.org")).FullName;
			// The factory JSON loses its opening brace and gets the new key in front: {"A":1}
			// becomes {"CrateSnapshotURL":"u","A":1}. This needs the factory file to be an object
			// with at least one key.
			File.WriteAllText(Path.Combine(vars, App.kAppVarsFilename), "{\"CrateSnapshotURL\":\"" + url + "\"," + factory.TrimStart().Substring(1));
			DepotTests.Start(p);
			click(p, kVisor + "Tray/System");
			click(p, kVisor + "Dock/Region/Content/DockPanel(Clone)/Content/SysPanel(Clone)/Crates");
		}

		// J27: the crate manager lists the installed and the served crates; GET downloads (with progress) and installs
		// one; "Import Crate Locally" imports a crate file chosen in the file dialog, and an asset from it loads.
		[Fact]
		public void CrateMgr_ListsServedCrates_GetInstalls_ImportsLocally()
		{
			using var p = new TestPlayer();
			string served = Path.Combine(p.DataDir, "served");
			Directory.CreateDirectory(Path.Combine(served, "test.org"));
			using var http = serve(served, out string baseURL);
			// The crate URL template "{CrateURI}.macOS.crate" resolves to
			// test.org/things.macOS.crate, so the file must sit there.
			File.Move(DepotTests.MakeCrate(p.DataDir, "test.org/things"), Path.Combine(served, "test.org", "things.macOS.crate"));
			File.WriteAllText(Path.Combine(served, "latest.json"), "{\"CrateURL\":\"" + baseURL + "{CrateURI}.macOS.crate\",\"Crates\":[" +
				"{\"CrateURI\":\"test.org/things\",\"CrateName\":\"Things\",\"PublisherName\":\"Test\",\"BuildID\":\"2022.01\"}]}");
			openCrateMgr(p, baseURL + "latest.json");
			p.RunUntil(() => Player.FindPath(kCells + "Things") != null);
			// Cells come in title order, and the core crate is listed here as well.
			Assert.Equal(new[] { "Core UI", "Models and Glyphs", "Skies and Spaces", "Things" }, find(kCells).GetComponentsInChildren<CrateCell>().Select(c => c.transform.Find("Title").GetComponent<TMP_Text>().text));
			Assert.Equal(new[] { "Things", "Test (test.org)", "<i>Not installed</i>", "GET" }, texts(kCells + "Things"));

			// Clicking without running frames shows that the progress replaces the GET button at
			// once.
			PointerInput.Click(find(kCells + "Things/Action"));
			Assert.True(find(kCells + "Things/Progress").activeInHierarchy);
			Assert.False(find(kCells + "Things/Action").activeInHierarchy);
			p.RunUntil(() => CrateDepot.Instance.GetCrate("test.org/things", out var c) && c.IsInstalled);
			// The cell refreshes some frames after the install, so the wait runs a little longer.
			p.Frames(10);
			Assert.Equal(new[] { "Things", "Test (test.org)", "2022.01" }, texts(kCells + "Things"));
			Assert.False(find(kCells + "Things/Progress").activeInHierarchy);
			Assert.Equal(PlanMath.k2PI * -0.75f, find(kCells + "Things/Progress/Disc").GetComponent<Disc>().AngRadiansEnd, 3);

			string local = Directory.CreateDirectory(Path.Combine(p.DataDir, "local")).FullName;
			string crateFile = DepotTests.MakeCrate(local, "test.org/more", "More");
			// The second dock tab opens the crate manager's menu.
			click(p, kVisor + "Dock/Region/Tabs/DockTab(Clone)[1]/Icon");
			item(p, "Import Crate Locally", "Crate Manager");
			// Typing the path into the file browser chooses that file.
			Keyboard.Type(find("FileBrowser"), crateFile);
			p.RunUntil(() => Player.FindPath(level("Crate Manager") + "More") != null);
			Assert.Equal(new[] { "More", "test.org/more/2022.01\nImport successful" }, texts(level("Crate Manager") + "More"));
			Assert.Null(Player.FindPath("FileBrowser"));	// the result shown, the dialog not asked for again
			Assert.Equal("box", DepotTests.LoadPrefab(p, "/test.org/more/box").name);
		}

		// J28: the asset picker lists the crates with their icons, then each crate's assets by browse path (only those passing the
		// filter), and hands the chosen asset back, closing the menu.
		[Fact]
		public void AssetPicker_BrowsesCratesAndHandsBackTheAsset()
		{
			using var p = new TestPlayer();
			DepotTests.Start(p);
			AssetNode chosen = default;
			var filter = new AssetFilter { RequireFlags = AssetFlags.IsPlaceable, OnAssetSelected = asset => chosen = asset };
			var actor = new GameObject("Picker", typeof(RectTransform), typeof(Image)).AddComponent<VisorActor>();
			actor.transform.SetParent(find(kVisor + "Tray").transform, false);
			actor.GetRootMenu = () => {
				var root = new CmdrRoot { Title = "Picker" };
				// Only assets the filter lets through reach OnAssetSelected.
				root.AddMenu("Place", "sys/asset", (ref CmdrEvent evt) => filter.SelectAsset(evt.Item));
				return root;
			};
			click(p, kVisor + "Tray/Picker");
			item(p, "Place", "Picker");
			Assert.True(find(level("Picker") + "Models and Glyphs/ItemHeader(Clone)/Icon").activeInHierarchy);	// a crate's icon is shown
			// The private core crate is not offered; each crate shows its publisher under its
			// name.
			Assert.Equal(new[] { "Place", "Models and Glyphs", "Beltelix", "Skies and Spaces", "Beltelix" }, texts(level("Picker")));
			item(p, "Models and Glyphs", "Picker");
			Assert.Equal(new[] { "Models and Glyphs", "Models" }, texts(level("Picker")));
			item(p, "Models", "Picker");
			// Only placeable assets are listed.
			Assert.Equal(new[] { "Models", "Cube", "Pillar" }, texts(level("Picker")));
			item(p, "Cube", "Picker");
			Assert.Equal("/beltelix.org/models-glyphs/shapes/cube", chosen.AssetURI);
			// Choosing an asset closes the picker's menu stack.
			Assert.Null(Player.FindPath(kStack + "Picker"));
		}

		// An unreachable snapshot URL: the installed crates are still listed.
		[Fact]
		public void CrateMgr_UnreachableSnapshot_ListsInstalledCrates()
		{
			using var p = new TestPlayer();
			// A free port has no listener, so the snapshot fetch fails.
			openCrateMgr(p, "http://127.0.0.1:" + TestPlayer.FreePort() + "/latest.json");
			// The private fetch field goes back to null once the fetch is over, failed or not.
			var fetch = typeof(CrateMgr).GetField("_getLatest", BindingFlags.Instance | BindingFlags.NonPublic);
			var mgr = find(kCells).GetComponentInParent<CrateMgr>();
			p.RunUntil(() => fetch.GetValue(mgr) == null);
			Assert.Equal(new[] { "Core UI", "Beltelix (beltelix.org)", "2021.06" }, texts(kCells + "Core UI"));
			// Only the three installed factory crates are listed.
			Assert.Equal(3, find(kCells).transform.childCount);
		}
	}
}
