/*
 * Reads a viewport entity header record from the DWG stream, mostly skipping fields, and copies
 * only the first flag bit into the CADViewportEntHeader entity.
 */
using System;
using CADImport;

namespace DWG
{
    /// <summary>
    /// DWG viewport entity header
    /// </summary>
    public class DWGViewportEntHeader : DWGEntity
    {
        protected int flags;

        internal override void References(DWGReader reader)
        {
            base.References(reader);
        }

        internal override void ReadData(DWGReader reader)
        {
            byte refType = 0;
            // Only versions below 5 carry a leading object size, and reading it keeps later fields
            // aligned.
            if ((int)Version < 5)
                reader.ReadRL(reader.Pointer); // object size
            reader.ReadBL(reader.Pointer); // points
            reader.ReadText(reader.Pointer); // block handles

            flags = reader.ReadBit(reader.Pointer); // flag
            // A set bit, read as 1, becomes 1 | 0x40 = 0x41 before it is copied to the entity.
            if (flags != 0)
                flags |= 0x40;
            ((CADViewportEntHeader)Entity).flags = flags;
            // The field now holds the second bit, and only this object keeps it.
            flags = reader.ReadBit(reader.Pointer); // flag
            reader.ReadBit(reader.Pointer); // flag

            reader.ReadHandle(reader.Pointer, ref refType, Handle); 
            reader.ReadHandle(reader.Pointer, ref refType, Handle);
            reader.ReadHandle(reader.Pointer, ref refType, Handle);

        }
    }
}
