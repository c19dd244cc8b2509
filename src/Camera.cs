/*
 * Keeps an orbiting camera: a fixed starting position and up vector are rotated by two stored
 * angles, and a UVN basis is rebuilt from the result and the view point. Callers set Horizontal
 * and Vertical, then call computeNewPosition. It must rotate before rebuilding, because the basis
 * reads the rotated position and up vector.
 */
using System;
using Axiom.Core;
using Axiom.MathLib;


namespace BridaNo
{
	/// <summary>
	/// Summary description for Camera.
	/// </summary>
	public partial class Camera
	{
		private Vector3 position;
		/// <summary>
		/// Rotation always starts from this and initUpVector, so the angles are absolute, not
		/// accumulated, and a value set through Position is replaced on the next rotation.
		/// </summary>
		private Vector3 initCamera;
		private Vector3 initUpVector;
		private Vector3 viewDirection;
		private Vector3 upVector;
		private Vector3 viewPoint;
		private Vector3 uVector;
		private Vector3 vVector;
		private Vector3 nVector;

		private float    vDegree;
		private float    hDegree;
		private float 	fieldOfView;
		private float 	nearDistance;
		private float 	aspectRatio;

		public Camera() : this( new Vector3(0f, 0f, 4.0f) )
		{

		}

		public Camera(Vector3 pos)
		{
			position = initCamera = pos;
			viewPoint = Vector3.Zero;
			upVector = initUpVector = new Vector3(0f, 1f, 0f);
			fieldOfView = 45f;
			nearDistance = 1f;
		}

		public float Horizontal{
			get {return hDegree;}
			set { hDegree=value;}
		}
		public float Vertical{
			get {return vDegree;}
			set { vDegree=value;}
		}
		public Vector3 Position{
			get {return position;}
			set { position=value;}
		}
		public Vector3 ViewPoint{
			get {return viewPoint;}
			set { viewPoint=value;}
		}
		public Vector3 NVector{
			get {return nVector;}
		}
		public Vector3 UVector{
			get {return uVector;}
		}
		public Vector3 VVector{
			get {return vVector;}
		}
		public float FOV{
			get {return fieldOfView;}
			set { fieldOfView=value;}
		}
		public float Near{
			get {return nearDistance;}
		}
		public float AspectRatio{
			get {return aspectRatio;}
			set { aspectRatio=value;}
		}

		public void CreateUVN_CameraVectors() 
		{
			// n points from the view point back to the camera. With the default (0,0,4) and the
			// origin it is (0,0,1), giving u = (1,0,0) and v = (0,1,0).
			nVector= position-viewPoint;
			nVector.Normalize();

			viewDirection=-1f*NVector;
			viewDirection.Normalize();


			// u has zero length if upVector is parallel to n.
			uVector=upVector.Cross(nVector);
			uVector.Normalize();

			vVector=nVector.Cross(uVector);
			vVector.Normalize();
		}
		public void MakeUVNCamera(){
			CreateUVN_CameraVectors();
		}
		public void RotateCamera()
		{

			Matrix3 rotation = Matrix3.Identity;
			rotation.FromEulerAnglesXYZ(hDegree, vDegree, 0f);
			position = initCamera * rotation;
			upVector = initUpVector * rotation;
			upVector.Normalize();
		}
		public void computeNewPosition(){

			RotateCamera();
			MakeUVNCamera();
		}

		
		public override string ToString()
		{
			return "camera position: "+position.ToString() + "\n camera viewPoint: " + viewPoint.ToString() +
				"\n camera viewDirection: " + viewDirection.ToString() + "\n camera upVector: " + upVector.ToString()+
				"\n ";
		}
	}
}
