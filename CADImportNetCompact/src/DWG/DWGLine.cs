/*
 * Reads a line's two end points, thickness and extrusion into a CADLine.
 */
using System;

namespace DWG
	{
    public class DWGLine : DWGEntity
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            CADImport.CADLine line = (CADImport.CADLine)Entity;

            if (reader.Version < DWGVersion.V2000)
            {
                line.point = reader.Read3D(reader.Pointer);
                line.point1 = reader.Read3D(reader.Pointer);
            }
            else
            {
                // From V2000 each coordinate of the second point is read relative to the first
                // through ReadDD, in X, Y, Z order; a set bit means both Z values are 0 and
                // neither is read.
                byte zIsZero = reader.ReadBit(reader.Pointer);
                line.point.X = reader.ReadRD(reader.Pointer);
                line.point1.X = reader.ReadDD(reader.Pointer, line.point.X);
                line.point.Y = reader.ReadRD(reader.Pointer);
                line.point1.Y = reader.ReadDD(reader.Pointer, line.point.Y);
                line.point.Z = 0;
                line.point1.Z = 0;
                if (zIsZero == 0)
                {
                    line.point.Z = reader.ReadRD(reader.Pointer);
                    line.point1.Z = reader.ReadDD(reader.Pointer, line.point.Z);
                }
            }
            line.ZThick = (float)reader.ReadBT(reader.Pointer, Version);
            line.extrusion = reader.ReadBE(reader.Pointer, Version);
        }
	    }
	}
