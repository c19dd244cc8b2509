/*
 * Holds two process-wide scale factors as static properties, each zero until assigned.
 */
namespace BridaNo
{
	public class Config
	{

		private static double _scaleX;
		private static double _scaleY;

		public static double scaleX
		{
			get{return _scaleX;}
			set{_scaleX=value;}
		}
		public static double scaleY
		{
			get{return _scaleY;}
			set{_scaleY=value;}
		}

		public Config()
		{

		}		
	}
}
