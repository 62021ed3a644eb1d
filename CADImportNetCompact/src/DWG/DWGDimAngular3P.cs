/*
 * Reads a three-point angular dimension. The first point becomes DefPoint, the next two become the
 * extension-line points, and a trailing 3D point is consumed unused.
 */
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий размер dwg-файла AcDb3PointAngularDimension
    /// </summary>
    public class DWGDimAngular3P : DWGDimension
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            CADDimension d = (CADDimension)this.Entity;

            base.ReadEntityData(reader);
            d.DefPoint = reader.Read3D(reader.Pointer);
            d.LinDefPoint1 = reader.Read3D(reader.Pointer);
            d.LinDefPoint2 = reader.Read3D(reader.Pointer);
            // Read only to advance the pointer past this field.
            reader.Read3D(reader.Pointer);
        }
    }
}
