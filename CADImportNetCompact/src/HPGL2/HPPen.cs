using System.Drawing;

namespace HPGL2
{
	/// <summary>
	/// Summary description for HPPen.
	/// </summary>
	public class HPPen
	{
		private Color color;
		public Color Color { get {return color;} set {color = value;} }

		/// <summary>
		/// Width is stored as given, with no range or unit check.
		/// </summary>
		private double width;
		public double Width { get {return width;} set {width = value;} }
	}
}
