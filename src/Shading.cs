using System;
using Axiom.MathLib;

namespace BridaNo
{
	/// <summary>
	/// this class handels different kinds of shading.
	/// </summary>
	public class Shading
	{
		#region Variables

		//colors for each shading component - sometimes only used locally
		private float[] ambient;
		/// <summary>
		/// Every shading method writes into these arrays and returns the same instance, so a result
		/// is overwritten by the next Shade call and a caller that keeps a color must copy it. The
		/// combined methods read ambient, diffuse and specular back from these fields, not from
		/// return values.
		/// </summary>
		private float[] diffuse;
		private float[] specular;
		private float[] phong;
		private float[] ambientdiffuse;

		//needed information for shading
		private Light light;
		/// <summary>
		/// These stay null until Initialize, so any shading call before it throws a
		/// NullReferenceException.
		/// </summary>
		private Material material;
		private Camera camera;
		/// <summary>
		/// 0 is Blinn, 1 Phong, 2 ambient plus diffuse and 3 Levoy. Any other value makes
		/// ShadeSurface return a fresh all-zero color.
		/// </summary>
		private int shadingType;
		private float depth_factor1;
		private float depth_factor2;
		private bool depth_cueing; 

		#endregion

		#region Konstruktor

		/// <summary>
		/// initalizes the colors that will be 
		/// set only defaults in here
		/// </summary>
		public Shading()
		{
			//Ambient Shading: 4 entries for RGBA
			 ambient=new float[4];
			//Diffuse Shading: 4 entries for RGBA
			diffuse=new float[4];
			//Specular Shading: 4 entries for RGBA
			specular=new float[4];
			//AmbientDiffuse Shading: 4 entries for RGBA
			ambientdiffuse=new float[4];
			//Phong Shading: 4 entries for RGBA
			phong=new float[4];
			//default shading setting
			shadingType=0;
			//default depth cueing factors
			depth_factor1=0;
			// With both factors zero and depth cueing on, the depth factor is always zero, so
			// ShadeSurface falls back to ambient only.
			depth_factor2=0;
			//default depth cuieing setting
			depth_cueing=false;
		}

		#endregion

		#region Methoden

		/// <summary>
		/// sets the needed values for shading
		/// </summary>
		/// <param name="sT">shading type</param>
		/// <param name="l">current position of the light source</param>
		/// <param name="mat">current material information</param>
		/// <param name="cam">current camera information</param>
		/// <param name="k1">depth factor 1</param>
		/// <param name="k2">depth factor 2</param>
		/// <param name="dc">is depth cueing enabled?</param>
		public void Initialize(int sT, Light l, Material mat, Camera cam, float k1, float k2, bool dc) 
		{ 
			light=l; 
			material=mat; 
			camera=cam; 
			shadingType=sT; 
			depth_factor1=k1; 
			depth_factor2=k2; 
			depth_cueing=dc; 
		} 



		//Getter-Methoden
 

		/// <summary>
		/// should be the color of the current object if the ambient
		/// shading model is used
		/// </summary>
		public float[] ShadedAmbient
		{
			get { return ambient; }
		}

		/// <summary>
		/// should be the color of the current object if the diffuse
		/// shading model is used
		/// </summary>
		public float[] ShadedDiffuse
		{
			get { return diffuse; }
		}

		/// <summary>
		/// should be the color of the current object if the specular
		/// shading model is used
		/// </summary>
		public float[] ShadedSpecular
		{
			get { return specular; }
		}

		/// <summary>
		/// should be the color of the current object if the phong
		/// shading model is used
		/// </summary>
		public float[] ShadedPhong
		{
			get { return phong; }
		}

		/// <summary>
		/// does ambient shading and sets the field
		/// </summary>
		/// <param name="cSurface">color of the object being shaded</param>
		private float[] AmbientShading(float[] cSurface)
		{
			// Ambient ignores the light and the normal, and all four channels, alpha included, are
			// scaled: coefficient 0.2 on (1, 0.5, 0, 1) gives (0.2, 0.1, 0, 0.2).
			ambient[0] = material.AmbientKoeffizient * cSurface[0];
			ambient[1] = material.AmbientKoeffizient * cSurface[1];
			ambient[2] = material.AmbientKoeffizient * cSurface[2];  
			ambient[3] = material.AmbientKoeffizient * cSurface[3];  
			
			return ambient; 
		}

		/// <summary>
		/// does diffuse shading
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		private float[] DiffuseShading(Vector3 N, float[] cSurface)
		{
			//N is only the normal vector of the surface
			//cSurface is a vector containting the RGBA-Color values from the surface
			
			//normally the normal-vector should be in the interval [-1 .. 1]
			//we clip the interval into [0 .. 1]
			float	ndotd=N.Dot(light.Direction);

			//in the case that the normal-vector should be negativ 
			//we calculate nothing beacause a negativ normalvector indicates
			//a surface where we don´t have to shade
			if (ndotd>0)
			{
				// This is the Lambert term, which assumes N and light.Direction are unit vectors
				// pointing away from the surface: coefficient 0.8, channel 1.0 and a dot product
				// of 0.5 give 0.4.
				diffuse[0] = material.DiffuseKoeffizient * cSurface[0] * ndotd;
				diffuse[1] = material.DiffuseKoeffizient * cSurface[1] * ndotd;
				diffuse[2] = material.DiffuseKoeffizient * cSurface[2] * ndotd; 
				diffuse[3] = material.DiffuseKoeffizient * cSurface[3] * ndotd; 
			}
			else
			{
				// A dot product of zero or less means the light is behind or grazing the surface,
				// so diffuse is set to zero instead of going negative.
				diffuse[0] = 0;
				diffuse[1] = 0;
				diffuse[2] = 0;
				diffuse[3] = 0;
			}
			return diffuse; 
		}


		/// <summary>
		/// does specular reflection shading
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		private float[] SpecularReflectionShading(Vector3 N, float[] cSurface)
		{
			//reflection-vector of the light at the surface
			Vector3 R = 2f * N.Dot(light.Direction) * N - light.Direction;
			// R is 2(N·L)N − L. Normalizing keeps cosphi a cosine even if N is not unit length;
			// with N and L both (0,0,1), R is (0,0,1).
			R.Normalize();

			// camera.NVector is negated so the view vector points from the surface toward the eye,
			// the same side as R.
			double cosphi = R.Dot(-1f*camera.NVector);
 
			// Besides skipping highlights turned away from the viewer, this keeps Math.Pow away
			// from a negative base, which gives NaN for non-integer exponents.
			if (cosphi>0) 
			{ 
				//the more light you want to have in Phong-Shading
				//the smaller should be the exponent!
				float speculareffekt = (float)System.Math.Pow(cosphi, material.Exponent); 
				// Larger exponents give tighter highlights: cosphi 0.9 gives about 0.35 with
				// exponent 10 and 0.81 with exponent 2.
				specular[0] = material.SpecularKoeffizient * cSurface[0] * speculareffekt; 
				specular[1] = material.SpecularKoeffizient * cSurface[1] * speculareffekt; 
				specular[2] = material.SpecularKoeffizient * cSurface[2] * speculareffekt; 
				specular[3] = material.SpecularKoeffizient * cSurface[3] * speculareffekt; 
			} 
			else 
			{ 
				specular[0] = 0; 
				specular[1] = 0; 
				specular[2] = 0; 
				specular[3] = 0; 
			} 
			return specular; 
		} 

		/// <summary>
		/// ad(vanced)less specular shading
		/// instead of weighted vector sum use normalized vector sum!
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		private float[] SpecularBlinnShading(Vector3 N, float[] cSurface)
		{
			//L is light.Direction
			//V is camera.NVector

			//this vektor is no real refection vector, its
			//the interpolated light-vector and the eyevector
			//and gets interpolated normal to the surface easier
			Vector3 R = (light.Direction + -1f*camera.NVector) * 0.5f;
			R.Normalize();
			
			//following part is the same like the part above
			double bnv = N.Dot(R);

			
 
			// This is the same guard as in SpecularReflectionShading: no highlight and no Pow on a
			// negative base.
			if (bnv>0) 
			{ 
				//the more light you want to have in Phong-Shading
				//the smaller should be the exponent!
				float speculareffekt = (float)System.Math.Pow(bnv, material.Exponent); 
				specular[0] = material.SpecularKoeffizient * cSurface[0] * speculareffekt; 
				specular[1] = material.SpecularKoeffizient * cSurface[1] * speculareffekt; 
				specular[2] = material.SpecularKoeffizient * cSurface[2] * speculareffekt; 
				specular[3] = material.SpecularKoeffizient * cSurface[3] * speculareffekt; 
			} 
			else
			{ 
				specular[0] = 0; 
				specular[1] = 0; 
				specular[2] = 0; 
				specular[3] = 0; 
			} 
			return specular; 

		} 



		/// <summary>
		/// does ambient and diffuse shading
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		private float[] AmbientDiffuseShading(Vector3 N, float[] cSurface)
		{
			//calculates the ambientshading and the diffuseshading
			AmbientShading(cSurface);
			// The sum below reads the ambient and diffuse fields these two calls just filled, so
			// they must run first. Only the diffuse part is scaled by the light intensity.
			DiffuseShading(N, cSurface);
			
			//sums up the ambientshading and the diffuseshading with the
			//color of the light source
			phong[0]= ambient[0] + light.LightIntensity[0] *  diffuse[0];
			phong[1]= ambient[1] + light.LightIntensity[1] *  diffuse[1];
			phong[2]= ambient[2] + light.LightIntensity[2] *  diffuse[2];
			phong[3]= ambient[3] + light.LightIntensity[3] *  diffuse[3];

			return phong;
		}

		/// <summary>
		/// does ambient and diffuse shading with depth cueing
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		/// <param name="depthfactor">current depthfactor</param>
		private float[] AmbientDiffuseShading(Vector3 N, float[] cSurface, float depthfactor)
		{
			//calculates the ambientshading and the diffuseshading
			AmbientShading(cSurface);
			DiffuseShading(N, cSurface);
			
			//sums up the ambientshading and the diffuseshading with the
			//color of the light source and the depth cueing factor
			float l_0 = light.LightIntensity[0] / depthfactor;
			float l_1 = light.LightIntensity[1] / depthfactor;
			float l_2 = light.LightIntensity[2] / depthfactor;
			float l_3 = light.LightIntensity[3] / depthfactor;

			phong[0]  =  ambient[0] + l_0 * diffuse[0];
			phong[1]  =  ambient[1] + l_1 * diffuse[1];
			phong[2]  =  ambient[2] + l_2 * diffuse[2];
			phong[3]  =  ambient[3] + l_3 * diffuse[3];

			return phong;
		}

		/// <summary>
		/// does phong reflection shading
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		private float[] PhongShading(Vector3 N, float[] cSurface)
		{
			//calculates the ambientshading, the diffuseshading
			//and the specularshading
			AmbientShading(cSurface);
			DiffuseShading(N, cSurface);
			// This overwrites the shared specular array. Ambient, diffuse and specular must all be
			// current before the sum below.
			SpecularReflectionShading(N, cSurface);
			
			//sums up the ambientshading, the diffuseshading and 
			//the specularshading with the color of the light source
			phong[0] = ambient[0] + light.LightIntensity[0] *  ( diffuse[0]  +  specular[0] );
			// Ambient 0.1, intensity 1, diffuse 0.4 and specular 0.3 give 0.8. Nothing clamps the
			// sum, so a channel can exceed 1.
			phong[1] = ambient[1] + light.LightIntensity[1] *  ( diffuse[1]  +  specular[1] );
			phong[2] = ambient[2] + light.LightIntensity[2] *  ( diffuse[2]  +  specular[2] );
			phong[3] = ambient[3] + light.LightIntensity[3] *  ( diffuse[3]  +  specular[3] );

			return phong;
		}

		/// <summary>
		/// does phong reflection shading with depth cueing
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		/// <param name="depthfactor">current depthfactor</param>
		private float[] PhongShading(Vector3 N, float[] cSurface, float depthfactor)
		{
			//calculates the ambientshading, the diffuseshading
			//and the specularshading
			AmbientShading(cSurface);
			DiffuseShading(N, cSurface);
			SpecularReflectionShading(N, cSurface);
			
			//sums up the ambientshading, the diffuseshading and 
			//the specularshading with the color of the light source
			//and the depth cueing factor
			float l_0 = light.LightIntensity[0] / depthfactor;
			float l_1 = light.LightIntensity[1] / depthfactor;
			float l_2 = light.LightIntensity[2] / depthfactor;
			float l_3 = light.LightIntensity[3] / depthfactor;

			phong[0] = ambient[0] + l_0 *  ( diffuse[0]  +  specular[0] );
			phong[1] = ambient[1] + l_1 *  ( diffuse[1]  +  specular[1] );
			phong[2] = ambient[2] + l_2 *  ( diffuse[2]  +  specular[2] );
			phong[3] = ambient[3] + l_3 *  ( diffuse[3]  +  specular[3] );

			return phong;
		}

		/// <summary>
		/// does phong blinn shading (calculates specular shading faster)
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		private float[] PhongBlinnShading(Vector3 N, float[] cSurface)
		{
			//calculates the ambientshading, the diffuseshading
			//and the specularshading
			AmbientShading(cSurface);
			DiffuseShading(N, cSurface);
			SpecularBlinnShading(N, cSurface);
			
			//sums up the ambientshading, the diffuseshading and 
			//the specularshading with the color of the light source
			phong[0] = ambient[0] + light.LightIntensity[0] *  ( diffuse[0]  +  specular[0] );
			phong[1] = ambient[1] + light.LightIntensity[1] *  ( diffuse[1]  +  specular[1] );
			phong[2] = ambient[2] + light.LightIntensity[2] *  ( diffuse[2]  +  specular[2] );
			phong[3] = ambient[3] + light.LightIntensity[3] *  ( diffuse[3]  +  specular[3] );

			return phong;
		}

		/// <summary>
		/// does phong blinn shading (calculates specular shading faster) with depth cueing
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		/// <param name="depthfactor">current depthfactor</param>
		private float[] PhongBlinnShading(Vector3 N, float[] cSurface, float depthfactor)
		{
			//calculates the ambientshading, the diffuseshading
			//and the specularshading
			AmbientShading(cSurface);
			DiffuseShading(N, cSurface);
			SpecularBlinnShading(N, cSurface);
			
			//sums up the ambientshading, the diffuseshading and 
			//the specularshading with the color of the light source
			//and the depth cueing factor
			float l_0 = light.LightIntensity[0] / depthfactor;
			float l_1 = light.LightIntensity[1] / depthfactor;
			float l_2 = light.LightIntensity[2] / depthfactor;
			float l_3 = light.LightIntensity[3] / depthfactor;

			phong[0] = ambient[0] + l_0 *  ( diffuse[0]  +  specular[0] );
			phong[1] = ambient[1] + l_1 *  ( diffuse[1]  +  specular[1] );
			phong[2] = ambient[2] + l_2 *  ( diffuse[2]  +  specular[2] );
			phong[3] = ambient[3] + l_3 *  ( diffuse[3]  +  specular[3] );

			return phong;
		}



		/// <summary>
		/// this method simply calls the correct shading method
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		/// <param name="viewport_position">the position of the rays origin</param>
		/// <param name="voxel_position">current voxel position</param>
		public float[] Shade(Vector3 N, float[] cSurface, Vector3 viewport_position, Vector3 voxel_position) 
		{ 
			float[] shaded = new float[4]; 
			// depth_cueing comes from Initialize. Without it, both position arguments are ignored.
			if (depth_cueing)
			{
				shaded = ShadeSurface(N, cSurface, viewport_position, voxel_position);
			}
			else
			{
				shaded = ShadeSurface(N, cSurface);
			}
			return shaded; 
		} 


		/// <summary>
		/// this method simply calls the correct shading method
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		/// <param name="viewport_position">the position of the rays origin</param>
		/// <param name="voxel_position">current voxel position</param>
		public float[] ShadeSurface(Vector3 N, float[] cSurface, Vector3 viewport_position, Vector3 voxel_position) 
		{ 
			float[] shaded = new float[4]; 
			float dist = MathUtil.Distance(viewport_position, voxel_position);
			// Factors 1 and 0.1 at distance 20 give a depth factor of 3, so the light terms shrink
			// to a third.
			float depthfactor = depth_factor1 + (depth_factor2 * dist); 
			// A zero factor would divide by zero in the depth-cued methods, so that case falls
			// back to ambient only, which has no light term.
			if (depthfactor!=0)
			{
				// An unknown shadingType leaves the zero array created above as the result.
				switch (shadingType) 
				{ 
					case 0: 
						shaded = PhongBlinnShading(N, cSurface, depthfactor); 
						break; 
					case 1: 
						shaded = PhongShading(N, cSurface, depthfactor); 
						break; 
					case 2: 
						shaded = AmbientDiffuseShading(N, cSurface, depthfactor); 
						break; 
					case 3: 
						shaded = PhongLevoyShading(N, cSurface, depthfactor); 
						break; 
				} 
			}
			else
			{
				shaded = AmbientShading(cSurface);
			}
			return shaded; 
		}

		/// <summary>
		/// this method simply calls the correct shading method
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		public float[] ShadeSurface(Vector3 N, float[] cSurface) 
		{ 
			float[] shaded = new float[4]; 
			switch (shadingType) 
			{ 
				case 0: 
					shaded = PhongBlinnShading(N, cSurface); 
					break; 
				case 1: 
					shaded = PhongShading(N, cSurface); 
					break; 
				case 2: 
					shaded = AmbientDiffuseShading(N, cSurface); 
					break; 
				case 3: 
					shaded = PhongLevoyShading(N, cSurface); 
					break; 
			} 
			return shaded; 
		}



		/// <summary>
		/// similar to specular shading but with other vector
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		private float[] SpecularLevoyShading(Vector3 N, float[] cSurface)
		{
			//L is light.Direction
			//V is camera.NVector

			//this vektor is no real refection vector, its
			//the interpolated light-vector and the eyevector
			//as Marc Levoy calculates it, which makes it 
			//even easier to calculate normal to the surface
			Vector3 R = light.Direction + -1f*camera.NVector;
			R.Normalize();
			
			//following part is the same like the part above
			double bnv = N.Dot(R);

			
 
			// This is the same guard: no highlight when the halfway vector faces away from N, and
			// no Pow on a negative base.
			if (bnv > 0) 
			{ 
				//the more light you want to have in Phong-Shading
				//the smaller should be the exponent!
				float speculareffekt = (float)System.Math.Pow(bnv, material.Exponent); 
				specular[0] = material.SpecularKoeffizient * cSurface[0] * speculareffekt; 
				specular[1] = material.SpecularKoeffizient * cSurface[1] * speculareffekt; 
				specular[2] = material.SpecularKoeffizient * cSurface[2] * speculareffekt; 
				specular[3] = material.SpecularKoeffizient * cSurface[3] * speculareffekt; 
			} 
			else
			{ 
				specular[0] = 0; 
				specular[1] = 0; 
				specular[2] = 0; 
				specular[3] = 0; 
			} 
			return specular; 
		} 
		
		
		/// <summary>
		/// does phong shading with Levoy specular reflection factor
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		private float[] PhongLevoyShading(Vector3 N, float[] cSurface)
		{
			//calculates the ambientshading, the diffuseshading
			//and the specularshading
			AmbientShading(cSurface);
			DiffuseShading(N, cSurface);
			SpecularLevoyShading(N, cSurface);

			//sums up the ambientshading, the diffuseshading and 
			//the specularshading with the color of the light source
			phong[0] = ambient[0] + light.LightIntensity[0] *  ( diffuse[0]  +  specular[0] );
			phong[1] = ambient[1] + light.LightIntensity[1] *  ( diffuse[1]  +  specular[1] );
			phong[2] = ambient[2] + light.LightIntensity[2] *  ( diffuse[2]  +  specular[2] );
			phong[3] = ambient[3] + light.LightIntensity[3] *  ( diffuse[3]  +  specular[3] );

			return phong;
		}

		/// <summary>
		/// does phong shading with Levoy specular reflection factor 
		/// and depth cueing factor
		/// </summary>
		/// <param name="N">normal vector of the surface</param>
		/// <param name="cSurface">color of the object being shaded</param>
		/// <param name="depthfactor">current depthfactor</param>
		private float[] PhongLevoyShading(Vector3 N, float[] cSurface, float depthfactor)
		{
			//calculates the ambientshading, the diffuseshading
			//and the specularshading
			AmbientShading(cSurface);
			DiffuseShading(N, cSurface);
			SpecularLevoyShading(N, cSurface);

			//sums up the ambientshading, the diffuseshading and 
			//the specularshading with the color of the light source
			//and the depth cueing factor
			float l_0 = light.LightIntensity[0] / depthfactor;
			float l_1 = light.LightIntensity[1] / depthfactor;
			float l_2 = light.LightIntensity[2] / depthfactor;
			float l_3 = light.LightIntensity[3] / depthfactor;

			phong[0] = ambient[0] + l_0 *  ( diffuse[0]  +  specular[0] );
			phong[1] = ambient[1] + l_1 *  ( diffuse[1]  +  specular[1] );
			phong[2] = ambient[2] + l_2 *  ( diffuse[2]  +  specular[2] );
			phong[3] = ambient[3] + l_3 *  ( diffuse[3]  +  specular[3] );

			return phong;
		}

		#endregion
	} 
}
