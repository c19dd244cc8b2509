using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace BridaNo.Tests
{
	public class MainFormTests
	{
		private static T Find<T>(Form form, string name) where T : Control
		{
			return (T) form.Controls.Find(name, true)[0];
		}

		[Fact]
		public void StartBuildsMenusAndControlsWithHistogramWindowOverAllIntensities()
		{
			using (MainForm form = new MainForm())
			{
				Assert.Equal(new[] { "&File", "S&lice Options", "Ren&der Options", "Fil&ter Options", "&Viewing", "& Resolution", "&Shading", "&Classification" },
					new[] { 0, 1, 2, 3, 4, 5, 6, 7 }.Select(i => form.Menu.MenuItems[i].Text));
				Assert.Equal("load data from menu: File --> Open Dataset", Find<StatusBar>(form, "statusBar1").Panels[0].Text);

				TrackBar tbMin = Find<TrackBar>(form, "tbMin");
				TrackBar tbMax = Find<TrackBar>(form, "tbMax");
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
				for (int i = 0; i < 10; i++)
					Application.DoEvents();
				Panel panelHist = Find<Panel>(form, "panelHist");
				Assert.Equal(4095.0 / panelHist.Width, Config.scaleX);
				Assert.Equal(255.0 / panelHist.Height, Config.scaleY);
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
				Assert.StartsWith("Sie haben keinen gültigen Wert eingegeben (0, 1)!", statusBar.Panels[0].Text);

				// back to the renderer's step size
				tbStepSize.Text = "5";
				Assert.Equal("" + 0.01f, tbStepSize.Text);
			}
		}
	}
}
