/*
 * Fits a colour transfer function from a recoloured image. The constructor sizes the problem from
 * the image: N pixels, M colour control points taken from GameProperties, and Nr sample rows.
 * selectRecoloredPixels samples Nr bright pixels and records their colours. setTFWeights then
 * fills one column per control point of three Nr×M weight matrices, using the values at those same
 * pixels. calculateCVDColors solves each channel for M control-point colours, blends them by
 * lambda with a delta-weighted average of the input colours, and bakes the result into a 256×1
 * lookup texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ILNumerics;
using System.IO;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace bridaNo.CVD
{
    class CVDtf
    {
        //recolored image
        private Texture2D recoloredImage;
        private Texture2D recoloredImageTest;
        private Texture2D recoloredImageMask;
        private List<TransferControlPoint> colorCP, alphaCP;

        //cvd tf image
        List<TransferControlPoint> cvdColorCP;
        private Texture2D cvdTransferTexture;

        /// <summary>
        /// M counts control points, N counts image pixels and Nr counts sampled pixels, which are
        /// the rows of each linear system.
        /// </summary>
        int M, N, Nr;
        /// <summary>
        /// Per-control-point weights for the shared colour fitted in calculateCVDColors; they start
        /// at zero until Delta is set.
        /// </summary>
        double[] delta;
        /// <summary>
        /// Blend factor used in calculateCVDColors: 0 keeps the per-point fit, and 1 gives every
        /// control point the shared delta-weighted colour.
        /// </summary>
        float lambda;

        /// <summary>
        /// Nr×M matrices per channel, where row i belongs to sampled pixel i and column j to
        /// control point j; columns never filled by setTFWeights stay at one.
        /// </summary>
        ILArray<double> omegaWeightsR, omegaWeightsG, omegaWeightsB;
        Point[] selectedPixels;
        ILArray<double> recoloredPixelsR, recoloredPixelsG, recoloredPixelsB;

        ILArray<double> xR, xG, xB;

        GraphicsDevice graphics;

        public float Lambda { set { lambda = value; } }
        public double[] Delta { set { delta = value; } }

        public Texture2D CVDtransferFunction { get { return cvdTransferTexture; } }

        public Point[] SelectedPixels { get { return selectedPixels; } }

        public Texture2D RecoloredImageMask { get { return recoloredImageMask; } }
        public CVDtf(Texture2D _recoloredImage, GraphicsDevice _graphics)
        {
            graphics = _graphics;

            recoloredImage = _recoloredImage;
            recoloredImageTest = _recoloredImage;
            recoloredImageMask = new Texture2D(graphics, recoloredImage.Width, recoloredImage.Height, false, SurfaceFormat.Rgba64);

            colorCP = GameProperties.Instance.colorControlPoints;
            alphaCP = GameProperties.Instance.alphaControlPoints;

            N = recoloredImage.Width * recoloredImage.Height;
            // Example: a 100×100 image with 5 control points keeps Nr = 200. With 250 points, Nr =
            // 250 + 4875 = 5125. A 10×10 image with 5 points gives Nr = 100 − 47 = 53, so there
            // are more rows than unknowns whenever N exceeds M.
            Nr = 200;
            M = colorCP.Count;
            if (Nr <= M)
                Nr = M + (int)((N - M) * 0.5f);
            if (Nr >= N)
                Nr = N - (int)((N - M) * 0.5f);

            // Entries stay at (0,0) until selectRecoloredPixels fills them, and setTFWeights reads
            // them, so sampling must come first.
            selectedPixels = new Point[Nr];

            recoloredPixelsR = ILMath.zeros(Nr, 1);
            recoloredPixelsG = ILMath.zeros(Nr, 1);
            recoloredPixelsB = ILMath.zeros(Nr, 1);

            delta = new double[M];
            for (int i = 0; i < delta.Length; i++)
            {
                delta[i] = 0;
            }

            lambda = GameProperties.Instance.lambda;

            //weights and init with 1s
            omegaWeightsR = ILMath.ones(Nr, M);
            omegaWeightsG = ILMath.ones(Nr, M);
            omegaWeightsB = ILMath.ones(Nr, M);
        }

        /// <summary>
        /// saves texture to file
        /// </summary>
        private void saveScreenshot(Texture2D texture, String name, String ext)
        {
            Console.WriteLine("saving " + name);
            try
            {
                // Treats a dot four characters from the end as an existing three-letter extension.
                // A name shorter than four characters throws here, and the catch below swallows
                // it, so nothing is saved.
                if (name[name.Length - 4] != '.')
                    name += "." + ext;

                using (System.IO.FileStream stream = File.Create(name))
                {
                    switch (ext)
                    {
                        case "png":
                            texture.SaveAsPng(stream, texture.Width, texture.Height);
                            break;
                        case "jpg":
                            texture.SaveAsJpeg(stream, texture.Width, texture.Height);
                            break;
                        // Any other extension is still written as PNG data.
                        default:
                            if (name[name.Length - 4] == '.')
                                name = name.Substring(0, name.Length - 4);
                            name = name + ".png";
                            texture.SaveAsPng(stream, texture.Width, texture.Height);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only printed, so the caller never learns that the file was not
                // written.
                Console.WriteLine("Save Screenshot: ");
                Console.WriteLine(e);

            }
        }
        /// <summary>
        /// a pixel that can be chosen for the CVD colors: one channel above 0.2
        /// </summary>
        private static bool isBright(Vector4 pixel)
        {
            return pixel.X > 0.2f || pixel.Y > 0.2f || pixel.Z > 0.2f;
        }

        public void selectRecoloredPixels()
        {
            //save image

            saveScreenshot(recoloredImage, "recoloredImageForCVD", "png");

            // GetData<Rgba64> expects the recoloured image to use a 64-bit RGBA surface format.
            Rgba64[] recoloredImageData = new Rgba64[recoloredImage.Width * recoloredImage.Height];
            
            recoloredImage.GetData<Rgba64>(recoloredImageData);

            Rgba64[] recoloredImageMaskModified = new Rgba64[recoloredImage.Width * recoloredImage.Height];
            recoloredImageMaskModified.Initialize();
            // Temporary texture that shows the sampled colours on black; it is saved only in debug
            // mode and disposed at the end of the method.
            Texture2D maskViewer = new Texture2D(graphics, recoloredImage.Width, recoloredImage.Height, false, SurfaceFormat.Color);
            Color[] maskViewerPixels = new Color[recoloredImage.Width * recoloredImage.Height];
           for (int i=0; i<maskViewerPixels.Length;i++){
              maskViewerPixels[i] = Color.Black;
           }

            // The mask starts as opaque black, and only sampled pixels receive coordinates.
            for (int i = 0; i < recoloredImageMaskModified.Length; i++)
                recoloredImageMaskModified[i] = new Rgba64(0.0f,0.0f,0.0f,1.0f);

            Random rnd = new Random();

            //go through Nr randomly chosen pixels of the image and store their colors; a dark image has none to choose
            bool anyBright = recoloredImageData.Any(p => isBright(p.ToVector4()));
            int j = 0;
            // Sampling is with replacement, so one pixel can fill several rows. If no pixel is
            // bright, the loop is skipped and all rows stay at zero colour and position (0,0).
            while (anyBright && j < Nr)
            {
                double x = rnd.NextDouble();
                double y = rnd.NextDouble();
                // NextDouble returns values in [0,1), so the coordinates stay inside the image;
                // the index is row-major.
                int randomX = (int)(recoloredImage.Width * x);
                int randomY = (int)(recoloredImage.Height * y);
                int randomPixelIndex = randomX + randomY * recoloredImage.Width;

                Vector4 randomPixel = recoloredImageData[randomPixelIndex].ToVector4();

                if (isBright(randomPixel))
                {
                    selectedPixels[j] = new Point(randomX, randomY);
                    recoloredPixelsR.SetValue(randomPixel.X, j, 0);
                    recoloredPixelsG.SetValue(randomPixel.Y, j, 0);
                    recoloredPixelsB.SetValue(randomPixel.Z, j, 0);
                    // Encodes the pixel's normalized position in red and green; for example, pixel
                    // (50, 25) in a 200×100 image stores (0.25, 0.25).
                    recoloredImageMaskModified[randomPixelIndex] = new Rgba64((float)randomX / (float)recoloredImage.Width, (float)randomY / (float)recoloredImage.Height, 0.0f, 1.0f);
                    maskViewerPixels[randomPixelIndex] = new Color(randomPixel);
                    j++;
                }
            }
            //output recolored image
            recoloredImageMask.SetData<Rgba64>(recoloredImageMaskModified);
            maskViewer.SetData<Color>(maskViewerPixels);
            if (GameProperties.Instance.debugOutput)
            {
                saveScreenshot(recoloredImageMask, "recoloredImageMask", "png");
                saveScreenshot(maskViewer, "selectedPixelsMask", "png");
            }
            maskViewer.Dispose();
        }

        public Texture2D calculateCVDColors(){

            // Each channel solves an Nr×M system for M values, one per control point. With more
            // rows than columns, the result is a least-squares fit to the sampled colours.
            xR = ILMath.linsolve(omegaWeightsR, recoloredPixelsR);
            xG = ILMath.linsolve(omegaWeightsG, recoloredPixelsG);
            xB = ILMath.linsolve(omegaWeightsB, recoloredPixelsB);

            // Residuals measure how well the fitted values reproduce the sampled colours, both per
            // pixel and as an L2 norm.
            ILArray<double> checkR = ILMath.multiply(omegaWeightsR, xR);
            ILArray<double> eR = ILMath.abs(checkR - recoloredPixelsR);
            ILArray<double> epsilon_x_R = ILMath.norm(checkR - recoloredPixelsR, 2);

            ILArray<double> checkG = ILMath.multiply(omegaWeightsG, xG);
            ILArray<double> eG = ILMath.abs(checkG - recoloredPixelsG);
            ILArray<double> epsilon_x_G = ILMath.norm(checkG - recoloredPixelsG, 2);

            ILArray<double> checkB = ILMath.multiply(omegaWeightsB, xB);
            ILArray<double> eB = ILMath.abs(checkB - recoloredPixelsB);
            ILArray<double> epsilon_x_B = ILMath.norm(checkB - recoloredPixelsB, 2);

            // Largest absolute fitted value across all three channels.
            double maxOverall = 0.0;
            for (int i = 0; i < M; i++)
            {
                maxOverall = Math.Max(Math.Abs(xR.GetValue(i, 0)), maxOverall);
                maxOverall = Math.Max(Math.Abs(xG.GetValue(i, 0)), maxOverall);
                maxOverall = Math.Max(Math.Abs(xB.GetValue(i, 0)), maxOverall);
            }

            //transferfunctions
             List<TransferControlPoint> colorCP = GameProperties.Instance.colorControlPoints;
             // Sorts the shared GameProperties list in place, which reorders it for every other
             // user as well. Fitted value i is paired with the i-th point in isoValue order, so
             // setTFWeights column indices should follow that order.
             colorCP.Sort(delegate(TransferControlPoint cp1, TransferControlPoint cp2) { return (cp1.isoValue.CompareTo(cp2.isoValue)); });

             // C holds the deltas and X, Y and Z hold the delta-scaled colours. Solving C·x ≈ X
             // for one unknown gives Σδ²c/Σδ², so deltas [1,1] with reds 0.2 and 0.6 give 0.4, and
             // deltas [1,0] give 0.2.
             ILArray<double> C = ILMath.zeros(M, 1);
             ILArray<double> X = ILMath.zeros(M, 1);
             ILArray<double> Y = ILMath.zeros(M, 1);
             ILArray<double> Z = ILMath.zeros(M, 1);

             for (int i = 0; i < M; i++)
             {
                 C.SetValue(delta[i], i, 0);
                 X.SetValue(colorCP[i].color.X * delta[i], i, 0);
                 Y.SetValue(colorCP[i].color.Y * delta[i], i, 0);
                 Z.SetValue(colorCP[i].color.Z * delta[i], i, 0);
             }
             ILArray<double> xCVDR = ILMath.linsolve(C, X);
             ILArray<double> xCVDG = ILMath.linsolve(C, Y);
             ILArray<double> xCVDB = ILMath.linsolve(C, Z);

             // The same residual check applied to the shared-colour fit.
             ILArray<double> check2 = ILMath.multiply(C, xCVDR);
             ILArray<double> erRcb = ILMath.abs(check2 - X);
             ILArray<double> epsilon_xcvdR = ILMath.norm(erRcb, 2);

             ILArray<double> check3 = ILMath.multiply(C, xCVDG);
             ILArray<double> erGcb = ILMath.abs(check3 - Y);
             ILArray<double> epsilon_xcvdG = ILMath.norm(erGcb, 2);

             ILArray<double> check4 = ILMath.multiply(C, xCVDB);
             ILArray<double> erBcb = ILMath.abs(check4 - Z);
             ILArray<double> epsilon_xcvdB = ILMath.norm(erBcb, 2);

            //combine redundant computed control points with input ct
            for (int i = 0; i < M; i++)
            {
                // Example: with lambda 0.25, xR 0.8 and a shared red of 0.4, the result is
                // 0.75·0.8 + 0.25·0.4 = 0.7.
                xR.SetValue((1.0f - lambda) * xR.GetValue(i, 0) + lambda * xCVDR.GetValue(0, 0), i, 0);
                xG.SetValue((1.0f - lambda) * xG.GetValue(i, 0) + lambda * xCVDG.GetValue(0, 0), i, 0);
                xB.SetValue((1.0f - lambda) * xB.GetValue(i, 0) + lambda * xCVDB.GetValue(0, 0), i, 0);
            }

            cvdColorCP = new List<TransferControlPoint>();
            for (int i = 0; i < M; i++)
            {
                // Each fitted colour takes the isoValue of the sorted input point at the same
                // index.
                cvdColorCP.Add(new TransferControlPoint((float)xR.GetValue(i, 0), (float)xG.GetValue(i, 0), (float)xB.GetValue(i, 0), colorCP[i].isoValue));
            }

            // Publishes the fitted points through the shared GameProperties instance.
            GameProperties.Instance.cvdColorControlPoints = cvdColorCP;

        //transfer function color

            float factor = 0.0f;
            Color[] colors = new Color[256];
            // Sorting again keeps the lookup loops below in ascending isoValue order.
            cvdColorCP.Sort(delegate(TransferControlPoint p1, TransferControlPoint p2) { return p1.isoValue.CompareTo(p2.isoValue); });
            //Look up empty regions before first cp
            for (int k = 0; k < cvdColorCP[0].isoValue; k++)
            {
                // Entries below the first isoValue are transparent black. isoValues index the
                // 256-entry array directly, so they must lie in 0–255.
                colors[k] = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            }
            //Interpolate colors
            for (int cpIndex = 0; cpIndex < cvdColorCP.Count - 1; cpIndex++)
            {
                for (int k = cvdColorCP[cpIndex].isoValue; k <= cvdColorCP[cpIndex + 1].isoValue; k++)
                {
                    // Example: points at 10 and 20 give k = 15 a factor of 0.5. The shared
                    // endpoint is written by both neighbouring segments with the same colour.
                    factor = (k - cvdColorCP[cpIndex].isoValue) / ((float)(cvdColorCP[cpIndex + 1].isoValue - cvdColorCP[cpIndex].isoValue));
                    // Color clamps fitted values outside 0–1 when it converts them.
                    colors[k] = Color.Lerp(new Color(cvdColorCP[cpIndex].color), new Color(cvdColorCP[cpIndex + 1].color), factor);

                }
            }
            // Entries above the last isoValue are also transparent black.
            for (int k = cvdColorCP[cvdColorCP.Count - 1].isoValue + 1; k < 256; k++)
            {
                colors[k] = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            }

            // The previous call's texture is disposed, so a reference obtained earlier through
            // CVDtransferFunction becomes unusable.
            if (cvdTransferTexture != null)
                cvdTransferTexture.Dispose();
            cvdTransferTexture = new Texture2D(graphics, 256, 1, false, SurfaceFormat.Color);
            cvdTransferTexture.SetData<Color>(colors);
            // Written to CVDTF.png on every call, regardless of debugOutput.
            saveScreenshot(cvdTransferTexture, "CVDTF", "png");
            return cvdTransferTexture;
        }

        public void setTFWeights(Texture2D weights, int controlPointIdx)
        {
            // Indices of M or higher are ignored, leaving the matrices unchanged.
            if (controlPointIdx >= M)
                return;

            Rgba64[] weightsColor = new Rgba64[weights.Width * weights.Height];
            weights.GetData<Rgba64>(weightsColor);

            for (int i = 0; i < selectedPixels.Length; ++i)
            {
                // The index uses weights.Width, so the weights texture must have the recoloured
                // image's dimensions for the sampled positions to line up.
                int selectedPixelidx = (selectedPixels[i].X) + (selectedPixels[i].Y) * weights.Width;

                Vector4 weight = weightsColor[selectedPixelidx].ToVector4();


                // Overwrites column controlPointIdx, with row i matching sampled pixel i in every
                // channel.
                omegaWeightsR.SetValue(weight.X, i, controlPointIdx);
                omegaWeightsG.SetValue(weight.Y, i, controlPointIdx);
                omegaWeightsB.SetValue(weight.Z, i, controlPointIdx);
                // Prints once per sampled pixel, so each call writes Nr lines.
                if (GameProperties.Instance.debugOutput)
                {
                    Console.WriteLine("Weights for CP:" + controlPointIdx + ":" + weight.X + "," + weight.Y + "," + weight.Z + "," + weight.W);
                }
            }
        }
    }
}
