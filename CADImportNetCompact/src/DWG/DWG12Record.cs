using System;
using CADImport;

namespace DWG
{
	/// <summary>
	/// Summary description for DwgRecords.
	/// </summary>
	/// 
	
	// DWG Header
	internal class DWG12Header
	{
		/// <summary>
		/// The four DWG12Table fields are structs, so they exist with zero Size, Nr and Start until
		/// set, and need no null check.
		/// </summary>
		private int		entities;	//number of first entity
		private int		entEnd;		//number of first byte after end
		private int		blocks;	
		private int		unused1;
		private int		unused2;
		private int		blockEnd;
		
		// Block record
		internal DWG12Table		blockRecs;	

		// Layer record
		internal DWG12Table		layers;

		// Style record
		internal DWG12Table		styles;

		// Linetype record
		internal DWG12Table		lTypes;

		// Returns/sets the number of first entity
		public int Entities
		{
			get
			{
				return entities;
			}
			set
			{
				entities	= value;
			}
		}

		// Returns/sets the number of the first byte after end entity
		public int EntEnd
		{
			get
			{
				return entEnd;
			}
			set
			{
				entEnd		= value;
			}
		}

		// Returns/sets the number of first block
		public int Blocks
		{
			get
			{
				return blocks;
			}
			set
			{
				blocks		= value;
			}
		}

		// Returns/sets the unused 1
		public int Unused1
		{
			get
			{
				return unused1;
			}
			set
			{
				unused1		= value;
			}
		}

		// Returns/sets the unused 2
		public int Unused2
		{
			get
			{
				return unused2;
			}
			set
			{
				unused2		= value;
			}
		}

		// Returns/sets the number of first byte after end block
		public int BlockEnd
		{
			get
			{
				return blockEnd;
			}
			set
			{
				blockEnd	= value;
			}
		}	
	}

	// Table Header
	internal struct DWG12Table
	{
		/// <summary>
		/// DWG12Table is a value type: assigning it copies all three fields, so edits to a copy
		/// never reach the header's table field.
		/// </summary>
		private ushort size;	//size of each entry
		private int nr;			//number of entries
		private int start;		// starting position

		// Returns/sets the size
		public ushort Size
		{
			get
			{
				return size;
			}
			set
			{
				size		= value;
			}
		}

		// Returns/sets the count
		public int Nr
		{
			get
			{
				return nr;
			}
			set
			{
				nr			= value;
			}
		}

		// Returns/sets the starting position
		public int Start
		{
			get
			{
				return start;
			}
			set
			{
				start		= value;
			}
		}
	};

	// Block Header
	internal struct BlockRecord
	{
		/// <summary>
		/// As a struct, a default BlockRecord has Flag 0 and Name null until assigned.
		/// </summary>
		private byte			flag;
		private string			name;
		
		// Returns/sets the flag
		public byte Flag
		{
			get
			{
				return flag;
			}
			set
			{
				flag		= value;
			}
		}

		// Returns/sets the name
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name		= value;
			}
		}
	}

	// VPort
	internal class VPortRecord
	{
		/// <summary>
		/// Every VPortRecord gets its own ten-element values array; that size is fixed here and not
		/// tied to any count field.
		/// </summary>
		private byte			flag;
		private string			name;
		
		// VPort used
		private ushort			used;

		// Values
		internal	double[]		values = new double[10];
		
		// Returns/sets the flag
		public byte Flag
		{
			get
			{
				return flag;
			}
			set
			{
				flag		= value;
			}
		}

		// Returns/sets the name
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name		= value;
			}
		}

		// Returns/sets the Used
		public ushort Used
		{
			get
			{
				return used;
			}
			set
			{
				used		= value;
			}
		}
	};

	// Entity header
	internal struct EntRecord
	{
		/// <summary>
		/// Length is a ushort, so one entity entry can be recorded as at most 65535 bytes.
		/// </summary>
		private byte kind;		//kind of object
		private byte flag;		//entity's flag 
		private ushort length;	//the length of its entry in the entity section
		private ushort layer;	//layer number
		private ushort opts;	//options flag

		// Returns/sets the kind
		public byte Kind
		{
			get
			{
				return kind;
			}
			set
			{
				kind	= value;
			}
		}

		// Returns/sets the flag
		public byte Flag
		{
			get
			{
				return flag;
			}
			set
			{
				flag	= value;
			}
		}

		// Returns/sets the length
		public ushort Length
		{
			get
			{
				return length;
			}
			set
			{
				length	= value;
			}
		}

		// Returns/sets the layer
		public ushort Layer
		{
			get
			{
				return layer;
			}
			set
			{
				layer	= value;
			}
		}

		// Returns/sets the opts
		public ushort Opts
		{
			get
			{
				return opts;
			}
			set
			{
				opts	= value;
			}
		}

	};

	// Line Type record
	internal class LTypeRecord
	{
		private byte flag;		//flag
		private string name;	//name of line type

		internal byte[] unused; //unused chars
		private byte count;		//number of ticks	
		internal double[] ticks;//ticks	

		// Initialization
		public LTypeRecord()
		{
			// The buffers are sized once here, with 51 unused bytes and 13 ticks. Count is a
			// separate byte and is not checked against the length of ticks.
			unused	= new byte[51];		// unused chars
			ticks	= new double[13];	// ticks
		}

		// Returns/sets the flag
		public byte Flag
		{
			get
			{
				return flag;
			}
			set
			{
				flag	= value;
			}
		}

		// Returns/sets the name
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name	= value;
			}
		}

		// Returns/sets the count
		public byte Count
		{
			get
			{
				return count;
			}
			set
			{
				count	= value;
			}
		}
	};

	// Layer record
	internal class LayerRecord
	{
		private byte flag;		//flag
		private string name;	//layer name
		
		private ushort used;	//layer used
		/// <summary>
		/// Color and Style are signed, unlike Used, so negative values are kept as they are.
		/// </summary>
		private short color;	//layer color
		private short style;	//layer style
	
		// Returns/sets the flag
		public byte Flag
		{
			get
			{
				return flag;
			}
			set
			{
				flag	= value;
			}
		}

		// Returns/sets the name
		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name	= value;
			}
		}

		// Returns/sets the used value
		public ushort Used
		{
			get
			{
				return used;
			}
			set
			{
				used	= value;
			}
		}

		// Returns/sets the color
		public short Color
		{
			get
			{
				return color;
			}
			set
			{
				color	= value;
			}
		}

		// Returns/sets the style
		public short Style
		{
			get
			{
				return style;
			}
			set
			{
				style	= value;
			}
		}
	}
}
