using System;
using System.Collections.Generic;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbMText
    /// </summary>
    public class DWGMText : DWGEntity
    {
        protected int style;

        internal override void References(DWGReader reader)
        {
            // The style is resolved before the base references are applied.
            if (style != 0)
                ((CADMText)this.Entity).Style = (CADStyle)reader.ObjByHandle(style, typeof(CADStyle));
            base.References(reader);
        }

        internal override void ReadData(DWGReader reader)
        {
            byte by = 0;

            // The style handle follows all base entity handles, so base.ReadData must run first.
            base.ReadData(reader);
            style = reader.ReadHandle(reader.Pointer, ref by, this.Handle);
        }

        internal override void ReadEntityData(DWGReader reader)
        {
            string s;
            int len;
            CADMText text = (CADMText)this.Entity;

            text.Point = reader.Read3D(reader.Pointer);
            text.Extrusion = reader.Read3D(reader.Pointer);
            text.point1 = reader.Read3D(reader.Pointer);

            text.RectWidth = (float)reader.ReadBD(reader.Pointer);
            text.Height = reader.ReadBD(reader.Pointer); // Height in Version 12
            text.Align = (byte)reader.ReadBS(reader.Pointer);
            reader.ReadBS(reader.Pointer); // Drawing direction
            reader.Read2D(reader.Pointer); // Height of lower,n/a to version 12

            s = reader.ReadText(reader.Pointer); // String
            s = ReplaceAnsi(s, 9, "^I");             // TAB with BricsCAD inline tab
            s = ReplaceAnsi(s, 10, "^J");            // NL with BricsCAD inline NL
            len = s.Length;
            // Drops a single trailing NUL character only.
            if (len > 0 && s[len - 1] == 0)
                s = s.Remove(len - 1, 1);
            text.Text = s;

            if (Version >= DWGVersion.R13)
            {
                reader.ReadBS(reader.Pointer); // Line space style
                text.RectHeight = (float)reader.ReadBD(reader.Pointer);
                reader.ReadBit(reader.Pointer);//Is annotative
                if (Version >= DWGVersion.R14)
                    if ((reader.ReadBL(reader.Pointer) & 1) != 0) // Background fill flags
                    {
                        reader.ReadBD(reader.Pointer); // Background scale
                        reader.ReadBS(reader.Pointer); // Background color
                        reader.ReadBL(reader.Pointer);
                        reader.ReadRC(reader.Pointer);
                        reader.ReadBL(reader.Pointer); // Background transparency
                    }
            }
        }

        /// <summary>
        /// Replaces every occurrence of the given character code in the text string
        /// and returns the resulting string.
        /// </summary>
        /// <param name="s">Text string.</param>
        /// <param name="code">Escape code to replace.</param>
        /// <param name="insert">Escape code replacement.</param>
        private string ReplaceAnsi(string s, byte code, string insert)
        {
            // A one-character string lets Replace work on strings, e.g. code 9 gives a tab.
            char c = (char)code;
            string sample = new string(c, 1);
            return s.Replace(sample, insert);
        }
    }
}
