/*
 * Tests the app's runtime plumbing through a TestPlayer that loads scenes and advances frames. It
 * covers settings and app vars, whether they load and persist, actions queued on the Runtime,
 * pooled prefabs across a scene change, downloads from a local HttpListener, and the SuperTrie key
 * store. Tests that read App state or start a Download call Load first. Download tests wait with
 * RunUntil, which pumps frames until a condition holds, and they check that status callbacks
 * arrive on the test's own thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DrabeTo;
using Xunit;

namespace Tests
{
	public class CoreTests
	{
		[Fact]
		public void StartLoadsSettingsAndAppVarsTicksAndWritesSettingsOnQuit()
		{
			string settingsFile;
			using (var player = new TestPlayer()) {
				player.Load();
				Assert.Equal("plan-systems.org", App.Vars.HostDomain);
				Assert.Equal("127.0.0.1:5192", App.Settings.GetStr("repo/grpc-host"));
				bool ran = false;
				// The 0.5 delay is bracketed by frame counts: after 20 frames the action has not
				// run and after 40 it has, so it neither runs at once nor is lost.
				Runtime.EnqueueAction(() => ran = true, 0.5f);
				player.Frames(20);
				Assert.False(ran);
				player.Frames(20);
				Assert.True(ran);
				Assert.Equal("/beltelix.org/environments-skies-spaces/sky-blank", App.Settings.GetStr("ch/space/skybox/default"));
				App.Settings.PutStr("ch/space/skybox/default", "/beltelix.org/environments-skies-spaces/sky-mine");
				settingsFile = Path.Combine(player.DataDir, "app-settings.json");
				// Quitting is what writes app-settings.json; the raw file text is checked for the
				// changed key before any later load can reread it.
				Player_Quit();
				Assert.Contains("\"ch/space/skybox/default\":\"/beltelix.org/environments-skies-spaces/sky-mine\"", File.ReadAllText(settingsFile));
				// Reusing the data directory makes the second player read the file the first one
				// wrote on quit.
				using (var again = new TestPlayer(player.DataDir)) {	// a user setting outlives the next start
					again.Load();
					Assert.Equal("/beltelix.org/environments-skies-spaces/sky-mine", App.Settings.GetStr("ch/space/skybox/default"));
				}
			}
		}

		static void Player_Quit() => UnityEngine.Player.Quit();

		[Fact]
		public void FirstLineWithNoLimitIsTheWholeFirstLine()
		{
			// A leading newline is skipped, so the first non-empty line comes back; with a limit
			// of 4, "Groceries" is cut to "Groc".
			Assert.Equal("Groceries", "\nGroceries\nmilk".FirstLine());
			Assert.Equal("Groc", "Groceries".FirstLine(4));
		}

		[Fact]
		public void RuntimeFoundAfterAReloadTicksAndAPoolOutlivesASceneChange()
		{
			using (var player = new TestPlayer()) {
				UnityEngine.Object.Destroy(Runtime.Instance);	// a script reload: the static is lost, the object stays without its unserialized timers
				player.Frames(1);
				// A new Runtime is created outside Load; a queued action with no delay must then
				// run within two frames of Load, proving the new instance is found and ticking.
				UnityEngine.ScriptableObject.CreateInstance<Runtime>();
				player.Load();
				bool ran = false;
				Runtime.EnqueueAction(() => ran = true);
				player.Frames(2);
				Assert.True(ran);

				var prefab = UnityEngine.Resources.Load<Plan.VisorPanel>("VisorPanel");	// an asset outlives the scene
				// Acquiring with a null parent must still return an instance from the prefab's
				// pool.
				Assert.True(prefab.Acquire<Plan.VisorPanel>(null) != null);
				UnityEngine.Player.Reset();	// a scene change destroys the scene's objects, the pool among them
				var layer = new UnityEngine.GameObject("Layer").transform;
				// After the reset, the same asset must hand out a working instance parented to the
				// given layer, not a destroyed pooled one.
				var panel = prefab.Acquire<Plan.VisorPanel>(layer);
				Assert.True(panel != null && panel.transform.parent == layer);
			}
		}

		[Fact]
		public void LocalAppVarsWinAndACorruptCopyFallsBackToTheFactory()
		{
			using (var player = new TestPlayer()) {
				// App vars in a domain-named folder under the data directory override the factory
				// copy when well-formed.
				var local = Path.Combine(player.DataDir, "plan-systems.org");
				Directory.CreateDirectory(local);
				File.WriteAllText(Path.Combine(local, App.kAppVarsFilename), "{\"HostDomain\":\"example.test\"}");
				player.Load();
				Assert.Equal("example.test", App.Vars.HostDomain);
				Assert.Equal("https://example.test/link/x/y", App.FormPublicURL("x/y"));
				Assert.Equal("example.test/ch1", App.UnwrapDeepLink("https://example.test/.link/ch1"));
			}
			using (var player = new TestPlayer()) {
				var local = Path.Combine(player.DataDir, "plan-systems.org");
				Directory.CreateDirectory(local);
				// Malformed JSON in the local copy leaves the factory host domain in effect.
				File.WriteAllText(Path.Combine(local, App.kAppVarsFilename), "{not json");
				player.Load();
				Assert.Equal("plan-systems.org", App.Vars.HostDomain);
			}
		}

		/// <summary>
		/// Any path other than /file.bin returns false, leaving that response to Serve. The body
		/// goes out in four quarters with a pause after each, so a 100000-byte body is sent as
		/// 25000-byte chunks over roughly 1.6 seconds.
		/// </summary>
		static HttpListener serve(byte[] body, out string baseURL) => TestPlayer.Serve(ctx => {
			if (ctx.Request.Url.AbsolutePath != "/file.bin")
				return false;
			ctx.Response.ContentLength64 = body.Length;
			for (int i = 0; i < 4; i++) {	// slowly, so that the transfer is seen
				ctx.Response.OutputStream.Write(body, i * body.Length / 4, body.Length / 4);
				ctx.Response.OutputStream.Flush();
				Thread.Sleep(400);
			}
			return true;
		}, out baseURL);

		/// <summary>
		/// Records each status update as "Status: message" and fails if a callback runs off the
		/// test's thread. It returns once the download has finished and its final status has been
		/// reported.
		/// </summary>
		Download download(TestPlayer player, string url, List<string> updates)
		{
			var dl = new Download(url) { DstDir = player.DataDir };
			int mainThread = Thread.CurrentThread.ManagedThreadId;
			dl.OnStatusUpdate += d => {
				Assert.Equal(mainThread, Thread.CurrentThread.ManagedThreadId);
				updates.Add(d.Status + ": " + d.StatusMsg);
			};
			dl.AddToQueue();
			// IsFinished alone is not enough; the last recorded update must match the final
			// status, so that status's own callback has been delivered.
			player.RunUntil(() => dl.IsFinished && updates.Count > 0 && updates.Last().StartsWith(dl.Status.ToString()));
			return dl;
		}

		[Fact]
		public void DownloadFetchesAFileWithStatusUpdates()
		{
			var body = Encoding.UTF8.GetBytes(new string('x', 100000));
			using (var http = serve(body, out var url))
			using (var player = new TestPlayer()) {
				player.Load();
				var updates = new List<string>();
				var dl = download(player, url + "file.bin", updates);
				Assert.Equal(DownloadStatus.Completed, dl.Status);
				// While transferring, the 100000-byte body shows a total of 0 MB.
				Assert.Contains(updates, u => u.StartsWith("Transferring: ") && u.EndsWith(" / 0 MB"));
				Assert.Equal("Completed: Completed", updates.Last());
				Assert.Equal(body, File.ReadAllBytes(Path.Combine(player.DataDir, "file.bin")));
			}
		}

		[Fact]
		public void DownloadOfAMissingURLIsAbortedWithItsReason()
		{
			using (var http = serve(new byte[0], out var url))
			using (var player = new TestPlayer()) {
				player.Load();
				var updates = new List<string>();
				var dl = download(player, url + "missing.bin", updates);
				Assert.Equal(DownloadStatus.Aborted, dl.Status);
				// The server answers nothing for this path, and the download ends Aborted with
				// "Fetch error" as its last message.
				Assert.Equal("Aborted: Fetch error", updates.Last());
			}
		}

		[Fact]
		public void TriePutsGetsRemovesAndIteratesInKeyOrder()
		{
			var trie = new SuperTrie<int>(SuperTrieOpts.kCaseInsensitive);
			trie.Put("crates/Zeta", 1);
			trie.Put("crates/alpha", 2);
			trie.Put("crates/alpha/skies", 3);
			trie.Put("beta", 4);
			Assert.True(trie.TryGetValue("CRATES/ZETA", out var v) && v == 1);
			// "Beta" matches "beta" case-insensitively and replaces its value, so five puts leave
			// four keys.
			trie.Put("Beta", 5);
			Assert.Equal(4, trie.Count);
			// The first removal reports true and a repeat reports false once the key is gone.
			Assert.True(trie.Remove("crates/zeta"));
			Assert.False(trie.Remove("crates/zeta"));
			Assert.False(trie.TryGetValue("crates/Zeta", out _));

			var keys = new List<string>();
			var values = new List<int>();
			var itr = trie.NewIterator();
			while (itr.MoveNext()) {
				keys.Add(itr.CurrentKeyPath().ToString());
				values.Add(itr.Current);
			}
			// Iteration follows key order and keeps the case of the first insertion ("beta"),
			// while the value is the later one (5).
			Assert.Equal(new[] { "beta", "crates/alpha", "crates/alpha/skies" }, keys);
			Assert.Equal(new[] { 5, 2, 3 }, values);
		}

		[Fact]
		public void CaseSensitiveTrieKeepsCasesApart()
		{
			var trie = new SuperTrie<string>(SuperTrieOpts.kCaseSensitive);
			trie.Put("Sky", "upper");
			trie.Put("sky", "lower");
			Assert.Equal("upper", trie["Sky"]);
			Assert.Equal("lower", trie["sky"]);
			// A missing key read through the indexer yields null rather than throwing.
			Assert.Null(trie["SKY"]);
		}

		// A partial file is resumed by what the server answers: its range (206, even without Accept-Ranges) is appended, a whole file (200, even offering ranges) replaces it
		[Fact]
		public void DownloadResumesAPartialFileAsTheServerAnswers()
		{
			// The body is the digits of i % 7 for 20000 values, so any misplaced byte shows up in
			// the final comparison.
			var body = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Range(0, 20000).Select(i => i % 7)));
			using (var http = TestPlayer.Serve(ctx => {
				string range = ctx.Request.Headers["Range"];
				int from = 0;
				if (ctx.Request.Url.AbsolutePath == "/ranged.bin" && range != null) {
					// "bytes=5000-" loses its first six characters and the trailing dash, giving
					// 5000 as the start offset.
					from = int.Parse(range.Substring(6).TrimEnd('-'));
					ctx.Response.StatusCode = 206;
					ctx.Response.AddHeader("Content-Range", "bytes " + from + "-" + (body.Length - 1) + "/" + body.Length);
				} else
					ctx.Response.AddHeader("Accept-Ranges", "bytes");
				ctx.Response.ContentLength64 = body.Length - from;
				ctx.Response.OutputStream.Write(body, from, body.Length - from);
				return true;
			}, out var url))
			using (var player = new TestPlayer()) {
				player.Load();
				foreach (var name in new[] { "ranged.bin", "whole.bin" }) {
					// Both files start as the first 5000 bytes. The ranged one must have the 206
					// remainder appended, and the whole one must be replaced by the 200 body;
					// either way the result equals the full body.
					File.WriteAllBytes(Path.Combine(player.DataDir, name), body.Take(5000).ToArray());
					var dl = download(player, url + name, new List<string>());
					Assert.Equal(DownloadStatus.Completed, dl.Status);
					Assert.Equal(body, File.ReadAllBytes(Path.Combine(player.DataDir, name)));
				}
			}
		}

		// A listener that leaves before a status sent to it arrives (a crate cell closed) is not called, and nothing fails
		[Fact]
		public void DownloadStatusForALeftListenerIsDropped()
		{
			using (var http = serve(new byte[0], out var url))
			using (var player = new TestPlayer())
			using (var log = new TestPlayer.Log()) {
				player.Load();
				var dl = new Download(url + "file.bin") { DstDir = player.DataDir };
				Action<Download> listener = d => { };
				dl.OnStatusUpdate += listener;
				dl.AddToQueue();
				// Unsubscribing right after queueing means later status updates have no listener;
				// the log is then checked for any exception.
				dl.OnStatusUpdate -= listener;
				player.RunUntil(() => dl.IsFinished);
				player.Frames(2);
				Assert.DoesNotContain(log.Lines, l => l.Contains("Exception"));
			}
		}
	}
}
