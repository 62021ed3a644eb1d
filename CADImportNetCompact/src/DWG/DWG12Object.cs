using System;
using System.Text;
using CADImport;

namespace DWG
{
	/// <summary>
	/// Summary description for DWG12Entity.
	/// </summary>
	internal class DWG12Object
	{
		// Object
		private CADEntity		entity;

		// Reader
		private DWG12Reader		reader;

		//z coordinate
		private double			z;

		//options
		private ushort			opts;

		//flag
		private byte			flag;

		//delay start
		private bool			delay;

		// Returns/sets the object
		public CADEntity Entity
		{
			get
			{
				return entity;
			}
			set
			{
				entity	= value;
			}
		}

		// Returns/sets the DWG reader
		public DWG12Reader Reader
		{
			get
			{
				return reader;
			}
			set
			{
				reader	= value;
			}
		}

		// Returns/sets the z coordinate
		public double Z
		{
			get
			{
				return z;
			}
			set
			{
				z		= value;
			}
		}

		// Returns/sets the options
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

		// Returns/sets the delay state
		public bool Delay
		{
			get
			{
				return delay;
			}
			set
			{
				delay	= value;
			}
		}

		// Read a 2D or 3D point
		protected DPoint ReadPoint(bool hasZ)
		{
			// When hasZ is false only X and Y are stored, and Z comes from the elevation the
			// reader put in Z (0 unless the entity header carried one).
			double[] a = new double[3];

			a[0] = Reader.ReadDouble();
			a[1] = Reader.ReadDouble();
			if (hasZ)
			{
				a[2] = Reader.ReadDouble();
			}
			else
			{
				a[2] = Z;
			}
			return new DPoint(a[0], a[1], a[2]);
		}

		// Read a string
		protected string ReadString()
		{
			byte c;
			StringBuilder str = new StringBuilder();

			// The length is a 16-bit little-endian byte count. Bytes 0xC0 to 0xFF are shifted by
			// 0x350, so 0xC0 becomes U+0410; the rest map one to one.
			str.Length = Reader.ReadUShort(Reader.fStream);
			for (int i = 0; i < str.Length; i++)
			{
				c = (byte)Reader.fStream.ReadByte();
				if (c >= 0xc0 && c <= 0xff)
				{
					str[i] = (char)(c + 0x0350);
				}
				else
				{
					str[i] = (char)c;
				}
			}
			return str.ToString();
		}

		// Returns the owner object
		public virtual CADEntity GetOwner()
		{
			// Records this entity as lastEntity so a following seqend can find it. Entities go
			// into the open block, or into the Entities section when no block is open.
			Reader.lastEntity = Entity;
			CADEntity aResult = Reader.lastBlock;
			if (aResult == null)
			{
				aResult		= Reader.Converter.GetSection(ConvSection.Entities);
			}

			return aResult;
		}

		// Read object data
		public virtual void ReadData()
		{
		}

		// Read a xData section
		public virtual void ReadXData()
		{
			// Skips the xdata by its 16-bit length without reading its contents.
			int n			= Reader.ReadUShort(Reader.fStream);
			Reader.fStream.Position += n;
		}
	}
}
