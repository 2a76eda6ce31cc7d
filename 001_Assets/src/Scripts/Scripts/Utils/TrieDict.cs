using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections;
using System.Text;

namespace DrabeTo
{
	//SuperTrie maps path keys to values.
	//
	// Key features:
	// * optionally case insensitive
	// * nodes are stored in a hash table keyed by parent node and glyph
	// * each glyph packs up to 4 chars of a path component
	// * optional children catalog for ordered iteration (see SuperTrieItr)
	//
	// Notes:
	// * node ids occupy only 31 bits (can't be 0)

	public class SuperTrie<T>
	{
		private const MethodImplOptions INLINE = MethodImplOptions.AggressiveInlining;
		/// <summary>
		/// Key: lookup glyph in the high 32 bits, parent node ID in the low 32. Value: valueID in
		/// bits 31-61 above the 31-bit node ID. A valueID of 0 means the node has no value.
		/// </summary>
		public readonly Dictionary<ulong, ulong> _nodes;  //maps parent node and glyph to nodeID
		
		private const byte kNodeBits = 31;              //bits holding the node ID
		private const byte kKeyGlyphShift = 32;         //bits holding the glyph maps to the spot to the right of nodeID bits

		/// <summary>
		/// NextGlyph never returns glyph 0 (the count or the end bit is always set). So catalog
		/// keys, whose high word is 0, never collide with sibling keys.
		/// </summary>
		private const uint kGetChildren = 1u << kNodeBits; //key offset in _siblings under which a node's children catalog is stored
		private const uint kNodeMask = (1u << kNodeBits) - 1; //used to mask off the 31 bit node value

		private const byte kNodeValueBits = 31;         //bits holding the value ID
		private const byte kValueIDShift = kNodeBits;   //bit position of the valueID alongside node data in _nodes
		private const ulong kValueIDMask = (1ul << kNodeValueBits) - 1; //mask off
		/// <summary>
		/// GetSubNode returns node 0 for "no such node", so IDs start at 1.
		/// </summary>
		public const uint kRootNodeID = 1; //represents our root node, also special: no value

		private readonly IAllocator<T> _values;		//a flat list holding our values at a valueID
		public readonly GlyphCodec _glyphCodec;		//stateless tranformation of strings into 32-bits glyphs

		// _siblings stores children catalogs (head and tail glyph) and sibling links (prev and next glyph) between nodes
		public readonly Dictionary<ulong, ulong> _siblings;

		private uint _nextNodeID = kRootNodeID+1;
		
		//
		// Ctor
		// 
		public SuperTrie(SuperTrieOpts opts, int initValueCapacity = 255, IAllocator<T> valueStore = null)
		{
			// assume an average of 5 node entries per value
			_nodes = new Dictionary<ulong, ulong>(initValueCapacity * 5);
			_siblings = opts.OmitCatalog ? null : new Dictionary<ulong, ulong>(initValueCapacity);			

			_values = valueStore == null ? new ListStore<T>(initValueCapacity) : valueStore;
			_glyphCodec = new GlyphCodec(opts.CaseSensitive, opts.PathSepChar);
			// Clear seeds the root entry and empties _values, so it runs only after every store is
			// built.
			Clear();			
		}

	    #region iteration support

		public bool CaseSensitive
		{
			get { return _glyphCodec.CaseSensitive; }
		}

		public char PathSepChar
		{
			get { return _glyphCodec.PathSepChar; }
		}

		public bool IterationSupported
		{
			[MethodImpl(INLINE)]
			get { return _siblings != null; }
		}

		#endregion

		#region core put-get-remove

		[MethodImpl(INLINE)]
		public bool Remove(string key, uint fromNode = kRootNodeID)
		{			
			return Remove(key.AsSpan(), fromNode);
		}

		public bool Remove(ReadOnlySpan<char> key, uint fromNode = kRootNodeID)
		{
			int valueID;
			// The value ID in the node's entry is zeroed before the value is released. The node
			// and its catalog links stay, so its path still exists without a value.
			findNode(key, out valueID, clearValue: true, fromNode: fromNode);
			if (valueID == 0) return false;

			_values.Release(valueID);
			return true;
		}

		public int Count => _values.Count;

		public void Clear()
		{		
			_nodes.Clear();
			_siblings?.Clear();
			_values.Clear();
			_nextNodeID = kRootNodeID+1;

			// This key is the root plus kGetChildren, which equals GlyphCodec.kPathSepGlyph. So
			// the empty key, a lone separator and a leading separator all resolve to the root, and
			// "/a" reaches the same node as "a". The empty key's value is stored in this entry.
			setSubNode(kRootNodeID, kGetChildren, kRootNodeID, 0); 
		}	
		
		#endregion

		#region iteration & dump key support

		public SuperTrieItr<T> NewIterator()
		{
			if (!IterationSupported)
			{
				throw new Exception("for iterator support, set SuperTrieOpts.OmitCatalog to false");
			}
			return new SuperTrieItr<T>(this);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return NewIterator();
		}

		public string DumpKeys()
		{
			var keyPaths = new StringBuilder(Count * 20);
			var itr = NewIterator(); 

			itr.Reset();
			while (itr.MoveNext())
			{
				keyPaths.AppendLine(itr.CurrentKeyPath(trailDirGlyph: true).ToString());				
			}
			return keyPaths.ToString();
		}

		#endregion

		[MethodImpl(INLINE)]
		public uint Put(string key, in T value, uint fromNode = kRootNodeID)
		{
			return Put(key.AsSpan(), in value, fromNode);
		}

		public uint Put(ReadOnlySpan<char> key, in T value, uint fromNode = kRootNodeID)
		{
			var keyLen = key.Length;
			var nextNode = fromNode;
			uint parentNode;
			uint glyphLookup;

			int valueID;
			var pos = 0;
			do
			{
				parentNode = nextNode;
				var G = _glyphCodec.NextGlyph(key, keyLen, ref pos, out glyphLookup);
				 
				nextNode = GetSubNode(parentNode, glyphLookup, out valueID);
				
				bool nodeChanged = false;
				if (pos >= keyLen)
				{
					// Only the last glyph's entry holds the value. Upsert gets the current value
					// ID (0 when none) by ref and reports whether it changed.
					nodeChanged = _values.Upsert(ref valueID, value);
				}

				if (nextNode == 0)
				{
					nodeChanged = true;
					nextNode = _nextNodeID++;
					// IDs must fit in the 31-bit node field.
					if (nextNode > kNodeMask)
					{
						throw new OverflowException($"node count exceeds limit of {kNodeMask}");
					}

					// The catalog is keyed by the actual glyph and keeps the case of the first
					// spelling put. _nodes uses the lookup glyph, so a later spelling that differs
					// only in case finds the node and adds no catalog entry.
					if (IterationSupported)
					{
						insertChildNode(parentNode, G);				
					}
				}
				
				// An existing node whose value ID is unchanged is not rewritten.
				if (nodeChanged)
				{					
					setSubNode(parentNode, glyphLookup, nextNode, valueID);
				}

			} while (pos < keyLen);
			return nextNode;
		}

		[MethodImpl(INLINE)]
		public uint GetNode(string key, out int nodeValueID, uint fromNode = kRootNodeID)
		{
			return findNode(key.AsSpan(), out nodeValueID, false, fromNode);
		}

		[MethodImpl(INLINE)]
		public uint GetNode(ReadOnlySpan<char> key, out int nodeValueID, uint fromNode = kRootNodeID)
		{
			return findNode(key, out nodeValueID, false, fromNode);
		}

		[MethodImpl(INLINE)]
		public uint GetNode(ReadOnlySpan<char> key, uint fromNode = kRootNodeID)
		{
			int unused;
			return findNode(key, out unused, false, fromNode);
		}

		[MethodImpl(INLINE)]
		public uint GetNode(string key, uint fromNode = kRootNodeID)
		{
			int unused;
			return findNode(key.AsSpan(), out unused, false, fromNode);
		}

		public uint findNode(ReadOnlySpan<char> key, out int valueID, bool clearValue, uint fromNode)
		{

			// Iterate path glyphs from fromNode until we either mismatch a glyph along the way or reach keyLen
			var keyLen = key.Length;
			var nextNode = fromNode;
			

			valueID = 0;
			uint parentNode, glyphLookup;
			var pos = 0;
			do
			{
				_glyphCodec.NextGlyph(key, keyLen, ref pos, out glyphLookup);
				 
				parentNode = nextNode;
				// Each step overwrites valueID, so only the last glyph's entry counts.
				nextNode = GetSubNode(parentNode, glyphLookup, out valueID);
				if (nextNode == 0)
				{
					valueID = 0;
					return 0; //Found Nothing
				}
				
			} while (pos < keyLen);

			// Found node
				if (clearValue && valueID != 0) //mark as no value
					setSubNode(parentNode, glyphLookup, nextNode, 0);

			return nextNode;
		}

		[MethodImpl(INLINE)]
		public bool ContainsKey(string key)
		{
			int nodeValueID;
			GetNode(key.AsSpan(), out nodeValueID);
			// A node can exist without a value (a path prefix or a removed key), so the value ID
			// decides, not the node.
			return nodeValueID > 0;
		}

		[MethodImpl(INLINE)]
		public bool ContainsKey(ReadOnlySpan<char> key)
		{
			int nodeValueID;
			GetNode(key, out nodeValueID);
			return nodeValueID > 0;
		}

		[MethodImpl(INLINE)]
		public bool TryGetValue(string key, out T value)
		{			
			return TryGetValue(key.AsSpan(), out value);
		}

		public bool TryGetValue(ReadOnlySpan<char> key, out T value)
		{
			int nodeValueID;
			GetNode(key, out nodeValueID);
			if (nodeValueID == 0)
			{
				value = default;
				return false;
			}

			value = _values[nodeValueID];
			return true;
		}

		public T this[string key]
		{
			[MethodImpl(INLINE)]
			get
			{
				T val;
				if (TryGetValue(key.AsSpan(), out val))
					return val;

				// A missing key and a stored default value both read as default.
				return default;
			}
			[MethodImpl(INLINE)]
			set
			{
				Put(key.AsSpan(), value);
			}
		}

		public T this[ReadOnlySpan<char> key]
		{
			[MethodImpl(INLINE)]
			get
			{
				T val;
				if (TryGetValue(key, out val))
					return val;

				return default;
			}
			[MethodImpl(INLINE)]
			set
			{
				Put(key, value);
			}
		}

		#region internal _nodes and children pointers updaters, datamunging

		[MethodImpl(INLINE)]
		internal T ValueByID(int valueID)
		{
			if (valueID <= 0)
				return default;

			return _values[valueID];
		}

		//
		// _nodes helpers
		//

		[MethodImpl(INLINE)]
		internal uint GetSubNode(uint parentNodeID, uint glyph)
		{
			ulong val;
			_nodes.TryGetValue(parentNodeID | (ulong)glyph << kKeyGlyphShift, out val);
			// Both fields are 31 bits wide, so the value ID mask also extracts the node ID.
			return (uint)(val & kValueIDMask);
		}

		[MethodImpl(INLINE)]
		internal uint GetSubNode(uint parentNodeID, uint glyph, out int valueID)
		{
			ulong val;
			_nodes.TryGetValue(parentNodeID | (ulong)glyph << kKeyGlyphShift, out val);
			valueID = (int)((val >> kValueIDShift) & kValueIDMask);
			return (uint)(val & kValueIDMask);
		}

		[MethodImpl(INLINE)]
		private void setSubNode(uint parentNodeID, uint glyph, uint nodeID, int valueID)
		{
			// _nodes
			// format: [glyph 32bits]:[parent nodeID 32bits]
			// val: [valueID]:[nodeID 31 bits]
			_nodes[parentNodeID | ((ulong)glyph << kKeyGlyphShift)] = ((ulong)valueID << kValueIDShift) | nodeID;
		}

		//
		// _children helpers
		//
		[MethodImpl(INLINE)]
		internal void setChildren(uint parentNodeID, uint headGlyph, uint tailGlyph)
		{
			// Head glyph in the high 32 bits, tail glyph in the low 32.
			_siblings[kGetChildren | parentNodeID] = (ulong)headGlyph << kKeyGlyphShift | tailGlyph;
		}

		[MethodImpl(INLINE)]
		internal bool GetChildren(uint parentNodeID, out uint headGlyph, out uint tailGlyph)
		{
			// _children format:
			//  key: kGetChildren | parent nodeID
			//  val: [headGlyph 32 bits]:[tailGlyph 32 bits]
			ulong val;
			bool found = _siblings.TryGetValue(kGetChildren | parentNodeID, out val);
			tailGlyph = (uint)val;
			headGlyph = (uint)(val >> kKeyGlyphShift);

			return found;
		}

				
		#endregion

		#region glyph sibling and child accessors

		[MethodImpl(INLINE)]
		internal bool GetSiblings(uint parentNodeID, uint glyph, out uint prevG, out uint nextG)
		{
			ulong val;
			bool found = _siblings.TryGetValue(parentNodeID | ((ulong)glyph << kKeyGlyphShift), out val);
			// A missing entry reads prev and next as 0.
			prevG = (uint)val;
			nextG = (uint)(val >> kKeyGlyphShift);
			return found;
		}

		[MethodImpl(INLINE)]
		internal bool GetPrev(uint parentNodeID, uint glyph, out uint prevG)
		{
			ulong val;
			bool found = _siblings.TryGetValue(parentNodeID | ((ulong)glyph << kKeyGlyphShift), out val);
			prevG = (uint)val;
			return found;
		}


		[MethodImpl(INLINE)]
		internal bool GetNext(uint parentNodeID, uint glyph, out uint nextG)
		{
			ulong val;
			bool found = _siblings.TryGetValue(parentNodeID | ((ulong)glyph << kKeyGlyphShift), out val);
			nextG = (uint)(val >> kKeyGlyphShift);
			return found;
		}

		[MethodImpl(INLINE)]
		private void setSiblings(uint parentNodeID, uint glyph, uint prevG, uint nextG)
		{
			// _siblings format:
			//  key: [glyph 32 bits]:[parent nodeID 32 bits]
			//  val: [next 32 bits]:[prev 32 bits]
			_siblings[parentNodeID | ((ulong)glyph << kKeyGlyphShift)] = ((ulong)nextG << kKeyGlyphShift) | ((ulong)prevG);
		}

		[MethodImpl(INLINE)]
		private void setPrev(uint parentNodeID, uint glyph, uint prevGlyph)
		{
			// Read-modify-write keeps the other link. An absent entry starts from 0.
			uint prev, next;
			GetSiblings(parentNodeID, glyph, out prev, out next);
			setSiblings(parentNodeID, glyph, prevGlyph, next);
		}

		[MethodImpl(INLINE)]
		private void setNext(uint parentNodeID, uint glyph, uint nextGlyph)
		{
			uint prev, next;
			GetSiblings(parentNodeID, glyph, out prev, out next);
			setSiblings(parentNodeID, glyph, prev, nextGlyph);
		}
		#endregion

		// Links glyph G into the ordered children list of parentNode, updating the list's head/tail and the sibling links
		//  around the insert position.  Called once per node, when the node is first created.
		private void insertChildNode(uint parentNode, uint G)
		{
			// The children list is doubly linked in CompareGlyphs order, and its ends link to
			// themselves: the head's prev is the head and the tail's next is the tail.
			// SuperTrieItr stops on that self-link.
			uint childrenHead, childrenTail;
			if (!GetChildren(parentNode, out childrenHead, out childrenTail))
			{
				//parent node has no children
				setChildren(parentNode, G, G); //head and tail are both the inserted glyph
				return;
			}

			int GSpaceLeft  = _glyphCodec.CompareGlyphs(G, childrenHead);
			int GSpaceRight = _glyphCodec.CompareGlyphs(G, childrenTail); 
			
			// search from the closer end
			bool DirLeft = GSpaceLeft + GSpaceRight <= 0;
			int GSpaceOrigin = DirLeft ? GSpaceLeft : GSpaceRight;

			uint searchGlyph = DirLeft ? childrenHead : childrenTail;
			int numScrolls = 0;

			while (true)
			{
				if (DirLeft)
				{
					if (GSpaceOrigin < 0)
					{   // G < sibling
						if (numScrolls == 0)
						{
							// G becomes the new head
							setChildren(parentNode, G, childrenTail);
							// childrenHead becomes the old head's next, which the old head keeps
							// below. With a single child it stays the old head, which keeps its
							// self-link as the tail.
							if (childrenTail != childrenHead) { GetNext(parentNode, searchGlyph, out childrenHead);
							}

							// Used as G's prev below, so the new head links to itself.
							childrenTail = G;
						}
						else
						{
							setNext(parentNode, childrenTail, G);
						}

						setSiblings(parentNode, G, childrenTail, searchGlyph);
						setSiblings(parentNode, searchGlyph, G, childrenHead);
						break;                                                                                            
					}                                                                                                    
				}                                                                                                        
				else if (GSpaceOrigin > 0) // move right                                                                              
				{  // G > sibling                                                                                          
					if (numScrolls == 0)
					{
						// G becomes the new tail
						setChildren(parentNode, childrenHead, G);
						// Mirrors the head case: the old tail keeps its prev, and G becomes its
						// own next.
						if (childrenTail != childrenHead) { GetPrev(parentNode, searchGlyph, out childrenTail);
						}

						childrenHead = G;
					}
					else
					{
						setPrev(parentNode, childrenHead, G);
					}

					setSiblings(parentNode, G, searchGlyph, childrenHead);
					setSiblings(parentNode, searchGlyph, childrenTail, G);
					break;
				}

				numScrolls++;
				searchGlyph = DirLeft ? childrenHead : childrenTail;
				// From here childrenTail and childrenHead hold searchGlyph's prev and next glyphs,
				// not the list ends. The inserts above link G between them.
				GetSiblings(parentNode, searchGlyph, out childrenTail, out childrenHead);
				GSpaceOrigin = _glyphCodec.CompareGlyphs(G, searchGlyph);
			}
		}			
	}
}
