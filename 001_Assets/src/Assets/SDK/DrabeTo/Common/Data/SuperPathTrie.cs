/*
 * Declares a nested glyph lookup and a set of preset trie options. LookupGlyph as shown zeroes
 * glyphID and returns false for every input.
 */
using System;

namespace DrabeTo
{
	public class SuperPathTrie
	{
		public class GlyphStore
		{
			public bool LookupGlyph(ReadOnlySpan<char> glyphText, out uint glyphID, bool autoAdd=false)
			{
				glyphID = 0;
				return false;
			}
		}
	}
	
	public struct SuperTrieOpts
	{
		public bool		CaseSensitive;
		public char		PathSepChar;
		public bool		OmitCatalog;

		/// <summary>
		/// All four presets split on '/' and differ only in CaseSensitive and OmitCatalog. The last
		/// preset, kCaseInsensitiveStrings, uses '\0' as its separator instead.
		/// </summary>
		public static readonly SuperTrieOpts kCaseSensitive				= new () {CaseSensitive=true,  PathSepChar='/',  OmitCatalog=false};
		public static readonly SuperTrieOpts kCaseSensitiveNoCatalog	= new () {CaseSensitive=true,  PathSepChar='/',  OmitCatalog=true};
		public static readonly SuperTrieOpts kCaseInsensitive			= new () {CaseSensitive=false, PathSepChar='/',  OmitCatalog=false};
		public static readonly SuperTrieOpts kCaseInsensitiveNoCatalog	= new () {CaseSensitive=false, PathSepChar='/',  OmitCatalog=true};
		public static readonly SuperTrieOpts kCaseInsensitiveStrings	= new () {CaseSensitive=false, PathSepChar='\0', OmitCatalog=false};
	}
}
