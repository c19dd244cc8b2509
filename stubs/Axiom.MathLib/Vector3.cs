// Stand-in for Axiom's math library (Axiom.MathLib): a 3D vector with only the members BridaNo calls.
using System;

namespace Axiom.MathLib
{
	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public static readonly Vector3 Zero = new Vector3(0f, 0f, 0f);

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(float s, Vector3 v)
		{
			return new Vector3(s * v.x, s * v.y, s * v.z);
		}

		public static Vector3 operator *(Vector3 v, float s)
		{
			return s * v;
		}

		/// <summary>
		/// row vector times matrix
		/// </summary>
		public static Vector3 operator *(Vector3 v, Matrix3 m)
		{
			return new Vector3(
				v.x * m.m00 + v.y * m.m10 + v.z * m.m20,
				v.x * m.m01 + v.y * m.m11 + v.z * m.m21,
				v.x * m.m02 + v.y * m.m12 + v.z * m.m22);
		}

		public float Dot(Vector3 v)
		{
			return x * v.x + y * v.y + z * v.z;
		}

		public Vector3 Cross(Vector3 v)
		{
			return new Vector3(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x);
		}

		/// <summary>
		/// scales this vector to length 1; a zero vector stays as it is
		/// </summary>
		public void Normalize()
		{
			float length = (float) Math.Sqrt(Dot(this));
			if (length > 0f)
			{
				x /= length;
				y /= length;
				z /= length;
			}
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}
}
