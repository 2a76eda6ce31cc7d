namespace DrabeTo.Repo
{
	using DrabeTo.Crates;
	using Google.Protobuf;
	using Google.Protobuf.Collections;
	using Google.Protobuf.Reflection;
	using pbr = global::Google.Protobuf.Reflection;

	/*	Defines the set of possible keypath scopes returned with a Node.
	 */
	public enum KeypathScope
	{
		/// <summary>
		/// Values are powers of two, like bit flags, though the enum carries no [Flags].
		/// </summary>
		[pbr::OriginalName("NoScope")] NoScope = 0,
		/// <summary>
		/// [EntryAtKeypath] drops a scope keypath down onto an exact node at which keyend points to an entry, if one exists.
		/// </summary>
		[pbr::OriginalName("EntryAtKeypath")] EntryAtKeypath = 1,
		/// <summary>
		/// [Shallow] limits returned Nodes to those found at the current keypath level.
		/// </summary>
		[pbr::OriginalName("Shallow")] Shallow = 2,
		/// <summary>
		/// [ShallowAndDeep] returns nodes at the current level and also down through child levels in one pass.
		/// </summary>
		[pbr::OriginalName("ShallowAndDeep")] ShallowAndDeep = 4,
	}

	/// <summary>
	/// The numbers are wire values; OriginalName holds the schema name each member maps to.
	/// </summary>
	public enum ResolveMode {
		/// <summary>
		/// Raw returns the RecordVal so the client receives all concurrent entries.  It is up to the client to discern which of the concurrent entries is most “current”.
		/// </summary>
		[pbr::OriginalName("Raw")] Raw = 0,
		/// <summary>
		/// ResolveByTime returns the most recent entry based on the format of the host platform’s UTC wall clock timestamp.  Note this does not ensure results are correct due to potential clock skew between classrooms but can be a cheap first approximation.
		/// </summary>
		[pbr::OriginalName("ResolveByTime")] ResolveByTime = 1,
		/// <summary>
		/// ResolveByMemberRank uses a built-in lisst of role names.  Each group member enumerates all roles associated with their member identity at the point of commit.    The protoco library resolves a list of concurrent entries by discarding entries with the lowest member role and selecting the most recent from those remaining.
		/// </summary>
		[pbr::OriginalName("ResolveByMemberRank")] ResolveByMemberRank = 2,
		/// <summary>
		/// ResolveByGrantRank weighs concurrent entries by the accumulated rank of all access tier grants that include a group member and content entry.
		/// </summary>
		[pbr::OriginalName("ResolveByGrantRank")] ResolveByGrantRank = 3,
	}
	/*	Protocol strings describing the Manifest record types and the format and
	 *	encoding metadata.
	 */
	public enum TextFormat {
		/// <summary>
		/// Plain text is a human-readable UTF-8 or ASCII string.
		/// </summary>
		[pbr::OriginalName("PlainText")] PlainText = 0,
		/// <summary>
		/// RTF [Rich Text Format] is a proprietary data format developed by Microsoft
		/// </summary>
		[pbr::OriginalName("RTF")] Rtf = 1,
		/// <summary>
		/// HTML content is formatted with a markup language based on HyperText Markup Language [HTML]
		/// </summary>
		[pbr::OriginalName("HTML")] Html = 2,
	}

	/// <summary>
	/// FixedScale and SelfScale share 1, so a switch can use only one of them as a case label.
	/// </summary>
	public enum NodeScaleMode {
		[pbr::OriginalName("AutoScale")] AutoScale = 0,
		[pbr::OriginalName("FixedScale")] FixedScale = 1,
		/// <summary>
		/// SelfScale: the node keeps its own scale (not AutoScale); the same value as FixedScale.
		/// </summary>
		[pbr::OriginalName("SelfScale", PreferredAlias = false)] SelfScale = 1,
	}

	public enum ChReqOp {
		[pbr::OriginalName("Auto")] Auto = 0,
		[pbr::OriginalName("CancelReq")] CancelReq = 1,
		[pbr::OriginalName("AccessGrant")] AccessGrant = 2,
	}
	/// <summary>
	/// Constants are held as enum members; cast to int to use them as numbers.
	/// </summary>
	public enum Const {
		/// <summary>
		/// ConstDefs
		/// </summary>
		[pbr::OriginalName("ConstDefs")] Defs = 0,
		[pbr::OriginalName("TIDSz")] Tidsz = 30,
		[pbr::OriginalName("TIDEncodedLen")] TidencodedLen = 48,
		[pbr::OriginalName("TIDTimestampSz")] TidtimestampSz = 8,
		/// <summary>
		/// The IANA TCP/IP port number used by the sdk
		/// </summary>
		[pbr::OriginalName("DefaultGrpcServicePort")] DefaultGrpcServicePort = 5192,
	}

	/// <summary>
	/// Codes group by range: 500x general, 501x request IDs, 502x keypaths and URIs, 503x commits,
	/// 504x entries, 510x permissions, 520x protocol.
	/// </summary>
	public enum ErrCode {
		[pbr::OriginalName("NoErr")] NoErr = 0,
		[pbr::OriginalName("UnnamedErr")] UnnamedErr = 5000,
		[pbr::OriginalName("InternalErr")] InternalErr = 5001,
		[pbr::OriginalName("UnsupporteReqOp")] UnsupporteReqOp = 5002,
		[pbr::OriginalName("ReqCanceled")] ReqCanceled = 5003,
		[pbr::OriginalName("ShuttingDown")] ShuttingDown = 5004,
		[pbr::OriginalName("Disconnected")] Disconnected = 5005,
		[pbr::OriginalName("ReqIDNotFound")] ReqIdnotFound = 5010,
		[pbr::OriginalName("InvalidKeypath")] InvalidKeypath = 5020,
		[pbr::OriginalName("InvalidURI")] InvalidUri = 5021,
		[pbr::OriginalName("FailedToOpenChURI")] FailedToOpenChUri = 5022,
		[pbr::OriginalName("NothingToCommit")] NothingToCommit = 5030,
		[pbr::OriginalName("CommitFailed")] CommitFailed = 5031,
		[pbr::OriginalName("DomainNotFound")] DomainNotFound = 5032,
		[pbr::OriginalName("CorruptChEntry")] CorruptChEntry = 5040,
		[pbr::OriginalName("ViolatesAppendOnly")] ViolatesAppendOnly = 5100,
		[pbr::OriginalName("InsufficientPermissions")] InsufficientPermissions = 5101,
		[pbr::OriginalName("ChProtocolNotRecognized")] ChProtocolNotRecognized = 5201,
	}

	/// <summary>
	/// NodeUpdate and DidChange share 0. Values group by range: node ops from 0, request ops from
	/// 10, sync ops from 20.
	/// </summary>
	public enum NodeOp {
		[pbr::OriginalName("NodeUpdate")] NodeUpdate = 0,
		/// <summary>
		/// DidChange: a node that changed (came in, or is being made), the same value as NodeUpdate.
		/// </summary>
		[pbr::OriginalName("DidChange", PreferredAlias = false)] DidChange = 0,
		/// <summary>
		/// Ret carries the entry that a get request asked for.
		/// </summary>
		[pbr::OriginalName("Ret")] Ret = 1,
		[pbr::OriginalName("NodeRemove")] NodeRemove = 2,
		[pbr::OriginalName("NodeRemoveAll")] NodeRemoveAll = 3,
		/// <summary>
		/// ReqComplete signals the client that no further workload depends on the
		/// simulation context this request pertains to, and the session can be
		/// discarded.
		/// </summary>
		[pbr::OriginalName("ReqComplete")] ReqComplete = 10,
		[pbr::OriginalName("ReqDiscarded")] ReqDiscarded = 11,
		[pbr::OriginalName("ChSyncSuspend")] ChSyncSuspend = 20,
		[pbr::OriginalName("ChSyncResume")] ChSyncResume = 21,
	}

	public enum TxnStatus {
		[pbr::OriginalName("New")] New = 0,
	}

}
