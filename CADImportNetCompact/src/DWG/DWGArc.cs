/*
 * Reads an arc as a circle plus start and end angles, converted from radians to degrees.
 */
using System;

namespace DWG
	{
	public class DWGArc : DWGCircle
		{
		internal override void ReadEntityData(DWGReader reader)
			{
			CADImport.CADArc arc = (CADImport.CADArc)Entity;
			base.ReadEntityData(reader);
			arc.StartAngle = reader.ReadBD(reader.Pointer) * 180 / Math.PI;
			arc.EndAngle = reader.ReadBD(reader.Pointer) * 180 / Math.PI;
			}
		}
	}
