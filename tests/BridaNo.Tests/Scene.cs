/*
 * Joins a Data to a camera, light, material, a 16 by 16 RenderTarget and a VolumeRenderer once, in
 * the constructor, so tests change settings on these fields between renders. Render runs
 * Renderer.Render on a thread of its own with cross-thread checking turned on, waits for it, fails
 * on any exception or unfinished render, and returns a copy of the target. Center reads the middle
 * pixel.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BridaNo.Tests
{
	/// <summary>
	/// the renderer as MainForm joins it, rendering on a thread of its own
	/// </summary>
	public class Scene
	{
		public Data Data;
		public Camera Camera = new Camera();
		public Light Light = new Light();
		public Material Material = new Material();
		public RenderTarget Target = new RenderTarget(16, 16);
		public VolumeRenderer Renderer = new VolumeRenderer();

		public Scene(Data data)
		{
			Data = data;
			Renderer.InitializeVolumeRenderer(Data, Camera, Target, Light, Material);
		}

		public Bitmap Render()
		{
			ProgressBar pb = Volumes.Progress();
			bool done = false;
			Exception error = null;
			bool check = Control.CheckForIllegalCrossThreadCalls;
			Control.CheckForIllegalCrossThreadCalls = true;
			// The exception is kept and asserted after Join, because an exception left unhandled
			// on this thread would end the process instead of failing the test.
			Thread renderThread = new Thread(delegate()
			{
				try { done = Renderer.Render(pb); }
				catch (Exception e) { error = e; }
			});
			renderThread.Start();
			renderThread.Join();
			Control.CheckForIllegalCrossThreadCalls = check;
			Assert.Null(error);
			Assert.True(done);
			return (Bitmap) Target.Target.Clone();
		}

		public Color Center()
		{
			return Render().GetPixel(Target.Width / 2, Target.Height / 2);
		}
	}
}
