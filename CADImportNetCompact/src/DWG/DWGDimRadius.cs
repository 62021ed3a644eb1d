/*
 * Reads a radial dimension: DefPoint is kept, while one 3D point and the leader length are read
 * and thrown away.
 */
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий размер dwg-файла AcDbRadialDimension
    /// </summary>
    public class DWGDimRadius : DWGDimension
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            CADDimension d = (CADDimension)this.Entity;

            base.ReadEntityData(reader);
            d.DefPoint = reader.Read3D(reader.Pointer);
            reader.Read3D(reader.Pointer);
            reader.ReadBD(reader.Pointer);   //Leader length
        }
    }
}
