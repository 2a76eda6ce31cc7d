/*
 * Lays out a hexagon of 91 dots on a triangular lattice, each with a random color and size. Hues
 * come from a seeded base and two near-complementary variants. ExportGlyph's draws follow from the
 * generator as last reseeded by ResetSeed.
 */
using UnityEngine;

namespace Plan.Glyph {
	[CreateAssetMenu(menuName = "PLAN/GlyphRenderer/HexDot")]
	public class HexDot : ScriptableObject, IGlyphRenderer {
		private IRandom _rng;

		void IGlyphRenderer.SetupRenderer(IRandom rng, in byte[] setupSeed, string[] args) {
			SetupRenderer(rng, in setupSeed, args);
		}

		void IGlyphRenderer.ResetSeed(in byte[] glyphSeed) {
			ResetSeed(in glyphSeed);
		}

		public void SetupRenderer(IRandom rng, in byte[] setupSeed = null, string[] args = null) {
			_rng = rng;
		}

		public void ResetSeed(in byte[] glyphSeed) {
			_rng.ResetSeed(glyphSeed);
		}

		public void ExportGlyph(float t, IGlyphPts pts) {
			int sz = 5;
			int w = 2 * sz + 1;
			// Row i in -5..5 holds 11 - |i| dots: 11 + 2·(10+9+8+7+6) = 91.
			pts.Count = w + sz * (sz + w);

			var wdt = 1.9f / w;
			// Row spacing is √3/2 of dot spacing, so neighbors in adjacent rows form equilateral
			// triangles.
			var dy = 0.5f * wdt * Mathf.Sqrt(3);

			_rng.NextFloats01(out float h, out float tmp);
			var x = new GlyphPt();

			var count = 0;
			// Draws below 0.3 collapse both variant hues to h + 0.5.
			if (tmp < 0.3f) {
				tmp = 0;
			}

			var hues = new float[] {
				h,
				h,
				h,
				h,
				Mathf.Repeat(h + 0.5f + 0.3f * tmp, 1),
				Mathf.Repeat(h + 0.5f - 0.3f * tmp, 1)
			};

			for (var i = -sz; i <= sz; i++) {
				var hi = w - (i > 0 ? i : -i);
				var left = -0.5f * wdt * (hi - 1);

				var halfHi = hi / 2;
				var halfUpHi = (hi + 1) / 2;

				// Places dots from the left edge to the middle and mirrors them; an odd row's
				// center dot at x = 0 is not mirrored.
				for (var j = 0; j < halfUpHi; j++) {
					x.x = wdt * j + left;
					x.y = dy * i;

					var hueIdx = _rng.NextInt(0, 5);
					_rng.NextFloats01(out var s, out var v);
					x.color = Color.HSVToRGB(hues[hueIdx] , s, v);

					_rng.NextFloats01(out var tmp1, out var tmp2);
					x.radius = (0.5f + tmp1 * 0.3f) * wdt;

					pts.SetPoint(count++, ref x);

					if (j < halfHi) {
						x.x = -x.x;
						pts.SetPoint(count++, ref x);
					}
				}
			}
		}
	}
}
