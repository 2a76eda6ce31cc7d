/*
 * Static helpers for URL-safe unpadded base64, GUID-based ids, local time strings and channel URIs
 * of the form domain/id. A small Link struct holds a URI.
 */
using System;
using System.Runtime.InteropServices;
using DrabeTo;

namespace Plan
{
	public static class Util
	{
		public static string ToBase64u(byte[] inBuf)
		{
			// URL-safe form: '/' becomes '_', '+' becomes '-', and trailing '=' is dropped. A
			// 16-byte GUID, for example, gives 24 chars ending "==", which become 22.
			return Convert.ToBase64String(inBuf).Replace('/', '_').Replace('+', '-').TrimEnd('=');
		}

		public static byte[] FromBase64u(string base64)
		{
			char[] inBuf = base64.ToCharArray();
			int end = inBuf.Length;
			int alignedEnd = end;

			// Base64 has padding rules to make all string have a 4 char quantum
			switch (inBuf.Length % 4) {
				case 2: alignedEnd += 2; break;
				case 3: alignedEnd += 1; break;
			}
			char[] buffer = new char[alignedEnd];
			int i = 0;
			for (; i < end; i++) {
				char ch = inBuf[i];
				if (ch == '_') {
					ch = '/';
				}
				else if (ch == '-') {
					ch = '+';
				}
				buffer[i] = ch;
			}
			for (; i < alignedEnd; i++) {
				buffer[i] = '=';
			}

			return Convert.FromBase64CharArray(buffer, 0, buffer.Length);
		}

        public static string NewGuidBase64u()
        {
            return ToBase64u(Guid.NewGuid().ToByteArray());
        }

        public static string ToDateTimeStr(long utcSecs)
        {
			var dateTime = DateTimeOffset.FromUnixTimeSeconds(utcSecs).DateTime;
			// Converted to the machine's local zone and formatted with the current culture's
			// default pattern.
			var fmt = dateTime.ToLocalTime();
			return fmt.ToString();
        }

    // Channel reference 

        public static string FormChURI(string domain, string chID)
        {
            return domain + '/' + chID;
        }
		
		public static string GetDomainFromURI(string chURI)
		{
			// Returns "" when there is no '/' or it is the first char. "home/abc" gives "home".
			int pos = chURI.IndexOf('/');
			if (pos <= 0) {
				return "";
			}
			return chURI.Substring(0, pos);
		}
		
        /// <summary>
        /// Make up a guid
        /// </summary>
        public static string GenerateNewChURI(string domain)
        {
            string chID = NewGuidBase64u();
            return domain + '/' + chID;
        }
		
		public static void Assert(bool condition)
		{
			UnityEngine.Debug.Assert(condition);
		}

		// shorthand
		public static long UtcNow()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

    }

	public struct Link
	{
		public string URI;

		public void AssignChURI(string domain, string chID)
		{
		}
	}

}
