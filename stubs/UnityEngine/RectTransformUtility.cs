// Stand-in for the Unity engine: RectTransformUtility. A screen point becomes a ray from the camera (none: a screen-space
// overlay, the ray runs straight into the screen), and the ray meets the rect's plane.
namespace UnityEngine
{
	public static class RectTransformUtility
	{
		public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos) =>
			cam != null ? cam.ScreenPointToRay(screenPos) : new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
			cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;

		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			var ray = ScreenPointToRay(cam, screenPoint);
			if (!new Plane(rect.rotation * Vector3.back, rect.position).Raycast(ray, out float d)) return false;
			worldPoint = ray.GetPoint(d);
			return true;
		}

		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
			localPoint = rect.InverseTransformPoint(world);
			return true;
		}
	}
}
