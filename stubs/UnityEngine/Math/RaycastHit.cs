// Stand-in for UnityEngine.RaycastHit (Unity engine physics hit record; math part only).
namespace UnityEngine
{
	// What a ray hit: world-space point and surface normal, and distance along the ray.
	public struct RaycastHit
	{
		Vector3 m_Point;
		Vector3 m_Normal;
		float m_Distance;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
	}
}
