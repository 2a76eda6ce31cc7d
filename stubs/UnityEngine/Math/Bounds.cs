// Stand-in for UnityEngine.Bounds (Unity engine math type).
using System;
using System.Globalization;

namespace UnityEngine
{
	// Axis-aligned bounding box stored as center and extents (half the size).
	[Serializable]
	public struct Bounds : IEquatable<Bounds>, IFormattable
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}
		public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.m_Center - bounds.m_Extents);
			Encapsulate(bounds.m_Center + bounds.m_Extents);
		}
		public void Expand(float amount) { amount *= 0.5f; m_Extents += new Vector3(amount, amount, amount); }
		public void Expand(Vector3 amount) { m_Extents += amount * 0.5f; }

		public bool Contains(Vector3 point)
		{
			Vector3 lo = min, hi = max;
			return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
		}
		public bool Intersects(Bounds bounds)
		{
			Vector3 lo = min, hi = max, olo = bounds.min, ohi = bounds.max;
			return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y && lo.z <= ohi.z && hi.z >= olo.z;
		}
		public Vector3 ClosestPoint(Vector3 point) { return Vector3.Max(min, Vector3.Min(max, point)); }
		public float SqrDistance(Vector3 point) { return (ClosestPoint(point) - point).sqrMagnitude; }

		public bool IntersectRay(Ray ray) { return IntersectRay(ray, out float _); }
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

		public static bool operator ==(Bounds lhs, Bounds rhs) { return lhs.m_Center == rhs.m_Center && lhs.m_Extents == rhs.m_Extents; }
		public static bool operator !=(Bounds lhs, Bounds rhs) { return !(lhs == rhs); }

		public bool Equals(Bounds other) { return m_Center.Equals(other.m_Center) && m_Extents.Equals(other.m_Extents); }
		public override bool Equals(object other) { return other is Bounds b && Equals(b); }
		public override int GetHashCode() { return m_Center.GetHashCode() ^ (m_Extents.GetHashCode() << 2); }
		public override string ToString() { return ToString(null, null); }
		public string ToString(string format) { return ToString(format, null); }
		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (string.IsNullOrEmpty(format)) format = "F2";
			if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
			return "Center: " + m_Center.ToString(format, formatProvider) + ", Extents: " + m_Extents.ToString(format, formatProvider);
		}
	}
}
