// Stand-in for keyboard text entry (in place of Unity's input module): the host's `type` command.
using System;

namespace UnityEngine.EventSystems
{
	public static class Keyboard
	{
		/// <summary>Text-entry components register how they take typed text (set it and submit).</summary>
		public static Func<GameObject, string, bool> TypeInto;

		public static void Type(GameObject target, string text)
		{
			if (TypeInto == null || !TypeInto(target, text)) throw new ArgumentException("no input field at " + target.name);
		}
	}
}
