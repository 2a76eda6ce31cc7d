namespace DrabeTo.Repo
{
	public delegate void ValueChangedDelegate(string key, string newValue);

	public delegate void NodeHandler(Node msg);

	public interface IStore
	{
		string GetStr(string key);
		void PutStr(string key, string value);

	}

	/// <summary>
	/// Members take implicit values 0, 1 and 2, so inserting one renumbers those after it.
	/// </summary>
	public enum NodeEventID
	{
		Disconnected,               /* Event signals loss of connection to repo host service */
		SyncComplete,               /* Event indicates all domains successfully synced */
		NodeClosing,                /* Event asks the node's owner to close it */
	}

	/// <summary>
	/// CANotes implements this and hands itself to new NodeStore(this).
	/// </summary>
	public interface INodeProtocol
	{
		void OnNodeChanged(NodeStore sender, Node newValue);
		bool OnNodeRemoved(string nodeKeypath, bool removeAll);
		KeypathScope NodeScope { get; }
		bool OnNodeEvent(NodeEvent nodeEvent);
	}

	public interface INodeStore
	{
		Node GetNode(string key);
		string GetStr(string key);

		void PutNode(string key, Node value);
		void PutStr(string key, string value);

	}
	/*	Describes the methods of a loosely coupled model-controller node taking
	 *	down input from its parent.
	 */
	public interface INodeParent
	{
		RepoSession RepoSess { get; }
		NodeURI NodeURI { get; }
	}

}
