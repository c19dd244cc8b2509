namespace BridaNo
{
	/// <summary>
	/// Enthält Lichtkoeffizienten
	/// </summary>
	public class Material
	{
		#region Variables

		private float ambient = 0;
		private float specular = 0;
		private float diffuse = 0;
		private int exponent = 0;

		#endregion
		
		#region Konstruktor

		/// <summary>
		/// Field initializers set zeros, but this constructor always overwrites them: ambient 0.1
		/// plus diffuse 0.3 plus specular 0.6 sums to 1.0.
		/// </summary>
		public Material()
		{
			  //these are just the initial values when starting the program
			  ambient=0.1f;
			  diffuse=0.3f;
			  specular=0.6f;
			  exponent=40;
		}

		#endregion

		#region Properties

		/// <summary>
		/// the DiffuseKoeffizient describes how much the direct light is influenced 
		/// by the normal vector of the surface
		/// </summary>
		public float DiffuseKoeffizient
		{
			// These setters store any value unchecked, so a coefficient can be negative or above 1
			// and the three need no longer sum to 1.0.
			set {diffuse=value;}
			get { return diffuse; }
		}

		/// <summary>
		/// the Exponent describes how "hard" the shadows are
		/// </summary>
		public int Exponent
		{
			set {exponent=value;}
			get { return exponent; }
		}

		/// <summary>
		/// the SpecularKoeffizient describes how much the refection
		/// is being influenced by the normal vector of the surface
		/// </summary>
		public float SpecularKoeffizient
		{
			set {specular=value;}
			get { return specular; }
		}

		/// <summary>
		/// the AmbientKoeffizient describes how bright the 
		/// non-directly lit spots are
		/// </summary>
		public float AmbientKoeffizient
		{
			set {ambient=value;}
			get { return ambient; }
		}

		#endregion
	}
}
