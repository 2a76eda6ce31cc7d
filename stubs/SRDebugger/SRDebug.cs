// Stand-in for the SRDebugger store asset: SRDebug.Instance.ShowDebugPanel shows a panel object "SRDebugger" at the
// scene root whose text is the system status (platform, frame, time, managed memory); its "Close" button hides it.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class SRDebug
{
	public static DebugService Instance { get; } = new DebugService();

	public class DebugService
	{
		GameObject _panel;

		/// <summary>Shows the panel (the flag isn't used here).</summary>
		public void ShowDebugPanel(bool flag)
		{
			if (_panel) { _panel.SetActive(true); return; }
			_panel = new GameObject("SRDebugger", typeof(RectTransform), typeof(StatusText));
			var close = new GameObject("Close", typeof(RectTransform), typeof(Button));
			close.transform.SetParent(_panel.transform, false);
			close.GetComponent<Button>().onClick.AddListener(() => _panel.SetActive(false));
		}
	}

	class StatusText : MonoBehaviour
	{
		public string text => string.Format("{0} {1} | frame {2} | {3:0.0} s | {4:0.0} MB",
			Application.platform, Application.version, Time.frameCount, Time.realtimeSinceStartup, GC.GetTotalMemory(false) / 1048576.0);
	}
}
