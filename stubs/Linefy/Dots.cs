// Stand-in for the Linefy store asset: Dots (a set of dots drawn together), Dot and DotsAtlas. The dots keep their state; nothing is drawn.
using UnityEngine;

namespace Linefy
{
	public struct Dot
	{
		public Vector3 position;
		public float width;
		public int rectIndex;
		public Color color;

		public Dot(Vector3 position, float width, int rectIndex, Color color)
		{
			this.position = position;
			this.width = width;
			this.rectIndex = rectIndex;
			this.color = color;
		}
	}

	public class Dots
	{
		readonly Dot[] _dots;

		public Dots(int count, bool isDynamic) { _dots = new Dot[count]; }

		public int count => _dots.Length;
		public Dot this[int idx] { get => _dots[idx]; set => _dots[idx] = value; }

		/// <summary>
		/// Draws nothing in this stub, unlike Linefy, which renders the dots.
		/// </summary>
		public void Draw(Matrix4x4 matrix, int layer) { }
	}

	public enum DefaultDotAtlasShape { Round }

	public static class DotsAtlas
	{
		public static int GetDefaultDotAtlasRectIndex(DefaultDotAtlasShape shape, int sizeIndex) => sizeIndex;
	}
}
