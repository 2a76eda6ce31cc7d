// Stand-in for the Unity engine: UnityEngine.UI CanvasScaler, ContentSizeFitter and LayoutRebuilder (state only: no automatic layout).
namespace UnityEngine.UI
{
	public class CanvasScaler : EventSystems.UIBehaviour { }

	public class ContentSizeFitter : EventSystems.UIBehaviour
	{
		public enum FitMode { Unconstrained = 0, PreferredSize = 2 }
		public FitMode verticalFit;
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
