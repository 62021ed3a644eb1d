/*
 * Fills a CADEllipse from the stream: center, the major-axis end point, the extrusion and the
 * minor-to-major ratio. It also reads the start and end angles, which are converted from radians
 * to degrees.
 */
using System;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbEllipse
    /// </summary>
    public class DWGEllipse : DWGEntity
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            CADEllipse e = (CADEllipse)Entity;

            e.Point = reader.Read3D(reader.Pointer);
            e.radPt = reader.Read3D(reader.Pointer);             //otherpt
            e.Pen.Extrusion = reader.Read3D(reader.Pointer);
            e.Ratio = reader.ReadBD(reader.Pointer);             //minor axis ratio
            // Radians are converted to degrees, so π/2 in the file becomes 90.
            e.StartAngle = reader.ReadBD(reader.Pointer) * 180 / Math.PI; //Start angle
            e.EndAngle = reader.ReadBD(reader.Pointer) * 180 / Math.PI;
        }
    }
}
