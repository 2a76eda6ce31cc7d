/*
 * Draws a glyph of 240 dots, one per root of the E8 root system, projected from eight dimensions
 * onto the plane. ResetSeed must run first: it reseeds the generator, picks a base 3×8 projection
 * and a random 8×8 conjugating matrix, and ranks the roots by distance from the projected center
 * to give each one a temperature. ExportGlyph then rebuilds the projection for time t by
 * conjugating a torus rotation. It writes each root's x and y, with a color blended by temperature
 * between two seeded colors. Matrices are jagged float arrays that the helpers reuse when their
 * shape already fits.
 */
using System;
using UnityEngine;

namespace Plan.Glyph {
	public class E8 : IGlyphRenderer {
		/// <summary>
		/// Picks how setupConjugator fills the base rows: Identity copies _proj_CosSin with an
		/// identity conjugator, SexyZero copies a random table from _proj_SexySymmetry, and Random
		/// draws Gaussian rows; the last two also get a random conjugator.
		/// </summary>
		public enum ProjectionMode {
			Identity,
			SexyZero,
			Random
		}

		private IRandom _rng;

		public float TimeScale { get; } = 0.012f;

		/// <summary>
		/// Only keeps the generator; the matrices, colors and temperatures are built later by
		/// ResetSeed.
		/// </summary>
		public void SetupRenderer(IRandom rng, in byte[] setupSeed = null, string[] args = null) {
			_rng = rng;
		}

		public void ResetSeed(in byte[] glyphSeed) {
			// Reseeding first makes every later draw replay for the same seed: the table choice,
			// the conjugator, the hues, the saturations and the values. Reordering these calls
			// changes the glyph a seed produces.
			_rng.ResetSeed(glyphSeed);

			setupConjugator(ProjectionMode.SexyZero);
			matrixProduct(_e8ToOctMat, _conjugator, ref _e8ToOctThenConjugator);
			transposeAndScale(_e8ToOctThenConjugator, 2, ref _e8ToOctThenConjugatorInv);

			// At t = 0 the torus matrix is the identity, so this equals _projMatrix_t0 up to
			// rounding; temperatures come from this rest pose.
			computeProjectionMatrix(0);

			// Sort by proximity to 'center point', and assign a temperature that way.

			var N_roots = _roots.Length;
			// With 240 roots each rank step is 1/239, so temperatures run from 0 to 1.
			var itmp = 1f / (N_roots - 1);
			for (var i = 0; i < N_roots; i++) {
				// sortOrder is the squared distance of the projected root from the origin; idx
				// lets the second sort restore the order.
				var x = dotProd(_projMatrix[0], ref _rootsTemplate[i]);
				var y = dotProd(_projMatrix[1], ref _rootsTemplate[i]);
				_roots[i].sortOrder = x * x + y * y;
				_roots[i].idx = i;
			}

			_rng.NextFloats11(out float hue0, out float hue1);
			// Moves hue1 away from hue0 by 0.1 toward hue1's sign, plus 0.4·hue1, then both wrap
			// into [0, 1): hue0 0.9 and hue1 0.5 give 1.2, wrapped to 0.2.
			hue1 = hue0 + Mathf.Sign(hue1) * 0.1f + hue1 * 0.4f;
			hue0 -= Mathf.Floor(hue0);
			hue1 -= Mathf.Floor(hue1);

			// The mapping 0.5·s + 0.5 keeps both colors at least half saturated and half bright
			// for draws in [0, 1].
			_rng.NextFloats01(out float s0, out float s1);
			_rng.NextFloats01(out float v0, out float v1);

			_color0 = Color.HSVToRGB(hue0, 0.5f * s0 + 0.5f, 0.5f * v0 + 0.5f);
			_color1 = Color.HSVToRGB(hue1, 0.5f * s1 + 0.5f, 0.5f * v1 + 0.5f);

			// The root nearest the center gets temperature 0 and the farthest gets 1.
			Array.Sort(_roots, (a, b) => a.sortOrder > b.sortOrder ? 1 : a.sortOrder < b.sortOrder ? -1 : 0);
			for (var i = 0; i < N_roots; i++) {
				_roots[i].temperature = itmp * i;
			}

			// Restores the original order so _roots[i] lines up with _rootsTemplate[i], which
			// ExportGlyph relies on.
			Array.Sort(_roots, (a, b) => a.idx > b.idx ? 1 : a.idx < b.idx ? -1 : 0);
		}

		public void ExportGlyph(float t, IGlyphPts pts) {
			// Needs ResetSeed first, since the conjugated matrices stay null until then.
			computeProjectionMatrix(t);

			// One GlyphPt is refilled for every root and passed by ref; z and radius are the same
			// for all 240.
			var pt = new GlyphPt();

			var N_roots = _roots.Length;
			pts.Count = N_roots;

			for (var i = 0; i < N_roots; i++) {
				pt.x = dotProd(_projMatrix[0], ref _rootsTemplate[i]);
				pt.y = dotProd(_projMatrix[1], ref _rootsTemplate[i]);
				pt.z = 0;
				pt.color = Color.Lerp(_color0, _color1, _roots[i].temperature);
				pt.radius = 0.03f;
				pts.SetPoint(i, ref pt);
			}
		}

		/// <summary>
		/// Stores a root as eight fields so the dot product can be unrolled; Set copies the first
		/// eight entries of its array.
		/// </summary>
		private struct E8Root {
			public float x0;
			public float x1;
			public float x2;
			public float x3;
			public float x4;
			public float x5;
			public float x6;
			public float x7;

			public void Set(float[] rt) {
				x0 = rt[0];
				x1 = rt[1];
				x2 = rt[2];
				x3 = rt[3];
				x4 = rt[4];
				x5 = rt[5];
				x6 = rt[6];
				x7 = rt[7];
			}
		}

		/// <summary>
		/// Per-root data parallel to _rootsTemplate: sortOrder and idx serve ResetSeed's two sorts,
		/// and ExportGlyph reads temperature.
		/// </summary>
		private struct RootInfo {
			public float sortOrder;
			public int idx;
			public float temperature;
		}

		private RootInfo[] _roots = new RootInfo[_rootsTemplate.Length];

		/// <summary>
		/// Filled once by the static constructor: 112 roots with two ±1 entries and 128 with every
		/// entry ±0.5.
		/// </summary>
		private static readonly E8Root[] _rootsTemplate = new E8Root[240];

		/// <summary>
		/// Base 3×8 projection: rows 0 and 1 give x and y, and row 2 is kept orthogonal to them;
		/// every ResetSeed overwrites it.
		/// </summary>
		private float[][] _projMatrix_t0 = new float[][] {
			new float[8],
			new float[8],
			new float[8]
		};

		/// <summary>
		/// Time-dependent projection from computeProjectionMatrix; _tMat, _inner and _inner_tMat
		/// hold its intermediate products and are reused between calls.
		/// </summary>
		private float[][] _projMatrix;

		private float[][] _conjugator;

		/// <summary>
		/// _e8ToOctMat × _conjugator and its inverse, twice its transpose, both set in ResetSeed.
		/// </summary>
		private float[][] _e8ToOctThenConjugator;
		private float[][] _e8ToOctThenConjugatorInv;

		private float[][] _tMat;

		private float[][] _inner;
		private float[][] _inner_tMat;

		private Color _color0;
		private Color _color1;

		// Predefined projections so that we can format the lines of each root.

		private static readonly float[][] _proj_Squares =
			new float[][] {
				new float[] { 14, 8, 7, -1, -2, -4, -11, -13 },
				new float[] { 2, 4, 11, 13, 14, 8, 7, -1 }
			};

		private static readonly float[][] _proj_CosSin =
			new float[][] {
				new [] { 0.98078525f, 0.8314696f, 0.55557024f, 0.19509032f, -0.19509032f, -0.55557024f, -0.8314696f, -0.98078525f },
				new [] { 0.19509032f, 0.55557024f, 0.8314696f, 0.98078525f, 0.98078525f, 0.8314696f, 0.55557024f, 0.19509032f }
			};

		private static readonly float[][] _proj_Mystery =
			new float[][] {
					new [] { 0.58016217f, 0.24031104f, 0.4247082f, 0, -0.58016217f, 0.24031104f, 0, 0.17591989f },
					new [] { 0.58016217f, 0.24031104f, 0, 0.17591989f, 0.58016217f, -0.24031104f, -0.4247082f, 0 }
			};

		private static readonly float[][] _proj_Alt =
			new float[][] {
				new [] { 0.6952381f, 0.63809526f, 0.50476193f, 0.16190477f, -0.16190477f, -0.50476193f, -0.63809526f, -0.6952381f },
				new [] { 0.16190477f, 0.50476193f, 0.63809526f, 0.6952381f, 0.6952381f, 0.63809526f, 0.50476193f, 0.16190477f }
			};

		private static readonly float[][] _proj_8_30gons =
			new float[][] {
				new [] { 0.43821707f, 0.20518768f, 0.36459827f, 0.0124511905f, -0.0124511905f, -0.36459827f, -0.20518768f, -0.67645246f },
				new [] { -0.11846516f, 0.4049274f, 0.5819708f, 0.26489615f, 0.50182647f, 0.3450405f, 0.16799709f, 0.11846516f }
			};

		private static readonly float[][] _proj_10_24gons =
			new float[][] {
				new [] { 0.6225907f, 0.19788252f, 0.38227966f, -0.042428527f, -0.081965625f, -0.25788552f, -0.49819657f, -0.32227668f },
				new [] { 0.081965625f, 0.25788552f, 0.49819657f, 0.32227668f, 0.6225907f, 0.19788252f, 0.38227966f, -0.042428527f }
			};

		private static readonly float[][] _proj_12_20gons =
			new float[][] {
				new [] { 0.60108095f, 0.33512458f, 0.07911218f, 0.14189596f, 0.022474114f, -0.49949467f, -0.24348226f, -0.43671086f },
				new [] { -0.022474114f, 0.49949467f, 0.24348226f, 0.43671086f, 0.60108095f, 0.33512458f, 0.07911218f, 0.14189596f }
			};

		private static readonly float[][] _proj_13_18gons =
			new float[][] {
				new [] { 0.5608265f, 0.24326569f, 0.5608265f, 0.035992593f, -0.035992593f, -0.24326569f, -0.35355338f, -0.35355338f },
				new [] { 0.042894304f, 0.09888884f, 0.365354f, 0.66836697f, 0.2601187f, 0.5071371f, 0.20412415f, 0.20412415f }
			};

		private static readonly float[][] _proj_7_14gons =
			new float[][] {
				new [] { 0.74884933f, 0.26726124f, 0.33326933f, 0.11894244f, -0.11894244f, -0.33326933f, -0.26726124f, -0.21432687f },
				new [] { 0, 0.23192061f, 0.5211209f, 0.4179065f, 0.4179065f, 0.5211209f, 0.23192061f, 0 }
			};

		/// <summary>
		/// Choices for SexyZero mode, picked with the generator's Choose; each supplies the two
		/// base rows before orthonormalization.
		/// </summary>
		private static readonly float[][][] _proj_SexySymmetry = new float[][][] {
			_proj_CosSin,
			_proj_Mystery,
			_proj_Alt,
			_proj_8_30gons,
			_proj_10_24gons,
			_proj_12_20gons,
			_proj_13_18gons,
			_proj_7_14gons
		};

		/// <summary>
		/// Each row has two ±0.5 entries, at indices k and k+4; the rows are mutually orthogonal
		/// with squared length 0.5.
		/// </summary>
		private static readonly float[][] _e8ToOctMat = new float[][] {
			new[] { 0.5f, 0, 0, 0, 0.5f, 0, 0, 0 },
			new[] { 0, 0.5f, 0, 0, 0, -0.5f, 0, 0 },
			new[] { 0, 0, 0.5f, 0, 0, 0, -0.5f, 0 },
			new[] { 0, 0, 0, 0.5f, 0, 0, 0, -0.5f },
			new[] { -0.5f, 0, 0, 0, 0.5f, 0, 0, 0 },
			new[] { 0, 0.5f, 0, 0, 0, 0.5f, 0, 0 },
			new[] { 0, 0, 0.5f, 0, 0, 0, 0.5f, 0 },
			new[] { 0, 0, 0, 0.5f, 0, 0, 0, 0.5f }
		};

		/// <summary>
		/// The golden ratio; torusMatrix turns at angular rates 1, PHI and 2·PHI.
		/// </summary>
		private static readonly float PHI = 0.5f * (1f + Mathf.Sqrt(5f));

		static E8() {
			createRoots();
		}

		/// <summary>
		/// Builds projMatrix = P0 · C · T(t) · C⁻¹ with C = _e8ToOctThenConjugator, so the rotation
		/// acts in the conjugated basis and the result stays 3×8.
		/// </summary>
		private void computeProjectionMatrix(float t) {
			torusMatrix(t, ref _tMat);

			matrixProduct(_projMatrix_t0, _e8ToOctThenConjugator, ref _inner);
			matrixProduct(_inner, _tMat, ref _inner_tMat);
			matrixProduct(_inner_tMat, _e8ToOctThenConjugatorInv, ref _projMatrix);
		}

		private static void createRoots() {
			// Sets ±1 at i0 and i1 and 0 elsewhere; (i0=0, i1=3, s0=0, s1=1) gives (1, 0, 0, -1,
			// 0, 0, 0, 0).
			void rootFirstKind(int i0, int i1, int s0, int s1, float[] root) {
				for (var i = 0; i < 8; i++) {
					if (i == i0) {
						root[i] = s0 != 0 ? -1 : 1;
					} else if (i == i1) {
						root[i] = s1 != 0 ? -1 : 1;
					} else {
						root[i] = 0;
					}
				}
			}

			// rv is reused for every root; Set copies its values into the struct, so later writes
			// to rv leave stored roots alone.
			var rv = new float[8];
			var k = 0;
			// 28 index pairs times 4 sign choices give 112 roots, filling k = 0..111.
			for (var i0 = 0; i0 < 8; i0++) {
				for (var i1 = i0 + 1; i1 < 8; i1++) {
					rootFirstKind(i0, i1, 0, 0, rv); _rootsTemplate[k++].Set(rv);
					rootFirstKind(i0, i1, 0, 1, rv); _rootsTemplate[k++].Set(rv);
					rootFirstKind(i0, i1, 1, 0, rv); _rootsTemplate[k++].Set(rv);
					rootFirstKind(i0, i1, 1, 1, rv); _rootsTemplate[k++].Set(rv);
				}
			}

			// Bits 0–6 of i set the signs of the first seven entries, and the eighth takes the
			// parity of their minus count, so each root has an even number of minus signs. These
			// 128 roots bring k to 240. Example: i = 5 gives (-0.5, 0.5, -0.5, 0.5, 0.5, 0.5, 0.5,
			// 0.5).
			for (var i = 0; i < 128; i++) {
				var negs = 0;
				for (var b = 0; b < 8; b++) {
					int t;
					if (b < 7) {
						t = (i & (1 << b)) == 0 ? 0 : 1;
						negs += t;
					} else {
						t = negs & 0x1;
					}

					rv[b] = t != 0 ? -0.5f : 0.5f;
				}

				_rootsTemplate[k++].Set(rv);
			}
		}

		/// <summary>
		/// Adds Gaussian noise times 0.02 to each column of the first two base rows, with no
		/// orthonormalization afterwards.
		/// </summary>
		private void loadProjection_Random() {
			var gaussVec = new float[2];
			for (var a = 0; a < 8; a++) {
				_rng.NextGaussians(gaussVec, 1);
				_projMatrix_t0[0][a] += gaussVec[0] * 0.02f;
				_projMatrix_t0[1][a] += gaussVec[1] * 0.02f;
			}
		}

		/// <summary>
		/// Fills _projMatrix_t0 and then _conjugator for the mode; in the random modes, the
		/// base-row draws come before the conjugator draws.
		/// </summary>
		private void setupConjugator(ProjectionMode projMode) {
			switch (projMode) {
				case ProjectionMode.Identity:
					for (var a = 0; a < 8; a++) {
						_projMatrix_t0[0][a] = _proj_CosSin[0][a];
						_projMatrix_t0[1][a] = _proj_CosSin[1][a];
					}
					break;

				case ProjectionMode.SexyZero:
					var sexy = _rng.Choose(_proj_SexySymmetry);
					for (var a = 0; a < 8; a++) {
						_projMatrix_t0[0][a] = sexy[0][a];
						_projMatrix_t0[1][a] = sexy[1][a];
					}
					break;

				case ProjectionMode.Random:
					// gramSchmidt below normalizes these rows, so only their directions matter.
					_rng.NextGaussians(_projMatrix_t0[0], 0.02f);
					_rng.NextGaussians(_projMatrix_t0[1], 0.02f);
					break;
			}

			// The third row is never changed,
			// but it should be orthogonal to the first two rows.

			for (var i = 0; i < 8; i++) {
				// Row 2 starts as the first unit vector. gramSchmidt works in row order, so row 0
				// keeps its direction, row 1 loses its row-0 part, and row 2 is made orthogonal to
				// both.
				_projMatrix_t0[2][i] = i == 0 ? 1 : 0;
			}

			gramSchmidt(_projMatrix_t0);

			switch (projMode) {
				case ProjectionMode.Identity:
					identityMatrix(8, ref _conjugator);
					break;

				case ProjectionMode.SexyZero:
				case ProjectionMode.Random:
					randomG2Matrix(_rng, ref _conjugator);
					break;
			}
		}

		private static float sqrNorm(float[] a) {
			var aLen = a.Length;
			var sum = 0f;
			for (var i = 0; i < aLen; i++) {
				sum += a[i] * a[i];
			}

			return sum;
		}

		/// <summary>
		/// Loops over a.Length, so b must be at least as long.
		/// </summary>
		private static float dotProd(float[] a, float[] b) {
			var aLen = a.Length;
			var sum = 0f;
			for (var i = 0; i < aLen; i++) {
				sum += a[i] * b[i];
			}

			return sum;
		}

		private static float dotProd(float[] a, ref E8Root b) {
			return a[0] * b.x0 + a[1] * b.x1 + a[2] * b.x2 + a[3] * b.x3 + a[4] * b.x4 + a[5] * b.x5 + a[6] * b.x6 + a[7] * b.x7;
		}

		private static float sqDist(float[] a, float[] b) {
			var aLen = a.Length;
			var sum = 0f;
			for (var i = 0; i < aLen; i++) {
				var t = a[i] - b[i];
				sum += t * t;
			}

			return sum;
		}

		private static void gaussianVector(IRandom rnd, ref float[] v) {
			rnd.NextGaussians(v, 1f);
		}

		/// <summary>
		/// Reuses M when it is already N×N, judged by its first row, and otherwise allocates; every
		/// entry is written.
		/// </summary>
		private static void identityMatrix(int N, ref float[][] M) {
			if (M == null || M.Length != N || M[0].Length != N) {
				M = new float[N][];
				for (var i = 0; i < N; i++) {
					M[i] = new float[N];
				}
			}

			for (var i = 0; i < N; i++) {
				var row = M[i];
				for (var j = 0; j < N; j++) {
					row[j] = i == j ? 1 : 0;
				}
			}
		}

		/// <summary>
		/// Clears or allocates M because only the nonzero entries are set below. Coordinates 0 and
		/// 4 stay fixed, and 1, 2, 5 and 6 mix through angles t and PHI·t. Coordinates 3 and 7
		/// rotate by 2·PHI·t. At t = 0 the result is the identity.
		/// </summary>
		private static void torusMatrix(float t, ref float[][] M) {
			if (M == null || M.Length != 8 || M[0].Length != 8) {
				M = new float[8][];
				for (var i = 0; i < 8; i++) {
					M[i] = new float[8];
				}
			} else {
				for (var i = 0; i < 8; i++) {
					var row = M[i];
					for (var j = 0; j < 8; j++) {
						row[j] = 0;
					}
				}
			}

			var ct = Mathf.Cos(t);
			var st = Mathf.Sin(t);
			var cpt = Mathf.Cos(PHI * t);
			var spt = Mathf.Sin(PHI * t);
			var c2pt = Mathf.Cos(2 * PHI * t);
			var s2pt = Mathf.Sin(2 * PHI * t);

			M[0][0] = 1;
			M[4][4] = 1;

			M[1][1] = ct * cpt;
			M[2][2] = ct * cpt;
			M[5][5] = ct * cpt;
			M[6][6] = ct * cpt;

			M[1][2] = st * cpt;
			M[2][1] = -st * cpt;
			M[5][6] = st * cpt;
			M[6][5] = -st * cpt;

			M[1][5] = ct * spt;
			M[2][6] = ct * spt;
			M[5][1] = -ct * spt;
			M[6][2] = -ct * spt;

			M[1][6] = st * spt;
			M[2][5] = -st * spt;
			M[5][2] = -st * spt;
			M[6][1] = st * spt;

			M[3][3] = c2pt;
			M[3][7] = -s2pt;
			M[7][3] = s2pt;
			M[7][7] = c2pt;
		}

		/// <summary>
		/// Rows are always reallocated and filled with Gaussians, then orthonormalized; N_rows must
		/// be 3 or 8 to find gramSchmidt's default plan.
		/// </summary>
		private static void randomOrthogonalMatrix(IRandom rnd, int N_rows, int N_cols, ref float[][] M) {
			if (M == null || M.Length != N_rows || M[0].Length != N_cols) {
				M = new float[N_rows][];
			}

			for (var a = 0; a < N_rows; a++) {
				M[a] = new float[N_cols];
				gaussianVector(rnd, ref M[a]);
			}

			gramSchmidt(M);
		}

		/// <summary>
		/// Modified Gram–Schmidt in row order: orthCond[a] lists the earlier rows whose components
		/// are removed from row a before it is normalized. Only the first orthCond.Length rows are
		/// touched. Rows must be independent, since a row reduced to zero is divided by zero.
		/// </summary>
		private static void gramSchmidt(float[][] M, int[][] orthCond = null) {
			if (orthCond == null) {
				orthCond = sOrthCond[M.Length];
			}

			var N = orthCond.Length;
			for (var a = 0; a < N; a++) {
				var v = M[a];
				var indices = orthCond[a];
				foreach (var i in indices) {
					var u = M[i];
					// u is already unit length, so c is the projection coefficient; v changes in
					// place, so later subtractions use the reduced v.
					var c = dotProd(v, u);
					for (var b = 0; b < v.Length; b++) {
						v[b] -= c * u[b];
					}
				}

				var vSqrNorm = sqrNorm(v);
				var invVNorm = 1f / Mathf.Sqrt(vSqrNorm);
				for (var b = 0; b < v.Length; b++) {
					v[b] *= invVNorm;
				}
			}
		}

		/// <summary>
		/// Sign of the product of basis elements i and j, read by octonionProduct, whose result
		/// goes to index i XOR j.
		/// </summary>
		private static readonly float[,] sOctonionSignTab = {
			{ +1, +1, +1, +1, +1, +1, +1, +1 },
			{ +1, -1, +1, -1, +1, -1, -1, +1 },
			{ +1, -1, -1, +1, +1, +1, -1, -1 },
			{ +1, +1, -1, -1, +1, -1, +1, -1 },
			{ +1, -1, -1, -1, -1, +1, +1, +1 },
			{ +1, +1, -1, +1, -1, -1, -1, +1 },
			{ +1, +1, +1, -1, -1, +1, -1, -1 },
			{ +1, -1, +1, +1, -1, -1, +1, -1 }
		};

		/// <summary>
		/// Plans indexed by row count, making each row orthogonal to all earlier rows; only counts
		/// 3 and 8 are defined.
		/// </summary>
		private static readonly int[][][] sOrthCond = new int[][][] {
			null, // 0
			null, // 1
			null, // 2
			new int[][] {
				new int[0],
				new int[1] { 0 },
				new int[2] { 0, 1 }
			},
			null, // 4
			null, // 5
			null, // 6
			null, // 7
			new int[][] {
				new int[0],
				new int[1] { 0 },
				new int[2] { 0, 1 },
				new int[3] { 0, 1, 2 },
				new int[4] { 0, 1, 2, 3 },
				new int[5] { 0, 1, 2, 3, 4 },
				new int[6] { 0, 1, 2, 3, 4, 5 },
				new int[7] { 0, 1, 2, 3, 4, 5, 6 }
			}
		};

		/// <summary>
		/// Rows 0–3 are only renormalized, row 4 is made orthogonal to rows 0–3, and later rows are
		/// untouched.
		/// </summary>
		private static readonly int[][] sOct2 = new int[5][] {
			new int[0],
			new int[0],
			new int[0],
			new int[0],
			new int[] { 0, 1, 2, 3 }
		};

		/// <summary>
		/// Clears the output first because each term adds into z[i ^ j], and replaces an output of
		/// another length through outZ. Example: i = 3, j = 5 adds sOctonionSignTab[3,5]·a[3]·b[5]
		/// to z[6].
		/// </summary>
		private static void octonionProduct(float[] a, float[] b, ref float[] outZ) {
			var z = outZ;
			if (z.Length != 8) {
				z = new float[8];
			} else {
				Array.Clear(z, 0, 8);
			}

			for (var i = 0; i < 8; i++) {
				for (var j = 0; j < 8; j++) {
					z[i ^ j] += sOctonionSignTab[i, j] * a[i] * b[j];
				}
			}

			outZ = z;
		}

		/// <summary>
		/// Makes an 8×8 orthonormal matrix. Rows 1, 2 and 4 are random unit vectors orthogonal to
		/// the rows before them, and rows 3, 5, 6 and 7 are octonion products of those. M is reused
		/// when it has eight rows.
		/// </summary>
		private static void randomG2Matrix(IRandom rnd, ref float[][] M) {
			if (M == null || M.Length != 8) {
				M = new float[8][];
				for (var i = 0; i < M.Length; i++) {
					M[i] = new float[8];
				}
			}

			// We are going to get an orthogonal 8-by-8 matrix,
			// with the first row being [1, 0, 0, 0, 0, 0, 0, 0].

			M[0][0] = 1;
			for (var i = 1; i < 8; i++) {
				M[0][i] = 0;
			}

			// Now we want rows 1..3 to be orthonormal.
			// These are the bits that will have dot-products not equal to zero,
			// so the corresponding octonions will be un-commutative.

			gaussianVector(rnd, ref M[1]);
			// Zeroing entry 0 keeps the row orthogonal to row 0 before any Gram–Schmidt step.
			M[1][0] = 0;

			gaussianVector(rnd, ref M[2]);
			M[2][0] = 0;

			// Normalizes row 1 and makes row 2 orthogonal to rows 0 and 1; rows from 3 on are
			// untouched.
			gramSchmidt(M, sOrthCond[3]);

			// M[3] is the octonion product of M[1] and M[2].

			octonionProduct(M[1], M[2], ref M[3]);

			// We need the same with M[4]...

			gaussianVector(rnd, ref M[4]);
			M[4][0] = 0;

			gramSchmidt(M, sOct2);

			// M[5] is the octonion product of M[1] and M[4]...

			octonionProduct(M[1], M[4], ref M[5]);

			// And M[6] is the octonion product of M[2] and M[4]...

			octonionProduct(M[2], M[4], ref M[6]);

			// M[7] is the octonion product of M[3] and M[4]...

			octonionProduct(M[3], M[4], ref M[7]);

			// Orthonormalizes all eight rows, which the inverse 2·Cᵀ built in ResetSeed depends
			// on.
			gramSchmidt(M);
		}

		/// <summary>
		/// A's column count is taken as B's row count. AB is reused when its shape fits and zeroed
		/// first, because entries accumulate with +=; AB must not be A or B.
		/// </summary>
		private static void matrixProduct(float[][] A, float[][] B, ref float[][] AB) {
			var aRows = A.Length;
			var bRows = B.Length;
			var bCols = B[0].Length;

			if (AB == null || AB.Length != aRows || AB[0].Length != bCols) {
				AB = new float[aRows][];
				for (var row = 0; row < aRows; row++) {
					AB[row] = new float[bCols];
				}
			} else {
				for (var row = 0; row < aRows; row++) {
					var v = AB[row];
					for (var col = 0; col < bCols; col++) {
						v[col] = 0;
					}
				}
			}

			for (var rowAB = 0; rowAB < aRows; rowAB++) {
				var vAB = AB[rowAB];
				var vA = A[rowAB];
				for (var colBA = 0; colBA < bCols; colBA++) {
					for (var i = 0; i < bRows; i++) {
						vAB[colBA] += vA[i] * B[i][colBA];
					}
				}
			}
		}

		/// <summary>
		/// Every entry is overwritten, so a reused Mt needs no clearing; with scale 2 this inverts
		/// _e8ToOctThenConjugator.
		/// </summary>
		private static void transposeAndScale(float[][] M, float scale, ref float[][] Mt) {
			var MRows = M.Length;
			var MCols = M[0].Length;

			if (Mt == null || Mt.Length != MCols || Mt[0].Length != MRows) {
				Mt = new float[MCols][];
				for (var i = 0; i < MCols; i++) {
					Mt[i] = new float[MRows];
				}
			}

			for (var rowMt = 0; rowMt < MCols; rowMt++) {
				var colMt = Mt[rowMt];
				for (var iM = 0; iM < MRows; iM++) {
					colMt[iM] = scale * M[iM][rowMt];
				}
			}
		}
		
		/// <summary>
		/// Always allocates a new cols×rows array.
		/// </summary>
		private static float[][] transpose(float[][] M) {
			var rows = M.Length;
			var cols = M[0].Length;

			var Mt = new float[cols][];
			for (var col = 0; col < cols; col++) {
				var v = Mt[col] = new float[rows];
				for (var row = 0; row < rows; row++) {
					v[row] = M[row][col];
				}
			}

			return Mt;
		}

		/// <summary>
		/// Writes t·M into Mt, reusing Mt when its shape matches.
		/// </summary>
		private static void scale(float[][] M, float t, ref float[][] Mt) {
			var rows = M.Length;
			var cols = M[0].Length;

			if (Mt == null || Mt.Length != rows || Mt[0].Length != cols) {
				Mt = new float[rows][];
				for (var row = 0; row < rows; row++) {
					Mt[row] = new float[cols];
				}
			}

			for (var row = 0; row < rows; row++) {
				var v = M[row];
				var u = Mt[row];
				for (var col = 0; col < cols; col++) {
					u[col] = v[col] * t;
				}
			}
		}
	}
}
