using System;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbPolygonMesh
    /// </summary>
    public class DWGPFace : DWGPolyLine
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            CADPolyLine pline = (CADPolyLine)Entity;

            // Flags are fixed here rather than read from the stream.
            pline.Flags = 64; // P-face mesh is initially of 3D type
            pline.MeshM = reader.ReadBS(reader.Pointer);
            pline.MeshN = reader.ReadBS(reader.Pointer);
            // The sub-entity count is stored only from R14 on.
            if (Version >= DWGVersion.R14)
                SubEnts = (int)reader.ReadBL(reader.Pointer);
        }
    }
}
