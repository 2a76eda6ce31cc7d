using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DrabeTo.Crates;
using DrabeTo.Repo;
using Google.Protobuf;
using Plan;
using RepoStub;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
	// Part 9: channels opened into panels of the Main view from the stand-in repo server's home store, driven as the host
	// drives them; a second session (a RepoSession of its own) plays the other client.
	public sealed class ChannelTests : IDisposable
	{
		const string kVisor = "Main/Canvas/Visor/", kTabs = kVisor + "Dock/Region/Tabs/", kStack = kVisor + "CmdrStacks/CmdrRect/CmdrStack/";
		const string kPanel = kVisor + "Dock/Region/Content/DockPanel(Clone)/Content/", kDomain = "plan-systems.org/";
		/// <summary>
		/// xUnit makes a new instance of this class for each test and disposes it afterwards, so
		/// every test gets its own server, player and second session.
		/// </summary>
		readonly RepoServer _server = new RepoServer(0).Load(Path.Combine(Player.ProjectDir, "stubs/RepoServer/home-store.json")).Start();
		readonly TestPlayer _p = new TestPlayer();
		readonly RepoSession _other = new RepoSession();
		readonly TestPlayer.Log _log = new TestPlayer.Log();

		/// <summary>
		/// The other session's connect is waited on through the player's RunUntil, so frames keep
		/// running while it connects.
		/// </summary>
		public ChannelTests()
		{
			_p.LoadConnectedTo(_server.Port);
			_other.GrpcHostAddr = "127.0.0.1:" + _server.Port;
			var connecting = _other.AutoConnect();
			_p.RunUntil(() => connecting.IsCompleted);
		}

		/// <summary>
		/// The server is stopped last, after both clients are shut down.
		/// </summary>
		public void Dispose()
		{
			_log.Dispose();
			_other.ShutdownAsync();
			_p.Dispose();
			_server.Stop();
		}

		/// <summary>
		/// Throws with the path, so a failing step names what was missing instead of failing later
		/// on a null.
		/// </summary>
		static GameObject find(string path) => Player.FindPath(path) ?? throw new Xunit.Sdk.XunitException("nothing at " + path);
		/// <summary>
		/// Each click and each typed text is followed by 30 frames, so the UI has reacted before
		/// the next step looks at it.
		/// </summary>
		void click(string path) { PointerInput.Click(find(path)); _p.Frames(30); }
		void type(string path, string text) { Keyboard.Type(find(path), text); _p.Frames(30); }
		static string level(string ctx) => kStack + ctx + "/Scroller/Content/MenuLevel(Clone)/";
		void item(string ctx, string title) => click(level(ctx) + title + "/_cell-background_");
		/// <summary>
		/// Empty texts are dropped, so the asserted arrays hold only labels that have text, in
		/// hierarchy order.
		/// </summary>
		static string[] texts(string path) => find(path).GetComponentsInChildren<TMP_Text>().Select(t => t.text).Where(t => t.Length > 0).ToArray();
		void waitFor(Func<bool> cond) => _p.RunUntil(cond);
		/// <summary>
		/// Waits for the tab, then 30 more frames so the panel's content is built before the
		/// adapter is looked up; gives null if no adapter of type T is under the panel.
		/// </summary>
		T open<T>(string chURI, string tab) where T : ChAdapter
		{
			AppSession.Instance.OpenChannel(kDomain + chURI);
			waitFor(() => Player.FindPath(kTabs + tab) != null);
			_p.Frames(30);
			return find(kPanel).GetComponentInChildren<T>();
		}

		// the other client's reads (a subtree, an entry) and commits
		List<Node> otherGets(string chURI, string keypath)
		{
			var got = new List<Node>();
			bool done = false;
			_other.IssueReq(new ChReq { ChURI = kDomain + chURI, GetOp = new GetOp { Keypath = keypath, Scope = KeypathScope.ShallowAndDeep } },
				msg => { if (msg.IsNodeOp) got.Add(msg); done |= msg.IsCompletionMsg; });
			waitFor(() => done);
			return got;
		}

		Node otherGet(string chURI, string keypath)
		{
			// A null node, with or without an error, becomes an empty Node, so the wait still ends
			// and the caller sees empty fields.
			Node got = null;
			_other.GetEntry(kDomain + chURI, keypath, (node, err) => got = node ?? new Node());
			waitFor(() => got != null);
			return got;
		}

		void otherPuts(string chURI, Node node)
		{
			// The wait ends on the callback whether or not it reports an error; the error is not
			// checked.
			bool done = false;
			_other.PutEntry(node, kDomain + chURI, err => done = true);
			waitFor(() => done);
		}

		// J32: a channel opens into a panel from the system panel's home button (a settings key), a deep link typed into
		// the web browser, and a URI; the tab's text and icon follow the channel's attributes.
		[Fact]
		public void J32_OpenFromSettingsKey_DeepLink_Uri()
		{
			click(kVisor + "Tray/System");
			click(kPanel + "SysPanel(Clone)/Home");
			waitFor(() => Player.FindPath(kTabs + "Home Space") != null);
			var space = find(kPanel + "Space(Clone)").GetComponent<CASpace>();
			Assert.Equal("Space", space.ChAdapterInfo.Name);	// InstantiateCA sets it
			Assert.Equal("plan-ch-space", find(kTabs + "Home Space/Icon").GetComponent<UnityEngine.UI.Image>().sprite.name);

			click(kTabs + "System");
			click(kPanel + "SysPanel(Clone)/Web");
			type(kPanel + "WebBrowser(Clone)/Url", "plan://" + kDomain + "home-talk");
			waitFor(() => Player.FindPath(kTabs + "Lobby") != null);
			open<CASheets>("home-sheets", "Sheet");
			// Tabs are listed in the order they were opened; the web browser's tab shows the URL
			// it was given.
			Assert.Equal(new[] { "System", "Home Space", "plan://" + kDomain + "home-talk", "Lobby", "Sheet" }, texts(kTabs));

			otherPuts("home-sheets", new Node { Keypath = ChRoot.kChAttribsPath + "name", Str = "Budget" });
			otherPuts("home-sheets", new Node { Keypath = ChRoot.kChAttribsPath + "glyph", Str = "/beltelix.org/core.app.ui/www-link" });
			waitFor(() => Player.FindPath(kTabs + "Budget") != null);
			_p.Frames(10);
			// The glyph attribute's last path segment names the icon's sprite.
			Assert.Equal("www-link", find(kTabs + "Budget/Icon").GetComponent<UnityEngine.UI.Image>().sprite.name);
		}

		// J33: the tab's channel menu shares the channel's URL; its settings show name, glyph, type and address (with its
		// generated glyph); a new name typed there is committed and the tab follows.
		[Fact]
		public void J33_ChannelSettings_RenameAndTabFollows()
		{
			open<CATalk>("home-talk", "Lobby");
			click(kTabs + "Lobby/Icon");
			Assert.Equal(new[] { "Lobby", "Share", "https://plan-systems.org/.link/home-talk", "Channel Settings" }, texts(kStack + "Lobby"));
			item("Lobby", "Channel Settings");
			Assert.Equal(new[] { "Channel Settings", "Channel Name", "Lobby", "Channel Glyph", "Channel Type", "Talk (plan/ch/talk)",
				"Channel Address", "plan://plan-systems.org/home-talk", "Community/Organization", "plan-systems.org" }, texts(level("Lobby")));
			var glyph = find(level("Lobby") + "Channel Address/ImageSection(Clone)/Image").GetComponent<UnityEngine.UI.Image>().sprite.texture;
			Assert.Equal(AppSession.Instance.GenerateGlyph(System.Text.Encoding.UTF8.GetBytes("home-talk"), null).GetPixels32(), glyph.GetPixels32());
			item("Lobby", "Channel Name");
			type(level("Lobby") + "ItemCell(Clone)[1]/TextEditSection(Clone)/Input", "Town Square");
			click(level("Lobby") + "Submit/ButtonSection(Clone)/Button");
			waitFor(() => Player.FindPath(kTabs + "Town Square") != null);
			Assert.Equal("Town Square", otherGet("home-talk", ChRoot.kChAttribsPath + "name").Str);
		}

		// J34: a message typed into the talk panel is committed and shown; one the other client sends shows too.
		[Fact]
		public void J34_Talk_SendAndReceive()
		{
			open<CATalk>("home-talk", "Lobby");
			_p.Press(find(kPanel + "Talk(Clone)/MsgInput"), 2);
			Assert.True(find(kPanel + "Talk(Clone)/MsgInput").GetComponent<TMP_InputField>().isFocused);
			type(kPanel + "Talk(Clone)/MsgInput", "hello from here");
			// Each message shows two non-empty texts, so 2 means one message and 4 means two; the
			// even indices are the message bodies.
			waitFor(() => texts(kPanel + "Talk(Clone)/Messages/Content").Length == 2);
			// Messages are stored under talk0.
			Assert.Equal("hello from here", otherGets("home-talk", "talk0")[0].Text);
			otherPuts("home-talk", new Node { Keypath = "talk0/Bob/1", TypeID = "plan/node/text", Text = "hi from there" });
			waitFor(() => texts(kPanel + "Talk(Clone)/Messages/Content").Length == 4);
			Assert.Equal(new[] { "hello from here", "hi from there" }, texts(kPanel + "Talk(Clone)/Messages/Content").Where((t, i) => i % 2 == 0));
			Assert.Equal("", find(kPanel + "Talk(Clone)/MsgInput").GetComponent<TMP_InputField>().text);
		}

		// J35: notes: typing into an empty notes panel makes a note once it rests 3 s; New adds one; a click switches
		// (saving the current); Delete asks to confirm, then the note is gone for the other client too.
		[Fact]
		public void J35_Notes_CreateEditSwitchDelete()
		{
			const string notes = kPanel + "Notes(Clone)/", cells = notes + "Picker/Content/";
			open<CANotes>("home-notes", "Notes");
			type(notes + "Editor", "First note");
			// The empty assert relies on 120 frames staying short of the 3 s rest, so no note
			// exists yet.
			_p.Frames(120);
			Assert.Empty(otherGets("home-notes", "notes"));
			// Each note cell shows two texts: 2 is one note, 4 is two.
			waitFor(() => texts(cells).Length == 2);
			click(notes + "New");
			waitFor(() => texts(cells).Length == 4);
			Assert.Equal("<i>empty</i>", texts(cells + "NoteCell(Clone)[1]")[0]);
			click(cells + "NoteCell(Clone)[1]/Cell");
			Assert.Equal("", find(notes + "Editor").GetComponent<TMP_InputField>().text);
			type(notes + "Editor", "Second note");
			// Switching to the first note saves the second, which is then shown in its cell.
			click(cells + "NoteCell(Clone)[0]/Cell");
			Assert.Equal("First note", find(notes + "Editor").GetComponent<TMP_InputField>().text);
			waitFor(() => texts(cells + "NoteCell(Clone)[1]")[0] == "Second note");
			// Sorted, so the check does not depend on the order the server returns the notes in.
			Assert.Equal(new[] { "First note", "Second note" }, otherGets("home-notes", "notes").Select(n => n.Text).OrderBy(t => t));

			click(notes + "Delete");
			Assert.Equal(new[] { "Confirm Delete", "Permanently delete this note?", "Delete" }, texts(kStack + "Confirm Delete"));
			click(level("Confirm Delete") + "Delete/ButtonSection(Clone)/Button");
			// The note deleted is the first one, open since the switch above, so only the second
			// remains.
			waitFor(() => texts(cells).Length == 2);
			Assert.Equal("Second note", texts(cells)[0]);
			Assert.Equal(new[] { "Second note" }, otherGets("home-notes", "notes").Select(n => n.Text));

			open<CATalk>("home-talk", "Lobby");		// the notes panel hidden, the other client adds a note
			otherPuts("home-notes", new Node { Keypath = "notes/theirs", TypeID = "plan/node/note", Text = "Their note" });
			_p.Frames(30);
			click(kTabs + "Notes");
			Assert.Equal("Their note", texts(cells + "NoteCell(Clone)[1]")[0]);
		}

		// J35: the other client deletes the open note: the next one shows, then (none left) a cleared editor; nothing is
		// created. The first note to arrive into the hidden panel, nothing selected, shows once the panel does.
		[Fact]
		public void J35_Notes_DeletedByTheOtherClient()
		{
			const string notes = kPanel + "Notes(Clone)/", cells = notes + "Picker/Content/";
			otherPuts("home-notes", new Node { Keypath = "notes/a", TypeID = "plan/node/note", Text = "Note A" });
			otherPuts("home-notes", new Node { Keypath = "notes/b", TypeID = "plan/node/note", Text = "Note B" });
			open<CANotes>("home-notes", "Notes");
			waitFor(() => texts(cells).Length == 4);
			var editor = find(notes + "Editor").GetComponent<TMP_InputField>();
			Assert.Equal("Note A", editor.text);
			// The entry is read first so that its removal revision can be built from it.
			otherPuts("home-notes", Node.RemoveNodeRev(otherGet("home-notes", "notes/a"), true));
			waitFor(() => texts(cells).Length == 2);
			Assert.Equal("Note B", editor.text);
			otherPuts("home-notes", Node.RemoveNodeRev(otherGet("home-notes", "notes/b"), true));
			waitFor(() => texts(cells).Length == 0);
			// 200 frames runs past the 3 s rest, to show that the cleared editor does not create a
			// note.
			_p.Frames(200);
			Assert.Equal("", editor.text);
			Assert.Empty(otherGets("home-notes", "notes"));

			open<CATalk>("home-talk", "Lobby");
			otherPuts("home-notes", new Node { Keypath = "notes/c", TypeID = "plan/node/note", Text = "Note C" });
			_p.Frames(30);
			click(kTabs + "Notes");
			// The same editor object is checked, so it must persist while the panel is hidden.
			Assert.Equal("Note C", editor.text);
		}

		// J36: a cell typed into the sheet is committed, Tab moves the selection right, and the other client's edit shows.
		[Fact]
		public void J36_Sheets_EditBothWays()
		{
			const string table = kPanel + "Sheets(Clone)/Table";
			var cells = open<CASheets>("home-sheets", "Sheet").GetComponentInChildren<SLS.Widgets.Table.Table>();
			// The typed text lands in A1, selected first; Tab then moves the selection to B1.
			type(table, "12");
			Input.PressKey(KeyCode.Tab);
			_p.Frames(2);
			type(table, "=A1*2");
			// Keypath sheet0/<row>/<column>: row 03, column 04 shows as D3.
			otherPuts("home-sheets", new Node { Keypath = "sheet0/03/04", TypeID = "plan/node/cell", Text = "total" });
			waitFor(() => cells.text.Contains("D3"));
			Assert.Equal("A1=12  B1==A1*2  D3=total  selected B1", cells.text);
			Assert.Equal(new[] { "12", "=A1*2", "total" }, otherGets("home-sheets", "sheet0").Select(n => n.Text));
		}

		// the front menu window, the mouse, a tap
		static string front() { var stack = find(kStack).transform; return stack.GetChild(stack.childCount - 1).name; }
		/// <summary>
		/// A release gets 30 frames because it is what triggers clicks and opens menus; presses and
		/// moves need only 2.
		/// </summary>
		void mouse(Vector2 at, bool? pressed) { PointerInput.Mouse(at, pressed); _p.Frames(pressed == false ? 30 : 2); }
		/// <summary>
		/// Press and release at one point, so it counts as a tap rather than a drag.
		/// </summary>
		void tap(Vector2 at) { mouse(at, true); mouse(at, false); }

		// J37: a space's nodes come from global-nodes/; a tap on the ground places a node and opens its menu; the node is
		// named, moved with the gizmo and deleted; a sub-channel made from a node's menu opens from it as a link.
		[Fact]
		public void J37_Space_PlaceNameMoveDelete_SubChannel()
		{
			var space = open<CASpace>("home-space", "Home Space");
			Transform nodes = space.NodeSpace.transform;
			// The space starts with four nodes; the only one with a single child sits at (0, 0,
			// 20).
			waitFor(() => nodes.childCount == 4);
			Assert.Equal(new Vector3(0, 0, 20), nodes.Cast<Transform>().Single(t => t.childCount == 1).localPosition);

			var at = new Vector2(640, 300);
			tap(at);
			Assert.Equal(new[] { "Place Node", "Place Glyph", "Place New Channel", "Place New Link" }, texts(level(front())));
			item(front(), "Place Node");
			// Five nodes means the placed node was committed.
			waitFor(() => otherGets("home-space", "global-nodes").Count == 5);
			SpaceNode node = nodes.GetComponentsInChildren<SpaceNode>().Single(n => n.Node.AssetURI.EndsWith("atom-electric"));

			tap(at);
			item(front(), "Edit");
			item(front(), "Name");
			type(level(front()) + "ItemCell(Clone)[1]/TextEditSection(Clone)/Input", "Beacon");
			click(level(front()) + "Submit/ButtonSection(Clone)/Button");
			// The name is stored with a trailing newline.
			waitFor(() => node.Node.Text == "Beacon\n");

			item(front(), "Reposition");
			item(front(), "Move, Rotate, Scale");
			Assert.NotNull(node.TRSGizmo);
			var cam = space.Container.Camera;
			Rect vp = space.Viewport.ScreenRect;
			// The camera renders into the panel's viewport, not the whole screen, so viewport
			// coordinates are mapped into its screen rect.
			Vector2 screen(Vector3 world) { Vector3 v = cam.WorldToViewportPoint(world); return vp.min + Vector2.Scale(v, vp.size); }
			var ctx = space.Container.GetGizmoCtx();
			// A point on the move gizmo's X axis, whose on-screen length follows the zoom factor
			// at the node.
			Vector3 pos0 = node.transform.position, grab = pos0 + Vector3.right * ctx.MvAxisLength * DrabeTo.CameraEx.EstimateZoomFactor(cam, pos0);
			mouse(screen(grab), null);
			mouse(screen(grab), true);
			// The drag is 60 px in 15 px steps, so the gizmo sees movement between press and
			// release.
			for (int i = 1; i <= 4; i++) mouse(screen(grab) + new Vector2(15 * i, 0), null);
			mouse(screen(grab) + new Vector2(60, 0), false);
			Assert.InRange(node.transform.position.x, 40, 80);
			click(level(front()) + "Save/ButtonSection(Clone)/Button");
			// The saved position must reach the store, not just the scene.
			waitFor(() => otherGets("home-space", "global-nodes").Single(n => n.Text == "Beacon\n").X1 > 40);

			item(front(), "Delete");
			Assert.Contains("Permanently delete 'Beacon'?", texts(level(front())));
			click(level(front()) + "Delete/ButtonSection(Clone)/Button");
			// Deleting removes the node from the store, deactivates it and closes every menu
			// window.
			waitFor(() => otherGets("home-space", "global-nodes").Count == 4 && !node.gameObject.activeInHierarchy && find(kStack).transform.childCount == 0);

			tap(at);
			item(front(), "Place New Channel");
			item(front(), "Talk");
			click(level(front()) + "Create Channel/ButtonSection(Clone)/Button");
			// The new link points to a new talk channel, not to home-talk.
			waitFor(() => otherGets("home-space", "global-nodes").Any(n => n.TypeID == "plan/node/1/link/plan/ch/talk" && n.Str != kDomain + "home-talk"));
			tap(at);
			item(front(), "Open Channel");
			waitFor(() => Player.FindPath(kTabs + "Talk Channel") != null);
			Assert.Equal(new[] { "Home Space", "Talk Channel" }, texts(kTabs));
		}

		// A space's auto-scaled nodes: a flat asset (no depth) is sized as a cube of its side, one with no bounds is not
		// scaled to nothing; a camera move speed left empty is passed over and the nodes still arrive.
		[Fact]
		public void Space_FlatOrBoundlessAsset_EmptyMoveSpeed()
		{
			string crate(string name, params float[] bounds)
			{
				string path = DepotTests.MakeCrate(Directory.CreateDirectory(Path.Combine(_p.DataDir, name)).FullName, "test.org/" + name);
				// Adds the bounds to the first asset of the first bundle in the crate's manifest.
				using (var zip = ZipFile.Open(path, ZipArchiveMode.Update)) {
					var entry = zip.GetEntry("macOS/_CrateManifest.pb");
					CrateManifest m;
					using (var s = entry.Open()) m = CrateManifest.Parser.ParseFrom(s);
					m.Bundles[0].Assets[0].Bounds.Add(bounds);
					// The entry is deleted and recreated, so nothing of the old, possibly longer,
					// content is left in it.
					entry.Delete();
					using (var s = zip.CreateEntry(entry.FullName).Open()) m.WriteTo(s);
				}
				var import = CrateDepot.Instance.ImportCrateFromFile(path);
				waitFor(() => import.IsCompleted);
				return "/test.org/" + name + "/box";
			}
			// The key is the URI's third segment: "/beltelix.org/models-glyphs/shapes/cube" gives
			// models-glyphs, "/test.org/flat/box" gives flat. X2 = 40 marks these three nodes for
			// the filter below.
			foreach (string uri in new[] { "/beltelix.org/models-glyphs/shapes/cube", crate("flat", 0, 0, 0, 1, 1, 0), crate("bare") })
				otherPuts("home-space", new Node { Keypath = "global-nodes/" + uri.Split('/')[2], TypeID = "plan/node/1", AssetURI = uri, X2 = 40 });
			otherPuts("home-space", new Node { Keypath = ChRoot.kChAttribsPath + "cam-move-speed", Str = "" });
			var space = open<CASpace>("home-space", "Home Space");
			SpaceNode[] nodes() => space.NodeSpace.GetComponentsInChildren<SpaceNode>().Where(n => n.Asset != null && n.Node.X2 == 40).ToArray();
			waitFor(() => nodes().Length == 3);
			float scale(string crateName) => nodes().Single(n => n.Node.AssetURI.Contains(crateName)).transform.localScale.x;
			Assert.InRange(scale("flat") / scale("models-glyphs"), 0.99f, 1.01f);
			Assert.InRange(scale("bare") / scale("models-glyphs"), 0.49f, 0.51f);
			// The empty move speed is passed over, leaving 10, the value the space settings show
			// as "10.0".
			Assert.Equal(10, space.Container.NavTracker.MoveSpeed);
		}

		// J30: the space's settings (its tab's menu) offer skybox, grid and camera settings; a grid picked is committed
		// and the space's grid follows.
		[Fact]
		public void SpaceSettings_GridPickedIsCommittedAndApplied()
		{
			var space = open<CASpace>("home-space", "Home Space");
			waitFor(() => space.Container.GetComponentInChildren<Plan.DotMatrix.DotPlane>() != null);
			click(kTabs + "Home Space/Icon");
			item("Home Space", "Space Settings");
			Assert.Equal(new[] { "Space Settings", "Skybox", "Grid", "Base 2 Quads", "Hide Altitude Units", "Camera Move Speed", "10.0",
				"Store Camera State", "Recall Camera State" }, texts(level("Home Space")));
			item("Home Space", "Grid");
			item("Home Space", "None");
			// Picking None commits an empty grid attribute, and the grid's DotPlane then goes
			// away.
			waitFor(() => otherGet("home-space", ChRoot.kChAttribsPath + "grid").Str == "");
			waitFor(() => space.Container.GetComponentInChildren<Plan.DotMatrix.DotPlane>() == null);
		}

		// A channel of a type no adapter takes, and a URI no channel has, are reported and open no panel.
		[Fact]
		public void Open_UnknownTypeOrMissingChannel_OpensNoPanel()
		{
			string chID = null;
			// A calendar channel is created through a genesis request; its ID comes back in the
			// completion message.
			_other.IssueReq(ChRoot.CreateChannelGenesisReq(new ChInfo { Domain = "plan-systems.org", ChTypeID = "plan/ch/calendar" }),
				msg => { if (msg.IsCompletionMsg) chID = msg.Str; });
			waitFor(() => chID != null);
			AppSession.Instance.OpenChannel(kDomain + chID);
			AppSession.Instance.OpenChannel(kDomain + "nowhere");
			// Both warnings are waited for before any assert, since each open fails on its own
			// schedule.
			waitFor(() => _log.Lines.Count(m => m.StartsWith("[Warning] can't open channel")) == 2);
			Assert.Contains("[Warning] can't open channel " + kDomain + chID + ": no adapter for type 'plan/ch/calendar'", _log.Lines);
			Assert.Contains("[Warning] can't open channel " + kDomain + "nowhere: FailedToOpenChUri no channel " + kDomain + "nowhere", _log.Lines);
			Assert.Empty(AppSession.Visors[0].OpenPanels);
		}

		// The server gone mid-session: the channel's sync is ended by its repo session, and its panel closes.
		[Fact]
		public void ServerGone_ChannelPanelCloses()
		{
			open<CATalk>("home-talk", "Lobby");
			Assert.Single(AppSession.Visors[0].OpenPanels);
			// Only the server goes; the panel must close without any action by the test.
			_server.Stop();
			waitFor(() => Player.FindPath(kTabs + "Lobby") == null);
			Assert.Empty(AppSession.Visors[0].OpenPanels);
			Assert.Null(Player.FindPath(kPanel + "Talk(Clone)"));
		}
	}
}
