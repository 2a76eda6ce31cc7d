// Stand-in for UnityEngine.Matrix4x4 (Unity engine math type).
using System;

namespace UnityEngine
{
	// Column-major 4x4 matrix: mRC is row R, column C; index = R + C * 4; transforms column vectors (M * v).
	[Serializable]
	public struct Matrix4x4
	{
		/// <summary>
		/// Matrix4x4 defines no ToString override, so it prints as the type name
		/// "UnityEngine.Matrix4x4", where Unity prints its four rows.
		/// </summary>
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public Matrix4x4(Vector4 column0, Vector4 column1, Vector4 column2, Vector4 column3)
		{
			m00 = column0.x; m10 = column0.y; m20 = column0.z; m30 = column0.w;
			m01 = column1.x; m11 = column1.y; m21 = column1.z; m31 = column1.w;
			m02 = column2.x; m12 = column2.y; m22 = column2.z; m32 = column2.w;
			m03 = column3.x; m13 = column3.y; m23 = column3.z; m33 = column3.w;
		}

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}
		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00;
					case 1: return m10;
					case 2: return m20;
					case 3: return m30;
					case 4: return m01;
					case 5: return m11;
					case 6: return m21;
					case 7: return m31;
					case 8: return m02;
					case 9: return m12;
					case 10: return m22;
					case 11: return m32;
					case 12: return m03;
					case 13: return m13;
					case 14: return m23;
					case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break;
					case 1: m10 = value; break;
					case 2: m20 = value; break;
					case 3: m30 = value; break;
					case 4: m01 = value; break;
					case 5: m11 = value; break;
					case 6: m21 = value; break;
					case 7: m31 = value; break;
					case 8: m02 = value; break;
					case 9: m12 = value; break;
					case 10: m22 = value; break;
					case 11: m32 = value; break;
					case 12: m03 = value; break;
					case 13: m13 = value; break;
					case 14: m23 = value; break;
					case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }
		public static Matrix4x4 identity
		{
			get { return new Matrix4x4(new Vector4(1f, 0f, 0f, 0f), new Vector4(0f, 1f, 0f, 0f), new Vector4(0f, 0f, 1f, 0f), new Vector4(0f, 0f, 0f, 1f)); }
		}

		public Matrix4x4 inverse { get { return Inverse(this); } }

		public Vector3 MultiplyPoint(Vector3 point)
		{
			float px = m00 * point.x + m01 * point.y + m02 * point.z + m03;
			float py = m10 * point.x + m11 * point.y + m12 * point.z + m13;
			float pz = m20 * point.x + m21 * point.y + m22 * point.z + m23;
			float pw = m30 * point.x + m31 * point.y + m32 * point.z + m33;
			pw = 1f / pw;
			return new Vector3(px * pw, py * pw, pz * pw);
		}
		public Vector3 MultiplyPoint3x4(Vector3 point)
		{
			return new Vector3(
				m00 * point.x + m01 * point.y + m02 * point.z + m03,
				m10 * point.x + m11 * point.y + m12 * point.z + m13,
				m20 * point.x + m21 * point.y + m22 * point.z + m23);
		}
		public Vector3 MultiplyVector(Vector3 vector)
		{
			return new Vector3(
				m00 * vector.x + m01 * vector.y + m02 * vector.z,
				m10 * vector.x + m11 * vector.y + m12 * vector.z,
				m20 * vector.x + m21 * vector.y + m22 * vector.z);
		}

		public static Matrix4x4 Scale(Vector3 vector)
		{
			Matrix4x4 m = zero;
			m.m00 = vector.x; m.m11 = vector.y; m.m22 = vector.z; m.m33 = 1f;
			return m;
		}
		public static Matrix4x4 Rotate(Quaternion q)
		{
			float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
			float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
			float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
			Matrix4x4 m = zero;
			m.m00 = 1f - 2f * (yy + zz); m.m01 = 2f * (xy - wz); m.m02 = 2f * (xz + wy);
			m.m10 = 2f * (xy + wz); m.m11 = 1f - 2f * (xx + zz); m.m12 = 2f * (yz - wx);
			m.m20 = 2f * (xz - wy); m.m21 = 2f * (yz + wx); m.m22 = 1f - 2f * (xx + yy);
			m.m33 = 1f;
			return m;
		}
		// Translation * Rotation * Scale.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			Matrix4x4 m = Rotate(q);
			m.m00 *= s.x; m.m10 *= s.x; m.m20 *= s.x;
			m.m01 *= s.y; m.m11 *= s.y; m.m21 *= s.y;
			m.m02 *= s.z; m.m12 *= s.z; m.m22 *= s.z;
			m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
			return m;
		}
		// OpenGL-style projection (clip z in -1..1), camera looking down -Z.
		public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
		{
			float cot = 1f / MathF.Tan(fov * Mathf.Deg2Rad * 0.5f);
			float depth = zNear - zFar;
			Matrix4x4 m = zero;
			m.m00 = cot / aspect;
			m.m11 = cot;
			m.m22 = (zFar + zNear) / depth;
			m.m23 = 2f * zFar * zNear / depth;
			m.m32 = -1f;
			return m;
		}
		public static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			Matrix4x4 m = identity;
			m.m00 = 2f / (right - left);
			m.m11 = 2f / (top - bottom);
			m.m22 = -2f / (zFar - zNear);
			m.m03 = -(right + left) / (right - left);
			m.m13 = -(top + bottom) / (top - bottom);
			m.m23 = -(zFar + zNear) / (zFar - zNear);
			return m;
		}

		// General inverse by cofactors; a singular matrix gives zero.
		public static Matrix4x4 Inverse(Matrix4x4 m)
		{
			float s0 = m.m00 * m.m11 - m.m10 * m.m01, s1 = m.m00 * m.m12 - m.m10 * m.m02, s2 = m.m00 * m.m13 - m.m10 * m.m03;
			float s3 = m.m01 * m.m12 - m.m11 * m.m02, s4 = m.m01 * m.m13 - m.m11 * m.m03, s5 = m.m02 * m.m13 - m.m12 * m.m03;
			float c5 = m.m22 * m.m33 - m.m32 * m.m23, c4 = m.m21 * m.m33 - m.m31 * m.m23, c3 = m.m21 * m.m32 - m.m31 * m.m22;
			float c2 = m.m20 * m.m33 - m.m30 * m.m23, c1 = m.m20 * m.m32 - m.m30 * m.m22, c0 = m.m20 * m.m31 - m.m30 * m.m21;
			float det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
			if (det == 0f || float.IsNaN(det)) return zero;
			float inv = 1f / det;
			Matrix4x4 r;
			r.m00 = (m.m11 * c5 - m.m12 * c4 + m.m13 * c3) * inv;
			r.m01 = (-m.m01 * c5 + m.m02 * c4 - m.m03 * c3) * inv;
			r.m02 = (m.m31 * s5 - m.m32 * s4 + m.m33 * s3) * inv;
			r.m03 = (-m.m21 * s5 + m.m22 * s4 - m.m23 * s3) * inv;
			r.m10 = (-m.m10 * c5 + m.m12 * c2 - m.m13 * c1) * inv;
			r.m11 = (m.m00 * c5 - m.m02 * c2 + m.m03 * c1) * inv;
			r.m12 = (-m.m30 * s5 + m.m32 * s2 - m.m33 * s1) * inv;
			r.m13 = (m.m20 * s5 - m.m22 * s2 + m.m23 * s1) * inv;
			r.m20 = (m.m10 * c4 - m.m11 * c2 + m.m13 * c0) * inv;
			r.m21 = (-m.m00 * c4 + m.m01 * c2 - m.m03 * c0) * inv;
			r.m22 = (m.m30 * s4 - m.m31 * s2 + m.m33 * s0) * inv;
			r.m23 = (-m.m20 * s4 + m.m21 * s2 - m.m23 * s0) * inv;
			r.m30 = (-m.m10 * c3 + m.m11 * c1 - m.m12 * c0) * inv;
			r.m31 = (m.m00 * c3 - m.m01 * c1 + m.m02 * c0) * inv;
			r.m32 = (-m.m30 * s3 + m.m31 * s1 - m.m32 * s0) * inv;
			r.m33 = (m.m20 * s3 - m.m21 * s1 + m.m22 * s0) * inv;
			return r;
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs)
		{
			Matrix4x4 r = zero;
			for (int row = 0; row < 4; row++)
			{
				for (int col = 0; col < 4; col++)
				{
					r[row, col] = lhs[row, 0] * rhs[0, col] + lhs[row, 1] * rhs[1, col] + lhs[row, 2] * rhs[2, col] + lhs[row, 3] * rhs[3, col];
				}
			}
			return r;
		}
		public static Vector4 operator *(Matrix4x4 lhs, Vector4 v)
		{
			return new Vector4(
				lhs.m00 * v.x + lhs.m01 * v.y + lhs.m02 * v.z + lhs.m03 * v.w,
				lhs.m10 * v.x + lhs.m11 * v.y + lhs.m12 * v.z + lhs.m13 * v.w,
				lhs.m20 * v.x + lhs.m21 * v.y + lhs.m22 * v.z + lhs.m23 * v.w,
				lhs.m30 * v.x + lhs.m31 * v.y + lhs.m32 * v.z + lhs.m33 * v.w);
		}
	}
}
