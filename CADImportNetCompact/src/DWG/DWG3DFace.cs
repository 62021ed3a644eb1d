/*
 * Reads the corner points and edge-visibility flags of a 3D face from the DWG bit stream into a
 * CAD3dFace. Before R13 the four corners are plain 3D points and a flags value always follows.
 * From R13 on the first corner is read in full and each later corner is read relative to the one
 * before it. In that case a leading bit decides whether flags are present.
 */
using System;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDb3dFace
    /// </summary>
    public class DWG3DFace : DWGEntity
    {
        /// <summary>
        /// Reads one corner as three default-based doubles. Each coordinate uses the matching
        /// coordinate of the previous corner as its default, so a corner equal to dp costs only a
        /// few bits.
        /// </summary>
        private DPoint ReadDP(DWGReader reader, DPoint dp)
        {
            DPoint result;
            result.X = reader.ReadDD(reader.Pointer, dp.X);
            result.Y = reader.ReadDD(reader.Pointer, dp.Y);
            result.Z = reader.ReadDD(reader.Pointer, dp.Z);
            return result;
        }

        internal override void ReadEntityData(DWGReader reader)
        {
            DPoint dp;
            bool hasFlag, hasZ;
            CAD3dFace f = (CAD3dFace)Entity;

            // Versions before R13 store uncompressed corners, and the flags value is always
            // present.
            if (Version < DWGVersion.R13)
            {
                f.Point = reader.Read3D(reader.Pointer);   //First corner
                f.Point1 = reader.Read3D(reader.Pointer); // Second corner
                f.Point2 = reader.Read3D(reader.Pointer); // Third corner
                f.Point3 = reader.Read3D(reader.Pointer); // Fourth corner
                hasFlag = true;
            }
            else
            {
                // A set bit means no flags follow, so hasFlag is true only when the bit is 0.
                hasFlag = reader.ReadBit(reader.Pointer) == 0;
                hasZ = reader.ReadBit(reader.Pointer) != 0;
                dp = reader.Read2RD(reader.Pointer);
                // When hasZ is set, no Z is read and dp keeps the Z that Read2RD returned.
                // Otherwise an explicit raw double follows.
                if (!hasZ)
                    dp.Z = reader.ReadRD(reader.Pointer);
                f.Point = dp;
                // The chain order matters because each corner is the default for the next. Reading
                // Point3 from Point1, for example, would decode wrong values.
                f.Point1 = ReadDP(reader, dp);
                f.Point2 = ReadDP(reader, f.Point1);
                f.Point3 = ReadDP(reader, f.Point2);
            }
            if (hasFlag)
                f.Flags = reader.ReadBS(reader.Pointer);
        }
    }
}
