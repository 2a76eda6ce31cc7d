// Stand-in for UnityEngine.Random (Unity engine static pseudo-random source).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Rng = new System.Random();

		// Uniform in [0, 1], both ends included.
		public static float value { get { return (float)(s_Rng.Next(0, 16777217) / 16777216.0); } }

		// Float: min..max, both included.
		public static float Range(float minInclusive, float maxInclusive) { return minInclusive + (maxInclusive - minInclusive) * value; }
		// Int: min included, max excluded; min == max gives min; min > max gives a value in (max, min].
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive) return minInclusive;
			if (minInclusive < maxExclusive) return s_Rng.Next(minInclusive, maxExclusive);
			return maxExclusive + 1 + s_Rng.Next(minInclusive - maxExclusive);
		}
	}
}
