/*
 * Groups numeric constants shared by the HPGL2 code as compile-time values.
 */
namespace HPGL2
{
	public class HPGLconst
	{
		public const double defPageWidth	= 8128;
		public const double defPageHeight	= 10160;
		public const int hpMaxPens			= 256;
		public const int HPGLSteps			= 1016;
	}
}
