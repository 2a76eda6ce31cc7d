// Stand-in for UnityEngine.Rect (Unity engine math type).
using System;
using System.Globalization;

namespace UnityEngine
{
	// Axis-aligned 2D rectangle: position (x, y) is the min corner, width/height may be negative.
	[Serializable]
	public struct Rect : IFormattable
	{
		float m_XMin;
		float m_YMin;
		float m_Width;
		float m_Height;

		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
		public Rect(Vector2 position, Vector2 size) { m_XMin = position.x; m_YMin = position.y; m_Width = size.x; m_Height = size.y; }

		public static Rect zero { get { return new Rect(0f, 0f, 0f, 0f); } }
		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }

		public float x { get { return m_XMin; } set { m_XMin = value; } }
		public float y { get { return m_YMin; } set { m_YMin = value; } }
		public float width { get { return m_Width; } set { m_Width = value; } }
		public float height { get { return m_Height; } set { m_Height = value; } }
		public Vector2 size { get { return new Vector2(m_Width, m_Height); } }
		public Vector2 center
		{
			get { return new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f); }
		}
		public Vector2 min { get { return new Vector2(xMin, yMin); } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } }

		/// <summary>
		/// Unity's xMin returns x as stored and its xMax is x + width. Here they give the lower and
		/// higher edge, so x 10 with width -4 gives xMin 6 and xMax 10 (Unity: 10 and 6), and
		/// Contains, Overlaps, min and max all use the swapped edges.
		/// </summary>
		public float xMin { get { return Mathf.Min(m_XMin, m_XMin + m_Width); } }
		public float yMin { get { return Mathf.Min(m_YMin, m_YMin + m_Height); } }
		public float xMax { get { return Mathf.Max(m_XMin, m_XMin + m_Width); } }
		public float yMax { get { return Mathf.Max(m_YMin, m_YMin + m_Height); } }

		// Min edges inclusive, max edges exclusive.
		public bool Contains(Vector2 point) { return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax; }
		public bool Overlaps(Rect other)
		{
			return other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
		}

		// Point to 0..1 coordinates within the rect (clamped).
		public static Vector2 PointToNormalized(Rect rectangle, Vector2 point)
		{
			return new Vector2(Mathf.InverseLerp(rectangle.x, rectangle.xMax, point.x), Mathf.InverseLerp(rectangle.y, rectangle.yMax, point.y));
		}

		public static bool operator ==(Rect lhs, Rect rhs) { return lhs.m_XMin == rhs.m_XMin && lhs.m_YMin == rhs.m_YMin && lhs.m_Width == rhs.m_Width && lhs.m_Height == rhs.m_Height; }
		public static bool operator !=(Rect lhs, Rect rhs) { return !(lhs == rhs); }

		public override bool Equals(object other) { return other is Rect r && this == r; }
		public override int GetHashCode() { return x.GetHashCode() ^ (width.GetHashCode() << 2) ^ (y.GetHashCode() >> 2) ^ (height.GetHashCode() >> 1); }
		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (string.IsNullOrEmpty(format)) format = "F2";
			if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
			return "(x:" + x.ToString(format, formatProvider) + ", y:" + y.ToString(format, formatProvider)
				+ ", width:" + width.ToString(format, formatProvider) + ", height:" + height.ToString(format, formatProvider) + ")";
		}
	}
}
