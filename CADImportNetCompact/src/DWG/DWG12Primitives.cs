/*
 * Reads the body of each entity kind into its CAD object and, for some kinds, decides where that
 * object belongs. Each class reads its fields in a fixed order from the shared stream. Optional
 * fields are gated by bits of Opts, and they must be consumed even when their value is thrown
 * away. The block, end-block, polyline, vertex, attribute and sequence-end classes override
 * GetOwner to steer nesting through the reader's lastBlock and lastEntity. Through Delay or Loads,
 * a block or polyline is loaded only after its members.
 */
using System;
using CADImport;

namespace DWG
{
	/// <summary>
	/// Summary description for DWG12_Geometry.
	/// </summary>
	/// 

	// Circle
	internal class DWG12Circle: DWG12Object
	{
		public override void ReadData()
		{
			CADCircle aCircle	= (CADCircle)Entity;

			// The center is 2D; its Z comes from the elevation read in the record header.
			aCircle.Point  = ReadPoint(false);
			aCircle.Radius = Reader.ReadDouble();
			if ((Opts & 0x1) != 0)
			{
				aCircle.Pen.Extrusion = ReadPoint(true);
			}
		}
	}

	// Text
	internal class DWG12Text : DWG12Object
	{
		public override void ReadData()
		{
			CADText	aText = (CADText)Entity;
			
			aText.Point		= ReadPoint(false);
			aText.height	= Reader.ReadDouble();
			// The string is length-prefixed, and bytes 0xC0 to 0xFF get the same shift as table
			// names.
			aText.Text		= ReadString();

			if ((Opts & 0x1) != 0)
			{
				// Angles are stored in radians and kept in degrees.
				aText.rotation		= (float)Reader.ReadAngle();
			}

			if ((Opts & 0x2) != 0)
			{
				aText.scale			= (float)Reader.ReadDouble();
			}

			if ((Opts & 0x4) != 0)
			{
				aText.obliqueAngle	= (float)Reader.ReadAngle();
			}
			
			// The bytes under bits 0x08 and 0x10 are read only to stay aligned with the fields
			// after them.
			if ((Opts & 0x8) != 0)
			{
				Reader.fStream.ReadByte();
			}
			
			if ((Opts & 0x10) != 0)
			{
				Reader.fStream.ReadByte();
			}
			
			if ((Opts & 0x20) != 0)
			{
				aText.HAlign	= (byte)Reader.fStream.ReadByte();
			}

			if ((Opts & 0x40) != 0)
			{
				// The second alignment point is 2D like the first.
				aText.point1		= ReadPoint(false);
			}

			if ((Opts & 0x100) != 0)
			{
				aText.vAlign	= (byte)Reader.fStream.ReadByte();
			}
		}
	}

	// Arc
	internal class DWG12Arc: DWG12Object
	{
		public override void ReadData()
		{
			CADArc	aArc 			= (CADArc)Entity;

			aArc.Point				= ReadPoint(false);
			aArc.Radius				= Reader.ReadDouble();
			// ReadAngle converts both angles to degrees.
			aArc.StartAngle			= Reader.ReadAngle();
			aArc.EndAngle			= Reader.ReadAngle();
			if ((Opts & 0x01) != 0)
			{
				aArc.Pen.Extrusion	= ReadPoint(true);
			}
		}
	}

	// Solid
	internal class DWG12Solid: DWG12Object
	{
		public override void ReadData()
		{
			CADSolid	aSolid	= (CADSolid)Entity;

			// All four corners are 2D and share the header elevation.
			aSolid.Point		= ReadPoint(false);
			aSolid.Point1		= ReadPoint(false);
			aSolid.Point2		= ReadPoint(false);
			aSolid.Point3		= ReadPoint(false);

			if ((Opts & 0x01) != 0)
			{
				aSolid.Extrusion	= ReadPoint(true);
			}
		}
	}

	// Block
	internal class DWG12Block : DWG12Object
	{
		/// <summary>
		/// Delay keeps the block from being loaded until its END BLOCK record. Setting lastBlock
		/// makes later entities, through the base GetOwner, go into this block.
		/// </summary>
		public override CADEntity GetOwner()
		{
			Delay = true;
			CADEntity aResult = Reader.Converter.GetSection(ConvSection.Blocks);
			Reader.lastBlock = Entity;
			return aResult;
		}

		public override void ReadData()
		{
			string			path;
			CADBlock		aBlock	= (CADBlock)Entity;
		
			aBlock.Offset			= ReadPoint(false);
			// The name is taken by position from the block table, not from the record. ReadData
			// runs before the block is added, so the section count does not include it yet.
			aBlock.Name				= Reader.NextBlockName();

			// Only bit 0x04 without bit 0x02 reads a path: Opts 0x04 takes this branch, while 0x06
			// reads an xref path below. If the current name does not start with the path string,
			// the path replaces it.
			if ((Opts & 6)			== 0x4)
			{
				path				= ReadString();
				if (aBlock.Name.IndexOf(path) != 0)
				{
					aBlock.Name		= path;
				}
				return;
			}
			if ((Opts & 0x2) != 0)
			{
				aBlock.XrefPath		= ReadString();
				// Flag bit 0x04 is set together with the xref path.
				aBlock.Flags		|= 0x04;
			}
		}
	}

	// EndBlock
	internal class DWG12EndBlk : DWG12Object
	{
		public override CADEntity GetOwner()
		{
			// Loads the pending block, and returning null discards this marker record; lastBlock
			// stays set until ReadObjects clears it.
			if (Reader.lastBlock != null)
			{
				Reader.Converter.Loads(Reader.lastBlock);
			}
			return null;
		}
	}

	// Insert
	internal class DWG12Insert : DWG12Object
	{
		public override void ReadData()
		{
			CADInsert aInsert = (CADInsert)Entity;

			// Any axis that Opts does not supply keeps a scale of 1.
			DPoint scale = new DPoint(1, 1, 1);
		
			// The block index is the first body field, so it is read before the insertion point.
			Reader.FindBlock(aInsert);
			aInsert.resolveConverter = Reader.Converter;

			aInsert.Point	= ReadPoint(false);
			if ((Opts & 0x01) != 0)
			{
				scale.X		= Reader.ReadDouble();
			}
			if ((Opts & 0x02) != 0)
			{
				scale.Y		= Reader.ReadDouble();
			}
			if ((Opts & 0x04) != 0)
			{
				aInsert.Angle	= (float)Reader.ReadAngle();
			}

			if ((Opts & 0x08) != 0)
			{
				scale.Z		= Reader.ReadDouble();
			}

			if ((Opts & 0x100) != 0)
			{
				aInsert.Extrusion	= ReadPoint(true);
			}
			
			// The scale is assigned once, after every optional component has been read.
			aInsert.Scale = scale;
		}
	}

	// Attdef
	internal class DWG12Attdef : DWG12Object
	{
		public override void ReadData()
		{
			CADAttdef aAttdef	= (CADAttdef)Entity;

			aAttdef.Point		= ReadPoint(false);
			aAttdef.height		= Reader.ReadDouble();
			aAttdef.Text		= ReadString();

			// Attribute definitions carry one more string after the text, which is read and
			// dropped; attributes share this method but do not have it.
			if(!(this is DWG12Attrib))
			{
				ReadString();
			}
			
			aAttdef.Tag			= ReadString();
			// An unconditional byte follows the tag and is skipped; the other unnamed fields below
			// are skipped the same way to keep the stream aligned.
			Reader.fStream.ReadByte();
			if ((Opts & 0x1) != 0)
			{
				Reader.fStream.ReadByte();
			}
			
			if ((Opts & 0x2) != 0)
			{
				aAttdef.rotation= (float)Reader.ReadAngle();
			}
			if ((Opts & 0x4) != 0)
			{
				aAttdef.scale	= (float)Reader.ReadDouble();
			}
			if ((Opts & 0x8) != 0)
			{
				Reader.ReadDouble();
			}
			if ((Opts & 0x10) != 0)
			{
				Reader.fStream.ReadByte();
			}
			if ((Opts & 0x20) != 0)
			{
				Reader.fStream.ReadByte();
			}
			if ((Opts & 0x40) != 0)
			{
				aAttdef.HAlign	= (byte)Reader.fStream.ReadByte();
			}
			if ((Opts & 0x80) != 0)
			{
				aAttdef.point1		= ReadPoint(false);
			}
		}
	}

	// Attrib
	internal class DWG12Attrib: DWG12Attdef
	{
		public override CADEntity GetOwner()
		{
			// A null owner makes ReadEntities drop the attribute, and unlike the base GetOwner
			// this does not change lastEntity.
			return null;
		}
	}

	// End of sequence
	internal class DWG12Seqend : DWG12Object
	{
		public override CADEntity GetOwner()
		{
			// Only an exact CADPolyLine, held back by its Delay, is loaded here; returning null
			// discards the SEQEND record itself.
			if (Reader.lastEntity.GetType() == typeof(CADPolyLine))
			{
				Reader.Converter.Loads(Reader.lastEntity);
			}
			return null;
		}
	}

	// PLine
	internal class DWG12PLine : DWG12Object
	{
		public override void ReadData()
		{
			Delay = true;	//handle in END.SEQUENCE.
			CADPolyLine aLine = (CADPolyLine)Entity;

			if ((Opts & 1) != 0)
			{
				// Bit 0x01 of the stored flags marks the polyline closed.
				aLine.Flags = Reader.fStream.ReadByte();
				aLine.Closed = (aLine.Flags & 1) != 0;
			}
			if ((Opts & 2) != 0)
			{
				// Two doubles are read and discarded.
				Reader.ReadDouble();
			}
			if ((Opts & 4) != 0) 
			{
				Reader.ReadDouble();
			}
			if ((Opts & 8) != 0)
			{
				aLine.Pen.Extrusion = ReadPoint(true);
			}

			// The following takes precedence
			if ((Opts & 0x10) != 0)
			{
				aLine.MeshM = Reader.ReadUShort(Reader.fStream);
			}
			if ((Opts & 0x20) != 0)
			{
				aLine.MeshN = Reader.ReadUShort(Reader.fStream);
			}
			if ((Opts & 0x40) != 0) 
			{
				aLine.MeshM = Reader.ReadUShort(Reader.fStream);
				aLine.MeshN = Reader.ReadUShort(Reader.fStream);
			}
		}
	}

	// Vertex
	internal class DWG12Vertex : DWG12Object
	{
		public override CADEntity GetOwner()
		{
			// A vertex attaches to lastEntity only if it is a polyline. This override does not
			// update lastEntity, so the polyline stays current across all its vertices.
			CADEntity aResult = Reader.lastEntity;
			if (!(aResult is CADPolyLine)) aResult = null;
			return aResult;
		}

		public override void ReadData()
		{
			CADVertex aPoint = (CADVertex)Entity;
			// Bit 0x20 means no coordinate is stored, so the point is left unset.
			if ((Opts & 0x20) == 0) 
			{
				aPoint.Point = ReadPoint(false);
			}
			if ((Opts & 0x1) != 0)
			{
				aPoint.StartWidth	= (float)Reader.ReadDouble();
			}
			if ((Opts & 0x2) != 0) 
			{
				aPoint.EndWidth		= (float)Reader.ReadDouble();
			}
			if ((Opts & 0x4) != 0) 
			{
				aPoint.Bulge	 = Reader.ReadDouble();
			}
			if ((Opts & 0x8) != 0) 
			{
				aPoint.Flags = (byte)Reader.fStream.ReadByte();
			}
			// Face indices are read only when the flags equal 128 exactly; 0xC0, for example,
			// skips them.
			if (aPoint.Flags == 128)
			{
				aPoint.PolyFaceVertexIndex1			= (short)Reader.ReadUShort(Reader.fStream);
				aPoint.PolyFaceVertexIndex2			= (short)Reader.ReadUShort(Reader.fStream);
				aPoint.PolyFaceVertexIndex3			= (short)Reader.ReadUShort(Reader.fStream);
				if ((Opts & 0x100) != 0)
				{
					aPoint.PolyFaceVertexIndex4		= (short)Reader.ReadUShort(Reader.fStream);
				}
			}

			// Either of the top two flag bits clears both widths, including any width read above.
			if ((aPoint.Flags & 0xc0) != 0)
			{
				aPoint.StartWidth = 0;
				aPoint.EndWidth = 0;
			}
		}
	}

	// Face
	internal class DWG12Face : DWG12Object
	{
		public override void ReadData()
		{
			// Old files always store 2D corners that use the header elevation.
			if (Reader.OldVersion())
			{
				Flag		|= 0x4;
			}

			CAD3dFace aFace	= (CAD3dFace)Entity;
			aFace.Point		= ReadPoint((Flag & 0x04) == 0);
			aFace.Point1	= ReadPoint((Flag & 0x04) == 0);
			aFace.Point2	= ReadPoint((Flag & 0x04) == 0);
			aFace.Point3	= ReadPoint((Flag & 0x04) == 0);
		}
	}

	// Dim
	internal class DWG12Dim : DWG12Object
	{
		public override void ReadData()
		{
			CADDimension aDim = (CADDimension)Entity;

			// The block index is read first, as for inserts.
			Reader.FindBlock(aDim);
			
			// Both points are read and dropped; the first is 3D only from ACR12 on.
			ReadPoint(Reader.Version >= DWGVersion.ACR12);	//Point after block
			ReadPoint(false);
			if ((Opts & 0x1) != 0)
			{
				aDim.Point	= ReadPoint(false);
			}

			// Clearing bit 0x01 in old files means Opts 0x03 becomes 0x02, so the flag byte below
			// is still read.
			if (Reader.OldVersion()) Opts &= 0xfffe;
			if ((Opts & 0x3) == 0x2)
			{
				aDim.Flags = (byte)Reader.fStream.ReadByte();
			}
			if ((Opts & 0x4) != 0)
			{
				ReadString();
			}
			
			// The fields under bits 0x08 to 0x800 are read only to advance the stream.
			if ((Opts & 0x8) != 0)
			{
				ReadPoint(true);
			}
			if ((Opts & 0x10) != 0)
			{
				ReadPoint(true);
			}
			if ((Opts & 0x20) != 0)
			{
				ReadPoint(true);
			}
			if ((Opts & 0x40) != 0)
			{
				ReadPoint(true);
			}
			
			if ((Opts & 0x80) != 0)
			{
				Reader.ReadDouble();
			}
			if ((Opts & 0x100) != 0)
			{
				Reader.ReadDouble();
			}
			if ((Opts & 0x200) != 0)
			{
				Reader.ReadDouble();
			}
			if ((Opts & 0x400) != 0)
			{
				Reader.ReadDouble();
			}
			if ((Opts & 0x800) != 0)
			{
				Reader.ReadDouble();
			}
			if ((Opts & 0x4000) != 0)
			{
				aDim.Extrusion		= ReadPoint(true);
			}
		}
	}
}
