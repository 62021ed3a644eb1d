using System;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbPoint
    /// </summary>
    public class DWGPoint : DWGEntity
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            CADPoint point = (CADPoint)Entity;

            point.Point = reader.Read3D(reader.Pointer);
            // The version is passed because the thickness and extrusion reads depend on it.
            point.ZThick = (float)reader.ReadBT(reader.Pointer, Version); // thickness
            point.Extrusion = reader.ReadBE(reader.Pointer, Version);
            // Read only to advance the pointer.
            reader.ReadBD(reader.Pointer); // Angle of the X axis of UCS
        }
    }
}
