/*
 * Wraps one compiled effect for a single step of a recoloring pipeline, chosen by a step name that
 * decides which shader parameters get bound. The constructor looks up only that step's parameters.
 * The caller then uses the matching SetEffectParameter method to push textures, matrices and the
 * current viewport size into them before drawing. Textures passed as arguments are also kept in
 * fields, so setters such as the PCA1 and EigenVec variants can resend them without new arguments.
 * Conversion matrices are built in the constructor for the Lab and RGB conversion steps, while the
 * rotation and some input textures come in through the properties.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ILNumerics;

namespace bridaNo.Effects
{

    /// <summary>
    /// Each instance serves one step: the step string given to the constructor fixes which
    /// parameter handles are non-null, so only the setters belonging to that step may be called on
    /// it.
    /// </summary>
    class RecolorShader : Effect
    {

        GraphicsDevice device;
        /// <summary>
        /// Holds the effect passed in to the constructor; the parameter handles below are looked up
        /// in this instance's inherited Parameters, not through this field.
        /// </summary>
        Effect effect;

        //LMSShader
        EffectParameter ep_rotationMatrix;
        EffectParameter ep_rgbTexture;
        EffectParameter ep_RGBtoXYZmatrix;


        //ConstrastLoss
        EffectParameter ep_labTexture;
        EffectParameter ep_noiseTexture;

        //predominant component

        EffectParameter ep_reductionTexture;

        //Project

        EffectParameter ep_viewport;
        EffectParameter ep_pcaTexture;
        EffectParameter ep_eigenTexture;

        //max proj
        EffectParameter ep_projSumTexture, ep_projTexture;

        //EnhanceContrast
        EffectParameter ep_resCTexture;


        EffectParameter ep_XYZtoRGBmatrix;

        /// <summary>
        /// Defaults to an all-zero matrix until RotationMatrix is assigned, and both the RGBtoLab
        /// and labToRGB setters send it as it stands.
        /// </summary>
        Matrix rotation;
        Texture2D rgbtex;
        /// <summary>
        /// Filled only by the convertToLab branch of the constructor; xyzToRGB is likewise filled
        /// only by the convertToRGB branch.
        /// </summary>
        Matrix rgbToXYZ;
        Texture2D labTexture, noiseTexture, reductionTexture, pcaTexture, eigenTexture, projSumTexture,projTexture, resultCTex;
        Matrix xyzToRGB;

        //RecolorShader variables
        public Matrix RotationMatrix
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Texture2D RGBTexture
        {
            get { return rgbtex; }
            set { rgbtex = value; }
        }

        public Matrix RGBtoXYZ
        {
            get { return rgbToXYZ; }
            set { rgbToXYZ = value; }
        }

        public Texture2D LabTexture
        {
            get { return labTexture; }
            set { labTexture = value; }
        }

        public Texture2D NoiseTexture
        {
            get { return noiseTexture; }
            set { noiseTexture = value; }
        }


        public Texture2D PCATexture
        {

            get { return pcaTexture; }
            set { pcaTexture = value; }
        }

        public Texture2D EigenTexture
        {

            get { return eigenTexture; }
            set { eigenTexture = value; }
        }


        public Texture2D EnhancedContrast_tex
        {

            get { return resultCTex; }
            set { resultCTex = value; }
        }





        public RecolorShader(GraphicsDevice _device, Effect _effect, String step)
            : base(_effect)
        {
            Console.WriteLine("creating recolorshader");
            device = _device;
            effect = _effect;

            // A step string not listed here binds no parameters and leaves every handle null.
            // Several steps share the viewport and labTexture handles, but each case looks them up
            // itself for this instance.
            switch (step)
            {
                case "LMS":

                    ep_labTexture = Parameters["labTexture"];
                    ep_viewport = Parameters["viewport"];


                    break;

                case "convertToLab":

                    // Values run in M11 to M44 order; the fourth row and column are identity, so
                    // only the first three components are mixed and w passes through unchanged.
                    rgbToXYZ = new Matrix(0.6097559f, 0.2052401f, 0.1492240f, 0.0f,
                                          0.3111242f, 0.6256560f, 0.0632197f, 0.0f,
                                          0.0194811f, 0.0608902f, 0.7448387f, 0.0f,
                                          0.0f, 0.0f, 0.0f, 1.0f);

                    ep_rotationMatrix = Parameters["rotmat"];
                    ep_viewport = Parameters["viewport"];
                    ep_rgbTexture = Parameters["RGBtexture"];
                    ep_RGBtoXYZmatrix = Parameters["mRGBtoXYZ"];

                    break;

                case "ContrastLoss":
                    ep_labTexture = Parameters["labTexture"];
                    ep_noiseTexture = Parameters["noiseTexture"];
                    ep_viewport = Parameters["viewport"];

                    break;


                case "PredominantComponent":
                    ep_reductionTexture = Parameters["redTexture"];
                    ep_viewport = Parameters["viewport"];

                    break;

                case "EigenVector":
                    ep_pcaTexture = Parameters["pcaTexture"];
                    break;

                case "Project":
                    ep_labTexture = Parameters["labTexture"];
                    ep_eigenTexture = Parameters["eigenTexture"];

                    break;

                case "MaxProjectionEffect":
                    
					ep_reductionTexture = Parameters["redTexture"];
                    ep_viewport = Parameters["viewport"];


                    break;

                case "EnhanceContrast":
                    ep_projSumTexture = Parameters["projEffectSumTexture"];                    
                    ep_projTexture = Parameters["projEffectTexture"];
                    ep_labTexture = Parameters["labTexture"];
                    ep_viewport = Parameters["viewport"];

                    break;
                case "convertToRGB":

                   // Laid out like rgbToXYZ, with an identity fourth row and column; it is sent by
                   // SetEffectParameter_labToRGB.
                   xyzToRGB = new Matrix(1.9624274f, -0.6105343f, -0.3413404f, 0.0f,
                                         -0.9787684f, 1.9161415f, 0.0334540f, 0.0f,
                                         0.0286869f, -0.1406752f, 1.3487655f, 0.0f,
                                         0.0f,     0.0f, 0.0f,     1.0f);

                    ep_rotationMatrix = Parameters["rotmat"];
                    ep_viewport = Parameters["viewport"];
                    ep_resCTexture = Parameters["ResCtexture"];
                    ep_XYZtoRGBmatrix = Parameters["mXYZtoRGB"];

                  break; 



            }

            Console.WriteLine("RECOLORSHADER CREATED");

        }

        //Shader Effects


        public void SetEffectParameter_LMS(Texture2D _labTexture)
        {

            labTexture = _labTexture;
            ep_labTexture.SetValue(_labTexture);

            // Reads the base Effect's GraphicsDevice viewport at call time, so an 800 by 600
            // viewport yields (800, 600); if the viewport is resized later, the setter must be
            // called again to refresh the value.
            ep_viewport.SetValue(new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height));

            Console.WriteLine("effect parameters for lms shader set");
        }

        public void SetEffectParameter_RGBtoLab()
        {

            // Sends whatever RotationMatrix and RGBTexture currently hold, so both properties must
            // be set before this call; the conversion matrix comes from the constructor's
            // convertToLab branch.
            ep_rotationMatrix.SetValue(rotation);
            ep_viewport.SetValue(new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height));
            ep_rgbTexture.SetValue(rgbtex);
            ep_RGBtoXYZmatrix.SetValue(rgbToXYZ);

            Console.WriteLine("effect parameters for rgb to lab shader set");
        }




        public void SetEffectParameter_ContrastLoss(Texture2D _labTexture, Texture2D _noiseTexture)
        {
            labTexture = _labTexture;
            noiseTexture = _noiseTexture;

            ep_labTexture.SetValue(_labTexture);
            ep_noiseTexture.SetValue(_noiseTexture);

            ep_viewport.SetValue(new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height));
        }

        /// <summary>
        /// Resends the lab and noise textures stored by the last SetEffectParameter_ContrastLoss
        /// call or the LabTexture and NoiseTexture properties. It needs an instance built for
        /// ContrastLoss, since it uses the same three handles.
        /// </summary>
        public void SetEffectParameter_PCA1()
        {
            ep_labTexture.SetValue(labTexture);
            ep_noiseTexture.SetValue(noiseTexture);

            ep_viewport.SetValue(new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height));
        }

        /// <summary>
        /// Pairs with the PredominantComponent step; the MaxProjectionEffect step binds the same
        /// redTexture and viewport names and has its own setter below.
        /// </summary>
        public void SetEffectParameter_PredominantComponenet(Texture2D _reductionTexture)
        {
            reductionTexture = _reductionTexture;

            ep_reductionTexture.SetValue(reductionTexture);
            ep_viewport.SetValue(new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height));
        }

        public void SetEffectParameter_EigenVectors(Texture2D _pcaTexture)
        {
            pcaTexture = _pcaTexture;
            ep_pcaTexture.SetValue(pcaTexture);
        }

        /// <summary>
        /// Rebinds the texture kept by SetEffectParameter_EigenVectors or assigned through
        /// PCATexture, so the step can be redrawn without passing the texture again.
        /// </summary>
        public void SetEffectParameter_EigenVec()
        {
            ep_pcaTexture.SetValue(pcaTexture);
        }

        /// <summary>
        /// No viewport is sent here, matching the Project case, which looks up no viewport
        /// parameter.
        /// </summary>
        public void SetEffectParameter_Projection(Texture2D _labTexture, Texture2D _eigenTexture)
        {
            labTexture = _labTexture;
            eigenTexture = _eigenTexture;
            ep_labTexture.SetValue(labTexture);
            ep_eigenTexture.SetValue(eigenTexture);
        }

        public void SetEffectParameter_MaxProjectionEffect(Texture2D _reductionTexture)
        {
            reductionTexture = _reductionTexture;
            ep_reductionTexture.SetValue(reductionTexture);
            ep_viewport.SetValue(new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height));
        }

        /// <summary>
        /// Stores all three textures before binding them, so the fields reflect the last images
        /// sent; it needs an instance built for the EnhanceContrast step.
        /// </summary>
        public void SetEffectParameter_EnhanceContrast(Texture2D _projSumImage, Texture2D _projectedImage, Texture2D _labImage)
        {
            projSumTexture = _projSumImage;            
            projTexture = _projectedImage;
            labTexture = _labImage;

            ep_projSumTexture.SetValue(projSumTexture);            
            ep_projTexture.SetValue(projTexture);
            ep_labTexture.SetValue(labTexture);            
            ep_viewport.SetValue(new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height));
        }

        
        /// <summary>
        /// Reads rotation and the texture assigned through EnhancedContrast_tex, both of which must
        /// be set first; it pairs with an instance built for convertToRGB.
        /// </summary>
        internal void SetEffectParameter_labToRGB()
        {
            ep_rotationMatrix.SetValue(rotation);
            ep_viewport.SetValue(new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height));
            ep_resCTexture.SetValue(resultCTex);
            ep_XYZtoRGBmatrix.SetValue(xyzToRGB);

            Console.WriteLine("effect parameters for lab to rgb shader set");
            
        }
    }
}
