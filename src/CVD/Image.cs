/*
 * Runs a fixed chain of full-screen shader passes on the GPU, either to simulate how an image
 * looks under a chosen color vision deficiency or to recolor it for that viewer. Callers assign
 * the nine RecolorShader instances and the source texture through the properties, then call
 * SimulatePerception or Recolor. Each pass binds the previous pass's output to its shader, draws
 * into its own render target, and stores that target in a texture field that the next pass reads.
 * The deficiency name picks an angle, from which a pair of opposite X-axis rotations is built for
 * the conversion shaders at both ends of the chain. Recolor also builds a fresh random-offset
 * lookup texture on the CPU, and when the global shader debug flag is on each stage is written to
 * a numbered image file.
 */
using System;
using System.Linq;
using bridaNo;
using bridaNo.Effects;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using System.IO;

namespace bridaNo.CVD
{
    /// <summary>
    /// Manages the framework of projections and operations for recoloring images for color vision assitance
    /// </summary>
    class Image
    {
        /// <summary>
        /// Replaced by the device passed to SimulatePerception or Recolor, so all passes draw on
        /// whichever device was given last.
        /// </summary>
        GraphicsDevice device;
        /// <summary>
        /// Created anew on each SimulatePerception or Recolor call, disposing the previous one; it
        /// is null until the first call, so DrawSprite and DrawSprite3 need one of those calls
        /// first.
        /// </summary>
        SpriteBatch spriteBatch;

        /// <summary>
        /// Rotation by angle about the X axis, sent to the Lab-to-RGB shader; rotationToLMS is its
        /// inverse, built from the negated angle, and goes to the RGB-to-Lab shader. Rotating about
        /// X keeps a vector's first component and turns the second and third.
        /// </summary>
        Matrix rotationFromLMS;
        Matrix rotationToLMS;
        /// <summary>
        /// Degrees, chosen by SetAngle from the deficiency name; SetMatrix converts it to radians.
        /// </summary>
        float angle;

        string colorVisionDeficency;

        /// <summary>
        /// Size used for every draw rectangle and for the noise texture; taken from whichever of
        /// ImageToSimulate or ReferenceImageRGB was assigned last, not from the render targets.
        /// </summary>
        int width;
        int height;

        /// <summary>
        /// Each pass owns one target; the tex_ fields below hold references to these targets, so a
        /// later run that redraws a target also changes what the matching texture field shows.
        /// </summary>
        RenderTarget2D target_lms;
        RenderTarget2D target_rgbToLab;
        RenderTarget2D target_contrastLoss;
        RenderTarget2D target_predominantComponent;
        RenderTarget2D target_eigenVector;
        RenderTarget2D target_projection;
        RenderTarget2D target_maxProjectionEffect;
        RenderTarget2D target_enhanceContrast;
        RenderTarget2D target_labToRGB;

        RecolorShader shader_lms;
        RecolorShader shader_rgbToLab;
        RecolorShader shader_contrastLoss;
        RecolorShader shader_predominantComponent;
        RecolorShader shader_eigenVector;
        RecolorShader shader_projection;
        RecolorShader shader_maxProjectionEffect;
        RecolorShader shader_enhanceContrast;
        RecolorShader shader_labToRGB;

        Texture2D toSimulate;
        Texture2D referenceImageRGB;
        Texture2D noiseTexture;
        Texture2D tex_lab;
        Texture2D tex_contrastLost;
        Texture2D tex_predominantComponent;
        Texture2D tex_eigenVectors;
        Texture2D tex_projected;
        Texture2D tex_maxProjectedEffect;
        /// <summary>
        /// Also filled by ProjectToReducedLMS in the simulation path, so ConvertLabToRGB reads this
        /// one field in both paths.
        /// </summary>
        Texture2D tex_enhancedContrast;
        Texture2D recoloredImage;

        #region read/write for texture/matrix/cvd handling

        public Matrix RotationFromLMS
        {
            get { return rotationFromLMS; }
            set { rotationFromLMS = value; }
        }

        public Matrix RotationToLMS
        {
            get { return rotationToLMS; }
            set { rotationToLMS = value; }
        }

        public Texture2D ImageToSimulate
        {
            get { return toSimulate; }
            // Assigning null throws here when Width is read; width and height follow the new
            // image.
            set
            {
                toSimulate = value;
                width = toSimulate.Width;
                height = toSimulate.Height;
            }
        }

        public Texture2D RecoloredImage
        {
            get { return recoloredImage; }
            set { recoloredImage = value; }
        }

        public string ColorVisionDeficency
        {
            get { return colorVisionDeficency; }
            // Angle is recomputed before the matrices because SetMatrix reads it.
            // SimulatePerception and Recolor reload the name from GameProperties, so a value set
            // here holds only until the next of those calls.
            set
            {
                colorVisionDeficency = value;
                SetAngle();
                SetMatrix();
            }
        }

        public Texture2D ReferenceImageRGB
        {
            get { return referenceImageRGB; }
            set
            {
                // Overwrites the size set by ImageToSimulate; Recolor draws with whichever size
                // was set last.
                referenceImageRGB = value;
                width = referenceImageRGB.Width;
                height = referenceImageRGB.Height;
            }
        }

        public Texture2D LabImage
        {
            get { return tex_lab; }
            set { tex_lab = value; }
        }

        public Texture2D NoiseTexture
        {
            get { return noiseTexture; }
            set
            {
                noiseTexture = value;
                Console.WriteLine("noise texture initialized");
            }
        }

        public RecolorShader LMSShader
        {
            get { return shader_lms; }
            set { shader_lms = value; }
        }

        public RecolorShader RGBtoLab_Shader
        {
            get { return shader_rgbToLab; }
            set { shader_rgbToLab = value; }
        }

        public RecolorShader ContrastLoss_Shader
        {
            get { return shader_contrastLoss; }
            set { shader_contrastLoss = value; }
        }

        public RecolorShader PredominantComponent_Shader
        {
            get { return shader_predominantComponent; }
            set { shader_predominantComponent = value; }
        }

        public RecolorShader EigenVector_Shader
        {
            get { return shader_eigenVector; }
            set { shader_eigenVector = value; }
        }

        public RecolorShader Projection_Shader
        {
            get { return shader_projection; }
            set { shader_projection = value; }
        }

        public RecolorShader MaxProjectionEffect_Shader
        {
            get { return shader_maxProjectionEffect; }
            set { shader_maxProjectionEffect = value; }
        }

        public RecolorShader EnhanceContrast_Shader
        {
            get { return shader_enhanceContrast; }
            set { shader_enhanceContrast = value; }
        }

        public RecolorShader LabToRGB_Shader
        {
            get { return shader_labToRGB; }
            set { shader_labToRGB = value; }
        }
        #endregion
    
        #region CTOR and set funcs
        /// <summary>
        /// saveDebugTextures starts false, so the constructor always copies the global shader debug
        /// flag into it; debugOutput has no setter here and stays false.
        /// </summary>
        bool saveDebugTextures = false;
        bool debugOutput = false;

        /// <summary>
        /// Creates the nine render targets but none of the shaders or input textures; those must be
        /// assigned through the properties before SimulatePerception or Recolor.
        /// </summary>
        public Image(GraphicsDevice _device, String _colorVisionDeficency)
        {
            if (!saveDebugTextures)
            {
                saveDebugTextures = GameProperties.Instance.shaderDebugMode;
            }

            device = _device;
            colorVisionDeficency = _colorVisionDeficency;

            // Angle must be set before SetMatrix, which reads it.
            SetAngle();
            SetMatrix();

            PresentationParameters pp = device.PresentationParameters;

            // Rgba64 stores 16 bits per channel, so values passed between stages keep more
            // precision than an 8-bit color target would give.
            SurfaceFormat format = SurfaceFormat.Rgba64;
            // These locals shadow the width and height fields: the targets take the back buffer
            // size, while draws use the fields set by the image properties.
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            DepthFormat depthStencilFormat = pp.DepthStencilFormat;
            int multiSampleCount = pp.MultiSampleCount;

            target_lms = new RenderTarget2D(device, width, height, false, format, depthStencilFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            target_rgbToLab = new RenderTarget2D(device, width, height, false, format, depthStencilFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            target_contrastLoss = new RenderTarget2D(device, width, height, false, format, depthStencilFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            target_predominantComponent = new RenderTarget2D(device, width, height, false, format, depthStencilFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            target_maxProjectionEffect = new RenderTarget2D(device, width, height, false, format, depthStencilFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            target_eigenVector = new RenderTarget2D(device, width, height, false, format, depthStencilFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            target_projection = new RenderTarget2D(device, width, height, false, format, depthStencilFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            target_enhanceContrast = new RenderTarget2D(device, width, height, false, format, depthStencilFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            target_labToRGB = new RenderTarget2D(device, width, height, false, format, depthStencilFormat, multiSampleCount, RenderTargetUsage.DiscardContents);

            if (debugOutput)
            {
                Console.WriteLine("Image class instanciated");
            }
        }

        /// <summary>
        /// Maps the three known names to fixed angles; any other name, null included, falls to
        /// default and gets the same angle as deuteranopy.
        /// </summary>
        private void SetAngle()
        {
            switch (colorVisionDeficency)
            {
                case "protanopy":
                    angle = -11.47f;
                    break;
                case "deuteranopy":
                    angle = -8.1f;
                    break;
                case "tritanopy":
                    angle = 46.37f;
                    break; 
                default:
                    angle = -8.1f; // Deuteranopy...
                    break;
            }
            if (debugOutput)
            {
                Console.WriteLine("angle set to " + this.angle);
            }
        }

        private void SetMatrix()
        {
            // Angle -8.1 becomes about -0.1414 radians; the second matrix uses +0.1414, so the
            // product of the two is the identity.
            this.rotationFromLMS = Matrix.CreateRotationX(MathHelper.ToRadians(angle));
            this.rotationToLMS = Matrix.CreateRotationX(MathHelper.ToRadians(-1f * angle));
            if (debugOutput)
            {
                Console.WriteLine("rotation matrix set to: " + this.rotationFromLMS);
            }
        }

        /// <summary>
        /// For each pixel, stores the coordinates of a randomly offset nearby pixel in
        /// noiseTexture, which InitContrastLoss_Shader then binds. noiseTexture must already exist
        /// at width × height, as ContrastLoss ensures.
        /// </summary>
        private void SetNoiseTexture()
        {
            if (debugOutput)
            {
                Console.WriteLine("setting noise texture");
            }

            Color[] _noiseData = new Color[width * height];

            // The offset spread grows with the square root of the smaller side. For 800×600:
            // sqrt(2·600) ≈ 34.64, times 2/π gives stdDev ≈ 22.05 pixels.
            double length = Math.Sqrt(2f * Math.Min(width, height));
            float stdDev = (float)(length * (2.0 / Math.PI));

            Color noiseMax = new Color(0.0f, 0.0f, 0.0f, 1.0f);
            int howMany = 0;

            // A new Random with the default seed per call, so the noise pattern generally differs
            // between Recolor runs.
            System.Random noiseRand = new System.Random();

            // The loops go column by column, but index = h * width + w still fills the array in
            // row-major order, as SetData expects.
            for (int w = 0; w < width; w++)
            {
                for (int h = 0; h < height; h++)
                {
                    // Both names alias the same Random, so each pixel takes four consecutive draws
                    // from one sequence.
                    System.Random paramXRand = noiseRand;
                    double paramX_1 = paramXRand.NextDouble();
                    double paramX_2 = paramXRand.NextDouble();

                    // Box-Muller transform: two uniform values in [0, 1) give one standard normal
                    // sample.
                    double RNGparamX = Math.Sqrt(-2 * Math.Log(paramX_1)) * Math.Sin(2 * Math.PI * paramX_2);

                    System.Random paramYRand = noiseRand;
                    double paramY_1 = paramYRand.NextDouble();
                    double paramY_2 = paramYRand.NextDouble();

                    double RNGparamY = Math.Sqrt(-2 * Math.Log(paramY_1)) * Math.Sin(2 * Math.PI * paramY_2);

                    int index = h * width + w;

                    // The offset is clamped to the image and floored. With stdDev 22.05, w = 5 and
                    // a sample of -1.2: 5 - 26.46 = -21.46, clamped to 0, so wIndex = 0; near the
                    // right edge the result clamps to width - 1.
                    int wIndex = (int)Math.Floor(Math.Max(Math.Min(w + stdDev * RNGparamX, width - 1.0), 0.0));
                    int hIndex = (int)Math.Floor(Math.Max(Math.Min(h + stdDev * RNGparamY, height - 1.0), 0.0));

                    try
                    {
                        Vector4 col;
                        // Stores the pixel centre of the chosen neighbour as a 0..1 coordinate in
                        // red and green, with blue 0 and alpha 1; Color converts each component to
                        // one byte.
                        col = new Vector4((wIndex + 0.5f) / width, (hIndex + 0.5f) / height, 0.0f, 1.0f);
                        _noiseData[index] = new Color(col);

                        // Only tracks the largest channel values and counts fully white pixels for
                        // the debug log; the noise data is not changed.
                        if (saveDebugTextures)
                        {

                            Color c = _noiseData[index];

                            if (c.R > noiseMax.R)
                            {
                                noiseMax.R = c.R;
                            }
                            if (c.G > noiseMax.G)
                            {
                                noiseMax.G = c.G;
                            }
                            if (c.B > noiseMax.B)
                            {
                                noiseMax.B = c.B;
                            }

                            if (c.R >= 255 && c.G >= 255 && c.B >= 255)
                            {
                                howMany++;
                            }
                        }
                        
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("index=" + index + "  EXCEPTION!!!!!!!!!!!!!!!!!!!!!! " + e);
                        throw;
                    }
                }
            }

            try
            {
                if (debugOutput)
                {
                    Console.WriteLine("max =" + noiseMax);
                    Console.WriteLine("count =" + howMany);

                    Console.WriteLine("set values to texture");
                }
                // SetData with only an array writes mip level 0 and needs exactly width * height
                // elements, matching the texture ContrastLoss creates.
                noiseTexture.SetData(_noiseData);
            }
            catch (Exception e)
            {
                Console.WriteLine("  EXCEPTION!!!!!!!!!!!!!!!!!!!!!! " + e);
                throw;
            }

            if (debugOutput)
            {
                Console.WriteLine("noise texture set");
            }
        
        }

        #endregion

        #region init shaders
        /// <summary>
        /// Must run after EnhanceContrast or ProjectToReducedLMS, since it binds
        /// tex_enhancedContrast; rotationFromLMS is the inverse of the rotation given to the
        /// RGB-to-Lab shader.
        /// </summary>
        private void InitLabtoRGB_Shader()
        {
            if (debugOutput)
            {
                Console.WriteLine("initializing L*a*b* to RGB shader");
            }
            shader_labToRGB.EnhancedContrast_tex = tex_enhancedContrast;
            shader_labToRGB.RotationMatrix = rotationFromLMS;
            shader_labToRGB.SetEffectParameter_labToRGB();
        }

        /// <summary>
        /// Binds three earlier outputs, so ConvertRGBtoLab, ProjectOntoLMSplane and
        /// MaxProjectionEffect must all have run in this Recolor call.
        /// </summary>
        private void InitEnhanceContrast_Shader()
        {
            if (debugOutput)
            {
                Console.WriteLine("initializing Result Color shader");
            }
            shader_enhanceContrast.SetEffectParameter_EnhanceContrast(tex_maxProjectedEffect, tex_projected, tex_lab);
        }

        /// <summary>
        /// Binds tex_projected, so ProjectOntoLMSplane must have run first.
        /// </summary>
        private void initMaxProjectionEffect_Shader()
        {
            if (debugOutput)
            {
                Console.WriteLine("initializing PCA4 Reduction shader");
            }
            shader_maxProjectionEffect.SetEffectParameter_MaxProjectionEffect(tex_projected);
        }

        /// <summary>
        /// Reads tex_lab and tex_eigenVectors, set by ConvertRGBtoLab and ComputeEigenVectors.
        /// </summary>
        private void InitProjection_Shader()
        {
            if (debugOutput)
            {
                Console.WriteLine("initializing Projection shader");
            }
            shader_projection.SetEffectParameter_Projection(tex_lab, tex_eigenVectors);
        }

        private void InitEigenVector_Shader()
        {
            if (debugOutput)
            {
                Console.WriteLine("initializing EigenVector shader");
            }
            shader_eigenVector.SetEffectParameter_EigenVectors(tex_predominantComponent);
        }

        private void initPredominantComponenet_Shader()
        {
            if (debugOutput)
            {
                Console.WriteLine("initializing Predominant Component shader");
            }
            shader_predominantComponent.SetEffectParameter_PredominantComponenet(tex_contrastLost);
        }

        /// <summary>
        /// Needs noiseTexture filled by SetNoiseTexture first; ContrastLoss does both, in that
        /// order.
        /// </summary>
        private void InitContrastLoss_Shader()
        {
            if (debugOutput)
            {
                Console.WriteLine("initializing Contrast Loss shader");
            }
            shader_contrastLoss.SetEffectParameter_ContrastLoss(tex_lab, noiseTexture);
        }

        /// <summary>
        /// The source image is set as the shader's RGBTexture, besides being the sprite DrawSprite3
        /// draws.
        /// </summary>
        private void InitRGBToLab_Shader(Texture2D _imageToConvert)
        {
            if (debugOutput)
            {
                Console.WriteLine("initializing RGB to lab shader");
            }
            shader_rgbToLab.RGBTexture = _imageToConvert;
            shader_rgbToLab.RotationMatrix = rotationToLMS;
            shader_rgbToLab.SetEffectParameter_RGBtoLab();
        }

        /// <summary>
        /// Binds tex_lab, which ProjectToReducedLMS refreshes from target_rgbToLab just before this
        /// call.
        /// </summary>
        private void InitLMSShader()
        {
            if (debugOutput)
            {
                Console.WriteLine("initializing LMS shader");
            }
            shader_lms.SetEffectParameter_LMS(tex_lab);
        }

        #endregion

        #region simulate and recolor perceptual deficency
        /// <summary>
        /// Simulates the perception of color-vision deficency and displays it in the passed GraphicsDevice.
        /// </summary>
        /// <param name="_device">the GraphicsDevice on which the simulated image should be displayed</param>
        public void SimulatePerception(GraphicsDevice _device)
        {
            if (debugOutput)
            {
                Console.WriteLine("start simulatin perception");
            }

            // Adopts the caller's device, so every later pass and the new SpriteBatch use it.
            this.device = _device;

            // Unlike Recolor, this method returns with the depth state still set to None.
            device.DepthStencilState = DepthStencilState.None; // statt zBuffer=false

            // Reads the deficiency from the global settings on each call, bypassing the property
            // setter, so SetAngle and SetMatrix are called explicitly after it.
            colorVisionDeficency = GameProperties.Instance.CVD;

            SetAngle();
            SetMatrix();

            // A SpriteBatch is bound to the device it was created with, so it is rebuilt on each
            // call.
            if (this.spriteBatch != null)
                this.spriteBatch.Dispose();
            this.spriteBatch = new SpriteBatch(device);

            // Three-pass path: the LMS pass writes into tex_enhancedContrast, so ConvertLabToRGB
            // needs no special case.
            this.ConvertRGBtoLab(this.toSimulate);
            this.ProjectToReducedLMS();
            this.ConvertLabToRGB();
        }

        /// <summary>
        ///  Recolors the loaded image for better perception by those with color vision deficency.
        /// </summary>
        /// <param name="_device">the graphics device the recolored image is to be displayed</param>
        public void Recolor(GraphicsDevice _device)
        {
            if (debugOutput)
            {
                Console.WriteLine("start recoloring");
            }
            this.device = _device;

            device.DepthStencilState = DepthStencilState.None; // statt zBuffer=false

            colorVisionDeficency = GameProperties.Instance.CVD;

            SetAngle();
            SetMatrix();

            if (this.spriteBatch != null)
                this.spriteBatch.Dispose();
            this.spriteBatch = new SpriteBatch(device);

            // Order matters: each step reads the texture field the previous one wrote, and
            // ContrastLoss sizes its noise from the width and height set with the reference image.
            this.ConvertRGBtoLab(this.referenceImageRGB);
            this.ContrastLoss();
            this.PredominantComponent();
            this.ComputeEigenVectors();
            this.ProjectOntoLMSplane();
            this.MaxProjectionEffect();
            this.EnhanceContrast();
            this.ConvertLabToRGB();

            // Restores default depth testing for later drawing.
            device.DepthStencilState = DepthStencilState.Default;
        }

        private void ProjectToReducedLMS()
        {
            // Reassigns tex_lab from the RGB-to-Lab target, which ConvertRGBtoLab has just filled.
            tex_lab = target_rgbToLab;
            InitLMSShader();
            device.SetRenderTarget(target_lms);
            DrawSprite(tex_lab, shader_lms);
            device.SetRenderTarget(null);   // Ziel-Surface wieder leeren
            tex_enhancedContrast = target_lms;
            
            if (saveDebugTextures)
            {
                // The simulated result is saved here as stage 0, while still in the space before
                // the final conversion to RGB.
                saveScreenshot(tex_enhancedContrast, "0_simulated", "png");
            }
            if (debugOutput)
            {
                Console.WriteLine("ProjectToReducedLMS done");
            }
        }

        private void ConvertRGBtoLab(Texture2D _imageToConvert)
        {
            InitRGBToLab_Shader(_imageToConvert);
            device.SetRenderTarget(target_rgbToLab);
            DrawSprite3(_imageToConvert, shader_rgbToLab);
            device.SetRenderTarget(null);   // Ziel-Surface wieder leeren
            // RenderTarget2D derives from Texture2D, so the target itself becomes the input for
            // later passes; nothing is copied.
            tex_lab = target_rgbToLab;

            if (saveDebugTextures)
            {
                saveScreenshot(_imageToConvert, "1_reference", "png");
                saveScreenshot(tex_lab, "2_rgbToLab", "png");
            }
            if (debugOutput)
            {
                Console.WriteLine("ConvertRGBtoLab done");
            }
        }

        private void ContrastLoss()
        {
            if (noiseTexture != null)
                noiseTexture.Dispose();
            // A mipmapped Color texture at the current image size; the previous noise texture is
            // disposed above before it is replaced.
            noiseTexture = new Texture2D(device, width, height, true, SurfaceFormat.Color);
            SetNoiseTexture();
            InitContrastLoss_Shader();
            device.SetRenderTarget(target_contrastLoss);
            DrawSprite3(tex_lab, shader_contrastLoss);
            device.SetRenderTarget(null);   // Ziel-Surface wieder leeren
            tex_contrastLost = target_contrastLoss;

            if (saveDebugTextures)
            {
                saveScreenshot(tex_contrastLost, "3_ContrastLoss", "png");
                saveScreenshot(noiseTexture, "noiseTexture", "png");
            }
            if (debugOutput)
            {
                Console.WriteLine("ContrastLoss done");
            }
        }

        private void PredominantComponent()
        {
            initPredominantComponenet_Shader();
            device.SetRenderTarget(target_predominantComponent);
            DrawSprite3(tex_contrastLost, shader_predominantComponent);
            device.SetRenderTarget(null);   // Ziel-Surface wieder leeren
            tex_predominantComponent = target_predominantComponent;

            if (saveDebugTextures)
            {
                saveScreenshot(tex_predominantComponent, "4_PredominantComponent", "png");
            }
            if (debugOutput)
            {
                Console.WriteLine("PCAPredominantComponent done");
            }
        }

        private void ComputeEigenVectors()
        {
            this.InitEigenVector_Shader();
            device.SetRenderTarget(target_eigenVector);
            // Uses DrawSprite, with non-premultiplied blending and a black tint, instead of
            // DrawSprite3.
            DrawSprite(tex_predominantComponent, shader_eigenVector);
            device.SetRenderTarget(null);   // Ziel-Surface wieder leeren
            tex_eigenVectors = target_eigenVector;

            if (saveDebugTextures)
            {
                saveScreenshot(tex_eigenVectors, "5_EigenVectors", "png");
            }
            
            if (debugOutput)
            {
                Console.WriteLine("ComputeEigenVectors done");
            }
        }

        private void ProjectOntoLMSplane()
        {
            this.InitProjection_Shader();

            device.SetRenderTarget(target_projection);
            // Draws the eigenvector texture through the projection shader, which also has tex_lab
            // bound.
            DrawSprite(tex_eigenVectors, this.Projection_Shader);
            device.SetRenderTarget(null);   // Ziel-Surface wieder leeren
            
            tex_projected = target_projection;

            if (saveDebugTextures)
            {
                saveScreenshot(tex_projected, "6_Projections", "png");
            }
            
            if (debugOutput)
            {
                Console.WriteLine("ProjectOntoLMSplane done");
            }
            
        }

        private void MaxProjectionEffect()
        {
            initMaxProjectionEffect_Shader();
            device.SetRenderTarget(target_maxProjectionEffect);
            DrawSprite3(tex_projected, shader_maxProjectionEffect);
            device.SetRenderTarget(null);   // Ziel-Surface wieder leeren
            tex_maxProjectedEffect = target_maxProjectionEffect;

            if (saveDebugTextures)
            {
                saveScreenshot(tex_maxProjectedEffect, "7_MaxProjectionEffect", "png");
            }
            if (debugOutput)
            {
                Console.WriteLine("MaxProjectionEffect done");
            }
        }

        private void EnhanceContrast()
        {
            InitEnhanceContrast_Shader();
            device.SetRenderTarget(target_enhanceContrast);
            DrawSprite3(tex_maxProjectedEffect, shader_enhanceContrast);
            device.SetRenderTarget(null);   // Ziel-Surface wieder leeren
            tex_enhancedContrast = target_enhanceContrast;

            if (saveDebugTextures)
            {
                saveScreenshot(tex_enhancedContrast, "8_EnhanceContrast", "png");
            }
            if (debugOutput)
            {
                Console.WriteLine("EnhanceContrast done");
            }
        }

        private void ConvertLabToRGB()
        {
            InitLabtoRGB_Shader();
            device.SetRenderTarget(target_labToRGB);

            DrawSprite3(tex_enhancedContrast, shader_labToRGB);

            device.SetRenderTarget(null);   // Ziel-Surface wieder leeren
            // Final output for both paths; the RecoloredImage getter returns this target, so the
            // next run overwrites it in place.
            recoloredImage = target_labToRGB;

            if (saveDebugTextures)
            {
                // The file name follows the global simulate flag, not which public method ran.
                if (GameProperties.Instance.simulate)
                {
                    saveScreenshot(recoloredImage, "9_SimulatedImage", "png");
                }
                else
                {
                    saveScreenshot(recoloredImage, "9_RecoloredImage", "png");
                }
            }
            if (debugOutput)
            {
                Console.WriteLine("ConvertLabToRGB done");
            }
        }

        /// <summary>
        /// draws a texture to the current RenderTarget by applying a shader
        /// </summary>
        /// <param name="tex">the texture to draw</param>
        /// <param name="shader">the shader that should be applied to the texture</param>
        public void DrawSprite(Texture2D tex, RecolorShader shader)
        {
            // Clears the bound render target first, so nothing from an earlier pass remains where
            // the sprite does not cover.
            device.Clear(Color.Black);
            device.BlendState = BlendState.NonPremultiplied;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, shader);
            // Fills the width × height rectangle; with a custom effect the tint reaches the shader
            // as vertex color, here black with full alpha.
            spriteBatch.Draw(tex, new Rectangle(0, 0, width, height), Color.Black);
            spriteBatch.End();
        }


        private void DrawSprite3(Texture2D tex, RecolorShader shader)
        {
            // Logs on every draw, whatever debugOutput is.
            Console.WriteLine("drawing sprite: " + tex.Name);
            device.Clear(Color.Black);
            // Alpha blending with a white tint, unlike DrawSprite's non-premultiplied blending and
            // black tint.
            device.BlendState = BlendState.AlphaBlend;

            try
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, shader);
            }
            catch (Exception e)
            {
                Console.WriteLine("EXCEPTION!!!!!!!!!!!!!!!!" + e);
                throw;
            }
            spriteBatch.Draw(tex, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
        }


        #endregion

        #region Save Screenshot

        /// <summary>
        /// saving screenshot
        /// </summary>
        /// <param name="texture">the texture to save as image</param>
        /// <param name="name">the name of the file (without extension)</param>
        /// <param name="ext">type of the file (png, jpg, ...)</param>
        void saveScreenshot(Texture2D texture, string name, string ext)
        {
            Console.WriteLine("saving " + name);
            try
            {
                // Appends the extension unless the fourth-last character is a dot. For
                // "3_ContrastLoss" that character is 'L', so the file becomes 3_ContrastLoss.png.
                // Names under four characters make ElementAt throw, which the catch below logs.
                if (!name.ElementAt(name.Length - 4).Equals('.'))
                    name = name + "." + ext;

                // File.Create overwrites an existing file, so each run replaces the previous debug
                // images in the working directory.
                using (FileStream titleStream = System.IO.File.Create(name))
                {
                    switch (ext)
                    {
                        case "png":
                            // Saves at the texture's own size, not at the width and height fields.
                            texture.SaveAsPng(titleStream, texture.Width, texture.Height);
                            break;
                        case "jpg":
                            texture.SaveAsJpeg(titleStream, texture.Width, texture.Height);
                            break;
                        default:
                            if (name.ElementAt(name.Length - 4).Equals('.'))
                                name = name.Substring(0, name.Length - 4);
                            name += ".png";
                            texture.SaveAsPng(titleStream, texture.Width, texture.Height);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // Save failures are only logged, so a failed screenshot never stops the pipeline.
                Console.WriteLine("Save Screenshot: ");
                Console.WriteLine(e);
            }
        }
        #endregion
    }
}
