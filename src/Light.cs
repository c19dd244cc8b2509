using Axiom;
using Axiom.MathLib;

namespace BridaNo
{
    public class Light
    {
        Vector3 position; // this is the 'local' (in screen coordinates) light source which we can move around
        public Vector3 direction; // the light vector which goes through the origin, if light direction is "low"/"close" to object
        
        float[] lightIntensity;
        bool useLight; // is the light used for the rendering or not?
        bool fixedLightPosition; // is the light source fixed to camera?

        /// <summary>
        /// The default light sits at (0,0,3); like any new light it starts unused, not fixed to the
        /// camera, with a zero direction.
        /// </summary>
        public Light()
            : this(new Vector3(0f,0f,3f))
        {
        }

        public Light(Vector3 pos)
        {
            // Starts with four entries at full value; the setter accepts any array.
            lightIntensity = new float[] {1f,1f,1f,1f}; // r,g,b, specularity
            useLight = false;
            fixedLightPosition = false;
            direction = Vector3.Zero;
            position = pos;
        }

        public bool FixedPosition
        {
            get { return this.fixedLightPosition; }
            set { this.fixedLightPosition = value; }
        }

        public bool Use
        {
            get { return this.useLight; }
            set { this.useLight = value; }
        }

        public Vector3 Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        public Vector3 Direction
        {
            get { return this.direction; }
            set { this.direction = value; }
        }

        public float[] LightIntensity
        {
            // The array itself is returned, not a copy, so a caller changing its elements changes
            // this light's intensity.
            get { return this.lightIntensity; }
            set { this.lightIntensity = value; }
        }

    }
}
