// Stand-in for UnityEngine.Color (Unity engine RGBA float color).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Color defines no ToString override, so ToString() and string concatenation give the type
	/// name "UnityEngine.Color", where Unity prints the RGBA components.
	/// </summary>
	[Serializable]
	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f, 1f); } }

		public static Color Lerp(Color a, Color b, float t) { return LerpUnclamped(a, b, Mathf.Clamp01(t)); }
		public static Color LerpUnclamped(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		// H, S, V in 0..1; alpha 1. Without hdr, results are clamped to 0..1.
		public static Color HSVToRGB(float H, float S, float V) { return HSVToRGB(H, S, V, true); }
		public static Color HSVToRGB(float H, float S, float V, bool hdr)
		{
			Color c = white;
			if (S == 0f)
			{
				c.r = c.g = c.b = V;
			}
			else if (V == 0f)
			{
				c.r = c.g = c.b = 0f;
			}
			else
			{
				float h = H * 6f;
				int i = (int)MathF.Floor(h);
				float f = h - i;
				float p = V * (1f - S);
				float q = V * (1f - S * f);
				float t = V * (1f - S * (1f - f));
				switch (((i % 6) + 6) % 6)
				{
					case 0: c.r = V; c.g = t; c.b = p; break;
					case 1: c.r = q; c.g = V; c.b = p; break;
					case 2: c.r = p; c.g = V; c.b = t; break;
					case 3: c.r = p; c.g = q; c.b = V; break;
					case 4: c.r = t; c.g = p; c.b = V; break;
					default: c.r = V; c.g = p; c.b = q; break;
				}
				if (!hdr)
				{
					c.r = Mathf.Clamp01(c.r);
					c.g = Mathf.Clamp01(c.g);
					c.b = Mathf.Clamp01(c.b);
				}
			}
			return c;
		}
	}
}
