/*
 * Holds the program's shared settings and runtime switches in one globally reachable object, next
 * to the enums that name the view, viewport, CVD view and CVD type choices. The single instance is
 * built by the static constructor and returned by Instance, and the private constructor stops
 * other code from making more. Every field is public and mutable. Readers such as VolumeShader
 * take the values at the moment they read them, so a change shows up at their next read.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using ILNumerics;

namespace bridaNo
{
    public enum CVDViewMode
    {
        RefView,
        RecView,
        CVDView,
        SimView
    }
    
    public enum ViewportMode
    {
        Single,
        Split4
    }

    public enum ViewMode
    {
        VolView,
        TopView,
        SideView,
        FrontView
    }

    public enum CVDType
    {
        Deuteranopy,
        Protanopy,
        Tritanopy
    }

    /// <summary>
    /// singleton class 
    /// </summary>
    public sealed class GameProperties
    {
        public bool shaderDebugMode = false;
        public bool debugOutput = false;




        public string CVD = "deuteranopy";


        public bool recolor = false;
        public float[] distinctDensityValues;
        public int[] countDensityValues;


        /// <summary>
        /// Starts with only camera updating on; loading, updating and drawing data stay off until
        /// something sets those flags.
        /// </summary>
        public EngineState engineState = new EngineState(true, false, false, false);

        //Settings:
        
        public int GuiWindowWidth = 1024;
        public int GuiWindowHeight = 768;

        public int XNADrawSurfaceWidth = 690;
        public int XNADrawSurfaceHeight = 700;

        public int fullscreenWidth = 1024;
        public int fullscreenHeight = 786;

        public bool showInfoText = true;


        /// <summary>
        /// All three control-point lists start empty.
        /// </summary>
        public List<TransferControlPoint> colorControlPoints = new List<TransferControlPoint>();
        public List<TransferControlPoint> alphaControlPoints = new List<TransferControlPoint>();
        public List<TransferControlPoint> cvdColorControlPoints = new List<TransferControlPoint>();
        
        public string dataDir = @"Data\";
        public string dataFilename = @"lobster.dat";
        public string saveFilename = "scene.png";
        public bool saveView = false;

        public ViewMode viewMode = ViewMode.VolView;
        public CVDViewMode cvdViewMode = CVDViewMode.RefView;
        public ViewportMode viewportMode = ViewportMode.Split4;

        public int xDataRange = 100;
        public int yDataRange = 100;
        public int zDataRange = 100;

        public float xSliceValue = 0.5f;
        public float ySliceValue = 0.5f;
        public float zSliceValue = 0.5f;


        public bool enableTransferFunction = true;
        public bool enableTransferAlphaValues = false;
        public bool showDensityValue = true;
        public bool CVDTFOptimized = false;
        public CVDType cvdType = CVDType.Deuteranopy;

        /// <summary>
        /// VolumeShader enables CVD transfer colours only when both this flag and cvdView are true.
        /// </summary>
        public bool enableCVDView = false;
        public bool simulate = false;
        public bool originalView = true;
        public bool recoloredView = false;
        public bool cvdView = false;
        public bool simulatedView = false;
        public float lambda = 0;
        public bool triggerRecolor = false;
        public bool triggerOptimize = false;
        public bool triggerSimulate = false;


        public bool enableClippingPlane = true;
        public bool perspectiveProjection = true;
        public bool maximumIntensityProjection = false;
        /// <summary>
        /// Read by every VolumeShader parameter call and sent as the frontToBack flag.
        /// </summary>
        public bool enableFrontToBackBlend = false;

        public bool enableShading = true;
        /// <summary>
        /// Default light position; SetEffectParameter_CVD sends this field to the shader as the
        /// light vector.
        /// </summary>
        public Vector3 directLightPos = new Vector3(1, 4, 1);


        public int gradientSampleSize = 1;


        public float currSampleDist = 1f;
        public float baseSampleDist = 0.5f;

        public bool enableAvgFilter = false;
        public bool enableGaussFilter = false;




        public Vector3 position = Vector3.Zero;
        public Vector3 cameraInput = Vector3.Zero;
        public Vector3 dataOrigin = new Vector3(0, 0, 0);

        private static GameProperties instance;
        public static GameProperties Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Runs once before Instance is first read, and nothing else assigns instance, so Instance
        /// always returns this one object.
        /// </summary>
        static GameProperties() { instance = new GameProperties(); }

        private GameProperties() {}

        private static void calculateViewportDimension()  {}        
    }
}
