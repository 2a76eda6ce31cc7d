// Stand-in for the Linefy store asset: Polyline (a line through vertices, drawn together) and PolylineVertex.
// The polyline keeps its vertices and looks; nothing is drawn (the frame of its last Draw is kept).
using UnityEngine;

namespace Linefy
{
	public struct PolylineVertex
	{
		public Vector3 position;
		public float width;
	}

	public class Polyline
	{
		PolylineVertex[] _verts;
		int _count;
		bool _isClosed;

		public Polyline(int count, bool transparent = false, float feather = 1f, bool isClosed = false)
		{
			_verts = new PolylineVertex[count];
			this.count = count;
			this.transparent = transparent;
			this.feather = feather;
			_isClosed = isClosed;
		}

		public bool transparent { get; set; }
		public float feather { get; set; }
		public float widthMultiplier { get; set; } = 1f;
		public Color colorMultiplier { get; set; } = Color.white;

		/// <summary>The number of vertices (new ones have width 1).</summary>
		public int count
		{
			get => _count;
			set {
				if (value > _verts.Length) System.Array.Resize(ref _verts, value);
				for (int i = _count; i < value; i++) _verts[i] = new PolylineVertex { width = 1f };
				_count = value;
			}
		}

		public void SetPosition(int idx, Vector3 position) => _verts[check(idx)].position = position;
		public void SetWidth(int idx, float width) => _verts[check(idx)].width = width;
		public void Clear() => count = 0;
		/// <summary>
		/// Only records the frame in this stub; Linefy draws the polyline on the given layer.
		/// </summary>
		public void Draw(int layer) => drawnFrame = Time.frameCount;

		/// <summary>What is drawn (for the host's screen): the frame of the last Draw and the vertices' positions.</summary>
		public int drawnFrame { get; private set; } = -1;
		public Vector3 GetPosition(int idx) => _verts[check(idx)].position;

		int check(int idx) => idx >= 0 && idx < _count ? idx : throw new System.IndexOutOfRangeException("polyline vertex " + idx + " of " + _count);
	}
}
