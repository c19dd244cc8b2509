using System.Drawing;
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

		[Fact]
		public void MaximumIntensityShowsTheBrightestLayerOpaqueOrWithTheTransferFunctionsOpacity()
		{
			Scene scene = Layers();
			scene.Renderer.RenderType = 3;
			Color c3000 = scene.Data.TPList.GetColor(3000);
			Assert.Equal(Volumes.Opaque(c3000), scene.Center());

			scene.Renderer.WithOpacity = true;
			Assert.Equal(c3000, scene.Center());
		}
	}
}
