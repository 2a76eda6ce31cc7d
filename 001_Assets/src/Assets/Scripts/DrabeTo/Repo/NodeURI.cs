/*
 * Addresses nodes: a root holds only a channel URI and an empty keypath, and each child copies its
 * parent's channel URI and extends its keypath.
 */
namespace DrabeTo.Repo
{
    /// <summary>
    /// The address of a node: the channel's URI ("domain/chID[/state]") and a keypath within that channel.
    /// </summary>
    public class NodeURI
    {
        public NodeURI(string chURI)
        {
            ChURI = chURI;
            Keypath = "";
        }

        public NodeURI(NodeURI parent, string subKeypath)
        {
            ChURI = parent.ChURI;
            string parentPath = parent.Keypath.TrimEnd('/');
            // The parent's trailing slashes are trimmed first, so parent "a/" with "b" gives
            // "a/b", and an empty parent keypath gives just "b".
            Keypath = parentPath.Length == 0 ? subKeypath : parentPath + "/" + subKeypath;
        }

        public string ChURI { get; private set; }

        public string Keypath { get; private set; }

        public string DomainName
        {
            get { return Plan.Util.GetDomainFromURI(ChURI); }
        }

        public string ChID
        {
            get
            {
                string[] parts = ChURI.Split('/');
                // For "d/c/s", parts[1] is "c"; a URI with no '/' gives "".
                return parts.Length > 1 ? parts[1] : "";
            }
        }
    }
}
