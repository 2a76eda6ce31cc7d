/*
 * Reads and writes the system clipboard text through GUIUtility.systemCopyBuffer.
 */
using UnityEngine;

namespace DrabeTo
{
	public class Clipboard
	{
		public static string Text { get => GUIUtility.systemCopyBuffer; set => GUIUtility.systemCopyBuffer = value; }
	}
}
