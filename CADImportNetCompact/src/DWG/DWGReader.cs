using System;
using System.Collections;
using System.IO;
using System.Text;

namespace DWG
	{
	/// <summary>
	/// Reads a DWG file (R13 to R2004) into the converter: the file header with
	/// its section locators, the header variables, the classes, the object map and
	/// then every object through the DWG object classes. R9 to R12 files go to DWG12Reader.
	/// </summary>
	public class DWGReader
		{
		internal CADImport.CADConverter converter;
		internal MemoryStream fStream;
		// handle -> offset of the object in the file
		internal Hashtable mapObjects = new Hashtable();
		// handle -> object read
		private Hashtable objects = new Hashtable();
		/// <summary>
		/// Objects in the order they were read, which is ascending handle order. The placing and
		/// loading passes walk this list.
		/// </summary>
		private ArrayList readOrder = new ArrayList();
		private Hashtable classes = new Hashtable();
		private DWGVersion version;
		/// <summary>
		/// The bytes the bit readers work on. For R2004 this is replaced by each decompressed
		/// section in turn and ends up holding the objects section.
		/// </summary>
		private byte[] data;
		/// <summary>
		/// A bit position, not a byte offset. Every Read method leaves it just past the value read,
		/// so calls chain by passing Pointer.
		/// </summary>
		private int pointer;
		internal int next;
		internal double arrow;

		public DWGReader(CADImport.CADConverter converter)
			{
			this.converter = converter;
			}

		public CADImport.CADConverter Converter
			{
			get { return converter; }
			}

		public DWGVersion Version
			{
			get { return version; }
			internal set { version = value; }
			}

		/// <summary>
		/// Bit position in the file
		/// </summary>
		public int Pointer
			{
			get { return pointer; }
			set { pointer = value; }
			}

		public void ReadFile(string path)
			{
			fStream = new MemoryStream(File.ReadAllBytes(path));
			ReadStream(fStream);
			}

		public void ReadStream(Stream stream)
			{
			MemoryStream ms = new MemoryStream();
			stream.CopyTo(ms);
			data = ms.ToArray();
			// A file shorter than six bytes gives a shorter id and falls through to the default
			// case.
			string id = Encoding.ASCII.GetString(data, 0, Math.Min(6, data.Length));
			switch (id)
				{
				case "AC1004":
				case "AC1006":
				case "AC1009":
					// the R9-R12 readers compare with ACR12 (R10 and later are past it) and AC1002 (R11 and later)
					version = id == "AC1004" ? DWGVersion.ACR10 : id == "AC1006" ? DWGVersion.ACR13 : DWGVersion.ACR14;
					// These versions are read here, and nothing below runs for them.
					new DWG12Reader(converter, new MemoryStream(data), version);
					return;
				case "AC1012":
					version = DWGVersion.ACR13;
					break;
				case "AC1014":
					version = DWGVersion.ACR14;
					break;
				case "AC1015":
					version = DWGVersion.V2000;
					break;
				case "AC1018":
					version = DWGVersion.V2004;
					break;
				default:
					// Ids shaped like a DWG signature get NotSupportedException. Anything else, an
					// empty file included, gets InvalidDataException.
					if (id.StartsWith("AC10") || id.StartsWith("AC1."))
						throw new NotSupportedException("DWG version " + id + " is not supported");
					throw new InvalidDataException("Not a DWG file");
				}
			// version must be set first, because the header, class and object layouts all branch
			// on it.
			if (version >= DWGVersion.V2004)
				Read2004Sections();
			else
				ReadSections();
			ReadObjects();
			}

		/// <summary>
		/// 32-bit little-endian integer from a stream
		/// </summary>
		internal int ReadStreamRL(Stream stream)
			{
			byte[] bytes = new byte[4];
			stream.Read(bytes, 0, 4);
			return BitConverter.ToInt32(bytes, 0);
			}

		/// <summary>
		/// Loading was stopped through the converter
		/// </summary>
		internal bool Stopped()
			{
			return converter.stopped;
			}

		#region Bit reading

		/// <summary>
		/// Bits run from the high bit of each byte: pos 10 is byte 1, bit 5 counting from the low
		/// end.
		/// </summary>
		public byte ReadBit(int pos)
			{
			pointer = pos + 1;
			return (byte)((data[pos >> 3] >> (7 - (pos & 7))) & 1);
			}

		private int ReadBits(int count)
			{
			int result = 0;
			for (int i = 0; i < count; i++)
				result = (result << 1) | ReadBit(pointer);
			return result;
			}

		public byte ReadBB(int pos)
			{
			pointer = pos;
			return (byte)ReadBits(2);
			}

		/// <summary>
		/// An unaligned byte takes the low bits of one byte and the high bits of the next. At pos 3
		/// this is (data[0] &lt;&lt; 3) | (data[1] &gt;&gt; 5), trimmed to 8 bits, so the byte
		/// after must exist.
		/// </summary>
		public byte ReadRC(int pos)
			{
			int shift = pos & 7;
			int index = pos >> 3;
			pointer = pos + 8;
			if (shift == 0)
				return data[index];
			return (byte)((data[index] << shift) | (data[index + 1] >> (8 - shift)));
			}

		private byte[] ReadBytes(int pos, int count)
			{
			byte[] result = new byte[count];
			pointer = pos;
			for (int i = 0; i < count; i++)
				result[i] = ReadRC(pointer);
			return result;
			}

		public int ReadRS(int pos)
			{
			return BitConverter.ToInt16(ReadBytes(pos, 2), 0);
			}

		public long ReadRL(int pos)
			{
			// Unsigned, so 0xFFFFFFFF gives 4294967295. ReadBL casts to int to get a signed value.
			return BitConverter.ToUInt32(ReadBytes(pos, 4), 0);
			}

		public double ReadRD(int pos)
			{
			return BitConverter.ToDouble(ReadBytes(pos, 8), 0);
			}

		/// <summary>
		/// Two-bit code: 00 is a full short taken as 0..65535, 01 is one byte, 10 is zero, 11 is
		/// the value 256.
		/// </summary>
		public int ReadBS(int pos)
			{
			switch (ReadBB(pos))
				{
				case 0: return (ushort)ReadRS(pointer);
				case 1: return ReadRC(pointer);
				case 2: return 0;
				default: return 256;
				}
			}

		/// <summary>
		/// 00 is a full signed long, 01 is one byte, anything else is zero.
		/// </summary>
		public long ReadBL(int pos)
			{
			switch (ReadBB(pos))
				{
				case 0: return (int)ReadRL(pointer);
				case 1: return ReadRC(pointer);
				default: return 0;
				}
			}

		/// <summary>
		/// 00 is a full double, 01 is the value 1.0, anything else is 0.0.
		/// </summary>
		public double ReadBD(int pos)
			{
			switch (ReadBB(pos))
				{
				case 0: return ReadRD(pointer);
				case 1: return 1.0;
				default: return 0.0;
				}
			}

		/// <summary>
		/// Double with a default value: 00 - the default, 01 - its 4 low bytes replaced,
		/// 10 - its bytes 4, 5 and then 0..3 replaced, 11 - a full double
		/// </summary>
		public double ReadDD(int pos, double defaultValue)
			{
			// Starting from the default's bytes lets codes 01 and 10 replace only part of them.
			byte[] bytes = BitConverter.GetBytes(defaultValue);
			switch (ReadBB(pos))
				{
				case 0:
					return defaultValue;
				case 1:
					Array.Copy(ReadBytes(pointer, 4), 0, bytes, 0, 4);
					break;
				case 2:
					Array.Copy(ReadBytes(pointer, 2), 0, bytes, 4, 2);
					Array.Copy(ReadBytes(pointer, 4), 0, bytes, 0, 4);
					break;
				default:
					return ReadRD(pointer);
				}
			return BitConverter.ToDouble(bytes, 0);
			}

		public CADImport.DPoint Read2D(int pos)
			{
			double x = ReadBD(pos);
			return new CADImport.DPoint(x, ReadBD(pointer), 0);
			}

		public CADImport.DPoint Read3D(int pos)
			{
			// Each read moves pointer, so x, y and z must be taken in this order.
			double x = ReadBD(pos);
			double y = ReadBD(pointer);
			return new CADImport.DPoint(x, y, ReadBD(pointer));
			}

		public CADImport.DPoint Read2RD(int pos)
			{
			double x = ReadRD(pos);
			return new CADImport.DPoint(x, ReadRD(pointer), 0);
			}

		public CADImport.DPoint Read3RD(int pos)
			{
			double x = ReadRD(pos);
			double y = ReadRD(pointer);
			return new CADImport.DPoint(x, y, ReadRD(pointer));
			}

		/// <summary>
		/// Thickness: from R2000 a set bit means 0
		/// </summary>
		public double ReadBT(int pos, DWGVersion ver)
			{
			// Setting pointer first matters before R2000: no flag bit is read there, and ReadBD
			// starts at pos.
			pointer = pos;
			if (ver >= DWGVersion.V2000 && ReadBit(pointer) != 0)
				return 0;
			return ReadBD(pointer);
			}

		/// <summary>
		/// Extrusion: from R2000 a set bit means (0, 0, 1)
		/// </summary>
		public CADImport.DPoint ReadBE(int pos, DWGVersion ver)
			{
			pointer = pos;
			if (ver >= DWGVersion.V2000 && ReadBit(pointer) != 0)
				return new CADImport.DPoint(0, 0, 1);
			return Read3D(pointer);
			}

		public string ReadText(int pos)
			{
			// A length of 0 gives an empty string. One trailing zero byte is dropped before
			// decoding with Encoding.Default.
			int length = ReadBS(pos);
			byte[] bytes = ReadBytes(pointer, length);
			if (length > 0 && bytes[length - 1] == 0)
				length--;
			return Encoding.Default.GetString(bytes, 0, length);
			}

		/// <summary>
		/// Name of a table entry and its flags: 64 - referenced, 16 - depends on an xref
		/// </summary>
		public string ReadObjectName(int pos, ref int flags, DWGVersion ver)
			{
			// Flags are ORed in, so bits the caller already set are kept.
			string name = ReadText(pos);
			if (ReadBit(pointer) != 0)
				flags |= 64;
			ReadBS(pointer);	// xref index + 1
			if (ReadBit(pointer) != 0)
				flags |= 16;
			return name;
			}

		/// <summary>
		/// Handle reference: code, counter and counter bytes; codes 6, 8, 10, 12 are offsets from the object's handle
		/// </summary>
		public int ReadHandle(int pos, ref byte code, int handle)
			{
			// The high nibble is the code and the low nibble the number of counter bytes, read
			// high byte first. For example, 0x52 0x01 0x2C gives code 5, value 300. Codes 6 and 8
			// ignore the counter.
			byte b = ReadRC(pos);
			code = (byte)(b >> 4);
			int value = 0;
			for (int i = b & 15; i > 0; i--)
				value = (value << 8) | ReadRC(pointer);
			switch (code)
				{
				case 6: return handle + 1;
				case 8: return handle - 1;
				case 10: return handle + value;
				case 12: return handle - value;
				}
			return value;
			}

		/// <summary>
		/// The handles of the sub-entities of a complex object: R13-R2000 the first and the last, then SEQEND
		/// </summary>
		public void ReadLimits(int pos, DWGObject obj)
			{
			byte code = 0;
			pointer = pos;
			obj.SrcStart = ReadHandle(pointer, ref code, obj.Handle);
			obj.SrcEnd = ReadHandle(pointer, ref code, obj.Handle);
			// The third handle is read only to move past it.
			ReadHandle(pointer, ref code, obj.Handle);
			}

		// modular char: 7 bits a byte, high bit - more bytes follow, 0x40 of the last - negative
		private int ReadMC(bool signed)
			{
			int result = 0;
			int shift = 0;
			byte b;
			do
				{
				// Reads whole bytes at pointer >> 3, so the data must be byte-aligned. Low groups
				// come first: 0x82 0x01 gives 2 + (1 << 7) = 130. When signed, a last byte of 0x41
				// gives -1.
				b = data[pointer >> 3];
				pointer += 8;
				if ((b & 0x80) == 0)
					{
					result |= (b & (signed ? 0x3f : 0x7f)) << shift;
					if (signed && (b & 0x40) != 0)
						result = -result;
					}
				else
					result |= (b & 0x7f) << shift;
				shift += 7;
				} while ((b & 0x80) != 0);
			return result;
			}

		// modular short: 15 bits a word, high bit - more words follow
		private int ReadMS()
			{
			int result = 0;
			int shift = 0;
			int w;
			do
				{
				// Words are little-endian with the low group first: 01 80 02 00 gives 1 + (2 <<
				// 15) = 65537.
				w = data[pointer >> 3] | (data[(pointer >> 3) + 1] << 8);
				pointer += 16;
				result |= (w & 0x7fff) << shift;
				shift += 15;
				} while ((w & 0x8000) != 0);
			return result;
			}

		#endregion

		#region Sections

		private void ReadSections()
			{
			// The locator count sits at byte 0x15. Each record is an id byte, a seeker and a size.
			// All records are read before any section, since reading a section moves pointer.
			int count = (int)ReadRL(0x15 * 8);
			SectionLocatorRecord[] records = new SectionLocatorRecord[count];
			for (int i = 0; i < count; i++)
				{
				int id = ReadRC(pointer);
				int seeker = (int)ReadRL(pointer);
				records[i] = new SectionLocatorRecord(id, seeker, ReadRL(pointer));
				}
			foreach (SectionLocatorRecord record in records)
				switch (record.RecordID)
					{
					case 0:
						// Seeker is a byte offset. The header data starts after 16 bytes and a
						// 4-byte size.
						ReadHeader(record.Seeker + 16 + 4);
						break;
					case 1:
						// ReadClasses reads the 4-byte size itself, so only the 16 bytes are
						// skipped.
						ReadClasses(record.Seeker + 16);
						break;
					case 2:
						ReadObjectMap(record.Seeker, (int)record.Size);
						break;
					}
			}

		private void SkipBits(int bits)
			{
			// The skips read and discard because BS and BD values vary in width, so a fixed bit
			// count would not do.
			for (int i = 0; i < bits; i++)
				ReadBit(pointer);
			}

		private void SkipBS(int count)
			{
			for (int i = 0; i < count; i++)
				ReadBS(pointer);
			}

		private void SkipBD(int count)
			{
			for (int i = 0; i < count; i++)
				ReadBD(pointer);
			}

		private void SkipHandle()
			{
			byte code = 0;
			// Handle 0 is passed because only the pointer movement matters.
			ReadHandle(pointer, ref code, 0);
			}

		/// <summary>
		/// Header variables up to DIMASZ: those the converter keeps (TILEMODE, PDMODE, LTSCALE, DIMSCALE, DIMASZ)
		/// </summary>
		private void ReadHeader(int offset)
			{
			// Every read and skip must match the version's field list exactly. One field too many
			// or too few shifts every later field, and the kept values would come from the wrong
			// bits. r14 covers R13 and R14.
			bool r14 = version < DWGVersion.V2000;
			// offset is in bytes.
			pointer = offset * 8;
			SkipBD(4);
			for (int i = 0; i < 4; i++)
				ReadText(pointer);
			ReadBL(pointer);
			ReadBL(pointer);
			if (r14)
				ReadBS(pointer);
			if (version < DWGVersion.V2004)
				SkipHandle();					// current viewport entity header
			SkipBits(r14 ? 11 : 9);				// DIMASO ... LIMCHECK, R13-R14: DIMSAV, BLIPMODE
			if (version >= DWGVersion.V2004)
				ReadBit(pointer);
			SkipBits(r14 ? 8 : 6);				// USRTIMER ... WORLDVIEW, R13-R14: ATTREQ, ATTDIA
			if (r14)
				ReadBit(pointer);				// WIREFRAME
			converter.tilemode = ReadBit(pointer);
			SkipBits(r14 ? 5 : 4);				// PLIMCHECK, VISRETAIN, R13-R14: DELOBJ, DISPSILH, PELLIPSE
			SkipBS(r14 ? 7 : 6);				// PROXYGRAPHICS, R13-R14: DRAGMODE, TREEDEPTH, LUNITS ... AUPREC
			if (r14)
				ReadBS(pointer);				// OSMODE
			ReadBS(pointer);					// ATTMODE
			if (r14)
				ReadBS(pointer);				// COORDS
			converter.pointDisplayMode = ReadBS(pointer);
			if (r14)
				ReadBS(pointer);				// PICKSTYLE
			if (version >= DWGVersion.V2004)
				for (int i = 0; i < 3; i++)
					ReadBL(pointer);
			SkipBS(19);							// USERI1 ... TEXTQLTY
			converter.lScale = ReadBD(pointer);
			SkipBD(20);							// TEXTSIZE ... CELTSCALE
			ReadText(pointer);					// MENU
			for (int i = 0; i < (version >= DWGVersion.V2004 ? 11 : 8); i++)
				ReadBL(pointer);				// TDCREATE, TDUPDATE, R2004: 3 unknown, TDINDWG, TDUSRTIMER
			ReadColor();						// CECOLOR
			for (int i = 0; i < 6; i++)
				SkipHandle();					// HANDSEED, CLAYER, TEXTSTYLE, CELTYPE, DIMSTYLE, CMLSTYLE
			if (!r14)
				ReadBD(pointer);				// PSVPSCALE
			for (int space = 0; space < 2; space++)
				{
				SkipBD(9);						// INSBASE, EXTMIN, EXTMAX
				ReadRD(pointer);
				ReadRD(pointer);
				ReadRD(pointer);
				ReadRD(pointer);				// LIMMIN, LIMMAX
				SkipBD(10);						// ELEVATION, UCSORG, UCSXDIR, UCSYDIR
				SkipHandle();					// UCSNAME
				if (!r14)
					{
					SkipHandle();
					ReadBS(pointer);
					SkipHandle();
					SkipBD(18);					// UCSORTHOREF, UCSORTHOVIEW, UCSBASE, UCSORG TOP ... BACK
					}
				}
			if (r14)
				{
				SkipBits(11);					// DIMTOL ... DIMSOXD
				ReadRC(pointer);
				ReadRC(pointer);				// DIMALTD, DIMZIN
				SkipBits(2);
				ReadRC(pointer);
				ReadRC(pointer);
				ReadRC(pointer);				// DIMTOLJ, DIMJUST, DIMFIT
				ReadBit(pointer);				// DIMUPT
				for (int i = 0; i < 4; i++)
					ReadRC(pointer);			// DIMTZIN, DIMALTZ, DIMALTTZ, DIMTAD
				SkipBS(6);						// DIMUNIT ... DIMALTTD
				SkipHandle();					// DIMTXSTY
				}
			else
				{
				ReadText(pointer);
				ReadText(pointer);				// DIMPOST, DIMAPOST
				}
			// Reading stops at DIMASZ; the fields after it are not read.
			converter.arrowScale = (float)ReadBD(pointer);
			arrow = ReadBD(pointer);
			converter.arrowSize = (float)arrow;
			}

		private void ReadClasses(int offset)
			{
			// The size is in bytes and counts from just after itself.
			int size = (int)ReadRL(offset * 8);
			int end = pointer + size * 8;
			if (version >= DWGVersion.V2004)
				{
				ReadBS(pointer);				// the highest class number
				ReadRC(pointer);
				ReadRC(pointer);
				ReadBit(pointer);
				}
			// Stops once 8 bits or fewer of the section are left.
			while (pointer < end - 8)
				{
				int number = ReadBS(pointer);
				ReadBS(pointer);				// version
				ReadText(pointer);				// application name
				ReadText(pointer);				// C++ class name
				string name = ReadText(pointer);
				ReadBit(pointer);				// was a zombie
				ReadBS(pointer);				// item class id
				if (version >= DWGVersion.V2004)
					{
					for (int i = 0; i < 5; i++)
						ReadBL(pointer);		// number of objects, version, maintenance version, 2 unknown
					}
				// A repeated class number replaces the earlier class.
				classes[number] = new DWGClass(number, name);
				}
			}

		/// <summary>
		/// Object map: sections of at most 2032 bytes, each a big-endian size, pairs of
		/// handle and offset deltas, and a CRC; the last section is empty
		/// </summary>
		private void ReadObjectMap(int offset, int size)
			{
			int end = offset + size;
			while (offset < end)
				{
				WordMS sectionSize = new WordMS(data[offset], data[offset + 1]);
				int length = (int)sectionSize.TransferToLong();
				// A size of 2 or less is the empty closing section.
				if (length <= 2)
					break;
				// Deltas restart in each section, so its first pair is absolute. For example,
				// pairs (1, 100), (2, 50) put handle 1 at byte 100 and handle 3 at byte 150.
				int handle = 0, location = 0;
				pointer = (offset + 2) * 8;
				// The size counts its own 2 bytes but not the 2-byte CRC, which the step to the
				// next section skips.
				while (pointer < (offset + length) * 8)
					{
					handle += ReadMC(false);
					location += ReadMC(true);
					// A handle that appears twice keeps the last offset.
					mapObjects[handle] = location;
					}
				offset += length + 2;
				}
			}

		/// <summary>
		/// Colour: R2004 a colour index, an RGB value and a flag byte followed by
		/// the colour's name and book name when the flag says so
		/// </summary>
		private void ReadColor()
			{
			ReadBS(pointer);
			// Before R2004 a colour is the index alone.
			if (version < DWGVersion.V2004)
				return;
			ReadBL(pointer);
			int flags = ReadRC(pointer);
			if ((flags & 1) != 0)
				ReadText(pointer);
			if ((flags & 2) != 0)
				ReadText(pointer);
			}

		/// <summary>
		/// R2004: the file header encrypted at 0x80, the section page map and the section map,
		/// then the header, classes, object map and objects sections from their compressed pages
		/// </summary>
		private void Read2004Sections()
			{
			byte[] header = new byte[0x6c];
			int seed = 1;
			// The 0x6c bytes at 0x80 are XORed with bits 16..23 of a running seed that starts at
			// 1. The multiplication wraps in unchecked int arithmetic.
			for (int i = 0; i < header.Length; i++)
				{
				seed = seed * 0x343fd + 0x269ec3;
				header[i] = (byte)(data[0x80 + i] ^ (seed >> 16));
				}
			// section page map: page number, size; a negative number is a gap of four more longs
			byte[] pageMap = ReadSystemPage(BitConverter.ToInt32(header, 0x54) + 0x100);
			Hashtable pages = new Hashtable();
			// Pages lie back to back from 0x100, so each address is the sum of the sizes before
			// it. Sizes 0x100 and 0x200 give addresses 0x100, 0x200 and 0x400. Gap entries still
			// advance the address.
			int address = 0x100;
			for (int pos = 0; pos + 8 <= pageMap.Length; pos += 8)
				{
				Section page = new Section();
				page.SectionNumber = BitConverter.ToInt32(pageMap, pos);
				page.SectionSize = BitConverter.ToInt32(pageMap, pos + 4);
				page.SectionAddress = address;
				address += page.SectionSize;
				// Together with the loop's 8, this skips 24 bytes for a gap entry. Gaps are not
				// put in pages.
				if (page.SectionNumber < 0)
					pos += 16;
				else
					pages[page.SectionNumber] = page;
				}
			// section map: the sections by name with their pages
			byte[] sectionMap = ReadSystemPage(((Section)pages[BitConverter.ToInt32(header, 0x5c)]).SectionAddress);
			Hashtable sections = new Hashtable();
			int count = BitConverter.ToInt32(sectionMap, 0);
			// Entries start at byte 20: 96 bytes describing the section, then 16 bytes for each of
			// its pages.
			int p = 20;
			for (int i = 0; i < count; i++)
				{
				Section section = new Section();
				section.SectionSize = (int)BitConverter.ToInt64(sectionMap, p);
				int pageCount = BitConverter.ToInt32(sectionMap, p + 8);
				section.UnpackSize = BitConverter.ToInt32(sectionMap, p + 12);
				section.Extra = BitConverter.ToInt32(sectionMap, p + 20);	// 2 - compressed
				section.SectionNumber = BitConverter.ToInt32(sectionMap, p + 24);
				section.Name = Encoding.ASCII.GetString(sectionMap, p + 32, 64);
				section.Name = section.Name.Substring(0, section.Name.IndexOf('\0'));
				p += 96;
				for (int j = 0; j < pageCount; j++, p += 16)
					{
					Section page = new Section();
					page.SectionNumber = BitConverter.ToInt32(sectionMap, p);
					page.PackSize = BitConverter.ToInt32(sectionMap, p + 4);
					// For these pages SectionAddress is the offset within the section's data, not
					// within the file.
					page.SectionAddress = (int)BitConverter.ToInt64(sectionMap, p + 8);
					section.subsections.Add(page);
					}
				sections[section.Name] = section;
				}
			// file keeps the raw bytes, since data is replaced by each section. Each reader must
			// run while data holds its own section. data is left holding the objects, whose
			// offsets come from the map.
			byte[] file = data;
			data = ReadSection(file, pages, (Section)sections["AcDb:Header"]);
			// Same layout as the R13-R2000 sections, but offsets count from the section's start.
			ReadHeader(16 + 4);
			data = ReadSection(file, pages, (Section)sections["AcDb:Classes"]);
			ReadClasses(16);
			data = ReadSection(file, pages, (Section)sections["AcDb:Handles"]);
			ReadObjectMap(0, data.Length);
			data = ReadSection(file, pages, (Section)sections["AcDb:AcDbObjects"]);
			}

		// a system page: type, decompressed size, compressed size, compression type, checksum, data
		private byte[] ReadSystemPage(int address)
			{
			// The decompressed size at +4 sizes the result, the compressed size is at +8 and the
			// data starts at +20.
			byte[] result = new byte[BitConverter.ToInt32(data, address + 4)];
			Decompress(data, address + 20, BitConverter.ToInt32(data, address + 8), result, 0);
			return result;
			}

		// the pages of a data section; each page has a 32-byte header masked with 0x4164536b ^ its address
		private byte[] ReadSection(byte[] file, Hashtable pages, Section section)
			{
			// Uses the larger of the two sizes, so a full page written at its offset stays inside
			// the array.
			byte[] result = new byte[Math.Max(section.SectionSize, section.subsections.Count * section.UnpackSize)];
			foreach (Section page in section.subsections)
				{
				// Maps the page number to a file address through the page map.
				int address = ((Section)pages[page.SectionNumber]).SectionAddress;
				int mask = 0x4164536b ^ address;
				// The compressed size at +8 is recovered by XOR with the same mask.
				int dataSize = BitConverter.ToInt32(file, address + 8) ^ mask;
				// Extra 2 means compressed; any other value copies the page as it stands.
				if (section.Extra == 2)
					Decompress(file, address + 32, dataSize, result, page.SectionAddress);
				else
					Array.Copy(file, address + 32, result, page.SectionAddress, dataSize);
				}
			return result;
			}

		/// <summary>
		/// R2004 compression (LZ77): literal runs and copies from what is already decompressed
		/// </summary>
		private static void Decompress(byte[] src, int pos, int length, byte[] dst, int dstPos)
			{
			int end = pos + length;
			int opcode;
			// The stream starts with a literal run before any opcode.
			int literal = LiteralLength(src, ref pos, out opcode);
			Array.Copy(src, pos, dst, dstPos, literal);
			pos += literal;
			dstPos += literal;
			// Each opcode gives a copy count, a back offset and the count of literal bytes that
			// follow. 0x11 ends the data.
			while (pos < end)
				{
				if (opcode == 0)
					opcode = src[pos++];
				int count, offset;
				if (opcode == 0x11)
					break;
				if (opcode >= 0x40)
					{
					// For example, 0x54 then 0x10 gives count 4, offset (0x10 << 2) | 1 = 65, and
					// no literal.
					count = (opcode >> 4) - 1;
					offset = (src[pos++] << 2) | ((opcode & 0x0c) >> 2);
					literal = opcode & 3;
					}
				else if (opcode >= 0x21)
					{
					// Opcodes 0x21..0x3f give counts 3 to 33.
					count = opcode - 0x1e;
					offset = TwoByteOffset(src, ref pos, out literal);
					}
				else if (opcode == 0x20)
					{
					count = LongLength(src, ref pos) + 0x21;
					offset = TwoByteOffset(src, ref pos, out literal);
					}
				else if (opcode >= 0x12)
					{
					count = (opcode & 0x0f) + 2;
					offset = TwoByteOffset(src, ref pos, out literal) + 0x3fff;
					}
				else if (opcode == 0x10)
					{
					count = LongLength(src, ref pos) + 9;
					offset = TwoByteOffset(src, ref pos, out literal) + 0x3fff;
					}
				else
					throw new InvalidDataException("DWG: bad compressed data");
				// A literal count of 0 means the next byte is either a literal length or the next
				// opcode, which comes back through opcode.
				if (literal == 0)
					literal = LiteralLength(src, ref pos, out opcode);
				else
					opcode = 0;
				// Copied byte by byte because the source may overlap what is being written: offset
				// 0 repeats the last byte count times. The copy starts offset + 1 bytes back.
				for (int i = 0; i < count; i++, dstPos++)
					dst[dstPos] = dst[dstPos - offset - 1];
				Array.Copy(src, pos, dst, dstPos, literal);
				pos += literal;
				dstPos += literal;
				}
			}

		private static int LiteralLength(byte[] src, ref int pos, out int opcode)
			{
			int b = src[pos++];
			opcode = 0;
			// Bytes 0x01..0x0f give lengths 4 to 18.
			if (b >= 0x01 && b <= 0x0f)
				return b + 3;
			if (b == 0)
				{
				int total = 0x0f;
				while ((b = src[pos++]) == 0)
					total += 0xff;
				return total + b + 3;
				}
			// Values 0x10 and up are an opcode, already consumed, with no literal.
			opcode = b;
			return 0;
			}

		private static int LongLength(byte[] src, ref int pos)
			{
			int total = 0;
			int b;
			// Each zero byte adds 0xff to the first non-zero one, so 00 07 gives 262.
			while ((b = src[pos++]) == 0)
				total += 0xff;
			return total + b;
			}

		private static int TwoByteOffset(byte[] src, ref int pos, out int literal)
			{
			int first = src[pos++];
			int second = src[pos++];
			// The low 2 bits of the first byte are the literal count. For example, 0x09, 0x01
			// gives literal 1 and offset 2 | 64 = 66.
			literal = first & 3;
			return (first >> 2) | (second << 6);
			}

		#endregion

		#region Objects

		/// <summary>
		/// The DWG class and the CAD class of an object type
		/// </summary>
		private static void TypeClasses(int type, out Type dwgClass, out Type cadClass)
			{
			// Type codes not listed leave both null, and the object is skipped.
			dwgClass = null;
			cadClass = null;
			switch (type)
				{
				case 1: dwgClass = typeof(DWGText); cadClass = typeof(CADImport.CADText); break;
				case 2: dwgClass = typeof(DWGAttrib); cadClass = typeof(CADImport.CADAttrib); break;
				case 3: dwgClass = typeof(DWGAttdef); cadClass = typeof(CADImport.CADAttdef); break;
				case 7: dwgClass = typeof(DWGInsert); cadClass = typeof(CADImport.CADInsert); break;
				case 8: dwgClass = typeof(DWGMInsert); cadClass = typeof(CADImport.CADInsert); break;
				case 10: dwgClass = typeof(DWGVertex2D); cadClass = typeof(CADImport.CADVertex); break;
				case 11:
				case 12:
				case 13: dwgClass = typeof(DWGVertex); cadClass = typeof(CADImport.CADVertex); break;
				case 14: dwgClass = typeof(DWGVertexFace); cadClass = typeof(CADImport.CADVertex); break;
				case 15: dwgClass = typeof(DWGPolyLine); cadClass = typeof(CADDWGPolyLine); break;
				case 16: dwgClass = typeof(DWGPolyLine3D); cadClass = typeof(CADDWGPolyLine); break;
				case 17: dwgClass = typeof(DWGArc); cadClass = typeof(CADImport.CADArc); break;
				case 18: dwgClass = typeof(DWGCircle); cadClass = typeof(CADImport.CADCircle); break;
				case 19: dwgClass = typeof(DWGLine); cadClass = typeof(CADImport.CADLine); break;
				case 20: dwgClass = typeof(DWGDimOrdinate); cadClass = typeof(CADImport.CADDimension); break;
				case 21: dwgClass = typeof(DWGDimLinear); cadClass = typeof(CADImport.CADDimension); break;
				case 22: dwgClass = typeof(DWGDimAligned); cadClass = typeof(CADImport.CADDimension); break;
				case 23: dwgClass = typeof(DWGDimAngular3P); cadClass = typeof(CADImport.CADDimension); break;
				case 24: dwgClass = typeof(DWGDimAngular2L); cadClass = typeof(CADImport.CADDimension); break;
				case 25:
				case 26: dwgClass = typeof(DWGDimRadius); cadClass = typeof(CADImport.CADDimension); break;
				case 27: dwgClass = typeof(DWGPoint); cadClass = typeof(CADImport.CADPoint); break;
				case 28: dwgClass = typeof(DWG3DFace); cadClass = typeof(CADImport.CAD3dFace); break;
				case 29: dwgClass = typeof(DWGPFace); cadClass = typeof(CADDWGPolyLine); break;
				case 30: dwgClass = typeof(DWGMesh); cadClass = typeof(CADDWGPolyLine); break;
				case 31: dwgClass = typeof(DWGSolid); cadClass = typeof(CADImport.CADSolid); break;
				case 34: dwgClass = typeof(DWGViewPort); cadClass = typeof(CADImport.CADViewPort); break;
				case 35: dwgClass = typeof(DWGEllipse); cadClass = typeof(CADImport.CADEllipse); break;
				case 36: dwgClass = typeof(DWGSpline); cadClass = typeof(CADImport.CADSpline); break;
				case 44: dwgClass = typeof(DWGMText); cadClass = typeof(CADImport.CADMText); break;
				case 45: dwgClass = typeof(DWGLeader); cadClass = typeof(CADImport.CADLeader); break;
				case 49: dwgClass = typeof(DWGBlock); cadClass = typeof(CADImport.CADBlock); break;
				case 51: dwgClass = typeof(DWGLayer); cadClass = typeof(CADImport.CADLayer); break;
				case 53: dwgClass = typeof(DWGStyle); cadClass = typeof(CADImport.CADStyle); break;
				case 57: dwgClass = typeof(DWGLType); cadClass = typeof(CADImport.CADLineType); break;
				case 65: dwgClass = typeof(DWGVPort); cadClass = typeof(CADImport.CADVPort); break;
				case 77: dwgClass = typeof(DWGLWPLine); cadClass = typeof(CADImport.CADLWPolyLine); break;
				case 78: dwgClass = typeof(DWGHatch); cadClass = typeof(CADImport.CADHatch); break;
				case 82: dwgClass = typeof(DWGLayout); cadClass = typeof(CADImport.CADLayout); break;
				}
			}

		/// <summary>
		/// Reads the object at the offset: size, type, handle, extended data (to the object's ReadEED);
		/// non-entities and text styles also their size (R13-R14) and reactor count; then the object's own data
		/// </summary>
		private void ReadObject(int handle, int offset)
			{
			// offset is in bytes. The MS size is read only to move past it.
			pointer = offset * 8;
			ReadMS();							// size
			int type = ReadBS(pointer);
			// Types 500 and above are classes from the file, mapped to a fixed code through
			// GetCode. An unknown number becomes 0 and is skipped.
			if (type >= 500)
				{
				DWGClass cls = (DWGClass)classes[type];
				type = cls == null ? 0 : cls.GetCode();
				}
			Type dwgClass, cadClass;
			TypeClasses(type, out dwgClass, out cadClass);
			if (dwgClass == null)
				return;
			DWGObject obj = (DWGObject)Activator.CreateInstance(dwgClass);
			obj.Version = version;
			obj.Handle = handle;
			obj.Entity = (CADImport.CADEntity)Activator.CreateInstance(cadClass);
			obj.Entity.Handle = handle;
			// OnCreate runs before the data is read. If ReadData then throws, the entity exists
			// but the object is in neither objects nor readOrder.
			converter.OnCreate(obj.Entity);
			if (version >= DWGVersion.V2000)
				ReadRL(pointer);				// size in bits
			SkipHandle();
			// A size of 0 ends the extended data. pointer is set to each block's end whatever
			// ReadEED consumed, and non-entities skip theirs.
			for (int eed = ReadBS(pointer); eed != 0; eed = ReadBS(pointer))
				{
				SkipHandle();
				int end = pointer + eed * 8;
				if (obj is DWGEntity)
					((DWGEntity)obj).ReadEED(this, end);
				pointer = end;
				}
			if (!(obj is DWGEntity) || obj is DWGStyle)
				{
				if (version < DWGVersion.V2000)
					ReadRL(pointer);
				ReadBL(pointer);				// reactors
				if (version >= DWGVersion.V2004)
					ReadBit(pointer);			// no extension dictionary
				}
			obj.ReadData(this);
			// ObjByHandle looks objects up here by int handle.
			objects[handle] = obj;
			readOrder.Add(obj);
			}

		private void ReadObjects()
			{
			ArrayList handles = new ArrayList(mapObjects.Keys);
			// Reads go in ascending handle order. Each object is found by its own offset, so one
			// failing object loses only itself.
			handles.Sort();
			foreach (int handle in handles)
				{
				try
					{
					ReadObject(handle, (int)mapObjects[handle]);
					}
				catch (Exception)
					{
					// an object that can't be read is left out
					}
				}
			// placing and joining
			foreach (DWGObject obj in readOrder)
				{
				try
					{
					CADImport.CADEntity owner = obj.GetOwner(this);
					obj.References(this);
					if (obj.Entity is CADImport.CADInsert)
						((CADImport.CADInsert)obj.Entity).resolveConverter = converter;
					if (owner != null && !(obj.Entity is CADImport.CADLayout))
						owner.AddEntity(obj.Entity);
					}
				catch (Exception)
					{
					}
				}
			// loading: tables, sub-entities, blocks with their entities, entities, layouts
			foreach (CADImport.ConvSection section in new CADImport.ConvSection[] { CADImport.ConvSection.LTypes, CADImport.ConvSection.Layers, CADImport.ConvSection.Styles })
				LoadGroup(converter.GetSection(section));
			foreach (DWGObject obj in readOrder)
				if (obj.Entity is CADImport.CADVertex || obj.Entity is CADImport.CADAttrib)
					Load(obj.Entity);
			CADImport.CADGroup blocks = converter.GetSection(CADImport.ConvSection.Blocks);
			// Each block's entities load before the block itself.
			for (int i = 0; i < blocks.Count; i++)
				{
				LoadGroup((CADImport.CADGroup)blocks.Entities[i]);
				Load(blocks.Entities[i]);
				}
			LoadGroup(converter.GetSection(CADImport.ConvSection.Entities));
			foreach (DWGObject obj in readOrder)
				if (obj.Entity is CADImport.CADLayout)
					Load(obj.Entity);
			// Sorting runs last, once everything is loaded.
			converter.SortEntities();
			}

		// an entity that can't be loaded stays as read
		private void Load(CADImport.CADEntity entity)
			{
			try
				{
				converter.Loads(entity);
				}
			catch (Exception)
				{
				}
			}

		private void LoadGroup(CADImport.CADGroup group)
			{
			for (int i = 0; i < group.Count; i++)
				Load(group.Entities[i]);
			}

		/// <summary>
		/// The CAD object of a handle, of any type
		/// </summary>
		internal CADImport.CADEntity ObjByHandle(long handle)
			{
			return ObjByHandle(handle, null);
			}

		/// <summary>
		/// The CAD object of a handle, when it is of the type asked for (any type for null)
		/// </summary>
		internal CADImport.CADEntity ObjByHandle(long handle, Type type)
			{
			// objects has int keys, so the handle is cast; a long key would never match a boxed
			// int. An unknown handle gives null.
			DWGObject obj = (DWGObject)objects[(int)handle];
			if (obj == null || (type != null && !type.IsInstanceOfType(obj.Entity)))
				return null;
			return obj.Entity;
			}

		#endregion
		}
	}
