// Stand-in for UnityEngine.Vector3Int (Unity engine math type). The project names it for one field and reads nothing of it.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Vector3Int { }
}
