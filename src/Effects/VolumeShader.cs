/*
 * Wraps a volume-rendering effect and fills its named parameters, partly from the caller and
 * partly from the GameProperties singleton. The constructor looks up parameter handles by name and
 * picks one of two sets. The plain set has transfer, side, slice and transfer-color handles. The
 * colour-vision-deficiency set drops those and adds four matrix handles. Face, transfer, alpha and
 * CVD transfer textures are kept in fields through the properties. They reach the effect only when
 * a SetEffectParameter method runs, so set the properties first and then make the matching call
 * after anything changes.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace bridaNo.Effects
{
    class VolumeShader : Effect
    {  

        #region Members
        //General:
        GraphicsDevice device = null;
        Effect effect = null;
        /// <summary>
        /// Private, so it can only be written through the two-matrix SetEffectParameter overload;
        /// world and cameraPosition are public and can also be set directly by callers.
        /// </summary>
        EffectParameter worldViewProjection = null;
        public EffectParameter world = null;
        public EffectParameter cameraPosition = null;

        //Raycasting: 
        EffectParameter frontFaces = null;
        EffectParameter backFaces = null;
        EffectParameter transferValues = null;
        EffectParameter transferValuesAlpha = null;
        EffectParameter CVDtransferValues = null;
        EffectParameter volumeTexture = null;
        EffectParameter gradientTexture = null;
        EffectParameter directLightPosition = null;
        EffectParameter stepSize = null;
        EffectParameter baseSampleDist = null;
        EffectParameter sampleDist = null;
        EffectParameter iterations = null;
        EffectParameter side = null;
        EffectParameter scaleFactor = null;
        EffectParameter texSize = null;
        EffectParameter slice = null;

        EffectParameter frontToBack = null;
        EffectParameter shading = null;
        EffectParameter useAlpha = null;
        EffectParameter useTransferColors = null;
        EffectParameter useCVDTransferColors = null;
        /// <summary>
        /// Fetched only when the constructor runs with CVDon true; otherwise these four handles
        /// stay null.
        /// </summary>
        EffectParameter ep_RGBtoXYZmatrix = null;
        EffectParameter ep_rotation = null;
        EffectParameter ep_rotationBack = null;
        EffectParameter ep_XYZtoRGBmatrix = null;

        //Volume Attributes:
        private Texture3D volume;
        private Texture3D gradients;

        //Shader Input Attributes:
        private Texture2D front;
        /// <summary>
        /// Held here until a SetEffectParameter call copies them into the effect; setting a
        /// property alone changes nothing on the GPU side.
        /// </summary>
        private Texture2D back;
        private Texture2D transfer;
        private Texture2D cvdTransfer;
        private Texture2D alpha;

        /// <summary>
        /// Assigned only in the CVD branch of the constructor; in the other mode they keep the
        /// default Matrix value and are never sent.
        /// </summary>
        private Matrix rgbToXYZ;
        private Matrix xyzToRGB;
        #endregion

        #region Properties
        public Texture3D VolumeTexture
        {
            get { return volume; }
            set { volume = value; }
        }

        public Texture3D GradientTexture
        {
            get { return gradients; }
            set { gradients = value; }
        }

        public Texture2D FrontFacesTexture
        {
            get { return front; }
            set { front = value; Console.WriteLine("frontfacetexture set"); }
        }

        public Texture2D BackFacesTexture
        {
            get { return back; }
            set { back = value; }
        }

        public Texture2D TransferTexture
        {
            get { return transfer; }
            set { transfer = value; }
        }

        public Texture2D TransferTextureAlpha
        {
            get { return alpha; }
            set { alpha = value; }
        }

        public Texture2D CVDTransferTexture
        {
            get { return cvdTransfer; }
            set { cvdTransfer = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// CVDon chooses which handles get fetched, and any handle not fetched stays null. With
        /// CVDon true, transferValues, side, slice and useTransferColors are left null, so
        /// SetEffectParameter_CVD is the texture overload that fits. With CVDon false, the four
        /// matrix handles are left null, so SetEffectParameter_CVD does not fit and the two other
        /// texture overloads do.
        /// </summary>
        public VolumeShader(GraphicsDevice _device, Effect _effect, bool CVDon)
            : base(_effect)
        {
            if (!CVDon) {
                Console.WriteLine("creating shader");
                device = _device;
                effect = _effect;

                // Fetch effect parameters.

                worldViewProjection = this.Parameters["myWorldViewProjectionMatrix"];
                // Lookups go through this instance's own Parameters collection, not through the
                // stored _effect field.
                world = this.Parameters["myWorldMatrix"];
                cameraPosition = this.Parameters["CameraPosition"];

                frontFaces = this.Parameters["Front"];
                backFaces = this.Parameters["Back"];
                transferValues = this.Parameters["Transfer"];
                transferValuesAlpha = this.Parameters["TransferAlpha"];
                CVDtransferValues = this.Parameters["CVDTransfer"];
                volumeTexture = this.Parameters["Volume"];
                gradientTexture = this.Parameters["Gradients"];
                directLightPosition = this.Parameters["DirectLightVector"];
                stepSize = this.Parameters["StepSize"];
                baseSampleDist = this.Parameters["baseSampleDist"];
                sampleDist = this.Parameters["sampleDist"];
                iterations = this.Parameters["Iterations"];
                side = this.Parameters["Side"];
                scaleFactor = this.Parameters["ScaleFactor"];
                texSize = this.Parameters["textureSize"];
                slice = this.Parameters["Slice"];

                frontToBack = this.Parameters["frontToBack"];
                shading = this.Parameters["shading"];
                useAlpha = this.Parameters["useAlpha"];
                useTransferColors = this.Parameters["useTransferColors"];
                useCVDTransferColors = this.Parameters["useCVDTransferColors"];
                Console.WriteLine("SHADER CREATED");

            } else {//CVD VOLUME VIEW
                
                Console.WriteLine("creating shader");
                device = _device;
                effect = _effect;

                // Fetch effect parameters.

                worldViewProjection = this.Parameters["myWorldViewProjectionMatrix"];
                world = this.Parameters["myWorldMatrix"];
                cameraPosition = this.Parameters["CameraPosition"];
                frontFaces = this.Parameters["Front"];
                backFaces = this.Parameters["Back"];
                transferValuesAlpha = this.Parameters["TransferAlpha"];
                CVDtransferValues = this.Parameters["CVDTransfer"];
                volumeTexture = this.Parameters["Volume"];
                gradientTexture = this.Parameters["Gradients"];
                directLightPosition = this.Parameters["DirectLightVector"];
                stepSize = this.Parameters["StepSize"];
                baseSampleDist = this.Parameters["baseSampleDist"];
                sampleDist = this.Parameters["sampleDist"];
                iterations = this.Parameters["Iterations"];
                scaleFactor = this.Parameters["ScaleFactor"];
                texSize = this.Parameters["textureSize"];
                frontToBack = this.Parameters["frontToBack"];
                shading = this.Parameters["shading"];
                useAlpha = this.Parameters["useAlpha"];
                useCVDTransferColors = this.Parameters["useCVDTransferColors"];

                //CVD matrix conversion:
                rgbToXYZ = new Matrix(0.6097559f, 0.2052401f, 0.149224f, 0.0f,
                        0.3111242f, 0.625656f, 0.0632197f, 0.0f,
                        0.0194811f, 0.0608902f, 0.7448387f, 0.0f,
                        0f, 0f, 0.0f, 1);
                
                ep_RGBtoXYZmatrix = this.Parameters["mRGBtoXYZ"];
                ep_rotation = this.Parameters["rotmat"];

                // This matrix and rgbToXYZ above are fixed 4x4 constants whose last row and column
                // match the identity. Only the upper-left 3x3 block mixes colour channels, and a
                // fourth component passes through unchanged.
                xyzToRGB = new Matrix(1.9624274f, -0.6105343f, -0.3413404f, 0.0f,
                            -0.9787684f, 1.9161415f, 0.0334540f, 0.0f,
                            0.0286869f, -0.1406752f, 1.3487655f, 0.0f,
                            0f, 0f, 0.0f, 1);
                ep_rotationBack = this.Parameters["rotmatBack"];
                ep_XYZtoRGBmatrix = this.Parameters["mXYZtoRGB"];                
                Console.WriteLine("CVD SHADER CREATED");

            }
        }
        #endregion

        #region Public Methods

       
        /// <summary>
        /// The caller passes the already combined world-view-projection matrix; this method does
        /// not multiply world by anything.
        /// </summary>
        public void SetEffectParameter(Matrix _worldViewProjection, Matrix _world)
        {
            worldViewProjection.SetValue(_worldViewProjection);
            world.SetValue(_world);
        }

        /// <summary>
        /// Kept separate from the matrix overload so the camera position can be updated on its own.
        /// </summary>
        public void SetEffectParameter(Vector3 _cameraPosition)
        {
            cameraPosition.SetValue(_cameraPosition);
        }

        /// <summary>
        /// set shader parameter which are required for volume with color deficient color transfer function
        /// </summary>
        /// <param name="_volumeTexture"></param>
        /// <param name="_gradientTexture"></param>
        /// <param name="_stepSize"></param>
        /// <param name="_iterations"></param>
        /// <param name="_scaleFactor"></param>
        /// <param name="_texSize"></param>
        /// <param name="_rotateToLMS"></param>
        /// <param name="_rotateFromLMS"></param>
        public void SetEffectParameter_CVD(Texture3D _volumeTexture, Texture3D _gradientTexture, Vector3 _stepSize, int _iterations,
            Vector4 _scaleFactor, Vector2 _texSize,
            Matrix _rotateToLMS, Matrix _rotateFromLMS)
        {
            // CVD counterpart of the full overload. It writes no side, slice or plain transfer
            // texture, because those handles are never fetched in CVD mode. It takes the light
            // position from GameProperties instead of a parameter, and it does not touch
            // baseSampleDist or sampleDist.
            volumeTexture.SetValue(_volumeTexture);
            gradientTexture.SetValue(_gradientTexture);
            stepSize.SetValue(_stepSize);
            iterations.SetValue(_iterations);
            scaleFactor.SetValue(_scaleFactor);
            texSize.SetValue(_texSize);

            // Render flags are read from the GameProperties singleton on every call, so a change
            // to those fields reaches the shader only at the next call.
            frontToBack.SetValue(GameProperties.Instance.enableFrontToBackBlend);
            shading.SetValue(GameProperties.Instance.enableShading);
            useAlpha.SetValue(GameProperties.Instance.enableTransferAlphaValues);

            // True only when both flags are true: for example, enableCVDView true with cvdView
            // false sends false.
            useCVDTransferColors.SetValue(GameProperties.Instance.enableCVDView && GameProperties.Instance.cvdView);

            directLightPosition.SetValue(GameProperties.Instance.directLightPos);

            // The two conversion matrices are constants set in the constructor; only the two
            // rotation matrices vary from call to call.
            ep_RGBtoXYZmatrix.SetValue(rgbToXYZ);
            ep_rotation.SetValue(_rotateToLMS);
            ep_rotationBack.SetValue(_rotateFromLMS);
            ep_XYZtoRGBmatrix.SetValue(xyzToRGB);            

            // A texture is written only if it was set through its property; a null field leaves
            // the parameter's earlier binding in place.
            if (front != null) frontFaces.SetValue(front);
            if (back != null) backFaces.SetValue(back);
            if (alpha != null) transferValuesAlpha.SetValue(alpha);
            if (cvdTransfer != null) CVDtransferValues.SetValue(cvdTransfer);
        }


        /// <summary>
        /// Same as the full overload below, but it leaves directLightPosition, baseSampleDist,
        /// sampleDist and textureSize untouched. Those keep whatever value was last set, or the
        /// effect's own value if nothing ever set them.
        /// </summary>
        public void SetEffectParameter(Texture3D _volumeTexture, Texture3D _gradientTexture, 
            Vector3 _stepSize, int _iterations, int _side, Vector4 _scaleFactor, float _slice)
        {
            volumeTexture.SetValue(_volumeTexture);
            gradientTexture.SetValue(_gradientTexture);
            stepSize.SetValue(_stepSize);
            iterations.SetValue(_iterations);
            side.SetValue(_side);
            scaleFactor.SetValue(_scaleFactor);
             
            frontToBack.SetValue(GameProperties.Instance.enableFrontToBackBlend);
            shading.SetValue(GameProperties.Instance.enableShading);
            useAlpha.SetValue(GameProperties.Instance.enableTransferAlphaValues);
            useTransferColors.SetValue(GameProperties.Instance.enableTransferFunction);

            // Same two-flag rule as in the CVD method, so the plain shader can also switch to CVD
            // transfer colours.
            useCVDTransferColors.SetValue(GameProperties.Instance.enableCVDView && GameProperties.Instance.cvdView);

            if (front != null) frontFaces.SetValue(front);
            if (back != null) backFaces.SetValue(back);
            if (transfer != null) transferValues.SetValue(transfer);
            if (alpha != null) transferValuesAlpha.SetValue(alpha);
            if (cvdTransfer != null) CVDtransferValues.SetValue(cvdTransfer);
            slice.SetValue(_slice);
        }

        
        /// <summary>
        /// set shader parameter which are required for volume and slice shader
        /// </summary>
        /// <param name="_volumeTexture"></param>
        /// <param name="_gradientTexture"></param>
        /// <param name="_directLightPosition"></param>
        /// <param name="_stepSize"></param>
        /// <param name="_baseSampleDist"></param>
        /// <param name="_sampleDist"></param>
        /// <param name="_iterations"></param>
        /// <param name="_side"></param>
        /// <param name="_scaleFactor"></param>
        /// <param name="_texSize"></param>
        /// <param name="_slice"></param>
        public void SetEffectParameter(Texture3D _volumeTexture, Texture3D _gradientTexture, Vector3 _directLightPosition, Vector3 _stepSize, float _baseSampleDist, float _sampleDist,
                int _iterations, int _side, Vector4 _scaleFactor, Vector2 _texSize, float _slice)
        {
            // Writes every handle fetched in non-CVD mode except the transform and camera handles,
            // which the two small overloads set.
            volumeTexture.SetValue(_volumeTexture);
            gradientTexture.SetValue(_gradientTexture);
            stepSize.SetValue(_stepSize);
            iterations.SetValue(_iterations);
            side.SetValue(_side);
            scaleFactor.SetValue(_scaleFactor);
        
            frontToBack.SetValue(GameProperties.Instance.enableFrontToBackBlend);
            shading.SetValue(GameProperties.Instance.enableShading);
            useAlpha.SetValue(GameProperties.Instance.enableTransferAlphaValues);
            useTransferColors.SetValue(GameProperties.Instance.enableTransferFunction);

            useCVDTransferColors.SetValue(GameProperties.Instance.enableCVDView && GameProperties.Instance.cvdView);

            if (front != null) frontFaces.SetValue(front);
            if (back != null) backFaces.SetValue(back);
            if (transfer != null) transferValues.SetValue(transfer);
            if (alpha != null) transferValuesAlpha.SetValue(alpha);
            if (cvdTransfer != null) CVDtransferValues.SetValue(cvdTransfer);
            slice.SetValue(_slice);
            directLightPosition.SetValue(_directLightPosition);
            baseSampleDist.SetValue(_baseSampleDist);
            sampleDist.SetValue(_sampleDist);
            texSize.SetValue(_texSize);

        }
       
        #endregion
    }
}
