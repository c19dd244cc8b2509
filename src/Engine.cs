/*
 * Renders loaded volume data into a window control, either as one full view or as a 2×2 split, and
 * derives recolored, CVD and simulated-perception images from the rendered volume. Work is driven
 * by flags on the shared GameProperties singleton. Update loads data, refreshes cameras, redraws
 * the box model's front and back faces into render targets and runs the recoloring,
 * transfer-function weighting and simulation steps when their triggers are set, clearing each flag
 * it handles. Draw renders only while engineState.drawData is set and data is loaded, and clears
 * that flag afterwards. Both passes share the cameras, viewports, render targets and shaders set
 * up in Initialize and LoadContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using bridaNo.Effects;
using bridaNo.CVD;

namespace bridaNo
{
    /// <summary>
    /// The Engine class handles the communication between the 
    /// main form of the application and the rendering engine.
    /// It renders the viewports and stores the final images.
    /// </summary>
    class Engine : VisXnaConrol
    {
        //Rendertargets needed for Volume rendering
        RenderTarget2D frontTarget;
        /// <summary>
        /// frontTarget and backTarget hold the box model drawn with counterclockwise and clockwise
        /// culling respectively; Update binds both to the volume, CVD and weight shaders as
        /// FrontFacesTexture and BackFacesTexture.
        /// </summary>
        RenderTarget2D backTarget;
        /// <summary>
        /// Full-control target that Draw switches to when a frame is to be saved, recolored or
        /// simulated; in Single mode it is the image handed to recoloring and simulation.
        /// </summary>
        RenderTarget2D sceneTarget;
        /// <summary>
        /// Holds the plain volume image of the Split4 CVD layout; dvrTexture is assigned this same
        /// object after drawing, and quadrant 0, recoloring and simulation read it through that
        /// field.
        /// </summary>
        RenderTarget2D dvrTarget;
        Texture2D dvrTexture;

        /// <summary>
        /// Uses Rgba64, 16 bits per channel, instead of the back buffer format; it receives one
        /// weight image per color control point, which CVDtf.setTFWeights reads back.
        /// </summary>
        RenderTarget2D cvdTarget;

        //ContentManager, spriteBatch, Font for info and main cameras clientsize
        ContentManager content;
        SpriteBatch spriteBatch;
        SpriteFont spriteBatchFont;

        /// <summary>
        /// Index 0 is the interactive 3D camera; indices 1 to 3 are the fixed orthographic cameras
        /// for top, side and front, matching the ViewMode mapping in Update and the slice choice in
        /// Draw.
        /// </summary>
        Camera[] cameras;
        /// <summary>
        /// Second interactive camera, re-aimed on each data load and kept sized to viewports[2] in
        /// Split4 mode.
        /// </summary>
        Camera cvdCamera;
        /// <summary>
        /// Whole-control viewport; OnSizeChanged keeps its size equal to the control, and
        /// setViewports splits it into the four quadrants.
        /// </summary>
        Viewport defaultViewport;
        /// <summary>
        /// Quadrants in the order top-left, top-right, bottom-left, bottom-right; setViewports
        /// replaces the whole array on each call.
        /// </summary>
        Viewport[] viewports;

        //current main viewport and cvd viewport
        int currentView;
        int currentCvdView;

        //the content of the application window
        private Data input;
        public Data Input
        {
            get { return input; }
            set { input = value; }
        }
        //which renderpass
        private int render = 3;
        /// <summary>
        /// Read once when the engine is constructed, so changing GameProperties.debugOutput later
        /// has no effect here; debugShader is copied from shaderDebugMode the same way in the
        /// constructor.
        /// </summary>
        private bool debugOutput = GameProperties.Instance.debugOutput;

        /// <summary>
        /// Counts Draw calls; the count only appears in debug log lines.
        /// </summary>
        int drawcount = 0;

        //Mesh model for volume rendering
        Model cubeModel;
        
        //Different techniques for dvr
        public VolumeShader shader;
        /// <summary>
        /// Built from the CVD volume effect with the final constructor flag set; it gets
        /// CVDTransferTexture from the optimization step in Update and is drawn in quadrant 2 only
        /// after CVDTFOptimized is set.
        /// </summary>
        public VolumeShader CVDshader;
        /// <summary>
        /// Draws the box once per color control point into cvdTarget with the CalculateColorWeights
        /// technique during optimization.
        /// </summary>
        public TFWeightsShader tfWeightsShader;
        /// <summary>
        /// The eight recolor shaders from here to labToRGB_Shader are created in LoadContent but
        /// attached to recoloredImage together, on the first recolor request.
        /// </summary>
        public RecolorShader rGBtoLab_Shader;
        public RecolorShader contrastLoss_Shader;
        public RecolorShader predominantComponent_Shader;
        public RecolorShader eigenVector_Shader;
        public RecolorShader projection_Shader;
        public RecolorShader maxProjectionEffect_Shader;
        public RecolorShader enhanceContrast_Shader;
        public RecolorShader labToRGB_Shader;
        /// <summary>
        /// Loaded from the same RGBtoLab and LabtoRGB asset names as rGBtoLab_Shader and
        /// labToRGB_Shader; ContentManager.Load returns its cached asset for a repeated name, so
        /// the Effect handed in is the one from the first load.
        /// </summary>
        public RecolorShader sim_RGBtoLab_Shader;
        public RecolorShader lMSShader;
        public RecolorShader sim_LabToRGB_Shader;

        //CVD && simulated perception classes
        Image recoloredImage;
        /// <summary>
        /// recoloredImage and simulatedImage are created on first use with the CVD setting current
        /// at that moment; a later change to GameProperties.CVD does not recreate them.
        /// </summary>
        Image simulatedImage;
        /// <summary>
        /// Rebuilt from the current recolored image each time an optimization is triggered.
        /// </summary>
        CVDtf cvdtf;

        /// <summary>
        /// Width and height last applied to the viewports and cameras; OnSizeChanged compares the
        /// control size against it and hands this same array to each camera as its client size.
        /// </summary>
        private int[] lastSize;

        /// <summary>
        /// Background image of the help screen that Draw shows while showInfoText is set.
        /// </summary>
        private Texture2D frameworkInfo;

        //debugging properties:
        private bool debugShader;
        /// <summary>
        /// Loaded only when shader debug mode is on; recoloring then uses it as the reference image
        /// in place of the rendered volume.
        /// </summary>
        private Texture2D rgbTestTex;

        /// <summary>
        /// Creates and initializes all cameras so that Initialize can configure indices 1 to 3
        /// later, and records the control size at construction for OnSizeChanged to compare
        /// against.
        /// </summary>
        public Engine()
        {
            //initializing cameras and setting current viewports
            cameras = new Camera[4];
            cameras[0] = new InteractiveCamera();
            cameras[0].Initialize();
            for (int i = 1; i < 4; i++)
            {
                cameras[i] = new Camera();
                cameras[i].Initialize();
            }
            cvdCamera = new InteractiveCamera();
            cvdCamera.Initialize();

            // The enum values of viewMode and cvdViewMode are cast straight to indices; for
            // viewMode, 0 to 3 match the camera array.
            currentView = (int)GameProperties.Instance.viewMode;
            currentCvdView = (int)GameProperties.Instance.cvdViewMode;

            //set TF and Input
            input = null;

            lastSize = new int[2] { Size.Width, Size.Height };

            debugShader = GameProperties.Instance.shaderDebugMode;

            if (debugOutput) Console.WriteLine("ENGINE STARTED");
        }

        /// <summary>
        /// Reuses a ContentManager already registered in Services, otherwise creates one rooted at
        /// "Content" and registers it so later lookups get the same instance; then registers the
        /// SpriteBatch and aims the three fixed cameras at the data origin.
        /// </summary>
        protected override void Initialize()
        {
            content = Services.GetService(typeof(ContentManager)) as ContentManager;
            if (content == null)
            {
                content = new ContentManager(Services, "Content");
                Services.AddService<ContentManager>(content);
            }
            //load and add spritebatch for 2D rendering
            spriteBatch = new SpriteBatch(GraphicsDevice);
            Services.AddService<SpriteBatch>(spriteBatch);

            //default cameras:
            //LH coordinate system
            #region standard camera settings
            cameras[1].CameraPosition = new Vector3(0.0f, 1.0f, 0.0f);
            // Camera 1 looks down from +Y, so it takes UnitZ as its up vector; with a target on
            // the Y axis, Vector3.Up would point along the view direction and a look-at view
            // matrix could not be formed. Cameras 2 and 3 look from +X and +Z and keep Vector3.Up.
            cameras[1].CameraTarget = GameProperties.Instance.dataOrigin;
            cameras[1].CameraUpVector = Vector3.UnitZ;
            cameras[1].SetPerspectiveProjecton = false;
            cameras[1].Initialize();

            cameras[2].CameraPosition = new Vector3(1.0f, 0.0f, 0.0f);
            cameras[2].CameraTarget = GameProperties.Instance.dataOrigin;
            cameras[2].CameraUpVector = Vector3.Up;
            cameras[2].SetPerspectiveProjecton = false;
            cameras[2].Initialize();

            cameras[3].CameraPosition = new Vector3(0.0f, 0.0f, 1.0f);
            cameras[3].CameraTarget = GameProperties.Instance.dataOrigin;
            cameras[3].CameraUpVector = Vector3.Up;
            cameras[3].SetPerspectiveProjecton = false;
            cameras[3].Initialize();
            #endregion standard camera settings

            // Fills the shared transfer-function lists with their default points before any data
            // is loaded.
            setInitialControlPoints();
        }

        protected override void LoadContent()
        {
            //load fonts and images
            spriteBatchFont = content.Load<SpriteFont>(@"Fonts\spriteFont1");
            frameworkInfo = content.Load<Texture2D>(@"Texture\framework_info");
            
            if (debugShader)
            {
                rgbTestTex = content.Load<Texture2D>(@"Texture\schiff");
            }
            //set default viewport
            defaultViewport = GraphicsDevice.Viewport;
            defaultViewport.Width = Size.Width;
            defaultViewport.Height = Size.Height;
            setViewports();

            //set rendertargets:
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            // The render targets below copy the back buffer's format, size, depth format and
            // sample count, except cvdTarget, which uses Rgba64.
            SurfaceFormat format = pp.BackBufferFormat;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            DepthFormat depthFormat = pp.DepthStencilFormat;
            int multiSampleCount = pp.MultiSampleCount;

            // With RenderTargetUsage.DiscardContents a target's contents are not guaranteed to
            // survive setting that target again, so each image has to be used before its target is
            // set for the next pass.
            frontTarget = new RenderTarget2D(GraphicsDevice, width, height, false, format,
                    depthFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            backTarget = new RenderTarget2D(GraphicsDevice, width, height, false, format,
                    depthFormat, multiSampleCount, RenderTargetUsage.DiscardContents);

            sceneTarget = new RenderTarget2D(GraphicsDevice, width, height, false, format,
                    depthFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            dvrTarget = new RenderTarget2D(GraphicsDevice, width, height, false, format,
                    depthFormat, multiSampleCount, RenderTargetUsage.DiscardContents);
            cvdTarget = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Rgba64,
                   depthFormat, multiSampleCount, RenderTargetUsage.DiscardContents); 

            Console.WriteLine("RENDERTARGETS created!");


            //load shader:
            if (debugOutput)
            {
                Console.WriteLine("trying to create shader");
            }
            // The two VolumeShaders differ only in their effect file and the final constructor
            // flag.
            shader = new VolumeShader(GraphicsDevice, content.Load<Effect>(@"Effects\volumeShader"), false);
            CVDshader = new VolumeShader(GraphicsDevice, content.Load<Effect>(@"Effects\volumeCVDShader"),true);

            //load additional shader for simple DVR recoloring
            tfWeightsShader = new TFWeightsShader(GraphicsDevice, content.Load<Effect>(@"Effects\TFWeights"));
            // Each RecolorShader receives the device, its effect and a name string; the eight
            // created here form the recoloring chain handed to recoloredImage in Update.
            rGBtoLab_Shader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\RGBtoLab"), "convertToLab");
            contrastLoss_Shader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\ContrastLoss"), "ContrastLoss");
            predominantComponent_Shader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\PredominantComponent"), "PredominantComponent");
            eigenVector_Shader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\EigenVector"), "EigenVector");
            projection_Shader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\Proj"), "Project");
            maxProjectionEffect_Shader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\MaxProjectionEffect"), "MaxProjectionEffect");
            enhanceContrast_Shader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\EnhanceContrast"), "EnhanceContrast");
            labToRGB_Shader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\LabtoRGB"), "convertToRGB");

            // These three form the simulation chain handed to simulatedImage; sim_RGBtoLab_Shader
            // and sim_LabToRGB_Shader are separate wrapper objects from those of the recoloring
            // chain.
            sim_RGBtoLab_Shader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\RGBtoLab"), "convertToLab");
            lMSShader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\LMS"), "LMS");
            sim_LabToRGB_Shader = new RecolorShader(GraphicsDevice, content.Load<Effect>(@"Effects\LabtoRGB"), "convertToRGB");
            //load model:
            cubeModel = content.Load<Model>(@"Models/box");
        }

        protected override void Update()
        {
            // Requests are served in a fixed order: data load, camera update, face targets and
            // transfer textures, then the CVD steps. Each of the first three blocks clears its own
            // flag after running, so a request is handled once until something sets the flag
            // again.
            if (debugOutput) Console.WriteLine("Engine Update Call number "+drawcount);

            // Loading replaces the Data control: the previous Data child is removed from Controls
            // and the transfer-function points are reset before the new file is read, so the old
            // dataset's points do not carry over.
            if (GameProperties.Instance.engineState.loadData)
            {
                if (input != null && this.Controls.Count > 0)
                {
                    foreach (System.Windows.Forms.Control ctr in this.Controls)
                    {
                        if (ctr is Data)
                        {
                            // The loop breaks right after Remove, so the Controls collection is
                            // not enumerated again once it has changed.
                            this.Controls.Remove(ctr);
                            input = null;
                            break;
                        }
                    }
                }
                setInitialControlPoints();

                // The path is the plain concatenation of dataDir and dataFilename, so dataDir has
                // to end with a path separator.
                input = new Data(GameProperties.Instance.dataDir + GameProperties.Instance.dataFilename);
                this.Controls.Add(input);

                //set the cameras so that you are looking straight towards the center of the volume
                Vector4 scale = input.scaleFactor;
                Vector3 dataDim = new Vector3(scale.X, scale.Y, scale.Z);
                Vector3 target = new Vector3(0.5f, 0.5f, 0.5f) * dataDim;
                target = Vector3.Transform(target, input.worldMatrix);

                // New camera objects replace the old ones, so rotation and zoom from the previous
                // dataset are discarded; the eye distance z = 2 does not depend on the data's
                // size.
                cameras[0] = new InteractiveCamera();
                cameras[0].CameraPosition = new Vector3(target.X, target.Y, 2f);
                cameras[0].CameraTarget = target;
                cameras[0].Initialize();

                cvdCamera = new InteractiveCamera();
                cvdCamera.CameraPosition = new Vector3(target.X, target.Y, 2f);
                cvdCamera.CameraTarget = target;
                cvdCamera.Initialize();

                //update shader
                shader.SetEffectParameter(
                    input.VolumeData,
                    input.volumeGradients, 
                    GameProperties.Instance.directLightPos,
                    input.stepSize * input.scaleSteps, 
                    GameProperties.Instance.baseSampleDist, 
                    input.scaleSteps, 
                    input.iterations,
                    0, input.scaleFactor, 
                    new Vector2(input.DataDimensions.X, input.DataDimensions.Y), 
                    input.slice);

                // The parameter call above passes stepSize times scaleSteps as the step size, 0 as
                // the side and only the X and Y data dimensions; DrawVolume rebinds most of these
                // on every draw. showInfoText is turned off here so Draw stops showing the help
                // screen once data is present.
                GameProperties.Instance.engineState.loadData = false;
                GameProperties.Instance.showInfoText = false;
                if (debugOutput) Console.WriteLine("load data done");
            }
            if (GameProperties.Instance.engineState.updateCamera)
            {
                if (debugOutput) Console.WriteLine("SETTING CAMERA");

                //update aspect ratio of the cameras and data
                if (GameProperties.Instance.viewportMode.Equals(ViewportMode.Single))
                {
                    // Single mode maps the view mode to a camera index, 0 for the 3D view and 1 to
                    // 3 for top, side and front, with 0 for any other value; only camera 0 follows
                    // the perspective setting, since cameras 1 to 3 keep the orthographic
                    // projection from Initialize.
                    currentView = 0;
                    switch (GameProperties.Instance.viewMode)
                    {
                        case ViewMode.VolView: currentView = 0; break;
                        case ViewMode.TopView: currentView = 1; break;
                        case ViewMode.SideView: currentView = 2; break;
                        case ViewMode.FrontView: currentView = 3; break;
                        default: currentView = 0; break;
                    }
                    if (currentView == 0)
                    {
                        cameras[currentView].SetPerspectiveProjecton = GameProperties.Instance.perspectiveProjection;
                    }
                    cameras[currentView].CameraInput = GameProperties.Instance.cameraInput;
                    cameras[currentView].Update();

                    // Data is given the active camera and its index only in Single mode; Split4
                    // leaves whatever it held before.
                    if (input != null)
                    {
                        //set camera for cvd:
                        input.Camera = cameras[currentView];
                        input.CurrentCamera = currentView;
                    }
                }
                else if (GameProperties.Instance.viewportMode.Equals(ViewportMode.Split4))
                {
                    // In Split4 each camera's client size is its quadrant's size, so its
                    // projection uses the quadrant's aspect ratio instead of the whole control's.
                    cameras[0].SetPerspectiveProjecton = GameProperties.Instance.perspectiveProjection;
                    cameras[0].CameraInput = GameProperties.Instance.cameraInput;
                    cameras[0].SetClientSize = new int[2] { viewports[0].Width, viewports[0].Height };
                    cameras[0].Update();

                    cvdCamera.SetPerspectiveProjecton = GameProperties.Instance.perspectiveProjection;
                    cvdCamera.CameraInput = GameProperties.Instance.cameraInput;
                    cvdCamera.SetClientSize = new int[2] { viewports[2].Width, viewports[2].Height };
                    cvdCamera.Update();

                    if (GameProperties.Instance.enableCVDView)
                    {
                        cvdCamera.SetPerspectiveProjecton = GameProperties.Instance.perspectiveProjection;
                        cvdCamera.CameraInput = GameProperties.Instance.cameraInput;
                        cvdCamera.SetClientSize = new int[2] { viewports[2].Width, viewports[2].Height };
                        cvdCamera.Update();
                    }
                    else
                    {
                        // Runs only when the CVD layout is off; cameras 1 to 3 then get quadrants
                        // 1 to 3, matching the index order Draw uses with DrawVolume(i).
                        for (int i = 1; i < cameras.Length; i++)
                        {
                            cameras[i].CameraInput = GameProperties.Instance.cameraInput;
                            cameras[i].SetClientSize = new int[2] { viewports[i].Width, viewports[i].Height };
                            cameras[i].Update();
                        }
                    }
                }
                //reset data:
                GameProperties.Instance.engineState.updateCamera = false;
                if (debugOutput) Console.WriteLine("CAMERA SET");
            }
            // Face pass: in Split4, or in Single mode on the 3D view, the box's front and back
            // faces are redrawn with cameras[0] into frontTarget and backTarget. Single-mode slice
            // views skip the redraw and keep the faces drawn last.
            if (GameProperties.Instance.engineState.updateData && input != null)
            {
                if (GameProperties.Instance.viewportMode.Equals(ViewportMode.Split4) || (GameProperties.Instance.viewportMode.Equals(ViewportMode.Single) && currentView == 0))
                {
                    // RenderPosition draws the box surfaces; counterclockwise culling below leaves
                    // only front faces in frontTarget, and clockwise culling leaves only back
                    // faces in backTarget.
                    GraphicsDevice.BlendState = BlendState.Additive;
                    shader.CurrentTechnique = shader.Techniques["RenderPosition"];
                    shader.SetEffectParameter(input.worldMatrix * cameras[0].ViewProjection, input.worldMatrix);
                    shader.SetEffectParameter(cameras[0].CameraPosition);

                    //render the frontfacing and backfacing vertices of the volume to images
                    if (render == 0)
                    {
                        //do not render front or backfaces OR volume
                        if (debugOutput) Console.WriteLine("don't draw frontfaces or backfaces or volume");
                    }
                    // render sets how many passes run: above 0 draws front faces, above 1 also
                    // back faces, and above 2, checked in Draw, the volume itself. It starts at 3
                    // and nothing in this class changes it.
                    if (render > 0)
                    {
                        //draw frontfaces
                        if (debugOutput) Console.WriteLine("1 DRAWING FRONTFACES");
                        GraphicsDevice.SetRenderTarget(frontTarget);
                        GraphicsDevice.Clear(Color.Black);
                        GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
                        // The face texture is unbound before drawing, so frontTarget is not bound
                        // as a shader input while it is the render target; backTarget is handled
                        // the same way below.
                        shader.FrontFacesTexture = null;
                        DrawVolume(0);
                        GraphicsDevice.SetRenderTarget(null);
                    }
                    if (render > 1)
                    {
                        //draw backfaces
                        if (debugOutput) Console.WriteLine("2 DRAWING BACKFACES");
                        GraphicsDevice.SetRenderTarget(backTarget);
                        GraphicsDevice.Clear(Color.Black);
                        GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
                        shader.BackFacesTexture = null;
                        DrawVolume(0);
                        GraphicsDevice.SetRenderTarget(null);
                    }
                    shader.FrontFacesTexture = frontTarget;
                    shader.BackFacesTexture = backTarget;

                    input.setControlpoints();
                    shader.TransferTexture = input.transferTexture;
                    shader.TransferTextureAlpha = input.transferTextureAlpha;
                }
                // The face targets are bound to both volume shaders in every mode, so slice views
                // and the CVD shader keep using the most recently drawn faces.
                shader.FrontFacesTexture = frontTarget; 
                CVDshader.FrontFacesTexture = frontTarget;
                shader.BackFacesTexture = backTarget;
                CVDshader.BackFacesTexture = backTarget;

                // setControlpoints runs before the transfer textures are read; CVDshader receives
                // only the alpha texture here, and its colors come from CVDTransferTexture set by
                // the optimization step.
                input.setControlpoints();
                shader.TransferTexture = input.transferTexture;
                shader.TransferTextureAlpha = input.transferTextureAlpha;

                CVDshader.TransferTextureAlpha = input.transferTextureAlpha;

                GameProperties.Instance.engineState.updateData = false;
                if (debugOutput) Console.WriteLine("data updated");
            }
            
            //needs to be at the end of update, so that dvr tech must already be initialized
            //----------------------------------------
            if (GameProperties.Instance.enableCVDView && input != null)
            {
                // recolor is set only when the recolored view is on, recolor is currently off and
                // triggerRecolor is set; every other combination clears it. Example: view on,
                // recolor off, trigger on gives recolor on, and the block below then runs once and
                // clears both recolor and triggerRecolor.
                if (GameProperties.Instance.recoloredView && !GameProperties.Instance.recolor && GameProperties.Instance.triggerRecolor)
                {
                    GameProperties.Instance.recolor = true;
                }
                else { GameProperties.Instance.recolor = false; }

                if (GameProperties.Instance.recolor)
                {
                    // A null RGBtoLab_Shader marks an Image that has not yet received its shaders,
                    // so the eight recolor shaders are attached only once.
                    if (recoloredImage == null)
                        recoloredImage = new Image(GraphicsDevice, GameProperties.Instance.CVD);
                    if (recoloredImage.RGBtoLab_Shader == null)
                    {
                        recoloredImage.RGBtoLab_Shader = rGBtoLab_Shader;
                        recoloredImage.ContrastLoss_Shader = contrastLoss_Shader;
                        recoloredImage.PredominantComponent_Shader = predominantComponent_Shader;
                        recoloredImage.EigenVector_Shader = eigenVector_Shader;
                        recoloredImage.Projection_Shader = projection_Shader;
                        recoloredImage.MaxProjectionEffect_Shader = maxProjectionEffect_Shader;
                        recoloredImage.EnhanceContrast_Shader = enhanceContrast_Shader;
                        recoloredImage.LabToRGB_Shader = labToRGB_Shader;
                    }

                    //get the reference image: DVR
                    if (debugShader)
                    {
                        recoloredImage.ReferenceImageRGB = rgbTestTex;
                    }
                    else
                    {
                        // Outside debug mode the reference image is the last volume render:
                        // dvrTexture in the Split4 layout, sceneTarget in Single mode.
                        if (GameProperties.Instance.viewportMode.Equals(ViewportMode.Split4))
                            recoloredImage.ReferenceImageRGB = dvrTexture;
                        else
                            recoloredImage.ReferenceImageRGB = sceneTarget;
                    }

                    recoloredImage.Recolor(GraphicsDevice);


                    GameProperties.Instance.recolor = false;
                    GameProperties.Instance.triggerRecolor = false;
                }

                // Optimization works on an existing recolored image: CVDtf selects its recolored
                // pixels into a mask, the box is drawn once per color control point into
                // cvdTarget, each weight image is handed to CVDtf by index, and CVDtf then builds
                // the CVD transfer texture.
                if (recoloredImage != null && GameProperties.Instance.cvdView && GameProperties.Instance.triggerOptimize)
                {
                    cvdtf = new CVDtf(recoloredImage.RecoloredImage, GraphicsDevice);
                    cvdtf.selectRecoloredPixels();

                    //set shader parameter
                    tfWeightsShader.SetEffectParameter(cvdtf.RecoloredImageMask);

                    // The weight shader reuses the face and transfer textures currently bound to
                    // the main volume shader, so it depends on the face pass having run since data
                    // was loaded.
                    tfWeightsShader.FrontFacesTexture = shader.FrontFacesTexture;
                    tfWeightsShader.BackFacesTexture = shader.BackFacesTexture;
                    tfWeightsShader.TransferTexture = shader.TransferTexture;
                    tfWeightsShader.TransferTextureAlpha = shader.TransferTextureAlpha;

                    tfWeightsShader.SetEffectParameter(
                    input.volumeData,
                    GameProperties.Instance.directLightPos,
                    input.stepSize * input.scaleSteps, 
                    GameProperties.Instance.baseSampleDist, 
                    input.scaleSteps, 
                    input.iterations,
                    0, input.scaleFactor,
                    new Vector2(input.DataDimensions.X, input.DataDimensions.Y),
                    input.slice);

                    // Weights are computed from cameras[0]'s view, the same matrices the CVD
                    // quadrant draws with in Draw.
                    tfWeightsShader.SetEffectParameter(input.worldMatrix * cameras[0].ViewProjection, input.worldMatrix);
                    tfWeightsShader.SetEffectParameter(cameras[0].CameraPosition);
                    tfWeightsShader.CurrentTechnique = tfWeightsShader.Techniques["CalculateColorWeights"];

                    GraphicsDevice.BlendState = BlendState.AlphaBlend;
                    GraphicsDevice.RasterizerState = RasterizerState.CullNone;

                    // The shared colorControlPoints list is sorted in place by isoValue, so it
                    // stays sorted afterwards and the index i passed to setTFWeights is each
                    // point's rank by iso value.
                    List<bridaNo.TransferControlPoint> list = GameProperties.Instance.colorControlPoints;
                    list.Sort(delegate(bridaNo.TransferControlPoint p1, bridaNo.TransferControlPoint p2) { return p1.isoValue.CompareTo(p2.isoValue); });
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Each point's range runs from its lower to its upper neighbour, with 0
                        // below the first point and 255 above the last; for points at 20, 50 and
                        // 150 the calls get (20, 0, 50), (50, 20, 150) and (150, 50, 255) as
                        // (current, previous, next).
                        float currentIso, prevIso, nextIso;
                        if (i == 0)
                        {
                            currentIso = list[i].isoValue;
                            prevIso = 0.0f;
                            nextIso = list[i + 1].isoValue;
                        }
                        else if (i == list.Count - 1)
                        {
                            currentIso = list[i].isoValue;
                            prevIso = list[i - 1].isoValue;
                            nextIso = 255.0f;
                        }
                        else
                        {
                            currentIso = list[i].isoValue;
                            prevIso = list[i - 1].isoValue;
                            nextIso = list[i + 1].isoValue;
                        }

                        tfWeightsShader.SetEffectParameter(currentIso, prevIso, nextIso);
                        // cvdTarget is cleared for each point, so every weight image holds only
                        // that point's result.
                        GraphicsDevice.SetRenderTarget(cvdTarget);
                        GraphicsDevice.Clear(Color.Black);
                        if (GameProperties.Instance.debugOutput)
                        {
                            Console.WriteLine("GraphicsDevice Render Target set to cvd target");
                        }

                        try
                        {
                            foreach (ModelMesh mesh in cubeModel.Meshes)
                            {
                                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                                {
                                    // Setting the effect on every mesh part before mesh.Draw makes
                                    // the whole box render with the weight shader.
                                    meshPart.Effect = tfWeightsShader;

                                    Console.WriteLine("drawing...side.." + currentView);
                                }
                                mesh.Draw();
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("ERROR: " + e);
                            throw;
                        }
                        // The render target is unset before setTFWeights reads cvdTarget as a
                        // texture.
                        GraphicsDevice.SetRenderTarget(null);
                        

                        cvdtf.setTFWeights(cvdTarget, i);

                        // In debug mode each weight image is written as cpweights<i>.png in the
                        // working directory, e.g. cpweights0.png for the lowest point.
                        if (debugOutput)
                            saveScreenshot(cvdTarget, "cpweights" + i, "png");
                    }

                    // The previous CVD transfer texture is disposed before calculateCVDColors'
                    // result replaces it, so repeated optimizations do not keep old textures
                    // alive.
                    if (CVDshader.CVDTransferTexture != null)
                        CVDshader.CVDTransferTexture.Dispose();
                    CVDshader.CVDTransferTexture = cvdtf.calculateCVDColors();

                    // CVDTFOptimized lets Draw start rendering quadrant 2 with CVDshader.
                    GameProperties.Instance.CVDTFOptimized = true;
                    GameProperties.Instance.triggerOptimize = false;
                }

                // Same one-shot gating as recoloring: simulate is set only when the simulated view
                // is on, simulate is off and triggerSimulate is set, and the block below clears
                // both flags after running.
                if (GameProperties.Instance.simulatedView && !GameProperties.Instance.simulate && GameProperties.Instance.triggerSimulate)
                {
                    GameProperties.Instance.simulate = true;
                }
                else { GameProperties.Instance.simulate = false; }

                if (GameProperties.Instance.simulate)
                {
                    // Simulation attaches only the Lab conversion and LMS shaders to its Image,
                    // then processes the current volume image, dvrTexture in Split4 or sceneTarget
                    // otherwise, whether or not shader debug mode is on.
                    if (GameProperties.Instance.simulatedView && GameProperties.Instance.triggerSimulate)
                    {
                        if (simulatedImage == null)
                            simulatedImage = new Image(GraphicsDevice, GameProperties.Instance.CVD);
                        if (simulatedImage.RGBtoLab_Shader == null)
                        {
                            simulatedImage.RGBtoLab_Shader = sim_RGBtoLab_Shader;
                            simulatedImage.LMSShader = lMSShader;
                            simulatedImage.LabToRGB_Shader = sim_LabToRGB_Shader;
                        }

                        if (debugShader)
                        {
                            if (GameProperties.Instance.viewportMode.Equals(ViewportMode.Split4))
                                simulatedImage.ImageToSimulate = dvrTexture;
                            else
                                simulatedImage.ImageToSimulate = sceneTarget;
                        }
                        else
                        {
                            if (GameProperties.Instance.viewportMode.Equals(ViewportMode.Split4))
                                simulatedImage.ImageToSimulate = dvrTexture;
                            else
                                simulatedImage.ImageToSimulate = sceneTarget;
                        }

                        simulatedImage.SimulatePerception(GraphicsDevice);


                        GameProperties.Instance.simulate = false;
                        GameProperties.Instance.triggerSimulate = false;
                    }
                }
            }
            //-----------------------------------------------------
        }

        private void DrawSprite(Texture2D tex)
        {
            GraphicsDevice.Clear(Color.Black);
            GraphicsDevice.BlendState = BlendState.Additive;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, null, null, null, null);
            spriteBatch.Draw(tex,new Rectangle(0,0,tex.Width,tex.Height),Color.Black);
            spriteBatch.End();
        }

        protected override void Draw()
        {
            if (debugOutput) Console.WriteLine("Engine Draw Call "+drawcount);
            drawcount++;

            //use shader content:
            //reset rendertarget:
            GraphicsDevice.SetRenderTarget(null);
            // Each frame starts on the back buffer with the full-control viewport, since earlier
            // passes can leave a quadrant viewport set.
            GraphicsDevice.Viewport = defaultViewport;
            GraphicsDevice.Clear(Color.Black);

            if (GameProperties.Instance.showInfoText)
            {
                drawInfo();
            }

            //check if any changes have been made and update Effect-parameters
            //before rendering a frame
            if (GameProperties.Instance.engineState.drawData && input != null)
            {
                // The frame is redirected to sceneTarget when it is to be saved or reused as a
                // recolor or simulation image.
                if (GameProperties.Instance.saveView || GameProperties.Instance.recolor || GameProperties.Instance.simulate)
                {
                    GraphicsDevice.SetRenderTarget(sceneTarget);
                    if (debugOutput) Console.WriteLine("GraphicsDevice Render Target set to scenetarget");
                }

                //STUFF FOR RECOLORING:
                if (GameProperties.Instance.viewportMode.Equals(ViewportMode.Split4))
                {
                    // CVD layout: quadrant 0 shows the plain volume image, 1 the recolored image,
                    // 2 the volume drawn with CVDshader and 3 the simulated image, each with its
                    // label.
                    if (GameProperties.Instance.enableCVDView)
                    {

                        // The volume image is re-rendered into dvrTarget only while the recolored
                        // view is off; while it is on, quadrant 0 keeps showing the last
                        // dvrTexture.
                        if (!GameProperties.Instance.recoloredView)
                        {
                            GraphicsDevice.SetRenderTarget(dvrTarget);
                            GraphicsDevice.Viewport = defaultViewport;

                            // Maximum intensity keeps additive blending with no culling; the
                            // ray-cast path switches to alpha blending and clockwise culling,
                            // which leaves the box's back faces.
                            if (render > 2)
                            {
                                GraphicsDevice.Clear(Color.Black);
                                GraphicsDevice.BlendState = BlendState.Additive;
                                GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                                if (GameProperties.Instance.maximumIntensityProjection)
                                    shader.CurrentTechnique = shader.Techniques["MaximumIntensity"];
                                else
                                {
                                    GraphicsDevice.BlendState = BlendState.AlphaBlend;
                                    GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
                                    shader.CurrentTechnique = shader.Techniques["RayCastSimple"];
                                }
                            }
                            DrawVolume(0);

                            GraphicsDevice.SetRenderTarget(null);
                            // dvrTexture refers to the same object as dvrTarget; no copy is made.
                            dvrTexture = dvrTarget;
                        }

                        GraphicsDevice.Clear(Color.Black);

                        //Draw to Viewport0
                        GraphicsDevice.Viewport = defaultViewport;
                        // Depth testing is turned off for the sprite so depth left by the volume
                        // pass cannot reject it, then restored to Default for later 3D draws.
                        GraphicsDevice.DepthStencilState = DepthStencilState.None;
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                        spriteBatch.Draw(dvrTexture, new Rectangle(viewports[0].X, viewports[0].Y, viewports[0].Width, viewports[0].Height), Color.White);
                        spriteBatch.End();
                        GraphicsDevice.DepthStencilState = DepthStencilState.Default;

                        //Draw to Viewport1
                        if (GameProperties.Instance.recoloredView)
                        {
                            if (recoloredImage.RecoloredImage != null)
                            {
                                GraphicsDevice.Viewport = defaultViewport;
                                GraphicsDevice.DepthStencilState = DepthStencilState.None;
                                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                                spriteBatch.Draw(recoloredImage.RecoloredImage, new Rectangle(viewports[1].X, viewports[1].Y, viewports[1].Width, viewports[1].Height), Color.White);
                                spriteBatch.End();
                                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                            }
                        }

                        //Draw to Viewport2
                        GraphicsDevice.Viewport = viewports[2];
                        // Quadrant 2 is drawn straight to the back buffer through viewports[2]
                        // with CVDshader, using cameras[0]'s matrices and the recolored image's
                        // LMS rotations; nothing is drawn there until an optimization has set
                        // CVDTFOptimized.
                        if (GameProperties.Instance.cvdView)
                        {
                            if (GameProperties.Instance.CVDTFOptimized)
                            {
                                GraphicsDevice.SetRenderTarget(null);
                                GraphicsDevice.BlendState = BlendState.AlphaBlend;
                                GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
                                try
                                {
                                    foreach (ModelMesh mesh in cubeModel.Meshes)
                                    {
                                        foreach (ModelMeshPart meshPart in mesh.MeshParts)
                                        {
                                            meshPart.Effect = CVDshader;

                                            CVDshader.SetEffectParameter_CVD(
                                                input.VolumeData,
                                                input.volumeGradients,
                                                 input.stepSize * input.scaleSteps,
                                                input.iterations,
                                              input.scaleFactor,
                                              new Vector2(input.DataDimensions.X, input.DataDimensions.Y),
                                                recoloredImage.RotationToLMS,
                                                recoloredImage.RotationFromLMS);

                                            CVDshader.SetEffectParameter(input.worldMatrix * cameras[0].ViewProjection, input.worldMatrix);
                                            CVDshader.SetEffectParameter(cameras[0].CameraPosition);
                                        }
                                        // Anisotropic filtering is bound to sampler slots 0 to 4
                                        // before each mesh of the CVD volume is drawn.
                                        initializeTextureFilter();
                                        mesh.Draw();
                                    }
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine("ERROR: " + e);
                                    throw;
                                }
                            }
                        }

                        //Draw to Viewport3
                        if (simulatedImage != null)
                        {
                            // The simulation result is read through simulatedImage's
                            // RecoloredImage property and stretched over quadrant 3.
                            GraphicsDevice.Viewport = defaultViewport;
                            GraphicsDevice.DepthStencilState = DepthStencilState.None;
                            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
                            spriteBatch.Draw(simulatedImage.RecoloredImage, new Rectangle(viewports[3].X, viewports[3].Y, viewports[3].Width, viewports[3].Height), Color.White);
                            spriteBatch.End();
                            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                        }

                        //Draw the 4 textfields
                        GraphicsDevice.Viewport = viewports[0];
                        // Label codes 0, 4, 5 and 6 give "3D View", "Recolored Image", "CVD View"
                        // and "Simulated Perception"; setting each quadrant's viewport first puts
                        // every label at (50, 50) inside its own quadrant.
                        drawText(0);
                        GraphicsDevice.Viewport = viewports[1];
                        drawText(4);
                        GraphicsDevice.Viewport = viewports[2];
                        drawText(5);
                        GraphicsDevice.Viewport = viewports[3];
                        drawText(6);
                        GraphicsDevice.Viewport = defaultViewport;
                    }
                    else
                    {
                        //render the DVR for top, side and front view:
                        if (render > 2)
                        {
                            // Without the CVD layout quadrant i is drawn with camera i: 0 is the
                            // 3D view, and 1 to 3 are slices whose position comes from the Y, X
                            // and Z slice values, written into input.slice before DrawVolume reads
                            // it.
                            GraphicsDevice.Clear(Color.Black);
                            GraphicsDevice.BlendState = BlendState.Additive;
                            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                            for (int i = 0; i < 4; i++)
                            {
                                GraphicsDevice.Viewport = viewports[i];

                                if (i == 1)
                                {
                                    input.slice = GameProperties.Instance.ySliceValue;
                                    shader.CurrentTechnique = shader.Techniques["RenderSlice"];
                                }
                                else if (i == 2)
                                {
                                    input.slice = GameProperties.Instance.xSliceValue;
                                    shader.CurrentTechnique = shader.Techniques["RenderSlice"];
                                }
                                else if (i == 3)
                                {
                                    input.slice = GameProperties.Instance.zSliceValue;
                                    shader.CurrentTechnique = shader.Techniques["RenderSlice"];
                                }
                                else
                                {
                                    if (GameProperties.Instance.maximumIntensityProjection)
                                        shader.CurrentTechnique = shader.Techniques["MaximumIntensity"];
                                    else
                                    {
                                        // Once this branch sets alpha blending and clockwise
                                        // culling at i = 0, those states stay in force for the
                                        // slice quadrants 1 to 3 that follow.
                                        GraphicsDevice.BlendState = BlendState.AlphaBlend;
                                        GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
                                        shader.CurrentTechnique = shader.Techniques["RayCastSimple"];
                                    }
                                }
                                DrawVolume(i);
                                drawText(i);
                            }
                            GraphicsDevice.Viewport = defaultViewport;
                        }
                    }
                }
                //DRAW A SINGLE VIEWPORT
                if (GameProperties.Instance.viewportMode.Equals(ViewportMode.Single))
                {
                    if (debugOutput) Console.WriteLine("DRAWING DATA!");
                    // Single mode uses the same technique choice as the split layout, but only for
                    // currentView and over the whole defaultViewport.
                    if (render > 2)
                    {
                        GraphicsDevice.Clear(Color.Black);
                        GraphicsDevice.BlendState = BlendState.Additive;
                        GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                        if (currentView == 1)
                        {
                            input.slice = GameProperties.Instance.ySliceValue;
                            shader.CurrentTechnique = shader.Techniques["RenderSlice"];
                        }
                        else if (currentView == 2)
                        {
                            input.slice = GameProperties.Instance.xSliceValue;
                            shader.CurrentTechnique = shader.Techniques["RenderSlice"];
                        }
                        else if (currentView == 3)
                        {
                            input.slice = GameProperties.Instance.zSliceValue;
                            shader.CurrentTechnique = shader.Techniques["RenderSlice"];
                        }
                        else
                        {
                            if (GameProperties.Instance.maximumIntensityProjection)
                                shader.CurrentTechnique = shader.Techniques["MaximumIntensity"];
                            else
                            {
                                GraphicsDevice.BlendState = BlendState.AlphaBlend;
                                GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
                                shader.CurrentTechnique = shader.Techniques["RayCastSimple"];
                            }
                        }
                        if (debugOutput) Console.WriteLine(shader.CurrentTechnique.Name);

                        DrawVolume(currentView);
                        // The view label is left off while recolor or simulate is set, keeping
                        // text out of the image they use as input.
                        if (!GameProperties.Instance.recolor && !GameProperties.Instance.simulate)
                        {
                            drawText();
                        }
                    }
                }

                //save screenshot
                if (GameProperties.Instance.saveView)
                {
                    if (string.IsNullOrEmpty(GameProperties.Instance.saveFilename))
                        throw new ArgumentNullException(GameProperties.Instance.saveFilename);

                    // The render target is unset first so sceneTarget can be read back as a
                    // texture for saving.
                    GraphicsDevice.SetRenderTarget(null);
                    //Save current screenshot
                    saveScreenshot(sceneTarget, GameProperties.Instance.saveFilename, "png");
                    GameProperties.Instance.saveView = false;
                    this.swapBuffers = false;
                }
                // Clearing drawData means later Draw calls only reset and clear the screen until
                // something requests another draw.
                GameProperties.Instance.engineState.drawData = false;
                if (debugOutput) Console.WriteLine("end of drawing");
            }
        }

        /// <summary>
        /// Draws the box with the main volume shader for one camera: side selects cameras[side] for
        /// the matrices and eye position and is also passed to the shader, so it must be 0 to 3.
        /// The caller chooses the technique, blend and raster states; this method only binds data
        /// and camera parameters per mesh part, and any exception is logged and rethrown.
        /// </summary>
        public void DrawVolume(int side)
        {
            if (debugOutput) Console.WriteLine("DrawVolume()");
            try
            {
                foreach (ModelMesh mesh in cubeModel.Meshes)
                {
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        meshPart.Effect = shader;

                        // Parameters are rebound on every call because the same shader serves the
                        // face passes, the 3D view and the slice views, which differ in side,
                        // slice and camera.
                        shader.SetEffectParameter(
                            input.VolumeData,
                            input.volumeGradients,
                            input.stepSize * input.scaleSteps,
                            input.iterations,
                            side, 
                            input.scaleFactor, 
                            input.slice);
                        shader.SetEffectParameter(input.worldMatrix * cameras[side].ViewProjection, input.worldMatrix);
                        shader.SetEffectParameter(cameras[side].CameraPosition);
                        if (debugOutput) Console.WriteLine("drawing...side.."+side);
                    }
                    mesh.Draw();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: " + e);
                throw;
            }
        }

        /// <summary>
        /// Writes a texture to a file derived from name, encoded according to ext; File.Create
        /// overwrites an existing file of that name, and any failure is logged and rethrown.
        /// </summary>
        private void saveScreenshot(Texture2D texture, string name, string ext)
        {
            if (debugOutput) Console.WriteLine("saving "+name);
            try
            {
                // The extension test looks only at the fourth-last character: with ext "png",
                // "shot.png" is kept, "ab" becomes "ab.png" and "a.jpeg" becomes "a.jpeg.png".
                if (name.Length < 4 || !name.ElementAt(name.Length - 4).Equals('.'))
                    name += "." + ext;
                using (Stream stream = File.Create(name))
                {
                    // The encoder follows ext, not the name's suffix: saving "shot.jpg" with ext
                    // "png" writes PNG data into shot.jpg.
                    switch (ext)
                    {
                        case "png": texture.SaveAsPng(stream, texture.Width, texture.Height); break;
                        case "jpg": texture.SaveAsJpeg(stream, texture.Width, texture.Height); break;
                        default:
                            if(name.ElementAt(name.Length-4).Equals('.'))
                                name = name.Substring(0,name.Length-4);
                            name += ".png";
                            texture.SaveAsPng(stream, texture.Width, texture.Height);
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Save Screenshot: ");
                Console.WriteLine(e);
                throw;
            }
        }

        /*
         * The viewport printed text is created by the SpriteBatch: spriteBatchFont
         */
        private void drawText()
        {
            // The single-view label follows GameProperties.viewMode rather than currentView;
            // values 0 to 3 name the four views and any other value falls back to the 3D label.
            if(debugOutput) Console.WriteLine("DRAWING TEXT!");
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            switch((int)GameProperties.Instance.viewMode)
            {
                case (0):
                    spriteBatch.DrawString(spriteBatchFont, "3D View", new Vector2(50f, 50f), Color.Silver);
                    break;
                case 1:
                    spriteBatch.DrawString(spriteBatchFont, "Top View", new Vector2(50f, 50f), Color.Silver);
                    break;
                case 2:
                    spriteBatch.DrawString(spriteBatchFont, "Side View", new Vector2(50f, 50f), Color.Silver);
                    break;
                case 3:
                    spriteBatch.DrawString(spriteBatchFont, "Front View", new Vector2(50f, 50f), Color.Silver);
                    break;
                default:
                    spriteBatch.DrawString(spriteBatchFont, "3d View", new Vector2(50f, 50f), Color.Silver);
                    break;
            }
            spriteBatch.End();
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }
        /// <summary>
        /// Split layouts pass the label code directly: 0 to 3 are the camera views, 4 to 6 the
        /// images of the CVD layout, and other codes fall back to the 3D label.
        /// </summary>
        private void drawText(int viewMode)
        {
            if (debugOutput) Console.WriteLine("DRAWING TEXT!");
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            switch (viewMode)
            {
                case (0):
                    spriteBatch.DrawString(spriteBatchFont, "3D View", new Vector2(50f, 50f), Color.Silver);
                    break;
                case 1:
                    spriteBatch.DrawString(spriteBatchFont, "Top View", new Vector2(50f, 50f), Color.Silver);
                    break;
                case 2:
                    spriteBatch.DrawString(spriteBatchFont, "Side View", new Vector2(50f, 50f), Color.Silver);
                    break;
                case 3:
                    spriteBatch.DrawString(spriteBatchFont, "Front View", new Vector2(50f, 50f), Color.Silver);
                    break;
                case 4:
                    spriteBatch.DrawString(spriteBatchFont, "Recolored Image", new Vector2(50f, 50f), Color.Silver);
                    break;
                case 5:
                    spriteBatch.DrawString(spriteBatchFont, "CVD View", new Vector2(50f, 50f), Color.Silver);
                    break;
                case 6:
                    spriteBatch.DrawString(spriteBatchFont, "Simulated Perception", new Vector2(50f, 50f), Color.Silver);
                    break;
                default:
                    spriteBatch.DrawString(spriteBatchFont, "3d View", new Vector2(50f, 50f), Color.Silver);
                    break;
            }
            spriteBatch.End();
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// Help screen: the info image is stretched over the whole control and five instruction
        /// lines are written from mid-height down in 30-pixel steps, so for a 600-pixel-high
        /// control they sit at y = 300, 330, 360, 390 and 420.
        /// </summary>
        private void drawInfo()
        {
            if (debugOutput) Console.WriteLine("DRAWING INFO!");
            GraphicsDevice.Clear(Color.Black);
            GraphicsDevice.DepthStencilState = DepthStencilState.None;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
            spriteBatch.Draw(frameworkInfo, new Rectangle(0, 0, defaultViewport.Width, defaultViewport.Height), Color.White);
            spriteBatch.DrawString(spriteBatchFont, "Load model: File -> Open", new Vector2(30f, Height * 0.5f), Color.Black);
            spriteBatch.DrawString(spriteBatchFont, "Save Screenshot: File -> Save", new Vector2(30f, Height * 0.5f + 30f), Color.Black);
            spriteBatch.DrawString(spriteBatchFont, "Load or Save TF: Functions -> Transferfunction->", new Vector2(30f, Height * 0.5f + 60f), Color.Black);
            spriteBatch.DrawString(spriteBatchFont, "CVD DVR: Extended Features -> CVD", new Vector2(30f, Height * 0.5f + 90f), Color.Black);
            spriteBatch.DrawString(spriteBatchFont, "3d View Camera: Left mouse button -> rotate, right mouse button->zoom", new Vector2(30f, Height * 0.5f + 120f), Color.Black);
            spriteBatch.End();
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        private void setInitialControlPoints()
        {
            // Both shared lists are emptied first so the defaults replace any earlier points
            // rather than adding to them.
            GameProperties.Instance.colorControlPoints.Clear();
            GameProperties.Instance.alphaControlPoints.Clear();

            // Five color and five alpha points are added in an unsorted order; each color point
            // has an alpha partner with the same final argument, and the optimization in Update
            // sorts the color list before using neighbours.
            GameProperties.Instance.colorControlPoints.Add(new TransferControlPoint(0, 0, 0, 20));
            GameProperties.Instance.colorControlPoints.Add(new TransferControlPoint(0, 0, 0, 250));
            GameProperties.Instance.colorControlPoints.Add(new TransferControlPoint(1, 0, 0, 50));
            GameProperties.Instance.colorControlPoints.Add(new TransferControlPoint(0, 1, 0, 150));
            GameProperties.Instance.colorControlPoints.Add(new TransferControlPoint(0, 0, 1, 200));

            GameProperties.Instance.alphaControlPoints.Add(new TransferControlPoint(0,20));
            GameProperties.Instance.alphaControlPoints.Add(new TransferControlPoint(0, 250));
            GameProperties.Instance.alphaControlPoints.Add(new TransferControlPoint(0.8f, 50));
            GameProperties.Instance.alphaControlPoints.Add(new TransferControlPoint(1.0f, 150));
            GameProperties.Instance.alphaControlPoints.Add(new TransferControlPoint(0.8f, 200));
        }

        //initialize TextureFilter Parameter for MSAA:
        private void initializeTextureFilter()
        {
            // A new anisotropic SamplerState is created and bound to slots 0 to 4 on each call,
            // which Draw makes once per mesh of the CVD quadrant; exceptions are logged and not
            // rethrown.
            if (debugOutput) Console.WriteLine("INITIALIZING TEXTURE FILTER");
            try
            {
                SamplerState samplerState = new SamplerState();
                samplerState.Filter = TextureFilter.Anisotropic;
                GraphicsDevice.SamplerStates[0] = samplerState;
                GraphicsDevice.SamplerStates[1] = samplerState;
                GraphicsDevice.SamplerStates[2] = samplerState;
                GraphicsDevice.SamplerStates[3] = samplerState;
                GraphicsDevice.SamplerStates[4] = samplerState;
            }
            catch (Exception e)
            {
                Console.WriteLine("-----------LOOK HERE:" + e);
            }
        }

        
        //change size of cameras and viewports according to changes to the panels size
        protected override void OnSizeChanged(EventArgs e)
        {
            // Only a real change of width or height updates lastSize, the viewports and the
            // cameras' client size; the three engine flags are raised and the control refreshed on
            // every call, so any size event brings a full camera, data and draw update.
            if (this.Size.Width != lastSize[0] || this.Size.Height != lastSize[1])
            {
                for (int i = 0; i < cameras.Length; i++)
                {
                    lastSize[0] = this.Size.Width;
                    lastSize[1] = this.Size.Height;
                    defaultViewport.Width = this.Size.Width;
                    defaultViewport.Height = this.Size.Height;
                    setViewports();
                    cameras[i].SetClientSize = lastSize;
                }
                if (debugOutput) Console.WriteLine("Size:" + this.Size);
            }

            GameProperties.Instance.engineState.updateCamera = true;
            GameProperties.Instance.engineState.updateData = true;
            GameProperties.Instance.engineState.drawData = true;
            this.Refresh();
            base.OnSizeChanged(e);
        }

        private void setViewports()
        {
            // Each quadrant copies defaultViewport, keeping its depth range, and takes half its
            // width and height by integer division; an 800×600 control gives 400×300 quadrants at
            // (0, 0), (400, 0), (0, 300) and (400, 300). Cameras pick up the new sizes on the next
            // updateCamera pass.
            viewports = new Viewport[4];
            viewports[0] = defaultViewport;
            viewports[0].X = 0;
            viewports[0].Y = 0;
            viewports[0].Width = defaultViewport.Width / 2;
            viewports[0].Height = defaultViewport.Height / 2;

            viewports[1] = defaultViewport;
            viewports[1].X = defaultViewport.Width / 2;
            viewports[1].Y = 0;
            viewports[1].Width = defaultViewport.Width / 2;
            viewports[1].Height = defaultViewport.Height / 2;

            viewports[2] = defaultViewport;
            viewports[2].X = 0;
            viewports[2].Y = defaultViewport.Height / 2;
            viewports[2].Width = defaultViewport.Width / 2;
            viewports[2].Height = defaultViewport.Height / 2;

            viewports[3] = defaultViewport;
            viewports[3].X = defaultViewport.Width / 2;
            viewports[3].Y = defaultViewport.Height / 2;
            viewports[3].Width = defaultViewport.Width / 2;
            viewports[3].Height = defaultViewport.Height / 2;
        }
    }
}
