/*
 * Runs a volume viewer window. Opening a .dat file reads it into the Data object, enables the
 * slice and 3D controls, draws a slice, the histogram, the color bar and the transfer function,
 * and then starts a background render. The slice view takes bitmaps from Data for the checked
 * plane and slider index. The 3D view shows the RenderTarget image that VolumeRenderer fills on a
 * worker thread. Mouse events on the histogram edit the transfer point list held by Data, while
 * menus and text boxes write settings into the shared Camera, Light, Material and VolumeRenderer
 * objects that the next render reads. A render is stopped by clearing volumeRenderer.InUse and
 * joining the thread. Panel drawing goes through Graphics objects that MainForm_Resize creates.
 */
namespace BridaNo
{
	using System;
	using System.Drawing;
	using System.IO;
	using System.ComponentModel;
	using System.Threading;
	using System.Windows.Forms;
	using Axiom.MathLib;
	
	public class MainForm : System.Windows.Forms.Form
	{
		private OpenFileDialog openFileDialog1;
		private MainMenu mainMenu1;
		private MenuItem miFile_Open;
		private MenuItem miFile_Exit;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The four Graphics objects dcDraw, dcDraw3D, dcHist and dcColor are disposed and
		/// recreated together in MainForm_Resize. Paint handlers draw through them rather than
		/// through the paint event's Graphics.
		/// </summary>
		private System.Drawing.Graphics dcDraw;
		private Panel panelDraw;
		private TrackBar tbSlice;
		private RadioButton rbXY;
		private RadioButton rbXZ;
		private RadioButton rbYZ;
		private StatusBar statusBar1;
		private ProgressBar progressBar1;
		private StatusBarPanel statusBarPanel1;
		private StatusBarPanel statusBarPanel2;
		private StatusBarPanel statusBarFrameNo;
		private Graphics dcHist;
		private TrackBar tbMax;
		private TrackBar tbMin;
		private TrackBar tbZoom;
		private Panel panelColor;
		private Graphics dcColor;
		private StatusBarPanel sbpProgress;
		private ColorDialog colorDialog1;
		private Button bSelColor;
		private GroupBox gbSlice;
		private Panel panelHist;
		private RadioButton rbTheta;
		private RadioButton rbRad;
		private TrackBar tbCamera;
		private Button btRender;
		private RadioButton rbPhi;
		private Graphics dcDraw3D;
		private Panel panel3D;
		private GroupBox gb3D;		
		private MenuItem miFile;
		private MenuItem miFilter;
		private MenuItem miRender;
		private Button bClear;
		/// <summary>
		/// Set to true by MainForm_Resize while it refreshes the panels, so panelHist_Paint passes
		/// true to Histogram.Paint. PaintHistogram resets it to false after every paint.
		/// </summary>
		private bool RefreshHist;
		/// <summary>
		/// Last mouse position over panelHist, in panel pixels. MouseMove clamps it while dragging,
		/// and MouseUp converts it to intensity and opacity.
		/// </summary>
		private Point mc;
		/// <summary>
		/// Transfer point being dragged or last picked. An Intensity of -1 means no point is
		/// selected, as returned by TPList.Exists or set after a color change or a deletion.
		/// </summary>
		private TransferPoint SelectedTP;
		/// <summary>
		/// Current slice image drawn by panelDraw_Paint. It starts as a 1x1 bitmap so the paint
		/// handler has nonzero sizes before any data is loaded. PaintSlice disposes it before it is
		/// replaced.
		/// </summary>
		private Bitmap bm;
		private MenuItem miLoad_Points;
		private MenuItem miSave_Points;
		private GroupBox groupBox1;
		private MenuItem menuItem8;
		private MenuItem menuItem9;
		private MenuItem menuItem10;
		private Button bDeleteTP;
		private MenuItem menuItem12;
		private GroupBox groupBox2;
		private MenuItem menuItem13;
		private SaveFileDialog saveFileDialog1;
		private Light light;
		/// <summary>
		/// Slice mode used by PaintSlice: 0 intensity, 1 gradient, 2 intensity with opacity. It is
		/// set from the Slice Options menu.
		/// </summary>
		private int sliceType;
		private MenuItem mISliceIntensityWithOpacity;
		private Material material;
		private MenuItem mIPerspective;
		private MenuItem mIOrthogonal;
		private MenuItem mINearestNeighbour;
		private MenuItem mITrilinear;
		private MenuItem mIFirstHit;
		private MenuItem mIF2B;
		private MenuItem mIB2F;
		private MenuItem mIMIP;
		private MenuItem mIAverage;
		private MenuItem mIViewing;
		private MenuItem mIResolution;
		private MenuItem menuItem1;
		private MenuItem menuItem2;
		private MenuItem mIPhongBlinn;
		private ToolTip toolTip1;
		private ToolTip toolTip2;
		private NumericUpDown NUDWidth;
		private NumericUpDown NUDHeight;
		private MenuItem menuItem3;
		/// <summary>
		/// Render size in pixels. It is kept in step with NUDWidth and NUDHeight through their
		/// ValueChanged handlers and the resolution presets, and applied to renderTarget when a
		/// render starts.
		/// </summary>
		private int iResolutionWidth, iResolutionHeight;
		private GroupBox groupBox3;
		private MenuItem menuItem4;
		private MenuItem mIPhong;
		private MenuItem mIRegion;
		private MenuItem menuItem5;
		private Label label1;
		private Label label2;
		private Label label3;
		private Label label4;
		private ToolTip toolTip3;
		private ToolTip toolTip4;
		private ToolTip toolTip5;
		/// <summary>
		/// Loaded volume. It also owns the histogram and the transfer point list that the histogram
		/// panel edits.
		/// </summary>
		private Data V;
		private TextBox tbExponent;
		private TextBox tbSpecular;
		private TextBox tbDiffuse;
		private TextBox tbAmbient;
		private GroupBox groupBox4;
		private TextBox tbLightXPos;
		private TextBox tbLightYPos;
		private TextBox tbLightZPos;
		private CheckBox cbLightFixed;
		private VolumeRenderer volumeRenderer;
		private RenderTarget renderTarget;
		private GroupBox groupBox5;
		private Label label7;
		private MenuItem menuItem6;
		private MenuItem menuItem7;
		private TextBox tbStepSize;
		private Camera camera;
		private MenuItem menuItem11;
		private MenuItem menuItem15;
		private ToolTip toolTip6;
		private MenuItem menuItem14;
		private Button btStopRender;
		private CheckBox cbSliderRender;
		/// <summary>
		/// Light position saved when cbLightFixed is checked and restored when it is unchecked.
		/// </summary>
		private Vector3 oldLightPosition;
		private MenuItem mIIntensitySlice;
		private MenuItem mIGradientSlice;
		/// <summary>
		/// Worker thread running RenderVolume. It is assigned when a dataset is opened and replaced
		/// by each later render start.
		/// </summary>
		private Thread renderThread;
		private GroupBox groupBox6;
		private MenuItem mIPhongLevoy;
		private TextBox tbFirstHit;
		private Label label6;
		private GroupBox groupBox7;
		private MenuItem mIUnscaled;
		private CheckBox cbDepthCueing;
		private TextBox tbDepthFactor1;
		private TextBox tbDepthFactor2;
		private MenuItem mIOpacitySeparator;
		private MenuItem mIOpacityFromTransferFunction;
		private MenuItem mIAmbientDiffuse;
		private ToolTip toolTip7;
		
		/// <summary>
		/// Holds the result of the last TPList.Add during a drag; panelHist_MouseMove reads it
		/// before it removes the previous point.
		/// </summary>
		private bool tpExists;
		/// <summary>
		/// Set to true when RenderVolume starts, and cleared when a render is stopped or the worker
		/// aborts itself.
		/// </summary>
		private bool threadStatus;

		public MainForm()
		{
			InitializeComponent();

			// The renderer's collaborators are created before the resolution is read, so
			// renderTarget starts at the NUD values, 128x128 from the designer.
			V = new Data();
			camera = new Camera();
			light = new Light();
			material = new Material();
			volumeRenderer = new VolumeRenderer();
			iResolutionWidth = (int) NUDWidth.Value;
			iResolutionHeight = (int) NUDHeight.Value;
			renderTarget = new RenderTarget(iResolutionWidth, iResolutionHeight);
			bm = new Bitmap(1, 1);

			// histogram window over the intensities 0..4095
			tbMin.Maximum = tbMax.Maximum = 4095;
			// With tbMin left at its default of 0, the histogram window starts out covering the
			// full range.
			tbMax.Value = 4095;

			// Called once directly so the panel Graphics objects and the Config scale factors
			// exist before any paint handler runs.
			MainForm_Resize(this, EventArgs.Empty);
			// under Mono the form's Resize comes before its anchored panels are resized
			this.Layout += new System.Windows.Forms.LayoutEventHandler(this.MainForm_Resize);
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// a render still running stops after its row, before it posts to a form that is gone
				if (renderThread != null && renderThread.IsAlive)
				{
					volumeRenderer.InUse = false;
					renderThread.Join();
				}
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
	
		/// <summary>
		/// Windows Forms and its common dialogs, such as OpenFileDialog and ColorDialog, need a
		/// single-threaded apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new MainForm());
		}
		
		/// <summary>
		/// Designer layout: it builds the menus, panels, track bars and option boxes and wires each
		/// control to its handler. panelDraw and panel3D share the same rectangle, and the code
		/// shows only one of them at a time. The slice and camera radio buttons, Render and the
		/// transfer point buttons start disabled until data is loaded. NUDWidth and NUDHeight allow
		/// 0 to 2048 and default to 128.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miFile = new System.Windows.Forms.MenuItem();
			this.miFile_Open = new System.Windows.Forms.MenuItem();
			this.menuItem11 = new System.Windows.Forms.MenuItem();
			this.miLoad_Points = new System.Windows.Forms.MenuItem();
			this.miSave_Points = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem13 = new System.Windows.Forms.MenuItem();
			this.menuItem6 = new System.Windows.Forms.MenuItem();
			this.miFile_Exit = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.mIIntensitySlice = new System.Windows.Forms.MenuItem();
			this.mISliceIntensityWithOpacity = new System.Windows.Forms.MenuItem();
			this.mIGradientSlice = new System.Windows.Forms.MenuItem();
			this.miRender = new System.Windows.Forms.MenuItem();
			this.mIF2B = new System.Windows.Forms.MenuItem();
			this.mIB2F = new System.Windows.Forms.MenuItem();
			this.menuItem14 = new System.Windows.Forms.MenuItem();
			this.mIFirstHit = new System.Windows.Forms.MenuItem();
			this.mIMIP = new System.Windows.Forms.MenuItem();
			this.mIAverage = new System.Windows.Forms.MenuItem();
			this.mIUnscaled = new System.Windows.Forms.MenuItem();
			this.miFilter = new System.Windows.Forms.MenuItem();
			this.mINearestNeighbour = new System.Windows.Forms.MenuItem();
			this.mITrilinear = new System.Windows.Forms.MenuItem();
			this.mIViewing = new System.Windows.Forms.MenuItem();
			this.mIPerspective = new System.Windows.Forms.MenuItem();
			this.mIOrthogonal = new System.Windows.Forms.MenuItem();
			this.mIResolution = new System.Windows.Forms.MenuItem();
			this.menuItem8 = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem10 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItem12 = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.mIPhong = new System.Windows.Forms.MenuItem();
			this.mIPhongBlinn = new System.Windows.Forms.MenuItem();
			this.mIAmbientDiffuse = new System.Windows.Forms.MenuItem();
			this.mIPhongLevoy = new System.Windows.Forms.MenuItem();
			this.menuItem15 = new System.Windows.Forms.MenuItem();
			this.mIRegion = new System.Windows.Forms.MenuItem();
			this.panelDraw = new System.Windows.Forms.Panel();
			this.panel3D = new System.Windows.Forms.Panel();
			this.tbSlice = new System.Windows.Forms.TrackBar();
			this.rbXY = new System.Windows.Forms.RadioButton();
			this.rbXZ = new System.Windows.Forms.RadioButton();
			this.rbYZ = new System.Windows.Forms.RadioButton();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.statusBarFrameNo = new System.Windows.Forms.StatusBarPanel();
			this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
			this.sbpProgress = new System.Windows.Forms.StatusBarPanel();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.tbMax = new System.Windows.Forms.TrackBar();
			this.tbMin = new System.Windows.Forms.TrackBar();
			this.tbZoom = new System.Windows.Forms.TrackBar();
			this.panelHist = new System.Windows.Forms.Panel();
			this.panelColor = new System.Windows.Forms.Panel();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.bSelColor = new System.Windows.Forms.Button();
			this.gbSlice = new System.Windows.Forms.GroupBox();
			this.gb3D = new System.Windows.Forms.GroupBox();
			this.cbSliderRender = new System.Windows.Forms.CheckBox();
			this.rbTheta = new System.Windows.Forms.RadioButton();
			this.rbRad = new System.Windows.Forms.RadioButton();
			this.tbCamera = new System.Windows.Forms.TrackBar();
			this.rbPhi = new System.Windows.Forms.RadioButton();
			this.btRender = new System.Windows.Forms.Button();
			this.bClear = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.NUDWidth = new System.Windows.Forms.NumericUpDown();
			this.NUDHeight = new System.Windows.Forms.NumericUpDown();
			this.bDeleteTP = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.toolTip2 = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.tbExponent = new System.Windows.Forms.TextBox();
			this.tbSpecular = new System.Windows.Forms.TextBox();
			this.tbDiffuse = new System.Windows.Forms.TextBox();
			this.tbAmbient = new System.Windows.Forms.TextBox();
			this.toolTip3 = new System.Windows.Forms.ToolTip(this.components);
			this.toolTip4 = new System.Windows.Forms.ToolTip(this.components);
			this.toolTip5 = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.cbLightFixed = new System.Windows.Forms.CheckBox();
			this.tbLightXPos = new System.Windows.Forms.TextBox();
			this.tbLightYPos = new System.Windows.Forms.TextBox();
			this.tbLightZPos = new System.Windows.Forms.TextBox();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.label7 = new System.Windows.Forms.Label();
			this.tbStepSize = new System.Windows.Forms.TextBox();
			this.toolTip6 = new System.Windows.Forms.ToolTip(this.components);
			this.btStopRender = new System.Windows.Forms.Button();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.tbFirstHit = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.cbDepthCueing = new System.Windows.Forms.CheckBox();
			this.tbDepthFactor1 = new System.Windows.Forms.TextBox();
			this.tbDepthFactor2 = new System.Windows.Forms.TextBox();
			this.mIOpacitySeparator = new System.Windows.Forms.MenuItem();
			this.mIOpacityFromTransferFunction = new System.Windows.Forms.MenuItem();
			this.toolTip7 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.tbSlice)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarFrameNo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgress)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbMax)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbMin)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.tbZoom)).BeginInit();
			this.gbSlice.SuspendLayout();
			this.gb3D.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.tbCamera)).BeginInit();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.NUDWidth)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.NUDHeight)).BeginInit();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.SuspendLayout();
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "DAT-File (*.dat)|*.dat";
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.miFile,
																					  this.menuItem5,
																					  this.miRender,
																					  this.miFilter,
																					  this.mIViewing,
																					  this.mIResolution,
																					  this.menuItem4,
																					  this.menuItem15});
			// 
			// miFile
			// 
			this.miFile.Index = 0;
			this.miFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				   this.miFile_Open,
																				   this.menuItem11,
																				   this.miLoad_Points,
																				   this.miSave_Points,
																				   this.menuItem7,
																				   this.menuItem13,
																				   this.menuItem6,
																				   this.miFile_Exit});
			this.miFile.Text = "&File";
			// 
			// miFile_Open
			// 
			this.miFile_Open.Index = 0;
			this.miFile_Open.Text = "&Open Dataset";
			this.miFile_Open.Click += new System.EventHandler(this.miFile_Open_Click);
			// 
			// menuItem11
			// 
			this.menuItem11.Index = 1;
			this.menuItem11.Text = "-";
			// 
			// miLoad_Points
			// 
			this.miLoad_Points.Index = 2;
			this.miLoad_Points.Text = "Load Transfer Points";
			this.miLoad_Points.Click += new System.EventHandler(this.miLoad_Points_Click);
			// 
			// miSave_Points
			// 
			this.miSave_Points.Index = 3;
			this.miSave_Points.Text = "Save Transfer Points";
			this.miSave_Points.Click += new System.EventHandler(this.miSave_Points_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 4;
			this.menuItem7.Text = "-";
			// 
			// menuItem13
			// 
			this.menuItem13.Index = 5;
			this.menuItem13.Text = "Save Rendered Image";
			this.menuItem13.Click += new System.EventHandler(this.menuItem13_Click);
			// 
			// menuItem6
			// 
			this.menuItem6.Index = 6;
			this.menuItem6.Text = "-";
			// 
			// miFile_Exit
			// 
			this.miFile_Exit.Index = 7;
			this.miFile_Exit.Text = "E&xit";
			this.miFile_Exit.Click += new System.EventHandler(this.mi_FileExit_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 1;
			this.menuItem5.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mIIntensitySlice,
																					  this.mISliceIntensityWithOpacity,
																					  this.mIGradientSlice});
			this.menuItem5.Text = "S&lice Options";
			// 
			// mIIntensitySlice
			// 
			this.mIIntensitySlice.Checked = true;
			this.mIIntensitySlice.Index = 0;
			this.mIIntensitySlice.Text = "Intensity";
			this.mIIntensitySlice.Click += new System.EventHandler(this.mIIntensitySlice_Click);
			// 
			// mISliceIntensityWithOpacity
			// 
			this.mISliceIntensityWithOpacity.Index = 1;
			this.mISliceIntensityWithOpacity.Text = "Intensity and Opacity";
			this.mISliceIntensityWithOpacity.Click += new System.EventHandler(this.mISliceIntensityWithOpacity_Click);
			// 
			// mIGradientSlice
			// 
			this.mIGradientSlice.Index = 2;
			this.mIGradientSlice.Text = "Gradient";
			this.mIGradientSlice.Click += new System.EventHandler(this.mIGradientSlice_Click);
			// 
			// miRender
			// 
			this.miRender.Index = 2;
			this.miRender.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.mIF2B,
																					 this.mIB2F,
																					 this.menuItem14,
																					 this.mIFirstHit,
																					 this.mIMIP,
																					 this.mIAverage,
																					 this.mIOpacityFromTransferFunction,
																					 this.mIOpacitySeparator,
																					 this.mIUnscaled});
			this.miRender.Text = "Ren&der Options";
			// 
			// mIF2B
			// 
			this.mIF2B.Checked = true;
			this.mIF2B.Index = 0;
			this.mIF2B.Text = "&Front to Back Compositing";
			this.mIF2B.Click += new System.EventHandler(this.mIF2B_Click);
			// 
			// mIB2F
			// 
			this.mIB2F.Index = 1;
			this.mIB2F.Text = "&Back to Front Compositing";
			this.mIB2F.Click += new System.EventHandler(this.mIB2F_Click);
			// 
			// menuItem14
			// 
			this.menuItem14.Index = 2;
			this.menuItem14.Text = "-";
			// 
			// mIFirstHit
			// 
			this.mIFirstHit.Index = 3;
			this.mIFirstHit.Text = "First Hit &Intensity";
			this.mIFirstHit.Click += new System.EventHandler(this.mIFirstHit_Click);
			// 
			// mIMIP
			// 
			this.mIMIP.Index = 4;
			this.mIMIP.Text = "Maximum Intensity ";
			this.mIMIP.Click += new System.EventHandler(this.mIMIP_Click);
			// 
			// mIAverage
			// 
			this.mIAverage.Index = 5;
			this.mIAverage.Text = "&Average Intensity";
			this.mIAverage.Click += new System.EventHandler(this.mIAverage_Click);
			// 
			// mIUnscaled
			// 
			this.mIUnscaled.Index = 8;
			this.mIUnscaled.Text = "Show Unscaled Image (Rendering Output)";
			this.mIUnscaled.Click += new System.EventHandler(this.mIUnscaled_Click);
			// 
			// miFilter
			// 
			this.miFilter.Index = 3;
			this.miFilter.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.mINearestNeighbour,
																					 this.mITrilinear});
			this.miFilter.Text = "Fil&ter Options";
			// 
			// mINearestNeighbour
			// 
			this.mINearestNeighbour.Checked = true;
			this.mINearestNeighbour.Index = 0;
			this.mINearestNeighbour.Text = "Nearest Neighbour Interpolation ";
			this.mINearestNeighbour.Click += new System.EventHandler(this.mINearestNeighbour_Click);
			// 
			// mITrilinear
			// 
			this.mITrilinear.Index = 1;
			this.mITrilinear.Text = "T&rilinear Interpolation";
			this.mITrilinear.Click += new System.EventHandler(this.mITrilinear_Click);
			// 
			// mIViewing
			// 
			this.mIViewing.Index = 4;
			this.mIViewing.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mIPerspective,
																					  this.mIOrthogonal});
			this.mIViewing.Text = "&Viewing";
			// 
			// mIPerspective
			// 
			this.mIPerspective.Checked = true;
			this.mIPerspective.Index = 0;
			this.mIPerspective.Text = "&Perspectiv Projection";
			this.mIPerspective.Click += new System.EventHandler(this.mIPerspective_Click);
			// 
			// mIOrthogonal
			// 
			this.mIOrthogonal.Index = 1;
			this.mIOrthogonal.Text = "&Parallel Projection";
			this.mIOrthogonal.Click += new System.EventHandler(this.mIOrthogonal_Click);
			// 
			// mIResolution
			// 
			this.mIResolution.Index = 5;
			this.mIResolution.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menuItem8,
																						 this.menuItem9,
																						 this.menuItem10,
																						 this.menuItem3,
																						 this.menuItem12,
																						 this.menuItem1,
																						 this.menuItem2});
			this.mIResolution.Text = "& Resolution";
			// 
			// menuItem8
			// 
			this.menuItem8.Index = 0;
			this.menuItem8.Text = "64*64";
			this.menuItem8.Click += new System.EventHandler(this.menuItem8_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 1;
			this.menuItem9.Text = "128*128";
			this.menuItem9.Click += new System.EventHandler(this.menuItem9_Click);
			// 
			// menuItem10
			// 
			this.menuItem10.Index = 2;
			this.menuItem10.Text = "256*256";
			this.menuItem10.Click += new System.EventHandler(this.menuItem10_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 3;
			this.menuItem3.Text = "384*384";
			this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
			// 
			// menuItem12
			// 
			this.menuItem12.Index = 4;
			this.menuItem12.Text = "512*512";
			this.menuItem12.Click += new System.EventHandler(this.menuItem12_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 5;
			this.menuItem1.Text = "768*768";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 6;
			this.menuItem2.Text = "1024*1024";
			this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 6;
			this.menuItem4.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.mIPhong,
																					  this.mIPhongBlinn,
																					  this.mIPhongLevoy,
																					  this.mIAmbientDiffuse});
			this.menuItem4.Text = "&Shading";
			// 
			// mIPhong
			// 
			this.mIPhong.Index = 0;
			this.mIPhong.Text = "P&hong Shading";
			this.mIPhong.Click += new System.EventHandler(this.mIPhong_Click);
			// 
			// mIPhongBlinn
			// 
			this.mIPhongBlinn.Index = 1;
			this.mIPhongBlinn.Text = "Phong-Blinn Shading";
			this.mIPhongBlinn.Click += new System.EventHandler(this.mIPhongBlinn_Click);
			// 
			// mIAmbientDiffuse
			// 
			this.mIAmbientDiffuse.Index = 3;
			this.mIAmbientDiffuse.Text = "Ambient-Diffuse Shading";
			this.mIAmbientDiffuse.Click += new System.EventHandler(this.mIAmbientDiffuse_Click);
			// 
			// mIPhongLevoy
			// 
			this.mIPhongLevoy.Index = 2;
			this.mIPhongLevoy.Text = "Phong-Levoy Shading";
			this.mIPhongLevoy.Click += new System.EventHandler(this.mIPhongLevoy_Click);
			// 
			// menuItem15
			// 
			this.menuItem15.Index = 7;
			this.menuItem15.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.mIRegion});
			this.menuItem15.Text = "&Classification";
			// 
			// mIRegion
			// 
			this.mIRegion.Index = 0;
			this.mIRegion.Text = "Re&gion Boundary Surfaces";
			this.mIRegion.Click += new System.EventHandler(this.mIRegion_Click);
			// 
			// panelDraw
			// 
			this.panelDraw.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panelDraw.BackColor = System.Drawing.Color.Black;
			this.panelDraw.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelDraw.Location = new System.Drawing.Point(112, 4);
			this.panelDraw.Name = "panelDraw";
			this.panelDraw.Size = new System.Drawing.Size(676, 500);
			this.panelDraw.TabIndex = 0;
			this.panelDraw.Paint += new System.Windows.Forms.PaintEventHandler(this.panelDraw_Paint);
			// 
			// panel3D
			// 
			this.panel3D.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel3D.BackColor = System.Drawing.Color.Black;
			this.panel3D.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel3D.Location = new System.Drawing.Point(112, 4);
			this.panel3D.Name = "panel3D";
			this.panel3D.Size = new System.Drawing.Size(676, 500);
			this.panel3D.TabIndex = 0;
			this.panel3D.Paint += new System.Windows.Forms.PaintEventHandler(this.panel3D_Paint);
			// 
			// tbSlice
			// 
			this.tbSlice.Location = new System.Drawing.Point(56, 11);
			this.tbSlice.Name = "tbSlice";
			this.tbSlice.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.tbSlice.Size = new System.Drawing.Size(45, 80);
			this.tbSlice.TabIndex = 1;
			this.tbSlice.Scroll += new System.EventHandler(this.tbSlice_Scroll);
			// 
			// rbXY
			// 
			this.rbXY.Checked = true;
			this.rbXY.Enabled = false;
			this.rbXY.Location = new System.Drawing.Point(8, 16);
			this.rbXY.Name = "rbXY";
			this.rbXY.Size = new System.Drawing.Size(40, 24);
			this.rbXY.TabIndex = 2;
			this.rbXY.TabStop = true;
			this.rbXY.Text = "XY";
			this.rbXY.CheckedChanged += new System.EventHandler(this.rbXY_CheckedChanged);
			// 
			// rbXZ
			// 
			this.rbXZ.Enabled = false;
			this.rbXZ.Location = new System.Drawing.Point(8, 40);
			this.rbXZ.Name = "rbXZ";
			this.rbXZ.Size = new System.Drawing.Size(40, 24);
			this.rbXZ.TabIndex = 3;
			this.rbXZ.Text = "XZ";
			this.rbXZ.CheckedChanged += new System.EventHandler(this.rbXZ_CheckedChanged);
			// 
			// rbYZ
			// 
			this.rbYZ.Enabled = false;
			this.rbYZ.Location = new System.Drawing.Point(8, 64);
			this.rbYZ.Name = "rbYZ";
			this.rbYZ.Size = new System.Drawing.Size(40, 24);
			this.rbYZ.TabIndex = 4;
			this.rbYZ.Text = "YZ";
			this.rbYZ.CheckedChanged += new System.EventHandler(this.rbYZ_CheckedChanged);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 691);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanel1,
																						  this.statusBarFrameNo,
																						  this.statusBarPanel2,
																						  this.sbpProgress});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(792, 22);
			this.statusBar1.TabIndex = 5;
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel1.Text = "load data from menu: File --> Open Dataset";
			this.statusBarPanel1.ToolTipText = "status text";
			this.statusBarPanel1.Width = 313;
			// 
			// statusBarFrameNo
			// 
			this.statusBarFrameNo.Alignment = System.Windows.Forms.HorizontalAlignment.Center;
			this.statusBarFrameNo.ToolTipText = "frame count";
			this.statusBarFrameNo.Width = 50;
			// 
			// statusBarPanel2
			// 
			this.statusBarPanel2.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
			this.statusBarPanel2.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel2.ToolTipText = "status bar";
			this.statusBarPanel2.Width = 313;
			// 
			// sbpProgress
			// 
			this.sbpProgress.MinWidth = 100;
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.progressBar1.Location = new System.Drawing.Point(683, 695);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(88, 16);
			this.progressBar1.TabIndex = 6;
			this.progressBar1.Visible = false;
			// 
			// tbMax
			// 
			this.tbMax.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbMax.AutoSize = false;
			this.tbMax.Location = new System.Drawing.Point(106, 504);
			this.tbMax.Name = "tbMax";
			this.tbMax.Size = new System.Drawing.Size(661, 16);
			this.tbMax.TabIndex = 8;
			this.tbMax.TickFrequency = 10;
			this.tbMax.Scroll += new System.EventHandler(this.tbMax_Scroll);
			// 
			// tbMin
			// 
			this.tbMin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbMin.AutoSize = false;
			this.tbMin.Location = new System.Drawing.Point(106, 648);
			this.tbMin.Name = "tbMin";
			this.tbMin.Size = new System.Drawing.Size(661, 16);
			this.tbMin.TabIndex = 9;
			this.tbMin.TickFrequency = 10;
			this.tbMin.Scroll += new System.EventHandler(this.tbMin_Scroll);
			// 
			// tbZoom
			// 
			this.tbZoom.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.tbZoom.AutoSize = false;
			this.tbZoom.Location = new System.Drawing.Point(768, 512);
			this.tbZoom.Name = "tbZoom";
			this.tbZoom.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.tbZoom.Size = new System.Drawing.Size(16, 152);
			this.tbZoom.TabIndex = 11;
			this.tbZoom.Scroll += new System.EventHandler(this.tbZoom_Scroll);
			// 
			// panelHist
			// 
			this.panelHist.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panelHist.BackColor = System.Drawing.Color.White;
			this.panelHist.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelHist.ForeColor = System.Drawing.Color.Black;
			this.panelHist.Location = new System.Drawing.Point(112, 520);
			this.panelHist.Name = "panelHist";
			this.panelHist.Size = new System.Drawing.Size(648, 128);
			this.panelHist.TabIndex = 7;
			this.panelHist.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelHist_MouseUp);
			this.panelHist.Paint += new System.Windows.Forms.PaintEventHandler(this.panelHist_Paint);
			this.panelHist.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelHist_MouseMove);
			this.panelHist.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelHist_MouseDown);
			// 
			// panelColor
			// 
			this.panelColor.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panelColor.Location = new System.Drawing.Point(112, 672);
			this.panelColor.Name = "panelColor";
			this.panelColor.Size = new System.Drawing.Size(648, 16);
			this.panelColor.TabIndex = 10;
			this.panelColor.Paint += new System.Windows.Forms.PaintEventHandler(this.panelColor_Paint);
			// 
			// colorDialog1
			// 
			this.colorDialog1.AnyColor = true;
			this.colorDialog1.FullOpen = true;
			// 
			// bSelColor
			// 
			this.bSelColor.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.bSelColor.Enabled = false;
			this.bSelColor.Location = new System.Drawing.Point(8, 15);
			this.bSelColor.Name = "bSelColor";
			this.bSelColor.Size = new System.Drawing.Size(96, 23);
			this.bSelColor.TabIndex = 12;
			this.bSelColor.Text = "Select Color";
			this.bSelColor.Click += new System.EventHandler(this.bSelColor_Click);
			// 
			// gbSlice
			// 
			this.gbSlice.Controls.AddRange(new System.Windows.Forms.Control[] {
																				  this.rbYZ,
																				  this.rbXZ,
																				  this.rbXY,
																				  this.tbSlice});
			this.gbSlice.Location = new System.Drawing.Point(0, -1);
			this.gbSlice.Name = "gbSlice";
			this.gbSlice.Size = new System.Drawing.Size(112, 96);
			this.gbSlice.TabIndex = 15;
			this.gbSlice.TabStop = false;
			this.gbSlice.Text = "Slice-View";
			// 
			// gb3D
			// 
			this.gb3D.Controls.AddRange(new System.Windows.Forms.Control[] {
																			   this.cbSliderRender,
																			   this.rbTheta,
																			   this.rbRad,
																			   this.tbCamera,
																			   this.rbPhi});
			this.gb3D.Location = new System.Drawing.Point(0, 95);
			this.gb3D.Name = "gb3D";
			this.gb3D.Size = new System.Drawing.Size(112, 120);
			this.gb3D.TabIndex = 19;
			this.gb3D.TabStop = false;
			this.gb3D.Text = "3D-View";
			// 
			// cbSliderRender
			// 
			this.cbSliderRender.BackColor = System.Drawing.SystemColors.Control;
			this.cbSliderRender.Location = new System.Drawing.Point(8, 92);
			this.cbSliderRender.Name = "cbSliderRender";
			this.cbSliderRender.Size = new System.Drawing.Size(64, 15);
			this.cbSliderRender.TabIndex = 40;
			this.cbSliderRender.Text = "Preview";
			this.cbSliderRender.CheckedChanged += new System.EventHandler(this.cbSliderRender_CheckedChanged);
			// 
			// rbTheta
			// 
			this.rbTheta.Enabled = false;
			this.rbTheta.Location = new System.Drawing.Point(8, 40);
			this.rbTheta.Name = "rbTheta";
			this.rbTheta.Size = new System.Drawing.Size(56, 24);
			this.rbTheta.TabIndex = 3;
			this.rbTheta.Text = "Vertik.";
			this.rbTheta.CheckedChanged += new System.EventHandler(this.rbTheta_CheckedChanged);
			// 
			// rbRad
			// 
			this.rbRad.Enabled = false;
			this.rbRad.Location = new System.Drawing.Point(8, 16);
			this.rbRad.Name = "rbRad";
			this.rbRad.Size = new System.Drawing.Size(56, 24);
			this.rbRad.TabIndex = 2;
			this.rbRad.Text = "Zoom";
			this.rbRad.CheckedChanged += new System.EventHandler(this.rbRad_CheckedChanged);
			// 
			// tbCamera
			// 
			this.tbCamera.LargeChange = 1;
			this.tbCamera.Location = new System.Drawing.Point(64, 10);
			this.tbCamera.Maximum = 360;
			this.tbCamera.Name = "tbCamera";
			this.tbCamera.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.tbCamera.Size = new System.Drawing.Size(45, 102);
			this.tbCamera.TabIndex = 1;
			this.tbCamera.TickFrequency = 18;
			this.tbCamera.Scroll += new System.EventHandler(this.tbCamera_Scroll);
			// 
			// rbPhi
			// 
			this.rbPhi.Enabled = false;
			this.rbPhi.Location = new System.Drawing.Point(8, 64);
			this.rbPhi.Name = "rbPhi";
			this.rbPhi.Size = new System.Drawing.Size(56, 24);
			this.rbPhi.TabIndex = 21;
			this.rbPhi.Text = "Horiz.";
			this.rbPhi.CheckedChanged += new System.EventHandler(this.rbPhi_CheckedChanged);
			// 
			// btRender
			// 
			this.btRender.Enabled = false;
			this.btRender.Location = new System.Drawing.Point(0, 218);
			this.btRender.Name = "btRender";
			this.btRender.Size = new System.Drawing.Size(56, 22);
			this.btRender.TabIndex = 20;
			this.btRender.Text = "Render";
			this.btRender.Click += new System.EventHandler(this.btRender_Click);
			// 
			// bClear
			// 
			this.bClear.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.bClear.Enabled = false;
			this.bClear.Location = new System.Drawing.Point(8, 63);
			this.bClear.Name = "bClear";
			this.bClear.Size = new System.Drawing.Size(96, 23);
			this.bClear.TabIndex = 23;
			this.bClear.Text = "Clear All Points";
			this.bClear.Click += new System.EventHandler(this.bClear_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.NUDWidth,
																					this.NUDHeight});
			this.groupBox1.Location = new System.Drawing.Point(0, 241);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(112, 38);
			this.groupBox1.TabIndex = 27;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Resolution";
			// 
			// NUDWidth
			// 
			this.NUDWidth.Location = new System.Drawing.Point(3, 16);
			this.NUDWidth.Maximum = new System.Decimal(new int[] {
																	 2048,
																	 0,
																	 0,
																	 0});
			this.NUDWidth.Name = "NUDWidth";
			this.NUDWidth.Size = new System.Drawing.Size(53, 20);
			this.NUDWidth.TabIndex = 2;
			this.NUDWidth.Value = new System.Decimal(new int[] {
																   128,
																   0,
																   0,
																   0});
			this.NUDWidth.ValueChanged += new System.EventHandler(this.NUDWidth_ValueChanged);
			// 
			// NUDHeight
			// 
			this.NUDHeight.Location = new System.Drawing.Point(62, 16);
			this.NUDHeight.Maximum = new System.Decimal(new int[] {
																	  2048,
																	  0,
																	  0,
																	  0});
			this.NUDHeight.Name = "NUDHeight";
			this.NUDHeight.Size = new System.Drawing.Size(50, 20);
			this.NUDHeight.TabIndex = 30;
			this.NUDHeight.Value = new System.Decimal(new int[] {
																	128,
																	0,
																	0,
																	0});
			this.NUDHeight.ValueChanged += new System.EventHandler(this.NUDHeight_ValueChanged);
			// 
			// bDeleteTP
			// 
			this.bDeleteTP.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.bDeleteTP.Enabled = false;
			this.bDeleteTP.Location = new System.Drawing.Point(8, 39);
			this.bDeleteTP.Name = "bDeleteTP";
			this.bDeleteTP.Size = new System.Drawing.Size(96, 24);
			this.bDeleteTP.TabIndex = 28;
			this.bDeleteTP.Text = "Delete Point";
			this.bDeleteTP.Click += new System.EventHandler(this.bDeleteTP_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.bSelColor,
																					this.bDeleteTP,
																					this.bClear});
			this.groupBox2.Location = new System.Drawing.Point(0, 574);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(112, 92);
			this.groupBox2.TabIndex = 29;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Transferfunktion";
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.label4,
																					this.label3,
																					this.label2,
																					this.label1,
																					this.tbExponent,
																					this.tbSpecular,
																					this.tbDiffuse,
																					this.tbAmbient});
			this.groupBox3.Location = new System.Drawing.Point(0, 353);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(112, 97);
			this.groupBox3.TabIndex = 30;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "Shading Options";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 79);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 7;
			this.label4.Text = "Exponent";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 57);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 6;
			this.label3.Text = "Specular";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 37);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 5;
			this.label2.Text = "Diffuse";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Ambient";
			// 
			// tbExponent
			// 
			this.tbExponent.Location = new System.Drawing.Point(80, 76);
			this.tbExponent.Name = "tbExponent";
			this.tbExponent.Size = new System.Drawing.Size(24, 20);
			this.tbExponent.TabIndex = 3;
			this.tbExponent.Text = "0";
			this.tbExponent.TextChanged += new System.EventHandler(this.tbExponent_TextChanged);
			// 
			// tbSpecular
			// 
			this.tbSpecular.Location = new System.Drawing.Point(80, 55);
			this.tbSpecular.Name = "tbSpecular";
			this.tbSpecular.Size = new System.Drawing.Size(24, 20);
			this.tbSpecular.TabIndex = 2;
			this.tbSpecular.Text = "0";
			this.tbSpecular.TextChanged += new System.EventHandler(this.tbSpecular_TextChanged);
			// 
			// tbDiffuse
			// 
			this.tbDiffuse.Location = new System.Drawing.Point(80, 34);
			this.tbDiffuse.Name = "tbDiffuse";
			this.tbDiffuse.Size = new System.Drawing.Size(24, 20);
			this.tbDiffuse.TabIndex = 1;
			this.tbDiffuse.Text = "0";
			this.tbDiffuse.TextChanged += new System.EventHandler(this.tbDiffuse_TextChanged);
			// 
			// tbAmbient
			// 
			this.tbAmbient.Location = new System.Drawing.Point(80, 13);
			this.tbAmbient.Name = "tbAmbient";
			this.tbAmbient.Size = new System.Drawing.Size(24, 20);
			this.tbAmbient.TabIndex = 0;
			this.tbAmbient.Text = "0";
			this.tbAmbient.TextChanged += new System.EventHandler(this.tbAmbient_TextChanged);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.cbLightFixed,
																					this.tbLightXPos,
																					this.tbLightYPos,
																					this.tbLightZPos});
			this.groupBox4.Location = new System.Drawing.Point(0, 449);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(112, 62);
			this.groupBox4.TabIndex = 31;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Light Position";
			// 
			// cbLightFixed
			// 
			this.cbLightFixed.Location = new System.Drawing.Point(6, 36);
			this.cbLightFixed.Name = "cbLightFixed";
			this.cbLightFixed.Size = new System.Drawing.Size(98, 24);
			this.cbLightFixed.TabIndex = 4;
			this.cbLightFixed.Text = "View Position";
			this.cbLightFixed.CheckedChanged += new System.EventHandler(this.cbLightFixed_CheckedChanged);
			// 
			// tbLightXPos
			// 
			this.tbLightXPos.Location = new System.Drawing.Point(5, 16);
			this.tbLightXPos.Name = "tbLightXPos";
			this.tbLightXPos.Size = new System.Drawing.Size(32, 20);
			this.tbLightXPos.TabIndex = 3;
			this.tbLightXPos.Text = "0";
			this.tbLightXPos.TextChanged += new System.EventHandler(this.tbLightXPos_TextChanged);
			// 
			// tbLightYPos
			// 
			this.tbLightYPos.Location = new System.Drawing.Point(41, 16);
			this.tbLightYPos.Name = "tbLightYPos";
			this.tbLightYPos.Size = new System.Drawing.Size(32, 20);
			this.tbLightYPos.TabIndex = 2;
			this.tbLightYPos.Text = "0";
			this.tbLightYPos.TextChanged += new System.EventHandler(this.tbLightYPos_TextChanged);
			// 
			// tbLightZPos
			// 
			this.tbLightZPos.Location = new System.Drawing.Point(76, 16);
			this.tbLightZPos.Name = "tbLightZPos";
			this.tbLightZPos.Size = new System.Drawing.Size(32, 20);
			this.tbLightZPos.TabIndex = 0;
			this.tbLightZPos.Text = "0";
			this.tbLightZPos.TextChanged += new System.EventHandler(this.tbLightZPos_TextChanged);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.label7,
																					this.tbStepSize});
			this.groupBox5.Location = new System.Drawing.Point(0, 278);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(112, 38);
			this.groupBox5.TabIndex = 34;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Render Options";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 18);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(53, 16);
			this.label7.TabIndex = 33;
			this.label7.Text = "Step Size";
			// 
			// tbStepSize
			// 
			this.tbStepSize.Location = new System.Drawing.Point(66, 14);
			this.tbStepSize.Name = "tbStepSize";
			this.tbStepSize.Size = new System.Drawing.Size(42, 20);
			this.tbStepSize.TabIndex = 32;
			this.tbStepSize.Text = "0";
			this.tbStepSize.TextChanged += new System.EventHandler(this.tbStepSize_TextChanged);
			// 
			// btStopRender
			// 
			this.btStopRender.Enabled = false;
			this.btStopRender.Location = new System.Drawing.Point(56, 218);
			this.btStopRender.Name = "btStopRender";
			this.btStopRender.Size = new System.Drawing.Size(56, 22);
			this.btStopRender.TabIndex = 35;
			this.btStopRender.Text = "Stop";
			this.btStopRender.Click += new System.EventHandler(this.btStopRender_Click);
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.tbFirstHit,
																					this.label6});
			this.groupBox6.Location = new System.Drawing.Point(0, 315);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(112, 38);
			this.groupBox6.TabIndex = 36;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "First Hit Options";
			// 
			// tbFirstHit
			// 
			this.tbFirstHit.Location = new System.Drawing.Point(64, 14);
			this.tbFirstHit.Name = "tbFirstHit";
			this.tbFirstHit.Size = new System.Drawing.Size(42, 20);
			this.tbFirstHit.TabIndex = 36;
			this.tbFirstHit.Text = "0";
			this.tbFirstHit.TextChanged += new System.EventHandler(this.tbFirstHit_TextChanged_1);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(9, 16);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(47, 16);
			this.label6.TabIndex = 35;
			this.label6.Text = "Intensity";
			// 
			// groupBox7
			// 
			this.groupBox7.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.cbDepthCueing,
																					this.tbDepthFactor1,
																					this.tbDepthFactor2});
			this.groupBox7.Location = new System.Drawing.Point(0, 511);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(112, 62);
			this.groupBox7.TabIndex = 37;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "Depth Cueing";
			// 
			// cbDepthCueing
			// 
			this.cbDepthCueing.Location = new System.Drawing.Point(6, 36);
			this.cbDepthCueing.Name = "cbDepthCueing";
			this.cbDepthCueing.Size = new System.Drawing.Size(98, 24);
			this.cbDepthCueing.TabIndex = 4;
			this.cbDepthCueing.Text = "Depth Cueing";
			this.cbDepthCueing.CheckedChanged += new System.EventHandler(this.cbDepthCueing_CheckedChanged);
			// 
			// tbDepthFactor1
			// 
			this.tbDepthFactor1.Location = new System.Drawing.Point(15, 16);
			this.tbDepthFactor1.Name = "tbDepthFactor1";
			this.tbDepthFactor1.Size = new System.Drawing.Size(32, 20);
			this.tbDepthFactor1.TabIndex = 3;
			this.tbDepthFactor1.Text = "0";
			this.tbDepthFactor1.TextChanged += new System.EventHandler(this.tbDepthFactor1_TextChanged);
			// 
			// tbDepthFactor2
			// 
			this.tbDepthFactor2.Location = new System.Drawing.Point(62, 16);
			this.tbDepthFactor2.Name = "tbDepthFactor2";
			this.tbDepthFactor2.Size = new System.Drawing.Size(32, 20);
			this.tbDepthFactor2.TabIndex = 2;
			this.tbDepthFactor2.Text = "0";
			this.tbDepthFactor2.TextChanged += new System.EventHandler(this.tbDepthFactor2_TextChanged);
			// 
			// mIOpacitySeparator
			// 
			this.mIOpacitySeparator.Index = 7;
			this.mIOpacitySeparator.Text = "-";
			// 
			// mIOpacityFromTransferFunction
			// 
			this.mIOpacityFromTransferFunction.Index = 6;
			this.mIOpacityFromTransferFunction.Text = "with opacity from transfer funtion";
			this.mIOpacityFromTransferFunction.Click += new System.EventHandler(this.mIOpacityFromTransferFunction_Click);
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 713);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBox7,
																		  this.groupBox6,
																		  this.btStopRender,
																		  this.groupBox4,
																		  this.groupBox3,
																		  this.groupBox2,
																		  this.groupBox1,
																		  this.gb3D,
																		  this.gbSlice,
																		  this.progressBar1,
																		  this.tbZoom,
																		  this.panelColor,
																		  this.tbMin,
																		  this.tbMax,
																		  this.panelHist,
																		  this.panelDraw,
																		  this.statusBar1,
																		  this.panel3D,
																		  this.btRender,
																		  this.groupBox5});
			this.Menu = this.mainMenu1;
			this.MinimumSize = new System.Drawing.Size(800, 600);
			this.Name = "MainForm";
			this.Text = "BridaNo";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Resize += new System.EventHandler(this.MainForm_Resize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainForm_Paint);
			((System.ComponentModel.ISupportInitialize)(this.tbSlice)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarFrameNo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.sbpProgress)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbMax)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbMin)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.tbZoom)).EndInit();
			this.gbSlice.ResumeLayout(false);
			this.gb3D.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.tbCamera)).EndInit();
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.NUDWidth)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.NUDHeight)).EndInit();
			this.groupBox2.ResumeLayout(false);
			this.groupBox3.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			this.groupBox7.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#region Menu handling functions

		private void miFile_Open_Click(object sender, System.EventArgs e)
		{
			openData();
		}

		private void openData() {
			// The same open dialog is reused by the transfer point loader with its own filter, so
			// this method sets the volume filter here and clears it at the end.
			this.openFileDialog1.Filter = "Volume Data File (*.dat)|*.dat";
			this.openFileDialog1.FileName = "";
			
			// Cancelling the dialog leaves the dataset, the views and any running render
			// untouched.
			if (this.openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				// a render still running stops after its row, before the new dataset is read
				if (renderThread != null && renderThread.IsAlive)
				{
					volumeRenderer.InUse = false;
					renderThread.Join();
				}
				// Deselect all Slice-View Option
				this.rbXY.Enabled = this.rbXZ.Enabled = this.rbYZ.Enabled = false;
				
				// make 3D-View panel invisble and Slice-View panel visible
				this.panel3D.Hide();
				// The slice view is shown because the data below is painted into panelDraw first.
				this.panelDraw.Show();
				
				// set cursor to wait state
				Cursor.Current = Cursors.WaitCursor;
				
				// read dataset
				V.Read(this.openFileDialog1.FileName, this.progressBar1);
				// The wait cursor covers only the synchronous read.
				Cursor.Current = Cursors.Default;
				
				// Select all Slice-View Option
				this.rbXY.Enabled = this.rbXZ.Enabled = this.rbYZ.Enabled = true;
				
				// Select XY Plane and initialize Track Bar
				this.rbXY.Checked = true;
				// XY slices step along z, so the index runs from 0 to zDim-1. For example, zDim 64
				// gives a Maximum of 63 and a tick every 6 slices by integer division.
				this.tbSlice.Maximum = this.V.zDim - 1;
				this.tbSlice.Value = 0;
				this.tbSlice.TickFrequency = tbSlice.Maximum / 10;
				
				// Draw data Data
				PaintSlice();
				// true makes Histogram.Paint start from the new dataset. The transfer function is
				// drawn after it because it overlays the same Graphics.
				PaintHistogram(true);
				PaintColorTable();
				DrawTransferFunction();

				// Enable all 3D-View Options
				rbRad.Enabled = rbTheta.Enabled = rbPhi.Enabled = true;
				btRender.Enabled = true;
				bClear.Enabled = true;

				// update volume renderer
				volumeRenderer.InitializeVolumeRenderer(V, camera, renderTarget, light, material);

				// Render Volume and display results
				statusBarPanel1.Text = "Volume: "+ this.openFileDialog1.FileName +" (" + V.xDim + ", " + V.yDim + ", " + V.zDim + ")";
				statusBarPanel2.Text = "Initialized Viewing Position: " + camera.Position.ToString();
				// RenderVolume sets the resolution again on the worker, so either place reflects
				// the current fields.
				renderTarget.SetResolution(iResolutionWidth,iResolutionHeight);

				// Rendering runs on its own thread so the window stays responsive. The worker
				// reports its button and status changes through BeginInvoke.
				renderThread = new Thread(new ThreadStart(RenderVolume));
				renderThread.Name = "Render Volume Thread";
				renderThread.Start();
				Thread.Sleep(100);
			}
			// The filter is cleared so the next user of the dialog starts from a neutral state.
			this.openFileDialog1.Filter = "";
		}

		private void mi_FileExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		#endregion
		
		#region Slice-View Handlers

		/// <summary>
		/// Repaints the slice view in the current sliceType for whichever plane radio button is
		/// checked. When none is checked, as in the 3D view, nothing is drawn and bm is kept.
		/// </summary>
		private void PaintSlice()
		{
			String Plane = "";
			if (rbXY.Checked) {
				Plane = "XY";
			} else if (rbXZ.Checked) {
				Plane = "XZ";
			} else if (rbYZ.Checked) {
				Plane = "YZ";
			}

			if (!Plane.Equals("")) {
				// The slice and camera radio buttons sit in different group boxes, so Windows
				// Forms does not make them exclusive. Unchecking the camera modes here does that
				// by hand.
				rbRad.Checked = rbTheta.Checked = rbPhi.Checked = false;
				// Each branch below replaces bm with a fresh bitmap from Data, so the old one is
				// released first.
				bm.Dispose();
				if (sliceType == 0) {
					PaintSlice(Plane);
				} else if (sliceType == 1) {
					PaintSliceGradient(Plane);
				} else if (sliceType == 2) {
					PaintSliceWithOpacity(Plane);
				}			
			}
		}

		/// <summary>
		/// Like PaintSlice(String) but takes the gradient image. The Refresh call repaints
		/// panelDraw at once.
		/// </summary>
		private void PaintSliceGradient(String Plane) {
			bm = V.GetGradientSliceAsBitmap(Plane, tbSlice.Value);
			panelDraw.Refresh();
		}

		/// <summary>
		/// Takes the intensity image for the plane and tbSlice index, then repaints panelDraw at
		/// once through its Paint handler.
		/// </summary>
		private void PaintSlice(String Plane) {
			bm = V.GetSliceAsBitmap(Plane, tbSlice.Value);
			panelDraw.Refresh();
		}

		/// <summary>
		/// Takes the image that combines intensity with transfer function opacity for the same
		/// plane and index.
		/// </summary>
		private void PaintSliceWithOpacity(String Plane) {
			bm = V.GetSliceWithOpacityAsBitmap(Plane, tbSlice.Value);
			panelDraw.Refresh();
		}

		/// <summary>
		/// The tooltip shows the current slice index.
		/// </summary>
		private void tbSlice_Scroll(object sender, System.EventArgs e)
		{
			// Draw data Data
			PaintSlice();
			toolTip2.SetToolTip(tbSlice,tbSlice.Value.ToString());
		}

		/// <summary>
		/// Fits bm to the panel while keeping its aspect ratio. It first fits to the width and
		/// centers vertically. For example, a 256x128 slice in a 676x500 panel gives a height of
		/// 128*676/256 = 338 and a y offset of (500-338)/2 = 81. Multiplying before dividing keeps
		/// the integer result exact enough.
		/// </summary>
		private void panelDraw_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Calculate zoom factor for image and center image, see http://www.dreamincode.net/forums/showtopic10380.htm
			int panel_width = panelDraw.Width;
			int panel_height = bm.Height * panelDraw.Width / bm.Width;
			int panel_x = 0;
			int panel_y = ( panelDraw.Height - panel_height ) / 2;
			
			// When the width fit is too tall, the image is fitted to the height instead. For
			// example, a 256x256 slice becomes 500 wide and is placed at x = (676-500)/2 = 88.
			if ( panel_height > panelDraw.Height )
			{
				panel_width = bm.Width * panelDraw.Height / bm.Height;
				panel_height = panelDraw.Height;
				panel_x = ( panelDraw.Width - panel_width ) / 2;
				panel_y = 0;
			}
			
			dcDraw.DrawImage(bm, panel_x, panel_y, panel_width, panel_height);
		}
		
		#endregion
		
		#region 3D-View Handlers

		/// <summary>
		/// Uses the same aspect-preserving fit as panelDraw_Paint, but sized by the render target's
		/// width and height.
		/// </summary>
		private void panel3D_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// Calculate zoom factor for image and center image, see http://www.dreamincode.net/forums/showtopic10380.htm
			int panel_width = panel3D.Width;
			int panel_height = renderTarget.Height * panel3D.Width / renderTarget.Width;
			int panel_x = 0;
			int panel_y = ( panel3D.Height - panel_height ) / 2;
			
			if ( panel_height > panel3D.Height )
			{
				panel_width = renderTarget.Width * panel3D.Height / renderTarget.Height;
				panel_height = panel3D.Height;
				panel_x = ( panel3D.Width - panel_width ) / 2;
				panel_y = 0;
			}

			// In unscaled mode the render target is drawn at its native pixel size at the computed
			// offset. Otherwise it is stretched to the fitted rectangle.
			if (mIUnscaled.Checked) {
				dcDraw3D.DrawImageUnscaled(renderTarget.Target, panel_x, panel_y, panel_width, panel_height);
			} else {
				dcDraw3D.DrawImage(renderTarget.Target, panel_x, panel_y, panel_width, panel_height);
			}
		}
		
		#endregion

		#region Handlers for Slice-View Selection

		/// <summary>
		/// Unchecking also raises CheckedChanged, so only the button that became checked does any
		/// work.
		/// </summary>
		private void rbXY_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rbXY.Checked) {
				showPanelDraw();
				rbRad.Checked = rbTheta.Checked = rbPhi.Checked = false;
				this.tbSlice.Maximum = this.V.zDim - 1;
				// The slice index restarts at 0 whenever the plane changes.
				this.tbSlice.Value = 0;
				this.tbSlice.TickFrequency = tbSlice.Maximum / 10;
				PaintSlice();
			}
		}

		private void rbXZ_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rbXZ.Checked)
			{
				this.showPanelDraw();
				this.rbRad.Checked = this.rbTheta.Checked = this.rbPhi.Checked = false;
				// XZ slices step along y.
				this.tbSlice.Maximum = this.V.yDim - 1;
				this.tbSlice.Value = 0;
				this.tbSlice.TickFrequency = tbSlice.Maximum / 10;
				// Draw data Data
				PaintSlice();
			}
		}

		private void rbYZ_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rbYZ.Checked)
			{
				this.showPanelDraw();
				this.rbRad.Checked = this.rbTheta.Checked = this.rbPhi.Checked = false;
				// YZ slices step along x.
				this.tbSlice.Maximum = this.V.xDim - 1;
				this.tbSlice.Value = 0;
				this.tbSlice.TickFrequency = tbSlice.Maximum / 10;
				// Draw data Data
				PaintSlice();
			}
		}

		/// <summary>
		/// make 3D-View panel invisble and Slice-View panel visible
		/// </summary>
		private void showPanelDraw()
		{
			// The slice slider is enabled in the slice view and disabled in the 3D view by
			// showPanel3D.
			this.tbSlice.Enabled = true;
			this.panel3D.Hide();
			this.panelDraw.Show();
		}

		/// <summary>
		/// make Slice-View panel invisble and 3D-View panel visible
		/// </summary>
		public void showPanel3D()
		{
			// Called from the camera radio handlers. RenderVolume switches the panels itself after
			// a successful render.
			this.tbSlice.Enabled = false;
			this.panelDraw.Hide();
			this.panel3D.Show();
		}
		
		#endregion

		#region Resize Handling

		/// <summary>
		/// Recreates the panel Graphics objects for the new sizes and recomputes the histogram
		/// scale factors. Config.scaleX maps one panel pixel to intensity and scaleY maps it to
		/// opacity. For example, a 648x128 panel gives 4095/648, about 6.32 intensity steps per
		/// pixel, and 255/128, about 1.99 opacity steps per pixel.
		/// </summary>
		private void MainForm_Resize(object sender, System.EventArgs e)
		{
			this.RefreshHist = true;
			// dcDraw is null only on the first call, from the constructor. All four objects are
			// created together, so this one check covers them.
			if (this.dcDraw != null)
			{
				this.dcDraw.Dispose();
				this.dcDraw3D.Dispose();
				this.dcHist.Dispose();
				this.dcColor.Dispose();
			}
			this.dcDraw = panelDraw.CreateGraphics();
			this.dcDraw3D = panel3D.CreateGraphics();
			this.dcHist = panelHist.CreateGraphics();
			this.dcColor = panelColor.CreateGraphics();
			Config.scaleX = 4095.0 / this.panelHist.Width;
			Config.scaleY = 255.0 / this.panelHist.Height;
			this.panelDraw.Refresh();
			this.panel3D.Refresh();
			// Refresh paints synchronously, so the histogram repaint runs while RefreshHist is
			// still true.
			this.panelHist.Refresh();
			this.panelColor.Refresh();
			this.RefreshHist = false;
		}

		#endregion
		
		#region TrackBar Handling (max, min, zoom)

		/// <summary>
		/// Moves the upper bound of the histogram window and keeps the lower bound strictly below
		/// it. It then pushes both bounds into V.Histogram and redraws the histogram, the blue min
		/// marker, the red max marker and the slice.
		/// </summary>
		private void tbMax_Scroll(object sender, System.EventArgs e)
		{
			toolTip4.SetToolTip(tbMax,tbMax.Value.ToString());
			float x1, x2;
			
			if (V.DatasetLoaded) {
				// Converts the slider value to a marker x in panel pixels with integer math. For
				// example, 2048 in a 648-pixel panel gives 2048*648/4095 = 324.
				x1 = tbMin.Value * panelHist.Width / 4095;
				x2 = tbMax.Value * panelHist.Width / 4095;
				// If max has reached min, min is pushed one below max but not under tbMin.Minimum.
				// For example, max 100 with min 100 sets min to 99, and the blue line is drawn one
				// pixel left of the red.
				if (tbMax.Value <= tbMin.Value) {
					tbMin.Value = Math.Max(tbMax.Value - 1, tbMin.Minimum);
					x1 = x2 - 1;
				}
				V.Histogram.Min = tbMin.Value;
				V.Histogram.Max = tbMax.Value;
				// false means the histogram is not recomputed here. The marker lines are drawn
				// over the result.
				PaintHistogram(false);
				dcHist.DrawLine(Pens.Blue, x1, 0, x1, panelHist.Height);
				dcHist.DrawLine(Pens.Red, x2, 0, x2, panelHist.Height);
				PaintSlice();
			}
		}

		/// <summary>
		/// Mirror of tbMax_Scroll for the lower bound: it keeps max strictly above min where the
		/// range allows.
		/// </summary>
		private void tbMin_Scroll(object sender, System.EventArgs e)
		{
			toolTip3.SetToolTip(tbMin,tbMin.Value.ToString());
			float x1, x2;
			
			if (V.DatasetLoaded) {
				x1 = tbMin.Value * panelHist.Width / 4095;
				x2 = tbMax.Value * panelHist.Width / 4095;
				if (tbMin.Value >= tbMax.Value) {
					// max is pushed one above min but capped at tbMax.Maximum, so at the top of
					// the range both bounds can end at 4095.
					tbMax.Value = Math.Min(tbMin.Value + 1, tbMax.Maximum);
					x2 = x1 + 1;
				}
				V.Histogram.Min = tbMin.Value;
				V.Histogram.Max = tbMax.Value;
				PaintHistogram(false);
				dcHist.DrawLine(Pens.Blue, x1, 0, x1, panelHist.Height);
				dcHist.DrawLine(Pens.Red, x2, 0, x2, panelHist.Height);
				PaintSlice();
			}
			panelColor.Refresh();
		}

		/// <summary>
		/// The zoom slider only sets its tooltip here, showing the value divided by ten, so 5 shows
		/// as 0.5.
		/// </summary>
		private void tbZoom_Scroll(object sender, System.EventArgs e)
		{
			toolTip5.SetToolTip(tbZoom,""+(float)tbZoom.Value/10);
		}

		private void tbAmbient_TextChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbAmbient,"ambient shading factor");
			try
			{
				float tmp = (float)Convert.ToDouble(tbAmbient.Text.Trim());
				if( tmp >= 0f && tmp <= 1f)
				{
					// parameter is fine
					material.AmbientKoeffizient = tmp;
				}
				else 
					// Parameter out of bounds
					tbAmbient.Text = "0";
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben (0, 1)!" + exc;
			}
		}

		/// <summary>
		/// Same parsing and 0 to 1 rule as the ambient box, writing material.DiffuseKoeffizient.
		/// </summary>
		private void tbDiffuse_TextChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbDiffuse,"diffuse shading factor");
			try
			{
				float tmp = (float)Convert.ToDouble(tbDiffuse.Text.Trim());
				if( tmp >= 0f && tmp <= 1f)
				{
					// parameter is fine
					material.DiffuseKoeffizient = tmp;
				}
				else 
					// Parameter out of bounds
					tbDiffuse.Text = "0";
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben (0, 1)!" + exc;
			}
		}

		/// <summary>
		/// Same parsing and 0 to 1 rule as the ambient box, writing material.SpecularKoeffizient.
		/// </summary>
		private void tbSpecular_TextChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbSpecular,"specular shading factor");
			try
			{
				float tmp = (float)Convert.ToDouble(tbSpecular.Text.Trim());
				if( tmp >= 0f && tmp <= 1f)
				{
					// parameter is fine
					material.SpecularKoeffizient = tmp;
				}
				else 
					// Parameter out of bounds
					tbSpecular.Text = "0";
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben (0, 1)!" + exc;
			}
		}

		/// <summary>
		/// Integer version of the same rule: values 0 to 1000 go to material.Exponent, and values
		/// out of range reset the box to "0".
		/// </summary>
		private void tbExponent_TextChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbExponent,"specular exponent shading factor");
			try
			{
				int tmp = Convert.ToInt32(tbExponent.Text.Trim());
				if( tmp >= 0 && tmp <= 1000)
				{
					// parameter is fine
					material.Exponent = tmp;
				}
				else 
					// Parameter out of bounds
					tbExponent.Text = "0";
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben (0, 100)!" + exc;
			}
		}

		/// <summary>
		/// Checking saves the light position and, once data is loaded, copies the camera position
		/// into the light and the three boxes. Unchecking restores the saved position.
		/// FixedPosition tells the light which of these modes is active.
		/// </summary>
		private void cbLightFixed_CheckedChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(cbLightFixed,"set the lighting position to the current viewing position");
			if (cbLightFixed.Checked) {
				oldLightPosition = light.Position;
				if (V.DatasetLoaded) {
					light.Position = camera.Position;
					// Each text assignment raises that box's TextChanged handler, which parses the
					// number back into light.Position.
					tbLightXPos.Text = ""+light.Position.x;
					tbLightYPos.Text = ""+light.Position.y;
					tbLightZPos.Text = ""+light.Position.z;
				}
				light.FixedPosition = true;
			} else {
				light.Position = oldLightPosition;
				tbLightXPos.Text = ""+light.Position.x;
				tbLightYPos.Text = ""+light.Position.y;
				tbLightZPos.Text = ""+light.Position.z;
				light.FixedPosition = false;
			}
		}

		/// <summary>
		/// Replaces only x and keeps y and z. The light coordinates have no range check.
		/// </summary>
		private void tbLightXPos_TextChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbLightXPos,"light position x value");
			try
			{
				float tmp = (float)Convert.ToDouble(tbLightXPos.Text.Trim());
				light.Position = new Vector3(tmp,light.Position.y,light.Position.z);
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben!" + exc;
			}
		}

		/// <summary>
		/// Replaces only y and keeps x and z.
		/// </summary>
		private void tbLightYPos_TextChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbLightYPos,"light position y value");
			try
			{
				float tmp = (float)Convert.ToDouble(tbLightYPos.Text.Trim());
				light.Position = new Vector3(light.Position.x,tmp,light.Position.z);
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben!" + exc;
			}
		}

		/// <summary>
		/// Replaces only z and keeps x and y.
		/// </summary>
		private void tbLightZPos_TextChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbLightZPos,"light position z value");
			try
			{
				float tmp = (float)Convert.ToDouble(tbLightZPos.Text.Trim());
				light.Position = new Vector3(light.Position.x,light.Position.y,tmp);
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben!" + exc;
			}
		}

		/// <summary>
		/// A step size within 0 to 1 goes to the renderer. Text out of range restores the
		/// renderer's current step size instead of 0, so the box always shows the value in use.
		/// </summary>
		private void tbStepSize_TextChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbStepSize,"set step size for ray casting");
			try
			{
				float tmp = (float)Convert.ToDouble(tbStepSize.Text.Trim());
				if( tmp >= 0f && tmp <= 1f)
				{
					// parameter is fine
					volumeRenderer.StepSize = tmp;
				}
				else 
					// Parameter out of bounds
					tbStepSize.Text = ""+volumeRenderer.StepSize;
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben (0, 1)!" + exc;
			}
		}

		private void tbFirstHit_TextChanged(object sender, System.EventArgs e)
		{
			try
			{
				int tmp = Convert.ToInt32(tbFirstHit.Text.Trim());
				if( tmp >= 0 && tmp <= 4095)
				{
					// parameter is fine
					volumeRenderer.FirstHit = tmp;
				}
				else 
					// Parameter out of bounds
					tbFirstHit.Text = ""+volumeRenderer.FirstHit;
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben (0, 4095)!" + exc;
			}
		}

		/// <summary>
		/// Acts only when the render thread is in the Running state. Clearing InUse lets the
		/// renderer finish, Join waits for it, and then the buttons, the progress bar and the flags
		/// are reset.
		/// </summary>
		private void btStopRender_Click(object sender, System.EventArgs e)
		{
			if (renderThread.ThreadState == ThreadState.Running) {
				try
				{
					volumeRenderer.InUse = false;
					// Join blocks the UI thread until the worker returns. The worker's BeginInvoke
					// calls only queue their work, so they do not wait on this thread.
					renderThread.Join();
					btStopRender.Enabled = false;
					btRender.Enabled = true;
					statusBarPanel2.Text = "Stopped Render Process!";
					progressBar1.Value = 0;
					progressBar1.Visible = false;
					volumeRenderer.InUse = false;
					renderTarget.InUse = false;
					threadStatus = false;
				}
				catch (ThreadAbortException exc2)
				{
					statusBarPanel2.Text = "Render Volume Thread: "+exc2.Message;
				}
			}
		}

		/// <summary>
		/// An integer from 0 to 4095 goes to volumeRenderer.FirstHit. Text out of range restores
		/// the renderer's current value.
		/// </summary>
		private void tbFirstHit_TextChanged_1(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbFirstHit,"set value for First Hit Intensity rendering");
			try
			{
				int tmp = Convert.ToInt32(tbFirstHit.Text.Trim());
				if( tmp >= 0 && tmp <= 4095)
				{
					// parameter is fine
					volumeRenderer.FirstHit = tmp;
				}
				else 
					// Parameter out of bounds
					tbFirstHit.Text = ""+volumeRenderer.FirstHit;
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben (0, 4095)!" + exc;
			}
		}

		/// <summary>
		/// Only sets the tooltip. tbCamera_Scroll reads Checked to decide whether to re-render
		/// while the slider moves.
		/// </summary>
		private void cbSliderRender_CheckedChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(cbSliderRender,"enable preview rendering with 3D-View slider");
		}

		#endregion
		
		#region Histogramm Handling

		/// <summary>
		/// On a left press, TPList.Exists looks up the transfer point under the cursor, with y
		/// flipped so 0 is the panel bottom. If no point is found, a new black point is prepared at
		/// that intensity and opacity but not added yet.
		/// </summary>
		private void panelHist_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (V.DatasetLoaded) {
				if (e.Button == MouseButtons.Left) {
					// find TransferPoint
					SelectedTP = V.TPList.Exists(e.X,panelHist.Height - e.Y);
					if (SelectedTP.Intensity ==  -1) {
						// create TransferPoint
						int op = (int)Math.Round((panelHist.Height - e.Y)*Config.scaleY);
						SelectedTP = new TransferPoint((int)Math.Round(e.X*Config.scaleX),Color.FromArgb(op,0,0,0));
					}
					// The press position is kept for MouseMove and MouseUp.
					mc.X = e.X;
					mc.Y = e.Y;
				}
			}
		}

		/// <summary>
		/// Always updates the tooltip with the intensity and the normalized height. While the left
		/// button is held, it moves SelectedTP: the previous entry is removed, a point is built at
		/// the clamped cursor position with its RGB and CustomColor kept and a new opacity, and
		/// then it is added and the histogram redrawn.
		/// </summary>
		private void panelHist_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (V.DatasetLoaded) {
				mc.X = e.X;
				mc.Y = e.Y;
				// Height as a fraction from 0 to 1. For example, y 32 in a 128-pixel panel gives
				// 0.75.
				float y = (float)(panelHist.Height - mc.Y) / panelHist.Height;
				Color c;
				int t, tp;
				t = (int)Math.Round(mc.X*Config.scaleX);

				if (e.Button == MouseButtons.Left) {
					// check mc.X and mc.Y
					if (mc.X < 1) mc.X = 1;
					if (mc.X > panelHist.Width) mc.X = panelHist.Width-1;
					if (mc.Y < 0) mc.Y = 0;
					if (mc.Y > panelHist.Height) mc.Y = panelHist.Height;
					
					// remove old TransferPoint
					if (!tpExists) {
						V.TPList.Remove(SelectedTP.Intensity);
						tpExists = false;
					}

					// create new TransferPoint
					tp = (int)Math.Round((panelHist.Height - mc.Y)*Config.scaleY);
					// Only alpha changes with height, so a custom color survives the drag.
					c = Color.FromArgb(tp,SelectedTP.Color.R,SelectedTP.Color.G,SelectedTP.Color.B);
					SelectedTP = new TransferPoint((int)Math.Round(mc.X*Config.scaleX),c,SelectedTP.CustomColor);
					
					// Add new TransferPoint to the List of TransferPoints
					tpExists = V.TPList.Add(SelectedTP);
					
					// Update Histogram
					PaintHistogram(false);
					DrawTransferFunction();
				}
				
				toolTip6.SetToolTip(panelHist, "(" + t + ", " + y + ")");
				panelColor.Refresh();
			}
		}

		/// <summary>
		/// A left release at an empty spot adds a black point at the converted intensity and
		/// opacity. On an existing point it enables Select Color, and enables Delete only for
		/// intensities strictly between 0 and 4095, so the endpoints cannot be deleted through that
		/// button. A right release removes the point under the cursor and refreshes only if one was
		/// removed.
		/// </summary>
		private void panelHist_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (V.DatasetLoaded) {
				TransferPoint tp;
				int x = (int)Math.Round(mc.X*Config.scaleX);
				int y = (int)Math.Round((panelHist.Height - mc.Y)*Config.scaleY);
				switch(e.Button) {
					case MouseButtons.Left:
						tp = V.TPList.Exists(mc.X,panelHist.Height - mc.Y);
						if (tp.Intensity == -1) 
						V.TPList.Add(new TransferPoint(x,Color.FromArgb(y,0,0,0)));
						else {
							this.bSelColor.Enabled = true;
							if (SelectedTP.Intensity > 0 && SelectedTP.Intensity < 4095)
							this.bDeleteTP.Enabled = true;
						}
						// The list records which point is selected by its intensity.
						V.TPList.SelectedTP = SelectedTP.Intensity;
						FullRefresh();
						break;
					case MouseButtons.Right:
						tp = V.TPList.Remove(mc.X,panelHist.Height - mc.Y);
						if (tp.Intensity != -1) {
							FullRefresh();
						}
						break;
				}
			}
		}

		/// <summary>
		/// Repaints the histogram with its overlays, the color bar and the slice after the transfer
		/// points change.
		/// </summary>
		private void FullRefresh() {
			panelHist.Refresh();
			panelColor.Refresh();
			PaintSlice();
		}
		
		#endregion
		
		#region Color Table handler

		/// <summary>
		/// The transfer point list paints its lookup table across the full color bar.
		/// </summary>
		private void PaintColorTable()
		{
			V.TPList.PaintLUT(dcColor, panelColor.Width, panelColor.Height);
		}

		/// <summary>
		/// doRefresh is passed straight to Histogram.Paint. The flag is cleared so later paints
		/// reuse the current histogram until the next resize.
		/// </summary>
		private void PaintHistogram(bool doRefresh)
		{
			V.Histogram.Paint(dcHist, panelHist.Width, panelHist.Height, doRefresh);
			RefreshHist = false;
		}

		/// <summary>
		/// Draws the transfer function curve over the histogram. It must run after PaintHistogram,
		/// or the histogram would cover it.
		/// </summary>
		private void DrawTransferFunction()
		{
			V.TPList.DrawTransferFunction(dcHist);
		}

		/// <summary>
		/// Applies the chosen RGB to the selected point while keeping its alpha, which holds the
		/// opacity. It marks the point as a custom color, stores it back in TPList under its
		/// intensity, then clears the selection and disables both point buttons. Cancelling, or
		/// having no selection, changes nothing.
		/// </summary>
		private void bSelColor_Click(object sender, System.EventArgs e)
		{
			DialogResult result = colorDialog1.ShowDialog();
			if (result == DialogResult.OK && SelectedTP.Intensity != -1) {
				Color c = colorDialog1.Color;
				SelectedTP.Color = Color.FromArgb(SelectedTP.Color.A,c.R,c.G,c.B);
				SelectedTP.CustomColor = true;
				V.TPList[SelectedTP.Intensity] = SelectedTP;
				FullRefresh();
				SelectedTP.Intensity = -1;
				bSelColor.Enabled = false;
				bDeleteTP.Enabled = false;
			}
		}

		/// <summary>
		/// Removes the selected point by its intensity, repaints, and clears the selection so the
		/// buttons cannot act on it again.
		/// </summary>
		private void bDeleteTP_Click(object sender, System.EventArgs e)
		{
			if (SelectedTP.Intensity != -1) {
				V.TPList.Remove(SelectedTP.Intensity);
				FullRefresh();
				SelectedTP.Intensity = -1;
				bDeleteTP.Enabled = false;
				bSelColor.Enabled = false;
			}
		}

		/// <summary>
		/// The color bar is redrawn from the transfer points on every paint.
		/// </summary>
		private void panelColor_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			PaintColorTable();
		}
		
		/// <summary>
		/// Draws only once data is loaded. The order is histogram, transfer function, then the blue
		/// min marker and the red max marker on top.
		/// </summary>
		private void panelHist_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (V.DatasetLoaded) {
				PaintHistogram(RefreshHist);
				DrawTransferFunction();
				float x1 = tbMin.Value * panelHist.Width / 4095;
				float x2 = tbMax.Value * panelHist.Width / 4095;
		
				dcHist.DrawLine(Pens.Blue, x1, 0, x1, panelHist.Height);
				dcHist.DrawLine(Pens.Red, x2, 0, x2, panelHist.Height);
			}
		}
		private void MainForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
		}
		
		#endregion
		#region Rendering handler
		
		/// <summary>
		/// Zoom mode: the slider covers 0 to 90 and starts at the current camera.FOV. Unchecking
		/// the slice radio buttons raises their handlers, which do nothing when unchecked.
		/// </summary>
		private void rbRad_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rbRad.Checked) {
				rbXY.Checked = rbXZ.Checked = rbYZ.Checked = false;
				tbCamera.Maximum = 90;
				tbCamera.TickFrequency = 5;
				tbCamera.Value = (int) camera.FOV;
				showPanel3D();
			}
		}

		/// <summary>
		/// Slider range 0 to 180, loaded from camera.Horizontal, which tbCamera_Scroll writes back
		/// while this button is checked.
		/// </summary>
		private void rbTheta_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rbTheta.Checked) {
				rbXY.Checked = rbXZ.Checked = rbYZ.Checked = false;
				tbCamera.Maximum = 180;
				tbCamera.Minimum = 0;
				tbCamera.TickFrequency = 9;
				tbCamera.Value = (int) camera.Horizontal;
				showPanel3D();
			}
		}

		/// <summary>
		/// Slider range 0 to 360, loaded from camera.Vertical.
		/// </summary>
		private void rbPhi_CheckedChanged(object sender, System.EventArgs e)
		{
			if (rbPhi.Checked) {
				rbXY.Checked = rbXZ.Checked = rbYZ.Checked = false;
				tbCamera.Maximum = 360;
				tbCamera.Minimum = 0;
				tbCamera.TickFrequency = 18;
				tbCamera.Value = (int) camera.Vertical;
				showPanel3D();
			}
		}
		
		/// <summary>
		/// Writes the slider value into the camera field chosen by the checked radio button. With
		/// preview on, it restarts the render each time the slider moves.
		/// </summary>
		private void tbCamera_Scroll(object sender, System.EventArgs e)
		{
			// update camera
			if (rbRad.Checked) {
				camera.FOV = tbCamera.Value;
			} else if (rbTheta.Checked) {
				camera.Horizontal = tbCamera.Value;
			} else if (rbPhi.Checked) {
				camera.Vertical = tbCamera.Value;
			}
			
			// update toolTip
			toolTip1.SetToolTip(tbCamera, tbCamera.Value.ToString());
			
			// if enabled user checkbox, then render with new values
			if (cbSliderRender.Checked) {
				if (rbRad.Checked || rbTheta.Checked || rbPhi.Checked) {
					// RenderVolume aborts its own thread as its last step, so a finished render
					// leaves the thread Aborted, and a new thread is simply started.
					if (renderThread.ThreadState == ThreadState.Aborted) {
						try {
							renderThread = new Thread(new ThreadStart(RenderVolume));
							renderThread.Name = "Render Volume Thread";
							renderThread.Start();
						}
						catch (ThreadStateException exc)
						{
							statusBarPanel2.Text = "Render Volume Thread (Aborted): "+exc.Message;
						}
					}
					else {
						// stop Thread, when sliding position within 3D View frame
						try {
							// A render still in progress is asked to stop and is joined before a
							// new one starts. This keeps at most one worker using the shared
							// renderer and target.
							volumeRenderer.InUse = false;
							renderThread.Join();
							try {
								renderThread = new Thread(new ThreadStart(RenderVolume));
								renderThread.Start();
							}
							catch (ThreadStateException exc1)
							{
								statusBarPanel2.Text = "Render Volume Thread: "+exc1.Message;
							}
						}
						catch (ThreadAbortException exc2)
						{
							statusBarPanel2.Text = "Render Volume Thread: "+exc2.Message;
							volumeRenderer.InUse = false;
							renderTarget.InUse = false;
							threadStatus = false;
							btRender.Enabled = true;
							btStopRender.Enabled = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// MultiThreading function for volume rendering process
		/// </summary>
		private void RenderVolume()
		{
			// Runs on the worker thread, so control changes are queued to the UI thread and not
			// made here.
			threadStatus = true;
			// controls are touched on the UI thread only; BeginInvoke, as Stop joins this thread
			BeginInvoke((MethodInvoker) delegate {
			btRender.Enabled = false;
			btStopRender.Enabled = true;
			});

			// The size is read at render start, so size changes made since the last render take
			// effect.
			renderTarget.SetResolution(iResolutionWidth,iResolutionHeight);
			BeginInvoke((MethodInvoker) delegate { statusBarPanel2.Text = "Start Render Process!"; });
			// Render receives the progress bar and returns false on failure. On success the slice
			// radio buttons are cleared and the 3D panel is shown and repainted.
			if (volumeRenderer.Render(progressBar1)) {
				BeginInvoke((MethodInvoker) delegate {
				rbXY.Checked = rbYZ.Checked = rbXZ.Checked = false;
				panelDraw.Hide();
				panel3D.Show();
				panel3D.Refresh();
				});
			} else {
				BeginInvoke((MethodInvoker) delegate { statusBarPanel2.Text = "Error in Render Process!"; });
			}
			// The buttons are restored whether or not the render succeeded.
			BeginInvoke((MethodInvoker) delegate {
			btStopRender.Enabled = false;
			btRender.Enabled = true;
			});
			// The worker aborts itself. The ThreadAbortException is caught to reset threadStatus
			// and post status text, and the thread then ends in the Aborted state that
			// btRender_Click and tbCamera_Scroll check. The second status assignment replaces the
			// first, so the bar ends up showing resolution and camera position.
			if (renderThread.ThreadState == ThreadState.Running) {
				try
				{
					renderThread.Abort();
					renderThread.Join();	
				}
				catch (ThreadAbortException exc2)
				{
					threadStatus = false;
					BeginInvoke((MethodInvoker) delegate {
					statusBarPanel2.Text = "Active Render Volume Thread: "+exc2.Message;
					statusBarPanel2.Text = "Volume Resolution (w,h): ("+renderTarget.Width+", "+renderTarget.Height +
						") Viewing Position "+camera.Position.ToString();
					});
				}
			}
		}

		/// <summary>
		/// After a finished render, which leaves the thread Aborted, a new named thread starts.
		/// Otherwise the current render is stopped through InUse and Join before a new one starts.
		/// </summary>
		private void btRender_Click(object sender, System.EventArgs e)
		{
			if (renderThread.ThreadState == ThreadState.Aborted) {
				try {
					renderThread = new Thread(new ThreadStart(RenderVolume));
					renderThread.Name = "Render Volume Thread";
					renderThread.Start();
				}
				catch (ThreadStateException exc)
				{
					statusBarPanel2.Text = "Render Volume Thread (Aborted): "+exc.Message;
				}
			}
			else {
				// stop Thread, when running
				try {
					volumeRenderer.InUse = false;
					renderThread.Join();
					try {
						renderThread = new Thread(new ThreadStart(RenderVolume));
						renderThread.Start();
					}
					catch (ThreadStateException exc1)
					{
						statusBarPanel2.Text = "Render Volume Thread: "+exc1.Message;
					}
				}
				catch (ThreadAbortException exc2)
				{
					statusBarPanel2.Text = "Render Volume Thread: "+exc2.Message;
				}
			}
		}
		
		/// <summary>
		/// Resolution presets set both fields and the NUD controls. Setting the NUD values raises
		/// ValueChanged, which writes the same numbers again.
		/// </summary>
		private void menuItem8_Click(object sender, System.EventArgs e)
		{
			iResolutionWidth = 64;
			iResolutionHeight = 64;
			this.NUDWidth.Value = new decimal(64);
			this.NUDHeight.Value = new decimal(64);
		}

		private void menuItem9_Click(object sender, System.EventArgs e)
		{
			iResolutionWidth = 128;
			iResolutionHeight = 128;
			this.NUDWidth.Value = new decimal(128);
			this.NUDHeight.Value = new decimal(128);
		}

		private void menuItem10_Click(object sender, System.EventArgs e)
		{
			iResolutionWidth = 256;
			iResolutionHeight = 256;
			this.NUDWidth.Value = new decimal(256);
			this.NUDHeight.Value = new decimal(256);
		}
		
		private void menuItem12_Click(object sender, System.EventArgs e)
		{
			iResolutionWidth = 512;
			iResolutionHeight = 512;
			this.NUDWidth.Value = new decimal(512);
			this.NUDHeight.Value = new decimal(512);
		}
		
		#endregion
		#region Rendering options handler

		/// <summary>
		/// Resets the transfer point list and repaints the histogram and the color bar. The slice
		/// is not repainted here.
		/// </summary>
		private void bClear_Click(object sender, System.EventArgs e)
		{
			V.TPList.Reset();
			this.panelHist.Refresh();
			this.panelColor.Refresh();
		}

		/// <summary>
		/// Offers only .jpg names and hands the chosen path to renderTarget.SaveTarget. The shared
		/// save dialog's filter is cleared afterwards.
		/// </summary>
		private void menuItem13_Click(object sender, System.EventArgs e)
		{
			this.saveFileDialog1.Filter = "Save Rendered Image (*.jpg)|*.jpg";
			this.saveFileDialog1.FileName = "";
			if (this.saveFileDialog1.ShowDialog() == DialogResult.OK)
			{
				// Save rendered image as JPEG file
				renderTarget.SaveTarget(saveFileDialog1.FileName);
			}
			this.saveFileDialog1.Filter = "";
		}

		/// <summary>
		/// Reuses the open dialog with the .tpl filter, then repaints every view that shows the
		/// loaded points.
		/// </summary>
		private void miLoad_Points_Click(object sender, System.EventArgs e)
		{
			this.openFileDialog1.Filter = "TransferPointList (*.tpl)|*.tpl";
			this.openFileDialog1.FileName = "";
			if (this.openFileDialog1.ShowDialog() == DialogResult.OK) {
				V.LoadTransferPointList(openFileDialog1.FileName);
				FullRefresh();
			}
			this.openFileDialog1.Filter = "";
		}

		/// <summary>
		/// Writes the current transfer point list to the chosen .tpl file.
		/// </summary>
		private void miSave_Points_Click(object sender, System.EventArgs e)
		{
			this.saveFileDialog1.Filter = "TransferPointList (*.tpl)|*.tpl";
			this.saveFileDialog1.FileName = "";
			if (this.saveFileDialog1.ShowDialog() == DialogResult.OK) {
				V.SaveTransferPointList(saveFileDialog1.FileName);
			}
			this.saveFileDialog1.Filter = "";
		}
		private void mIPerspective_Click(object sender, System.EventArgs e)
		{
			// Perspective = 0, Orthogonal = 1
			volumeRenderer.Viewing = 0;
			mIPerspective.Checked = true;
			mIOrthogonal.Checked = false;
		}

		private void mIOrthogonal_Click(object sender, System.EventArgs e)
		{
			volumeRenderer.Viewing = 1;
			mIPerspective.Checked = false;
			mIOrthogonal.Checked = true;
		}
		
		/// <summary>
		/// InterpolationType 0 selects nearest neighbour and 1 selects trilinear. The two menu
		/// items are kept mutually exclusive.
		/// </summary>
		private void mINearestNeighbour_Click(object sender, System.EventArgs e)
		{
			this.mINearestNeighbour.Checked = true;
			this.mITrilinear.Checked = false;
			volumeRenderer.InterpolationType = 0;
		}
		
		private void mITrilinear_Click(object sender, System.EventArgs e)
		{
			this.mINearestNeighbour.Checked = false;
			this.mITrilinear.Checked = true;
			volumeRenderer.InterpolationType = 1;
		}
		
		/// <summary>
		/// RenderType codes: 0 first hit, 1 front to back, 2 back to front, 3 maximum, 4 average.
		/// Each of the five handlers checks its own item and unchecks the other four.
		/// </summary>
		private void mIFirstHit_Click(object sender, System.EventArgs e)
		{
			volumeRenderer.RenderType = 0;
			this.mIFirstHit.Checked = true;
			this.mIF2B.Checked = false;
			this.mIB2F.Checked = false;
			this.mIMIP.Checked = false;
			this.mIAverage.Checked = false;
		}

		private void mIF2B_Click(object sender, System.EventArgs e)
		{
			volumeRenderer.RenderType = 1;
			this.mIFirstHit.Checked = false;
			this.mIF2B.Checked = true;
			this.mIB2F.Checked = false;
			this.mIMIP.Checked = false;
			this.mIAverage.Checked = false;
		}

		private void mIB2F_Click(object sender, System.EventArgs e)
		{
			volumeRenderer.RenderType = 2;
			this.mIFirstHit.Checked = false;
			this.mIF2B.Checked = false;
			this.mIB2F.Checked = true;
			this.mIMIP.Checked = false;
			this.mIAverage.Checked = false;
		}

		private void mIMIP_Click(object sender, System.EventArgs e)
		{
			volumeRenderer.RenderType = 3;
			this.mIFirstHit.Checked = false;
			this.mIF2B.Checked = false;
			this.mIB2F.Checked = false;
			this.mIMIP.Checked = true;
			this.mIAverage.Checked = false;
		}

		private void mIAverage_Click(object sender, System.EventArgs e)
		{
			volumeRenderer.RenderType = 4;
			this.mIFirstHit.Checked = false;
			this.mIF2B.Checked = false;
			this.mIB2F.Checked = false;
			this.mIMIP.Checked = false;
			this.mIAverage.Checked = true;
		}

		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			iResolutionWidth = 1024;
			iResolutionHeight = 1024;
			this.NUDWidth.Value = new decimal(1024);
			this.NUDHeight.Value = new decimal(1024);
		}

		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			iResolutionWidth = 768;
			iResolutionHeight = 768;
			this.NUDWidth.Value = new decimal(768);
			this.NUDHeight.Value = new decimal(768);
		}

		/// <summary>
		/// Typing or using the arrows lands here, within the designer range of 0 to 2048.
		/// </summary>
		private void NUDHeight_ValueChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(NUDHeight,"set height resolution value");
			iResolutionHeight = (int) this.NUDHeight.Value;
		}

		private void NUDWidth_ValueChanged(object sender, EventArgs e)
		{
			toolTip7.SetToolTip(NUDWidth,"set width resolution value");
			iResolutionWidth = (int) this.NUDWidth.Value;
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
			iResolutionWidth = 384;
			iResolutionHeight = 384;
			this.NUDWidth.Value = new decimal(384);
			this.NUDHeight.Value = new decimal(384);
		}
		
		/// <summary>
		/// The shading items form a toggle group. Clicking an unchecked item checks it alone, turns
		/// the light on and sets ShadingType: Phong 1, Phong-Blinn 0, ambient-diffuse 2,
		/// Phong-Levoy 3. Clicking the checked item unchecks it and turns the light off, leaving
		/// ShadingType as it was.
		/// </summary>
		private void mIPhong_Click(object sender, System.EventArgs e)
		{
			if (!(this.mIPhong.Checked)) {
				this.mIPhong.Checked = true;
				this.mIPhongBlinn.Checked = false;
				this.mIAmbientDiffuse.Checked = false;
				this.mIPhongLevoy.Checked = false;
				this.light.Use = true;
				this.volumeRenderer.ShadingType = 1;

			} else {
				this.mIPhong.Checked = false;
				this.light.Use = false;
			}
		}
		
		/// <summary>
		/// Toggles region boundary classification in the renderer together with the check mark.
		/// </summary>
		private void mIRegion_Click(object sender, System.EventArgs e)
		{
			if (!(this.mIRegion.Checked)) {
				this.mIRegion.Checked = true;
				this.volumeRenderer.UseRegion = true;
			} else {
				this.mIRegion.Checked = false;
				volumeRenderer.UseRegion = false;
			}
		}

		/// <summary>
		/// Only changes the mode. The slice is redrawn in it at the next PaintSlice, for example
		/// when the slider moves.
		/// </summary>
		private void mIIntensitySlice_Click(object sender, System.EventArgs e)
		{
			sliceType = 0;
			mIIntensitySlice.Checked = true;
			mIGradientSlice.Checked = false;
			mISliceIntensityWithOpacity.Checked = false;
		}

		private void mIGradientSlice_Click(object sender, System.EventArgs e)
		{
			sliceType = 1;
			mIIntensitySlice.Checked = false;
			mIGradientSlice.Checked = true;
			mISliceIntensityWithOpacity.Checked = false;
		}

		private void mISliceIntensityWithOpacity_Click(object sender, System.EventArgs e)
		{
			sliceType = 2;
			mIIntensitySlice.Checked = false;
			mIGradientSlice.Checked = false;
			mISliceIntensityWithOpacity.Checked = true;
		}

		private void mIPhongBlinn_Click(object sender, System.EventArgs e)
		{
			if (!(this.mIPhongBlinn.Checked)) {
				this.mIPhong.Checked = false;
				this.mIPhongBlinn.Checked = true;
				this.mIAmbientDiffuse.Checked = false;
				this.mIPhongLevoy.Checked = false;
				this.light.Use = true;
				this.volumeRenderer.ShadingType = 0;
			} else {
				this.mIPhongBlinn.Checked = false;
				this.light.Use = false;
			}
		}
		
		private void mIAmbientDiffuse_Click(object sender, System.EventArgs e)
		{
			if (!(this.mIAmbientDiffuse.Checked)) {
				this.mIPhong.Checked = false;
				this.mIPhongBlinn.Checked = false;
				this.mIAmbientDiffuse.Checked = true;
				this.mIPhongLevoy.Checked = false;
				this.light.Use = true;
				this.volumeRenderer.ShadingType = 2;
			} else {
				this.mIAmbientDiffuse.Checked = false;
				this.light.Use = false;
			}
		}
		
		private void mIPhongLevoy_Click(object sender, System.EventArgs e)
		{
			if (!(this.mIPhongLevoy.Checked)) {
				this.mIPhong.Checked = false;
				this.mIPhongBlinn.Checked = false;
				this.mIAmbientDiffuse.Checked = false;
				this.mIPhongLevoy.Checked = true;
				this.light.Use = true;
				this.volumeRenderer.ShadingType = 3;
			} else {
				this.mIPhongLevoy.Checked = false;
				this.light.Use = false;
			}
		}

		/// <summary>
		/// Toggles the check that panel3D_Paint reads. The 3D panel is not repainted here.
		/// </summary>
		private void mIUnscaled_Click(object sender, System.EventArgs e)
		{
			if (!(this.mIUnscaled.Checked)) {
				this.mIUnscaled.Checked = true;
			} else {
				this.mIUnscaled.Checked = false;
			}
		}
		
		/// <summary>
		/// Mirrors the check box into volumeRenderer.DepthCueing.
		/// </summary>
		private void cbDepthCueing_CheckedChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(cbDepthCueing,"enable depth cueing");	
			if (cbDepthCueing.Checked) {
				volumeRenderer.DepthCueing = true;
			} else {
				volumeRenderer.DepthCueing = false;
			}
		}

		/// <summary>
		/// A value within 0 to 1 goes to Depth_Factor1. Text out of range restores the renderer's
		/// current value.
		/// </summary>
		private void tbDepthFactor1_TextChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbDepthFactor1,"constant factor for depth cueing");			
			try
			{
				float tmp = (float)Convert.ToDouble(tbDepthFactor1.Text.Trim());
				if( tmp >= 0f && tmp <= 1f)
				{
					// parameter is fine
					volumeRenderer.Depth_Factor1 = tmp;
				}
				else 
					// Parameter out of bounds
					tbDepthFactor1.Text = ""+volumeRenderer.Depth_Factor1;
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben (0,1)!" + exc;
			}
		}
		
		/// <summary>
		/// Same rule as the first factor, applied to Depth_Factor2.
		/// </summary>
		private void tbDepthFactor2_TextChanged(object sender, System.EventArgs e)
		{
			toolTip7.SetToolTip(tbDepthFactor2,"linear factor for depth cueing");
			try
			{
				float tmp = (float)Convert.ToDouble(tbDepthFactor2.Text.Trim());
				if( tmp >= 0f && tmp <= 1f)
				{
					// parameter is fine
					volumeRenderer.Depth_Factor2 = tmp;
				}
				else 
					// Parameter out of bounds
					tbDepthFactor2.Text = ""+volumeRenderer.Depth_Factor2;
			}
			catch(FormatException exc)
			{
				// no valid value
				statusBarPanel1.Text = "Sie haben keinen gültigen Wert eingegeben (0,1)!" + exc;
			}
		}

		/// <summary>
		/// Toggles whether the renderer uses opacity from the transfer function, together with the
		/// check mark.
		/// </summary>
		private void mIOpacityFromTransferFunction_Click(object sender, System.EventArgs e)
		{
			if (!(this.mIOpacityFromTransferFunction.Checked)) {
				this.mIOpacityFromTransferFunction.Checked = true;
				volumeRenderer.WithOpacity = true;
			} else {
				this.mIOpacityFromTransferFunction.Checked = false;
				volumeRenderer.WithOpacity = false;
			}
		}

		#endregion
	}
}
