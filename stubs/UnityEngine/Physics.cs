// Stand-in for the Unity engine: LayerMask (layer names: Unity's built-in ones; another name gets the next free
// user layer, from 8, when first asked for), Physics.Raycast over BoxColliders, and BoxCollider.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly List<string> _names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };
		int m_Mask;

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

		static int nameToLayer(string layerName)
		{
			lock (_names) {
				int i = _names.IndexOf(layerName);
				if (i < 0 && _names.Count < 32) { i = _names.Count; _names.Add(layerName); }
				return i;
			}
		}
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (var n in layerNames) { int l = nameToLayer(n); if (l >= 0) mask |= 1 << l; }
			return mask;
		}
	}

	public class Collider : Component
	{
		/// <summary>
		/// Fixed at true and read-only here. In Unity a collider can be switched off through
		/// enabled, and raycasts then skip it.
		/// </summary>
		public bool enabled { get; } = true;
		internal virtual bool raycast(Ray ray, out RaycastHit hit, float maxDistance) { hit = default; return false; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override bool raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = default;
			var local = new Ray(transform.InverseTransformPoint(ray.origin), transform.InverseTransformVector(ray.direction));
			if (!new Bounds(center, size).IntersectRay(local, out float d)) return false;
			var p = local.GetPoint(d);
			var q = (p - center);
			var ext = size * 0.5f;
			var n = Vector3.zero;
			float best = float.MaxValue;
			for (int a = 0; a < 3; a++) {
				float gap = Mathf.Abs(Mathf.Abs(q[a]) - ext[a]);
				if (gap < best) { best = gap; n = Vector3.zero; n[a] = Mathf.Sign(q[a]); }
			}
			var world = transform.TransformPoint(p);
			hit.point = world;
			hit.normal = transform.TransformDirection(n).normalized;
			hit.distance = Vector3.Distance(ray.origin, world);
			return hit.distance <= maxDistance;
		}
	}

	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		/// <summary>The nearest hit of the ray on an enabled collider in the layers of the mask.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = default;
			bool any = false;
			foreach (var c in Object.FindObjectsOfType<Collider>()) {
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.raycast(ray, out var h, maxDistance) && (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
			}
			return any;
		}
	}
}
