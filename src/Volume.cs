using System;
using System.Drawing;
using Axiom.MathLib;

namespace BridaNo
{
	/// <summary>
	/// Contains information about the current rendered volume
	/// </summary>
	public class Volume
	{
		#region Variables

		//axisalignedbox that describes the renderarea
		private AxisAlignedBox aabb;
		//the data that should be rendered in this volume
		private Data data;
		
		/// <summary>
		/// normDim = (dim - 1) / (longest dim - 1), so the longest axis spans -1..1 and shorter
		/// axes proportionally less. halfDim maps -1..1 onto voxel index 0..dim-1. Example
		/// 256x256x128: normDimZ = 127 / 255 ≈ 0.498, halfDimZ = 63.5.
		/// </summary>
		private float normDimX;
		private float halfDimX;
		
		private float normDimY;
		private float halfDimY;

		private float normDimZ;
		private float halfDimZ;

		private float normMax;

		#endregion

		#region Konstruktor

		/// <summary>
		/// initalizes a volume with existing data
		/// </summary>
		/// <param name="d">data that should be rendered in this volume</param>
		public Volume(Data d)
		{
			data = d;
			InitializeVolume();
		}

		#endregion

		#region Properties

		/// <summary>
		/// returns the minimum position vector of the aabb
		/// </summary>
		public Vector3 MinVector
		{ 
			get { return aabb.minVector; } 
		}
		
		/// <summary>
		/// returns the maximum position vector of the aabb
		/// </summary>
		public Vector3 MaxVector
		{ 
			get { return aabb.maxVector; } 
		}

		/// <summary>
		/// returns the axis aligned bounding box of the volume
		/// </summary>
		public AxisAlignedBox AABB
		{
			get { return aabb; }
		}

		#endregion

		#region Methoden

		/// <summary>
		/// initalizes the axis aligned bounding box of the volume
		/// </summary>
		public void InitializeVolume()
		{
			// Recomputed on every render, from data's dimensions at that moment.
			normMax = MathUtil.Max(data.xDim, data.yDim, data.zDim);
			normMax--;
			normDimX = (data.xDim-1)/normMax;
			halfDimX = (data.xDim-1) * 0.5f;
			normDimY = (data.yDim-1)/normMax;
			halfDimY = (data.yDim-1) * 0.5f;
			normDimZ = (data.zDim-1)/normMax;
			halfDimZ = (data.zDim-1) * 0.5f;
			aabb = new AxisAlignedBox(new Vector3(-normDimX,-normDimY,-normDimZ), 
				new Vector3(normDimX, normDimY, normDimZ));
			
		}
		
		/// <summary>
		/// gets the voxel that is hit by the ray
		/// </summary>
		/// <param name="ray">intersecting ray</param>
		/// <param name="interpolation">desired interpolationfactor</param>
		public Voxel getVoxel(Ray ray, int interpolation)
		{
			return getVoxel(ray, interpolation, false);
		}
		
		/// <summary>
		/// gets the voxel that is hit by the ray
		/// </summary>
		/// <param name="ray">intersecting ray</param>
		/// <param name="interpolation">desired interpolationfactor</param>
		/// <param name="useRegion">should the intensisies be specified?</param>
		public Voxel getVoxel(Ray ray, int interpolation, bool useRegion)
		{
			//get the factors to normalize this coordinates into the
			//range of the actual voxels to be rendered
			float fX = ray.Origin.x / normDimX;
			// Example with xDim 256 as the longest axis: Origin.x = 1 gives iX = 255, and Origin.x
			// = -1 gives iX = 0.
			float fY = ray.Origin.y / normDimY;
			float fZ = ray.Origin.z / normDimZ;

			//shifting they from [-1,1] to [0, 2] and objectspacing by multiplying by halfdims
			float iX = fX * halfDimX + halfDimX;
			float iY = fY * halfDimY + halfDimY;
			float iZ = fZ * halfDimZ + halfDimZ;

			int intensity = -1;
			float[] gradient = new float[4];

			// Only 0 (nearest neighbour) and 1 (trilinear) are handled. Any other value leaves
			// intensity at -1 and the gradient zeroed.
			if (interpolation == 0)
			{
				intensity = data.NearestNeighbour(iX, iY, iZ);
				gradient = data.NearestNeighbourGradient(iX, iY, iZ);
			}
			else if (interpolation == 1)
			{
				intensity = data.TrilinearInterpolation(iX, iY, iZ);
				gradient = data.TrilinearInterpolationGradient(iX, iY, iZ);
			}

			Color color = data.TPList.GetColor(intensity);

			// RegionAlpha stays 0 unless a region is requested.
			float region = 0.0f;
			if (useRegion)
				region = data.RegionBoundaryAlpha(iX, iY, iZ, intensity, gradient);

			return new Voxel(intensity, color, gradient, region);
		}

		/// <summary>
		/// measures the distance from the eye to the intersection point
		/// that can be seen from the current camera position
		/// </summary>
		/// <param name="ray">current ray</param>
		/// <returns>result of the intersection of the ray with a volumes maxima</returns>
		public InsideResult Intersect(Ray ray)
		{
			// The forward hit gives the entry distance d. To find the exit, a ray is cast back
			// from 3d along the direction. Example: entry at 2, exit at 3, back origin at 6, back
			// hit at 3, so DistanceMax = 6 - 3 = 3. This holds only while the point at 3d lies
			// beyond the exit face.
			IntersectResult resulta = ray.Intersects(aabb);
			InsideResult result = new InsideResult(resulta, false, 0, 0);

			if (resulta.Hit)
			{
				Ray back = new Ray();
				back.Origin = ray.Origin + 3.0f * resulta.Distance * ray.Direction;
				back.Direction = -1.0f * ray.Direction;
				IntersectResult resultb = back.Intersects(aabb);

				result.DistanceMin = resulta.Distance;
				if (resultb.Hit)
				{
					result.DistanceMax =  3.0f * resulta.Distance - Math.Abs(resultb.Distance);
					result.Inside = true;
				}
				else
				{
					result.DistanceMax =  0;
					result.Inside = false;
				}
			}

			return result;
		}

		#endregion
	}


	/// <summary>
	/// this describes a result for simpler raycasting, shortening
	/// the whole algorithm - it saves you time.
	/// </summary>
	public struct InsideResult
	{
		/// <summary>
		/// contains the result of the intersection of the ray
		/// with the bounding box of the volume
		/// </summary>
		public IntersectResult	AABBResult;
		/// <summary>
		/// true if besides the entry point an exit point
		/// of the ray was found as well
		/// </summary>
		public bool Inside;
		/// <summary>
		/// distance from the origin of the ray to the nearer 
		/// intersection point 
		/// </summary>
		public float DistanceMin;
		/// <summary>
		/// the shortcut - this is used inside the ray maretching algorithm
		/// </summary>
		public float DistanceMax;

		public InsideResult(IntersectResult aabbresult, bool inside, float distmin, float distmax)
		{
			AABBResult = aabbresult;
			Inside = inside;
			DistanceMin = distmin;
			DistanceMax = distmax;
		}
	}
}
