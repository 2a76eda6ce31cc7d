/*
 * Holds one glyph dot: position, radius, color and extra scalars, plus cached radius powers and
 * axis-aligned bounds around the center.
 */
using UnityEngine;

namespace Plan.Glyph {
	public struct GlyphPt {
		public float x;
		public float y;
		public float z;
		public float temperature;
		public float energy;
		public float phase;
		public float radius;
		public Color color;

		public float radiusSqr;
		public float radiusInvSqr;

		/// <summary>
		/// Call after changing radius; a zero radius makes radiusInvSqr infinite.
		/// </summary>
		public void Bake() {
			this.radiusSqr = this.radius * this.radius;
			this.radiusInvSqr = 1.0f / this.radiusSqr;
		}

		public float xLo => x - radius;
		public float xHi => x + radius;
		public float yLo => y - radius;
		public float yHi => y + radius;
		public float zLo => z - radius;
		public float zHi => z + radius;
	}
}
