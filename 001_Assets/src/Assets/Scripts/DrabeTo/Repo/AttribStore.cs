using System.Collections.Generic;

namespace DrabeTo.Repo
{
    /// <summary>
    /// A store of string attributes kept as the nodes directly under one keypath: GetStr reads the synced values,
    /// PutStr commits a new revision, and AttribChangedDelegate hears each attribute that changes.
    /// </summary>
    public class AttribStore : INodeProtocol, IStore
    {
        private readonly Dictionary<string, Node> _attribs = new Dictionary<string, Node>();
        private NodeStore _nodeStore;

        /// <summary>
        /// Called with (attribute, new value) when an attribute's update arrives from the repo.
        /// </summary>
        public ValueChangedDelegate AttribChangedDelegate;

        public KeypathScope NodeScope
        {
            get { return KeypathScope.Shallow; }
        }

        /// <summary>
        /// Syncs the attributes under subKeypath of nodeParent.
        /// </summary>
        public void StartSync(INodeParent nodeParent, string subKeypath)
        {
            _nodeStore = new NodeStore(this);
            _nodeStore.StartSync(nodeParent, subKeypath);
        }

        public void CancelSync()
        {
            _nodeStore?.CancelSync();
            _nodeStore = null;
        }

        public string GetStr(string key)
        {
            Node node;
            return _attribs.TryGetValue(key, out node) ? node.Str : null;
        }

        /// <summary>
        /// Sets the attribute here and commits it (when syncing) as a new revision of its node.
        /// </summary>
        public void PutStr(string key, string value)
        {
            Node prev;
            _attribs.TryGetValue(key, out prev);
            Node node = Node.NewRev(prev);
            node.Str = value ?? "";
            _attribs[key] = node;
            if (_nodeStore != null)
            {
                node.Keypath = _nodeStore.KeypathPrefix + key;
                _nodeStore.PutNode(node);
            }
        }

        public void OnNodeChanged(NodeStore sender, Node node)
        {
            string key = node.LeafKey;
            _attribs[key] = node;
            AttribChangedDelegate?.Invoke(key, node.Str);
        }

        public bool OnNodeRemoved(string nodeKeypath, bool removeAll)
        {
            return _attribs.Remove(nodeKeypath.Substring(nodeKeypath.LastIndexOf('/') + 1));
        }

        public virtual bool OnNodeEvent(NodeEvent nodeEvent)
        {
            return false;
        }
    }
}
