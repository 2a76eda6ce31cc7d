using UnityEngine;

namespace DrabeTo
{
    public static class RectTransformEx
    {
        /// <summary>Fills the parent: anchors at its corners, no offsets.</summary>
        public static void Stretch(this RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.sizeDelta = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
        }

        /// <summary>The rect in the parent's local space (position and scale applied, rotation ignored).</summary>
        public static Rect GetRectInParentSpace(this RectTransform rt)
        {
            Rect r = rt.rect;
            Vector2 scale = rt.localScale;
            Vector2 pos = rt.localPosition;
            return new Rect(pos + Vector2.Scale(r.min, scale), Vector2.Scale(r.size, scale));
        }

        /// <summary>The axis-aligned bounds of the rect's corners in world space (x, y).</summary>
        public static Rect LocalToWorldRect(this RectTransform rt)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return boundsOf(corners);
        }

        /// <summary>The rect in screen pixels, as seen through camera (null: a screen-space overlay).</summary>
        public static Rect LocalToViewportRect(this RectTransform rt, Camera camera)
        {
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            for (int i = 0; i < 4; i++)
                corners[i] = RectTransformUtility.WorldToScreenPoint(camera, corners[i]);
            return boundsOf(corners);
        }

        static Rect boundsOf(Vector3[] pts)
        {
            Vector2 min = pts[0], max = pts[0];
            for (int i = 1; i < pts.Length; i++) {
                min = Vector2.Min(min, pts[i]);
                max = Vector2.Max(max, pts[i]);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        public static void DestroyChildren(this Transform t)
        {
            for (int i = t.childCount - 1; i >= 0; i--)
                Object.Destroy(t.GetChild(i).gameObject);
        }
    }
}
