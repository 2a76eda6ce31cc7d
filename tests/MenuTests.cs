using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DrabeTo;
using DrabeTo.Repo;
using Linefy;
using Plan;
using Plan.Cmdr;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	// Part 6: command menus, docked panels and the system panels, run as the host runs them (Main view, clicks, typing).
	public class MenuTests
	{
		/// <summary>
		/// Paths into the Main view's hierarchy; renaming any object on them breaks every test
		/// here.
		/// </summary>
		const string kVisor = "Main/Canvas/Visor/", kStack = kVisor + "CmdrStacks/CmdrRect/CmdrStack/", kTabs = kVisor + "Dock/Region/Tabs/";
		const string kPanel = kVisor + "Dock/Region/Content/DockPanel(Clone)/Content/";
		/// <summary>
		/// The menu level shown under a context's stack, the System menu when no context is given.
		/// </summary>
		static string level(string ctx = "System") => kStack + ctx + "/Scroller/Content/MenuLevel(Clone)/";

		/// <summary>The main view loaded and, unless told not to, the System actor clicked (its menu open).</summary>
		static TestPlayer open(bool sysMenu = true)
		{
			var p = new TestPlayer();
			p.Load("Main");
			if (sysMenu) click(p, kVisor + "Tray/System");
			return p;
		}
		static GameObject find(string path) => Player.FindPath(path) ?? throw new Xunit.Sdk.XunitException("nothing at " + path);
		/// <summary>
		/// Sixty frames after each click, so the animations and layout it starts are done before
		/// anything is asserted.
		/// </summary>
		static void click(TestPlayer p, string path) { PointerInput.Click(find(path)); p.Frames(60); }
		static void press(TestPlayer p, string path) => p.Press(find(path));
		/// <summary>
		/// One frame per pointer step, then sixty, so the drag handlers see every move and the
		/// result settles.
		/// </summary>
		static void drag(TestPlayer p, GameObject go, float dx, float dy) { PointerInput.Drag(go, dx, dy, frame: () => p.Frames(1)); p.Frames(60); }
		static void item(TestPlayer p, string title, string ctx = "System") => click(p, level(ctx) + title + "/_cell-background_");
		static void type(TestPlayer p, string path, string text) { Keyboard.Type(find(path), text); p.Frames(60); }
		/// <summary>
		/// Empty labels are dropped, so blank cells do not shift the expected lists.
		/// </summary>
		static string[] texts(string path) => find(path).GetComponentsInChildren<TMP_Text>().Select(t => t.text).Where(t => t.Length > 0).ToArray();
		static void near(Vector2 want, Vector2 got) => Assert.True((want - got).magnitude < 0.01f, want + " != " + got);
		/// <summary>
		/// Only the lines logged while run executes are returned.
		/// </summary>
		static string[] logged(Action run)
		{
			using var log = new TestPlayer.Log();
			run();
			return log.Lines;
		}

		// J10: clicking the System actor opens its menu (title, items, header and footer cells) in the System panel.
		[Fact]
		public void SystemActor_OpensItsMenu()
		{
			using var p = open(false);
			// Opening the menu must not log a missing theme sprite.
			Assert.DoesNotContain(logged(() => click(p, kVisor + "Tray/System")), m => m.StartsWith("Theme sprite not found"));
			Assert.Equal(new[] { "System", "System Status", "Settings", "Channels", "PLAN Website", "https://plan-systems.org", "Shutdown" }, texts(kStack + "System"));
			// Title, header, four items and footer: seven children at the root level.
			Assert.Equal(7, find(level()).transform.childCount);
			Assert.True(find(kStack + "System").GetComponent<CmdrCtx>().IsForeground);
			Assert.Equal(new[] { "System" }, texts(kTabs));
		}

		// J18: a URL typed while the web view is still starting: each later page hands its deep link to the app once.
		[Fact]
		public void WebBrowser_UrlWhileStarting()
		{
			using var p = open();
			// A bare click with one frame, not the sixty-frame helper, so the URL is typed while
			// the web view is still starting.
			PointerInput.Click(find(kPanel + "SysPanel(Clone)/Web"));
			p.Frames(1);
			string url = kPanel + "WebBrowser(Clone)/Url";
			type(p, url, "plan://plan-systems.org/ch1");
			// After the second URL exactly one warning: the first deep link must not be handed
			// over again.
			Assert.Single(logged(() => type(p, url, "plan://plan-systems.org/ch2")), m => m.StartsWith("[Warning] can't open channel"));
		}

		// J11: an item opens its submenu (header and back button follow); back returns to the root.
		[Fact]
		public void Submenu_AndBack()
		{
			using var p = open();
			item(p, "Settings");
			Assert.True(find(kStack + "System/Tab/Back").activeInHierarchy);
			Assert.Equal("Settings", texts(level())[0]);
			click(p, kStack + "System/Tab/Back");
			Assert.False(find(kStack + "System/Tab/Back").activeInHierarchy);
			Assert.Equal("System Status", texts(level())[0]);
		}

		// J12: a picker's choice is stored in the settings and shown as the item's subtitle.
		[Fact]
		public void Picker_StoresAndShowsChoice()
		{
			using var p = open();
			item(p, "Settings");
			item(p, "Reticle");
			Assert.Equal(new[] { "Reticle", "None", "Side Brackets", "Angle Bracket" }, texts(level()));
			item(p, "Angle Bracket");
			Assert.Equal("AngleBracket", App.Settings.GetStr("user/client/ui/reticle.selected"));
			Assert.Equal(new[] { "Settings", "Reticle", "Angle Bracket" }, texts(level()).Take(3));
		}

		// J13: a text edit's submitted text is stored and shown.
		[Fact]
		public void TextEdit_SubmitStoresAndShows()
		{
			using var p = open();
			item(p, "Settings");
			item(p, "Default Skybox");
			type(p, level() + "ItemCell(Clone)[1]/TextEditSection(Clone)/Input", "/plan-systems.org/sky/blue");
			click(p, level() + "Submit/ButtonSection(Clone)/Button");
			Assert.Equal("/plan-systems.org/sky/blue", App.Settings.GetStr("ch/space/skybox/default"));
			Assert.Equal(new[] { "Default Skybox", "/plan-systems.org/sky/blue" }, texts(level() + "Default Skybox"));
		}

		// J14: a toggle flips its setting and its switch picture (its cell taken from the pool, as after another menu).
		[Fact]
		public void Toggle_FlipsSetting()
		{
			using var p = open();
			// Channels first and back, so the Settings toggle below reuses a pooled cell rather
			// than a fresh one.
			item(p, "Channels");
			click(p, kStack + "System/Tab/Back");
			item(p, "Settings");
			string toggle = level() + "Hide Altitude Units/ToggleSection(Clone)/Toggle";
			click(p, toggle);
			Assert.True(App.Settings.GetBool("cam-hide-alt"));
			Assert.Equal("toggled-on", find(toggle).GetComponent<Image>().sprite.name);
			click(p, toggle);
			Assert.False(App.Settings.GetBool("cam-hide-alt"));
			Assert.Equal("toggled-off", find(toggle).GetComponent<Image>().sprite.name);
		}

		// J15: Channels shows the home and shared channel fields; Website opens the app's home page; Shutdown ends the app.
		[Fact]
		public void SystemMenu_ChannelsWebsiteShutdown()
		{
			using var p = open();
			item(p, "Channels");
			Assert.Equal(new[] { "Channels", "Home Channel", "plan-systems.org/home-space", "Shared Channel", "(None)" }, texts(level()));
			item(p, "Home Channel");
			type(p, level() + "ItemCell(Clone)[1]/TextEditSection(Clone)/Input", "plan-systems.org/home-notes");
			click(p, level() + "Submit/ButtonSection(Clone)/Button");
			Assert.Equal(new[] { "Channels", "Home Channel", "plan-systems.org/home-notes", "Shared Channel", "(None)" }, texts(level()));
			Assert.Equal(4, find(level()).transform.childCount);	// the menu rebuilt: no stale cells left
			click(p, kStack + "System/Tab/Back");
			item(p, "PLAN Website");
			Assert.Equal("https://plan-systems.org", find(kPanel + "WebBrowser(Clone)/Url").GetComponent<TMP_InputField>().text);
			// The website opened the browser panel; the System tab brings the menu back for
			// Shutdown.
			click(p, kTabs + "System");
			item(p, "Shutdown");
			Assert.True(Player.QuitRequested);
		}

		// J16: panels are added with tabs side by side; a press on a tab switches the shown panel; its close button closes one.
		[Fact]
		public void Tabs_SwitchAndClose()
		{
			using var p = open();
			var visor = AppSession.Visors[0];
			press(p, kPanel + "SysPanel(Clone)/Web");
			Assert.Equal(new[] { "System", "https://charisma.ai/create" }, texts(kTabs));
			Assert.Equal(2, visor.OpenPanels.Count);
			Assert.False(visor.SysPanel.gameObject.activeInHierarchy);
			press(p, kTabs + "System/Icon");		// a hidden tab's icon takes no press: its header does
			Assert.True(visor.SysPanel.gameObject.activeInHierarchy);
			Assert.Same(visor.SysPanel.ParentPanel, visor.ActivePanels[0]);
			// The second tab is the browser's; its close leaves only System.
			press(p, kTabs + "DockTab(Clone)[1]/Close");
			Assert.Equal(new[] { "System" }, texts(kTabs));
			Assert.Single(visor.OpenPanels);
		}

		// J17: the system panel's buttons: home and shared channels (from the settings), crate manager (web browser: J16).
		[Fact]
		public void SysPanel_Buttons()
		{
			using var p = open();
			// The Home button reads this key; the channel does not exist, so a warning naming it
			// is expected.
			App.Settings.PutStr("Home Space", "plan-systems.org/home1");
			Assert.Contains(logged(() => press(p, kPanel + "SysPanel(Clone)/Home")), m => m.StartsWith("[Warning] can't open channel plan-systems.org/home1"));
			Assert.Contains("[Warning] no channel is set for 'Shared Space'", logged(() => press(p, kPanel + "SysPanel(Clone)/Shared")));
			press(p, kPanel + "SysPanel(Clone)/Crates");
			Assert.True(find(kPanel + "CrateMgr(Clone)").activeInHierarchy);
		}

		// J18: the web browser loads a typed URL (https:// added), goes back and forward, and hands deep links to the app.
		[Fact]
		public void WebBrowser_UrlBackForwardDeepLink()
		{
			using var p = open();
			click(p, kPanel + "SysPanel(Clone)/Web");
			string web = kPanel + "WebBrowser(Clone)/";
			var url = find(web + "Url").GetComponent<TMP_InputField>();
			press(p, web + "Url");
			Assert.True(url.isFocused);
			type(p, web + "Url", "example.org");
			Assert.Equal("https://example.org", url.text);
			Assert.Equal("example.org", texts(kTabs + "DockTab(Clone)[1]")[0]);
			type(p, web + "Url", "https://example.com/page");
			press(p, web + "Back");
			Assert.Equal("https://example.org", url.text);
			press(p, web + "Forward");
			Assert.Equal("https://example.com/page", url.text);
			Assert.Contains(logged(() => type(p, web + "Url", "plan://plan-systems.org/ch1")), m => m.StartsWith("[Warning] can't open channel plan-systems.org/ch1"));
		}

		// J19: file dialogs: a load dialog answered with a typed file name gives the file's bytes (the crate manager's
		// select dialog: J27).
		[Fact]
		public void FileDialogs_TypedFileLoads()
		{
			using var p = open();
			File.WriteAllText(Path.Combine(p.DataDir, "seed.plan"), "seed");
			byte[] got = null;
			new FSBrowser().StartLoadDialog((path, bytes) => got = bytes, null, "Select PLAN Seed", "Open", p.DataDir);
			type(p, "FileBrowser", "seed.plan");
			Assert.Equal("seed", System.Text.Encoding.UTF8.GetString(got));
		}

		// J20: the tray clock shows the time (HH:mm).
		[Fact]
		public void TrayClock_ShowsTime()
		{
			// Taken before loading, so a minute that turns over during the load still matches
			// either reading.
			string before = DateTime.Now.ToString("HH:mm");
			using var p = open(false);
			Assert.Contains(texts(kVisor + "Tray/Clock")[0], new[] { before, DateTime.Now.ToString("HH:mm") });
		}

		// J21: the front menu's reticle draws a leader line from the menu's title bar to its actor.
		[Fact]
		public void Reticle_LeaderToActor()
		{
			using var p = open();
			// _leader is private and read by reflection; renaming it breaks this test.
			var leader = (Polyline)typeof(Reticle).GetField("_leader", BindingFlags.Instance | BindingFlags.NonPublic)
				.GetValue(find(kStack + "System/Reticle").GetComponent<Reticle>());
			find(kVisor + "Tray/System").GetComponent<SysMenu>().GetVisorPt(AppSession.Visors[0], out var actorPt);
			// Drawn this very frame, so the points below are current and not left over from an
			// earlier frame.
			Assert.Equal(Time.frameCount, leader.drawnFrame);
			// The leader ends at the actor's centre and starts at the right edge of the title bar,
			// level with its middle.
			Assert.Equal(actorPt.center, leader.GetPosition(4));
			var tab = find(kStack + "System/Tab").GetComponent<RectTransform>();
			Assert.Equal(tab.TransformPoint(tab.rect.xMax, tab.rect.center.y, 0).x, leader.GetPosition(0).x, 1);
		}

		// J22: an actor without a menu (the System tab's icon) floats a panel; a click brings a panel behind another to the
		// front; it moves and resizes by its corner.
		[Fact]
		public void VisorPanels_MoveResizeFront()
		{
			using var p = open();
			click(p, kTabs + "System/Icon");
			// Two clicks float two panels, one over the other; the second is in front.
			click(p, kTabs + "System/Icon");
			var panels = find(kVisor + "VisorLayer").GetComponentsInChildren<VisorPanel>();
			Assert.Equal(2, panels.Length);
			VisorPanel a = panels[0], b = panels[1];
			Assert.True(b.IsForeground && !a.IsForeground);		// both float by the tab at the strip's left end, one over the other
			click(p, "Main/Canvas/Visor/VisorLayer/ZGroup 1/" + a.name);
			Assert.True(a.IsForeground && !b.IsForeground);
			float x0 = a.TargetRect.x;
			drag(p, a.gameObject, 200, -50);
			// Pointer moves are in screen pixels and the canvas is scaled by 0.864: a 200 px drag
			// moves the panel 200 / 0.864, about 231.5 units.
			Assert.Equal(x0 + 200 / 0.864f, a.TargetRect.x, 1);
			drag(p, a.transform.Find("Grip").gameObject, 60, -40);
			// From 320 by 200 the corner drag of 60, -40 grows the panel to about 389.4 by 246.3;
			// a downward drag makes it taller.
			near(new Vector2(320 + 60 / 0.864f, 200 + 40 / 0.864f), a.RectTransform.sizeDelta);
		}

		// J23: dragging the menu's title bar moves the menu window, its corner resizes it (the menu follows), and a
		// scroll moves a menu taller than the window.
		[Fact]
		public void MenuWindow_DragResizeScroll()
		{
			using var p = open();
			var rect = find(kVisor + "CmdrStacks/CmdrRect").GetComponent<CmdrRect>();
			Vector2 pos0 = rect.RectTransform.anchoredPosition;
			drag(p, find(kStack + "System/Tab"), -300, -100);
			near(pos0 + new Vector2(-300, -100) / 0.864f, rect.RectTransform.anchoredPosition);
			drag(p, find(kVisor + "CmdrStacks/CmdrRect/Grip"), -60, 200);
			// From 360 by 480 the corner drag of -60, 200 shrinks the window to about 290.6 by
			// 248.5.
			near(new Vector2(360 - 60 / 0.864f, 480 - 200 / 0.864f), rect.RectTransform.sizeDelta);
			var scroller = find(kStack + "System/Scroller").GetComponent<RectTransform>();
			// The title bar and the scroller fill the window less 5 units, within one unit.
			Assert.Equal(rect.RectTransform.rect.height - 5, scroller.rect.height + find(kStack + "System/Tab").GetComponent<RectTransform>().rect.height, 1);
			var content = find(kStack + "System/Scroller/Content").GetComponent<RectTransform>();
			// A downward scroll on a menu taller than the shrunken window lifts its content.
			PointerInput.Scroll(scroller.gameObject, -10);
			p.Frames(60);
			Assert.True(content.anchoredPosition.y > 1, content.anchoredPosition + " " + scroller.rect + " " + find(level()).GetComponent<MenuLevel>().ViewSz);
		}

		// Back from a root menu closes its menu window.
		[Fact]
		public void BackFromRoot_Closes()
		{
			using var p = open();
			var ctx = find(kStack + "System").GetComponent<CmdrCtx>();
			var stack = ctx.ParentStack;
			// Popping the root menu leaves the stack empty and must hide its window.
			ctx.PopMenu();
			p.Frames(60);
			Assert.Null(stack.PeekCtx(0));
			Assert.False(stack.CmdrRect.gameObject.activeInHierarchy);
		}

		/// <summary>
		/// The first answer comes through OnAttemptClose; once closing starts, OnPanelClosing swaps
		/// in an answer that removes the dependency, and the panel waits until it is gone.
		/// </summary>
		class Dependency : IPanelDependency
		{
			public Action<bool> Ready;
			public void OnAttemptClose(DockPanel panel, Action<bool> readyToClose) => Ready = readyToClose;
			public void OnPanelClosing(DockPanel panel) => Ready = ok => panel.RemoveDependency(this);
		}

		// Closing a panel with a dependency asks it first and waits for its answer; the closing waits for it to let go.
		[Fact]
		public void ClosingPanel_WaitsForDependency()
		{
			using var p = open();
			var visor = AppSession.Visors[0];
			var dep = new Dependency();
			visor.SysPanel.ParentPanel.AddDependency(dep);
			click(p, kTabs + "System/Close");
			Assert.NotNull(dep.Ready);
			Assert.Single(visor.OpenPanels);
			// Consent to close: the panel starts closing but stays open while the dependency is
			// still attached.
			dep.Ready(true);
			p.Frames(10);
			Assert.Single(visor.OpenPanels);
			// This answer removes the dependency, and only then does the panel close.
			dep.Ready(true);
			p.Frames(10);
			Assert.Empty(visor.OpenPanels);
			Assert.Null(Player.FindPath(kTabs + "System"));
		}

		// Dragging the front menu's title bar ends its window's drag at the release (the pointer-up comes before the
		// end-drag); the ctx enumerator goes on past two panels' stacks that hold no menu.
		[Fact]
		public void TitleDragEnds_EnumeratorPassesEmptyStacks()
		{
			using var p = open();
			var ctx = find(kStack + "System").GetComponent<CmdrCtx>();
			drag(p, find(kStack + "System/Tab"), -100, -50);
			// The drag must be over once the pointer is released, even though the pointer-up
			// arrives before the end-drag.
			Assert.False(ctx.ParentStack.CmdrRect.DragInProgress);
			press(p, kPanel + "SysPanel(Clone)/Web");
			press(p, kTabs + "System/Icon");
			press(p, kPanel + "SysPanel(Clone)/Crates");
			// The menu's own stack goes last, so the enumerator has to pass both menu-less stacks
			// before it finds the context.
			var stacks = AppSession.Visors[0].OpenPanels.Select(panel => panel.CmdrStack).Where(s => s != ctx.ParentStack).Append(ctx.ParentStack).ToList();
			Assert.Equal(3, stacks.Count);
			Assert.Same(ctx, new CmdrCtxEnumerator().Reset(stacks));
		}
	}
}
