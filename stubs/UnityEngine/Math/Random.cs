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

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = (float)(s_Rng.NextDouble() * 2.0 * System.Math.PI);
				float radius = Mathf.Sqrt(value);
				return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
			}
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				float z = 2f * value - 1f;
				float angle = (float)(s_Rng.NextDouble() * 2.0 * System.Math.PI);
				float rxy = Mathf.Sqrt(Mathf.Max(0f, 1f - z * z));
				return new Vector3(rxy * Mathf.Cos(angle), rxy * Mathf.Sin(angle), z);
			}
		}
		public static Vector3 insideUnitSphere { get { return onUnitSphere * Mathf.Pow(value, 1f / 3f); } }
	}
}
