/*
 * Turns a view rectangle and a pixel size into a grid to scan. The rectangle is given as a center
 * and half-extents. PrepareToStep returns the bottom-left start, the world step per pixel and the
 * pixel count. Extents or pixel sizes that are zero or negative are filled in from the other,
 * keeping the aspect ratio. With neither set, it falls back to a square DefaultMajorSz (or 64)
 * grid over unit extents.
 */
using UnityEngine;

namespace Plan.Glyph {
	public class GlyphViewport {
		public Vector2 Center;
		public Vector2 Extents;
		public Vector2Int PixelSz;
		
		public int DefaultMajorSz = 64;

		public GlyphViewport(int vpWidth = 0, int vpHeight = 0) {
			Center = new Vector2(0f, 0f);
			Extents = new Vector2(0f, 0f);
			PixelSz = new Vector2Int(vpWidth, vpHeight);
		}
		
		public void PrepareToStep(out Vector2 vpStart, out Vector2 vpStep, out Vector2Int vpSz) {
			// Vector2 is a struct, so filling gaps in this local copy leaves Extents unchanged.
			var vpExtent = this.Extents;
			var vpW = this.PixelSz.x;
			var vpH = this.PixelSz.y;

			var defaultDim = DefaultMajorSz != 0 ? DefaultMajorSz : 64;
			if (vpW <= 0 && vpH <= 0) {
				if (vpExtent.x <= 0 || vpExtent.y <= 0) {
					vpW = defaultDim;
					vpH = defaultDim;
				} else {
					// The longer axis gets defaultDim pixels; Extents (2, 1) with 64 gives 64×32.
					if (vpExtent.x > vpExtent.y) {
						vpW = defaultDim;
						vpH = Mathf.RoundToInt(vpW * (vpExtent.y / vpExtent.x));
					} else {
						vpH = defaultDim;
						vpW = Mathf.RoundToInt(vpH * (vpExtent.x / vpExtent.y));
					}
				}
			}

			// With no x extent, it comes from y and the pixel aspect; with neither, the longer
			// pixel axis gets extent 1, so 200×100 pixels give (1, 0.5).
			if (vpExtent.x <= 0) {
				if (vpW > 0 && vpH > 0) {
					if (vpExtent.y > 0) {
						vpExtent.x = vpExtent.y * vpW / vpH;
					} else {
						vpExtent.x = 1;
						vpExtent.y = 1;

						if (vpW > vpH) {
							vpExtent.y = (float) vpH / vpW;
						} else {
							vpExtent.x = (float) vpW / vpH;
						}
					}
				} else {
					vpExtent.x = 1;
				}
			}

			if (vpExtent.y <= 0) {
				if (vpW > 0 && vpH > 0 && vpExtent.x > 0) {
					vpExtent.y = vpExtent.x * vpH / vpW;
				} else {
					vpExtent.y = 1;
				}
			}

			if (vpW <= 0 && vpH > 0) {
				vpW = Mathf.RoundToInt((vpExtent.x * vpH) / vpExtent.y);
			}

			if (vpH <= 0 && vpW > 0) {
				vpH = Mathf.RoundToInt((vpExtent.y * vpW) / vpExtent.x);
			}

			// Extents are half-widths, so the step is twice the extent per pixel: center 0,
			// extents (1, 0.5), 200×100 give start (-1, -0.5) and step (0.01, 0.01).
			vpStart = new Vector2(Center.x - vpExtent.x, Center.y - vpExtent.y);
			vpStep = new Vector2((2f * vpExtent.x) / vpW, (2f * vpExtent.y) / vpH);
			vpSz = new Vector2Int(vpW, vpH);
		}
	}
}
