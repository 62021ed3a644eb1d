/*
 * Fills a CADText from a DWG text entity: position, alignment point, extrusion, thickness, angles,
 * height, width scale, string and alignment codes. The style handle is read after the common
 * handles. Angles are converted from radians to degrees, and References resolves the style handle
 * to a CADStyle.
 */
using System;

namespace DWG
	{
	/// <summary>
	/// Reads text entities.
	/// </summary>
	public class DWGText : DWGEntity
		{
		//fields
		protected int style;
		//end of fields

		internal override void ReadData(DWGReader reader)
			{
			byte code = 0;
			base.ReadData(reader);
			// The style handle comes after the common handle stream read by base.ReadData.
			style = reader.ReadHandle(reader.Pointer, ref code, Handle);
			}

		internal override void ReadEntityData(DWGReader reader)
			{
			const int dataFlagsMask = 255;
			int dataFlags;
			double elevation;
			CADImport.DPoint iPt;

			CADImport.CADText text = (CADImport.CADText)Entity;

			if (this.Version < DWGVersion.V2000)
				{//obsolete
				// The first and fifth doubles of the pre-V2000 layout are read only to advance the
				// pointer.
				reader.ReadBD(reader.Pointer);
				text.point = reader.Read2RD(reader.Pointer);
				text.point1 = reader.Read2RD(reader.Pointer);
				text.Extrusion = reader.Read3D(reader.Pointer);
				reader.ReadBD(reader.Pointer);
				text.obliqueAngle = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI);
				text.rotation = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI);
				text.height = reader.ReadBD(reader.Pointer);
				text.scale = (float)reader.ReadBD(reader.Pointer);
				text.Text = CADImport.CADConst.SetTextStr(reader.ReadText(reader.Pointer));
				text.Generation = (byte)reader.ReadBS(reader.Pointer);
				text.HAlign = (byte)reader.ReadBS(reader.Pointer);
				text.vAlign = (byte)reader.ReadBS(reader.Pointer);
				}
			else
				{
				elevation = 0;
				// The flag byte is inverted within 8 bits, so a set bit in dataFlags means the
				// field is present; a stored 0xFE gives dataFlags 1, so elevation is the only
				// optional field read.
				dataFlags = dataFlagsMask & ~reader.ReadRC(reader.Pointer);
				if ((dataFlags & 1) != 0)
					elevation = reader.ReadRD(reader.Pointer);
				iPt = reader.Read2RD(reader.Pointer);
				iPt.Z = (float)elevation;
				text.point = iPt;
				// Without flag 2 the alignment point takes the insertion X and Y; with it, both
				// are read relative to the insertion values.
				if ((dataFlags & 2) != 0)
					{
					iPt.X = (float)reader.ReadDD(reader.Pointer, iPt.X);
					iPt.Y = (float)reader.ReadDD(reader.Pointer, iPt.Y);
					}
				text.point1 = iPt;
				text.Extrusion = reader.ReadBE(reader.Pointer, Version);
				text.thickness = (float)reader.ReadBT(reader.Pointer, Version);
				if ((dataFlags & 4) != 0)
					text.obliqueAngle = (float)(reader.ReadRD(reader.Pointer) * 180 / Math.PI);
				if ((dataFlags & 8) != 0)
					text.rotation = (float)(reader.ReadRD(reader.Pointer) * 180 / Math.PI);
				// Height is always read; optional fields whose bit is clear are not assigned at
				// all.
				text.height = (float)reader.ReadRD(reader.Pointer);
				if ((dataFlags & 16) != 0)
					text.scale = (float)reader.ReadRD(reader.Pointer);
				text.Text = CADImport.CADConst.SetTextStr(reader.ReadText(reader.Pointer));
				if ((dataFlags & 32) != 0)
					text.Generation = (byte)reader.ReadBS(reader.Pointer);
				if ((dataFlags & 64) != 0)
					text.HAlign = (byte)reader.ReadBS(reader.Pointer);
				if ((dataFlags & 128) != 0)
					text.vAlign = (byte)reader.ReadBS(reader.Pointer);
				}
			}

		internal override void References(DWGReader reader)
			{
			if (style != 0)
				((CADImport.CADText)Entity).SetStyle((CADImport.CADStyle)reader.ObjByHandle(style, typeof(CADImport.CADStyle)));
			base.References(reader);
			}
		}
	}
