// Stand-in for UnityEngine.Bounds (Unity engine math type).
using System;

namespace UnityEngine
{
	// Axis-aligned bounding box stored as center and extents (half the size).
	[Serializable]
	public struct Bounds
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		/// <summary>
		/// Unlike Unity's Bounds, center, size, min and max cannot be set here.
		/// </summary>
		public Vector3 center { get { return m_Center; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 size { get { return m_Extents * 2f; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }

		// Slab test. distance is where the ray enters the box (negative if the origin is inside).
		public bool IntersectRay(Ray ray, out float distance)
		{
			Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float inv = 1f / d[i];
				float t0 = (lo[i] - o[i]) * inv, t1 = (hi[i] - o[i]) * inv;
				if (t0 > t1) { float t = t0; t0 = t1; t1 = t; }
				if (t0 > tmin) tmin = t0;
				if (t1 < tmax) tmax = t1;
			}
			if (tmax < tmin || tmax < 0f)
			{
				distance = 0f;
				return false;
			}
			distance = tmin;
			return true;
		}
	}
}
