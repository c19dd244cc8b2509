using System.Drawing;
using System.IO;
using System.Windows.Forms;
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
			// Index order is x, y, z: voxel (3, 1, 2) lies on the ramp, so it holds 100 * 3 = 300.
			Assert.Equal(300, data[3, 1, 2]);
			Assert.Equal(4000, data[4, 3, 2]);

			// central differences, normalised direction and length
			Assert.Equal(new float[] { 1f, 0f, 0f, 100f }, data.GradientAt(2, 1, 1));
			// Above, (300 - 100) / 2 = 100 along x gives direction (1, 0, 0) and length 100. At x
			// = 0 one neighbour is missing, and the gradient is all zeros.
			Assert.Equal(new float[] { 0f, 0f, 0f, 0f }, data.GradientAt(0, 1, 1));

			// one bar a value, scaled to the most frequent value (0, 12 voxels)
			Bitmap bm = new Bitmap(4096, 12);
			// The 60 voxels hold 12 each of 0, 100, 200 and 300, 11 of 400 and one of 4000. At 12
			// rows high, one voxel is one row. Bars are black from the bottom: 400 leaves row 0
			// white, 4000 fills only row 11, and 50 never occurs.
			data.Histogram.Paint(Graphics.FromImage(bm), 4096, 12, true);
			Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(0, 0).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bm.GetPixel(400, 0).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(400, 1).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bm.GetPixel(4000, 10).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), bm.GetPixel(4000, 11).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bm.GetPixel(50, 11).ToArgb());

			// a file cut short: the read fails and lets go of the file
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, new byte[] { 2, 0, 2, 0, 2, 0, 7, 0 });
			Assert.Throws<EndOfStreamException>(() => new Data().Read(file, new ProgressBar()));
			// Writing the file again fails while Read still holds it open, so this checks that the
			// handle was released.
			File.WriteAllBytes(file, new byte[0]);
			File.Delete(file);
		}

		// 100 a step along x, 10 along y, 1000 along z
		private static Data Steps()
		{
			// Each axis steps by a different amount, so a value names its voxel: 1210 is x = 2, y
			// = 1, z = 1.
			return Volumes.Read(3, 3, 3, (x, y, z) => 100 * x + 10 * y + 1000 * z);
		}

		[Fact]
		public void SlicesAreColouredThroughTheTransferFunctionAndXZAndYZAreDrawnBottomUp()
		{
			Data data = Steps();

			Bitmap xy = data.GetSliceAsBitmap("XY", 1);
			// Pixel (2, 1) of slice z = 1 is 200 + 10 + 1000.
			Assert.Equal(Volumes.Opaque(data.TPList.GetColor(1210)), xy.GetPixel(2, 1));

			Bitmap xz = data.GetSliceAsBitmap("XZ", 2);
			Assert.Equal(new Size(3, 3), xz.Size);
			// XZ slice y = 2 puts z = 2 in row 0 and z = 0 in row 2, giving 2120 at the top and
			// 120 at the bottom.
			Assert.Equal(Volumes.Opaque(data.TPList.GetColor(2120)), xz.GetPixel(1, 0));
			Assert.Equal(Volumes.Opaque(data.TPList.GetColor(120)), xz.GetPixel(1, 2));

			Bitmap yz = data.GetSliceAsBitmap("YZ", 1);
			// YZ slice x = 1 has y across and z = 2 in row 0: (2, 1) is 100 + 20 + 1000, and (0,
			// 0) is 100 + 2000.
			Assert.Equal(Volumes.Opaque(data.TPList.GetColor(1120)), yz.GetPixel(2, 1));
			Assert.Equal(Volumes.Opaque(data.TPList.GetColor(2100)), yz.GetPixel(0, 0));
		}

		[Fact]
		public void SliceOptionsShowIntensityWithOpacityAndGradient()
		{
			Data data = Steps();

			Color c = data.TPList.GetColor(1110);
			Assert.True(c.A < 255);
			// The transfer function's alpha is kept, not forced to 255. Voxel (1, 1, 1) holds 100
			// + 10 + 1000.
			Assert.Equal(c, data.GetSliceWithOpacityAsBitmap("XY", 1).GetPixel(1, 1));

			// |gradient direction| * 255: (100, 10, 1000) / 1005.04
			Bitmap gradient = data.GetGradientSliceAsBitmap("XY", 1);
			// Components are rounded, not cut: 100, 10 and 1000 over 1005.04, times 255, give
			// 25.4, 2.54 and 253.7. Edge pixel (0, 1) has no gradient and is black.
			Assert.Equal(Color.FromArgb(25, 3, 254), gradient.GetPixel(1, 1));
			Assert.Equal(Color.FromArgb(0, 0, 0), gradient.GetPixel(0, 1));
		}

		[Fact]
		public void NearestNeighbourRoundsToAVoxelAndTrilinearInterpolatesBetweenEight()
		{
			Data data = Steps();

			// (1.6, 1.5, 0.6) goes to voxel (2, 2, 1) = 1220. x = 3.5 lies past the last index 2
			// and gives -1.
			Assert.Equal(1220, data.NearestNeighbour(1.6f, 1.5f, 0.6f));
			Assert.Equal(-1, data.NearestNeighbour(3.5f, 0f, 0f));
			// Halfway in x and y on plane z = 1 gives 150 + 15 + 1000 = 1165. On voxel (2, 0, 2)
			// the value itself is 2200.
			Assert.Equal(1165, data.TrilinearInterpolation(1.5f, 1.5f, 1.0f));
			Assert.Equal(2200, data.TrilinearInterpolation(2f, 0f, 2f));
			// past the last voxel of an edge, as near the box's far side: the nearest voxel
			Assert.Equal(1210, data.TrilinearInterpolation(2.2f, 1f, 1f));
			// no change of intensity: no direction and no length
			Assert.Equal(new float[] { 0f, 0f, 0f, 0f }, Volumes.Read(3, 3, 3, (x, y, z) => 500).TrilinearInterpolationGradient(1.5f, 1.5f, 1.5f));
		}

		[Fact]
		public void RegionBoundaryAlphaWeighsTheNeighboursOpacityByTheGradientLength()
		{
			// Along x the neighbours of (2, 2, 2) hold 1000 and 3000, and its own 2000 lies
			// halfway between them.
			Data data = Volumes.Read(5, 5, 5, (x, y, z) => 1000 * x);
			float alpha1000 = data.TPList.GetColor(1000).A / 255f;
			float alpha3000 = data.TPList.GetColor(3000).A / 255f;

			// between its neighbours 1000 and 3000, half way
			Assert.Equal(0.5f * (alpha3000 + alpha1000), data.RegionBoundaryAlpha(2, 2, 2, 2000, new float[] { 1f, 0f, 0f, 1f }), 5);
			// no more than 1
			Assert.Equal(1f, data.RegionBoundaryAlpha(2, 2, 2, 2000, new float[] { 1f, 0f, 0f, 100f }));
			// not between its neighbours
			Assert.Equal(0f, data.RegionBoundaryAlpha(2, 2, 2, 3500, new float[] { 1f, 0f, 0f, 1f }));
			// a corner of the volume
			Assert.Equal(0f, data.RegionBoundaryAlpha(0, 0, 0, 0, new float[] { 1f, 0f, 0f, 1f }));
		}
	}
}
