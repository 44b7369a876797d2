// Stands in for the Unity engine's 4x4 matrix (UnityEngine.Matrix4x4): column-major, mRC = row R, column C.

namespace UnityEngine
{
	// Inside the namespace, so that System.Math wins over the game's global Math class.
	using System;

	public struct Matrix4x4
	{
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		// Translation * Rotation * Scale.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float x = q.x, y = q.y, z = q.z, w = q.w;
			var m = new Matrix4x4();
			m.m00 = (1f - 2f * (y * y + z * z)) * s.x;
			m.m10 = 2f * (x * y + z * w) * s.x;
			m.m20 = 2f * (x * z - y * w) * s.x;
			m.m01 = 2f * (x * y - z * w) * s.y;
			m.m11 = (1f - 2f * (x * x + z * z)) * s.y;
			m.m21 = 2f * (y * z + x * w) * s.y;
			m.m02 = 2f * (x * z + y * w) * s.z;
			m.m12 = 2f * (y * z - x * w) * s.z;
			m.m22 = (1f - 2f * (x * x + y * y)) * s.z;
			m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		// OpenGL-style projection as Unity builds it: camera looks down -z, clip z in [-w, w].
		public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
		{
			float cot = 1f / (float)Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
			float depth = zNear - zFar;
			var m = new Matrix4x4();
			m.m00 = cot / aspect;
			m.m11 = cot;
			m.m22 = (zFar + zNear) / depth;
			m.m23 = 2f * zFar * zNear / depth;
			m.m32 = -1f;
			return m;
		}

		/// <summary>
		/// Private here, and any index out of range lands on m33 through the default case, where
		/// Unity's indexer is public and throws IndexOutOfRangeException.
		/// </summary>
		float this[int r, int c]
		{
			get
			{
				switch (c * 4 + r)
				{
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; default: return m33;
				}
			}
			set
			{
				switch (c * 4 + r)
				{
					case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
					case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
					case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
					case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; default: m33 = value; break;
				}
			}
		}

		// General inverse by Gauss-Jordan elimination with partial pivoting; a singular matrix gives zero.
		public Matrix4x4 inverse
		{
			get
			{
				var a = new double[4, 8];
				for (int r = 0; r < 4; r++)
				{
					for (int c = 0; c < 4; c++) a[r, c] = this[r, c];
					a[r, 4 + r] = 1.0;
				}
				for (int col = 0; col < 4; col++)
				{
					int piv = col;
					for (int r = col + 1; r < 4; r++)
						if (Math.Abs(a[r, col]) > Math.Abs(a[piv, col])) piv = r;
					if (Math.Abs(a[piv, col]) < 1e-12) return new Matrix4x4();
					if (piv != col)
						for (int c = 0; c < 8; c++) { double t = a[col, c]; a[col, c] = a[piv, c]; a[piv, c] = t; }
					double inv = 1.0 / a[col, col];
					for (int c = 0; c < 8; c++) a[col, c] *= inv;
					for (int r = 0; r < 4; r++)
					{
						if (r == col || a[r, col] == 0.0) continue;
						double f = a[r, col];
						for (int c = 0; c < 8; c++) a[r, c] -= f * a[col, c];
					}
				}
				var m = new Matrix4x4();
				for (int r = 0; r < 4; r++)
					for (int c = 0; c < 4; c++) m[r, c] = (float)a[r, 4 + c];
				return m;
			}
		}

		// Full projective transform of a point (divides by w).
		public Vector3 MultiplyPoint(Vector3 p)
		{
			float x = m00 * p.x + m01 * p.y + m02 * p.z + m03;
			float y = m10 * p.x + m11 * p.y + m12 * p.z + m13;
			float z = m20 * p.x + m21 * p.y + m22 * p.z + m23;
			float w = m30 * p.x + m31 * p.y + m32 * p.z + m33;
			w = 1f / w;
			return new Vector3(x * w, y * w, z * w);
		}

		// Affine transform of a point (ignores the bottom row).
		public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
			m00 * p.x + m01 * p.y + m02 * p.z + m03,
			m10 * p.x + m11 * p.y + m12 * p.z + m13,
			m20 * p.x + m21 * p.y + m22 * p.z + m23);

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var m = new Matrix4x4();
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
			return m;
		}
	}
}
