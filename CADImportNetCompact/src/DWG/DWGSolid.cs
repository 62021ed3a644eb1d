using System;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbTrace (для AcDbSolid см. CADSolid)
    /// </summary>
    public class DWGSolid : DWGEntity
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            CADSolid solid = (CADSolid)this.Entity;

            // Thickness comes before the corners and extrusion after; the order must match the
            // stream.
            solid.ZThick = (float)reader.ReadBT(reader.Pointer, this.Version); // thickness
            // The elevation is discarded, so the corners keep only what Read2RD returns.
            reader.ReadBD(reader.Pointer);                                     // elevation,not used
            solid.Point = reader.Read2RD(reader.Pointer);                      // corner 1
            solid.Point1 = reader.Read2RD(reader.Pointer);                     // corner 2
            solid.Point2 = reader.Read2RD(reader.Pointer);                     // corner 3
            solid.Point3 = reader.Read2RD(reader.Pointer);                     // corner 4
            solid.Extrusion = reader.ReadBE(reader.Pointer, Version);
        }
    }
}
