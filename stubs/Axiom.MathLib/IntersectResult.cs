// Stand-in for Axiom's math library (Axiom.MathLib): the result of a ray's intersection test.
namespace Axiom.MathLib
{
	public struct IntersectResult
	{
		public bool Hit;
		/// <summary>
		/// t of the entry point along Origin + t * Direction
		/// </summary>
		public float Distance;

		public IntersectResult(bool hit, float distance)
		{
			Hit = hit;
			Distance = distance;
		}
	}
}
