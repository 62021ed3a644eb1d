/*
 * Reads a layer table entry into a CADLayer under the Layers section. It reads the name, flags and
 * colour, then handles ending with the line type handle. References later sets the pen colour and
 * copies the line type's lines, once all objects exist.
 */
using System;

namespace DWG
	{
	public class DWGLayer : DWGObject
		{
		private int color;
		public int Color
			{
			set
				{
				color = value;
				}
			get
				{
				return color;
				}
			}

		private int lType;
		public int LType
			{
			get
				{
				return lType;
				}
			set
				{
				lType = value;
				}
			}

		internal override CADImport.CADEntity GetOwner(DWGReader reader)
			{
			return reader.Converter.GetSection(CADImport.ConvSection.Layers);
			}

		internal override void References(DWGReader reader)
			{
			object o;
			CADImport.CADLayer layer = (CADImport.CADLayer)Entity;
			layer.Pen.Color = CADImport.CADConverter.IntToColor(color);
			o = reader.ObjByHandle(lType, null);
			if (o is CADImport.CADLineType)
				layer.Lines = ((CADImport.CADLineType)o).Lines;
			}

		internal override void ReadData(DWGReader reader)
			{
			int flags = 0;
			byte code = 0;
			CADImport.CADLayer layer = (CADImport.CADLayer)Entity;
			layer.Name = reader.ReadObjectName(reader.Pointer, ref flags, Version);
			if (Version >= DWGVersion.V2000)
				flags = reader.ReadBS(reader.Pointer) & 0x1f;
			else
				{
				flags |= reader.ReadBit(reader.Pointer);
				flags |= reader.ReadBit(reader.Pointer) << 1;
				flags |= reader.ReadBit(reader.Pointer) << 2;
				flags |= reader.ReadBit(reader.Pointer) << 3;
				}
			if (Version >= DWGVersion.V2004)
				{
				// Two bits are skipped before a 32-bit colour whose top byte is cleared by the
				// 0xffffff mask.
				reader.Pointer += 2;		// Hardcoded flags
					color = (int)reader.ReadBL(reader.Pointer) & 0xffffff;
				}
			else
				color = reader.ReadBS(reader.Pointer);

			// Flag value 2 hides the layer and is removed before Flags is stored; value 16 sets
			// IsPlotting for V2000 and later.
			if ((flags & 2) != 0)
				layer.Visible = false;

			layer.Flags = (byte)(flags & ~2);
			if (Version >= DWGVersion.V2000)
				layer.IsPlotting = !((flags & 16) == 0);
			reader.ReadHandle(reader.Pointer, ref code, Handle);
			if (Version >= DWGVersion.V2004)
				reader.ReadHandle(reader.Pointer, ref code, Handle);           // LayerPropState
			else
				{
				// Before V2004, handles are read until one with code 3.
				do
					{
					reader.ReadHandle(reader.Pointer, ref code, Handle);
					} while (code != 3);
				}
			reader.ReadHandle(reader.Pointer, ref code, Handle);
			if (Version >= DWGVersion.V2000)
				reader.ReadHandle(reader.Pointer, ref code, Handle);   //drop plotstyle
			lType = reader.ReadHandle(reader.Pointer, ref code, Handle);
			// Only a code 5 handle is kept as the line type; otherwise lType becomes 0.
			if (code != 5)
				lType = 0;
			}
		}
	}
