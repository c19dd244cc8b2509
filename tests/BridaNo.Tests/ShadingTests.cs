using System;
using Axiom.MathLib;
using Xunit;

namespace BridaNo.Tests
{
	public class ShadingTests
	{
		// a white surface with the default material (ambient 0.1, diffuse 0.3, specular 0.6),
		// seen from the camera at (0, 0, 4), the voxel 2 away
		private static float Shade(int shadingType, Vector3 lightDirection, Vector3 normal, float k1, float k2, bool depthCueing, Shading shading = null)
		{
			Light light = new Light();
			light.Direction = lightDirection;
			Camera camera = new Camera();
			camera.computeNewPosition();
			shading = shading ?? new Shading();
			shading.Initialize(shadingType, light, new Material(), camera, k1, k2, depthCueing);
			float[] c = shading.Shade(normal, new float[] { 1f, 1f, 1f, 1f }, new Vector3(0f, 0f, 4f), new Vector3(0f, 0f, 2f));
			// white in, so alpha is shaded like every colour channel and red stands for all four
			Assert.Equal(c[0], c[3]);
			return c[0];
		}

		[Fact]
		public void ModelsAddAmbientDiffuseAndTheirOwnSpecularTerm()
		{
			// light from the camera, the normal 5 degrees off it: the highlights fade smoothly,
			// Phong's reflection is off the view by twice the angle
			Vector3 l = new Vector3(0f, 0f, -1f);
			double a = 5 * Math.PI / 180;
			Vector3 n = new Vector3((float) Math.Sin(a), 0f, (float) -Math.Cos(a));
			// ambient plus diffuse times the cosine of the 5 degrees: 0.1 + 0.3 * 0.9962 = 0.3989
			float ambientDiffuse = 0.1f + 0.3f * n.Dot(l);
			// type 2 has no specular term; 1 raises cos(10°) to 40 (about 0.54); 0 and 3 raise
			// cos(5°) to 40 (about 0.86)
			Assert.Equal(ambientDiffuse, Shade(2, l, n, 0f, 0f, false), 4);
			Assert.Equal(ambientDiffuse + 0.6f * (float) Math.Pow(Math.Cos(2 * a), 40), Shade(1, l, n, 0f, 0f, false), 4);
			Assert.Equal(ambientDiffuse + 0.6f * (float) Math.Pow(Math.Cos(a), 40), Shade(0, l, n, 0f, 0f, false), 4);
			Assert.Equal(ambientDiffuse + 0.6f * (float) Math.Pow(Math.Cos(a), 40), Shade(3, l, n, 0f, 0f, false), 4);

			// normal along the half way vector of light and view: the light is reflected into the view
			l = new Vector3(0.6f, 0f, 0.8f);
			// n·l = 0.2 / sqrt(0.4) = 0.316, so ambient and diffuse give 0.195 and the highlight
			// adds the full 0.6
			n = new Vector3(0.6f, 0f, -0.2f);
			n.Normalize();
			ambientDiffuse = 0.1f + 0.3f * n.Dot(l);
			Assert.Equal(ambientDiffuse, Shade(2, l, n, 0f, 0f, false), 4);
			Assert.Equal(ambientDiffuse + 0.6f, Shade(1, l, n, 0f, 0f, false), 4);
			Assert.Equal(ambientDiffuse + 0.6f, Shade(0, l, n, 0f, 0f, false), 4);
			Assert.Equal(ambientDiffuse + 0.6f, Shade(3, l, n, 0f, 0f, false), 4);

			// facing away from the light: ambient only
			Assert.Equal(0.1f, Shade(1, l, new Vector3(-0.6f, 0f, -0.8f), 0f, 0f, false), 4);
		}

		[Fact]
		public void DepthCueingDividesTheLightByConstantPlusLinearFactorTimesDistance()
		{
			Vector3 l = new Vector3(0f, 0f, -1f);
			// 1 + 0.5 * 2 = 2
			Shading shading = new Shading();
			// the normal along the light: 0.3 diffuse + 0.6 specular = 0.9, halved by the factor 2
			Assert.Equal(0.1f + 0.9f / 2f, Shade(1, l, l, 1f, 0.5f, true, shading), 4);
			// ambient and diffuse: no specular term left from the highlight before
			Assert.Equal(0.1f + 0.3f / 2f, Shade(2, l, l, 1f, 0.5f, true, shading), 4);
			// no factors: ambient only
			Assert.Equal(0.1f, Shade(1, l, l, 0f, 0f, true), 4);
		}
	}
}
