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
    }
}
