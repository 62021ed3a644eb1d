using System;

namespace DWG
{
	/// <summary>
	/// Метод моделирования CAD-команды: LWPOLYLINE
	/// </summary>
	public class DWGLWPLine : DWGEntity
	{
		internal override void ReadEntityData(DWGReader reader)
		{
			int flags, numberOfPoints, numberOfBulges, numberOfWidths;
			CADImport.CADPolyLine  pline = (CADImport.CADPolyLine) Entity;
			CADImport.CADVertex vertex;

			CADImport.DPoint v_10;
			v_10 = new CADImport.DPoint(0,0,0);
			numberOfBulges = 0;
			numberOfWidths = 0;
			v_10.Z = 0;


			flags = reader.ReadBS(reader.Pointer);

			// Closed or open
			pline.Closed = (flags & 512) != 0;

			if ((flags & 4) != 0)
			{
				pline.GlobalWidth = (float) reader.ReadBD(reader.Pointer);
			}

			// Elevation
			if ((flags & 8) != 0)
			{
				v_10.Z = reader.ReadBD(reader.Pointer);
			}

			// Thickness
			if ((flags & 2) != 0)
			{
				pline.Pen.ZThick = (float) reader.ReadBD(reader.Pointer);
			}

			// Extrusion
			if ((flags & 1) != 0)
			{
				pline.Pen.Extrusion = reader.Read3D(reader.Pointer);
			}

			// Number of Points
			numberOfPoints = (int) reader.ReadBL(reader.Pointer);

			// Number of bulges
			if ((flags & 16) != 0)
			{
				numberOfBulges = (int) reader.ReadBL(reader.Pointer);
			}
			
			// Number of widths
			if ((flags & 32) != 0) 
			{
				numberOfWidths = (int) reader.ReadBL(reader.Pointer);
			}

			// Vertices
			for (int i = 0; i < numberOfPoints; i++) 
			{
				// From V2000 only the first vertex is stored in full; later ones are deltas
				// against the previous value, which v_10 still holds.
				if (Version < DWGVersion.V2000 || i == 0) 
				{
					v_10.X = reader.ReadRD(reader.Pointer);			// X
					v_10.Y = reader.ReadRD(reader.Pointer);			// Y
				}
				else
				{
					v_10.X = reader.ReadDD(reader.Pointer, v_10.X);
					v_10.Y = reader.ReadDD(reader.Pointer, v_10.Y);
				}
				vertex = new CADImport.CADVertex();
				vertex.Point = v_10;

				pline.AddEntity(vertex);
			}

			// Bulges
			for (int i = 0; i < numberOfBulges; i++)
			{
				// v_10.X is reused as scratch space for the bulge once all vertices are added.
				v_10.X = reader.ReadBD(reader.Pointer);

				// sometimes numberOfBulges is corrupt and greater than numberOfPoints
				// in such a case we just ignore the data
				if (i < numberOfPoints)
				{
					// Bulges and widths are matched to vertices by index in pline.entities, so
					// they must be read after the vertex loop.
					vertex = (CADImport.CADVertex) pline.entities[i];
					vertex.Bulge = v_10.X;
				}
			}

			// Widths

			for (int i = 0; i < numberOfWidths; i++)
			{
				// Each pair is start width in X and end width in Y.
				v_10 = reader.Read2D(reader.Pointer);

				if (i < numberOfPoints)
				{
					vertex = (CADImport.CADVertex) pline.entities[i];
					vertex.StartWidth = (float) v_10.X;
					vertex.EndWidth = (float) v_10.Y;
				}
			}
		}
	}
}
