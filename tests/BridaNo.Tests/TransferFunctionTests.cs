/*
 * Exercises TransferPointList: adding, finding and removing points while the end points 0 and 4095
 * stay, colour interpolation between points, painting the colour table and the line, and saving
 * and loading through Data. Exists and Remove take panel pixels, turned into intensity and opacity
 * by the static Config.scaleX and scaleY, so each test sets the scales it needs.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace BridaNo.Tests
{
	public class TransferFunctionTests
	{
		[Fact]
		public void PointsAreAddedFoundAndRemovedButTheEndPointsStay()
		{
			// With both scales 1, pixels equal intensity and opacity.
			Config.scaleX = Config.scaleY = 1.0;
			TransferPointList tf = new TransferPointList();

			// Add returns false when the point is new; for an intensity already taken it returns
			// true and keeps the first point's alpha of 100.
			Assert.False(tf.Add(new TransferPoint(2000, Color.FromArgb(100, 0, 0, 0))));
			Assert.True(tf.Add(new TransferPoint(2000, Color.FromArgb(50, 0, 0, 0))));
			Assert.Equal(100, tf[2000].Color.A);

			// found within two pixels of intensity and opacity
			Assert.Equal(2000, tf.Exists(2002, 98).Intensity);
			// The search tolerance is two: 2002 and 98 are found, while 2003 or 103, three away,
			// are not; intensity -1 means nothing was found.
			Assert.Equal(-1, tf.Exists(2003, 100).Intensity);
			Assert.Equal(-1, tf.Exists(2000, 103).Intensity);

			// The end points are found but refused, so -1 comes back.
			Assert.Equal(-1, tf.Remove(0, 0).Intensity);
			Assert.Equal(-1, tf.Remove(4095, 255).Intensity);
			Assert.Equal(2000, tf.Remove(2001, 100).Intensity);
			Assert.Equal(new[] { 0, 4095 }, tf.Intensities);

			// a panel 410 pixels wide: a right click by the right end keeps the end point
			Config.scaleX = 4095.0 / 410;
			// Pixel 409 is about intensity 4085 and pixel 408 about 4075, within two pixels of
			// 4095, so the click lands on the end point, which stays.
			Assert.Equal(-1, tf.Remove(409, 255).Intensity);
			Assert.Equal(-1, tf.Remove(408, 255).Intensity);
			Assert.Equal(new[] { 0, 4095 }, tf.Intensities);

			tf.Add(new TransferPoint(1000, Color.FromArgb(100, 0, 0, 0)));
			// Reset drops the added points and keeps only the two ends.
			tf.Reset();
			Assert.Equal(new[] { 0, 4095 }, tf.Intensities);
		}

		[Fact]
		public void ColoursAreInterpolatedBetweenCustomColouredPointsAndTheLookUpTable()
		{
			TransferPointList tf = new TransferPointList();
			tf.Add(new TransferPoint(1000, Color.FromArgb(100, 0, 0, 0)));
			tf.Add(new TransferPoint(2000, Color.FromArgb(200, 255, 0, 0), true));

			// between black at 0 and red at 2000
			Assert.Equal(Color.FromArgb(100, 128, 0, 0), tf[1000].Color);
			// The point at 1000 has no custom colour, so it takes its colour half way between
			// black at 0 and the custom red at 2000, giving R 128; its alpha of 100 stays, and at
			// 1500 alpha is half way between 100 and 200.
			Assert.Equal(Color.FromArgb(150, 192, 0, 0), tf.GetColor(1500));
			Assert.Equal(Color.FromArgb(200, 255, 0, 0), tf.GetColor(2000));
			Assert.Equal(Color.FromArgb(0, 0, 0, 0), tf.GetColor(0));
			Assert.Equal(Color.FromArgb(255, 255, 255, 255), tf.GetColor(4095));
		}

		[Fact]
		public void ColourTableAndLineRunThroughThePoints()
		{
			TransferPointList tf = new TransferPointList();
			tf.Add(new TransferPoint(2048, Color.FromArgb(255, 255, 0, 0), true));

			Bitmap table = new Bitmap(410, 4);
			tf.PaintLUT(Graphics.FromImage(table), 410, 4);
			// The table runs 0 to 4095 across 410 pixels: black on the left, the red point near
			// column 205, white on the right; alpha is dropped for the first check.
			Assert.Equal(Color.FromArgb(0, 0, 0), Volumes.Opaque(table.GetPixel(0, 2)));
			Color red = table.GetPixel(205, 2);
			Assert.True(red.R > 240 && red.G < 20 && red.B < 20, red.ToString());
			Color white = table.GetPixel(409, 2);
			Assert.True(white.R > 240 && white.G > 240 && white.B > 240, white.ToString());

			// the histogram panel's coordinates: opacity 0 at the bottom, 255 at the top
			Config.scaleX = 4095.0 / 410;
			// With these scales the point at 2048 with opacity 255 lies at about x 205, y 0, and
			// the start at 0, opacity 0, lies at the panel's bottom.
			Config.scaleY = 255.0 / 100;
			Bitmap panel = new Bitmap(410, 100);
			Graphics g = Graphics.FromImage(panel);
			g.Clear(Color.White);
			tf.DrawTransferFunction(g);
			// Half way along the first segment, x 102 is at y 50; past the point the line runs to
			// the white end at full opacity along the top, leaving y 50 blank at x 300.
			Assert.Equal(Color.Green.ToArgb(), panel.GetPixel(102, 50).ToArgb());
			Assert.Equal(Color.Green.ToArgb(), panel.GetPixel(300, 0).ToArgb());
			Assert.Equal(Color.White.ToArgb(), panel.GetPixel(300, 50).ToArgb());
			// the point's marker, filled with its custom colour
			Assert.Equal(Color.Red.ToArgb(), panel.GetPixel(204, 0).ToArgb());
		}

		[Fact]
		public void SavedAndLoadedPointsGiveTheSameColours()
		{
			Data data = new Data();
			data.TPList.Add(new TransferPoint(1000, Color.FromArgb(30, 0, 0, 0)));
			data.TPList.Add(new TransferPoint(3000, Color.FromArgb(220, 0, 128, 255), true));
			string file = Path.GetTempFileName();
			// The file is first filled with a million bytes, so the shorter length shows the save
			// replaces the content rather than writing over its start.
			File.WriteAllBytes(file, new byte[1000000]);
			data.SaveTransferPointList(file);
			Assert.True(new FileInfo(file).Length < 1000000);

			Data loaded = new Data();
			loaded.LoadTransferPointList(file);
			File.Delete(file);
			// Every colour from 0 to 4095 must match, so each point's alpha, colour and custom
			// flag survive the round trip.
			Assert.Equal(new[] { 0, 1000, 3000, 4095 }, loaded.TPList.Intensities);
			for (int i = 0; i <= 4095; i++)
				Assert.Equal(data.TPList.GetColor(i), loaded.TPList.GetColor(i));

			// a file that holds no points: the load fails and lets go of the file
			File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
			Assert.ThrowsAny<Exception>(() => loaded.LoadTransferPointList(file));
			// Rewriting and deleting the file succeeds only if the failed load closed it.
			File.WriteAllBytes(file, new byte[0]);
			File.Delete(file);
		}
	}
}
