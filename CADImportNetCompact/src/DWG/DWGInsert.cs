/*
 * Reads a block reference. It reads insertion point, scale, rotation, extrusion and the complex
 * flag, then the handle of the referenced block, which References resolves to a CADBlock.
 */
using System;

namespace DWG
	{
	public class DWGInsert : DWGEntity
		{
		//fields
		protected int block;
		//end of fields

		internal override void ReadData(DWGReader reader)
			{
			byte code = 0;
			base.ReadData(reader);
			// The block handle follows the common handle stream read by the base class, so
			// base.ReadData must run first.
			block = reader.ReadHandle(reader.Pointer, ref code, Handle);
			if (Entity != null && Entity.Complex)
				reader.ReadLimits(reader.Pointer, this);
			}

		internal override void ReadEntityData(DWGReader reader)
			{
			CADImport.DPoint scale = new CADImport.DPoint();
			CADImport.CADInsert ins = (CADImport.CADInsert)Entity;

			ins.point = reader.Read3D(reader.Pointer);

			if (Version < DWGVersion.V2000)
				scale = reader.Read3D(reader.Pointer);
			else
				{
				// From V2000, bit 1 set means X is 1; flags 0 or 1 store Y and Z relative to X,
				// and higher flags reuse X. Example: flags 3 gives scale (1,1,1) with nothing
				// read.
				byte flags = reader.ReadBB(reader.Pointer);
				if ((flags & 1) != 0)
                    scale.X = 1;
				else
					scale.X = (float)reader.ReadRD(reader.Pointer);
				scale.Y = scale.X;
				scale.Z = scale.X;
				if (flags < 2)
					{
					scale.Y = (float)reader.ReadDD(reader.Pointer, scale.X);
					scale.Z = (float)reader.ReadDD(reader.Pointer, scale.X);
					}
				}
			ins.scale = scale;
			// Rotation is stored in radians and kept in degrees.
			ins.angle = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI);
            ins.extrusion = reader.Read3D(reader.Pointer);
			ins.Complex = (reader.ReadBit(reader.Pointer) != 0);
				if (ins.Complex)
					if (Version >= DWGVersion.V2004)
						SubEnts = (int)reader.ReadBL(reader.Pointer);
			}

	    internal override void References(DWGReader reader)
			{
				if (block != 0)
				((CADImport.CADInsert)Entity).block = (CADImport.CADBlock)reader.ObjByHandle(block, typeof(CADImport.CADBlock));
			base.References(reader);
			}
		}
	}
