using System;

namespace Plan.Glyph
{
// ======================================================================================================================================
// 		class RandomEx
// ======================================================================================================================================
/// <summary>
/// Draws floats, ints, gaussians and choices from an <c>IRandom</c> (what <c>GlyphRenderer</c>s call).
/// </summary>
public static class RandomEx
{
	const float		kInv24		= 1f / (1 << 24);

	/// <summary>Next float in [0, 1).</summary>
	public static float NextFloat01(this IRandom rng)
	{
		// The top 24 bits fit a float mantissa exactly, so the largest result is 1 - 2^-24 and 1
		// is never returned.
		return (rng.NextUInt32() >> 8) * kInv24;
	}

	public static void NextFloats01(this IRandom rng, out float a, out float b)
	{
		a = rng.NextFloat01();
		b = rng.NextFloat01();
	}

	/// <summary>Two floats in [-1, 1).</summary>
	public static void NextFloats11(this IRandom rng, out float a, out float b)
	{
		a = 2f * rng.NextFloat01() - 1f;
		b = 2f * rng.NextFloat01() - 1f;
	}

	/// <summary>Next int in [min, max], both ends included.</summary>
	public static int NextInt(this IRandom rng, int min, int max)
	{
		ulong span = (ulong)((long)max - min + 1);
		// Multiply-shift maps the 32-bit draw onto the span without division. Long math lets
		// min..max cover the whole int range, with a span of 2^32.
		return (int)(min + (long)((rng.NextUInt32() * span) >> 32));
	}

	public static T Choose<T>(this IRandom rng, T[] items)
	{
		// An empty array throws IndexOutOfRangeException.
		return items[rng.NextInt(0, items.Length - 1)];
	}

	/// <summary>Fills outVals with normal deviates of the given standard deviation (Box-Muller).</summary>
	public static void NextGaussians(this IRandom rng, float[] outVals, float stdDev)
	{
		// Each pair of outputs uses two draws. With an odd length, the last sine value is dropped.
		for (int i=0; i<outVals.Length; i+=2)
		{
			// Flipped to (0, 1] so Log never sees zero.
			double u1 = 1.0 - rng.NextFloat01();						// (0, 1]
			double u2 = rng.NextFloat01();
			double r = stdDev * Math.Sqrt(-2.0 * Math.Log(u1));
			outVals[i] = (float)(r * Math.Cos(2.0 * Math.PI * u2));
			if (i+1<outVals.Length)
				outVals[i+1] = (float)(r * Math.Sin(2.0 * Math.PI * u2));
		}
	}
}
}
