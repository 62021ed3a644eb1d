/*
 * Reads a point's position, which is 2D with the header elevation when flag bit 0x04 is set, plus
 * an optional extrusion.
 */
using CADImport;

namespace DWG
{
	/// <summary>
	/// Description of DWG12Point.
	/// </summary>
	internal class DWG12Point: DWG12Object
	{
		public override void ReadData()
		{
			CADPoint aPoint	= (CADPoint)Entity;

			aPoint.Point	= ReadPoint((Flag & 0x04) == 0);
			if ((Opts & 0x1) != 0)
			{
				aPoint.Extrusion = ReadPoint(true);
			}
		}
	}
}
