/*
 * Holds a 16-bit voxel volume read from a raw file, together with a per-voxel gradient, a
 * histogram of voxel values and a transfer point list that maps a value to a color. Read must run
 * first: it sets the dimensions, fills Volume and Gradient, rebuilds the histogram and sets the
 * loaded flag. The three slice-bitmap methods check that flag. The sampling helpers (trilinear and
 * nearest-neighbour lookups for value and gradient, and RegionBoundaryAlpha) index Volume and
 * Gradient directly and do not check it. The transfer list is shared by slice coloring and
 * boundary alpha, and it can be saved and loaded with binary serialization.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using Axiom;
using Axiom.MathLib;


namespace BridaNo
{
    // store values in an array 0..4095, because density of Laser 3D data is between 0.0 .. 4096.0
    public class Data
	{

        /// <summary>
        /// Dimensions come from the first three ushorts of the file and stay 0 until Read runs.
        /// </summary>
        ushort _xDim, _yDim, _zDim;
        /// <summary>
        /// Voxel count xDim * yDim * zDim, computed as an int in Read; for example, 256 * 256 * 128
        /// gives 8,388,608.
        /// </summary>
        int volDim;

        /// <summary>
        /// Indexed [x, y, z] with x varying fastest in the file; it stays null until Read, so the
        /// indexer and every sampling method throw before a dataset is loaded.
        /// </summary>
        ushort[,,] Volume;	// is filled when the dataset is read from file

        /// <summary>
        /// Entries 0..2 hold the unit gradient direction and entry 3 holds the unnormalized length;
        /// border voxels hold four zeros.
        /// </summary>
        float[,,,] Gradient; // stores the gradient of the package (x,y,z, gradient_length) 
        /// <summary>
        /// Each voxel value is used directly as a bin index, so Read needs every value below the
        /// histogram size (4096 by default) or Inc throws.
        /// </summary>
        Histogram h = new Histogram();

        TransferPointList tpList = new TransferPointList();	// maps density -> color

        //flag to signal whether we loaded data
        bool _DatasetLoaded = false;


        // get Dimension
        public ushort xDim
        { get { return _xDim; } }

        public ushort yDim
        { get { return _yDim; } }

        public ushort zDim
        { get { return _zDim; } }


        // Was the dataset loaded?
        public bool DatasetLoaded
        { get { return _DatasetLoaded; } }


        // access point at Point px
        public ushort this[int x, int y, int z]
        { get { return Volume[x, y, z]; } }


        /// <summary>
        /// Returns a new four-element array, so callers can change it without touching the stored
        /// Gradient.
        /// </summary>
        public float[] GradientAt(int x, int y, int z)
        {
            float[] retValue = new float[4];
            retValue[0] = Gradient[x, y, z, 0];
            retValue[1] = Gradient[x, y, z, 1];
            retValue[2] = Gradient[x, y, z, 2];
            retValue[3] = Gradient[x, y, z, 3];
            return retValue;
        }

        /// <summary>
        /// Read replaces this instance, so a reference taken before a load keeps the old counts.
        /// </summary>
        public Histogram Histogram
        {
            get { return h; }
        }

        /// <summary>
        /// LoadTransferPointList replaces this instance, so a reference taken earlier keeps
        /// pointing at the old list.
        /// </summary>
        public TransferPointList TPList
        {
            get { return tpList; }
        }

        // Constructor
        public Data()
        {
            // Zero dimensions and a false loaded flag mark the object as empty until Read.
            _xDim = _yDim = _zDim = 0;
            volDim = 0;
        }

        // loads a Volumetric Rawdata-File, of Format unsigned short (16Bit) with amount of 
        // -> xDim x yDim x zDim; Container-Format:
        // -> first 3 unsigned shorts represent the value of xDim, yDim, zDim
        // -> rest are just all the black and white values (0 - 65535) filled from x-axis,y-axis,z-axis
        public void Read(string fileName, ProgressBar pb)
        {
            // Closing the reader in the finally block also closes this stream, on success and on
            // failure alike.
            FileStream fs = File.OpenRead(fileName);
            BinaryReader r = new BinaryReader(fs);
            try
            {
                this._xDim = r.ReadUInt16();
                this._yDim = r.ReadUInt16();
                this._zDim = r.ReadUInt16();
                // The product is taken in int arithmetic after the three header values are read;
                // the remaining file data must hold exactly this many ushorts or ReadUInt16 throws
                // at end of stream.
                volDim = this._xDim * this._yDim * this._zDim;
            
                // The bar counts slices: its range is 0..zDim and it advances once per finished
                // z-slice.
                pb.Visible = true;
                pb.Minimum = 0;
                pb.Maximum = this.zDim;
                //recreate histogram
                h = new Histogram();


                // A fresh histogram is created just before this, so counts from an earlier dataset
                // do not accumulate. Gradient costs 16 bytes per voxel against 2 for Volume; a 256
                // cubed volume needs about 268 MB of gradient storage.
                this.Volume = new ushort[_xDim, _yDim, _zDim];
                Gradient = new float[_xDim, _yDim, _zDim, 4];

                ushort temp;

                // NOTE: The Z-Dimension is the outermost loop, because the file stores the values
                // slice by slice along the Z-Dimension
                for (int k = 0; k < this._zDim;  k++)
                {
                    for(int j = 0; j < this._yDim; j++)
                    {
                        for (int i = 0; i < this._xDim; i++)
                        {
                            // BinaryReader reads little-endian; the nesting order k, j, i must
                            // match the file layout, so x changes fastest.
                            temp = r.ReadUInt16();
                            this.Volume[i,j,k] = temp;
                            // Counting happens while reading, so the histogram is complete once
                            // the volume is.
                            h.Inc(temp);
                        }
                    }
                    // The last slice sets the value to zDim - 1, and the bar is then hidden.
                    pb.Value = k;
                }

                // gradients need all neighbours, so they are calculated once the whole volume is read
                for (int k = 0; k < this._zDim; k++)
                {
                    for (int j = 0; j < this._yDim; j++)
                    {
                        for (int i = 0; i < this._xDim; i++)
                        {
                            // Every voxel gets an entry: interior voxels get a central difference,
                            // and border voxels get zeros.
                            this.CalcGradient(i, j, k);
                        }
                    }
                }

                pb.Visible = false;
            }
            finally
            {
                // If anything above throws, the exception leaves the method before the flag is
                // set, but the dimensions and arrays may already have been replaced.
                r.Close();
            }

            // Reached only when the whole file was read without an exception.
            _DatasetLoaded = true;
        }



        /* calculates any gradient-thresholding with an "add"-case only - with the boundary voxels of the volume  */
        public float RegionBoundaryAlpha(float pos_x, float pos_y, float pos_z, int voxel_intensity, float[] voxel_gradient)
        {
            // The sample position is truncated toward zero to pick the voxel whose neighbours are
            // compared.
            int x = (int)pos_x;
            int y = (int)pos_y;
            int z = (int)pos_z;

            int volume_voxel1 = -1;
            int volume_voxel2 = -1;

            // decide which two voxels we hand over as the adjacent ones;

            /* X-Direction */
            if (x > 0 && x < _xDim-1)
            {
                // Neighbours are taken along x whenever x is interior; y is used only when x is on
                // a face, and z only when both are. At most one axis pair is ever used.
                volume_voxel1 = this.Volume[x - 1, y, z];
                volume_voxel2 = this.Volume[x + 1, y, z];
            }
            
            /* Y-Direction */
            else if (y > 0 && y < _yDim-1)
            {
                volume_voxel1 = this.Volume[x, y - 1, z];
                volume_voxel2 = this.Volume[x, y + 1, z];
            }
            
            /* Z-Direction */
            else if (z > 0 && z < _zDim-1)
            {
                volume_voxel1 = this.Volume[x, y, z - 1];
                volume_voxel2 = this.Volume[x, y, z + 1];
            }
            else
            {
                /* no alpha value can be returned if we are at the volumes corner. This could be rendered 
                 * very unnaturally */
                return 0.0f;
            }

            // if we couldn't retrieve a voxel because of unpredictable error, return zero alpha
            if (volume_voxel1 == -1 || volume_voxel2 == -1)
            {
                return 0.0f;
            }

            // calculate alpha0 and alpha1 from the voxels we retrieved
            float alpha0 = this.tpList.GetColor(volume_voxel1).A / 255.0f;
            // Transfer colors carry alpha 0..255, so dividing by 255 gives opacities in 0..1.
            float alpha1 = this.tpList.GetColor(volume_voxel2).A / 255.0f;


            // r1-r0 / v1-v0
            float k = 0.0f;

            // The test is strict and ordered, so it passes only when voxel1 < intensity < voxel2.
            // With falling neighbours, such as 200 then 100, k stays 0.
            if (volume_voxel1 < voxel_intensity && voxel_intensity < volume_voxel2)
            {

                float f1 = (volume_voxel2 - volume_voxel1);
                float f2 = voxel_intensity - volume_voxel1;
                float f3 = volume_voxel2 - voxel_intensity;

                // multiply with alpha value from transferlist in volume
                if (f1 != 0.0 && f2 != 0.0 && f3 != 0.0)
                {
                    // Blends the two opacities by where the intensity sits between the neighbours,
                    // then scales by the gradient length. For example, voxels 100 and 200,
                    // intensity 150, alpha0 0.2, alpha1 0.6 and length 2 give 2 * (0.6*0.5 +
                    // 0.2*0.5) = 0.8.
                    k = voxel_gradient[3] * (alpha1 * (f2 / f1) + alpha0 * (f3 / f1));
                }
                else
                { // if one of the denominators is 0,
                    // should not happen normally as the boundary is between different intensities
                    k = 0.0f;
                }
            }
            else
            {
                k = 0.0f; // voxel intensity wasn't between the volume_voxels
            }

            // The gradient length is not normalized, so the product can leave 0..1. For example,
            // length 5 times 0.4 gives 2, which is clamped to 1.
            if (k < 0.0)
            { // happens boundary is not between two different values
                k = 0.0f;
            }
            if (k > 1f)
            {
                k = 1.0f;
            }

            return k;
        }

        //Method to calculate gradients with normalized direction, approximated by using central difference
        // WARNING! There will be a "hole", of one voxel missing at the border of the region, because there is no 
        // mapping for central differences there; (i,j,k) = 0.0;
        private void CalcGradient(int i, int j, int k)
        {
            // Only voxels with all six neighbours inside the volume get a central difference; any
            // voxel on a face gets zeros.
            if (i > 0 && i < _xDim-1 && j > 0 && j < _yDim-1 && k > 0 && k < _zDim-1)
            {
                // Subtracting two ushorts promotes to int, so negative slopes are kept. Neighbours
                // 100 and 300 give (300 - 100) * 0.5 = 100.
                Gradient[i, j, k, 0] = (this.Volume[i + 1, j, k] - this.Volume[i - 1, j, k]) * 0.5f;
                Gradient[i, j, k, 1] = (this.Volume[i, j + 1, k] - this.Volume[i, j - 1, k]) * 0.5f;
                Gradient[i, j, k, 2] = (this.Volume[i, j, k + 1] - this.Volume[i, j, k - 1]) * 0.5f;
                   // The length is taken before normalizing because the components are divided by
                   // it below, and the stored entry 3 keeps this unnormalized magnitude.
                   Gradient[i, j, k, 3]= (float)(Math.Sqrt(
                                      Gradient[i, j, k, 0] * Gradient[i, j, k, 0]
                                    + Gradient[i, j, k, 1] * Gradient[i, j, k, 1]
                                    + Gradient[i, j, k, 2] * Gradient[i, j, k, 2]));

                   // if gradient is SNAN, set phi to 0
                   if (Single.IsNaN(Gradient[i, j, k, 3]))
                   {
                       // Stores 0 instead of NaN, so the checks below see a zero length.
                       Gradient[i, j, k, 3] = 0.0f;
                   }

                   // normalize vectors, leads to normalized directions with length |x,y,z| = 1.0
                   if (!Single.IsNaN(Gradient[i, j, k, 0]) && (Gradient[i, j, k, 0] != 0.0) && (Gradient[i, j, k, 3] != 0.0)) { Gradient[i, j, k, 0] /= Gradient[i, j, k, 3]; }
                    else { Gradient[i, j, k, 0] = 0.0f; }
                    
                   // Each component is divided by the length, with a zero component or zero length
                   // stored as 0 to avoid 0/0. For example, (100, 0, 0) with length 100 becomes
                   // (1, 0, 0).
                   if (!Single.IsNaN(Gradient[i, j, k, 1]) && (Gradient[i, j, k, 1] != 0.0) && (Gradient[i, j, k, 3] != 0.0)) { Gradient[i, j, k, 1] /= Gradient[i, j, k, 3]; }
                    else { Gradient[i, j, k, 1] = 0.0f; }

                   if (!Single.IsNaN(Gradient[i, j, k, 2]) && (Gradient[i, j, k, 2] != 0.0) && (Gradient[i, j, k, 3] != 0.0)) { Gradient[i, j, k, 2] /= Gradient[i, j, k, 3]; }
                    else { Gradient[i, j, k, 2] = 0.0f; }
            }
            // fill the edges with 0.0f
            else
            {
                    // These zeros make gradient lookups near the border return a zero direction
                    // and zero length.
                    Gradient[i, j, k, 0] = 0.0f;
                    Gradient[i, j, k, 1] = 0.0f;
                    Gradient[i, j, k, 2] = 0.0f;
                    Gradient[i, j, k, 3] = 0.0f;
            }
        }

		// Diese Funktion kopiert einen Slice der Daten in eine Bitmap:
        public Bitmap GetGradientSliceAsBitmap(String Plane, int FixedCoord)
        {
            // A 1 by 1 bitmap is returned when no dataset is loaded.
            Bitmap slice = new Bitmap(1, 1);

            if (_DatasetLoaded)
            {
                int width = 0;
                int height = 0;

                // The plane picks the two axes that span the image, and FixedCoord picks the slice
                // along the third, so it must lie inside that axis. Any other plane string leaves
                // width and height at 0, and System.Drawing rejects a 0 by 0 Bitmap with an
                // ArgumentException.
                switch (Plane)
                {
                    case "XY":
                        width = _xDim;
                        height = _yDim;
                        break;
                    case "XZ":
                        width = _xDim;
                        height = _zDim;
                        break;
                    case "YZ":
                        width = _yDim;
                        height = _zDim;
                        break;
                }
                slice = new Bitmap(width, height);


                float[] grad;
                int R = 0, G = 0, B = 0;


                //im Pixel die Farbe speichern

                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {      
                        switch (Plane)
                        {
                            case "XY":
                                // Direction components lie in -1..1, so the absolute value times
                                // 255 fits a channel and the sign is dropped. For example, (-0.6,
                                // 0.8, 0) becomes RGB (153, 204, 0).
                                grad = this.GradientAt(i, j, FixedCoord);

                                // Any NaN component turns the pixel black.
                                if (!(Single.IsNaN(grad[0]) || Single.IsNaN(grad[1]) || Single.IsNaN(grad[2])))
                                {
                                    R = Math.Abs((int)Math.Round(grad[0]*255));
                                    G = Math.Abs((int)Math.Round(grad[1]*255));
                                    B = Math.Abs((int)Math.Round(grad[2]*255));
                                }
                                else
                                {
                                    R = 0;
                                    G = 0;
                                    B = 0;
                                }

                                slice.SetPixel(i, j, Color.FromArgb(R,G,B));
                                break;
                            case "XZ":
                                grad = this.GradientAt(i, FixedCoord, j);

                                if (!(Single.IsNaN(grad[0]) || Single.IsNaN(grad[1]) || Single.IsNaN(grad[2])))
                                {
                                    R = Math.Abs((int)Math.Round(grad[0] * 255));
                                    G = Math.Abs((int)Math.Round(grad[1] * 255));
                                    B = Math.Abs((int)Math.Round(grad[2] * 255));
                                }
                                else
                                {
                                    R = 0;
                                    G = 0;
                                    B = 0;
                                }

                                // Rows are flipped so z grows upward: j = 0 lands in the bottom
                                // row, height - 1.
                                slice.SetPixel(i, height -j-1, Color.FromArgb(R,G,B));
                                break;
                            case "YZ":
                                grad = this.GradientAt(FixedCoord, i, j);

                                if (!(Single.IsNaN(grad[0]) || Single.IsNaN(grad[1]) || Single.IsNaN(grad[2])))
                                {
                                    R = Math.Abs((int)Math.Round(grad[0] * 255));
                                    G = Math.Abs((int)Math.Round(grad[1] * 255));
                                    B = Math.Abs((int)Math.Round(grad[2] * 255));
                                }
                                else
                                {
                                    R = 0;
                                    G = 0;
                                    B = 0;
                                }

                                // The same vertical flip as for XZ, with y across the image and z
                                // up.
                                slice.SetPixel(i, height - j - 1, Color.FromArgb(R, G, B));
                                break;
                        }
                    }
                }
            }
            return slice;
        }

        // Diese Funktion kopiert einen Slice der Daten in eine Bitmap:
        public Bitmap GetSliceAsBitmap(String Plane, int FixedCoord)
        {
            Bitmap slice = new Bitmap(1, 1);

            if (_DatasetLoaded)
            {
                int width = 0;
                int height = 0;

                switch (Plane)
                {
                    case "XY":
                        width = _xDim;
                        height = _yDim;
                        break;
                    case "XZ":
                        width = _xDim;
                        height = _zDim;
                        break;
                    case "YZ":
                        width = _yDim;
                        height = _zDim;
                        break;
                }
                // Width and height follow the same plane mapping as the gradient slice.
                slice = new Bitmap(width, height);


                int val;
                int min, max;
                Color color = Color.Black;

                // The histogram's Min..Max act as a display window; each Read creates a new
                // histogram, so the window returns to 0..4095.
                min = h.Min;
                max = h.Max;


                //im Pixel die Farbe speichern
                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        switch (Plane)
                        {
                            case "XY":
                                val = Volume[i, j, FixedCoord];
                                // Values outside the window are colored as value 0 rather than by
                                // their own transfer color.
                                if (val<min || val>max)
                                    val = 0;
                                color = tpList.GetColor(val);
                                // Alpha is forced to 255, so this view shows transfer colors fully
                                // opaque whatever opacity the list assigns.
                                slice.SetPixel(i, j, Color.FromArgb(255, color.R, color.G, color.B));
                                break;
                            case "XZ":
                                val = Volume[i, FixedCoord, j];
                                if (val<min || val>max)
                                    val = 0;
                                color = tpList.GetColor(val);
                                // The row is flipped as in the gradient slice, so z points up.
                                slice.SetPixel(i, height-j-1, Color.FromArgb(255,color.R, color.G, color.B));
                                break;
                            case "YZ":
                                val = Volume[FixedCoord, i, j];
                                if (val<min || val>max)
                                    val = 0;
                                color = tpList.GetColor(val);
                                slice.SetPixel(i, height-j-1, Color.FromArgb(255,color.R, color.G, color.B));
                                break;
                        }
                    }
                }
            }
            return slice;
        }


        // Diese Funktion kopiert einen Slice der Daten in eine Bitmap:
        public Bitmap GetSliceWithOpacityAsBitmap(String Plane, int FixedCoord)
        {
            Bitmap slice = new Bitmap(1, 1);

            if (_DatasetLoaded)
            {
                int width = 0;
                int height = 0;

                switch (Plane)
                {
                    case "XY":
                        width = _xDim;
                        height = _yDim;
                        break;
                    case "XZ":
                        width = _xDim;
                        height = _zDim;
                        break;
                    case "YZ":
                        width = _yDim;
                        height = _zDim;
                        break;
                }
                // This version differs from GetSliceAsBitmap only in keeping the transfer color's
                // own alpha.
                slice = new Bitmap(width, height);


                int val;
                int min, max;

                min = h.Min;
                max = h.Max;

                //im Pixel die Farbe speichern

                for (int i = 0; i < width; i++)
                {
                    for (int j = 0; j < height; j++)
                    {
                        switch (Plane)
                        {
                            case "XY":
                                val = Volume[i, j, FixedCoord];
                                if (val < min || val > max)
                                    val = 0;
                                // SetPixel stores the full ARGB color, so low-opacity values come
                                // out see-through in the bitmap.
                                slice.SetPixel(i, j, tpList.GetColor(val));
                                break;
                            case "XZ":
                                val = Volume[i, FixedCoord, j];
                                if (val < min || val > max)
                                    val = 0;
                               slice.SetPixel(i, height - j - 1, tpList.GetColor(val));
                                break;
                            case "YZ":
                                val = Volume[FixedCoord, i, j];
                                if (val < min || val > max)
                                    val = 0;
                                slice.SetPixel(i, height - j - 1, tpList.GetColor(val));
                                break;
                        }
                    }
                }
            }
            return slice;
        }
        
        public int TrilinearInterpolation(float pos_x, float pos_y, float pos_z)
        {
            // Truncation finds the lower corner of the 2x2x2 cell that holds the sample.
            int x = (int) pos_x;
            int y = (int) pos_y;
            int z = (int) pos_z;

            // if we are exactly on the boundary, be sure that we don't access GradientAt+1 which doesn't
            // exist -> decrease the variables by 1 -> x+1 stays within the bounds
            if (x == pos_x && x == (this._xDim-1)) { x--; }
            // Same shift as for x. For example, with yDim 256, pos_y = 255.0 becomes y = 254 with
            // delta 1.0, so the full weight falls on index 255.
            if (y == pos_y && y == (this._yDim - 1)) { y--; }
            if (z == pos_z && z == (this._zDim - 1)) { z--; }
            
            // Stays 0 for positions that match neither branch below.
            int value = 0;

            /* don't use the edge or the outside of the volume data */
            if (x >= 0 && x < this._xDim-1
             && y >= 0 && y < this._yDim-1
             && z >= 0 && z < this._zDim-1)
            {
                int volume_voxel_1 = this.Volume[x, y, z];
                int volume_voxel_2 = this.Volume[x + 1, y, z];
                int volume_voxel_3 = this.Volume[x, y + 1, z];
                int volume_voxel_4 = this.Volume[x + 1, y + 1, z];
                int volume_voxel_5 = this.Volume[x, y, z + 1];
                int volume_voxel_6 = this.Volume[x + 1, y, z + 1];
                int volume_voxel_7 = this.Volume[x, y + 1, z + 1];
                int volume_voxel_8 = this.Volume[x + 1, y + 1, z + 1];

                float delta_x = pos_x - x;
                float delta_y = pos_y - y;
                float delta_z = pos_z - z;

                // Each corner's weight is a product of delta or 1 - delta per axis, and the eight
                // weights sum to 1. Along x alone, corners 100 and 200 with delta_x 0.25 give 125,
                // which is then rounded to an int.
                value = (int)Math.Round(volume_voxel_1 *
                    (1 - delta_x) * (1 - delta_y) * (1 - delta_z) + volume_voxel_2 * delta_x *
                    (1 - delta_y) * (1 - delta_z) + volume_voxel_3 * (1 - delta_x) * delta_y *
                    (1 - delta_z) + volume_voxel_4 * delta_x * delta_y * (1 - delta_z) +
                    volume_voxel_5 * (1 - delta_x) * (1 - delta_y) * delta_z + volume_voxel_6 * 
                    delta_x * (1 - delta_y) * delta_z + volume_voxel_7 * (1 - delta_x) *
                    delta_y * delta_z + volume_voxel_8 * delta_x * delta_y * delta_z);
            }
            else if (x == (this._xDim-1) || y == (this._yDim-1) || z == (this._zDim-1))
            {
                // Reached when a coordinate truncates to the last index with a fractional part. A
                // position of 255.4 rounds to 255 inside a 256 axis, while 255.6 rounds to 256 and
                // yields -1.
                value = this.NearestNeighbour(pos_x, pos_y, pos_z);
            }
            else
            {
                value = 0;
            }
            return value;
        }

        public float[] TrilinearInterpolationGradient(float pos_x, float pos_y, float pos_z)
        {
            float[] retValue = new float[4];
            
            // Unlike the scalar version there is no shift at an exact last index, so a position of
            // exactly dim - 1 goes to the nearest-neighbour branch.
            int x = (int)pos_x;
            int y = (int)pos_y;
            int z = (int)pos_z;

            /* don't use the edge or the outside of the volume data */
            if (x >= 0 && x < this._xDim-1
             && y >= 0 && y < this._yDim-1
             && z >= 0 && z < this._zDim -1)
            {
                float[] gradient_voxel_1 = this.GradientAt(x, y, z);
                float[] gradient_voxel_2 = this.GradientAt(x + 1, y, z);
                float[] gradient_voxel_3 = this.GradientAt(x, y + 1, z);
                float[] gradient_voxel_4 = this.GradientAt(x + 1, y + 1, z);
                float[] gradient_voxel_5 = this.GradientAt(x, y, z + 1);
                float[] gradient_voxel_6 = this.GradientAt(x + 1, y, z + 1);
                float[] gradient_voxel_7 = this.GradientAt(x, y + 1, z + 1);
                float[] gradient_voxel_8 = this.GradientAt(x + 1, y + 1, z + 1);

                float delta_x = pos_x - x;
                float delta_y = pos_y - y;
                float delta_z = pos_z - z;


                // The stored unit directions are blended per component with the same eight weights
                // as TrilinearInterpolation; the stored lengths in entry 3 are not used.
                retValue[0] = gradient_voxel_1[0] *
                    (1 - delta_x) * (1 - delta_y) * (1 - delta_z) + gradient_voxel_2[0] * delta_x *
                    (1 - delta_y) * (1 - delta_z) + gradient_voxel_3[0] * (1 - delta_x) * delta_y *
                    (1 - delta_z) + gradient_voxel_4[0] * delta_x * delta_y * (1 - delta_z) +
                    gradient_voxel_5[0] * (1 - delta_x) * (1 - delta_y) * delta_z + gradient_voxel_6[0] * 
                    delta_x * (1 - delta_y) * delta_z + gradient_voxel_7[0] * (1 - delta_x) *
                    delta_y * delta_z + gradient_voxel_8[0] * delta_x * delta_y * delta_z;

                retValue[1] = gradient_voxel_1[1] *
                    (1 - delta_x) * (1 - delta_y) * (1 - delta_z) + gradient_voxel_2[1] * delta_x *
                    (1 - delta_y) * (1 - delta_z) + gradient_voxel_3[1] * (1 - delta_x) * delta_y *
                    (1 - delta_z) + gradient_voxel_4[1] * delta_x * delta_y * (1 - delta_z) +
                    gradient_voxel_5[1] * (1 - delta_x) * (1 - delta_y) * delta_z + gradient_voxel_6[1] * 
                    delta_x * (1 - delta_y) * delta_z + gradient_voxel_7[1] * (1 - delta_x) *
                    delta_y * delta_z + gradient_voxel_8[1] * delta_x * delta_y * delta_z;

                retValue[2] = gradient_voxel_1[2] *
                    (1 - delta_x) * (1 - delta_y) * (1 - delta_z) + gradient_voxel_2[2] * delta_x *
                    (1 - delta_y) * (1 - delta_z) + gradient_voxel_3[2] * (1 - delta_x) * delta_y *
                    (1 - delta_z) + gradient_voxel_4[2] * delta_x * delta_y * (1 - delta_z) +
                    gradient_voxel_5[2] * (1 - delta_x) * (1 - delta_y) * delta_z + gradient_voxel_6[2] * 
                    delta_x * (1 - delta_y) * delta_z + gradient_voxel_7[2] * (1 - delta_x) *
                    delta_y * delta_z + gradient_voxel_8[2] * delta_x * delta_y * delta_z;


                // A weighted mix of unit or zero vectors has length at most 1, so entry 3 here
                // lies in 0..1, unlike the stored magnitude.
                retValue[3] = (float)(Math.Sqrt(retValue[0] * retValue[0]
                                              + retValue[1] * retValue[1]
                                              + retValue[2] * retValue[2]));

                // A zero blend is left as four zeros instead of dividing by zero.
                if (retValue[3] != 0.0)
                {
                    retValue[0] /= retValue[3];
                    retValue[1] /= retValue[3];
                    retValue[2] /= retValue[3];
                }
            }
            else if (x == (this._xDim-1) || y == (this._yDim-1) || z == (this._zDim-1))
            {
                // This branch returns the stored unnormalized length in entry 3, not a value in
                // 0..1.
                retValue = this.NearestNeighbourGradient(pos_x, pos_y, pos_z);
            }
            else
            {
                retValue[0] = 0.0f;
                retValue[1] = 0.0f;
                retValue[2] = 0.0f;
                retValue[3] = 0.0f;
            }

            return retValue;
        }

        public int NearestNeighbour(float pos_x, float pos_y, float pos_z)
        {
            // Math.Round rounds halves to even by default, so 2.5 gives 2 and 3.5 gives 4.
            int x = (int)Math.Round(pos_x);
            int y = (int)Math.Round(pos_y);
            int z = (int)Math.Round(pos_z);

            /* don't use the edge or the outside of the volume data */
            if (x >= 0 && x < this._xDim
             && y >= 0 && y < this._yDim
             && z >= 0 && z < this._zDim)
                return this.Volume[x, y, z];
            // -1 marks a position outside the volume; callers must tell it apart from a real
            // value, which is never negative.
            return -1;
        }

        public float[] NearestNeighbourGradient(float pos_x,
        float pos_y, float pos_z)
        {
            int x = (int)Math.Round(pos_x);
            int y = (int)Math.Round(pos_y);
            int z = (int)Math.Round(pos_z);

            /* don't use the edge or the outside of the volume data */
            if (x >= 0 && x < this._xDim
             && y >= 0 && y < this._yDim
             && z >= 0 && z < this._zDim)
                return new float[4] { Gradient[x,y,z,0], Gradient[x,y,z,1], Gradient[x,y,z,2], Gradient[x,y,z,3] };

            // Outside the volume, a zero direction and length are returned.
            return new float[] {0f, 0f, 0f, 0f};
        }

        public void SaveTransferPointList(string filename)
        {
            // File.Create overwrites any existing file of that name.
            Stream stream = File.Create(filename);
            try
            {
                BinaryFormatter formatter = new
                BinaryFormatter();
                // The current list instance is written through BinaryFormatter.
                formatter.Serialize(stream, TPList);
            }
            finally
            {
                stream.Close();
            }
        }

        public void LoadTransferPointList(string filename)
        {
            // FileMode.Open throws if the file does not exist.
            FileStream stream = new FileStream(filename, FileMode.Open);
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // The "as" cast yields null when the stream holds some other type, and then tpList
                // becomes null. The new instance replaces the old one.
                tpList = formatter.Deserialize(stream) as TransferPointList;
            }
            finally
            {
                stream.Close();
            }
        }
	}
}
