/*
 * Reads line types, vertices and polyline headers from a DWG stream into their CADImport entities.
 * Every read advances reader.Pointer, so fields that are discarded still have to be read, in the
 * order shown, to keep later fields aligned. DWGVertex2D extends the base vertex read, while
 * DWGVertexFace and DWGPolyLine3D replace their base reads entirely.
 */
using System;
using System.Drawing;

namespace DWG
{
	public class DWGLType : DWGObject
	{
		internal override CADImport.CADEntity GetOwner(DWGReader reader) 
		{ 
			return reader.Converter.GetSection(CADImport.ConvSection.LTypes); 
		}

		internal override void ReadData(DWGReader reader)
		{

			CADImport.CADLineType linetype = (CADImport.CADLineType) Entity;
			int numDashLengths;

			int i;
			int HandleCode = 0;

			linetype.Name = reader.ReadObjectName(reader.Pointer, ref HandleCode, Version);
			reader.ReadText(reader.Pointer);		// Description
			reader.ReadBD(reader.Pointer);			// Pattern Length

			reader.ReadRC(reader.Pointer);			// Aliginment
			// Only the dash lengths survive, as float ticks; the per-dash shape fields are read
			// and dropped.
			numDashLengths = reader.ReadRC(reader.Pointer);	// Number of dash lengths
			for (i = 0; i < numDashLengths; i++)
			{
				linetype.Lines.Ticks.Add((float)reader.ReadBD(reader.Pointer));	// Dash length
				reader.ReadBS(reader.Pointer);				// Complex ltpye shape flags
				reader.Read2RD(reader.Pointer);				// Start X,Y offset
				reader.Read2D(reader.Pointer);				// X,Y scale
				reader.ReadBS(reader.Pointer);				// Rotation
			}
		}
	}

	public class DWGVertex : DWGEntity
	{
		internal override void ReadEntityData(DWGReader reader)
		{
			((CADImport.CADVertex) Entity).Flags = reader.ReadRC(reader.Pointer);
			((CADImport.CADVertex) Entity).Point = reader.Read3D(reader.Pointer);
		}
	}
	
	public class DWGVertex2D : DWGVertex
	{
		internal override void ReadEntityData(DWGReader reader)
		{
			double StartW;

			CADImport.CADVertex vertex = ((CADImport.CADVertex) Entity);
			base.ReadEntityData(reader);

			// Get start width. A negative value indicates that
			// there is an endwidth value 
			StartW = reader.ReadBD(reader.Pointer);

			// A negative start width stands for equal start and end widths with no end field; for
			// example -0.5 sets both to 0.5 and reads one value fewer.
			vertex.StartWidth = (float) Math.Abs(StartW);
			if (StartW < 0)
				vertex.EndWidth = (float) -StartW;
			else
				vertex.EndWidth = (float) reader.ReadBD(reader.Pointer);

			vertex.Bulge = reader.ReadBD(reader.Pointer);
			reader.ReadBD(reader.Pointer);  /* tangent dir */
		}
	}
	
	public class DWGVertexFace : DWGVertex
	{
		internal override void ReadEntityData(DWGReader reader)
		{
			CADImport.CADVertex vertex = (CADImport.CADVertex) Entity;
			// Flags 128 make CADPolyLine route this vertex to its face index list; no point is
			// read.
			vertex.Flags = 128;
			vertex.PolyFaceVertexIndex1 = reader.ReadBS(reader.Pointer);
			vertex.PolyFaceVertexIndex2 = reader.ReadBS(reader.Pointer);
			vertex.PolyFaceVertexIndex3 = reader.ReadBS(reader.Pointer);
			vertex.PolyFaceVertexIndex4 = reader.ReadBS(reader.Pointer);
		} 
	}

	public class DWGPolyLine : DWGEntity
	{	
		internal override void ReadData(DWGReader reader) 
		{
			base.ReadData(reader);
			reader.ReadLimits(reader.Pointer, this);
		}

		internal override void ReadEntityData(DWGReader reader)
		{
			CADImport.CADPolyLine polyline = (CADImport.CADPolyLine) Entity;
			polyline.Complex = true;

			// Flags
			polyline.Closed = (reader.ReadBS(reader.Pointer) & 1) != 0;

			reader.ReadBS(reader.Pointer); 			// curve and smooth surface type
			reader.Read2D(reader.Pointer);			// start and end width

			polyline.Pen.ZThick = (float) reader.ReadBT(reader.Pointer,Version);		// Thichness
			// Elevation goes into the pen's Z, which CADDWGPolyLine gives to vertices read with Z
			// zero.
			polyline.Pen.point.X = 0;
			polyline.Pen.point.Y = 0;
			polyline.Pen.point.Z = reader.ReadBD(reader.Pointer);  	// Elevation
			polyline.Pen.Extrusion = reader.ReadBE(reader.Pointer,Version);	// Extrusion

			if (Version >= DWGVersion.V2004)
				SubEnts = (int) reader.ReadBL(reader.Pointer);		// Number of subentities
		}
	}

	public class DWGPolyLine3D : DWGPolyLine
	{
		internal override void ReadEntityData(DWGReader reader)
		{
			// Thickness, elevation and extrusion are not read for this kind, and the base header
			// read is skipped.
			reader.ReadRC(reader.Pointer); 	// Curve and smooth surface flags
			((CADImport.CADPolyLine) Entity).Closed = 
				(reader.ReadRC(reader.Pointer) & 1) != 0;

			if (Version >= DWGVersion.V2004)
				SubEnts = (int) reader.ReadBL(reader.Pointer);
		}
	}
}
