using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

// the tests share Config's scales and build Windows Forms controls: one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BridaNo.Tests
{
	/// <summary>
	/// small volumes written as .dat files and read as File → Open Dataset reads them
	/// </summary>
	public static class Volumes
	{
		public static Data Read(int xDim, int yDim, int zDim, Func<int, int, int, int> value)
		{
			Data data = new Data();
			Read(data, xDim, yDim, zDim, value);
			return data;
		}

		public static void Read(Data data, int xDim, int yDim, int zDim, Func<int, int, int, int> value)
		{
			string file = Path.GetTempFileName();
			using (BinaryWriter w = new BinaryWriter(File.Create(file)))
			{
				// three 16-bit dimensions, then 16-bit voxels with x fastest, then y, then z;
				// values past 65535 wrap
				w.Write((ushort) xDim);
				w.Write((ushort) yDim);
				w.Write((ushort) zDim);
				for (int z = 0; z < zDim; z++)
					for (int y = 0; y < yDim; y++)
						for (int x = 0; x < xDim; x++)
							w.Write((ushort) value(x, y, z));
			}
			data.Read(file, new ProgressBar());
			File.Delete(file);
		}

		/// <summary>
		/// a progress bar with a window, as the render thread posts to it
		/// </summary>
		public static ProgressBar Progress()
		{
			ProgressBar pb = new ProgressBar();
			// reading Handle creates the window on this thread
			Assert.NotEqual(IntPtr.Zero, pb.Handle);
			return pb;
		}

		public static Color Opaque(Color c)
		{
			// colours then compare by RGB alone
			return Color.FromArgb(255, c.R, c.G, c.B);
		}
	}
}
