/*
 * Reads a text style table record into a CADStyle and places it under the converter's Styles
 * section. ReadData decodes the name, flags, heights, width factor, oblique angle, generation
 * flags and the primary and big font names. It then consumes the trailing handles, whose number
 * depends on the version. ReadEED scans tagged extended data. It keeps only a font file name,
 * under code 0, and skips every other known payload by its bit length.
 */
using System;
using System.Text;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbTextStyle
    /// </summary>
    public class DWGStyle : DWGEntity
    {
        /// <summary>
        /// Every style is owned by the Styles section, whatever its position in the file.
        /// </summary>
        internal override CADEntity GetOwner(DWGReader reader)
        {
            return reader.Converter.GetSection(ConvSection.Styles);
        }

        internal override void ReadData(DWGReader reader)
        {
            int isFlags = 0;
            byte objHBy = 0;
            CADStyle style = (CADStyle)Entity;

            style.Name = reader.ReadObjectName(reader.Pointer, ref isFlags, Version);
            // Two single bits are merged into the flags from ReadObjectName. The first goes into
            // bit 0 and the second into bit 3. For example, bits 1 and 1 add 0b1001 = 9.
            isFlags |= reader.ReadBit(reader.Pointer);
            isFlags |= reader.ReadBit(reader.Pointer) << 3;
            style.Flags = (byte)isFlags;
            style.FixedHeight = (float)reader.ReadBD(reader.Pointer);
            style.WidthFactor = (float)reader.ReadBD(reader.Pointer);
            // The oblique angle is stored in degrees, converted from radians.
            style.ObliqueAngle = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI);
            style.TextGenFlags = reader.ReadRC(reader.Pointer);
            style.LastHeightUsed = (float)reader.ReadBD(reader.Pointer);
            style.PrimaryFont = reader.ReadText(reader.Pointer);
            style.BigFont = reader.ReadText(reader.Pointer);
            reader.ReadHandle(reader.Pointer, ref objHBy, this.Handle); // Outdated STYLE AND XDICOBJHOBJ
            // R14 and later files have exactly one more handle here. Older files repeat handle
            // reads until one comes back with code 3.
            if (Version >= DWGVersion.R14)
            {
                reader.ReadHandle(reader.Pointer, ref objHBy, this.Handle); // ENT REACTORS X Dictionaryobjecthandle
            }
            else
                do
                {
                    reader.ReadHandle(reader.Pointer, ref objHBy, this.Handle);
                }
                while (objHBy != 3);
        }

        internal override void ReadEED(DWGReader reader, long pEnd)
        {
            // Each record begins with a one-byte code. Codes not listed consume only that byte.
            while (reader.Pointer < pEnd)
            {
                byte by = reader.ReadRC(reader.Pointer);
                switch (by)
                {
                    case 0: // Font/shape file name
                        // A length byte is followed by a 16-bit value that is skipped, then by len
                        // one-byte characters. A length of 0 leaves FontName unchanged.
                        int len = reader.ReadRC(reader.Pointer);
                        reader.ReadRS(reader.Pointer);
                        if (len != 0)
                        {
                            // The builder is pre-filled to len placeholder characters, so each
                            // index can be assigned directly.
                            StringBuilder stb = new StringBuilder(new string('c', len));
                            for (int i = 0; i < len; i++)
                                stb[i] = (char)reader.ReadRC(reader.Pointer);
                            ((CADStyle)Entity).FontName = stb.ToString();
                        }
                        break;
                    case 2:
                        reader.Pointer += 8;
                        break;
                    case 3:
                        reader.Pointer += 8 * 8;
                        break;
                    case 4: // Serial number
                        // The byte count is converted to bits before skipping.
                        int l = reader.ReadRC(reader.Pointer) << 3;
                        reader.Pointer += l;
                        break;
                    case 5: // Name handle (Big Font REF = ?)
                        reader.Pointer += 8 * 8;
                        break;
                    case 10: //Three reals(extents min, max, fixed height)
                        reader.Pointer += 24 * 8;
                        break;
                    case 11:  //Insert point?,this is not correct
                        reader.Pointer += 24 * 8;
                        break;
                    case 12: //Alignment point,this is not correct either
                        reader.Pointer += 24 * 8;
                        break;
                    case 13:         //Unknown
                        reader.Pointer += 24 * 8;
                        break;
                    case 40:  //Three reals(fixed height,width factor,oblique angle)
                        reader.Pointer += 8 * 8;
                        break;
                    case 41:   //Line spacing, height,or distance
                        reader.Pointer += 8 * 8;
                        break;
                    case 42://Line spacing factor, width factor, Height
                        reader.Pointer += 8 * 8;
                        break;
                    case 70: //Three shorts, flags and generation, Open/close
                        reader.Pointer += (2 * 8);
                        break;
                    case 71: //Linespacing distance type
                        reader.Pointer += 32;
                        break;
                }
            }
        }
    }
}
