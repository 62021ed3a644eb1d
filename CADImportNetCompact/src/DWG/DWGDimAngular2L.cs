/*
 * Reads a two-line angular dimension after the common dimension data. The two extension-line
 * points and the definition point are kept; one 2D and one 3D value are consumed and discarded.
 */
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий размер dwg-файла AcDb2LineAngularDimension
    /// </summary>
    public class DWGDimAngular2L : DWGDimension
    {

        internal override void ReadEntityData(DWGReader reader)
        {
            CADDimension d = (CADDimension)this.Entity;

            base.ReadEntityData(reader);
            // Discarded, but it must still be read so that the following points stay aligned in
            // the stream.
            reader.Read2RD(reader.Pointer);
            d.LinDefPoint1 = reader.Read3D(reader.Pointer);
            d.LinDefPoint2 = reader.Read3D(reader.Pointer);
            reader.Read3D(reader.Pointer);
            d.DefPoint = reader.Read3D(reader.Pointer);
        }

    }
}
