// Stand-in for UnityEngine.Quaternion (Unity engine math type).
using System;

namespace UnityEngine
{
	// Unit quaternion rotation. Euler angles are degrees, applied Z, then X, then Y (q = qY * qX * qZ).
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public const float kEpsilon = 1e-6f;

		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion Normalize(Quaternion q)
		{
			float mag = MathF.Sqrt(Dot(q, q));
			if (mag < Mathf.Epsilon) return identity;
			return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
		}

		public static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }
		public static Quaternion Inverse(Quaternion q)
		{
			float sq = Dot(q, q);
			if (sq < Mathf.Epsilon) return identity;
			return new Quaternion(-q.x / sq, -q.y / sq, -q.z / sq, q.w / sq);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 n = axis.normalized;
			if (n.sqrMagnitude < 0.5f) return identity;
			float half = angle * Mathf.Deg2Rad * 0.5f;
			float s = MathF.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, MathF.Cos(half));
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			float hx = x * Mathf.Deg2Rad * 0.5f, hy = y * Mathf.Deg2Rad * 0.5f, hz = z * Mathf.Deg2Rad * 0.5f;
			Quaternion qx = new Quaternion(MathF.Sin(hx), 0f, 0f, MathF.Cos(hx));
			Quaternion qy = new Quaternion(0f, MathF.Sin(hy), 0f, MathF.Cos(hy));
			Quaternion qz = new Quaternion(0f, 0f, MathF.Sin(hz), MathF.Cos(hz));
			return qy * qx * qz;
		}
		public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

		// Euler angles in degrees, each in [0, 360).
		public Vector3 eulerAngles
		{
			// Getter only here; Unity's eulerAngles can also be set, which replaces the rotation
			// with Euler of the given angles.
			get
			{
				Quaternion q = Normalize(this);
				float m12 = 2f * (q.y * q.z - q.w * q.x);
				float ex, ey, ez;
				if (m12 < 0.999999f && m12 > -0.999999f)
				{
					ex = MathF.Asin(-m12);
					ey = MathF.Atan2(2f * (q.x * q.z + q.w * q.y), 1f - 2f * (q.x * q.x + q.y * q.y));
					ez = MathF.Atan2(2f * (q.x * q.y + q.w * q.z), 1f - 2f * (q.x * q.x + q.z * q.z));
				}
				else
				{
					// Gimbal lock: X is +-90 and only Y - Z (or Y + Z) is defined; put it all in Y.
					ex = m12 <= -0.999999f ? Mathf.PI * 0.5f : -Mathf.PI * 0.5f;
					ey = MathF.Atan2(-2f * (q.x * q.z - q.w * q.y), 1f - 2f * (q.y * q.y + q.z * q.z));
					ez = 0f;
				}
				return new Vector3(WrapDegrees(ex * Mathf.Rad2Deg), WrapDegrees(ey * Mathf.Rad2Deg), WrapDegrees(ez * Mathf.Rad2Deg));
			}
		}
		static float WrapDegrees(float a)
		{
			a %= 360f;
			if (a < 0f) a += 360f;
			return a >= 360f ? 0f : a + 0f;	// + 0f turns -0 into 0
		}

		// Rotation whose +Z looks along `forward` and +Y is as close to `upwards` as possible.
		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			// A zero forward returns identity silently here; Unity also returns identity but logs
			// that the look rotation viewing vector is zero.
			if (f.sqrMagnitude < 0.5f) return identity;
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, f);
			r = r.normalized;
			Vector3 u = Vector3.Cross(f, r);
			return FromBasis(r, u, f);
		}

		// Quaternion for the rotation matrix with columns r, u, f.
		internal static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
		{
			float m00 = r.x, m01 = u.x, m02 = f.x;
			float m10 = r.y, m11 = u.y, m12 = f.y;
			float m20 = r.z, m21 = u.z, m22 = f.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f)
			{
				float s = MathF.Sqrt(trace + 1f) * 2f;
				q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			}
			else if (m00 > m11 && m00 > m22)
			{
				float s = MathF.Sqrt(1f + m00 - m11 - m22) * 2f;
				q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			}
			else if (m11 > m22)
			{
				float s = MathF.Sqrt(1f + m11 - m00 - m22) * 2f;
				q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			}
			else
			{
				float s = MathF.Sqrt(1f + m22 - m00 - m11) * 2f;
				q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalize(q);
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 a = fromDirection.normalized, b = toDirection.normalized;
			if (a.sqrMagnitude < 0.5f || b.sqrMagnitude < 0.5f) return identity;
			float d = Vector3.Dot(a, b);
			if (d < -0.999999f)
			{
				Vector3 axis = Vector3.Cross(Vector3.right, a);
				if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
				return AngleAxis(180f, axis);
			}
			Vector3 c = Vector3.Cross(a, b);
			return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
		}

		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}
		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			// v' = v + 2w(q x v) + 2 q x (q x v)
			Vector3 q = new Vector3(rotation.x, rotation.y, rotation.z);
			Vector3 t = 2f * Vector3.Cross(q, point);
			return point + rotation.w * t + Vector3.Cross(q, t);
		}
		public static bool operator ==(Quaternion lhs, Quaternion rhs) { return Dot(lhs, rhs) > 1f - kEpsilon; }
		public static bool operator !=(Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }

		public bool Equals(Quaternion other) { return x == other.x && y == other.y && z == other.z && w == other.w; }
		public override bool Equals(object other) { return other is Quaternion q && Equals(q); }
		public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }
	}
}
