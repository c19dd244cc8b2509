/*
 * Counts how often each integer value occurs and draws the counts as a black-on-white bar chart at
 * a requested size. Data.Read feeds it one Inc per voxel, and the slice methods read Min and Max
 * as a display window. Paint must get refresh true at least once before drawing without a refresh,
 * because only CalculateBitmap creates the bitmap.
 */
using System;
using System.Drawing;

namespace BridaNo
{
    public partial class Histogram
    {
        /// <summary>
        /// One counter per value; the index must lie in 0..Size-1.
        /// </summary>
        int[] hist;
        /// <summary>
        /// Highest count so far; starting at 1 keeps the vertical scale from dividing by zero on an
        /// empty histogram.
        /// </summary>
        int maxValue;
        int Size;

        int _min;
        int _max;

        Bitmap bm;

        bool _DrawZeros;


        public int Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public int Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public bool DrawZeros
        {
            get { return _DrawZeros; }
            set { _DrawZeros = value; }
        }


        /// <summary>
        /// 4096 bins cover values 0..4095.
        /// </summary>
        public Histogram() : this(4096) { } //<- default für 12Bit

        public Histogram(int size)
        {
            Size = size;
            _min = 0;
            // The window starts as the full bin range.
            _max = size - 1;
            maxValue = 1;
            hist = new int[size];
            for (int i = 0; i < size; i++)
                hist[i] = 0;
            _DrawZeros = false;
        }


        //zählt einen Wert:
        public void Inc(int value)
        {
            Add(value, 1);
        }

        //addiert count zum Eintrag index:
        public void Add(int index, int count)
        {
            // An index outside 0..Size-1 throws IndexOutOfRangeException.
            hist[index] += count;
            if (hist[index] > maxValue)
                maxValue = hist[index];
        }


        //Zeichne Histogramm:
        public void Paint(Graphics dc, int width, int height, bool refresh)
        {
            if (refresh)
                CalculateBitmap(width, height);

            dc.DrawImageUnscaled(bm, 0, 0);
        }


        //bereitet das Bitmap für das Paint vor:
        private void CalculateBitmap(int width, int height)
        {
            // Example: 4096 bins and width 256 give 16 bins per column; the rebinned histogram has
            // 256 bins, and bin i adds to column i / 16.
            float factor = (float)hist.Length / width; //Anzahl von hist-Elementen pro Punk auf x-Achse
            float refactorY;
            int temp_y;
            Color color = new Color();

            Histogram nhist = new Histogram((int)Math.Round(Size / factor, 0));
            for (int i = 0; i < hist.Length; i++)
                nhist.Add((int)(i / factor), hist[i]);

            if (bm != null)
                bm.Dispose();
            bm = new Bitmap(width, height);
            refactorY = height / (float)nhist.maxValue;

            for (int i = 0; i < width; i++)
            {
                // Rows above temp_y are white and the rest are black. For example, height 100 and
                // a count half of maxValue give temp_y 50, so the lower half is black.
                temp_y = (int) (height - nhist.hist[i] * refactorY);

                for (int y = 0; y < height; y++)
                {
                    if (y  < temp_y)
                        color = Color.White;
                    else
                        color = Color.Black;

                    bm.SetPixel(i, y, color);
                }
            }
        }
    }
}
