/*
 * Reads a multiple-insert as an ordinary insert, then consumes two shorts and two doubles without
 * storing them.
 */
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbMInsert
    /// </summary>
    public class DWGMInsert : DWGInsert
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            base.ReadEntityData(reader);
            reader.ReadBS(reader.Pointer);
            reader.ReadBS(reader.Pointer);
            reader.ReadBD(reader.Pointer);
            reader.ReadBD(reader.Pointer);
        }
    }
}
