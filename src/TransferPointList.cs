using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;

namespace BridaNo
{
	/// <summary>
	/// Diese Klasse enthält ein SortedList-Objekt, das die
	/// einzelnen Transfer-Punkte aufnimmt bzw. bereitstellt.
	/// Im Konstruktor wird die TF-Liste bei (0, Schwarz 
	/// Opazität= 0) und (4095, Weiß, Opazität= 255) initialisiert.
	/// </summary>
	[Serializable]
	public partial class TransferPointList
	{
		#region Variables
		
		/// <summary>
		/// Keys are the boxed int intensities, kept in ascending order. Colors, Positions,
		/// Intensities and CalcPoints all rely on list index order being intensity order.
		/// </summary>
		private SortedList _TransferPoints;
		private ushort _MaxIntensity;
		/// <summary>
		/// Not serialized, so after deserialization this is 0, the intensity of the lower end
		/// point.
		/// </summary>
		[NonSerialized] private int _SelectedTP;
		/// <summary>
		/// One entry per intensity 0.._MaxIntensity (4096 entries), indexed directly by intensity.
		/// </summary>
		private Color[] lut;

		#endregion

		#region Konstruktor

		/// <summary>
		/// Der Konstruktor initialisiert die TF-Liste
		/// bei (0, Schwarz, Opazität= 0) und (4095, Weiß,
		/// Opazität= 255.
		/// </summary>
		public TransferPointList()
		{
			initialize();
		}

		#endregion

		#region Properties 

		/// <summary>
		/// The getter returns the stored object itself, or null for an unknown intensity. The
		/// setter takes the key from value.Intensity, not from the index. It replaces only an
		/// existing point, with a copy, and always recalculates colors.
		/// </summary>
		public TransferPoint this[int intensity]
		{
			get	{ return (TransferPoint) _TransferPoints[intensity]; }
			set	{
					if (_TransferPoints.ContainsKey(value.Intensity))
						_TransferPoints[value.Intensity] = new TransferPoint(value);

                    RecalculateColors();
			}
		}

		public Color[] Colors
		{ 
			get
			{
				Color[] rc = new Color[_TransferPoints.Count];
				for (int i = 0; i < rc.Length; i++)
					rc[i] = ((TransferPoint) _TransferPoints.GetByIndex(i)).Color;
				return rc;
			}
		}

		/// <summary>
		/// Keys are normalized by _MaxIntensity: 0 -&gt; 0, 2048 -&gt; about 0.5001, 4095 -&gt; 1.
		/// PaintLUT's ColorBlend relies on the first position being 0 and the last being 1.
		/// </summary>
		public float[] Positions
		{ 
			get
			{
				float[] rc = new float[_TransferPoints.Count];
				for (int i = 0; i < rc.Length; i++)					
					rc[i] = Convert.ToSingle(_TransferPoints.GetKey(i)) / _MaxIntensity;
				return rc;
			} 
		}

		/// <summary>
		/// Convert.ToUInt16 throws OverflowException for a key below 0 or above 65535.
		/// </summary>
		public int[] Intensities
		{ 
			get
			{
				int[] rc = new int[_TransferPoints.Count];
				for (int i = 0; i < rc.Length; i++)					
					rc[i] = Convert.ToUInt16(_TransferPoints.GetKey(i));
				return rc;
			} 
		}

		/// <summary>
		/// Get/Set-Property für den ausgewählten Transfer-Punkt.
		/// </summary>
		public int SelectedTP
		{
			get { return _SelectedTP; }
			set	{ _SelectedTP = value; }
		}

		#endregion
		
		#region Methoden 

		/// <summary>
		/// Diese Methode fügt der SortedList einen neuen 
		/// Transfer-Punkt hinzu.
		/// </summary>
		/// <param name="tp">neuer Transfer-Punkt</param>
		/// <returns>true wenn die Intensitäts-Stufe des Transfer-Punktes
		/// bereits in der SortedList vorhanden ist, ansonsten false</returns>
		public bool Add(TransferPoint tp)
		{
			// Returns true when the intensity is already taken and nothing is added; returns false
			// after a successful add.
			if (!_TransferPoints.ContainsKey(tp.Intensity))
			{
				// A point without its own color takes the RGB the current LUT has at its
				// intensity, keeping its alpha, so the ramp does not shift. This writes into the
				// caller's tp. The intensity must be within 0.._MaxIntensity to index lut.
				if(!tp.CustomColor)
				{ 
					Color c = lut[tp.Intensity];
					tp.Color = Color.FromArgb(tp.Color.A, c.R,c.G,c.B);
				}
				// Stores a copy, so later changes to the caller's tp do not reach the list.
				_TransferPoints.Add(tp.Intensity, new TransferPoint(tp));
				RecalculateColors();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Die Methode Reset setzt die SortedList wieder zurück.
		/// Egal was immer hinzugefügt wurde, man erhält wieder eine TF-Liste
		/// bei (0, Schwarz = 0, Opazität= 0) und (4095, Weiß, Opazität= 255.
		/// </summary>
		public void Reset()
		{
			initialize();
		}

		/// <summary>
		/// Diese Methode überprüft, ob sich im Umkreis der übergebenen Stelle
		/// ein Transfer-Punkt befindet, dessen Opazität mit der übergebenen
		/// überlappt. In diesem Fall wird dieser Transfer-Punkt zurückgegeben.
		/// Wird kein passender Transfer-Punkt gefunden, dann wird ein Objekt mit 
		/// Intensity=-1 zurückgegeben, was bedeutet, dass 
		/// an der übergebene Stelle nichts gefunden wurde.
		/// </summary>
		/// <returns>Der gefundene Transfer-Punkt, bzw. -1, falls dieser Punkt nicht
		/// existiert.</returns>
		public TransferPoint Exists(int Intensity, int Opacity)
		{
			// Screen coordinates are turned back into intensity and opacity by multiplying with
			// the scale factors. The tolerance is 2 pixels on each side; with scaleX = 16 that is
			// 32 intensity steps.
			int I = (int) Math.Round(Intensity * Config.scaleX);
			int A = (int) Math.Round(Opacity * Config.scaleY);

			int rangeX = (int) Math.Round(2 * Config.scaleX);
			int rangeY = (int) Math.Round(2 * Config.scaleY);

			// Scans upward from the low end of the window and returns the first hit. The lowest
			// matching intensity wins, not the nearest one.
			for (int i=-rangeX; i <= rangeX; i++) 
			{
				int tmpI = I + i;
						
				if (_TransferPoints.ContainsKey(tmpI))
				{
					// A copy is returned, so changing it does not alter the list.
					TransferPoint tp = new TransferPoint(
						(TransferPoint) _TransferPoints[tmpI]);
					if (tp.Color.A >= (A - rangeY))
					{
						if (tp.Color.A <= (A + rangeY))
							return tp;
					}
				}
			}

			// Intensity -1 means nothing was found; callers test for it.
			return new TransferPoint(-1, Color.Black);
		}

		/// <summary>
		/// Diese Methode löscht einen Transfer-Punkt, sofern angegeben nach
		/// Prüfung des Opazitäts-Wertes. Die rgb-Farbwerte werden die nachfolgend 
		/// aktualisiert.
		/// </summary>
		/// <param name="Intensity">Transfer-Punkt</param>
		/// <param name="Opacity">Opazität</param>
		/// <returns>gelöschten Transfer-Punkt</returns>
		public TransferPoint Remove(int Intensity, int Opacity)
		{
			// Rejects positions at or below 2, and positions whose scaled search window reaches
			// _MaxIntensity. With scaleX = 16, Intensity*16 + 32 >= 4095 rejects Intensity 254 and
			// above.
			if (Intensity <= 2 || Math.Round(Intensity * Config.scaleX) + Math.Round(2 * Config.scaleX) >= _MaxIntensity) 
				return	new TransferPoint(-1, Color.Black);								

			TransferPoint tp = Exists(Intensity, Opacity);
			if (tp.Intensity != -1)
				Remove(tp.Intensity);

			return tp;							
		}
		
		/// <summary>
		/// Diese Methode löscht einen Transfer-Punkt von der SortedList.
		/// Die rgb-Farbwerte werden die nachfolgend aktualisiert.
		/// </summary>
		/// <param name="Intensity">Transfer-Punkt</param>
		public void Remove(int Intensity)
		{
			// No guard here. SortedList.Remove does nothing for a key that is absent.
			_TransferPoints.Remove(Intensity);
			RecalculateColors();
		}

		/// <summary>
		/// Diese Methode zeichnet die Transferfunktion.
		/// </summary>
		/// <param name="dcTF">Malfläche</param>
		public void DrawTransferFunction(Graphics dcTF)
		{
			// DrawLines needs at least two points, which the two initial end points provide.
			Point[] pt = CalcPoints();
			dcTF.DrawLines(Pens.Green, pt);
			
			DrawTransferPoints(dcTF);
		}

		/// <summary>
		/// Diese Methode berechnet die Punkte der Transferfunktion
		/// in Koordinaten der Malfläche (wie TransferPoint.PaintTP).
		/// </summary>
		private Point[] CalcPoints()
		{
			Point[] pt = new Point[_TransferPoints.Count];
			for (int i = 0; i < pt.Length; i++)
			{
				TransferPoint tp = (TransferPoint) _TransferPoints.GetByIndex(i);
				pt[i] = new Point((int) Math.Round(tp.Intensity / Config.scaleX),
					(int) Math.Round((255 - tp.Color.A) / Config.scaleY));
			}
			return pt;
		}

		/// <summary>
		/// Diese Methode zeichnet die vorhandenen Transfer-Punkte.
		/// </summary>
		/// <param name="dcTF">Malfläche</param>
		private void DrawTransferPoints(Graphics dcTF)
		{
			for (int i = 0; i < _TransferPoints.Count; i++) 
			{
				TransferPoint pt = (TransferPoint) _TransferPoints.GetByIndex(i);
				// Selection is matched by intensity value, not by list index.
				pt.Paint(dcTF, pt.Intensity == _SelectedTP);
			}
		}

		/// <summary>
		/// Diese Methode berechnet die rgb-Farben in der TF-Liste,
		/// wenn etwas in der Liste verändert wird.
		/// </summary>
		private void RecalculateColors()
		{
			// Custom-colored points are anchors. Points between two consecutive anchors get their
			// RGB interpolated linearly by intensity, and their alpha is kept. Example, anchors 0
			// black and 4095 white: the point at 1000 gets r = round(1000 * 255 / 4095) = 62.
			int[] customColors = new int[_TransferPoints.Count];
			int numColors = 0;

			// merkt sich alle i-Werte in der Liste, wo CustomColor = true ist
			// auch der Punkt bei (0, Schwarz=(0,0,0,0))
			for (int i = 0; i < _TransferPoints.Count; i++) 
			{
				TransferPoint p = new TransferPoint(
					(TransferPoint) _TransferPoints.GetByIndex(i));
				if (p.CustomColor)
					customColors[numColors++] = p.Intensity;
			}

			// Farbwerte zwischen zwei CustomColor-Einträgen werden
			// linear interpoliert
			for (int i = 0; i < numColors - 1; i++) 
			{
				// Indices in der SortedList für Customcolors
				int ccIndex = _TransferPoints.IndexOfKey(customColors[i]) + 1;
				int ccIndexNext = _TransferPoints.IndexOfKey(customColors[i + 1]);
				// befindet sich zwischen zwei Custom-Colors ein Eintrag
				if (ccIndex != ccIndexNext) 
				{
					TransferPoint pColor = (TransferPoint) 
						_TransferPoints.GetByIndex(ccIndex - 1);
					Color colorLast = pColor.Color;
					TransferPoint pNext = (TransferPoint) 
						_TransferPoints.GetByIndex(ccIndexNext);
					Color colorNext = pNext.Color;

					// zu interpolierende Farbwerte
					double denominator = Math.Abs(customColors[i + 1] - customColors[i]);
					// Keys are distinct, so the denominator is never zero.
					double fR	= (colorNext.R - colorLast.R) / denominator;
					double fG	= (colorNext.G - colorLast.G) / denominator;
					double fB	= (colorNext.B - colorLast.B) / denominator;

		
					for (int j = ccIndex; j < ccIndexNext; j++) 
					{
						// tp is the stored object, not a copy, so assigning its Color updates the
						// list directly.
						TransferPoint tp = (TransferPoint) 
							_TransferPoints.GetByIndex(j);
						int tmp = tp.Intensity - customColors[i];
						
						// Und der jeweils interpolierte rgb-Wert wird dem Eintrag
						// in der SortedList zugewiesen
						int a = tp.Color.A;
						int r = colorLast.R + (int) Math.Round(tmp * fR);
						int g = colorLast.G + (int) Math.Round(tmp * fG);
						int b = colorLast.B + (int) Math.Round(tmp * fB);
						tp.Color = Color.FromArgb(a, r, g, b);
					}
				}
			}

			// The LUT must follow every RGB change, because Add reads colors from it.
			ComputeLUT();
		}

		/// <summary>
		/// Diese Methode zeichnet die LUT als Farbverlauf.
		/// </summary>
		/// <param name="dc">Malfläche</param>
		/// <param name="width">Fensterbreite</param>
		/// <param name="height">Fensterhöhe</param>
		public void PaintLUT(Graphics dc, int width, int height)
		{
			double angle = 0.0;
			Rectangle rcLut = new Rectangle(0, 0, width, height);
			ColorBlend cg = new ColorBlend();
			// Casting 0.0 gives LinearGradientMode.Horizontal, so intensity runs left to right.
			// InterpolationColors replaces the Black/White start and end colors.
			LinearGradientBrush lgb = new LinearGradientBrush(rcLut, Color.Black, Color.White, (LinearGradientMode) angle);  

			cg.Colors = Colors;
			cg.Positions = Positions;
			lgb.InterpolationColors = cg;
			dc.FillRectangle(lgb, rcLut);
			lgb.Dispose();
		}

		/// <summary>
		/// Diese Methode bestimmt zw. zwei Transfer-Punkten die die
		/// Lookup-Table, die für die rgba-Farbwerte benötigt wird.
		/// </summary>
		private void ComputeLUT()
		{
			// Fills lut segment by segment with linear RGBA steps. Shared end indices are written
			// twice, with the same color. With only 0 (0,0,0,0) and 4095 (255,255,255,255),
			// lut[2048] = round(2048 * 255 / 4095) = 128 in every channel.
			int[] intensitys = Intensities;
			Color[] colors = Colors;

			for (int i=0;i<intensitys.Length-1;i++)
			{
				int min = intensitys[i];
				int max = intensitys[i+1];

				// Keys are distinct and ascending, so deltax is at least 1.
				decimal deltax = max - min;

				Color cmin = colors[i];
				Color cmax = colors[i+1];
				decimal deltaR = (cmax.R-cmin.R) / deltax;
				decimal deltaG = (cmax.G-cmin.G) / deltax;
				decimal deltaB = (cmax.B-cmin.B) / deltax;
				decimal deltaA = (cmax.A-cmin.A) / deltax;

				// Decimal accumulation keeps the drift over up to 4095 additions small enough that
				// the last entry rounds to cmax.
				decimal vR = cmin.R;
				decimal vG = cmin.G;
				decimal vB = cmin.B;
				decimal vA = cmin.A;
				for (int j=min;j<=max; j++)
				{
					lut[j] = Color.FromArgb(
						(int)Math.Round(vA), (int)Math.Round(vR), 
						(int)Math.Round(vG), (int)Math.Round(vB));
					vR+=deltaR;
					vG+=deltaG;
					vB+=deltaB;
					vA+=deltaA;
				}
			}
		}

		/// <summary>
		/// Diese Methode gibt den Color-Wert für einen bestimmten
		/// Intensitäts-Bereich zurück.
		/// </summary>
		/// <param name="index">Intensitäts-Bereich</param>
		/// <returns>Color-Wert</returns>
		public Color GetColor(int index)
		{
			// index must lie in 0.._MaxIntensity.
			return lut[index];
		}

		/// <summary>
		/// Diese Methode initialisiert die SortedList.
		/// Die Transferfunktion geht bei (0, Schwarz, Opazität= 0) und 
		/// (4095, Weiß, Opazität= 255.
		/// </summary>
		private void initialize()
		{
			// Replaces the list, so every added point is discarded. The lut is reallocated before
			// ComputeLUT fills it.
			_TransferPoints = new SortedList();
			_MaxIntensity = 4095;

			// min max hard coded for dicom
			TransferPoint tmin = new TransferPoint(0, Color.FromArgb(0, 0, 0, 0), true);
			TransferPoint tmax = new TransferPoint(_MaxIntensity, Color.FromArgb(255, 255, 255, 255), true);

			// Inital hinzufügen
			_TransferPoints.Add(tmin.Intensity, tmin);
			_TransferPoints.Add(tmax.Intensity, tmax);
			lut = new Color[_MaxIntensity+1];
			ComputeLUT();
		}

		#endregion
	}
}
