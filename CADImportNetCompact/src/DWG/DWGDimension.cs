using System;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий размер dwg-файла AcDbRotatedDimension
    /// </summary>
    public class DWGDimension : DWGInsert
    {
        internal override void ReadData(DWGReader reader)
        {
            byte by = 0;
            base.ReadData(reader);
            // The block handle follows the common insert data, so base.ReadData must run first.
            block = reader.ReadHandle(reader.Pointer, ref by, this.Handle);
        }

        internal override void ReadEntityData(DWGReader reader)
        {
            CADDimension dim = (CADDimension)this.Entity;

            dim.Extrusion = reader.Read3D(reader.Pointer); // normal
            reader.Read2RD(reader.Pointer); // ins pt
            reader.ReadBD(reader.Pointer); // elevation
            dim.Flags = reader.ReadRC(reader.Pointer);
            reader.ReadText(reader.Pointer); // user text
            reader.Read2D(reader.Pointer); // text's offset from def point
            dim.Scale = reader.Read3D(reader.Pointer); // insert extr, x, y, z
            // Stored in radians and kept in degrees, e.g. pi/2 gives 90.
            dim.Angle = (float)(reader.ReadBD(reader.Pointer) * 180.0 / Math.PI); // text's rotation
            // These fields exist only from R13 on; reading them for older files would shift every
            // later field.
            if (Version >= DWGVersion.R13)
            {
                reader.ReadBS(reader.Pointer); // attachment point
                reader.ReadBS(reader.Pointer); // lspacing style
                reader.Read2D(reader.Pointer); // lspacing factor , measurement
            }
            dim.Point = reader.Read2RD(reader.Pointer); // def pt
        }
    }
}
