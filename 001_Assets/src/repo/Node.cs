using System;
using Google.Protobuf;

namespace DrabeTo.Repo
{
    /// <summary>
    /// Node's hand-written members: how a reply from the repo is read.
    /// </summary>
    public sealed partial class Node
    {
        /// <summary>
        /// True for a message carrying node data (an entry, or its removal), rather than a request's status.
        /// </summary>
        public bool IsNodeOp
        {
            get { return Op < NodeOp.ReqComplete; }
        }

        /// <summary>
        /// True if this message ends its request: no further messages come for its ReqID.
        /// </summary>
        public bool IsCompletionMsg
        {
            get { return Op == NodeOp.ReqComplete || Op == NodeOp.ReqDiscarded; }
        }

        /// <summary>
        /// The error a discarded request carries in its attachment, else null.
        /// </summary>
        public ReqErr Err
        {
            get
            {
                if (Op != NodeOp.ReqDiscarded)
                    return null;
                if (Attachment.IsEmpty)
                    return new ReqErr { Code = ErrCode.UnnamedErr };
                return ReqErr.Parser.ParseFrom(Attachment);
            }
        }

        /// <summary>
        /// True if this message ends its request; err is the reason when it was discarded.
        /// </summary>
        public bool IsComplete(out ReqErr err)
        {
            err = Err;
            return IsCompletionMsg;
        }

        /// <summary>
        /// The base type of link nodes (a subtype of a space's "plan/node/1"); the link's own type follows it.
        /// </summary>
        public const string kPlanLinkType = "plan/node/1/link";

        /// <summary>
        /// The type ID of a link node to the given type, e.g. a channel type ID or "url".
        /// </summary>
        public static string FormLinkTypeID(string linkedTypeID)
        {
            return kPlanLinkType + "/" + linkedTypeID;
        }

        /// <summary>
        /// The part of TypeID below baseTypeID ("" if TypeID is baseTypeID), or null if this node isn't of that type.
        /// </summary>
        public string SubTypeOf(string baseTypeID)
        {
            string typeID = TypeID;
            if (!typeID.StartsWith(baseTypeID, StringComparison.Ordinal))
                return null;
            if (typeID.Length == baseTypeID.Length)
                return "";
            if (typeID[baseTypeID.Length] != '/')
                return null;
            return typeID.Substring(baseTypeID.Length + 1);
        }

        /// <summary>
        /// True if TypeID is typeID or one of its subtypes.
        /// </summary>
        public bool IsTypeOf(string typeID)
        {
            return SubTypeOf(typeID) != null;
        }

        /// <summary>
        /// The last element of Keypath.
        /// </summary>
        public string LeafKey
        {
            get
            {
                string keypath = Keypath.TrimEnd('/');
                return keypath.Substring(keypath.LastIndexOf('/') + 1);
            }
        }

        /// <summary>
        /// Sets Keypath to the entry named leafKey under parentKeypath.
        /// </summary>
        public void SetKeypath(string parentKeypath, string leafKey)
        {
            string parent = parentKeypath.TrimEnd('/');
            Keypath = parent.Length == 0 ? leafKey : parent + "/" + leafKey;
        }

        /// <summary>
        /// When this revision was made (local time), from RevID.
        /// </summary>
        public string RevTimeString
        {
            get { return Plan.Util.ToDateTimeStr(RevID >> 16); }
        }

        static readonly object _revLock = new object();
        static long _lastRevID;

        /// <summary>
        /// A new revision ID: UTC time in 1/65536 s since 1970, later than afterRevID and than any ID made before.
        /// </summary>
        static long nextRevID(long afterRevID)
        {
            long revID = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 65536 / 1000;
            lock (_revLock)
            {
                revID = Math.Max(revID, Math.Max(_lastRevID, afterRevID) + 1);
                _lastRevID = revID;
            }
            return revID;
        }

        /// <summary>
        /// A new revision of prev (a copy of it), or of a new node if prev is null, ready to be committed.
        /// </summary>
        public static Node NewRev(Node prev)
        {
            Node rev = prev != null ? prev.Clone() : new Node();
            rev.Op = NodeOp.NodeUpdate;
            rev.ReqID = 0;
            rev.ParentRevID = prev != null ? prev.RevID : 0;
            rev.RevID = nextRevID(rev.ParentRevID);
            return rev;
        }

        /// <summary>
        /// A revision that, committed, removes node (and, if removeAll, every entry below it).
        /// </summary>
        public static Node RemoveNodeRev(Node node, bool removeAll)
        {
            return new Node
            {
                Op = removeAll ? NodeOp.NodeRemoveAll : NodeOp.NodeRemove,
                Keypath = node.Keypath,
                ParentRevID = node.RevID,
                RevID = nextRevID(node.RevID),
            };
        }

        /// <summary>
        /// Copies the position, scale and rotation of src.
        /// </summary>
        public void CopyPlacement(Node src)
        {
            X1 = src.X1;
            X2 = src.X2;
            X3 = src.X3;
            Scale1 = src.Scale1;
            Scale2 = src.Scale2;
            Scale3 = src.Scale3;
            Rotate1 = src.Rotate1;
            Rotate2 = src.Rotate2;
            Rotate3 = src.Rotate3;
        }
    }
}
