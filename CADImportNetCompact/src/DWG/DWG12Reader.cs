/*
 * Parses the older DWG layout: a fixed header of section offsets and table descriptors, then block
 * names, viewports, linetype and layer tables, and two entity sections. Each CAD object it builds
 * is handed to the converter. Table records are read at Start + i*Size, while entity records are
 * walked by their own length field. A per-kind DWG12Object reads each entity body through
 * ReadPoint, ReadDouble and ReadString. The fields lastBlock and lastEntity carry state between
 * consecutive records, so block members, polyline vertices and sequence ends find their owner.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using CADImport;

namespace DWG
{
	/// <summary>
	/// Summary description for DWG12Reader.
	/// </summary>
	/// 
	
	// DWG 12 or 13 file reader
	internal class DWG12Reader : DWGReader
	{
		// List of block records
		private ArrayList blockRecs;
	
		// Last block
		internal CADEntity lastBlock;

		// Last entity
		internal CADEntity lastEntity;

		// Objects processed
		private int done;

		// Nr. of objects
		private int count;

		// DWG header
		private DWG12Header header;

		// Binary reader
		private BinaryReader binReader;

		/// <summary>
		/// The whole file is parsed inside the constructor. binReader reads through the same
		/// stream, so doubles and single bytes advance one shared position.
		/// </summary>
		public DWG12Reader(CADConverter conv, MemoryStream fStream, DWGVersion ver) : base(conv)
		{	
			this.converter	= conv;
			this.fStream	= fStream;
			this.Version	= ver;
			binReader		= new BinaryReader(fStream);

			blockRecs		= new ArrayList();

			ReadHeader();
			ReadObjects();
		}

		// Read the DWG header
		private void ReadHeader()
		{
			header = new DWG12Header();
			// Header fields begin at byte 20 and are read in this fixed sequence; each table
			// descriptor is a 16-bit record size, a count and a start offset.
			fStream.Position = 20;
			header.Entities	= ReadStreamRL(fStream);
			header.EntEnd	= ReadStreamRL(fStream);
			header.Blocks	= ReadStreamRL(fStream);
			header.Unused1	= ReadStreamRL(fStream);
			header.BlockEnd	= ReadStreamRL(fStream);
			header.Unused2	= ReadStreamRL(fStream);
			
			header.blockRecs.Size	= ReadUShort(fStream);
			header.blockRecs.Nr		= ReadStreamRL(fStream);
			header.blockRecs.Start	= ReadStreamRL(fStream);

			header.layers.Size		= ReadUShort(fStream);
			header.layers.Nr		= ReadStreamRL(fStream);
			header.layers.Start		= ReadStreamRL(fStream);

			header.styles.Size		= ReadUShort(fStream);
			header.styles.Nr		= ReadStreamRL(fStream);
			header.styles.Start		= ReadStreamRL(fStream);

			header.lTypes.Size		= ReadUShort(fStream);
			header.lTypes.Nr		= ReadStreamRL(fStream);
			header.lTypes.Start		= ReadStreamRL(fStream);
		}

		// Read 16-bit word from a stream
		public ushort ReadUShort(MemoryStream ms)
		{
			// Little-endian: the bytes 0x34 then 0x12 give 0x1234.
			int high, low;
			low = ms.ReadByte();
			high = ms.ReadByte() << 8;
			return (ushort)(high + low);
		}

		// Read a double
		public double ReadDouble()
		{
			return binReader.ReadDouble();
		}

		// Read an angle in radian and convert to degrees
		public double ReadAngle()
		{
			// Example: a stored value of pi/2 returns 90.
			return ReadDouble() * 180 / Math.PI;
		}

		// Read objects from tables
		private void ReadObjects()
		{
			done	= 0;
			// This total of table bytes and section byte spans is the measure against which done
			// is counted.
			count	= header.layers.Size * header.layers.Nr + header.lTypes.Size * header.lTypes.Nr +
					  header.EntEnd - header.Entities + header.BlockEnd - header.Blocks;
			
			// Block names come first because NextBlockName and FindBlock index blockRecs while
			// entities are read. Linetypes come before layers because a layer takes its line
			// pattern from the LTypes section by index.
			ReadBlocks();
			if (Version > DWGVersion.ACR12)
			{
				ReadVPorts();
			}

			ReadLineTypeTable(header.lTypes, converter.GetSection(ConvSection.LTypes));
			ReadLayerTable(header.layers, converter.GetSection(ConvSection.Layers));
			ReadEntities(header.Blocks, header.BlockEnd);
			// Clearing lastBlock makes the base GetOwner send main-section entities to the
			// Entities section rather than to the last block.
			lastBlock = null;
			ReadEntities(header.Entities, header.EntEnd);

			// The Entities section is loaded last, after every entity has been added to it.
			converter.Loads(Converter.GetSection(ConvSection.Entities));
		}

		// Read Block Table
		private void ReadBlocks()
		{
			int				i, p;
			string			name;
			BlockRecord		rec = new BlockRecord();

			blockRecs.Clear();
			p = header.blockRecs.Start;
			for (i = 0; i < header.blockRecs.Nr; i++)
			{
				fStream.Position= p;
				rec.Flag		= (byte)fStream.ReadByte();
				name			= ReadName(32);
				// Flag bit 0x01 appends the record index to the name, so name A at index 3 becomes
				// A3.
				if ((rec.Flag & 0x1) != 0)
				{
					name		+= i.ToString();
				}	
				// Every record adds one entry, even one with an empty name, so list positions
				// match the block indices that FindBlock reads.
				blockRecs.Add(name);
				p				+= header.blockRecs.Size;
			}
		}

		// Read a variable-length name
		public string ReadName(int charNumber)
		{
			long		p, i;
			StringBuilder name			= new StringBuilder();
			ArrayList	nameChars		= new ArrayList();

			p							= fStream.Position;
			// Collects bytes until the first zero or until charNumber bytes, whichever comes
			// first.
			for (i = 0; i < charNumber; i++)
			{
				byte c					= (byte)fStream.ReadByte();
				if (c == 0)
				{
					break;
				}
				nameChars.Add(c);
			}

			name.Length					= nameChars.Count;
			for(i = 0; i < name.Length; i++)
			{
				if ((byte)nameChars[(int)i] >= 0xc0 && (byte)nameChars[(int)i] <= 0xff)
				{
					// Bytes 0xC0 to 0xFF are shifted by 0x350, so 0xC0 becomes U+0410; lower bytes
					// map directly.
					name[(int)i]		= (char)((byte)nameChars[(int)i] + 0x350);
				}
				else
				{
					name[(int)i]		= (char)(byte)nameChars[(int)i];
				}
			}
			// The field has a fixed width: the position always ends charNumber bytes after the
			// start, even when a zero ended the name early.
			fStream.Position			= p + charNumber;

			return name.ToString();
		}

		// Read VPort Table
		private void ReadVPorts()
		{
			int					p;
			DWG12Table			vports = new DWG12Table();
			VPortRecord			rec	   = new VPortRecord();

			// The viewport table descriptor sits at the fixed offset 1280 and has the same layout
			// as the header descriptors.
			fStream.Position		= 1280;
			vports.Size				= ReadUShort(fStream);
			vports.Nr				= ReadStreamRL(fStream);
			vports.Start			= ReadStreamRL(fStream);
			// Starting one record before Start lets the loop add Size first, so the first pass
			// reads at Start.
			p						= vports.Start - vports.Size;

			for (int i = 0; i < vports.Nr; i++)
			{
				p					= p + vports.Size;
				fStream.Position	= p;
				rec.Flag			= (byte)fStream.ReadByte();
				rec.Name			= ReadName(32);
				// Only files from AC1002 on store this 16-bit field, so in older files the ten
				// doubles begin two bytes earlier.
				if (!OldVersion())
					rec.Used		= ReadUShort(fStream);
				rec.values[0]		= ReadDouble();
				rec.values[1]		= ReadDouble();
				rec.values[2]		= ReadDouble();
				rec.values[3]		= ReadDouble();
				rec.values[4]		= ReadDouble();
				rec.values[5]		= ReadDouble();
				rec.values[6]		= ReadDouble();
				rec.values[7]		= ReadDouble();
				rec.values[8]		= ReadDouble();
				rec.values[9]		= ReadDouble();

				// Only the *ACTIVE record is used: its last three values become the converter's
				// VPort and the search stops.
				if (rec.Name == "*ACTIVE")
				{
					DPoint pt;
					pt.X			= rec.values[7];
					pt.Y			= rec.values[8];
					pt.Z			= rec.values[9];
					converter.VPort	= pt;
					break;
				}
			}
		}

		// Read LType Table
		private void ReadLineTypeTable(DWG12Table aTable, CADGroup aOwner)
		{
			for (int i = 0; i < aTable.Nr; i++)
			{
				CADLineType		cLine	= new CADLineType();
				LTypeRecord		rec		= new LTypeRecord();

				// Records are located by index, so a short read in one record cannot shift the
				// next one.
				fStream.Position		= aTable.Start + i * aTable.Size;
				done					+= (int)(fStream.Position - aTable.Start);
				if (Stopped())			return;
				
				rec.Flag				= (byte)fStream.ReadByte();
				rec.Name				= ReadName(32);
				for (int j = 0; j < 51; j++)
				{
					rec.unused[j]		= (byte)fStream.ReadByte();
				}
				
				rec.Count = (byte)fStream.ReadByte();
				// In old files the count is unused[49]; stepping back two bytes places the tick
				// doubles right after that byte.
				if (OldVersion())
				{
					rec.Count			= rec.unused[49];
					fStream.Position	= fStream.Position - 2;
				}
				// The count is capped at 12 because ticks holds 13 doubles and Count + 1 of them
				// are read.
				if (rec.Count > 12)		rec.Count = 12;

				for (int j = 0; j < rec.Count + 1; j++)
				{
					rec.ticks[j]		= ReadDouble();
				}

				cLine.Name				= rec.Name;
				// ticks[0] is read but not added; with Count 2 the line type gets ticks[1] and
				// ticks[2].
				for (int j = 1; j <= rec.Count; j++)
				{
					cLine.Lines.Ticks.Add((float)rec.ticks[j]);
				}
				// A linetype the section rejects is not loaded.
				if(!aOwner.AddEntity(cLine))
				{
					cLine				= null;
				}
				else
				{
					converter.Loads(cLine);
				}
			}
		}

		// Read Layer Table
		private void ReadLayerTable(DWG12Table aTable, CADGroup aOwner)
		{
			for (int i = 0; i < aTable.Nr; i++)
			{
				CADLayer		cLayer	= new CADLayer();
				LayerRecord		rec		= new LayerRecord();

				fStream.Position		= aTable.Start + i * aTable.Size;
				done					+= (int)(fStream.Position - aTable.Start);
				if (Stopped())			return;

				rec.Flag				= (byte)fStream.ReadByte();
				rec.Name				= ReadName(32);
				rec.Used				= ReadUShort(fStream);
				rec.Color				= (short)ReadUShort(fStream);
				rec.Style				= (short)ReadUShort(fStream);

				// Old files take the color from the first 16-bit value read.
				if (OldVersion())
				{
					rec.Color			= (short)rec.Used;
				}

				cLayer.Flags			= rec.Flag;
				cLayer.Name				= rec.Name;
				if (cLayer.Name != "")
				{
					// A negative color sets flag bit 0x01 instead of assigning a color.
					if (rec.Color < 0)
					{
						cLayer.Flags	|= 0x01;
					}
					else
					{
						cLayer.Color	= CADConverter.IntToColor(rec.Color);
					}
					// The style indexes linetypes that are already loaded; an out-of-range index
					// leaves the layer's lines unset.
					if (rec.Style >= 0 && rec.Style < converter.GetCounts(ConvSection.LTypes))
					{
						cLayer.Lines	= ((CADLineType)converter.GetSection(ConvSection.LTypes).Entities[rec.Style]).Lines;
					}
				}

				if (!aOwner.AddEntity(cLayer))
				{
					cLayer				= null;
				}
				else
				{
					converter.Loads(cLayer);
				}
			}
		}

		// < AC1002 ?
		public bool OldVersion()
		{
			return ((int)Version < (int) DWGVersion.AC1002);
		}

		// Read entities between start and end
		private void ReadEntities(int aStart, int anEnd)
		{
			int end = anEnd;
			// A JUMP record can replace end, redirecting both the read position and the limit.
			while (aStart < end)
			{
				DWG12Object		aEntity;
				CADEntity		owner;
				int				i, j;
				byte			xData;
				EntRecord		rec		= new EntRecord();

				if (Stopped()) return;
				
				// Each record is read from its own start, so the next one is found by Length
				// alone, however many bytes ReadData consumed.
				fStream.Position		= aStart;
				rec.Kind				= (byte)fStream.ReadByte();
				rec.Flag				= (byte)fStream.ReadByte();
				rec.Length				= ReadUShort(fStream);
				rec.Layer				= ReadUShort(fStream);
				rec.Opts				= ReadUShort(fStream);

				// JUMP: the entities go on at the address; with its high bit set, in the extra entities after the blocks
				// (Unused2 holds the size of that section in its low 24 bits)
				if (rec.Kind == 0x12)
				{
					int address			= rec.Layer | (rec.Opts << 16);
					// Example: Layer 0x0010 and Opts 0x8000 give 0x80000010, which is negative as
					// an int, so reading resumes at BlockEnd + 0x10.
					aStart				= address < 0 ? header.BlockEnd + (address & 0x7fffffff) : address;
					end					= address < 0 ? header.BlockEnd + (header.Unused2 & 0xffffff) : anEnd;
					continue;
				}

				// An unknown kind gives null, and the record is skipped by its length.
				aEntity					= (DWG12Object)(NewObject(rec.Kind));
				if (aEntity != null)
				{
 					aEntity.Reader		= this;
					aEntity.Flag		= rec.Flag;
					aEntity.Opts		= rec.Opts;

					// Kinds with no CAD type, such as the end-of-block marker, skip all header
					// fields but still reach GetOwner below.
					if (aEntity.Entity != null)
					{
 						// The layer field indexes the Layers section directly, so layers must be
 						// loaded before entities.
 						aEntity.Entity.Layer = (CADLayer)converter.GetSection(ConvSection.Layers).Entities[rec.Layer];
					  
						xData			= 0;
						// The optional header fields follow in this order, each present only when
						// its flag bit is set, and all must be consumed before ReadData.
						if ((rec.Flag & 0x40) != 0)
						{
							xData		= (byte)fStream.ReadByte();
						}

						if ((xData & 0x02) != 0)
						{
							aEntity.ReadXData();
						}
						if ((rec.Flag & 0x01) != 0)
						{
							aEntity.Entity.Color	= CADConverter.IntToColor(fStream.ReadByte());
						}
						if ((rec.Flag & 0x02) != 0)
						{
							// The linetype index is one byte in old files and two bytes otherwise;
							// an index past the loaded linetypes is ignored.
							if (OldVersion())
							{
								j				= fStream.ReadByte();
							}
							else
							{
								j				= ReadUShort(fStream);
							}
							if (j < converter.GetCounts(ConvSection.LTypes))
							{
								aEntity.Entity.SetLType(converter.GetSection(ConvSection.LTypes).Entities[j]);
							}
						}
						if ((rec.Flag & 0x04) != 0)
						{
							// The elevation is not read for kinds 0x01 and 0x02 in files newer
							// than ACR12, nor for kind 0x16.
							if (!((int)Version > (int)DWGVersion.ACR12 && rec.Kind <= 0x02)
							 && !(rec.Kind == 0x16))
							{
								aEntity.Z		= ReadDouble();
							}
						}
						// The fields under bits 0x08 and 0x20 are read only to move past them.
						if ((rec.Flag & 0x08) != 0)
						{
							ReadDouble();
						}
						if ((rec.Flag & 0x20) != 0)
						{
							j				= fStream.ReadByte();
							for (i = 0; i < j; i++)
							{
								fStream.ReadByte();
							}
						}
						if ((xData & 0x04) != 0)
						{
							// Any nonzero value sets PaperSpace to 1.
							aEntity.Entity.PaperSpace	= Convert.ToInt32(Convert.ToBoolean(ReadUShort(fStream)));
						}

						aEntity.ReadData();
					}
					
					// GetOwner runs after ReadData, so when ReadData calls NextBlockName the block
					// count does not yet include the current block.
					owner = aEntity.GetOwner();
					if (owner != null)
					{
						if (!owner.AddEntity(aEntity.Entity))
						{
							owner = null;
						}
					}
					// A missing owner, or one that refuses the entity, discards it. With Delay
					// set, Loads is left to the END BLOCK or SEQEND record.
					if (owner == null)
					{
						aEntity.Entity		= null;
					}
					else if (!aEntity.Delay)
					{
						converter.Loads(aEntity.Entity);
					}
					
					aEntity					= null;
				}

				aStart						+= rec.Length;
				done						+= rec.Length;
			}
		}

		// Instantiate a new DWG object based on its kind
		public object NewObject(byte kind)
		{
			object			aEntity	= null;
			
			Type[] dwgTypes = new Type[] 
			{
				null, typeof(DWG12Line), typeof(DWG12Point), typeof(DWG12Circle), null, null, null, typeof(DWG12Text),
				typeof(DWG12Arc), null, null, typeof(DWG12Solid), typeof(DWG12Block), typeof(DWG12EndBlk), typeof(DWG12Insert), typeof(DWG12Attdef),
				typeof(DWG12Attrib), typeof(DWG12Seqend), null, typeof(DWG12PLine), typeof(DWG12Vertex), null, typeof(DWG12Face), typeof(DWG12Dim)
			};
			Type[] cadTypes = new Type[]
			{
				null, typeof(CADLine), typeof(CADPoint), typeof(CADCircle), null, null, null, typeof(CADText),
				typeof(CADArc), null, null, typeof(CADSolid), typeof(CADBlock), null, typeof(CADInsert), typeof(CADAttdef),
				typeof(CADAttrib), typeof(CADSeqend), null, typeof(CADPolyLine), typeof(CADVertex), null, typeof(CAD3dFace), typeof(CADDimension)
			};

			// kind indexes two parallel tables of 24 entries each, 0x00 to 0x17; a kind beyond
			// them or a null slot gives null.
			if (kind > 0x17 || dwgTypes[kind] == null) 
				return null;

			aEntity	= Activator.CreateInstance(dwgTypes[kind]);
			// The END BLOCK slot has no CAD type, so its object carries no entity and OnCreate is
			// skipped.
			if (cadTypes[kind] != null)
				((DWG12Object)aEntity).Entity = (CADEntity) Activator.CreateInstance(cadTypes[kind]);
			
			if (((DWG12Object)aEntity).Entity != null)
				converter.OnCreate(((DWG12Object)aEntity).Entity);

			return aEntity;
		}

		// Name of the next block. Empty if none.
		public string NextBlockName()
		{
			string block;

			// The blocks already in the section are counted, and the next name is the first
			// non-empty record past that many. Example: with 2 blocks loaded and records A, empty,
			// B, C, the count drops to 1 at A, 0 at B and -1 at C, returning C.
			int nBlockNr	= Converter.GetCounts(ConvSection.Blocks);
			 
			for (int i = 0; i < blockRecs.Count; i++)
			{
				block		= (string)blockRecs[i];
				if (block == "")
				{
					continue;
				}
				nBlockNr--;
				if (nBlockNr < 0)
				{
					return block;
				}
			}

			return "";
		}

		// Find a block for an block insert object
		public void FindBlock(CADInsert ins)
		{
			string blockName;

			// Consumes the 16-bit block index at the current position, so callers must call this
			// before reading other body fields.
			ushort i			= ReadUShort(fStream);
			if (i < blockRecs.Count)
			{
				blockName		= (string)blockRecs[i];
			}
			else
			{
				blockName		= "";
			}
			// An out-of-range index or an empty name leaves ins.Block unchanged.
			if (blockName != "")
			{
				ins.Block		= ins.FindBlock(Converter, blockName);
			}
		}
	}
}
