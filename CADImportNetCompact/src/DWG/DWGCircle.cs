/*
 * Reads circle centre, radius, thickness and extrusion into the CADCircle; DWGArc calls this
 * before reading its angles.
 */
using System;

namespace DWG
	{
	public class DWGCircle : DWGEntity
		{
		internal override void ReadEntityData(DWGReader reader)
			{
			CADImport.CADCircle circle = (CADImport.CADCircle)Entity;
			circle.Point = reader.Read3D(reader.Pointer);
			circle.Radius = reader.ReadBD(reader.Pointer);
			circle.Pen.ZThick = (float)reader.ReadBT(reader.Pointer, Version);
			circle.Pen.Extrusion = reader.ReadBE(reader.Pointer, Version);
			}
		}
	}
