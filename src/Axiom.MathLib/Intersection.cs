/*
 * Declares four intersection outcomes; None is listed first, so it is the enum's default value.
 */
namespace Axiom.MathLib
{
	public enum Intersection
	{
		None,
		Contained,
		Contains,
		Partial
	}
}
