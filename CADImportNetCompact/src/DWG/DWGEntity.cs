/*
 * Reads the part shared by every DWG drawing entity, then calls ReadEntityData, which subclasses
 * override for their own geometry. ReadData stores owner, layer, line type and next-object handles
 * in fields, and GetOwner and References later turn these handles into objects through the reader,
 * so ReadData must run first. Bit layouts differ by version, with branches at V2000 and V2004.
 */
using System;

namespace DWG
	{
	/// <summary>
	/// DWGEntity summary
	/// </summary>
	public class DWGEntity : DWGObject
		{
		//Fields

		private byte mode;
		/// <summary>
		/// Line weight taken from the ReadLW table; it stays 0 for files before V2000.
		/// </summary>
		private byte lWeight;

		/// <summary>
		/// When true, ReadLL reads no line type handle.
		/// </summary>
		private bool byLayer;//line type controlled

		private int owner;
		private int layer;
		private int lType;
		/// <summary>
		/// Handle of the next object, handed to reader.next in GetOwner; it is Handle + 1 unless
		/// the entity stores it explicitly.
		/// </summary>
		private int next;
		private double lineTypeScale;
		//end of Fields

		//properties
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
		//end of properties

		internal override CADImport.CADEntity GetOwner(DWGReader reader)
			{
			CADImport.CADEntity ent = new CADImport.CADEntity();
			// owner is read only when mode is 0; otherwise the entity goes to the Entities
			// section, and mode 1 also marks it as paper space.
			if (owner != 0)
				ent = reader.ObjByHandle(owner, null);
			else
				{
				if (mode == 1)
					Entity.PaperSpace = 1;
				ent = reader.Converter.GetSection(CADImport.ConvSection.Entities);
				}

			reader.next = next;
			return ent;
			}

		internal override void ReadData(DWGReader reader)
			{
			int numBits;
			int size;
			byte code = 0;

			// A set first bit means a data block of ReadRL bytes follows, and it is skipped by
			// moving the bit pointer size times 8.
			if (reader.ReadBit(reader.Pointer) != 0)
				{
				size = (int)(reader.ReadRL(reader.Pointer) << 3);
				reader.Pointer += size;//skip till end of data
				}//if

			if (Version < DWGVersion.V2000)
				reader.ReadRL(reader.Pointer);

			mode = reader.ReadBB(reader.Pointer);
			numBits = (int)reader.ReadBL(reader.Pointer);

			if (Version < DWGVersion.V2000)
				byLayer = (reader.ReadBit(reader.Pointer) != 0);

			// A zero bit means the next-entity link is stored as handles; a one bit means next is
			// simply Handle + 1.
			bool nextOwn = reader.ReadBit(reader.Pointer) == 0;
			color = reader.ReadBS(reader.Pointer);
			// For V2004 and later the high bits of the colour word decide whether a transparency
			// and an RGB value follow; both are read only to keep the pointer aligned.
			if ((Version >= DWGVersion.V2004) && ((color & 0x2000) != 0))
				reader.ReadBL(reader.Pointer);//transparency
			if ((Version >= DWGVersion.V2004) && ((color & 0xc000) == 0x8000))
				reader.ReadBL(reader.Pointer);//RGB color
			// Apart from 256, only the low 8 bits are kept; for example 0x8105 becomes 5.
			if (color != 256)
				color &= 0xff;

			lineTypeScale = reader.ReadBD(reader.Pointer);
			if (Entity is CADImport.CADPlotEntity)
				((CADImport.CADPlotEntity)Entity).LineTypeScale = (float)lineTypeScale;
			bool bLType = false;
			if (Version >= DWGVersion.V2000)
				{
				byte flags = reader.ReadBB(reader.Pointer);
				// A value of 3 means the line type is not by layer, so ReadLL will read a line
				// type handle; a value of 2 clears the line type.
				byLayer = (flags != 3);
				// A second value of 3 means one extra handle is read at the end of ReadData.
				bLType = reader.ReadBB(reader.Pointer) == 3;
				if (flags == 2)
					Entity.SetLType(null);
				}

			//Entity-Visibility
			Entity.Visibility = reader.ReadBS(reader.Pointer) == 0;
			if (Version >= DWGVersion.V2000)
				{
				lWeight = ReadLW(reader);
				}
			// Subclass geometry is read here, after the common fields and before the handle
			// stream, so subclass readers must consume exactly their own fields.
			ReadEntityData(reader);

			//Graphical-----------------------------------------------------
			if (mode == 0)
				owner = reader.ReadHandle(reader.Pointer, ref code, Handle);
			// numBits is passed as the reactor count; V2004 and later skip that many handles, and
			// older versions skip until a handle with code 3.
			SkipHandles(reader, numBits);

			//Non Graphical--------------------------------------------------
			if (Version < DWGVersion.V2000)
				ReadLL(reader);

			if (!nextOwn)
				next = Handle + 1;
			else
				{
				if (Version < DWGVersion.V2004)
					reader.ReadHandle(reader.Pointer, ref code, Handle);
				next = reader.ReadHandle(reader.Pointer, ref code, Handle);
				}

			if (Version >= DWGVersion.V2000)
				ReadLL(reader);

			if (bLType)
				reader.ReadHandle(reader.Pointer, ref code, Handle);
			}

		internal virtual void ReadEED(DWGReader reader, long pEnd)
			{
			// do nothing
			}

		private void SetLayer(CADImport.CADLayer lay)
			{
			Entity.Layer = lay;
			if (Entity is CADImport.CADPolyLine)
				((CADImport.CADPolyLine)Entity).pen.Layer = lay;
			}

		internal override void References(DWGReader reader)
			{
			// A zero handle means nothing was read, or the layer handle had a code other than 5,
			// so that link is left unset.
			if (lType != 0)
				Entity.SetLType(reader.ObjByHandle(lType, typeof(CADImport.CADLineType)));
			if (layer != 0)
				{
				object o = reader.ObjByHandle(layer, typeof(CADImport.CADLayer));
				if (o is CADImport.CADLayer)
					SetLayer((CADImport.CADLayer)o);
				}
			// The generic conversion runs first, and colour 256 is then replaced by clByLayer;
			// int.MaxValue leaves the colour untouched.
			if (color != int.MaxValue)
				{
				Entity.Color = CADImport.CADConverter.IntToColor(color);
				if (color == 256)
					Entity.Color = CADImport.CADConst.clByLayer;
				}
			Entity.LWeight = lWeight;
			}

		internal virtual void ReadEntityData(DWGReader reader)
			{
			}

		private void ReadLL(DWGReader reader)
			{
			byte code = 0;
			layer = reader.ReadHandle(reader.Pointer, ref code, Handle);
			// Only a code 5 handle is taken as the layer; anything else leaves layer 0, which
			// References ignores.
			if (code != 5)
				layer = 0;
			if (!byLayer)
				lType = reader.ReadHandle(reader.Pointer, ref code, Handle);
			}

		private byte ReadLW(DWGReader reader)
			{
			// From ACAD 2000 lineweight is stored according to an enum.
			byte[] weights = { 0, // LineWeight.W000,
									5, // LineWeight.W005,
									9, // LineWeight.W009,
									13, // LineWeight.W013,
									15, // LineWeight.W015,
									18, // LineWeight.W018,
									20, // LineWeight.W020,
									25, // LineWeight.W025,
									30, // LineWeight.W030,
									35, // LineWeight.W035,
									40, // LineWeight.W040,
									50, // LineWeight.W050,
									53, // LineWeight.W053,
									60, // LineWeight.W060,
									70, // LineWeight.W070,
									80, // LineWeight.W080,
									90, // LineWeight.W090,
									100, // LineWeight.W100,
									106, // LineWeight.W106,
									120, // LineWeight.W120,
									140, // LineWeight.W140,
									158, // LineWeight.W158,
									200, // LineWeight.W200,
									211, // LineWeight.W211,
									};

			int index = reader.ReadRC(reader.Pointer);

			// Indexes beyond the table give a zero line weight.
			if (index > 0x17)
				return 0;
			else
				return weights[index];
			}
		}
	}
