using System.Drawing;
using Xunit;

namespace BridaNo.Tests
{
	public class DataTests
	{
		[Fact]
		public void OpenDatasetReadsValuesCountsHistogramAndComputesGradients()
		{
			// x fastest, then y, then z; a ramp along x inside, 4000 at one corner
			Data data = Volumes.Read(5, 4, 3, (x, y, z) => x == 4 && y == 3 && z == 2 ? 4000 : 100 * x);

			Assert.True(data.DatasetLoaded);
			Assert.Equal(5, data.xDim);
			Assert.Equal(4, data.yDim);
			Assert.Equal(3, data.zDim);
			Assert.Equal(300, data[3, 1, 2]);
			Assert.Equal(4000, data[4, 3, 2]);

			// central differences, normalised direction and length
			Assert.Equal(new float[] { 1f, 0f, 0f, 100f }, data.GradientAt(2, 1, 1));
			Assert.Equal(new float[] { 0f, 0f, 0f, 0f }, data.GradientAt(0, 1, 1));

			// one bar a value, scaled to the most frequent value (0, 12 voxels)
			Bitmap bm = new Bitmap(4096, 12);
			data.Histogram.Paint(Graphics.FromImage(bm), 4096, 12, true);
			Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(0, 0).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bm.GetPixel(400, 0).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(400, 1).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bm.GetPixel(4000, 10).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(4000, 11).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bm.GetPixel(50, 11).ToArgb());
		}
	}
}
