using System.Linq;
using System.Reflection;
using System.Text;
using Linefy;
using Plan;
using Plan.Glyph;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests
{
	public class GlyphTests
	{
		// J7: the app's door makes a glyph picture from seed bytes; same seed, same pixels; other seed, other pixels.
		[Fact]
		public void GenerateGlyph_SameSeedSamePixels()
		{
			// Each glyph call below gets fresh bytes, so equal pixels come from equal seed
			// content, not from a shared array.
			using var player = new TestPlayer();
			player.Load("Main");
			var app = AppSession.Instance;
			var a = app.GenerateGlyph(Encoding.UTF8.GetBytes("ch-one"), null);
			var again = app.GenerateGlyph(Encoding.UTF8.GetBytes("ch-one"), null);
			var b = app.GenerateGlyph(Encoding.UTF8.GetBytes("ch-two"), null);

			Assert.Equal((64, 64), (a.width, a.height));
			Color32[] pa = a.GetPixels32(), pb = b.GetPixels32();
			// At least one non-black pixel, so two blank textures cannot pass the equality checks
			// below.
			Assert.Contains(pa, p => p.r + p.g + p.b > 0);
			Assert.Equal(pa, again.GetPixels32());
			Assert.NotEqual(pa, pb);

			// The viewport sets the texture size; with null the glyph is 64 by 64.
			var wide = app.GenerateGlyph(Encoding.UTF8.GetBytes("ch-one"), new GlyphViewport(64, 16));
			Assert.Equal((64, 16), (wide.width, wide.height));
		}

		// Points added to a glyph that already holds some: the count is what was asked, and a rasterizer draws those
		// points alone, as it draws the same glyph from an empty start.
		[Fact]
		public void AGrownGlyphCountsAndDrawsOnlyItsPoints()
		{
			Color32[] draw(int startCount, out int count) {
				var hex = ScriptableObject.CreateInstance<HexDot>();
				hex.SetupRenderer(new MersenneTwister());
				hex.ResetSeed(Encoding.UTF8.GetBytes("ch-one"));
				var r = new CPURasterizer();
				r.ResetViewport(new GlyphViewport());
				var pts = r.ResetGlyphPts();
				// A start count of 90 stands for a glyph that already holds points; the export
				// must still leave 91 and draw the same pixels as from 0.
				pts.Count = startCount;
				hex.ExportGlyph(0f, pts);
				count = pts.Count;
				return r.RasterizeToTex().GetPixels32();
			}
			var fresh = draw(0, out int n);
			Assert.Equal(91, n);
			Assert.Equal(fresh, draw(90, out int grown));
			Assert.Equal(91, grown);
		}

		// E8 colours its roots from the centre out: at time 0 a point farther from the centre is never cooler.
		[Fact]
		public void E8ColoursItsPointsByDistanceFromTheCentre()
		{
			var e8 = new E8();
			e8.SetupRenderer(new MersenneTwister());
			var pts = new GlyphPts();
			// Squared distance from the centre; it orders the points the same as the distance
			// itself.
			float r2(int i) => pts[i].x * pts[i].x + pts[i].y * pts[i].y;
			for (int s = 0; s < 20; s++) {
				e8.ResetSeed(Encoding.UTF8.GetBytes("seed " + s));
				e8.ExportGlyph(0f, pts);
				var byDist = Enumerable.Range(0, pts.Count).OrderBy(r2).ToArray();
				Color c0 = pts[byDist[0]].color, c1 = pts[byDist[^1]].color;
				// Projects a colour onto the line from the nearest point's colour to the farthest
				// one's, so "warmer" means farther along that line.
				float warmth(int i) { Color c = pts[i].color; return (c.r - c0.r) * (c1.r - c0.r) + (c.g - c0.g) * (c1.g - c0.g) + (c.b - c0.b) * (c1.b - c0.b); }
				// Points at equal distance are exempt, since their order among themselves is
				// arbitrary.
				for (int k = 1; k < byDist.Length; k++)
					Assert.True(r2(byDist[k]) == r2(byDist[k - 1]) || warmth(byDist[k]) > warmth(byDist[k - 1]), "seed " + s + ", point " + byDist[k]);
			}
		}

		// J8: the sheet's dots move each frame while it tracks time, hold still when not; its buttons give a new glyph and
		// track time again.
		[Fact]
		public void GlyphSheet_DotsFollowTime()
		{
			using var player = new TestPlayer();
			var sheet = player.Load("GlyphSheet").GetComponent<GlyphSheet>();
			// _dots is private, so the test reads it by reflection; renaming the field breaks this
			// test.
			var field = typeof(GlyphSheet).GetField("_dots", BindingFlags.Instance | BindingFlags.NonPublic);
			Vector3[] positions() { var d = (Dots)field.GetValue(sheet); return Enumerable.Range(0, d.count).Select(i => d[i].position).ToArray(); }

			// Two frames before the first snapshot, so the dots are in place and have taken at
			// least one time step.
			player.Frames(2);
			var p0 = positions();
			Assert.Equal(240, p0.Length);
			player.Frames(1);
			var p1 = positions();
			Assert.NotEqual(p0, p1);

			sheet._trackWithTime = false;
			// One frame after the flag is cleared, so a step already under way ends before the
			// held snapshot.
			player.Frames(1);
			var held = positions();
			player.Frames(3);
			Assert.Equal(held, positions());

			PointerInput.Click(Player.FindPath("GlyphSheet/Canvas/RandomSeed"));
			player.Frames(1);
			var seeded = positions();
			Assert.NotEqual(held, seeded);
			PointerInput.Click(Player.FindPath("GlyphSheet/Canvas/TrackWithTime"));
			player.Frames(1);
			Assert.NotEqual(seeded, positions());
		}
	}
}
