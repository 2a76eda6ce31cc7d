/*
 * Keeps one two-way gRPC stream open to a repo service and carries many requests over it.
 * AutoConnect opens the channel and the stream. It then starts a background writer and a
 * background reader. The writer drains a queue of outgoing requests. The reader batches incoming
 * nodes and hands them to each request's handler on the Unity main thread. Each request gets an ID
 * that maps to its handler in _openReqs until a completion node arrives. When the stream ends or
 * fails, the reader tears the connection down and tells every open handler that its request was
 * discarded.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Google.Protobuf;
using UnityEngine;
using UnityAsync;


namespace DrabeTo.Repo {

	public class RepoSession {

        private string _grpcHostAddr;
        private Grpc.Core.Channel _grpcChannel;
        private RepoGrpc.RepoGrpcClient _grpcClient;
        private Grpc.Core.AsyncDuplexStreamingCall<ChReq, Node> _sess;
        private CancellationTokenSource _sessCancel;

        public string GrpcHostAddr { set { _grpcHostAddr = value; } }

        public async Task AutoConnect() {
            // Connects only while no channel exists; cleanup nulls the channel, so a later call
            // reconnects after a drop.
            if (this._grpcChannel == null) {
                try {
                    // The text after the last colon is parsed as the port. With no colon, the
                    // whole string is the host and Const.DefaultGrpcServicePort is used.
                    int colonPos = _grpcHostAddr.LastIndexOf(':'), grpcPort = (int)Const.DefaultGrpcServicePort;
                    string host = _grpcHostAddr;
                    if (colonPos >= 0) {
                        host = _grpcHostAddr.Substring(0, colonPos);
                        grpcPort = int.Parse(_grpcHostAddr.Substring(colonPos + 1));
                    }

                    _grpcChannel = new Grpc.Core.Channel(host, grpcPort, Grpc.Core.ChannelCredentials.Insecure);
                    _grpcClient = new RepoGrpc.RepoGrpcClient(_grpcChannel);

                    // The channel is connected and _sess and _sessCancel are set before the reader
                    // and writer start, because both read those fields on entry.
                    await _grpcChannel.ConnectAsync();
                    _sessCancel = new CancellationTokenSource();
                    _sess = _grpcClient.RepoServiceSession(cancellationToken: _sessCancel.Token);
                    // Both are async void and run on their own; AutoConnect returns without
                    // waiting for them.
                    this.sessReader();
                    this.sessWriter();
                }
                catch (Grpc.Core.RpcException exc) {
                    Debug.LogException(exc);
                    // On a failed connect the channel is shut down and cleanup resets the fields,
                    // which leaves the session disconnected.
                    await _grpcChannel.ShutdownAsync();
                    this.cleanup();
                }
            }
        }
        
        /// <summary>
        /// Only cancels the token; the reader then leaves its loop and does the teardown.
        /// </summary>
        public void ShutdownAsync() {
            _sessCancel?.Cancel();
        }


        public void IssueReq(ChReq chReq, NodeHandler reqDelegate = null) {

            // With no session the handler gets a ReqDiscarded node at once and nothing is queued.
            if (this._sess == null) {   // we're disconnected
                if (reqDelegate != null) {
                    reqDelegate(new Node(){ Op = NodeOp.ReqDiscarded });
                }
                return;
            }

            // A cancel request keeps the ReqID of the request it targets and registers no handler.
            if (chReq.ReqOp != ChReqOp.CancelReq) { // cancel-reqs aren't "open reqs"
                chReq.ReqID = nextChReqID();
                _openReqs[chReq.ReqID] = reqDelegate;
            }
            // Each enqueue is paired with one semaphore release, so the writer wakes once per
            // queued request.
            _reqOutbox.Enqueue(chReq);
            _reqOutboxCount.Release();
        }


        public void PutEntry(Node entry, string chURI, Action<ReqErr> onComplete = null) {
            var chReq = new ChReq() { ChURI = chURI, TxOp = new TxOp() { } };
            chReq.TxOp.Entries.Add(entry);
            if (onComplete != null) {
                // onComplete fires only for the completion node, with the error that IsComplete
                // reports; other nodes for this request are ignored.
                IssueReq(chReq, (Node msg) => {
                    if (msg.IsComplete(out var err)) {
                        onComplete(err);
                    }
                });
            }
            else {
                IssueReq(chReq, null);
            }
        }
        
        public void GetEntry(string chURI, string keypath, Action<Node, ReqErr> onGet) {
            var chReq = new ChReq() { ChURI = chURI, GetOp = new GetOp() { Keypath = keypath, Scope = KeypathScope.EntryAtKeypath } };

            // A Ret node goes to onGet with no error; any other node reaches onGet only when it
            // carries an Err.
            IssueReq(chReq, (Node msg) => {
                if (msg.Op == NodeOp.Ret) {
                    onGet(msg, null);
                }
                else {
                    var err = msg.Err;
                    if (err != null) {
                        onGet(null, err);
                    }
                }
            });
        }
        
        public void CancelReq(int reqID) {
            // Only IDs still in _openReqs are cancelled; finished or unknown IDs send nothing.
            if (_openReqs.TryGetValue(reqID, out var reqResp)) {
                var chReq = new ChReq() { ReqOp = ChReqOp.CancelReq, ReqID = reqID };
                this.IssueReq(chReq, null);
            }
        }

        private void discardAllReqs(ErrCode errCode, string errMsg = null) {
            var errValue = new ReqErr() { Code = errCode };
            if (!string.IsNullOrEmpty(errMsg))
                errValue.Msg = errMsg;

            // One node instance is reused for every handler, with its ReqID overwritten before
            // each call.
            var discardMsg = new Node() {
                Op = NodeOp.ReqDiscarded,
                Attachment = errValue.ToByteString()
            };


            foreach (var pair in this._openReqs) {
                var reqDel = pair.Value;
                if (reqDel != null) {
                    discardMsg.ReqID = pair.Key;
                    reqDel(discardMsg);
                }
            }
            // Clearing afterwards means later nodes for these IDs find no handler.
            this._openReqs.Clear();
        }

        private int nextChReqID() {
            int reqID;
            do {
                reqID = _nextChReqID;
                // IDs count up from 1 and wrap: from 0xfffffff the next is 0x10000000, and after
                // that 1 + 0 = 1. IDs still open are skipped, and 0 is never returned.
                _nextChReqID = 1 + (_nextChReqID & 0xfffffff);
            } while (_openReqs.ContainsKey(reqID));
            return reqID;
        }

        public RepoGrpc.RepoGrpcClient GrpcClient { get { return _grpcClient; } }

        private int _nextChReqID = 1;
        private Dictionary<int, NodeHandler> _openReqs = new Dictionary<int, NodeHandler>();
        /// <summary>
        /// Capacity matches the flush threshold of 100 in sessReader.
        /// </summary>
        private List<Node> _nodeBatch = new List<Node>(100);
        private ConcurrentQueue<ChReq> _reqOutbox = new ConcurrentQueue<ChReq>();
        /// <summary>
        /// Counts queued requests; sessWriter waits on it.
        /// </summary>
        private SemaphoreSlim _reqOutboxCount = new SemaphoreSlim(0);

		async void sessReader() {
            string closeMsg = null;
            // Stream reads run off the main thread.
            await Await.BackgroundSyncContext();
            var respStream = _sess.ResponseStream;
            var cancelToken = _sessCancel.Token;
            try {
                bool hasMore = true;
                while (hasMore) {
                    hasMore = await respStream.MoveNext(cancelToken);
                    bool flush = true;
                    if (hasMore) {
                        Node node = respStream.Current;
                        _nodeBatch.Add(node);

                        // Nodes with IsNodeOp set are held until 100 have built up. Any other
                        // node, or the end of the stream, flushes the batch at once; for example,
                        // 40 node-op nodes followed by one other node dispatch all 41 together.
                        if (node.IsNodeOp) {
                            flush = (_nodeBatch.Count >= 100);
                        }
                    }

                    if (flush && _nodeBatch.Count > 0) {
                        // Once cancellation is requested, a pending batch is dropped without
                        // dispatch.
                        if (!_sessCancel.IsCancellationRequested) {
                            // Handlers run on the Unity main thread; the loop then goes back to
                            // the background.
                            await Await.UnitySyncContext();
                            dispatchNodes(_nodeBatch);
                            await Await.BackgroundSyncContext();
                        }
                        _nodeBatch.Clear();
                    }
                }
                closeMsg = "response stream closed";
            }
            catch (Exception exc) {
                closeMsg = exc.ToString();
            }

            // Teardown runs on the main thread, the same one that runs dispatchNodes.
            await Await.UnitySyncContext();   // Inject main thread

            if (closeMsg != null)
                Debug.Log(closeMsg);

            this.LogInfo("RepoSession CLOSED (" + closeMsg + ")");

            await _grpcChannel.ShutdownAsync();  // Wait
            // cleanup runs before discardAllReqs, so handlers that call IssueReq see no session
            // and get ReqDiscarded at once.
            cleanup();

            // Tell reqDelegates that their reqs were discarded, since we've disconnected from the core service
            discardAllReqs(ErrCode.Disconnected);
        }
        
		async void sessWriter() {
            await Await.BackgroundSyncContext();
            try {
                var reqStream = _sess.RequestStream;
                var cancelToken = _sessCancel.Token;
                while (true) {
                    // WaitAsync throws OperationCanceledException once the token is cancelled,
                    // which ends the loop.
                    await _reqOutboxCount.WaitAsync(cancelToken);
                    if (_reqOutbox.TryDequeue(out var reqMsg)) {
                        await reqStream.WriteAsync(reqMsg);
                    }
                }
            }
            catch (OperationCanceledException) {
            }
            catch (Exception) {
            }

            await Await.UnitySyncContext();   // Inject main thread
        }
        
        private void cleanup() {
            if (_sess != null) {
                _sess.Dispose();
                _sess = null;
            }
            if (_sessCancel != null) {
                // Cancelling here also releases a writer still waiting on the semaphore.
                _sessCancel.Cancel();
                _sessCancel.Dispose();
                _sessCancel = null;
            }
            _grpcClient = null;
            _grpcChannel = null;
            // Each dropped request takes one count back off the semaphore with a non-blocking
            // Wait(0), which keeps the count and the queue in step.
            while (_reqOutbox.TryDequeue(out _)) {
                _reqOutboxCount.Wait(0);
            }
        }

        private void dispatchNodes(List<Node> msgs) {
            NodeHandler reqDel = null;
            int reqID = 0;
            int nMsgs = msgs.Count;
            for (int i = 0; i < nMsgs; i++) {
                Node node = msgs[i];
                int nodeReqID = node.ReqID; // opt; avoids a method call
                // The handler is looked up only when the ReqID changes, so a run of nodes for one
                // request costs one lookup; for example, IDs 5, 5, 7 make two lookups. A failed
                // lookup sets reqDel to null and the node is skipped. A ReqID of 0 reaches no
                // handler, since nextChReqID never returns 0.
                if (reqID != nodeReqID && _openReqs.TryGetValue(nodeReqID, out reqDel)) {
                    reqID = nodeReqID;
                }
                if (reqDel != null) {
                    reqDel(node);
                    // The completion node is delivered first; then the handler is removed and the
                    // cache is reset.
                    if (node.IsCompletionMsg) {
                        _openReqs.Remove(nodeReqID);
                        reqDel = null;
                        reqID = 0;
                    }
                }
            }
        }

        public void LogInfo(string msg) {
            Debug.Log(msg);
        }

	}

}
