/*
 * Reads a leader entity: its vertex path, spline mode, direction angle and arrowhead settings,
 * plus a block handle and arrow scale or size found in extended data. ReadEntityData fills the
 * geometry. ReadEED scans tagged extended data and may set ArrowScale, ArrowSize and the block
 * handle. References runs later and resolves that handle into a CADBlock. It also falls back to
 * the reader's default arrow size when none was found.
 */
using System;
using System.Collections.Generic;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbLeader
    /// </summary>
    public class DWGLeader : DWGEntity
    {
        /// <summary>
        /// Raw block handle assembled by RBlock from extended data. A value of 0 means no block was
        /// seen.
        /// </summary>
        protected int block;

        internal override void References(DWGReader reader)
        {
            base.References(reader);
            CADEntity block;
            CADLeader leader = (CADLeader)Entity;
            // A zero size means neither the entity data nor the extended data gave one. In that
            // case the reader-wide arrow value is used, divided by the scale. For example, arrow
            // 2.5 with ArrowScale 0.5 gives 5.
            if (leader.ArrowSize == 0)
            {
                leader.ArrowSize = (float)reader.arrow;
                if (leader.ArrowScale != 0)
                    leader.ArrowSize /= leader.ArrowScale;
            }
            if (this.block != 0)
            {
                block = reader.ObjByHandle(this.block);
                // A handle that resolves to anything other than a CADBlock is ignored, which
                // leaves Insert.Block unchanged.
                if (block is CADBlock)
                    leader.Insert.Block = (CADBlock)block;
            }
        }

        internal override void ReadEntityData(DWGReader reader)
        {
            long totalPts;
            float wSize;
            DPoint pt, dir;
            CADLeader leader = (CADLeader)Entity;

            // Skips one bit before the first field.
            reader.Pointer++;
            reader.ReadBS(reader.Pointer); // Variable length
            leader.IsSpline = reader.ReadBS(reader.Pointer) == 1; // Leader path type
            // The vertex count is read once and then counted down to zero. Each point goes both
            // into Controls and into a new CADVertex, so the two lists stay the same length.
            for (totalPts = reader.ReadBL(reader.Pointer); totalPts > 0; totalPts--)
            {
                pt = reader.Read3D(reader.Pointer); // non-spline vertex
                leader.Controls.Add(pt);
                leader.Vertexes.Add(new CADVertex());
                ((CADVertex)leader.Vertexes[leader.Vertexes.Count - 1]).Point = pt;
            }
            reader.Read3D(reader.Pointer); // End point direction if spline
            leader.Pen.Extrusion = reader.Read3D(reader.Pointer); // extrusion
            dir = reader.Read3D(reader.Pointer); // nominal direction
            // The nominal direction becomes a rotation in degrees. For example, dir (0,1) gives
            // atan2(1,0) = π/2, which is 90.
            leader.Insert.Angle = (float)(180 / Math.PI * Math.Atan2(dir.Y, dir.X));
            reader.Read3D(reader.Pointer); // Def Pt
            if (Version >= DWGVersion.R12)
                reader.Read3D(reader.Pointer); // Offset of text from last point
            // Only pre-R13 files carry this text-block length.
            if (Version < DWGVersion.R13)
            {
                reader.ReadBD(reader.Pointer);         // Length of text block in R12
            }
            reader.Read2D(reader.Pointer); // Offset of block from last point
            reader.Pointer++;
            leader.Arrowhead = reader.ReadBit(reader.Pointer) != 0;
            if (Version < DWGVersion.R13)
            {
                reader.ReadBS(reader.Pointer); // Leader type
                wSize = (float)reader.ReadBD(reader.Pointer); // Arrowhead size in R12
                // The R12 arrow size is used only if none is set yet, so a size that is already on
                // the entity takes precedence.
                if (leader.ArrowSize == 0)
                    leader.ArrowSize = wSize;
                // Skips the two bits that follow.
                reader.Pointer += 2;                         // Hookline direction
                reader.ReadBS(reader.Pointer);               // Attach flag,not used
            }
            reader.ReadBS(reader.Pointer); // Annotation type block
            reader.Pointer += 2;
        }

        /// <summary>
        /// Skips 32 bits and then builds the handle from four raw bytes, with the most significant
        /// byte first. Because block is an int, four 8-bit shifts push out any earlier value
        /// completely. For example, bytes 00 00 01 2A give 298.
        /// </summary>
        private void RBlock(DWGReader reader) // Read block
        {
            reader.Pointer += 32; // First pointer 4 bytes
            block = (block << 8) + reader.ReadRC(reader.Pointer);
            block = (block << 8) + reader.ReadRC(reader.Pointer);
            block = (block << 8) + reader.ReadRC(reader.Pointer);
            block = (block << 8) + reader.ReadRC(reader.Pointer);
        }

        /// <summary>
        /// Reads one raw double and stores it according to CValue, the last code-70 value seen in
        /// ReadEED. A value of 40 sets ArrowScale and 41 sets ArrowSize; any other value drops the
        /// double after reading it.
        /// </summary>
        private void RSize(DWGReader reader, ref int CValue)
        {
            double r = reader.ReadRD(reader.Pointer);

            switch (CValue)
            {
                case 40:
                    ((CADLeader)Entity).ArrowScale = (float)r;
                    break;
                case 41:
                    ((CADLeader)Entity).ArrowSize = (float)r;
                    break;
            }
        }

        internal override void ReadEED(DWGReader reader, long pEnd)
        {
            int len = 0, i = 0;

            // Each record starts with a one-byte code. Known codes skip or consume their payload,
            // which is measured in bits (for example, 8*8 for one double). Unknown codes consume
            // only the code byte.
            while (reader.Pointer < pEnd)
            {
                byte by = reader.ReadRC(reader.Pointer);
                switch (by)
                {
                    case 0:
                        // The length byte is converted to bits, and 16 more bits are skipped with
                        // it.
                        len = (reader.ReadRC(reader.Pointer) << 3) + 16;
                        reader.Pointer += len;
                        break;
                    case 2:
                        reader.Pointer += 8;
                        break;
                    case 3:
                        reader.Pointer += 8 * 8; // Name
                        break;
                    case 4:
                        len = reader.ReadRC(reader.Pointer) << 3;
                        reader.Pointer += len;
                        break;
                    case 5: // Bfnh
                        RBlock(reader);
                        break;
                    case 10: // Start Point
                        reader.Pointer += 24 * 8;
                        break;
                    case 11: // EndPt
                        reader.Pointer += 24 * 8;
                        break;
                    case 12: // TrueA
                        reader.Pointer += 24 * 8;
                        break;
                    case 13: // Dummy
                        reader.Pointer += 24 * 8;
                        break;
                    case 40:  // Scale
                        // i holds the last code-70 value; before any 70 is seen it is 0, so the
                        // double is read and discarded.
                        RSize(reader, ref i);
                        break;
                    case 41:   // Width
                        reader.Pointer += 8 * 8;
                        break;
                    case 42: // Lift
                        reader.Pointer += 8 * 8;
                        break;
                    case 70: // CorF C(98)
                        // Remembered so that the next code-40 real can be routed by RSize.
                        i = reader.ReadRS(reader.Pointer);
                        break;
                    case 71: // Depth
                        reader.Pointer += 32;
                        break;
                }
            }
        }
    }
}
