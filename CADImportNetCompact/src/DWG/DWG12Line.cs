/*
 * Reads a line's start and end points and an optional extrusion; files up to ACR12 always store 2D
 * points whose Z comes from the header elevation.
 */
using System;
using CADImport;

namespace DWG
{
	/// <summary>
	/// Description of DWG12Line.
	/// </summary>
	internal class DWG12Line: DWG12Object
	{
		public override void ReadData()
		{
			CADLine aLine	= (CADLine)Entity;

			if ((int)Reader.Version <= (int)DWGVersion.ACR12)
			{
				Flag		|= 0x4;
			}
			aLine.Point		= ReadPoint((Flag & 0x04) == 0);
			aLine.Point1	= ReadPoint((Flag & 0x04) == 0);
			if ((Opts & 0x01) != 0)
			{
				aLine.Extrusion	= ReadPoint(true);
			}
		}
	}
}
