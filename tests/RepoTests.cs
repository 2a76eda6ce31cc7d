/*
 * Runs the repo client against a local repo server, with a TestPlayer stepping frames so that
 * replies and callbacks are handled on the frame loop. The helpers connect a session, create a
 * channel through a genesis request, open it with ChRoot.Reset and put entries. Each helper blocks
 * in RunUntil until its callback fires, then asserts that no error came back. The facts cover get,
 * put, sync and cancel through the app's own session, and NodeStore keeping a subtree in sync
 * while a second session commits. They also cover open requests hearing that their session ended,
 * and the error for a missing entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DrabeTo.Repo;
using Google.Protobuf;
using Plan;
using RepoStub;
using Xunit;

namespace Tests
{
	/// <summary>Part 2: the repo client (RepoSession, NodeStore, AttribStore) against the stand-in repo server.</summary>
	public sealed class RepoTests : IDisposable
	{
		readonly TestPlayer _player = new TestPlayer();
		/// <summary>
		/// connect takes its address from _server.Port, not from the constructor argument.
		/// </summary>
		readonly RepoServer _server = new RepoServer(0).Start();

		/// <summary>Writes down what a NodeStore tells its protocol.</summary>
		sealed class Recorder : INodeProtocol
		{
			public readonly List<string> Log = new List<string>();
			/// <summary>
			/// Asking for shallow and deep nodes is why J5 also logs the change to notes/b/c, two
			/// levels below notes.
			/// </summary>
			public KeypathScope NodeScope { get { return KeypathScope.ShallowAndDeep; } }
			public void OnNodeChanged(NodeStore sender, Node node) { Log.Add("changed " + node.Keypath + "=" + node.Text); }
			public bool OnNodeRemoved(string keypath, bool removeAll) { Log.Add("removed " + keypath + (removeAll ? " all" : "")); return false; }
			/// <summary>
			/// The error code is appended only when the event carries one; J5's closing
			/// "Disconnected" entry is written here.
			/// </summary>
			public bool OnNodeEvent(NodeEvent e) { Log.Add(e.EventID + (e.ReqErr != null ? " " + e.ReqErr.Code : "")); return false; }
		}

		public void Dispose()
		{
			_player.Dispose();
			_server.Stop();
		}

		RepoSession connect()
		{
			var sess = new RepoSession { GrpcHostAddr = "127.0.0.1:" + _server.Port };
			_player.Frames(1);	// the frame loop's context, not xunit's: a connect that completes at once starts its reader and writer there
			var connecting = sess.AutoConnect();
			// Waiting with RunUntil keeps frames stepping, so the connect task is polled rather
			// than awaited.
			_player.RunUntil(() => connecting.IsCompleted);
			return sess;
		}

		/// <summary>Makes a channel as ChRoot.CreateChannelGenesisReq asks for one; returns its URI.</summary>
		string genesis(RepoSession sess, string name)
		{
			var req = ChRoot.CreateChannelGenesisReq(new ChInfo { Domain = "plan-systems.org", ChTypeID = "plan/ch/notes", Name = name });
			Node done = null;
			// A request can get several replies, so only the completion message is kept; its Str
			// is appended to the domain, giving for example "plan-systems.org/" + Str.
			sess.IssueReq(req, msg => { if (msg.IsCompletionMsg) done = msg; });
			_player.RunUntil(() => done != null);
			Assert.Null(done.Err);
			return "plan-systems.org/" + done.Str;
		}

		/// <summary>Opens a channel as ChRoot.Reset does: its index entry read.</summary>
		ChRoot open(RepoSession sess, string chURI)
		{
			var root = new ChRoot();
			ReqErr error = null;
			bool loaded = false;
			// The callback sets loaded whether or not it failed, so error is checked only after
			// the wait.
			root.Reset(sess, chURI, (r, err) => { error = err; loaded = true; });
			_player.RunUntil(() => loaded);
			Assert.Null(error);
			return root;
		}

		void put(RepoSession sess, string chURI, Node node)
		{
			bool done = false;
			ReqErr error = null;
			sess.PutEntry(node, chURI, err => { error = err; done = true; });
			_player.RunUntil(() => done);
			Assert.Null(error);
		}

		[Fact]
		public void J4_AppSessionConnects_GetsPutsAndCancels()
		{
			string varsDir = Path.Combine(_player.DataDir, AppSession.kAppDomainName);
			Directory.CreateDirectory(varsDir);
			// The app vars point repo/grpc-host at this server before Main loads, so the app's own
			// session connects here.
			File.WriteAllText(Path.Combine(varsDir, "stargate-app-vars.json"),
				"{\"HostDomain\":\"plan-systems.org\",\"Settings\":{\"repo/grpc-host\":\"127.0.0.1:" + _server.Port + "\"}}");
			_player.Load("Main");
			_player.RunUntil(() => AppSession.Instance.RepoSess != null);
			var sess = AppSession.Instance.RepoSess;
			string chURI = genesis(sess, "J4");

			put(sess, chURI, new Node { Keypath = "notes/a", Text = "hello" });
			Node got = null;
			sess.GetEntry(chURI, "notes/a", (node, err) => got = node);
			_player.RunUntil(() => got != null);
			Assert.Equal("hello", got.Text);

			var syncReq = new ChReq { ChURI = chURI, GetOp = new GetOp { Keypath = "notes/", Scope = KeypathScope.Shallow, MaintainSync = true } };
			var msgs = new List<Node>();
			sess.IssueReq(syncReq, msgs.Add);
			// The first reply is notes/a's update, then ChSyncResume once the existing entries are
			// sent; the request stays open.
			_player.RunUntil(() => msgs.Count == 2);
			Assert.Equal(new[] { NodeOp.NodeUpdate, NodeOp.ChSyncResume }, new[] { msgs[0].Op, msgs[1].Op });
			// Cancelling an open sync request brings one more reply, carrying ReqCanceled.
			sess.CancelReq(syncReq.ReqID);
			_player.RunUntil(() => msgs.Count == 3);
			Assert.Equal(ErrCode.ReqCanceled, msgs[2].Err.Code);
		}

		[Fact]
		public void J5_NodeStoreKeepsSubtreeInSync_WhileAnotherClientCommits()
		{
			RepoSession sess = connect(), other = connect();
			string chURI = genesis(sess, "J5");
			put(other, chURI, new Node { Keypath = "notes/a", Text = "first" });

			var rec = new Recorder();
			var store = new NodeStore(rec);
			store.StartSync(open(sess, chURI), "notes");
			// Two entries: notes/a's value, then SyncComplete.
			_player.RunUntil(() => rec.Log.Count == 2);

			// talk0/x is outside notes and logs nothing, so only notes/b/c moves the count from 2
			// to 4.
			put(other, chURI, new Node { Keypath = "talk0/x", Text = "elsewhere" });
			put(other, chURI, new Node { Keypath = "notes/b/c", Text = "deep" });
			_player.RunUntil(() => rec.Log.Count == 4);

			var a = new Node { Keypath = "notes/a" };
			// The new revision is committed through the store's own session, and the store hears
			// its own write back: two more entries.
			Node second = Node.NewRev(a);
			second.Text = "second";
			store.PutNode(second);
			_player.RunUntil(() => rec.Log.Count == 6);
			put(other, chURI, Node.RemoveNodeRev(a, true));
			_player.RunUntil(() => rec.Log.Count == 8);
			// CancelSync logs "Disconnected" at once; the assertion below expects it as the ninth
			// entry without any further wait.
			store.CancelSync();

			Assert.Equal(new[] {
				"changed notes/a=first", "SyncComplete", "changed notes/b/c=deep", "SyncComplete",
				"changed notes/a=second", "SyncComplete", "removed notes/a all", "SyncComplete", "Disconnected" }, rec.Log);
		}

		[Fact]
		public void SessionEnds_OpenRequestsHearIt_ReconnectSendsOnlyNewRequests()
		{
			var sess = connect();
			string chURI = genesis(sess, "ends");
			// The watch holds one open sync request whose first reply has arrived; its second
			// reply should report how the session ended.
			List<Node> watch() {
				var msgs = new List<Node>();
				sess.IssueReq(new ChReq { ChURI = chURI, GetOp = new GetOp { Keypath = "watch", Scope = KeypathScope.EntryAtKeypath, MaintainSync = true } }, msgs.Add);
				_player.RunUntil(() => msgs.Count == 1);
				return msgs;
			}
			// After the Disconnected reply, the session reconnects and a put checks that it works
			// again.
			void reconnect(List<Node> watched) {
				_player.RunUntil(() => watched.Count == 2);
				Assert.Equal(ErrCode.Disconnected, watched[1].Err.Code);
				var connecting = sess.AutoConnect();
				_player.RunUntil(() => connecting.IsCompleted);
				put(sess, chURI, new Node { Keypath = "notes/a", Text = "after" });
			}

			var watched = watch();			// the server drops the session
			_server.Stop();
			_server.Start();
			reconnect(watched);

			watched = watch();				// a request's delegate throws on its reply
			// A throwing reply delegate has to end the session, since reconnect expects the watch
			// to hear Disconnected.
			sess.GetEntry(chURI, "__index__", (node, err) => { if (node != null) throw new InvalidOperationException("delegate failed"); });
			reconnect(watched);

			watched = watch();				// the app disconnects with two puts still queued
			// ShutdownAsync is not awaited; the two puts queued after it fail with Disconnected
			// and are never stored, which the InvalidKeypath gets confirm.
			sess.ShutdownAsync();
			var errs = new List<ReqErr>();
			sess.PutEntry(new Node { Keypath = "lost/0" }, chURI, errs.Add);
			sess.PutEntry(new Node { Keypath = "lost/1" }, chURI, errs.Add);
			reconnect(watched);
			Assert.Equal(new[] { ErrCode.Disconnected, ErrCode.Disconnected }, errs.ConvertAll(err => err.Code));
			foreach (string keypath in new[] { "lost/0", "lost/1" }) {
				string got = null;
				sess.GetEntry(chURI, keypath, (node, err) => got = node != null ? "stored" : err.Code.ToString());
				_player.RunUntil(() => got != null);
				Assert.Equal("InvalidKeypath", got);
			}
		}

		[Fact]
		public void GetOfMissingEntry_ReportsError()
		{
			var sess = connect();
			string chURI = genesis(sess, "x");
			ReqErr error = null;
			sess.GetEntry(chURI, "notes/none", (node, err) => error = err);
			_player.RunUntil(() => error != null);
			Assert.Equal(ErrCode.InvalidKeypath, error.Code);
		}
	}
}
