/*
 * Reads a layout object by stepping through plot setting fields in order, keeping only the paper
 * units value and the layout name, then finding the paper space block handle. Each read advances
 * the shared reader pointer, so every discarded read must stay, and which fields exist depends on
 * the version. References later stores the plot settings and resolves the handle to a CADBlock
 * before the base entity links run.
 */
using System;

namespace DWG
	{
	public class DWGLayout : DWGEntity
		{
		//fields
		internal CADImport.PlotSettings plotSettings;
		protected int paperSpaceHandle;
		//end of fields

		internal override void References(DWGReader reader)
			{
			CADImport.CADLayout layout = (CADImport.CADLayout)Entity;
			layout.PlotSettings = plotSettings;
			layout.PaperSpaceBlock = (CADImport.CADBlock)reader.ObjByHandle(paperSpaceHandle, typeof(CADImport.CADBlock));
			base.References(reader);
			}

		internal override void ReadData(DWGReader reader)
			{
			CADImport.CADLayout layout = (CADImport.CADLayout)Entity;
			byte code = 0;
			// Files before V2000 carry an extra 32-bit value at the start.
			if (Version < DWGVersion.V2000)
				reader.ReadRL(reader.Pointer);
			reader.ReadBL(reader.Pointer);
			if (Version >= DWGVersion.V2004)
				reader.Pointer++;
			reader.ReadText(reader.Pointer);
			reader.ReadText(reader.Pointer);
			reader.ReadBS(reader.Pointer);
			reader.Read3D(reader.Pointer);
			reader.Read3D(reader.Pointer);
			reader.ReadText(reader.Pointer);
			reader.Read2D(reader.Pointer);
			plotSettings.plotPaperUnits = reader.ReadBS(reader.Pointer);	// Paper Tray
			reader.ReadBS(reader.Pointer);			// Rotation
			reader.ReadBS(reader.Pointer);			// Plot type (Limits etc)
			reader.Read2D(reader.Pointer);
			reader.Read2D(reader.Pointer);
			if (Version < DWGVersion.V2004)
				reader.ReadText(reader.Pointer);		// Page Name
			reader.Read2D(reader.Pointer);
			reader.ReadText(reader.Pointer);
			reader.ReadBS(reader.Pointer);
			reader.Read3D(reader.Pointer);
			if (Version >= DWGVersion.V2004)		// Shade plot standard
				{
				reader.ReadBS(reader.Pointer);			// Print quality
				reader.ReadBS(reader.Pointer);			// Plot options
				reader.ReadBS(reader.Pointer);			// Shade plot sizing
				}
			layout.Name = reader.ReadText(reader.Pointer);
			reader.ReadBS(reader.Pointer);
			reader.ReadBS(reader.Pointer);
			reader.Read3D(reader.Pointer);
			reader.Read2RD(reader.Pointer);
			reader.Read2RD(reader.Pointer);
			reader.Read3D(reader.Pointer);
			reader.Read3D(reader.Pointer);
			reader.Read3D(reader.Pointer);
			reader.ReadBD(reader.Pointer);
			reader.ReadBS(reader.Pointer);
			reader.Read3D(reader.Pointer);
			reader.Read3D(reader.Pointer);
			if (Version >= DWGVersion.V2004)
				reader.ReadBS(reader.Pointer);
			// Handles are read until code 5 or code 3, or until a zero handle ends the scan early;
			// the handle after that is taken as the paper space block.
			do
				{
				paperSpaceHandle = reader.ReadHandle(reader.Pointer, ref code, Handle);
				if (paperSpaceHandle == 0)
					break;
				} while (code != 5 && code != 3);
			paperSpaceHandle = reader.ReadHandle(reader.Pointer, ref code, Handle);
			// In V2004 and later, a code 5 on that handle means one more handle is read and used
			// instead.
			if (Version >= DWGVersion.V2004 && code == 5)
				paperSpaceHandle = reader.ReadHandle(reader.Pointer, ref code, Handle);
			}
		}
	}
