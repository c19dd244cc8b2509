/*
 * Declares three plane-side values; None is listed first, so it is the enum's default value.
 */
namespace Axiom.MathLib
{
	public enum PlaneSide
	{
		None,
		Positive,
		Negative
	}
}
