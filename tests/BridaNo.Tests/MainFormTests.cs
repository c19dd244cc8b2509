/*
 * Drives MainForm through its controls, reaching its private fields and handlers by reflection.
 * Finds controls by name with Find, and with Call and Field reaches the private handlers and
 * fields the tests need (V, volumeRenderer, camera, renderThread, tbMin_Scroll,
 * btStopRender_Click). The tests cover the menus and status text at start, the scales after the
 * form is shown maximised, the window sliders and the option field checks. StartRender builds and
 * starts the render thread the way File → Open Dataset does and checks that it is still running,
 * so closing the form and Stop can then be tested against a live render.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BridaNo.Tests
{
	public class MainFormTests
	{
		/// <summary>
		/// Searching with true also looks inside nested panels; if no control has the name, [0]
		/// throws IndexOutOfRangeException, so a renamed control fails the test here.
		/// </summary>
		private static T Find<T>(Form form, string name) where T : Control
		{
			return (T) form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void StartBuildsMenusAndControlsWithHistogramWindowOverAllIntensities()
		{
			using (MainForm form = new MainForm())
			{
				// The order of the eight top-level menus is checked as well; each ampersand marks
				// the menu's mnemonic letter.
				Assert.Equal(new[] { "&File", "S&lice Options", "Ren&der Options", "Fil&ter Options", "&Viewing", "& Resolution", "&Shading", "&Classification" },
					new[] { 0, 1, 2, 3, 4, 5, 6, 7 }.Select(i => form.Menu.MenuItems[i].Text));
				Assert.Equal("load data from menu: File --> Open Dataset", Find<StatusBar>(form, "statusBar1").Panels[0].Text);

				TrackBar tbMin = Find<TrackBar>(form, "tbMin");
				TrackBar tbMax = Find<TrackBar>(form, "tbMax");
				// Before any data is loaded the window spans the full 12-bit range 0 to 4095: min
				// at its left end, max at its right end.
				Assert.Equal(new[] { 0, 4095, 0 }, new[] { tbMin.Minimum, tbMin.Maximum, tbMin.Value });
				Assert.Equal(new[] { 0, 4095, 4095 }, new[] { tbMax.Minimum, tbMax.Maximum, tbMax.Value });
			}
		}

		[Fact]
		public void TransferFunctionScalesFollowTheHistogramPanelWhenTheWindowGrowsAsItIsShown()
		{
			using (MainForm form = new MainForm())
			{
				// the form opens maximised: it grows as it is shown
				form.Show();
				// The messages from showing and maximising are pumped, so the panel has its final
				// size before it is measured.
				for (int i = 0; i < 10; i++)
					Application.DoEvents();
				Panel panelHist = Find<Panel>(form, "panelHist");
				// Exact equality requires the form to compute the scales the same way: a panel 410
				// pixels wide gives 4095 / 410 ≈ 9.99 intensities per pixel.
				Assert.Equal(4095.0 / panelHist.Width, Config.scaleX);
				Assert.Equal(255.0 / panelHist.Height, Config.scaleY);
			}
		}

		[Fact]
		public void WindowSlidersKeepMinBelowMaxUpToTheirEnds()
		{
			using (MainForm form = new MainForm())
			{
				// The form's private Data is fetched and then filled in place, so the form's
				// histogram and handlers see the made volume.
				Data data = (Data) typeof(MainForm).GetField("V", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				Volumes.Read(data, 3, 3, 3, (x, y, z) => 1000);
				// as File → Open Dataset paints the histogram
				Call(form, "PaintHistogram", true);
				TrackBar tbMin = Find<TrackBar>(form, "tbMin");
				TrackBar tbMax = Find<TrackBar>(form, "tbMax");

				// max dragged to 0 while min is 0
				tbMax.Value = 0;
				// Setting Value in code raises ValueChanged but not Scroll, so the handler is
				// invoked directly.
				Call(form, "tbMax_Scroll", tbMax, EventArgs.Empty);
				Assert.Equal(new[] { 0, 0 }, new[] { data.Histogram.Min, data.Histogram.Max });

				// min dragged to 4095 while max is 4095
				tbMax.Value = 4095;
				// Max is put back first, so only the min handler acts on this step.
				tbMin.Value = 4095;
				Call(form, "tbMin_Scroll", tbMin, EventArgs.Empty);
				Assert.Equal(new[] { 4095, 4095 }, new[] { data.Histogram.Min, data.Histogram.Max });

				// otherwise the other slider is pushed one step on
				tbMin.Value = 2000;
				Call(form, "tbMin_Scroll", tbMin, EventArgs.Empty);
				// After this step min is 2000 and max 4095; max 1500 then falls below min, so min
				// is pushed to 1499, one below it.
				tbMax.Value = 1500;
				Call(form, "tbMax_Scroll", tbMax, EventArgs.Empty);
				Assert.Equal(new[] { 1499, 1500 }, new[] { data.Histogram.Min, data.Histogram.Max });
			}
		}

		/// <summary>
		/// Wraps any exception thrown in the handler in a TargetInvocationException, so a failing
		/// handler shows up under that type.
		/// </summary>
		private static void Call(MainForm form, string method, params object[] args)
		{
			typeof(MainForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
		}

		private static object Field(MainForm form, string name)
		{
			return typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		// a 1024² render of a made volume, started as File → Open Dataset starts it, still running
		private static Thread StartRender(MainForm form)
		{
			// The 1024 by 1024 size keeps the render long enough that it is still running after
			// the 200 ms sleep.
			form.Show();
			Data data = (Data) Field(form, "V");
			Volumes.Read(data, 8, 8, 8, (x, y, z) => 500 * x);
			Find<NumericUpDown>(form, "NUDWidth").Value = 1024;
			Find<NumericUpDown>(form, "NUDHeight").Value = 1024;
			((VolumeRenderer) Field(form, "volumeRenderer")).InitializeVolumeRenderer(data, (Camera) Field(form, "camera"),
				(RenderTarget) Field(form, "renderTarget"), (Light) Field(form, "light"), (Material) Field(form, "material"));
			// The private RenderVolume is bound to this form instance, so the thread runs it
			// exactly as the form's own render would.
			Thread render = new Thread((ThreadStart) Delegate.CreateDelegate(typeof(ThreadStart), form,
				typeof(MainForm).GetMethod("RenderVolume", BindingFlags.NonPublic | BindingFlags.Instance)));
			// Storing the thread in renderThread lets closing the form and the Stop handler find
			// this thread as the running render.
			typeof(MainForm).GetField("renderThread", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, render);
			render.Start();
			Thread.Sleep(200);
			// If the render had already finished, the stop tests below would prove nothing.
			Assert.True(render.IsAlive);
			return render;
		}

		[Fact]
		public void ClosingTheWindowStopsTheRenderStillRunning()
		{
			Thread render;
			RenderTarget target;
			using (MainForm form = new MainForm())
			{
				render = StartRender(form);
				target = (RenderTarget) Field(form, "renderTarget");
			}
			// Disposing the form at the end of using has to end the thread before Dispose returns.
			Assert.False(render.IsAlive);
			// stopped before the last row
			Assert.Equal(0, target.Target.GetPixel(1023, 1023).A);
		}

		[Fact]
		public void StopHaltsTheRenderBeforeItsLastRow()
		{
			using (MainForm form = new MainForm())
			{
				Thread render = StartRender(form);
				Call(form, "btStopRender_Click", null, EventArgs.Empty);
				// The thread must already be gone when the click handler returns, not merely asked
				// to stop.
				Assert.False(render.IsAlive);
				Assert.Equal(0, ((RenderTarget) Field(form, "renderTarget")).Target.GetPixel(1023, 1023).A);
			}
		}

		[Fact]
		public void OptionFieldsReportTextThatIsNoNumberAndPutBackValuesOutOfRange()
		{
			using (MainForm form = new MainForm())
			{
				StatusBar statusBar = Find<StatusBar>(form, "statusBar1");
				TextBox tbStepSize = Find<TextBox>(form, "tbStepSize");

				tbStepSize.Text = "fast";
				// Setting Text raises TextChanged at once, so the status bar already holds the
				// message, which names the valid range 0 to 1.
				Assert.StartsWith("Sie haben keinen gültigen Wert eingegeben (0, 1)!", statusBar.Panels[0].Text);

				// back to the renderer's step size
				tbStepSize.Text = "5";
				// 5 lies outside 0 to 1, so the field is reset to 0.01; "" + 0.01f formats it in
				// the same culture as the form.
				Assert.Equal("" + 0.01f, tbStepSize.Text);
			}
		}
	}
}
