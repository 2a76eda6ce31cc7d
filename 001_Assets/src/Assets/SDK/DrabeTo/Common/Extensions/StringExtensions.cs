/*
 * Returns the first non-empty line of a string: it skips leading CR and LF characters, then stops
 * at the next one, or after lenLimit characters when lenLimit is positive. Null or whitespace-only
 * input gives an empty string.
 */
using System.Runtime.CompilerServices;

namespace DrabeTo
{
	public static class StringEx
	{
		public static string FirstLine(this string str, int lenLimit = 0)
		{
			if ( string.IsNullOrWhiteSpace(str) )
				return string.Empty;
			
			var strLen = str.Length;

			// get to the correct first char:
			var firstCharIdx = 0;
			for ( ; firstCharIdx < strLen; firstCharIdx++ )
			{
				var curChar = str[firstCharIdx];
				if ( curChar != '\n' && curChar != '\r' )
					break;
			}

			// get to the end of this line:
			var endCharIdx = firstCharIdx;
			for (; endCharIdx < strLen; endCharIdx++)
			{
				var curChar = str[endCharIdx];
				// With lenLimit 3, "\r\nHello" starts at index 2 and breaks at index 5, giving
				// "Hel".
				if ( (lenLimit > 0 && (endCharIdx - firstCharIdx) == lenLimit) || curChar == '\n' || curChar == '\r' )
					break;
			}
			
			var firstLineLen = endCharIdx - firstCharIdx;
			return (firstLineLen <= 0) ? string.Empty : str.Substring(firstCharIdx, firstLineLen);
		}
	}
}
