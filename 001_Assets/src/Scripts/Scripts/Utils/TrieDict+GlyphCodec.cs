/*
 * Turns path keys into 32-bit glyphs, decodes glyphs back into chars, and orders glyphs for sorted
 * child lists. NextGlyph encodes from index i and advances it, so repeated calls walk a whole key.
 * It returns a glyph that keeps the key's case, and it outputs a lookup glyph that is lowercased
 * unless the codec is case sensitive. InflateGlyph and ExtactCi read chars back by the glyph's
 * count, and ActualToLookupGlyph and CompareGlyphs build on them. The only state is the separator
 * and the case flag, both fixed at construction.
 */
using System;
using System.Runtime.CompilerServices;

namespace DrabeTo
{
	// GlyphCodec converts path strings into glyphs of 32 bits.
	//  A glyph packs 1 to 4 chars of a path component; bits 28-30 hold the char count
	//  and bit 31 is set when the glyph ends a path component.
	public struct GlyphCodec
	{
		private const MethodImplOptions INLINE = MethodImplOptions.AggressiveInlining;

		private readonly char _pathSep;
		private readonly bool _caseSensitive;

		public const uint kGlyphNil = 0;
		private const uint kEndsPathComponent = 1u << 31;

		/// <summary>
		/// Same bit as kEndsPathComponent with a count of 0: NextGlyph yields it for an empty
		/// component, such as the empty key or a leading separator.
		/// </summary>
		public const uint kPathSepGlyph = 1u << 31;
		private const byte kGlyphLenShift = 28;        //bit position of the glyph's char count

		public GlyphCodec(bool caseSensitive, char pathSeparator)
		{
			_caseSensitive = caseSensitive;
			_pathSep = pathSeparator;
		}

		public char PathSepChar => _pathSep;

		public bool CaseSensitive => _caseSensitive;

		[MethodImpl(INLINE)]
		public static bool EndsPathComponent(uint glyph)
		{
			return (glyph & kEndsPathComponent) != 0;
		}

		public uint ActualToLookupGlyph(uint glyphActual)
		{
			if (_caseSensitive) return glyphActual;

			var pathStr = new char[4];
			var generatedLen = InflateGlyph(glyphActual, pathStr, 0);

			int i = 0;
			uint glyphLookup;
			// Re-encoding just the inflated chars makes NextGlyph see the component end there and
			// set the ends bit, which the XOR below clears when the actual glyph lacked it.
			NextGlyph(pathStr.AsSpan(0, generatedLen), generatedLen, ref i, out glyphLookup);

			if ((glyphActual & kEndsPathComponent) == 0)
			{
				glyphLookup ^= kEndsPathComponent;
			}
			return glyphLookup;
		}

		[MethodImpl(INLINE)]
		private static ushort toLower(ushort c)
		{
			// Below 128 only 'A'..'Z' (65..90) change, by adding 32; chars from 128 up go through
			// char.ToLowerInvariant.
			c = c < 128
					? (c <= 64 || c >= 91)
						? c
						: (ushort)(c + 32)
					: char.ToLowerInvariant((char)c);

			return c;
		}

		// returns the glyph for the chars of key at i and advances i past them (and past a following path separator)
		[MethodImpl(INLINE)]
		public uint NextGlyph(ReadOnlySpan<char> key, int keyLen, ref int i, out uint glyphLookup)
		{
			//  Determine how much of the key is input up to the next path separator
			var keyIn = keyLen - i;
			// Each probe cuts keyIn at a separator, leaving the component's chars in this window
			// (0 to 4), or more than 4 when the component runs on.
			ushort char1 = '\0';
			if (keyIn > 0)
			{
				char1 = key[i + 0];
				if (char1 == _pathSep) keyIn = 0;
			}

			ushort char2 = '\0';
			if (keyIn > 1)
			{
				char2 = key[i + 1];
				if (char2 == _pathSep) keyIn = 1;
			}

			ushort char3 = '\0';
			if (keyIn > 2)
			{
				char3 = key[i + 2];
				if (char3 == _pathSep) keyIn = 2;
			}

			ushort char4 = '\0';
			if (keyIn > 3)
			{
				char4 = key[i + 3];
				if (char4 == _pathSep) keyIn = 3;
			}

			// For example "abcd/e" gives keyIn 4, so the glyph ends the component and i skips the
			// '/'.
			if (keyIn == 4 || (keyIn > 4 && key[i + 4] == _pathSep))
			{
				keyIn = 4;
			}

			ushort char1Lower = 0;
			ushort char2Lower = 0;
			ushort char3Lower = 0;
			ushort char4Lower = 0;
			if (keyIn > 0)
			{
				char1Lower = toLower(char1);
				if (keyIn > 1)
				{ 
					char2Lower = toLower(char2);
					if (keyIn > 2)
					{
						char3Lower = toLower(char3);
						if (keyIn > 3)
						{
							char4Lower = toLower(char4);
						}
					}
				}
			}

			var codeLen = 0;
			// The OR stays below 128 only when every lowered char is ASCII, so four 7-bit fields
			// fit.
			if ((char1Lower | char2Lower| char3Lower | char4Lower) < 128)
			{
				codeLen = keyIn >= 4 ? 4 : keyIn;
			}
			else
			{
				// Outside ASCII, both the lowered and upper-case forms must fit the field: three
				// chars of 8 bits, else two of 10, else one of 16.
				var upper12 = (uint)(char1Lower | char2Lower | char.ToUpperInvariant((char)char1Lower) | char.ToUpperInvariant((char)char2Lower));
				var upper3 = (uint)(char3Lower | char.ToUpperInvariant((char)char3Lower));
				if (keyIn >= 3 && (upper12 | upper3) < 256) { codeLen = 3; }
				else if (keyIn >= 2 && upper12 < 1024) { codeLen = 2; }
				else if (keyIn >= 1) { codeLen = 1; }
			}

			uint glyphActual = 0;
			uint gLookup = 0;

			if (codeLen == 4)
			{
				glyphActual = ((uint)char1 << 21) | ((uint)char2 << 14) | ((uint)char3 << 7) | char4;
				gLookup = ((uint)char1Lower << 21) | ((uint)char2Lower << 14) | ((uint)char3Lower << 7) | char4Lower;
			}
			else if (codeLen == 3)
			{
				glyphActual = ((uint)char1 << 16) | ((uint)char2 << 8) | char3;
				gLookup = ((uint)char1Lower << 16) | ((uint)char2Lower << 8) | char3Lower;
			}
			else if (codeLen == 2)
			{
				glyphActual = ((uint)char1 << 14) | char2;
				gLookup = ((uint)char1Lower << 14) | char2Lower;
			}
			else if (codeLen == 1)
			{
				glyphActual = char1;
				gLookup = char1Lower;
			}
			glyphActual |= (uint)codeLen << kGlyphLenShift;
			gLookup |= (uint)codeLen << kGlyphLenShift;

			if (codeLen == keyIn) //glyph ends the path component: mark it and skip the separator
			{
				glyphActual |= kEndsPathComponent;
				gLookup |= kEndsPathComponent;
				codeLen++;
			}

			// For example "ab/c" from i 0: keyIn 2 equals codeLen 2, so i moves to 3, at 'c'.
			i += codeLen;

			glyphLookup = _caseSensitive ? glyphActual : gLookup;
			return glyphActual;
		}

		[MethodImpl(INLINE)]
		public static int InflateGlyph(uint G, char[] pathStr, int pathLen)
		{
			int actualLen = pathLen;
			// The count picks the field widths NextGlyph used; a count of 0 writes nothing and
			// returns pathLen.
			var glyphLen = (7u & (G >> kGlyphLenShift));
			var ci = 0u;
			if (glyphLen >= 1)
			{
				if (glyphLen == 4) { ci = (0b1111111u) & (G >> 21); }
				else if (glyphLen == 3) { ci = (0b11111111u) & (G >> 16); }
				else if (glyphLen == 2) { ci = (0b1111111111u) & (G >> 14); }
				else { ci = (0b1111111111111111u) & (G); }
				pathStr[actualLen++] = (char)ci;

				if (glyphLen >= 2)
				{
			   		if (glyphLen == 4) { ci = (0b1111111u) & (G >> 14); }
			   		else if (glyphLen == 3) { ci = (0b11111111u) & (G >> 8); }
			   		else { ci = (0b1111111111u) & G; }
					pathStr[actualLen++] = (char)ci;

					if (glyphLen >= 3)
			   		{
					    if (glyphLen == 4) { ci = (0b1111111u) & (G >> 7); }
					    else { ci = (0b11111111u) & G; }
						pathStr[actualLen++] = (char)ci;
			   			if (glyphLen == 4)
			   			{
			   				ci = (0b1111111u) & G;
			   				pathStr[actualLen++] = (char)ci;
			   			}
			   		}
				}
			}
			return actualLen;
		}

		[MethodImpl(INLINE)]
		private static uint ExtactCi(uint G, byte i, out uint pathCont)
		{
			uint len = (7u & (G >> kGlyphLenShift));
			// pathCont is 0 from the last char of a component-ending glyph on, else 1, so an
			// ending component sorts before one that continues.
			pathCont = ((G & kEndsPathComponent) != 0) && ((i+1) >= len) ? (uint)0 : (uint)1;

			uint ci = 0u;
			if (i == 0)
			{
				if (len == 4) { ci = (0b1111111u) & (G >> 21); }
				else if (len == 3) { ci = (0b11111111u) & (G >> 16); }
				else if (len == 2) { ci = (0b1111111111u) & (G >> 14); }
				else if (len == 1) { ci = (0b1111111111111111u) & (G); }
			}
			else if (i == 1)
			{
				if (len == 4) { ci = (0b1111111u) & (G >> 14); }
				else if (len == 3) { ci = (0b11111111u) & (G >> 8); }
				else if (len == 2) { ci = (0b1111111111u) & G; }
			}
			else if (i == 2)
			{
				if (len == 4) { ci = (0b1111111u) & (G >> 7); }
				else if (len == 3) { ci = (0b11111111u) & G; }
			}
			else if (i == 3)
			{
				if (len == 4)
				{
					ci = (0b1111111u) & G;
				}
			}
			return ci;
		}

		[MethodImpl(INLINE)]
		public int CompareGlyphs(uint A, uint B)
		{
			// Case-sensitive mode adds 2 for a char already in lower case, so upper case sorts
			// first among equal letters; otherwise case-only differences compare equal.
			byte caseBit = (byte)(_caseSensitive ? 2 : 0);
			// Shift drops from 18 by 6 per char position, so earlier differences return larger
			// magnitudes; insertChildNode sums two results to pick the nearer end of the list.
			byte shift = 14 + 4;
			byte i = 0;
			while (i < 4)
			{
				var aCi = ExtactCi(A, i, out var aEnds);
				var bCi = ExtactCi(B, i, out var bEnds);

				if (aCi != bCi || aEnds != bEnds)
				{
					var aCiLow = toLower((ushort)aCi);
					var bCiLow = toLower((ushort)bCi);
					var a = (aCiLow << 2) | (aCi == aCiLow ? caseBit : 0u) | aEnds;
					var b = (bCiLow << 2) | (bCi == bCiLow ? caseBit : 0u) | bEnds;

					var cmpint = (int)a - (int)b;
					if (cmpint != 0)
					{
						int add = cmpint < 0 ? -1 : 1;
						var diff = cmpint;				

						//log_2(diff)
						var log2Diff = 0;
						// Counts arithmetic right shifts until diff hits 0 or -1: diff 8 goes 4,
						// 2, 1, 0, giving 4, which is returned as 4 << 18 at position 0.
						do
						{
							log2Diff += add;
							diff >>= 1;
						}
						while ((diff < -1) || (diff > 0));

						return log2Diff << shift;
					}
				}

					i++;
				shift -= 2+4;
			}
			return 0;
		}
	}
}
