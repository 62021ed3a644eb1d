using System;
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbPolygonMesh (для AcDbPolygonMesh см. CADPolyLine)
    /// </summary>
    public class DWGMesh : DWGPolyLine
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            int n;
            CADPolyLine mesh = (CADPolyLine)Entity;

            mesh.Flags = reader.ReadBS(reader.Pointer);
            // Bit 1 of the flags marks the mesh as closed.
            mesh.Closed = (mesh.Flags & 1) != 0;
            reader.ReadBS(reader.Pointer); // Smooth surface
            mesh.MeshM = reader.ReadBS(reader.Pointer);
            mesh.MeshN = reader.ReadBS(reader.Pointer);
            n = reader.ReadBS(reader.Pointer); // M Density Smooth
            // A non-zero smooth density replaces the count read above; zero keeps it.
            if (n != 0)
                mesh.MeshM = n;
            n = reader.ReadBS(reader.Pointer); // N Density Smooth
            if (n != 0)
                mesh.MeshN = n;
            // Only R14 and later store the sub-entity count.
            if (Version >= DWGVersion.R14)
                SubEnts = (int)reader.ReadBL(reader.Pointer);
        }
    }
}
