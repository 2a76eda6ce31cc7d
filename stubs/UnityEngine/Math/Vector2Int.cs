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
	}
}
