using System;
using UnityEngine;

namespace DrabeTo.Repo
{
    /// <summary>
    /// Events that can occur for a node.
    /// </summary>
    public struct NodeEvent
    {
        public NodeEventID EventID;
        public ReqErr ReqErr;
        public static readonly NodeEvent Disconnected = new NodeEvent()
        {
            EventID = NodeEventID.Disconnected
        };
        public static readonly NodeEvent SyncComplete = new NodeEvent()
        {
            EventID = NodeEventID.SyncComplete
        };
    }

    /// <summary>
    /// Cooperates with a ProtocolNode to implement network state logic. This class currently
    /// handles the network-layer details of reading and writing to a node and syncing.
    /// </summary>
    public class NodeStore : INodeParent
    {
        private readonly INodeProtocol _nodeProtocol;
        private ChReq _syncReq = null;
        private RepoSession _repo;

        public NodeStore(INodeProtocol protocol)
        {
            _nodeProtocol = protocol;
        }

        public RepoSession RepoSess
        {
            get { return _repo; }
        }

        /// <summary>
        /// The address of this node.
        /// </summary>
        public NodeURI NodeURI { get; private set; }

        public INodeProtocol NodeProtocol
        {
            get { return _nodeProtocol; }
        }

        /// <summary>
        /// True if this node has an open sync request.
        /// </summary>
        private bool IsSyncOpen
        {
            // A ReqID of 0 means no sync is open. Both CancelSync and completion reset it to 0
            // instead of clearing _syncReq, so ChURI stays readable for PutNode.
            get { return _syncReq != null && _syncReq.ReqID != 0; }
        }

        /// <summary>
        /// This is a cached value that is the same as NodeURI.keypath, except it will have a "/"
        /// suffix if the keypath does not already have one. This is used by  `NodeProtocol`
        /// implementations when reconstructing child keypaths on incoming notifications.
        /// </summary>
        public string KeypathPrefix { get; private set; }

        /// <summary>
        /// Start a new subscrption.
        /// </summary>
        /// <param name="nodeParent">Parent node</param>
        /// <param name="subKeypath">Keypath of this node relative to parent</param>
        public void StartSync(INodeParent nodeParent, string subKeypath)
        {
            // Set _repo before IssueReq, which uses it at the end of this method.
            _repo = nodeParent.RepoSess;
            NodeURI = new NodeURI(nodeParent.NodeURI, subKeypath);

            string prefix = NodeURI.Keypath;
            // An empty keypath would throw here. Example: "a/b" becomes "a/b/", while "a/b/" stays
            // as it is.
            if (prefix[prefix.Length - 1] != '/')
                prefix = prefix + "/";
            KeypathPrefix = prefix;

            GetOp getOp = new GetOp
            {
                Scope = _nodeProtocol.NodeScope,
                MaintainSync = true,
                Keypath = NodeURI.Keypath
            };
            _syncReq = new ChReq()
            {
                ChURI = NodeURI.ChURI,
                GetOp = getOp
            };
            _repo.IssueReq(_syncReq, new NodeHandler(onNode));
        }

        public void CancelSync()
        {
            if (IsSyncOpen)
            {
                _repo.CancelReq(_syncReq.ReqID);
                // Zeroing the ID makes onNode drop later updates and makes repeated CancelSync
                // calls do nothing.
                _syncReq.ReqID = 0;
                NodeProtocol.OnNodeEvent(NodeEvent.Disconnected);
            }
        }

        private void onNode(Node node)
        {
            if (IsSyncOpen)
            {
                if (node.Op == NodeOp.NodeUpdate)
                {
                    NodeProtocol.OnNodeChanged(this, node);
                }
                else if (node.Op == NodeOp.NodeRemove)
                {
                    NodeProtocol.OnNodeRemoved(node.Keypath, false);
                }
                else if (node.Op == NodeOp.NodeRemoveAll)
                {
                    NodeProtocol.OnNodeRemoved(node.Keypath, true);
                }
                else if (node.Op == NodeOp.ChSyncResume)
                {
                    NodeProtocol.OnNodeEvent(NodeEvent.SyncComplete);
                }
            }

            ReqErr reqErr;
            // This runs even after the sync is closed. A completion arriving after CancelSync has
            // zeroed ReqID does not match, so Disconnected is not raised twice.
            if (node.ReqID == _syncReq.ReqID && node.IsComplete(out reqErr))
            {
                // Zero the ID before raising events, so a CancelSync made from a handler finds
                // nothing open and does nothing.
                _syncReq.ReqID = 0;
                NodeProtocol.OnNodeEvent(new NodeEvent()
                {
                    EventID = NodeEventID.Disconnected,
                    ReqErr = reqErr,
                });
                if (reqErr != null)     // the repo ended the sync: its owner closes it
                    NodeProtocol.OnNodeEvent(new NodeEvent() { EventID = NodeEventID.NodeClosing, ReqErr = reqErr });
            }
        }

        public void PutNode(Node node, Action<ReqErr> onCompletion = null)
        {
            // StartSync must run first. Before it, _syncReq and _repo are null and this throws.
            _repo.PutEntry(node, _syncReq.ChURI, onCompletion);
        }
    }
}
