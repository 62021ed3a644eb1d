/*
 * Turns the group-code values read from a DXF stream into CAD objects: text, attribute
 * definitions, image definitions and images, multiline text, viewports, text styles, layouts,
 * hatches and ACIS bodies. For each entity the reader calls ReadProperty once per group code and
 * Commit once at the end. ReadProperty either handles a code itself or passes it to the base
 * class, which fills the shared points, floats, ints and texts arrays. Commit calls base.Commit
 * and then copies those array slots into the typed object held in ent. Viewports and hatches
 * depend on code order, because their values are placed by arrival count or attached to the most
 * recently created boundary edge.
 */
using System;
using System.Drawing;
using System.Collections;
using CADImport;
namespace DXF
{
	/// <summary> Represents a text string entity.  
	/// </summary>

	public class DXFText : DXFEntity
	{
		public DXFText()
		{
			// All coordinates of the second alignment point start as CADConst.Illegal, so a file
			// without that point commits Point1 with this marker rather than the origin.
			points[1] = new DPoint(CADConst.Illegal, CADConst.Illegal, CADConst.Illegal);
			// Defaults to 1.0, so text whose file gives no value in this slot is committed with
			// scale 1.
			floats[1] = 1.0;
		}

		override internal void Commit(DXFReader reader)
		{
			base.Commit(reader);

			// The cast requires that ent was created as a CADText; any other type throws
			// InvalidCastException here.
			CADText t = (CADText)ent;

			t.Text = texts[1];
			t.Style = reader.conv.StyleByName(texts[7]);
			t.Point = points[0];
			t.Point1 = points[1];
			t.Extrusion = extrusion;
			t.Height = floats[0];
			t.scale = (float)floats[1];
			t.Rotation = (float)floats[10];
			t.ObliqueAngle = (float)floats[11];
			t.Generation = (Byte)ints[11];
			t.HAlign = (Byte)ints[12];
			t.VAlign = (Byte)ints[13];
			t.LWeight = thickness;
		}
	}

	public class DXFAttdef : DXFText
	{
		public DXFAttdef()
		{
		}

		override internal void Commit(DXFReader reader)
		{
			// ints[14] must be copied before base.Commit runs, because DXFText.Commit reads
			// ints[13] into VAlign; this makes the attribute's vertical alignment come from slot
			// 14.
			ints[13] = ints[14];
			base.Commit(reader);

			CADAttdef attdef = (CADAttdef)ent;

			attdef.Tag = texts[2];
			// Only the low byte of ints[10] survives the cast to byte.
			attdef.Flags = (byte)ints[10];
		}
	}


	public class DXFImageDef : DXFEntity
	{
		public DXFImageDef()
		{
		}
		override internal void Commit(DXFReader reader)
		{
			base.Commit(reader);
			((CADImageDef)ent).fileName = texts[1];
		}
	}

	public class DXFImageEnt : DXFSolid
	{
		public DXFImageEnt()
		{
		}

		override internal void ReadProperty(DXFReader reader)
		{
			int code = reader.Code;
			switch (code)
			{
			// Code 340 is consumed here without reaching DXFSolid, and its value is read as a long
			// handle; every other code goes to the base.
			case 340:
				((CADImageEnt)ent).ImageDef = reader.LongValue;
				break;
			default:
				base.ReadProperty(reader);
				break;
			}
		}
	}

	public class DXFMText : DXFEntity
	{
		public DXFMText()
		{
			points[1] = new DPoint(CADConst.Illegal, CADConst.Illegal, CADConst.Illegal);
		}

		override internal void ReadProperty(DXFReader reader)
		{
			int code = reader.Code;
			switch (code)
			{
			// Code 3 chunks are appended in arrival order and not passed to the base. Commit then
			// adds texts[1] at the end, so chunks "AB" and "CD" followed by code 1 "EF" give
			// "ABCDEF".
			case 3:
				texts[3] = texts[3] + reader.Value;
				break;
			default:
				base.ReadProperty(reader);
				break;
			}
		}

		override internal void Commit(DXFReader reader)
		{
			base.Commit(reader);

			CADMText text = (CADMText)ent;

			text.Text = texts[3]+texts[1];
			text.Style = reader.conv.StyleByName(texts[7]);
			text.Point = points[0];
			text.point1 = points[1];
			text.Extrusion = extrusion;
			text.Angle = (float)floats[10];
			text.Height = floats[0];
			text.RectWidth = (float)floats[1];
			text.RectHeight = (float)floats[4];
			text.Align = (byte)ints[11];
			text.LWeight = thickness;
		}
	}

	public class DXFViewport : DXFEntity
	{
		/// <summary>
		/// Count how many extended-data reals and 1010/1020/1030 values this viewport has seen,
		/// because those values are placed by their position rather than by their code.
		/// </summary>
		int count_1010 = 0;
		int count_1040 = 0;

		public DXFViewport()
		{
			// Status and ID default to 1, and the Z of the view direction is set to 1 before any
			// data is read.
			ints[8] = ints[9] = 1;
			points[6].Z = 1;
		}

		override internal void Commit(DXFReader reader)
		{
			base.Commit(reader);

			CADViewPort vp = (CADViewPort)ent;

			vp.PSpaceCenter = points[0];
			vp.MSpaceCenter = points[2];
			vp.ViewDirection = points[6];
			vp.ViewTarget = points[7];
			vp.PSpaceWidth = (float)floats[0];
			vp.PSpaceHeight = (float)floats[1];
			vp.FrontClipPlane = (float)floats[3];
			vp.BackClipPlane = (float)floats[4];
			vp.MSpaceHeight = (float)floats[5];
			vp.ViewTwistAngle = (float)floats[11];

			vp.statusField = ints[8];
			vp.thisID = ints[9];
		}

		/// <summary>
		/// The first extended-data real goes to the twist angle (floats[11]), the second to
		/// MSpaceHeight (floats[5]), and the third and fourth to X and Y of the model-space center
		/// (points[2]). Any further reals are ignored, and the counter is never reset within this
		/// viewport.
		/// </summary>
		private void NextReal(DXFReader reader)
		{
			count_1040++;
			switch (count_1040)
			{
			case 1: floats[11] = reader.FloatValue;break;
			case 2: floats[5] = reader.FloatValue; break;
			case 3: points[2].X = reader.FloatValue;break;
			case 4: points[2].Y = reader.FloatValue; break;
			default: break;
			}
		}

		/// <summary>
		/// Codes 1010, 1020 and 1030 all advance one counter. Values 1 to 3 fill the view target by
		/// component index, and values 4 to 6 fill the view direction; for example, the fifth value
		/// goes to component 1 of points[6].
		/// </summary>
		private void Next3Reals(DXFReader reader)
		{
			count_1010++;
			switch (count_1010)
			{
			case 1:
			case 2:
			case 3: points[7][count_1010-1] = reader.FloatValue;break;
			case 4:
			case 5:
			case 6: points[6][count_1010-4] = reader.FloatValue; break;
			default: break;
			}
		}

		override internal void ReadProperty(DXFReader reader)
		{
			CADViewPort vp = (CADViewPort)ent;

			// The base runs first, so the arrays already hold this code's value before the
			// viewport-specific cases are checked.
			base.ReadProperty(reader);
			int code = reader.Code;

			switch (code)
			{
			case 90: vp.Flags = reader.IntValue;break;
			case 340: vp.ClippingBoundaryHandle = reader.LongValue;break;
			case 341: vp.FrozenLayers.Add(reader.LongValue);break;
			case 1001: vp.xDataAppName = reader.Value;break;
			}
			// Extended-data codes are interpreted only after a 1001 code has set the application
			// name to CADConst.sACADXDataAppName; values under any other application name are
			// ignored.
			if (vp.xDataAppName == CADConst.sACADXDataAppName)
			{
				switch (reader.Code)
				{
				// A frozen layer given by name in code 1003 is resolved through the converter and
				// stored as a handle, alongside the handles from code 341.
				case 1003: vp.FrozenLayers.Add(reader.conv.LayerByName(reader.Value).Handle);break;
				case 1040: NextReal(reader);break;
				case 1010:
				case 1020:
				case 1030: Next3Reals(reader); break;
				default: break;
				}
			}
		}
	}

	/// <summary> Represents a text style.
	/// </summary>

	public class DXFStyle : DXFPenTableItem
	{
		public DXFStyle()
		{
			// Defaults are the standard style name, primary font "txt", width factor 1 and last
			// height used 2.5.
			texts[2] = CADConst.sTextStyleStandardName;
			texts[3] = "txt";
			floats[1]  = 1;
			floats[2]  = 2.5;
		}

		override internal void ReadProperty(DXFReader reader)
		{
			int code = reader.Code;
			switch (code)
			{
			// The code 1000 string is trimmed and stored as FontName directly, without passing
			// through the base.
			case 1000:
				((CADStyle)ent).FontName = reader.Value.Trim();
				break;
			default:
				base.ReadProperty(reader);
				break;
			}
		}

		override internal void Commit(DXFReader reader)
		{
			base.Commit(reader);
			CADStyle style = (CADStyle)ent;

			style.FixedHeight    = (float)floats[0];
			style.WidthFactor    = (float)floats[1];
			style.LastHeightUsed = (float)floats[2];
			style.ObliqueAngle   = (float)floats[10];
			style.Flags = (byte)ints[10];
			style.TextGenFlags = (byte)ints[11];
			style.PrimaryFont = texts[3].Trim();
			style.BigFont = texts[4].Trim();
			if(style.PrimaryFont == null)
				style.PrimaryFont = CADConst.sDefaultSHXFont;
		}
	}

	/// <summary> Represents a layout entity.
	/// </summary>
	/// 
	public class DXFLayout : DXFEntity
	{
		public DXFLayout()
		{
			// PaperSpace defaults to -1 when the layout has no value in ints[7].
			ints[7] =- 1;
		}
		override internal void Commit(DXFReader reader)
		{
			base.Commit(reader);
			ent.PaperSpace = ints[7];
		}

		override internal void ReadProperty(DXFReader reader)
		{
			CADLayout L = (CADLayout)ent;
			base.ReadProperty(reader);
			int code = reader.Code;

			switch (code)
			{
			// The base has already stored code 1 in texts[1], so the name can be copied at once.
			case 1:L.Name = texts[1];break;
			case 330: L.PaperSpaceHandle = reader.LongValue;break;
			case 72: 
				PlotSettings ps;
				ps = new PlotSettings();
				// Each code 72 builds a new PlotSettings from ints[12], replacing any previous
				// one.
				ps.plotPaperUnits = ints[12];
				L.PlotSettings = ps;
				break;
			}
		}
	}

	/// <summary> Represents a hatch entity.  
	/// </summary>
	public class DXFHatch : DXFEntity
	{
		/// <summary>
		/// Hatch parse state: boundNum comes from code 91, boundType from 92 and pointCount from
		/// 93. curType is the boundary list that receives new edges and is cleared by codes 92 and
		/// 97, so the next code 72 starts a new list.
		/// </summary>
		internal int				boundNum;
		internal byte				boundType;
		internal int				pointCount;
		internal bool				isSolid = false;
		internal CAD2DBoundaryList	curType;

		/// <summary>
		/// A CADCurvePolygon takes over ent's properties and replaces it, and is then reported
		/// through OnCreate; from here on, ent is the new object.
		/// </summary>
		private void DoSolidHatch(DXFReader reader)
		{
			CADCurvePolygon ncp = new CADCurvePolygon();
			ncp.AssignEntity(ent);
			ent = ncp;
			reader.conv.OnCreate(ent);
		}

		override internal void Commit(DXFReader reader)
		{
			CADHatch hatch = (CADHatch)(ent);
			// The color is captured before base.Commit so it can be restored afterwards when a
			// gradient name is present.
			System.Drawing.Color c = ent.Color;

			base.Commit(reader);
			if(hatch.GradientName != null && hatch.GradientName != "")
				ent.Color = c;			// do not apply gradient

			SetLType(reader);
			hatch.Extrusion = extrusion;

			hatch.HatchName = texts[2];
			// Bit 0 of ints[10] triggers the solid conversion. The local hatch still refers to the
			// original CADHatch, so PttNumLines is set on that object.
			if ((ints[10] & 1) != 0) DoSolidHatch(reader);

			hatch.PttNumLines = ints[18];
		}

		internal HatchPatternData PatternData(CADHatch H)
		{
			// Pattern codes 43 to 49 always modify the record most recently started by code 53.
			int index = CADConst.Last(H.HatchPatternData);
			return (HatchPatternData)H.HatchPatternData[index];
		}

		internal HatchPatternData NewPattern(CADHatch H)
		{
			HatchPatternData newData = new HatchPatternData();
			// lines stays null until a code 79 with a dash count greater than zero allocates it.
			newData.lines = null;
			H.HatchPatternData.Add(newData);
			return newData;
		}

		private void ReadGrad(DXFReader reader, CADHatch H)
		{
			// The value is read as ARGB, and the color is rebuilt from R, G and B alone, so it is
			// always opaque; for example, 0x00FF0000 becomes opaque red. The first gradient color
			// also becomes the hatch color, and later ones only replace gradientColor.
			int value = reader.IntValue;

			Color org = Color.FromArgb(value);
			int r = org.R;
			int g = org.G;
			int b = org.B;
			Color nc = Color.FromArgb(r, g, b);

			if (H.gradientColor != Color.Empty)
				H.gradientColor = nc;
			else
			{
				H.Color = nc;
				H.gradientColor = nc;
			}
		}

		/// <summary>
		/// Returns the last edge of the last boundary list, or null if there is none. ReadProperty
		/// fetches it before handling the code, so codes after a 72 apply to the newest edge.
		/// </summary>
		private CAD2DCurve GetLastHatchSegment(CADHatch H)
		{
			int index = CADConst.Last(H.BoundaryData);
			// The Count checks come before the indexing, so a hatch with no boundaries, or an
			// empty last list, returns null instead of throwing.
			if ((H.BoundaryData.Count > 0) && (((ArrayList)H.BoundaryData[index]).Count > 0))
			{
				int i2 = CADConst.Last((ArrayList)H.BoundaryData[index]);
				return (CAD2DCurve)((ArrayList)H.BoundaryData[index])[i2];
			}

			return null;
		}

		override internal void ReadProperty(DXFReader reader)
		{
			try
			{
				CADHatch hatch = (CADHatch)ent;
				CAD2DCurve curve = GetLastHatchSegment(hatch);
				int curveIndex;
				base.ReadProperty(reader);

				switch (reader.Code)
				{
				case 91: boundNum = reader.IntValue; break;
				case 92: boundType = reader.ByteValue; curType = null; break;
				case 93: pointCount = reader.IntValue; break;
				case 97: curType = null; break;

				case 421: ReadGrad(reader, hatch);break;
				// A value of 0 marks a solid fill, and a later code 470 then stores an empty
				// gradient name.
				case 450: isSolid =  (0 == reader.IntValue);break;
				case 470: hatch.GradientName = isSolid ? "" : reader.Value;	break;

				case 79: 
					PatternData(hatch).dashNum = ints[19];
					PatternData(hatch).isDash = ints[19] > 0;
					if (ints[19] > 0) PatternData(hatch).lines = new sgLines();
					break;

				case 72:
					// The first edge code after a reset of curType opens a new boundary list
					// tagged with the current boundType.
					if (curType == null)
					{
						curType = new CAD2DBoundaryList();
						curType.boundaryType = boundType;
						hatch.BoundaryData.Add(curType);
					}
					switch (reader.IntValue)
					{
					case 0: curve = new CAD2DPolyline(); break;
					case 1: 
						// In DXF, bit value 2 of the boundary type marks a polyline boundary, so
						// edge type 1 there creates a polyline instead of a line.
						if ((boundType & 2) == 0) 
							curve = new CAD2DLine(); 
						else 
							curve = new CAD2DPolyline();
						break;
					case 2: curve = new CAD2DArc(); break;
					case 3: curve = new CAD2DEllipse(); break;
					case 4: curve = new CAD2DSpline(); break;
					default: curve = null; break;
					}
					if (curve != null)
					{
						curveIndex = CADConst.Last(hatch.BoundaryData);
						((CAD2DBoundaryList)hatch.BoundaryData[curveIndex]).Add(curve);
					}

					break;
				case 11:	// second point (only x-value)
					switch (curve.EdgeType)
					{
					case 1:
						((CAD2DLine)curve).EndPoint = new CAD2DPoint(points[1].X,((CAD2DLine)curve).EndPoint.Y);
						break;
					case 3:
						((CAD2DEllipse)curve).majorPoint = new CAD2DPoint(points[1].X,((CAD2DEllipse)curve).majorPoint.Y); 
						break;
					}
					break;
				case 21:	// second point (only y-value)
					switch (curve.EdgeType)
					{
					case 1:
						((CAD2DLine)curve).EndPoint = new CAD2DPoint(((CAD2DLine)curve).EndPoint.X,points[1].Y);
						break;
					case 3: 
						((CAD2DEllipse)curve).majorPoint = new CAD2DPoint(((CAD2DEllipse)curve).majorPoint.X, points[1].Y);
						break;
					}
					break;
				case 73:
					switch (curve.EdgeType)
					{
					// The flag in ints[13] means closed for a polyline and counterclockwise for an
					// arc or ellipse; only the value 1 counts as true.
					case 0:	((CAD2DPolyline)curve).Closed = (ints[13] == 1); break;
					case 2:
					case 3: ((CAD2DArc)curve).CounterClockWise = (ints[13] == 1); break;
					}
					break;
				case 42:
					((CAD2DPolyline)curve).AddBulge((float)floats[2]);
					break;
				case 40: 
					switch (curve.EdgeType)
					{
					case 2:
					case 3: ((CAD2DArc)curve).Radius = floats[0];break;
					case 4: 
						((CAD2DSpline)curve).AddKnot((float)floats[0]);
						break;
					}
					break;

				case 50:
					((CAD2DArc)curve).StartParam = floats[10];
					break;
				case 51:
					((CAD2DArc)curve).EndParam = floats[11];
					break;

				// Code 53 starts a new pattern record with its line angle; the following 43 to 46
				// codes set its base point and offset, and 49 adds dash lengths, which needs lines
				// to be allocated by code 79.
				case 53: NewPattern(hatch).lineAngle = (float)floats[13];break;
				case 43: PatternData(hatch).baseP.X = floats[3];break;
				case 44: PatternData(hatch).baseP.Y = floats[4];break;
				case 45: PatternData(hatch).offset.X = floats[5];break;
				case 46: PatternData(hatch).offset.Y = floats[6];break;
				case 49: PatternData(hatch).lines.ticks.Add(floats[9]);break;

				case 10:
				case 20:
				case 30:
					// Before any boundary count is read, a point is the hatch elevation. Points
					// that arrive before a boundary list exists are ignored, and code 30 inside a
					// boundary changes nothing.
					if (0 == boundNum)
						hatch.Elevation = points[0];
					else 
					{
						if (curType == null)
							return;
						switch (reader.Code)
						{
						case 10:
							switch (curve.EdgeType)
							{
							case 0:							
								((CAD2DPolyline)curve).AddVertex(new CAD2DPoint(points[0].X, 0));
								break;
							case 1:
								((CAD2DLine)curve).StartPoint = new CAD2DPoint(points[0].X, 0);
								break;
							case 2:
							case 3:
								((CAD2DArc)curve).CenterPoint = new CAD2DPoint(points[0].X, 0);
								break;
							case 4:
								((CAD2DSpline)curve).AddControl(new CAD2DPoint(points[0].X, 0));
								break;
							}
							break;

						case 20:
							switch (curve.EdgeType)
							{
							case 0: 
								((CAD2DPolyline)curve).LastVertex = new CAD2DPoint(((CAD2DPolyline)curve).LastVertex.X,points[0].Y);
								break;
							case 1: 
								((CAD2DLine)curve).StartPoint = new CAD2DPoint(((CAD2DLine)curve).StartPoint.X,points[0].Y);
								break;
							case 2: 
							case 3: 
								((CAD2DArc)curve).CenterPoint = new CAD2DPoint(((CAD2DArc)curve).CenterPoint.X,points[0].Y);
								break;
							case 4:
								((CAD2DSpline)curve).LastVertex = new CAD2DPoint(((CAD2DSpline)curve).LastVertex.X, points[0].Y);
								break;
							}
							break;
						}
					}
					break;
				}
			}
			catch(Exception e)
			{
				// Any exception while reading a property is shown with its stack trace, and
				// reading then continues with the next code.
				System.Windows.Forms.MessageBox.Show(e.Message + " - " + e.StackTrace);
			}
		} 
	}

	public class DXFACIS : DXFPenLine
	{
		public DXFACIS()
		{
		}

		override internal void Commit(DXFReader reader)
		{
			CADACISEntity ents = (CADACISEntity)ent;
			// ent is pointed at the pen object so the base commits the shared properties onto it;
			// ent is then restored, and the body takes the pen's handle.
			ent = ents.pen;
			base.Commit(reader);
			ent = ents;
			ents.Handle = ents.pen.Handle;
		}

		override internal void ReadProperty(DXFReader reader)
		{
			CADACISEntity ents = (CADACISEntity)ent;
			switch (reader.Code)
			{
			// Code 1 and 3 strings are appended in arrival order to the proprietary data.
			case 1: ents.proprietaryData.Append(reader.Value);break;
			case 3: ents.proprietaryData.Append(reader.Value);break;
			default: base.ReadProperty(reader);break;
			}
		}
	}
}
