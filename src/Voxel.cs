using System.Drawing;

namespace BridaNo
{
	/// <summary>
	/// a voxel will describe all stored values that
	/// where "voxelized", which cointains simply three
	/// kinds of descriptive measures and can be found
	/// at the positon of an object that has been hit
	/// by a ray
	/// </summary>
	public struct Voxel
	{
		/// <summary>
		/// contains the intensity found at the current position
		/// </summary>
		public int Intensity;
		/// <summary>
		/// contains the color of the specified intensity
		/// </summary>
		public Color VoxelColor;
		/// <summary>
		/// contains the gradient of the imagedata
		/// </summary>
		public float[] Gradient;
		/// <summary>
		/// describes if the material at the position of the ray-hitpoint is part
		/// of another bigger part of the volume
		/// </summary>
		public float RegionAlpha;

		/// <summary>
		/// initializes any new voxel with the informatons needed to work with
		/// </summary>
		/// <param name="intensity">intensity taken from data, not taken from volume</param>
		/// <param name="voxelColor">color taken from transferfunction</param>
		/// <param name="gradient">gradient at the current position</param>
		/// <param name="region_alpha">region boundary alpha at the current position</param>
		public Voxel(int intensity, Color voxelColor, float[] gradient, float region_alpha)
		{
			// A default Voxel skips this constructor, leaving Gradient null, VoxelColor as
			// Color.Empty and the numeric fields at zero.
			Intensity = intensity;
			VoxelColor = voxelColor;
			// Only the array reference is stored, not a copy, so every copy of this struct and the
			// caller share one gradient array and see each other's writes.
			Gradient = gradient;
			RegionAlpha = region_alpha;
		}
	}
}
