// Stand-in for Axiom's math library (Axiom.MathLib): an axis aligned box with only the members BridaNo calls.
namespace Axiom.MathLib
{
	public class AxisAlignedBox
	{
		public Vector3 minVector;
		public Vector3 maxVector;

		public AxisAlignedBox(Vector3 min, Vector3 max)
		{
			minVector = min;
			maxVector = max;
		}
	}
}
