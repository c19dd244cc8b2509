// Stand-in for Axiom's math library (Axiom.MathLib): a ray with only the members BridaNo calls.
using System;

namespace Axiom.MathLib
{
	public class Ray
	{
		public Vector3 origin;
		public Vector3 direction;

		public Ray()
		{
		}

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction;
		}

		public Vector3 Origin
		{
			get { return origin; }
			set { origin = value; }
		}

		public Vector3 Direction
		{
			get { return direction; }
			set { direction = value; }
		}

		/// <summary>
		/// slab test: the distance is the t of the entry point along Origin + t * Direction,
		/// 0 when the origin lies inside the box
		/// </summary>
		public IntersectResult Intersects(AxisAlignedBox box)
		{
			float[] o = { origin.x, origin.y, origin.z };
			float[] d = { direction.x, direction.y, direction.z };
			float[] min = { box.minVector.x, box.minVector.y, box.minVector.z };
			float[] max = { box.maxVector.x, box.maxVector.y, box.maxVector.z };
			float tNear = float.MinValue;
			float tFar = float.MaxValue;

			for (int i = 0; i < 3; i++)
			{
				if (d[i] == 0f)
				{
					if (o[i] < min[i] || o[i] > max[i])
						return new IntersectResult(false, 0f);
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i];
				float t2 = (max[i] - o[i]) / d[i];
				tNear = Math.Max(tNear, Math.Min(t1, t2));
				tFar = Math.Min(tFar, Math.Max(t1, t2));
			}

			if (tNear > tFar || tFar < 0f)
				return new IntersectResult(false, 0f);
			return new IntersectResult(true, Math.Max(tNear, 0f));
		}
	}
}
