/*
 * Declares a two-value language enum and a struct pairing a point with a scale factor.
 */
using System.Drawing;

namespace CompactViewer
{
	public enum Language
	{
		English = 0,
		Russian = 1
	};
	struct ScaleData
	{
		public Point position;
		public float scale;
	}
}
