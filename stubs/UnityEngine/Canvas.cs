// Stand-in for the Unity engine: Canvas and CanvasGroup. Nothing is drawn. A root canvas (one without a canvas above
// it) lays its RectTransform over the screen each frame as Unity's does: sized screen / scaleFactor and scaled by
// scaleFactor; an overlay canvas has its world units in screen pixels, a camera canvas sits planeDistance in front of
// its camera, filling its view. CanvasGroup keeps its state; Selectable honours its interactable.
namespace UnityEngine
{
	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public sealed class Canvas : MonoBehaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
		public Camera worldCamera;
		public float planeDistance = 100f;
		[SerializeField] float m_ScaleFactor = 1f;

		public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = Mathf.Max(0.01f, value); layOut(); } }
		bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

		void OnEnable() => layOut();
		void LateUpdate() => layOut();

		void layOut()
		{
			if (renderMode == RenderMode.WorldSpace || !(transform is RectTransform rt) || !isRootCanvas) return;
			var screen = new Vector2(Screen.width, Screen.height);
			var size = screen / m_ScaleFactor;
			if (rt.sizeDelta != size) { rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f); rt.sizeDelta = size; }
			var cam = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
			float unit = 1f;
			Vector3 pos = screen / 2;
			var rot = Quaternion.identity;
			if (cam != null) {
				float visibleHeight = cam.orthographic ? 2 * cam.orthographicSize : 2 * planeDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
				unit = visibleHeight / screen.y;
				pos = cam.transform.position + cam.transform.forward * planeDistance;
				rot = cam.transform.rotation;
			}
			var scale = Vector3.one * (unit * m_ScaleFactor);
			if (rt.position != pos) rt.position = pos;
			if (rt.rotation != rot) rt.rotation = rot;
			if (rt.localScale != scale) rt.localScale = scale;
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;

		/// <summary>False when this or a parent group turns interaction off (as Selectable reads it).</summary>
		internal static bool allowsInteraction(GameObject go)
		{
			for (var t = go.transform; t != null; t = t.parent) {
				var g = t.GetComponent<CanvasGroup>();
				if (g != null && g.enabled && !g.interactable) return false;
			}
			return true;
		}
	}
}
