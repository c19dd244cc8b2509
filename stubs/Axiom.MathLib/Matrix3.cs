// Stand-in for Axiom's math library (Axiom.MathLib): a 3x3 rotation matrix with only the members BridaNo calls.
using System;

namespace Axiom.MathLib
{
	public struct Matrix3
	{
		public float m00, m01, m02;
		public float m10, m11, m12;
		public float m20, m21, m22;

		public static readonly Matrix3 Identity = new Matrix3 { m00 = 1f, m11 = 1f, m22 = 1f };

		/// <summary>
		/// makes the rotation about X by a, then about Y by b, then about Z by c (in degrees),
		/// for row vectors: v * this
		/// </summary>
		public void FromEulerAnglesXYZ(float a, float b, float c)
		{
			double ra = MathUtil.DegreesToRadians(a), rb = MathUtil.DegreesToRadians(b), rc = MathUtil.DegreesToRadians(c);
			float sa = (float) Math.Sin(ra), ca = (float) Math.Cos(ra);
			float sb = (float) Math.Sin(rb), cb = (float) Math.Cos(rb);
			float sc = (float) Math.Sin(rc), cc = (float) Math.Cos(rc);

			// transpose of Rz(c) * Ry(b) * Rx(a) for column vectors
			m00 = cc * cb;  m10 = cc * sb * sa - sc * ca;  m20 = cc * sb * ca + sc * sa;
			m01 = sc * cb;  m11 = sc * sb * sa + cc * ca;  m21 = sc * sb * ca - cc * sa;
			m02 = -sb;      m12 = cb * sa;                 m22 = cb * ca;
		}
	}
}
