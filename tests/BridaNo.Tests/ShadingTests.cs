using Axiom.MathLib;
using Xunit;

namespace BridaNo.Tests
{
	public class ShadingTests
	{
		// a white surface with the default material (ambient 0.1, diffuse 0.3, specular 0.6),
		// seen from the camera at (0, 0, 4), the voxel 2 away
		private static float Shade(int shadingType, Vector3 lightDirection, Vector3 normal, float k1, float k2, bool depthCueing)
		{
			Light light = new Light();
			light.Direction = lightDirection;
			Camera camera = new Camera();
			camera.computeNewPosition();
			Shading shading = new Shading();
			shading.Initialize(shadingType, light, new Material(), camera, k1, k2, depthCueing);
			float[] c = shading.Shade(normal, new float[] { 1f, 1f, 1f, 1f }, new Vector3(0f, 0f, 4f), new Vector3(0f, 0f, 2f));
			Assert.Equal(c[0], c[3]);
			return c[0];
		}

		[Fact]
		public void ModelsAddAmbientDiffuseAndTheirOwnSpecularTerm()
		{
			// light along the normal: Phong reflects it straight back
			Vector3 l = new Vector3(0f, 0f, 1f);
			Assert.Equal(0.4f, Shade(2, l, l, 0f, 0f, false), 4);
			Assert.Equal(1.0f, Shade(1, l, l, 0f, 0f, false), 4);
			Assert.Equal(0.4f, Shade(0, l, l, 0f, 0f, false), 4);
			Assert.Equal(0.4f, Shade(3, l, l, 0f, 0f, false), 4);

			// normal along the half way vector of light and view: Phong-Blinn and Phong-Levoy shine
			l = new Vector3(0.6f, 0f, 0.8f);
			Vector3 n = new Vector3(0.6f, 0f, -0.2f);
			n.Normalize();
			float ambientDiffuse = 0.1f + 0.3f * n.Dot(l);
			Assert.Equal(ambientDiffuse, Shade(2, l, n, 0f, 0f, false), 4);
			Assert.Equal(ambientDiffuse, Shade(1, l, n, 0f, 0f, false), 4);
			Assert.Equal(ambientDiffuse + 0.6f, Shade(0, l, n, 0f, 0f, false), 4);
			Assert.Equal(ambientDiffuse + 0.6f, Shade(3, l, n, 0f, 0f, false), 4);

			// facing away from the light: ambient only
			Assert.Equal(0.1f, Shade(1, l, new Vector3(-1f, 0f, 0f), 0f, 0f, false), 4);
		}

		[Fact]
		public void DepthCueingDividesTheLightByConstantPlusLinearFactorTimesDistance()
		{
			Vector3 l = new Vector3(0f, 0f, 1f);
			// 1 + 0.5 * 2 = 2
			Assert.Equal(0.1f + 0.9f / 2f, Shade(1, l, l, 1f, 0.5f, true), 4);
			// no factors: ambient only
			Assert.Equal(0.1f, Shade(1, l, l, 0f, 0f, true), 4);
		}
	}
}
