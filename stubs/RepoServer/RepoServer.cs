// Stands in for the repo server: channels of keypath entries held in memory (from a store file, if one is given), served over RepoGrpc (Grpc.Core) on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DrabeTo.Repo;
using Google.Protobuf;
using Grpc.Core;

namespace RepoStub
{
	/// <summary>
	/// Start() listens on 127.0.0.1:Port (port 0 takes a free one, then Port tells it); Stop() ends every session.
	/// Keypaths are relative to a channel ("domain/chID"); a trailing '/' names the same subtree.
	/// </summary>
	public class RepoServer : RepoGrpc.RepoGrpcBase
	{
		class Session
		{
			public readonly System.Threading.Channels.Channel<Node> Outbox = System.Threading.Channels.Channel.CreateUnbounded<Node>();
			public void Send(Node msg) { Outbox.Writer.TryWrite(msg); }
		}

		/// <summary>An open sync request: later commits under its keypath are sent to it.</summary>
		class Sub
		{
			public Session Sess;
			public int ReqID;
			public string ChURI, Keypath;
			public KeypathScope Scope;

			public bool Covers(string keypath)
			{
				switch (Scope) {
					case KeypathScope.Shallow:
						int slash = keypath.LastIndexOf('/');
						return (slash < 0 ? "" : keypath.Substring(0, slash)) == Keypath;
					case KeypathScope.ShallowAndDeep:
						return Keypath.Length == 0 ? keypath.Length > 0 : keypath.StartsWith(Keypath + "/", StringComparison.Ordinal);
					default:
						return keypath == Keypath;
				}
			}
		}

		readonly object _lock = new object();
		readonly Dictionary<string, SortedDictionary<string, Node>> _chs = new Dictionary<string, SortedDictionary<string, Node>>();
		readonly List<Sub> _subs = new List<Sub>();
		Server _server;

		public int Port { get; private set; }

		public RepoServer(int port = 5192) { Port = port; }

		public RepoServer Start()
		{
			_server = new Server {
				Services = { RepoGrpc.BindService(this) },
				Ports = { new ServerPort("127.0.0.1", Port, ServerCredentials.Insecure) },
			};
			_server.Start();
			Port = _server.Ports.First().BoundPort;
			return this;
		}

		/// <summary>Loads channels and their entries from a store file: {"domain/chID": [entry, ...], ...}, each entry a Node in
		/// protobuf JSON (e.g. {"Keypath": "__index__", "TypeID": "plan/ch/space"}).</summary>
		public RepoServer Load(string storeFile)
		{
			using var doc = System.Text.Json.JsonDocument.Parse(System.IO.File.ReadAllText(storeFile));
			foreach (var ch in doc.RootElement.EnumerateObject()) {
				var txOp = new TxOp();
				foreach (var entry in ch.Value.EnumerateArray())
					txOp.Entries.Add(Node.Parser.ParseJson(entry.GetRawText()));
				lock (_lock) commit(ch.Name, _chs[ch.Name] = new SortedDictionary<string, Node>(StringComparer.Ordinal), txOp);
			}
			return this;
		}

		public void Stop()
		{
			var server = _server;
			if (server != null)		// off the caller's thread: its synchronisation context may be the blocked frame loop's
				Task.Run(() => server.KillAsync()).Wait();
			_server = null;
		}

		static int Main(string[] args)
		{
			var server = new RepoServer(args.Length > 0 ? int.Parse(args[0]) : 5192);
			if (args.Length > 1)
				server.Load(args[1]);
			server.Start();
			Console.WriteLine("repo server listening on 127.0.0.1:" + server.Port + " (Ctrl-C stops it)");
			var stop = new ManualResetEventSlim();
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			stop.Wait();
			server.Stop();
			return 0;
		}

		public override async Task RepoServiceSession(IAsyncStreamReader<ChReq> requests, IServerStreamWriter<Node> replies, ServerCallContext context)
		{
			var sess = new Session();
			var writer = Task.Run(async () => {
				try {
					await foreach (var msg in sess.Outbox.Reader.ReadAllAsync())
						await replies.WriteAsync(msg);
				}
				catch (Exception) { }		// the client went away
			});
			try {
				while (await requests.MoveNext(context.CancellationToken))
					lock (_lock) handle(sess, requests.Current);
			}
			catch (Exception) { }			// canceled, or the server stopped
			lock (_lock) _subs.RemoveAll(sub => sub.Sess == sess);
			sess.Outbox.Writer.TryComplete();
			await writer;
		}

		void handle(Session sess, ChReq req)
		{
			if (req.ReqOp == ChReqOp.CancelReq) {
				int i = _subs.FindIndex(sub => sub.Sess == sess && sub.ReqID == req.ReqID);
				if (i >= 0) {
					_subs.RemoveAt(i);
					sess.Send(discarded(req.ReqID, ErrCode.ReqCanceled, "request canceled"));
				}
				return;
			}
			if (req.ReqOp != ChReqOp.Auto || (req.GetOp == null && req.TxOp == null)) {
				sess.Send(discarded(req.ReqID, ErrCode.UnsupporteReqOp, "unsupported request"));
				return;
			}

			string chURI;
			SortedDictionary<string, Node> entries;
			if (req.TxOp != null && req.TxOp.ChannelGenesis) {	// ChURI is the domain: make a channel there
				if (req.ChURI.Length == 0) {
					sess.Send(discarded(req.ReqID, ErrCode.DomainNotFound, "no domain given"));
					return;
				}
				string chID = Plan.Util.NewGuidBase64u();
				chURI = req.ChURI.TrimEnd('/') + "/" + chID;
				_chs[chURI] = entries = new SortedDictionary<string, Node>(StringComparer.Ordinal);
				commit(chURI, entries, req.TxOp);
				sess.Send(new Node { Op = NodeOp.ReqComplete, ReqID = req.ReqID, Str = chID });
				return;
			}

			string[] parts = req.ChURI.Split('/');		// "domain/chID[/state]"
			chURI = parts.Length > 1 ? parts[0] + "/" + parts[1] : req.ChURI;
			if (!_chs.TryGetValue(chURI, out entries)) {
				sess.Send(discarded(req.ReqID, ErrCode.FailedToOpenChUri, "no channel " + req.ChURI));
				return;
			}

			if (req.TxOp != null) {
				commit(chURI, entries, req.TxOp);
				sess.Send(new Node { Op = NodeOp.ReqComplete, ReqID = req.ReqID });
				return;
			}

			GetOp get = req.GetOp;
			var sub = new Sub { Sess = sess, ReqID = req.ReqID, ChURI = chURI, Keypath = get.Keypath.TrimEnd('/'), Scope = get.Scope };
			if (!get.MaintainSync && sub.Scope <= KeypathScope.EntryAtKeypath && !entries.ContainsKey(sub.Keypath)) {
				sess.Send(discarded(req.ReqID, ErrCode.InvalidKeypath, "no entry at " + sub.Keypath));
				return;
			}
			foreach (var entry in entries.Values)
				if (sub.Covers(entry.Keypath))
					sess.Send(reply(entry, req.ReqID, get.MaintainSync ? NodeOp.NodeUpdate : NodeOp.Ret));
			if (get.MaintainSync) {
				_subs.Add(sub);
				sess.Send(new Node { Op = NodeOp.ChSyncResume, ReqID = req.ReqID });
			}
			else {
				sess.Send(new Node { Op = NodeOp.ReqComplete, ReqID = req.ReqID });
			}
		}

		/// <summary>Stores (or removes) each entry, then sends it to the sync requests it falls under.</summary>
		void commit(string chURI, SortedDictionary<string, Node> entries, TxOp txOp)
		{
			var synced = new List<Sub>();
			foreach (var txEntry in txOp.Entries) {
				Node entry = reply(txEntry, 0, txEntry.Op);
				string keypath = entry.Keypath = entry.Keypath.TrimEnd('/');
				if (entry.Op == NodeOp.NodeRemove) {
					entries.Remove(keypath);
				}
				else if (entry.Op == NodeOp.NodeRemoveAll) {
					foreach (var key in entries.Keys.Where(k => k == keypath || k.StartsWith(keypath + "/", StringComparison.Ordinal)).ToList())
						entries.Remove(key);
				}
				else {
					entry.Op = NodeOp.NodeUpdate;
					if (entry.RevID == 0)
						entry.RevID = Node.NewRev(null).RevID;
					entries[keypath] = entry;
				}
				foreach (var sub in _subs) {
					if (sub.ChURI == chURI && sub.Covers(keypath)) {
						sub.Sess.Send(reply(entry, sub.ReqID, entry.Op));
						if (!synced.Contains(sub))
							synced.Add(sub);
					}
				}
			}
			foreach (var sub in synced)
				sub.Sess.Send(new Node { Op = NodeOp.ChSyncResume, ReqID = sub.ReqID });
		}

		static Node reply(Node entry, int reqID, NodeOp op)
		{
			Node msg = entry.Clone();
			msg.ReqID = reqID;
			msg.Op = op;
			return msg;
		}

		static Node discarded(int reqID, ErrCode code, string msg)
		{
			return new Node { Op = NodeOp.ReqDiscarded, ReqID = reqID, Attachment = new ReqErr { Code = code, Msg = msg }.ToByteString() };
		}
	}
}
