// Stand-in for UnityEngine.Plane (Unity engine math type).
using System;

namespace UnityEngine
{
	// Points p with Dot(normal, p) + distance == 0; normal is unit length.
	[Serializable]
	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;

		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			m_Normal = Vector3.Normalize(inNormal);
			m_Distance = -Vector3.Dot(m_Normal, inPoint);
		}

		public Vector3 normal { get { return m_Normal; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Vector3 ClosestPointOnPlane(Vector3 point) { return point - m_Normal * (Vector3.Dot(m_Normal, point) + m_Distance); }

		// True if the ray hits the plane in front of its origin; enter is the distance along the ray
		// (negative when the plane is behind, 0 when the ray is parallel).
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
