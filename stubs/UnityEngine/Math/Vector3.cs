// Stand-in for UnityEngine.Vector3 (Unity engine math type).
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>, IFormattable
	{
		public const float kEpsilon = 1e-5f;
		public const float kEpsilonNormalSqrt = 1e-15f;

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3(float x, float y) { this.x = x; this.y = y; z = 0f; }

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return MathF.Sqrt(x * x + y * y + z * z); } }
		public Vector3 normalized { get { return Normalize(this); } }

		public void Normalize() { this = Normalize(this); }
		public void Scale(Vector3 scale) { x *= scale.x; y *= scale.y; z *= scale.z; }

		public static Vector3 Normalize(Vector3 value)
		{
			float mag = value.magnitude;
			return mag > kEpsilon ? value / mag : zero;
		}
		public static float Dot(Vector3 lhs, Vector3 rhs) { return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z; }
		public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
		{
			return new Vector3(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
		}
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z)); }
		public static Vector3 ClampMagnitude(Vector3 vector, float maxLength)
		{
			float sq = vector.sqrMagnitude;
			if (sq > maxLength * maxLength) return vector * (maxLength / MathF.Sqrt(sq));
			return vector;
		}
		public static Vector3 ProjectOnPlane(Vector3 vector, Vector3 planeNormal)
		{
			float sq = Dot(planeNormal, planeNormal);
			if (sq < Mathf.Epsilon) return vector;
			return vector - planeNormal * (Dot(vector, planeNormal) / sq);
		}
		// Unsigned angle in degrees, 0..180.
		public static float Angle(Vector3 from, Vector3 to)
		{
			float denom = MathF.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (denom < kEpsilonNormalSqrt) return 0f;
			return MathF.Acos(Mathf.Clamp(Dot(from, to) / denom, -1f, 1f)) * Mathf.Rad2Deg;
		}
		// Angle in degrees, signed by the side of `axis` the rotation from->to turns around.
		public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
		{
			return Angle(from, to) * Mathf.Sign(Dot(axis, Cross(from, to)));
		}

		// Critically damped spring (Game Programming Gems 4, 1.10).
		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			// Only this six-argument overload exists, so callers must pass maxSpeed and deltaTime,
			// which Unity's shorter overloads fill with Mathf.Infinity and Time.deltaTime.
			smoothTime = Mathf.Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float x = omega * deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			Vector3 change = ClampMagnitude(current - target, maxSpeed * smoothTime);
			Vector3 originalTo = target;
			target = current - change;
			Vector3 temp = (currentVelocity + omega * change) * deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * exp;
			Vector3 output = target + (change + temp) * exp;
			if (Dot(originalTo - current, output - originalTo) > 0f)
			{
				output = originalTo;
				currentVelocity = zero;
			}
			return output;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public static bool operator ==(Vector3 lhs, Vector3 rhs) { return (lhs - rhs).sqrMagnitude < kEpsilon * kEpsilon; }
		public static bool operator !=(Vector3 lhs, Vector3 rhs) { return !(lhs == rhs); }

		public bool Equals(Vector3 other) { return x == other.x && y == other.y && z == other.z; }
		public override bool Equals(object other) { return other is Vector3 v && Equals(v); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		/// <summary>
		/// No parameterless ToString override exists, so v.ToString() and "text" + v give the type
		/// name "UnityEngine.Vector3", where Unity gives "(x, y, z)" with two decimals.
		/// string.Format and interpolation still reach this method because the struct is
		/// IFormattable, so $"{v}" prints "(1.00, 2.00, 3.00)" for (1, 2, 3).
		/// </summary>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			if (string.IsNullOrEmpty(format)) format = "F2";
			if (formatProvider == null) formatProvider = CultureInfo.InvariantCulture.NumberFormat;
			return "(" + x.ToString(format, formatProvider) + ", " + y.ToString(format, formatProvider) + ", " + z.ToString(format, formatProvider) + ")";
		}
	}
}
