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
			using var player = new TestPlayer();
			player.Load("Main");
			var app = AppSession.Instance;
			var a = app.GenerateGlyph(Encoding.UTF8.GetBytes("ch-one"), null);
			var again = app.GenerateGlyph(Encoding.UTF8.GetBytes("ch-one"), null);
			var b = app.GenerateGlyph(Encoding.UTF8.GetBytes("ch-two"), null);

			Assert.Equal((64, 64), (a.width, a.height));
			Color32[] pa = a.GetPixels32(), pb = b.GetPixels32();
			Assert.Contains(pa, p => p.r + p.g + p.b > 0);
			Assert.Equal(pa, again.GetPixels32());
			Assert.NotEqual(pa, pb);

			var wide = app.GenerateGlyph(Encoding.UTF8.GetBytes("ch-one"), new GlyphViewport(64, 16));
			Assert.Equal((64, 16), (wide.width, wide.height));
		}

		// J8: the sheet's dots move each frame while it tracks time, hold still when not; its buttons give a new glyph and
		// track time again.
		[Fact]
		public void GlyphSheet_DotsFollowTime()
		{
			using var player = new TestPlayer();
			var sheet = player.Load("GlyphSheet").GetComponent<GlyphSheet>();
			var field = typeof(GlyphSheet).GetField("_dots", BindingFlags.Instance | BindingFlags.NonPublic);
			Vector3[] positions() { var d = (Dots)field.GetValue(sheet); return Enumerable.Range(0, d.count).Select(i => d[i].position).ToArray(); }

			player.Frames(2);
			var p0 = positions();
			Assert.Equal(240, p0.Length);
			player.Frames(1);
			var p1 = positions();
			Assert.NotEqual(p0, p1);

			sheet._trackWithTime = false;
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
