// Stand-in for UnityEngine.Vector2Int (Unity engine math type).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector2Int
	{
		int m_X;
		int m_Y;

		public Vector2Int(int x, int y) { m_X = x; m_Y = y; }

		public int x { get { return m_X; } }
		public int y { get { return m_Y; } }

		public static bool operator ==(Vector2Int lhs, Vector2Int rhs) { return lhs.m_X == rhs.m_X && lhs.m_Y == rhs.m_Y; }
		public static bool operator !=(Vector2Int lhs, Vector2Int rhs) { return !(lhs == rhs); }

		public override bool Equals(object other) { return other is Vector2Int v && this == v; }
		public override int GetHashCode() { return m_X.GetHashCode() ^ (m_Y.GetHashCode() << 2); }
	}
}
