/*
 * Captures view settings from the viewport table record whose upper-cased name matches
 * CADConst.sActiveVPort. The first such record hands them to the converter. ReadData stops after
 * the name for any other record, so fields are filled only for a matching record. GetOwner then
 * copies angle, view direction and circle zoom to the converter only while HasActiveVPort is
 * false. Every path of GetOwner returns null.
 */
using System;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbViewportTableRecord
    /// </summary>
    public class DWGVPort : DWGObject
    {
        private string name;
        private float angle;
        private int circleZoomPercent;
        private DPoint dir;

        internal override CADEntity GetOwner(DWGReader reader)
        {
            CADEntity owner = null;

            // Records with other names, and any later matching record once HasActiveVPort is set,
            // change nothing.
            if ((name != CADConst.sActiveVPort) || reader.Converter.HasActiveVPort)
                return owner;
            // Setting the flag first makes the first matching record the only one whose values are
            // taken.
            reader.Converter.HasActiveVPort = true;
            reader.Converter.Angle = angle;
            reader.Converter.VPort = dir;
            reader.Converter.CircleZoomPercent = circleZoomPercent;
            return owner;
        }

        internal override void ReadData(DWGReader reader)
        {
            int flags = 0;

            // Upper-casing makes the comparison with sActiveVPort independent of case.
            name = reader.ReadObjectName(reader.Pointer, ref flags, Version).ToUpper();
            if (name != CADConst.sActiveVPort)
                return;
            reader.Read2D(reader.Pointer); // Status flags
            reader.Read2RD(reader.Pointer); // Lower left corner
            reader.Read3D(reader.Pointer); // Target
            dir = reader.Read3D(reader.Pointer); //View direction
            // The view twist is stored in degrees, converted from radians.
            angle = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI);
            reader.Read3D(reader.Pointer);
            // Skips fixed-width bit fields between values. R13 and later files have 8 more bits
            // here.
            reader.Pointer += 4;
            if (Version >= DWGVersion.R13)
            {
                reader.Pointer += 8;
            }
            reader.Read2RD(reader.Pointer);
            reader.Read2RD(reader.Pointer);
            reader.Pointer += 1;
            // The circle zoom percent is the last field read, so every skip above must match the
            // stream exactly.
            circleZoomPercent = reader.ReadBS(reader.Pointer);
        }
    }
}
