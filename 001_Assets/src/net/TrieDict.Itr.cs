using System.Runtime.CompilerServices;

namespace DrabeTo
{
    public readonly struct SuperTrieItrOpts
    {
        public const int kDefaultMaxDepthLimit = 100;
        public readonly int MaxPathDepth;
        public readonly bool ReverseDir;
        public readonly bool ListValueNodes;
        public readonly bool ListParentNodes;

        public SuperTrieItrOpts(int maxPathDepth, bool listValueNodes = true, bool listDirNodes = false, bool reverse = false)
        {
            MaxPathDepth = maxPathDepth;
            ReverseDir = reverse;
            ListValueNodes = listValueNodes;
            ListParentNodes = listDirNodes;
        }

        public static readonly SuperTrieItrOpts kDeepValues = new SuperTrieItrOpts(kDefaultMaxDepthLimit);
        public static readonly SuperTrieItrOpts kDeepValuesReversed = new SuperTrieItrOpts(kDefaultMaxDepthLimit, reverse: true);
        public static readonly SuperTrieItrOpts kDeepDirs = new SuperTrieItrOpts(kDefaultMaxDepthLimit, listValueNodes: false, listDirNodes: true);
        public static readonly SuperTrieItrOpts kDeepDirsAndValues = new SuperTrieItrOpts(kDefaultMaxDepthLimit, listValueNodes: true, listDirNodes: true);
        public static readonly SuperTrieItrOpts kShallowValues = new SuperTrieItrOpts(1);
        public static readonly SuperTrieItrOpts kShallowValuesReversed = new SuperTrieItrOpts(1, reverse: true);
        public static readonly SuperTrieItrOpts kShallowDirs = new SuperTrieItrOpts(1, listValueNodes: false, listDirNodes: true);
        public static readonly SuperTrieItrOpts kShallowDirsAndValues = new SuperTrieItrOpts(1, listValueNodes: true, listDirNodes: true);
    }
}
