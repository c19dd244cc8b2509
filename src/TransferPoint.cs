using System;
using System.Drawing;

namespace BridaNo
{
	/// <summary>
	/// Diese Klasse definiert einen einzelnen Transfer-Punkt.
	/// Dieser verfügt über die Instanz-Variablen Intensity, Color und CustomColor.
	/// </summary>
	/// <remarks>
	/// Zu beachten ist, dass die Opazität im Alpha-Wert der Color-Instanz-Variable enthalten ist!
	/// </remarks>
	[Serializable]
	public class TransferPoint
	{
		#region Variables

		private Color _Color;
		private int _Intensity;
		private bool _CustomColor;

		#endregion

		#region Konstruktor

		public TransferPoint() : this(0, Color.Black)
		{
		}

		public TransferPoint(int ti, Color tc) : this(ti, tc, false)
		{
		}    

		public TransferPoint(int ti, Color tc, bool cc)
		{
			_Intensity = ti;
			_Color = tc;
			_CustomColor = cc;
		}
        
		/// <summary>
		/// Copies all three fields. Color is a struct, so the copy shares no state with tp.
		/// </summary>
		public TransferPoint(TransferPoint tp)
		{
			_Intensity = tp.Intensity;
			_Color = tp.Color;
			_CustomColor = tp.CustomColor;
		}

		#endregion

		#region Properties

		public int Intensity 
		{ 
			get { return _Intensity; }
			set { _Intensity = value; }
		}

		public Color Color 
		{
			get	{ return _Color; }
			set	{ _Color = value; }
		}

		public bool CustomColor
		{
			get	{ return _CustomColor;	}
			set	{ _CustomColor = value; }
		}

		#endregion

		#region Methoden
 
		/// <summary>
		/// Selected points are always red. Unselected points show their own color only when
		/// CustomColor is set, otherwise gray.
		/// </summary>
		public void Paint(Graphics dc, bool IsSelected)
		{
			if (!IsSelected)
			{
				if (_CustomColor)
					PaintTP(dc, Color.Black, _Color);
				else
					PaintTP(dc, Color.Black, Color.Gray);
			}
			else
				PaintTP(dc, Color.Red, Color.Red);
		}

		/// <summary>
		/// this method paints the transfer points in the transfer
		/// preview area
		/// </summary>
		/// <param name="dc">paintarea</param>
		/// <param name="BorderColor">border color to be drawn</param>
		/// <param name="FillColor">fill color of the rectangle to be draws</param>
		private void	PaintTP(Graphics dc, Color BorderColor, Color FillColor)
		{
			// Screen y is inverted against opacity: alpha 255 draws at y = 0 (top), alpha 0 at 255
			// / Config.scaleY. CalcPoints uses the same mapping, so markers sit on the curve.
			int x = (int) Math.Round(_Intensity / Config.scaleX);
			// Opazitäts-Wert in Invert-Y-Koordinate umrechnen
			int y = (int) Math.Round((255 - _Color.A) / Config.scaleY);
			// The 4x4 fill is inset one pixel inside the 5x5 outline, so filling after the border
			// leaves the border visible.
			using (Pen pen = new Pen(BorderColor))
				dc.DrawRectangle(pen, x-3, y-3, 5, 5);
			using (SolidBrush brush = new SolidBrush(FillColor))
				dc.FillRectangle(brush, x-2, y-2, 4, 4);
		}

		#endregion
	}
}
