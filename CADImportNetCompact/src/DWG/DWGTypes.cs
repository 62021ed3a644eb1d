/*
 * Holds the small record types the DWG reader works with and DWGObject, the base for objects read
 * from the file. DWGObject carries the target CADEntity, its handle, version and counters.
 * Subclasses override GetOwner, ReadData and References, which here do nothing or return a new
 * CADEntity. DWGClass maps a class name to a numeric code.
 */
using System;
using System.Collections;

namespace DWG
	{
	/// <summary>
	/// Groups a record id, a seeker value and a size; the constructor sets all three and the
	/// properties can change them later.
	/// </summary>
	internal struct SectionLocatorRecord
		{
		public SectionLocatorRecord(int id, int seeker, long size)
			{
			recordID = id;
			this.seeker = seeker;
			this.size = size;
			}

		private int recordID;
		public int RecordID
			{
			get
				{
				return recordID;
				}
			set
				{
				recordID = value;
				}
			}

		private int seeker;
		public int Seeker
			{
			get
				{
				return seeker;
				}
			set
				{
				seeker = value;
				}
			}

		private long size;
		public long Size
			{
			get
				{
				return size;
				}
			set
				{
				size = value;
				}
			}
		}

	/// <summary>
	/// Pairs two bytes as a 16-bit value; the first constructor argument is the high byte.
	/// </summary>
	internal struct WordMS
		{
		public WordMS(byte first, byte second)
			{
			msb = first;
			lsb = second;
			}

		private byte msb;
		public byte MSB
			{
			get
				{
				return msb;
				}
			set
				{
				msb = value;
				}
			}

		private byte lsb;
		public byte LSB
			{
			get
				{
				return lsb;
				}
			set
				{
				lsb = value;
				}
			}

		/// <summary>
		/// Example: msb 0x01 and lsb 0x02 give 0x0102, which is 258.
		/// </summary>
		public long TransferToLong()
			{
			return ((long)msb << 8) + lsb;
			}
		}

	public class DWGObject
		{
		private CADImport.CADEntity entity;

		public CADImport.CADEntity Entity
			{
			get
				{
				return entity;
				}
			set
				{
				entity = value;
				}
			}

		private int handle;
		public int Handle
			{
			get
				{
				return handle;
				}
			set
				{
				handle = value;
				}
			}

		private int subEnts;
		/// <summary>
		/// Set from the stream by DWGBlock and DWGInsert for V2004 and later files.
		/// </summary>
		public int SubEnts
			{
			get
				{
				return subEnts;
				}
			set
				{
				subEnts = value;
				}
			}

		private int srcStart;
		public int SrcStart
			{
			get
				{
				return srcStart;
				}
			set
				{
				srcStart = value;
				}
			}

		private int srcEnd;
		public int SrcEnd
			{
			get
				{
				return srcEnd;
				}
			set
				{
				srcEnd = value;
				}
			}

		public ArrayList children;

		private DWGVersion version;
		public DWGVersion Version
			{
			get
				{
				return version;
				}
			set
				{
				version = value;
				}
			}

		/// <summary>
		/// The base returns a new unattached CADEntity; subclasses return a converter section or
		/// the object resolved from the owner handle.
		/// </summary>
		internal virtual CADImport.CADEntity GetOwner(DWGReader reader)
			{
			return new CADImport.CADEntity();
			}

		internal virtual void ReadData(DWGReader reader)
			{
			}

		internal virtual void References(DWGReader reader)
			{
			}

		/// <summary>
		/// reactors is a handle count for V2004 and later; older versions ignore it and read
		/// handles until one with code 3.
		/// </summary>
		internal void SkipHandles(DWGReader reader, int reactors)
			{
			byte Code = 0;

			if (this.Version >= DWGVersion.V2004)
				{
				for (int i = 0; i < reactors; i++)
					reader.ReadHandle(reader.Pointer, ref Code, this.Handle);
				}
			else
				{
				do
					{
					reader.ReadHandle(reader.Pointer, ref Code, handle);
					} while (Code != 3);//continue until EOB
				}
			}

		}

	internal class DWGClass
		{
		private int classNumber;
		private string name;
		private string[] names = { "LWPOLYLINE", "HATCH", "LAYOUT", "IMAGE", "IMAGEDEF",
									"SORTENTSTABLE", "OLE2FRAME"};
		/// <summary>
		/// codes has one entry more than names, and its last value 0 is returned for unknown names.
		/// </summary>
		private int[] codes = { 77, 78, 82, 54, 55, 58, 74, 0};

		public DWGClass(int id, string name)
			{
			classNumber = id;
			this.name = name;
			}

		/// <summary>
		/// Example: HATCH is at index 1, so the result is 78; a name not in the list, including a
		/// lower-case one since IndexOf compares exactly, returns 0.
		/// </summary>
		public int GetCode()
			{
			IList list = names;
			int i = list.IndexOf(name);
			if (i >= 0)
				return codes[i];
			else
				return codes[7];
			}

		public string Name
			{
			get
				{
				return name;
				}
			}

		public int ClassNumber
			{
			get
				{
				return classNumber;
				}
			}
		}
	}
