// Stand-in for Axiom's math library (Axiom.MathLib): the helpers BridaNo calls.
using System;

namespace Axiom.MathLib
{
	public static class MathUtil
	{
		public static float Max(float a, float b, float c)
		{
			return Math.Max(a, Math.Max(b, c));
		}

		public static float DegreesToRadians(float degrees)
		{
			return degrees * (float) Math.PI / 180f;
		}

		public static float Tan(float radians)
		{
			return (float) Math.Tan(radians);
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			Vector3 d = a - b;
			return (float) Math.Sqrt(d.Dot(d));
		}
	}
}
