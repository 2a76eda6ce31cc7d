/*
 * Builds and takes apart '/'-separated paths. Join glues up to three pieces with a single
 * separator between them, GetLeafName returns the text after the last slash, and SplitLines walks
 * the segments as spans without allocating substrings.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DrabeTo
{
	public static class Paths
	{
		public static string Join( string parentPath, string subPath1, string subPath2 = null )
		{
			// Null or empty arguments are shifted left so later pieces fill the gap, and subPath2
			// is folded into subPath1 by a recursive two-argument Join before the final join.
			if ( string.IsNullOrEmpty(parentPath) )
			{
				parentPath = subPath1;
				subPath1 = subPath2;
				subPath2 = null;
			}
			
			if ( string.IsNullOrEmpty(subPath1) )
			{
				subPath1 = subPath2;
				subPath2 = null;
			}
			
			if ( !string.IsNullOrEmpty(subPath2) )
			{
				subPath1 = Join( subPath1, subPath2 );
				subPath2 = null;
			}

			if ( string.IsNullOrEmpty(subPath1) )
				return parentPath ?? "";

			if ( string.IsNullOrEmpty(parentPath) )
				return subPath1;

			// If exactly one side has a slash at the seam, the pieces are simply concatenated. If
			// both do, the sub path loses its first character, e.g. "a/" and "/b" give "a/b". If
			// neither does, a slash is inserted.
			bool parentSlash = (parentPath[parentPath.Length-1] == '/');
			bool subSlash = (subPath1[0] == '/');
			if ( parentSlash != subSlash )
				return parentPath + subPath1;

			if ( parentSlash )
				return parentPath + subPath1.Substring(1);

			return parentPath + "/" + subPath1;
		}
		
		/// <summary>
		/// Returns null for null or empty input, and an empty string when the path ends in '/'.
		/// </summary>
		public static string GetLeafName(string path)
		{
			if ( string.IsNullOrEmpty(path) )
				return null;
			
			var idx = path.LastIndexOf('/');
			if ( idx < 0 )
				return path;
			
			return path.Substring(idx + 1);
		}
		
		public ref struct PathSplitEnumerator
		{
			private ReadOnlySpan<char> _str;
 
			public PathSplitEnumerator(ReadOnlySpan<char> str)
			{
				_str = str;
				Current = default;
			}
 
			public PathSplitEnumerator GetEnumerator() => this;
 
			/// <summary>
			/// Each call yields the text before the next '/' and consumes that separator. So
			/// "a//b/" yields "a", "", "b" and no trailing empty segment.
			/// </summary>
			public bool MoveNext()
			{
				var span = _str;
				if (span.Length == 0)
					return false;
 
				var index = span.IndexOf('/');
				if (index == -1)
				{
					_str = ReadOnlySpan<char>.Empty;
					Current = new PathSplitEntry(span);
					return true;
				}
				
				Current = new PathSplitEntry(span.Slice(0, index));
				_str = span.Slice(index + 1);
				return true;
			}
 
			public PathSplitEntry Current { get; private set; }
		}
		
		public static PathSplitEnumerator SplitLines(this string str) =>
			new PathSplitEnumerator(str.AsSpan());
	}
	
	// This type isn't required; `SplitLines` could return `ReadOnlySpan<char>`;
	// but then the `foreach` construct - using any pattern-driven generic
	// enumeration - would make a copy as it's enumerated.
	public readonly ref struct PathSplitEntry
	{
		public PathSplitEntry(ReadOnlySpan<char> line) => Line = line;
 
		public ReadOnlySpan<char> Line { get; }
 
		public void Deconstruct(out ReadOnlySpan<char> line)
		{
			line = Line;
		}
 
		public static implicit operator ReadOnlySpan<char>(PathSplitEntry entry) =>
			entry.Line;
	}
}
