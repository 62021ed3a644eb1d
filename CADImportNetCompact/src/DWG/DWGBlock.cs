/*
 * Reads a block table entry into a CADBlock owned by the converter's Blocks section. It reads the
 * name, four flag bits, base offset and xref path, then version-dependent extras, then its handle
 * list and entity limits.
 */
using System;

namespace DWG
	{
	public class DWGBlock : DWGObject
		{
		internal override CADImport.CADEntity GetOwner(DWGReader reader)
			{
			return reader.Converter.GetSection(CADImport.ConvSection.Blocks);
			}

		internal override void ReadData(DWGReader reader)
			{
			CADImport.CADBlock block = (CADImport.CADBlock)Entity;
			int flags = 0;
			byte code = 0;
			block.Name = reader.ReadObjectName(reader.Pointer, ref flags, Version);
			flags |= reader.ReadBit(reader.Pointer);
			flags |= reader.ReadBit(reader.Pointer) << 1;
			flags |= reader.ReadBit(reader.Pointer) << 2;
			flags |= reader.ReadBit(reader.Pointer) << 3;
			block.Flags = (byte)flags;
			//standard
			if (Version >= DWGVersion.V2000)
				reader.ReadBit(reader.Pointer);	//'hasImplicitRefAnonymous'
			// Only when the flag values 4 and 8 (mask 12) are both clear does a V2004 or later
			// file store the owned entity count.
			if ((flags & 12) == 0)
				if (Version >= DWGVersion.V2004)
					SubEnts = (int)reader.ReadBL(reader.Pointer);
			//standardFlags
			block.offset = reader.Read3D(reader.Pointer);
			block.XrefPath = reader.ReadText(reader.Pointer);

			if (Version >= DWGVersion.V2000)
				{
				while (reader.ReadRC(reader.Pointer) != 0) ;//skip zero record-terminated
				reader.ReadText(reader.Pointer);
				int count = (int)reader.ReadBL(reader.Pointer);
				// Pointer moves in bits, as in DWGEntity where a byte size is shifted by 3, so
				// this skips count bytes.
				reader.Pointer += count << 3;
				}

			// Handles are read until one with code 5 arrives, and the handle after it is read and
			// dropped before the limits.
			do
				{
				reader.ReadHandle(reader.Pointer, ref code, Handle);
				} while (code != 5);//terminate on owner

			reader.ReadHandle(reader.Pointer, ref code, Handle);//drop 5
			reader.ReadLimits(reader.Pointer, this);
			}
		}
	}
