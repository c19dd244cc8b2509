/*
 * Renders made 8³ volumes into a 16 by 16 target through Scene and checks chosen pixels, mostly
 * the centre (8, 8). Expected colours come from the volume's own TPList.GetColor, so the tests
 * hold for whatever default transfer function Data holds. Layers splits the volume at z = 4 into a
 * front of 1000 and a back of 3000. The tests switch the renderer's settings between renders on
 * one Scene and cover the render types, the window, interpolation, projection, resolution,
 * shading, region boundaries, the camera, saving as JPEG and ray–box intersection.
 */
using System;
using System.Drawing;
using System.IO;
using Axiom.MathLib;
using Xunit;

namespace BridaNo.Tests
{
	public class RendererTests
	{
		// front half (high z, towards the camera at +z) 1000, back half 3000
		private static Scene Layers()
		{
			return new Scene(Volumes.Read(8, 8, 8, (x, y, z) => z >= 4 ? 1000 : 3000));
		}

		/// <summary>
		/// Counts pixels with any red, as a measure of how much of the image the volume covers.
		/// </summary>
		private static int Lit(Bitmap bm)
		{
			int n = 0;
			for (int x = 0; x < bm.Width; x++)
				for (int y = 0; y < bm.Height; y++)
					if (bm.GetPixel(x, y).R > 0)
						n++;
			return n;
		}

		[Fact]
		public void MaximumIntensityShowsTheBrightestLayerOpaqueOrWithTheTransferFunctionsOpacity()
		{
			Scene scene = Layers();
			scene.Renderer.RenderType = 3;
			Color c3000 = scene.Data.TPList.GetColor(3000);
			// 3000 is the brightest intensity on the ray; without WithOpacity its colour is drawn
			// with alpha 255, and with it the transfer function's own alpha is kept.
			Assert.Equal(Volumes.Opaque(c3000), scene.Center());

			scene.Renderer.WithOpacity = true;
			Assert.Equal(c3000, scene.Center());
		}

		[Fact]
		public void FirstHitShowsTheFirstVoxelAtOrAboveItsThreshold()
		{
			Scene scene = Layers();
			scene.Renderer.RenderType = 0;
			// At 500 the front voxels of 1000 are the first at or above the threshold, at 2000
			// only the back's 3000 qualify, and no voxel reaches 4000.
			scene.Renderer.FirstHit = 500;
			Assert.Equal(Volumes.Opaque(scene.Data.TPList.GetColor(1000)), scene.Center());
			scene.Renderer.FirstHit = 2000;
			Assert.Equal(Volumes.Opaque(scene.Data.TPList.GetColor(3000)), scene.Center());
			scene.Renderer.FirstHit = 4000;
			// ToArgb is compared because Color.Equals also compares the known-colour name, which
			// Color.Black has and a pixel never does.
			Assert.Equal(Color.Black.ToArgb(), scene.Center().ToArgb());
		}

		[Fact]
		public void CompositingFrontToBackAndBackToFrontShowTheFrontLayerAndAverageMixesBoth()
		{
			Scene scene = Layers();
			Color front = Volumes.Opaque(scene.Data.TPList.GetColor(1000));
			scene.Renderer.RenderType = 1;
			Color f2b = scene.Center();
			scene.Renderer.RenderType = 2;
			Color b2f = scene.Center();
			// Both orders end within one step of the front layer's red with near-full alpha, so
			// the front layer's accumulated opacity hides the back.
			Assert.InRange(f2b.R, front.R - 1, front.R);
			Assert.InRange(b2f.R, front.R - 1, front.R);
			Assert.InRange(f2b.A, 254, 255);
			Assert.InRange(b2f.A, 254, 255);

			scene.Renderer.RenderType = 4;
			// The range only checks that averaging mixes the two layers' colours along the ray.
			Assert.InRange(scene.Center().R, 110, 140);
		}

		[Fact]
		public void WindowHidesIntensitiesOutsideItInSlicesAndInRendering()
		{
			Scene scene = Layers();
			// With the window's top at 2000 the back layer's 3000 falls outside; in slices it is
			// drawn as the colour of 0, and maximum intensity then finds 1000 the brightest left.
			scene.Data.Histogram.Max = 2000;
			Color c1000 = Volumes.Opaque(scene.Data.TPList.GetColor(1000));

			Assert.Equal(c1000, scene.Data.GetSliceAsBitmap("XY", 5).GetPixel(3, 3));
			Assert.Equal(Volumes.Opaque(scene.Data.TPList.GetColor(0)), scene.Data.GetSliceAsBitmap("XY", 2).GetPixel(3, 3));

			scene.Renderer.RenderType = 3;
			Assert.Equal(c1000, scene.Center());

			// back to front: the front layer below the window lets the back layer show
			scene.Data.Histogram.Min = 2000;
			// With the window 2000 to 4095 the front's 1000 is hidden, so back to front ends at
			// the back layer's red.
			scene.Data.Histogram.Max = 4095;
			scene.Renderer.RenderType = 2;
			byte back = scene.Data.TPList.GetColor(3000).R;
			Assert.InRange(scene.Center().R, back - 1, back);
		}

		[Fact]
		public void TrilinearFilterSamplesBetweenTheVoxelsThatNearestNeighbourShows()
		{
			// the first hit on a step from 0 to 4000
			Scene scene = new Scene(Volumes.Read(8, 8, 8, (x, y, z) => z >= 4 ? 0 : 4000));
			scene.Renderer.RenderType = 0;
			scene.Renderer.FirstHit = 1000;
			// Nearest neighbour jumps from 0 straight to 4000, while trilinear sampling meets a
			// blended value at or above 1000 first, so its red is lower.
			Assert.Equal(Volumes.Opaque(scene.Data.TPList.GetColor(4000)), scene.Center());
			scene.Renderer.InterpolationType = 1;
			Assert.InRange(scene.Center().R, 62, 80);
		}

		[Fact]
		public void ParallelProjectionShowsTheWholeFaceThatPerspectiveShowsSmaller()
		{
			Scene scene = Layers();
			scene.Renderer.RenderType = 3;
			// With the default perspective view, pixel (1, 1) falls outside the volume and stays
			// black; parallel projection covers the whole image with the face, so the corner
			// matches the centre.
			Assert.Equal(Color.Black.ToArgb(), scene.Render().GetPixel(1, 1).ToArgb());
			scene.Renderer.Viewing = 1;
			Bitmap parallel = scene.Render();
			Assert.Equal(parallel.GetPixel(8, 8), parallel.GetPixel(1, 1));
			Assert.NotEqual(Color.Black.ToArgb(), parallel.GetPixel(1, 1).ToArgb());
		}

		[Fact]
		public void ImageHasTheChosenResolution()
		{
			Scene scene = Layers();
			scene.Renderer.RenderType = 3;
			// Every pixel, the background too, must come out with alpha 255.
			scene.Target.SetResolution(24, 10);
			Bitmap bm = scene.Render();
			Assert.Equal(new Size(24, 10), bm.Size);
			for (int x = 0; x < 24; x++)
				for (int y = 0; y < 10; y++)
					Assert.Equal(255, bm.GetPixel(x, y).A);

			// a copy of the image changes apart from it
			RenderTarget copy = (RenderTarget) scene.Target.Clone();
			// The clone's bitmap is separate: red drawn into it leaves the rendered target
			// unchanged.
			copy.SetPixel(0, 0, Color.Red);
			Assert.Equal(bm.GetPixel(0, 0), scene.Target.Target.GetPixel(0, 0));
			Assert.Equal(Color.Red.ToArgb(), copy.Target.GetPixel(0, 0).ToArgb());
		}

		/// <summary>
		/// Joins every pixel's ARGB into one string, so two renders compare with a single
		/// inequality.
		/// </summary>
		private static string Image(Scene scene)
		{
			Bitmap bm = scene.Render();
			System.Text.StringBuilder pixels = new System.Text.StringBuilder();
			for (int x = 0; x < bm.Width; x++)
				for (int y = 0; y < bm.Height; y++)
					pixels.Append(bm.GetPixel(x, y).ToArgb()).Append(' ');
			return pixels.ToString();
		}

		[Fact]
		public void ShadingUsesTheModelTheMaterialAndTheLightPosition()
		{
			// gradients along x everywhere inside
			Scene scene = new Scene(Volumes.Read(8, 8, 8, (x, y, z) => 500 * x));
			scene.Material.Exponent = 1;
			string unshaded = Image(scene);
			scene.Light.Use = true;
			// behind on the left: Phong reflects it towards the camera
			scene.Light.Position = new Vector3(-3f, 0f, -3f);
			scene.Renderer.ShadingType = 1;
			string phong = Image(scene);
			scene.Renderer.ShadingType = 0;
			string phongBlinn = Image(scene);
			scene.Renderer.ShadingType = 2;
			string ambientDiffuse = Image(scene);
			scene.Material.AmbientKoeffizient = 0.5f;
			string moreAmbient = Image(scene);
			scene.Renderer.DepthCueing = true;
			string cued = Image(scene);
			scene.Light.Position = new Vector3(3f, 0f, 0f);
			string sideLight = Image(scene);

			// Each of the seven settings must give an image different from every other; the
			// message i j names the pair that matched.
			string[] all = { unshaded, phong, phongBlinn, ambientDiffuse, moreAmbient, cued, sideLight };
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
					Assert.True(all[i] != all[j], i + " " + j);

			// the centre's ray runs along the light: the light's distance does not change it
			Scene layers = Layers();
			// The camera and both light positions lie on the z axis, so the centre's colour
			// depends only on the direction to the light, not on its distance.
			layers.Light.Use = true;
			layers.Renderer.ShadingType = 2;
			layers.Light.Position = new Vector3(0f, 0f, 3f);
			Color near = layers.Center();
			layers.Light.Position = new Vector3(0f, 0f, 9f);
			Assert.Equal(near, layers.Center());
		}

		[Fact]
		public void RegionBoundarySurfacesShowOnlyWhereIntensitiesChange()
		{
			Scene uniform = new Scene(Volumes.Read(8, 8, 8, (x, y, z) => 3000));
			Assert.NotEqual(0, uniform.Center().A);
			uniform.Renderer.UseRegion = true;
			// A uniform volume has no gradient anywhere, so region boundary weighting leaves it
			// fully transparent; the ramp has a gradient and stays visible.
			Assert.Equal(0, uniform.Center().A);

			Scene ramp = new Scene(Volumes.Read(8, 8, 8, (x, y, z) => 500 * x));
			ramp.Renderer.InterpolationType = 1;
			ramp.Renderer.UseRegion = true;
			Assert.NotEqual(0, ramp.Center().A);
		}

		[Fact]
		public void CameraTurnsAboutTheVolumeAndZooms()
		{
			Scene scene = Layers();
			scene.Renderer.RenderType = 3;
			int wide = Lit(scene.Render());
			// A narrower field of view zooms in, so the volume covers more lit pixels; the field
			// of view is then set back to 45.
			scene.Camera.FOV = 20f;
			Assert.True(Lit(scene.Render()) > wide);
			scene.Camera.FOV = 45f;

			scene.Camera.Horizontal = 90f;
			scene.Camera.computeNewPosition();
			// A turn of 90 degrees moves the camera from (0, 0, 4) to (0, -4, 0), keeping it 4
			// from the centre.
			Assert.Equal(new[] { 0f, -4f, 0f }, new[] { scene.Camera.Position.x, scene.Camera.Position.y, scene.Camera.Position.z }, new Near());

			// from the side (+x) the front layer is on the left, the back layer on the right
			scene.Camera.Horizontal = 0f;
			// No computeNewPosition is called here; the position checked after Render shows that
			// rendering recomputes it from the angles.
			scene.Camera.Vertical = 90f;
			Bitmap side = scene.Render();
			Assert.Equal(new[] { 4f, 0f, 0f }, new[] { scene.Camera.Position.x, scene.Camera.Position.y, scene.Camera.Position.z }, new Near());
			// Seen from +x, the front layer at high z lies left of the centre (column 4) and the
			// back layer right of it (column 11).
			Assert.Equal(Volumes.Opaque(scene.Data.TPList.GetColor(1000)), side.GetPixel(4, 8));
			Assert.Equal(Volumes.Opaque(scene.Data.TPList.GetColor(3000)), side.GetPixel(11, 8));
		}

		[Fact]
		public void RenderedImageIsSavedAsJpeg()
		{
			Scene scene = Layers();
			scene.Renderer.RenderType = 3;
			scene.Render();
			string file = Path.GetTempFileName();
			scene.Target.SaveTarget(file);
			byte[] bytes = File.ReadAllBytes(file);
			// A JPEG file starts with the marker bytes FF D8; compression changes colours, so red
			// is checked within a range.
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { bytes[0], bytes[1] });
			using (Bitmap jpeg = new Bitmap(file))
			{
				Assert.Equal(new Size(16, 16), jpeg.Size);
				Assert.InRange(jpeg.GetPixel(8, 8).R, 180, 195);
			}
			File.Delete(file);
		}

		[Fact]
		public void RaysEnterAndLeaveTheVolumesBoxAlongTheirOwnDirection()
		{
			Volume volume = Layers().Renderer.AABBVolume;

			// a direction of length 2, as parallel projection leaves it
			InsideResult ir = volume.Intersect(new Ray(new Vector3(0f, 0f, 4f), new Vector3(0f, 0f, -2f)));
			// The distances are t along the unscaled direction: from z = 4 with direction -2, t =
			// 1.5 enters at z = 1 and t = 2.5 leaves at z = -1.
			Assert.True(ir.AABBResult.Hit && ir.Inside);
			Assert.Equal(1.5f, ir.DistanceMin, 4);
			Assert.Equal(2.5f, ir.DistanceMax, 4);

			// A ray pointing away from the box misses it, as does one passing 3 off the axis,
			// beyond the box's edge at 1.
			ir = volume.Intersect(new Ray(new Vector3(0f, 0f, 4f), new Vector3(0f, 0f, 1f)));
			Assert.False(ir.AABBResult.Hit || ir.Inside);
			ir = volume.Intersect(new Ray(new Vector3(0f, 3f, 4f), new Vector3(0f, 0f, -1f)));
			Assert.False(ir.AABBResult.Hit || ir.Inside);
		}

		/// <summary>
		/// The constant hash keeps nearly equal floats from hashing apart, so only Equals with its
		/// 1e-4 tolerance decides.
		/// </summary>
		private class Near : System.Collections.Generic.IEqualityComparer<float>
		{
			public bool Equals(float a, float b) { return Math.Abs(a - b) < 1e-4f; }
			public int GetHashCode(float f) { return 0; }
		}
	}
}
