/*
 * Reads the three definition points of a linear dimension after the common dimension header. It
 * then consumes two trailing doubles that it does not store.
 */
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий размер dwg-файла AcDbAlignedDimension
    /// </summary>
    public class DWGDimLinear : DWGDimension
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            CADDimension d = (CADDimension)this.Entity;

            base.ReadEntityData(reader);
            d.LinDefPoint1 = reader.Read3D(reader.Pointer);
            d.LinDefPoint2 = reader.Read3D(reader.Pointer);
            d.DefPoint = reader.Read3D(reader.Pointer);
            // Both values are discarded; the read only keeps later fields aligned.
            reader.Read2D(reader.Pointer); // Insert rotation,horizontal direction
        }
    }
}
