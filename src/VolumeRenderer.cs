using System;
using System.Drawing;
using Axiom.MathLib;
using System.Windows.Forms;
namespace BridaNo
{
	/// <summary>
	/// Renders volume data by casting rays through it.
	/// </summary>
	public class VolumeRenderer
	{
		private Volume volume;
		private Data data;
		private Camera camera;
		private Light light;
		private Material material;
		private Shading shading;
		private RenderTarget renderTarget;

		/// <summary>
		/// Intensity threshold used by TraceFirstHitRay.
		/// </summary>
		private int firstHitValue = 100;
		
		/// <summary>
		/// 0 = nearest neighbour, 1 = trilinear, as read by Volume.getVoxel.
		/// </summary>
		private int interpolationType = 0;
		/// <summary>
		/// 0 first hit, 1 front to back, 2 back to front, 3 MIP, 4 average. CastRay returns black
		/// for any other value.
		/// </summary>
		private int renderType = 1;
		private int viewing = 0;

		/// <summary>
		/// Whether the volume renderer uses a region when rendering.
		/// </summary>
		private bool useRegion = false;

		/// <summary>
		/// In box units, where the longest axis spans 2. A step of 0.01 gives about 200 samples
		/// across it.
		/// </summary>
		private float stepSize = 0.01f;

		/// <summary>
		/// Whether the volume renderer is currently being used to render images.
		/// </summary>
		private bool inUse = false;

		/// <summary>
		/// Whether the maximum intensity projection algorithm will make use of the
		/// transfer function color map's opacity value in determining the color 
		/// of each pixel.  If false, each pixel will be rendered with default
		/// opacity.
		/// </summary>
		private bool withOpacity = false;

		private int shadingType = 0;
		private float depth_factor1 = 0.5f;
		private float depth_factor2 = 0.5f;
		private bool depth_cueing = false;		

		/// <summary>
		/// Initializes a new instance of the VolumeRenderer class.
		/// </summary>
		public VolumeRenderer()
		{			
			// camera, renderTarget, data and volume stay null until InitializeVolumeRenderer,
			// which Render requires.
			light = new Light();
			material = new Material();
			shading = new Shading();
		}

		/// <summary>
		/// Gets or sets whether the maximum intensity projection algorithm will make use of the
		/// transfer function color map's opacity value in determining the color of each pixel.
		/// If false, each pixel will be rendered with default opacity.
		/// </summary>
		public bool WithOpacity
		{
			get
			{
				return withOpacity;
			}
			set
			{
				withOpacity = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the volume renderer will perform depth cueing.
		/// </summary>
		public bool DepthCueing 
		{
			get 
			{
				return depth_cueing;
			}
			set 
			{
				depth_cueing = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the volume renderer is currently being used to render images.
		/// </summary>
		public bool InUse 
		{
			get 
			{
				return inUse;
			}
			set 
			{
				inUse = value;
			}
		}

		/// <summary>
		/// Gets or sets the first depth factor.
		/// </summary>
		public float Depth_Factor1 
		{
			get 
			{
				return depth_factor1;
			}
			set 
			{
				depth_factor1 = value;
			}
		}

		/// <summary>
		/// Gets or sets the second depth factor.
		/// </summary>
		public float Depth_Factor2 
		{
			get 
			{
				return depth_factor2;
			}
			set 
			{
				depth_factor2 = value;
			}
		}

		/// <summary>
		/// Gets the volume defined by the axis-aligned bounding box (AABB).
		/// </summary>
		public Volume AABBVolume 
		{
			get 
			{
				return volume;
			}
		}

		/// <summary>
		/// Gets or sets whether the volume renderer will use an active region when rendering.
		/// </summary>
		public bool UseRegion 
		{
			get 
			{
				return useRegion;
			}
			set 
			{
				useRegion = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of shading to be performed by the volume renderer.
		/// </summary>
		public int ShadingType 
		{
			get 
			{
				return shadingType;
			}
			set 
			{
				shadingType = value;
			}
		}

		/// <summary>
		/// Gets or sets the viewing type.  Perspective = 0, Orthographic = 1.
		/// </summary>
		public int Viewing
		{
			get
			{
				return viewing;
			}
			set
			{
				viewing = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the step size along a ray for each iteration.
		/// </summary>
		public float StepSize
		{
			get
			{
				return stepSize;
			}
			set
			{
				stepSize = value;
			}
		}

		/// <summary>
		/// Gets or sets the data used by the volume renderer.
		/// </summary>
		public Data Data
		{
			get
			{
				return data;
			}
			set
			{
				data = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of rendering to be performed by the volume renderer.
		/// </summary>
		public int RenderType
		{
			get
			{
				return renderType;
			}
			set
			{
				renderType = value;
			}
		}

		/// <summary>
		/// Gets or sets the value marked as the first hit.
		/// </summary>
		public int FirstHit
		{
			get
			{
				return firstHitValue;
			}
			set
			{
				firstHitValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of interpolation used by the volume renderer.
		/// </summary>
		public int InterpolationType
		{
			get
			{
				return interpolationType;
			}
			set
			{
				interpolationType = value;
			}
		}

		/// <summary>
		/// Initializes the volume renderer with the given parameters.
		/// </summary>
		/// <param name="d">The data to be used by the volume renderer.</param>
		/// <param name="c">The camera to be used by the volume renderer.</param>
		/// <param name="rt">The render target to be used by the volume renderer.</param>
		/// <param name="l">The light to be used by the volume renderer.</param>
		/// <param name="m">The material to be used by the volume renderer.</param>
		public void InitializeVolumeRenderer(Data d, Camera c, RenderTarget rt, Light l, Material m)
		{			
			data = d;
			camera = c;
			light = l;
			material = m;
			renderTarget = rt;			
			// The Data setter does not rebuild volume; only this call does.
			volume = new Volume(data);
		}		

		/// <summary>
		/// Renders the volume.
		/// </summary>
		/// <param name="pb">The progress bar to be updated as each scanline is rendered.</param>
		/// <returns>Returns true if the render was successful, otherwise returns false.</returns>
		public bool Render(ProgressBar pb)
		{
			// Returns true even when inUse is cleared mid-render and the loop stops early.
			inUse = true;
			renderTarget.InUse = true;

			camera.computeNewPosition();
			volume.InitializeVolume();
			Ray ray = new Ray();

			float width = 0;
			float height = 0;
			float w2 = 0;
			float h2 = 0;
			if (viewing == 0) 
			{
				// perspective
				float half_FOV = MathUtil.DegreesToRadians(camera.FOV / 2.0f);
				float tan_FOV = MathUtil.Tan(half_FOV);
				float tan_FOVA = (tan_FOV * renderTarget.AspectRatio);

				// Image-plane half extents at distance Near. Example: FOV 90, Near 1, aspect 1
				// gives w2 = h2 = 1.
				w2 = (tan_FOVA * camera.Near);
				h2 = (tan_FOV * camera.Near);

				width = 2*(tan_FOVA * camera.Near);
				height = 2*(tan_FOV * camera.Near);
				ray.Origin = camera.Position;
			} // orthographic
			else 
			{				
				// A 2x2 plane covers the -1..1 extent of the longest box axis.
				width = 2.0f;
				w2 = width*0.5f;
				height = 2.0f;
				h2 = height*0.5f;

				// Normalize removes the Near scaling; only the -NVector direction remains.
				ray.Direction = (-1.0f * camera.Near * camera.NVector);
				ray.Direction.Normalize();		
			}

			// Per-pixel step. tx runs from -w2 up to w2 - xx, at pixel left edges.
			float xx = width / renderTarget.Width;
			float yy = height / renderTarget.Height;
			
			float tx = 0;
			float ty = 0;
			// The camera looks along -NVector, so the image plane is centred Near units in that
			// direction.
			Vector3 ScrCenter = camera.Position - camera.Near*camera.NVector;

			// Shading is prepared only with lighting on; the trace methods call Shade only under
			// the same condition.
			if(light.Use)
				shading.Initialize(shadingType, light, material, camera, depth_factor1, depth_factor2, depth_cueing);

			// the progress bar is set on the UI thread
			pb.BeginInvoke((MethodInvoker) delegate {
			pb.Visible = true;
			pb.Minimum = 0;
			// The last reported row is Height - 1, one below Maximum.
			pb.Maximum = renderTarget.Height;
			});

			// inUse is checked once per row, so clearing it stops the render after the current
			// row.
			for(int y=0; y<renderTarget.Height && inUse; y++) 
			{
				ty = y*yy - h2;

				for(int x=0; x<renderTarget.Width; x++) 
				{

						tx = x*xx - w2;

						if (viewing == 0) 
						{
							// Perspective: every ray starts at the camera and passes through the
							// plane point. The single ray object is reused per pixel.
							ray.Direction = ScrCenter + (camera.UVector*tx + camera.VVector*ty) - camera.Position;
							ray.Direction.Normalize();
						} 
						else 
						{
							// Orthographic: parallel rays whose origin moves across the plane.
							ray.Origin = ScrCenter + (camera.UVector*tx + camera.VVector*ty);
						}
						Color color = CastRay(ray);
						renderTarget.SetPixel(x, y, color);

				} // end for x
				// y is passed as an argument, so each queued update keeps its own row instead of
				// sharing the loop variable.
				pb.BeginInvoke(new Action<int>(delegate(int row) { pb.Value = row; }), y);
			} // end for y

			pb.BeginInvoke((MethodInvoker) delegate { pb.Visible = false; });
			inUse = false;
			renderTarget.InUse = false;

			return true;
		}

		/// <summary>
		/// Casts a ray into the volume and returns a color.
		/// </summary>
		/// <param name="ray">The ray to be cast into the volume.</param>
		/// <returns>A Color object specifying the color of the cast ray.</returns>
		public Color CastRay(Ray ray)
		{
			InsideResult ir = volume.Intersect(ray);
			Color color = Color.Black;

			// A ray that misses the box or has no exit point yields opaque black.
			if(ir.AABBResult.Hit == true && ir.Inside == true) 
			{
				switch(renderType) 
				{
					case 0:
						color = TraceFirstHitRay(ray, ir.DistanceMin, ir.DistanceMax); 
						break;
					case 1:
						color = TraceAccumFrontToBackRay(ray, ir.DistanceMin, ir.DistanceMax); 
						break;
					case 2:
						color = TraceAccumBackToFrontRay(ray, ir.DistanceMin, ir.DistanceMax); 
						break;
					case 3:
						color = TraceMIPRay(ray, ir.DistanceMin, ir.DistanceMax); 
						break;
					case 4:
						color = TraceAverageRay(ray, ir.DistanceMin, ir.DistanceMax);
						break;
					default:
						break;
				} // end switch
			} 
			else 
			{
				color = Color.Black;
			}
			return color;
		}

		/// <summary>
		/// Renders a volume using a maximum intensity projection algorithm.
		/// </summary>
		/// <param name="ray">The ray to be cast form the camera.</param>
		/// <param name="distanceMin">The minimum distance found from intersection.</param>
		/// <param name="distanceMax">The maximum distance found from intersection.</param>
		/// <returns>A Color object specifying the resulting color.</returns>
		public System.Drawing.Color TraceMIPRay(Ray ray, float distanceMin, float distanceMax)
		{
			Ray temp = new Ray(ray.Origin, ray.Direction);
			Voxel maxIntensityVoxel = new Voxel(0,Color.Black,new float[4],0);
			
			float t;
			Voxel voxel;
			
			for(t = distanceMin; t < distanceMax; t += stepSize) 
			{
				temp.Origin = ray.Origin + t * ray.Direction;
				voxel = volume.getVoxel(temp, interpolationType);	

				// Starting at intensity 0 means samples of 0 or below never win. With no winner
				// the result is black, which is opaque in both branches.
				if (voxel.Intensity > maxIntensityVoxel.Intensity && voxel.Intensity >= data.Histogram.Min && voxel.Intensity <= data.Histogram.Max) 
				{
					maxIntensityVoxel.Intensity = voxel.Intensity;
					maxIntensityVoxel.Gradient = voxel.Gradient;
					maxIntensityVoxel.VoxelColor = voxel.VoxelColor;
				}
			}
			if (withOpacity) 
			{
				// Rebuilding with the same components keeps the LUT alpha. The other branch forces
				// full opacity.
				maxIntensityVoxel.VoxelColor = System.Drawing.Color.FromArgb(maxIntensityVoxel.VoxelColor.A, maxIntensityVoxel.VoxelColor.R, maxIntensityVoxel.VoxelColor.G, maxIntensityVoxel.VoxelColor.B);
			} 
			else 
			{
				maxIntensityVoxel.VoxelColor = System.Drawing.Color.FromArgb(255, maxIntensityVoxel.VoxelColor.R, maxIntensityVoxel.VoxelColor.G, maxIntensityVoxel.VoxelColor.B);
			}

			return maxIntensityVoxel.VoxelColor;
		}

		/// <summary>
		/// Renders a volume using a method that averages the intensity values.
		/// </summary>
		/// <param name="ray">The ray to be cast form the camera.</param>
		/// <param name="distanceMin">The minimum distance found from intersection.</param>
		/// <param name="distanceMax">The maximum distance found from intersection.</param>
		/// <returns>A Color object specifying the resulting color.</returns>
		public System.Drawing.Color TraceAverageRay(Ray ray, float distanceMin, float distanceMax)
		{
			Color color = Color.Black;
			Ray temp = new Ray(ray.Origin, ray.Direction);

			int total = 0;
			int n = 0;
			float[] gtotal = new float[4]; 
			
			// The loop stops short of distanceMax, so the exit point itself is never sampled.
			for(float t = distanceMin; t < distanceMax; t += stepSize) 
			{
				temp.Origin = ray.Origin + t * ray.Direction;
				Voxel voxel = volume.getVoxel(temp, interpolationType);
				// Zero intensities are excluded from the mean.
				if ((voxel.Intensity > 0) && (voxel.Intensity >= data.Histogram.Min) && (voxel.Intensity <= data.Histogram.Max))
				{
					n++;
					total += voxel.Intensity;
					gtotal[0] += voxel.Gradient[0];
					gtotal[1] += voxel.Gradient[1];
					gtotal[2] += voxel.Gradient[2];
					gtotal[3] += voxel.Gradient[3];
				}
			}

			if (n != 0)
			{
				// Integer division truncates; 100 and 101 average to 100. The color is looked up
				// for the mean intensity, not averaged from colors.
				total = total / n;
				gtotal[0] = gtotal[0] / n;
				gtotal[1] = gtotal[1] / n;
				gtotal[2] = gtotal[2] / n;
				gtotal[3] = gtotal[3] / n;
				color = data.TPList.GetColor(total);
				if (withOpacity)
				{
					color = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
				} 
				else 
				{
					color = System.Drawing.Color.FromArgb(255, color.R, color.G, color.B);
				}
			}

			return color;
		}

		/// <summary>
		/// Renders a volume along the ray specified using a 'first hit' method.
		/// </summary>
		/// <param name="ray">The ray to be cast.</param>
		/// <param name="distanceMin">The minimum distance.</param>
		/// <param name="distanceMax">The maximum distance.</param>
		/// <returns>A Color object specifying the resulting color.</returns>
		public System.Drawing.Color TraceFirstHitRay(Ray ray, float distanceMin, float distanceMax)
		{
			Color color = Color.Black;
			Ray temp = new Ray(ray.Origin, ray.Direction);

			for(float t = distanceMin; t < distanceMax; t += stepSize) 
			{
				temp.Origin = ray.Origin + t * ray.Direction;
				Voxel voxel = volume.getVoxel(temp, interpolationType);
				// Returns at the first sample at or above firstHitValue within the histogram
				// range.
				if (voxel.Intensity >= firstHitValue && voxel.Intensity >= data.Histogram.Min && voxel.Intensity <= data.Histogram.Max) 
				{
					if (withOpacity) 
					{
						voxel.VoxelColor = System.Drawing.Color.FromArgb(voxel.VoxelColor.A, voxel.VoxelColor.R, voxel.VoxelColor.G, voxel.VoxelColor.B);
					} 
					else 
					{
						voxel.VoxelColor = System.Drawing.Color.FromArgb(255, voxel.VoxelColor.R, voxel.VoxelColor.G, voxel.VoxelColor.B);
					}
					return voxel.VoxelColor;
				} 
				else 
				{
					color = Color.Black;
				}
			}

			return color;
		}

		/// <summary>
		/// Renders a volume along the ray specified using a 'front to back accumulating' method.
		/// </summary>
		/// <param name="ray">The ray to be cast.</param>
		/// <param name="distanceMin">The minimum distance.</param>
		/// <param name="distanceMax">The maximum distance.</param>
		/// <returns>A Color object specifying the resulting color.</returns>
		public System.Drawing.Color TraceAccumFrontToBackRay(Ray ray, float distanceMin, float distanceMax)
		{
			Color color = Color.Black;		
			Ray temp = new Ray(ray.Origin, ray.Direction);

			//// accumulating front to back ////
			float accumulatedA = 0;
			// Front-to-back compositing: each sample adds its color weighted by alpha and by the
			// remaining transparency (1 - odelta).
			float accumulatedR = 0;
			float accumulatedG = 0;
			float accumulatedB = 0;
			
			float alpha; 
			float r, g, b;
			float odelta = 0;	
			
			for(float t = distanceMin; t < distanceMax; t += stepSize) 
			{
				temp.Origin = ray.Origin + t * ray.Direction;
				Voxel voxel = volume.getVoxel(temp, interpolationType, useRegion);

				if ((voxel.Intensity >= data.Histogram.Min) && (voxel.Intensity <= data.Histogram.Max))
				{
					alpha = voxel.VoxelColor.A / 255.0f;

					if (useRegion)
					{
						alpha = voxel.RegionAlpha;
					}

					r = voxel.VoxelColor.R / 255.0f;
					g = voxel.VoxelColor.G / 255.0f;
					b = voxel.VoxelColor.B / 255.0f;

					if(light.Use)  // using lighting 
					{
						// light.Direction is overwritten per sample, pointing from the light to
						// the sample.
						light.Direction = temp.Origin - light.Position; 
						light.direction.Normalize();
						
						Vector3 normal = new Vector3(voxel.Gradient[0], voxel.Gradient[1], voxel.Gradient[2]);
						float[] colr = {r, g, b, alpha};

						float[] color_result = shading.Shade(normal, colr, ray.Origin, temp.origin);
						// Shading is used only when all four results lie in 0..1; otherwise the
						// unshaded values stay.
						if(color_result[0] >= 0 && color_result[0] <= 1 && color_result[1] >= 0 && color_result[1] <= 1 && color_result[2] >= 0 && color_result[2] <= 1 && color_result[3] >= 0 && color_result[3] <= 1)
						{
							r = color_result[0];
							g = color_result[1];
							b = color_result[2];
							alpha = color_result[3];							
						}
					} 
				
					// Example: two red samples with alpha 0.5 add 0.5, then 0.25, so R =
					// round(0.75 * 255) = 191.
					accumulatedR += (1 - odelta) * r * alpha;
					accumulatedG += (1 - odelta) * g * alpha;
					accumulatedB += (1 - odelta) * b * alpha;

					accumulatedA += (1 - odelta) * alpha;        
					odelta += (1 - odelta) * alpha;        				
        
					// Stops only when opacity reaches exactly 1, for example after a fully opaque
					// sample.
					if(odelta == 1)
					{
						break;
					}
				}
			}

			// Color.FromArgb throws for components outside 0..255, so alpha and colors must stay
			// within 0..1.
			int aa = (int)System.Math.Round(accumulatedA * 255);
			int rr = (int)System.Math.Round(accumulatedR * 255);
			int gg = (int)System.Math.Round(accumulatedG * 255);
			int bb = (int)System.Math.Round(accumulatedB * 255);			
			color = Color.FromArgb(aa, rr, gg, bb);
			
			return color;
		}
		
		/// <summary>
		/// Renders a volume along the ray specified using a 'back to front accumulating' method.
		/// </summary>
		/// <param name="ray">The ray to be cast.</param>
		/// <param name="distanceMin">The minimum distance.</param>
		/// <param name="distanceMax">The maximum distance.</param>
		/// <returns>A Color object specifying the resulting color.</returns>
		public System.Drawing.Color TraceAccumBackToFrontRay(Ray ray, float distanceMin, float distanceMax)
		{
			Color color = Color.Black;		
			Ray temp = new Ray(ray.Origin, ray.Direction);

			//// accumulating back to front ////
			float accumulatedR = 0;
			float accumulatedG = 0;
			float accumulatedB = 0;

			float ar = 0;
			
			float alpha, r, g, b;
			
			// Walks from the far end toward the eye; distanceMax is sampled and distanceMin is
			// not. There is no early exit here.
			for(float t = distanceMax; t > distanceMin; t -= stepSize) 
			{
				temp.Origin = ray.Origin + t * ray.Direction;
				Voxel voxel = volume.getVoxel(temp, interpolationType, useRegion);
				if ((voxel.Intensity < data.Histogram.Min) || (voxel.Intensity > data.Histogram.Max))
				{
					continue;
				}
				alpha = voxel.VoxelColor.A / 255.0f;
				
				if (useRegion)
				{
					alpha = voxel.RegionAlpha;
				}

				r = voxel.VoxelColor.R / 255.0f;
				g = voxel.VoxelColor.G / 255.0f;
				b = voxel.VoxelColor.B / 255.0f;

				if(light.Use) // using lighting 
				{
					light.Direction = temp.Origin - light.Position; 
					light.direction.Normalize();
						
					Vector3 normal = new Vector3(voxel.Gradient[0], voxel.Gradient[1], voxel.Gradient[2]);
					float[] colr = {r, g, b, alpha};

					float[] color_result = shading.Shade(normal, colr, ray.Origin, temp.origin);
					if(color_result[0] >= 0 && color_result[0] <= 1 && color_result[1] >= 0 && color_result[1] <= 1 && color_result[2] >= 0 && color_result[2] <= 1 && color_result[3] >= 0 && color_result[3] <= 1)
					{
						r = color_result[0];
						g = color_result[1];
						b = color_result[2];
						alpha = color_result[3];							
					}
				} 
			
				// Over operator applied far to near. The two red samples with alpha 0.5 give 0.5,
				// then 0.5 * 0.5 + 0.5 = 0.75, matching front to back.
				accumulatedR = (1 - alpha) * accumulatedR + (r * alpha);
				accumulatedG = (1 - alpha) * accumulatedG + (g * alpha);
				accumulatedB = (1 - alpha) * accumulatedB + (b * alpha);

				ar = (1 - alpha) * ar + (alpha);
			}

			int aa = (int)System.Math.Round(ar * 255);
			int rr = (int)System.Math.Round(accumulatedR * 255);
			int gg = (int)System.Math.Round(accumulatedG * 255);
			int bb = (int)System.Math.Round(accumulatedB * 255);			
			color = Color.FromArgb(aa, rr, gg, bb);
			
			return color;

		}
	}
}
