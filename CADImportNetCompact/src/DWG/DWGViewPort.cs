/*
 * Reads a paper-space viewport entity into a CADViewPort. ReadEntityData takes the paper-space
 * size and, from R13 on, the model view, clip planes and the frozen-layer count. ReadData then
 * reads the frozen-layer handles and the clipping-boundary handle. ReadEED can add frozen layers
 * and override the view from tagged extended data. References resolves the clipping-boundary
 * handle into a boundary object.
 */
using System;
using CADImport;

namespace DWG
{
	/// <summary>
	/// Класс, описывающий объект dwg-файла AcDbVPort
	/// </summary>
	public class DWGViewPort : DWGEntity
	{
		/// <summary>
		/// Counts code-10 and code-40 records seen in extended data. Each CADViewPort field is
		/// chosen by the ordinal of its record. The counters start at 0 for each instance and only
		/// increase.
		/// </summary>
		protected int count_10;
		protected int count_40;
		/// <summary>
		/// Holds the handle read in pre-R13 files in place of the R13 handle list.
		/// </summary>
		protected int entityHeaderHandle;
		/// <summary>
		/// Set by ReadEntityData. It must have run before the R13 handle loop in ReadData;
		/// otherwise the count is 0 and no frozen-layer handles are read.
		/// </summary>
		protected int frozenLayerCount;

		internal override void ReadData(DWGReader reader)
		{
			byte by = 0;
			CADViewPort vp = (CADViewPort)Entity;

			base.ReadData(reader);
			if (Version >= DWGVersion.R13)
			{
				// One handle is read per frozen layer, and all of them come before the
				// clipping-boundary handle.
				if (frozenLayerCount != 0)
				{
					for (int i = 0; i < frozenLayerCount; i++)
						vp.FrozenLayers.Add(reader.ReadHandle(reader.Pointer, ref by, Handle));
				}
				vp.ClippingBoundaryHandle = reader.ReadHandle(reader.Pointer, ref by, Handle);
				// Three more handles are read only to advance past them.
				reader.ReadHandle(reader.Pointer, ref by, Handle);
				reader.ReadHandle(reader.Pointer, ref by, Handle);
				reader.ReadHandle(reader.Pointer, ref by, Handle);
			}
			else
				entityHeaderHandle = reader.ReadHandle(reader.Pointer, ref by, Handle);
		}

		/// <summary>
		/// Maps each successive code-40 real by its position. The 1st becomes the view twist in
		/// degrees and the 2nd the model-space height. The 3rd and 4th shift the viewport by that
		/// amount along X and then Y. From the 5th onward the value is read and dropped.
		/// </summary>
		internal void NextReal(DWGReader reader, CADViewPort vPort)
		{
			double d = reader.ReadRD(reader.Pointer);

			count_40++;
			switch (count_40)
			{
				case 1:
					vPort.ViewTwistAngle = (float)(d * 180 / Math.PI);
					break;
				case 2:
					vPort.MSpaceHeight = (float)d;
					break;
				case 3:
					vPort.Offset(new DPoint(d, 0, 0));
					break;
				case 4:
					vPort.Offset(new DPoint(0, d, 0));
					break;
			}
		}

		/// <summary>
		/// The first code-10 record becomes ViewTarget and the second ViewDirection. Any later one
		/// is not read at all, so only the code byte is consumed.
		/// </summary>
		private void Next3Reals(DWGReader reader, CADViewPort vPort)
		{
			count_10++;
			switch (count_10)
			{
				case 1:
					vPort.ViewTarget = reader.Read3RD(reader.Pointer);
					break;
				case 2:
					vPort.ViewDirection = reader.Read3RD(reader.Pointer);
					break;
			}
		}

		/// <summary>
		/// Shifts eight raw bytes into an int, most significant first. Only the last four bytes
		/// remain in the result. For example, 00 00 00 00 00 00 01 2A gives 298.
		/// </summary>
		private int Read8BytesHandle(DWGReader reader)
		{
			int iHandle = 0;

			for (int i = 0; i < 8; i++)
				iHandle = (iHandle << 8) + reader.ReadRC(reader.Pointer);
			return iHandle;
		}

		internal override void ReadEED(DWGReader reader, long pEnd)
		{
			int len = 0;
			CADViewPort vp = (CADViewPort)Entity;

			// Codes not listed consume only the code byte. Listed codes either skip a payload
			// measured in bits or pass the data to the helpers.
			while (reader.Pointer < pEnd)
			{
				byte by = reader.ReadRC(reader.Pointer);
				switch (by)
				{
					case 0:
						// The length byte is converted to bits, and 16 more bits are skipped with
						// it.
						len = (reader.ReadRC(reader.Pointer) << 3) + 16;
						reader.Pointer += len;
						break;
					case 2:
						reader.Pointer += 8;
						break;
					case 3:
						vp.FrozenLayers.Add(Read8BytesHandle(reader));
						break;
					case 4:
						len = reader.ReadRC(reader.Pointer) << 3;
						reader.Pointer += len;
						break;
					case 5:
						// This replaces the object's own Handle with the value from the extended
						// data.
						Handle = Read8BytesHandle(reader);
						break;
					case 10:
						Next3Reals(reader, vp);
						break;
					case 11:
						reader.Pointer += 24 * 8;
						break;
					case 12:
						reader.Pointer += 24 * 8;
						break;
					case 13:
						reader.Pointer += 24 * 8;
						break;
					case 40:
						NextReal(reader, vp);
						break;
					case 41:
						reader.Pointer += 8 * 8;
						break;
					case 42:
						reader.Pointer += 8 * 8;
						break;
					case 70:
						reader.Pointer += 8 * 2;
						break;
					case 71:
						reader.Pointer += 32;
						break;
				}
			}
		}

		internal override void ReadEntityData(DWGReader reader)
		{
			CADViewPort vp = (CADViewPort)Entity;

			// The paper-space center and size are read in every version. The model-view block
			// below exists only from R13 on.
			vp.PSpaceCenter = reader.Read3D(reader.Pointer);
			vp.PSpaceWidth = (float)reader.ReadBD(reader.Pointer);
			vp.PSpaceHeight = (float)reader.ReadBD(reader.Pointer);
			if (Version >= DWGVersion.R13)
			{
				vp.ViewTarget = reader.Read3D(reader.Pointer);
				vp.ViewDirection = reader.Read3D(reader.Pointer);
				// The twist is stored in degrees, converted from radians.
				vp.ViewTwistAngle = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI);
				vp.MSpaceHeight = (float)reader.ReadBD(reader.Pointer);
				reader.ReadBD(reader.Pointer);                               //Lens length,not used
				vp.FrontClipPlane = (float)reader.ReadBD(reader.Pointer);
				vp.BackClipPlane = (float)reader.ReadBD(reader.Pointer);
				reader.ReadBD(reader.Pointer);                               //View height,not used
				vp.MSpaceCenter = reader.Read2RD(reader.Pointer);
				reader.Read2RD(reader.Pointer);                              //Unused snap
				reader.Read2RD(reader.Pointer);                              //Unused grid
				reader.Read2RD(reader.Pointer);                              //Unused
				reader.ReadBS(reader.Pointer);                               //UCSiconAt
				// Stored for ReadData, which reads exactly this many frozen-layer handles.
				frozenLayerCount = (int)reader.ReadBL(reader.Pointer);       //FrozenLayerCount
				vp.Flags = (int)reader.ReadBL(reader.Pointer);               //Status flags(not used yet)
				reader.ReadText(reader.Pointer);                             //Named UCS name,not used yet
				reader.ReadRC(reader.Pointer);                               //Base UCS Handle code
				reader.ReadBB(reader.Pointer);                               //IsUCSOrthographic
				reader.Read3D(reader.Pointer);                               //UCSOrigin/ Elevation, ViewType, UCSVisual origin
				reader.Read3D(reader.Pointer);                               //UCSXAxis
				reader.Read3D(reader.Pointer);                               //UCSYAxis
				reader.ReadBD(reader.Pointer);                               //UCS is orthographic top.Front. Etc.
				reader.ReadBS(reader.Pointer);                               //Initial orthographic UCS type
				// R14 adds one trailing bit-pair field. It is read only to keep the stream in
				// step.
				if (Version >= DWGVersion.R14)
					reader.ReadBB(reader.Pointer);                       //Has base UCS
			}
		}

		internal override void References(DWGReader reader)
		{
			((CADViewPort)Entity).SetBoundary(reader.ObjByHandle(((CADViewPort)Entity).ClippingBoundaryHandle));
			// The boundary is set first, using the handle that ReadData stored, and the base
			// references are resolved after it.
			base.References(reader);
		}
	}
}
