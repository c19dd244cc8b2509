using System; 
using System.Drawing; 

namespace BridaNo 
{ 
	/// <summary>
	/// RenderTarget wird für die Ausgabe des gerenderten Bildes verwendet
	/// </summary>
	public class RenderTarget : System.ICloneable
	{ 
  
		#region Variables

		private Bitmap renderTarget; 
		private int resolutionWidth; 
		private int resolutionHeight; 
		private float aspectRatio; 
		private Color backColor;
		private bool inUse;
		  
		#endregion

		#region Konstruktor

		/// <summary>
		/// sets the target resolution for the image the renderer produces
		/// </summary>
		/// <param name="resW">target resolution in X direction</param>
		/// <param name="resH">target resolution in Y direction</param>
		public RenderTarget(int resW, int resH) { 
			resolutionWidth = resW; 
			resolutionHeight = resH; 
			// The cast comes before the division so the ratio keeps its fraction: 640 by 480 gives
			// 1.3333 instead of the integer 1. A height of zero gives infinity here, but the
			// Bitmap constructor below then throws for a zero size.
			aspectRatio = (float)resW / resH; 
			backColor = Color.Black;
			// BackgroundColor is only stored; this bitmap is not filled with it.
			renderTarget = new Bitmap(resW, resH);
			inUse = false;
		} 

		#endregion

		#region Properties
  
		/// <summary>
		/// sets if the target is being used at the moment
		/// </summary>
		public bool InUse
		{
			get { return inUse; }
			set { inUse = value; }
		}
		
		/// <summary>
		/// contains the rendered image itself (Bitmap)
		/// </summary>
		public Bitmap Target
		{
			get { return renderTarget; }
		}
		 
		/// <summary>
		/// the aspect ratio of the image being rendered
		/// </summary>
		public float AspectRatio { 
			get { return aspectRatio; } 
		} 
 
		/// <summary>
		/// this is the desired color for the background
		/// </summary>
		public Color BackgroundColor { 
			get { return backColor; } 
			set { backColor = value; } 
		} 
   
		/// <summary>
		/// the target's width, which is a bit confusing because
		/// the resolutin is what counts, but I needed the format-shortcut 
		/// back when I made the renderer
		/// </summary>
		public int Width { 
			get { return resolutionWidth; } 
		} 
    
		/// <summary>
		/// the target's height
		/// </summary>
		public int Height { 
			get { return resolutionHeight; } 
		}

		#endregion

		#region Methoden

		/// <summary>
		/// sets the target's resolution
		/// </summary>
		/// <param name="resW">target resolution in X direction</param>
		/// <param name="resH">target resolution in Y direction</param>
		public void SetResolution(int resW, int resH) { 
			// The size fields and AspectRatio are set before the new bitmap is created. If that
			// constructor throws, they already describe the new size while Target still holds the
			// old image.
			resolutionWidth = resW; 
			resolutionHeight = resH; 
			aspectRatio = (float)resW / resH; 
			// The previous image contents are dropped, while BackgroundColor and InUse keep their
			// values.
			renderTarget = new Bitmap(resW, resH);
		} 

		/// <summary>
		/// draws the image on a given graphical renderArea
		/// </summary>
		/// <param name="g">renderArea for the rendered image</param>
		public void DrawTarget(Graphics g) 
		{ 
			// Draws at the origin at the bitmap's own pixel size, so nothing is scaled.
			g.DrawImage(Target, 0, 0, renderTarget.Width, renderTarget.Height);
		}

		/// <summary>
		/// draws the image on a given graphical renderArea
		/// </summary>
		/// <param name="g">renderArea for the rendered image</param>
		/// <param name="posx">position X where the image should be drawn</param>
		/// <param name="posy">position Y where the image should be drawn</param>
		/// <param name="width">width the image should have</param>
		/// <param name="height">height the image should have</param>
		public void DrawTarget(Graphics g, int posx, int posy, int width, int height) 
		{ 
			g.DrawImage(Target, posx, posy, width, height);
		}

		/// <summary>
		/// sets the color of the current pixel
		/// </summary>
		public void SetPixel(int x, int y, Color color)
		{
			// Bitmap.SetPixel throws for coordinates outside 0..Width-1 and 0..Height-1.
			renderTarget.SetPixel(x, y, color);
		}

		/// <summary>
		/// this saves the rendered image as a .jpg file
		/// </summary>
		/// <param name="filename">name to store the image</param>
		public void SaveTarget(string filename) 
		{
			// Always written as JPEG, whatever extension filename has.
			renderTarget.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
		}

		public object Clone()
		{
			RenderTarget clone = (RenderTarget) MemberwiseClone();
			// MemberwiseClone would leave both objects sharing one Bitmap. Copying it keeps
			// SetPixel on the clone from changing this image, while InUse and BackgroundColor are
			// copied as they are.
			clone.renderTarget = (Bitmap) renderTarget.Clone();
			return clone;
		}
		#endregion
 } 

}
