// Stand-in for the Unity engine: GL immediate-mode drawing and Material passes. They keep their state and draw nothing.
using System;

namespace UnityEngine
{
	public static class GL
	{
		public const int TRIANGLES = 4, LINES = 1, LINE_STRIP = 2;

		/// <summary>The primitive mode between Begin and End (-1 outside), and the vertices sent in it.</summary>
		public static int Mode { get; private set; } = -1;
		public static int VertexCount { get; private set; }

		public static void Begin(int mode)
		{
			if (Mode != -1) throw new InvalidOperationException("GL.Begin inside Begin/End");
			Mode = mode;
			VertexCount = 0;
		}
		public static void Vertex(Vector3 v)
		{
			if (Mode == -1) throw new InvalidOperationException("GL.Vertex outside Begin/End");
			VertexCount++;
		}
		public static void End()
		{
			if (Mode == -1) throw new InvalidOperationException("GL.End without Begin");
			Mode = -1;
		}
	}

	public partial class Material
	{
		public void SetInt(string name, int value) => _props[name] = value;
		public void SetVector(string name, Vector4 value) => _props[name] = value;
		public bool SetPass(int pass) => pass == 0;
	}
}
