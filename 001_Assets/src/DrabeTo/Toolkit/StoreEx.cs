/*
 * Stores bools and floats as strings through an IStore's GetStr and PutStr, using invariant
 * culture so a value such as "1.5" reads back the same under any locale.
 */
using System.Globalization;

namespace DrabeTo.Repo
{
	/// <summary>
	/// Typed values kept as strings in an IStore.
	/// </summary>
	public static class StoreEx
	{
		public static bool GetBool(this IStore store, string key)
		{
			return Parse.Bool(store.GetStr(key));
		}

		public static void PutBool(this IStore store, string key, bool value)
		{
			store.PutStr(key, value ? "true" : "false");
		}

		public static float GetFloat(this IStore store, string key)
		{
			float value;
			// A null or unparsable string reads as 0f.
			return float.TryParse(store.GetStr(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
		}

		public static void PutFloat(this IStore store, string key, float value)
		{
			store.PutStr(key, value.ToString(CultureInfo.InvariantCulture));
		}
	}
}
