using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace DrabeTo
{
    public readonly struct SuperTrieItrOpts
    {
        public const int kDefaultMaxDepthLimit = 100;
        /// <summary>
        /// Counts path components: 1 lists only each key's first component, and 0 lists nothing.
        /// </summary>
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

    // SuperTrieItr walks a SuperTrie's children catalogs depth-first in key order (a node before its children),
    //  yielding the value nodes (and/or dir nodes) found up to SuperTrieItrOpts.MaxPathDepth path components deep.
    //  With ReverseDir, it yields the exact reverse sequence (last key first, a node after its children).
    //
    // Notes:
    // * only nodes where a path component ends are listed: a value node has a value, a dir node has child nodes
    // * removed values are skipped, but a dir whose values were all removed still has (empty) child nodes
    // * the empty key "" has no catalog entry (its glyph maps back to the root): it is listed first (last when reversed)
    // * the trie must not be modified while iterating
    public class SuperTrieItr<T> : IEnumerator<T>
    {
        private const MethodImplOptions INLINE = MethodImplOptions.AggressiveInlining;

        // a frame walks the children of one parent node
        private struct Frame
        {
            public uint ParentNode;     //node whose children are walked
            public uint Glyph;          //current child glyph (actual, as kept in the catalog)
            public uint EndGlyph;       //last glyph to walk: catalog tail (head when reversed)
            public int ParentDepth;     //path components completed at the parent node
            public int BasePathLen;     //path length at the parent node
            public bool SepFirst;       //child glyphs start a new path component below a non-root node
        }

        private readonly SuperTrie<T> _trie;
        private readonly GlyphCodec _codec;
        private readonly SuperTrieItrOpts _opts;

        /// <summary>
        /// Doubles in pushChildren. There is one frame per glyph level, not per path component.
        /// </summary>
        private Frame[] _frames = new Frame[16];
        private int _top;               //index of the top frame, -1 when not walking
        private bool _walkDone;         //catalog walk finished
        private bool _emptyKeyVisited;  //the empty key "" was checked
        private bool _done;

        /// <summary>
        /// Grows in loadTop, which keeps room for a separator plus 4 glyph chars.
        /// </summary>
        private char[] _path = new char[64];
        private int _pathLen;
        private StringBuilder _keyPath;

        // the node at the iteration cursor
        private uint _curNode;
        private int _curValueID;
        private int _curDepth;          //path components completed at the current node
        private bool _curEndsComponent;
        private bool _curHasChildren;
        private bool _curDescend;       //children are walked (within MaxPathDepth)
        private bool _curListed;        //current node was yielded by MoveNext

        public SuperTrieItr(SuperTrie<T> trie) : this(trie, SuperTrieItrOpts.kDeepValues)
        {
        }

        public SuperTrieItr(SuperTrie<T> trie, SuperTrieItrOpts opts)
        {
            if (trie == null) throw new ArgumentNullException(nameof(trie));
            if (!trie.IterationSupported)
            {
                throw new InvalidOperationException("for iterator support, set SuperTrieOpts.OmitCatalog to false");
            }
            _trie = trie;
            _codec = trie._glyphCodec;
            _opts = opts;
            Reset();
        }

        public SuperTrieItrOpts Opts => _opts;

        // value of the current node (default for a dir node without a value)
        public T Current => _curListed ? _trie.ValueByID(_curValueID) : default;

        object IEnumerator.Current => Current;

        // true when the current node has child nodes
        public bool CurrentIsDir => _curListed && _curHasChildren;

        // path components of the current key
        public int CurrentDepth => _curListed ? _curDepth : 0;

        public void Reset()
        {
            _top = -1;
            _walkDone = false;
            _emptyKeyVisited = false;
            _done = false;
            _pathLen = 0;
            _curNode = 0;
            _curValueID = 0;
            _curListed = false;
        }

        public bool MoveNext()
        {
            _curListed = false;
            if (_done) return false;

            // Forward, the empty key comes before the catalog walk; reversed, it comes after it.
            if (!_opts.ReverseDir && visitEmptyKey()) return true;

            // Once the walk is done, later calls go straight to the empty key check or the end.
            while (!_walkDone && (_opts.ReverseDir ? stepReverse() : stepForward()))
            {
                // Nodes inside a path component are walked but never listed.
                if (_curEndsComponent &&
                    ((_opts.ListValueNodes && _curValueID != 0) || (_opts.ListParentNodes && _curHasChildren)))
                {
                    _curListed = true;
                    return true;
                }
            }
            _walkDone = true;

            if (_opts.ReverseDir && visitEmptyKey()) return true;

            _done = true;
            _top = -1;
            _pathLen = 0;
            return false;
        }

        // Returns the current key's path; with trailDirGlyph, a dir node's path ends with the path separator.
        //  The returned StringBuilder is owned by the iterator and rewritten on the next call.
        public StringBuilder CurrentKeyPath(bool trailDirGlyph = false)
        {
            if (_keyPath == null) _keyPath = new StringBuilder(_path.Length);
            _keyPath.Clear();
            if (!_curListed) return _keyPath;

            _keyPath.Append(_path, 0, _pathLen);
            if (trailDirGlyph && _curHasChildren)
            {
                _keyPath.Append(_codec.PathSepChar);
            }
            return _keyPath;
        }

        public void Dispose()
        {
            _top = -1;
            _done = true;
            _curListed = false;
        }

        // moves the cursor to the empty key "" when it has a value
        private bool visitEmptyKey()
        {
            if (_emptyKeyVisited) return false;
            _emptyKeyVisited = true;
            // The empty key counts as depth 1, so MaxPathDepth 0 skips it.
            if (!_opts.ListValueNodes || _opts.MaxPathDepth < 1) return false;

            int valueID;
            // This is the root's entry seeded by SuperTrie.Clear. Put("") stores the value there,
            // and the node is the root.
            var node = _trie.GetSubNode(SuperTrie<T>.kRootNodeID, GlyphCodec.kPathSepGlyph, out valueID);
            if (valueID == 0) return false;

            _curNode = node;
            _curValueID = valueID;
            _curDepth = 1;
            _curEndsComponent = true;
            _curHasChildren = false;
            _curDescend = false;
            _pathLen = 0;
            _curListed = true;
            return true;
        }

        // moves the cursor to the first child of the root node
        private bool startWalk()
        {
            _curNode = SuperTrie<T>.kRootNodeID;
            _curValueID = 0;
            _curDepth = 0;
            _curEndsComponent = true;
            _curHasChildren = false;
            _pathLen = 0;
            // MaxPathDepth 0 walks nothing. The root has no catalog until its first child is put.
            return _opts.MaxPathDepth > 0 && pushChildren();
        }

        // preorder: the current node, then its children
        private bool stepForward()
        {
            if (_top < 0) return startWalk();
            // Preorder: descend into the current node's children before moving to its next
            // sibling.
            if (_curDescend && pushChildren()) return true;

            while (_top >= 0)
            {
                ref var f = ref _frames[_top];
                uint nextG;
                // Stops at the frame's EndGlyph. A next link pointing to itself also marks the
                // list tail.
                if (f.Glyph != f.EndGlyph && _trie.GetNext(f.ParentNode, f.Glyph, out nextG) && nextG != f.Glyph)
                {
                    f.Glyph = nextG;
                    loadTop();
                    return true;
                }
                // Frame exhausted: continue with the parent frame's next sibling.
                _top--;
            }
            return false;
        }

        // reversed preorder: children in reverse order, then the node itself
        private bool stepReverse()
        {
            if (_top < 0)
            {
                // start: dive to the last node
                if (!startWalk()) return false;
                // Reversed order lists children before their parent, so the walk starts at the
                // deepest last node.
                while (_curDescend && pushChildren()) { }
                return true;
            }

            ref var f = ref _frames[_top];
            uint prevG;
            if (f.Glyph != f.EndGlyph && _trie.GetPrev(f.ParentNode, f.Glyph, out prevG) && prevG != f.Glyph)
            {
                f.Glyph = prevG;
                loadTop();
                while (_curDescend && pushChildren()) { }
                return true;
            }

            // children done: back to their parent node (the root is never listed)
            _top--;
            if (_top < 0) return false;
            loadTop();
            return true;
        }

        // pushes a frame walking the current node's children and moves the cursor to the first of them
        private bool pushChildren()
        {
            uint headG, tailG;
            if (!_trie.GetChildren(_curNode, out headG, out tailG)) return false;

            if (++_top == _frames.Length)
            {
                Array.Resize(ref _frames, _frames.Length * 2);
            }

            ref var f = ref _frames[_top];
            f.ParentNode = _curNode;
            f.Glyph = _opts.ReverseDir ? tailG : headG;
            f.EndGlyph = _opts.ReverseDir ? headG : tailG;
            f.ParentDepth = _curDepth;
            f.BasePathLen = _pathLen;
            // A separator goes before child glyphs only under a node that ends a component.
            // Children of a mid-component node continue the same component, and root children need
            // none. E.g. "ab/cd" inflates to "ab", then "/cd".
            f.SepFirst = _curEndsComponent && _curNode != SuperTrie<T>.kRootNodeID;
            loadTop();
            return true;
        }

        // moves the cursor to the node of the top frame's glyph
        private void loadTop()
        {
            ref var f = ref _frames[_top];
            var G = f.Glyph;

            // Drops the previous sibling's chars.
            _pathLen = f.BasePathLen;
            if (_path.Length < _pathLen + 5)
            {
                Array.Resize(ref _path, Math.Max(_path.Length * 2, _pathLen + 5));
            }
            if (f.SepFirst)
            {
                _path[_pathLen++] = _codec.PathSepChar;
            }
            var glyphStart = _pathLen;
            _pathLen = GlyphCodec.InflateGlyph(G, _path, _pathLen);

            _curEndsComponent = GlyphCodec.EndsPathComponent(G);
            _curDepth = f.ParentDepth + (_curEndsComponent ? 1 : 0);
            // _nodes is keyed by the lookup glyph, while the catalog holds the actual one.
            _curNode = _trie.GetSubNode(f.ParentNode, lookupGlyph(G, glyphStart), out _curValueID);

            uint headG, tailG;
            _curHasChildren = _curNode != 0 && _trie.GetChildren(_curNode, out headG, out tailG);
            // Mid-component nodes always descend, since their children finish the same component.
            // With MaxPathDepth 1, "ab" of "ab/cd" is at depth 1 and "cd" is not walked.
            _curDescend = _curHasChildren && !(_curEndsComponent && _curDepth >= _opts.MaxPathDepth);
            if (_curNode == 0) _curValueID = 0;
        }

        // catalog glyphs keep the key's case; _nodes is keyed by lookup glyphs (as GlyphCodec.ActualToLookupGlyph,
        //  re-encoding the glyph's chars already inflated into _path instead of a new buffer)
        [MethodImpl(INLINE)]
        private uint lookupGlyph(uint glyphActual, int glyphStart)
        {
            if (_codec.CaseSensitive) return glyphActual;

            var glyphLen = _pathLen - glyphStart;
            var i = 0;
            uint glyphLookup;
            // Encoding only the glyph's own chars always sets the end bit, so it is flipped back
            // below when the actual glyph lacks it.
            _codec.NextGlyph(new ReadOnlySpan<char>(_path, glyphStart, glyphLen), glyphLen, ref i, out glyphLookup);
            if (!GlyphCodec.EndsPathComponent(glyphActual))
            {
                glyphLookup ^= GlyphCodec.kPathSepGlyph; //same bit as the ends-path-component mark
            }
            return glyphLookup;
        }
    }
}
