/*
 * Turns a hatch's pattern entries into clipped line segments, stored as points in parsedLines.
 * ParseLines takes each HatchPatternData in turn. GetGlobP fills vPoly with parallel lines that
 * span the bounding box, spaced by the pattern offset, and CADHatchParse.ParseLinesHatch clips
 * each line against boundaryPolylines. Dashed patterns are then cut by sgLines.HatchLine. GetGlobP
 * uses Ortho for vertical or horizontal lines and Diagonal otherwise, and these helpers pass data
 * through shared fields such as vD, vNewBaseP, vGlobP1, vGlobP2, TanAAng and the border values.
 * GetGlobP also rewrites the pattern's stored base point and sets hatchStyle.
 */
using System;
using System.Collections;

namespace CADImport
{
	public class CADHatch : CADCurvePolygon
	{
		public  ArrayList      HatchPatternData    { get { return hatchPatternData; } }
		public  string         HatchName           { get { return hatchName; } set { hatchName = value; } }
		public  CADHatchStyle  HatchStyle          { get { return hatchStyle; } set { hatchStyle = value; } }

		public sgLines          Lines
		{
			get 
			{ 
				return lines; 
			}
			set
			{
				// The setter always stores a fresh sgLines filled by Assign from value, not the
				// passed object itself.
				if (lines != null)
				{
					lines = null;
				}
				lines = new sgLines();
				lines.Assign(value);
			}
		}

		public CADDPointCollection ParsedLines    { get { return parsedLines;   } }
		public DPoint          PttBaseP            { get { return pttBaseP;      } set { pttBaseP = value; } }
		public int             PttNumLines         { get { return pttNumLines;   } set { pttNumLines = value; } }
		public float           PttLineAngle        { get { return pttLineAngle;  } set { pttLineAngle = value; } }
		public DPoint          PttOffset           { get { return pttOffset;     } set { pttOffset = value; } }

		private string        hatchName;
		private ArrayList     hatchPatternData;
		private CADHatchStyle hatchStyle;
		private sgLines       lines;
		private CADDPointCollection parsedLines;
		private DPoint        pttBaseP;
		private float         pttLineAngle;
		private int           pttNumLines;
		private DPoint        pttOffset;
		/// <summary>
		/// Lines that GetGlobP produces for the current pattern; each LineWithBaseP carries the
		/// base point later passed to HatchLine.
		/// </summary>
		private ArrayList     vPoly;
		private DPoint        vGlobP1;
		private DPoint        vGlobP2;
		private DPoint        vNewBaseP;
		private LineWithBaseP lineWBP;
		private DPoint        vD;
		private DPoint        vNewD;
		private DPoint        vCross;
		/// <summary>
		/// Two candidate base points, shifted in opposite directions along the line; GetGlobP keeps
		/// whichever is nearer the box's top-left corner.
		/// </summary>
		private DPoint        CalcBaseP1;
		private DPoint        CalcBaseP2;
		private double        vLeftXBorder;
		private double        vRightXBorder;
		private double        vPatternLength;
		private double        vDoub;
		private double        TanAAng;
		private double        B;
		private double        vStepCount;
		private double        Sn;
		private double        Cs;
		/// <summary>
		/// Reset to false by GetGlobP and toggled once by SetBorders, so it equals SetBorders'
		/// condition; Diagonal uses it to pick which endpoint to test.
		/// </summary>
		private bool          bordersSwapped;

		public CADHatch()
		{
			parsedLines      = new CADDPointCollection();
			hatchPatternData = new ArrayList();
		}

		public override void Destroy()
		{
			if (hatchPatternData != null)
			{
				hatchPatternData.Clear();
			}
			if (parsedLines != null)
			{
				parsedLines.Clear();
			}
			base.Destroy();
		}

		/// <summary>
		/// Every pattern entry is rebuilt as a new HatchPatternData with its own sgLines copy;
		/// parsedLines is only cleared, so ParseLines must run again to produce output.
		/// </summary>
		internal override void AssignEntity(CADPlotEntity source)
		{
			base.AssignEntity(source);
			if (!(source is CADHatch))
			{
				return;
			}
			CADHatch locSource = (CADHatch) source;
			if (parsedLines != null)
			{
				parsedLines.Clear();
			}
			if (lines != null)
			{
				lines = null;
			}
			if (locSource.lines != null)
			{
				lines = new sgLines();
				lines.Assign(locSource.lines);
			}
			hatchPatternData.Clear();
			hatchPatternData.Capacity = locSource.hatchPatternData.Count;
			HatchPatternData tmp;
			HatchPatternData tmpSrc;
			for (int n = 0; n < locSource.hatchPatternData.Count; n++)
			{
				tmp = new HatchPatternData();
				hatchPatternData.Add(tmp);
				tmpSrc = (HatchPatternData) locSource.hatchPatternData[n];
				tmp.baseP     = tmpSrc.baseP;
				tmp.offset    = tmpSrc.offset;
				tmp.lineAngle = tmpSrc.lineAngle;
				tmp.dashNum   = tmpSrc.dashNum;
				tmp.isDash    = tmpSrc.isDash;
				if (tmpSrc.lines != null)
				{
					tmp.lines = new sgLines();
					tmp.lines.Assign(tmpSrc.lines);
				}
			}
			hatchName      = locSource.hatchName;
			hatchStyle     = locSource.hatchStyle;
			pttBaseP       = locSource.pttBaseP;
			pttLineAngle   = locSource.pttLineAngle;
			pttNumLines    = locSource.pttNumLines;
			pttOffset      = locSource.pttOffset;
		}

		private void SetPoly()
		{
			lineWBP = new LineWithBaseP();
			lineWBP.P1.X = vGlobP1.X;
			lineWBP.P1.Y = vGlobP1.Y;
			lineWBP.P2.X = vGlobP2.X;
			lineWBP.P2.Y = vGlobP2.Y;
			lineWBP.BP.X = vNewBaseP.X;
			lineWBP.BP.Y = vNewBaseP.Y;
			vPoly.Add(lineWBP);
		}
		
		private double Len(DPoint P1, DPoint P2)
		{
			return Math.Sqrt(CADConst.Sqr(P1.X - P2.X) + CADConst.Sqr(P1.Y - P2.Y));
		}

		/// <summary>
		/// Moves coordinate i of ABaseP by vStepCount offsets towards vCross. Example: base Y 0,
		/// offset Y 2, cross Y 7 and vStepCount 3 give Y 6. A zero offset component leaves the
		/// coordinate unchanged.
		/// </summary>
		private void SetBase(int i, ref DPoint ABaseP)
		{
			double D = vD[i];
			if ((vCross[i] - ABaseP[i]) * D <= 0.0)
			{
				D = -D;
			}
			ABaseP[i] = ABaseP[i] + D * vStepCount;
		}

		/// <summary>
		/// Builds the two points coef pattern lengths away from ABaseP along the line direction
		/// (Cs, Sn), one on each side, so the shift is a whole multiple of vPatternLength.
		/// </summary>
		private void SetCalcBase(double coef, ref DPoint ABaseP)
		{
			coef          *= vPatternLength;
			CalcBaseP1.X   = ABaseP.X + Cs * coef;
			CalcBaseP1.Y   = ABaseP.Y + Sn * coef;
			CalcBaseP2.X   = ABaseP.X - Cs * coef;
			CalcBaseP2.Y   = ABaseP.Y - Sn * coef;
		}

		/// <summary>
		/// Returns +1 when cond holds, -1 otherwise. cond true means a step by vD moves the line to
		/// the right, so the borders become box.left and box.right. Otherwise they are reversed, so
		/// Diagonal's sign-weighted tests still detect when a line leaves the box.
		/// </summary>
		private int SetBorders(bool cond, DPoint ABaseP)
		{
			int ASign = Convert.ToInt32(cond) - Convert.ToInt32(!cond);
			vLeftXBorder  = box.right;
			vRightXBorder = box.left;
			
			if (cond)
			{
				CADConst.SwapDouble(ref vLeftXBorder, ref vRightXBorder);
				bordersSwapped = !bordersSwapped;
			}

			vNewBaseP = ABaseP;
			return ASign;
		}

		private void SetGlob(int IX, int IY, DPoint AMax, DPoint AMin)
		{
			// Emits one line at coordinate vNewBaseP[IX], running from AMax[IY] to AMin[IY].
			vGlobP1[IX]       = vNewBaseP[IX];
			vGlobP1[IY]       = AMax[IY];
			vGlobP2[IX]       = vNewBaseP[IX];
			vGlobP2[IY]       = AMin[IY];
			SetPoly();
		}

		private void Ortho(int IX, DPoint AMin, DPoint AMax, DPoint ABaseP)
		{
			// IX is the axis across the lines: 0 for vertical lines, 1 for horizontal ones, whose
			// caller passes BottomRight as AMin so Y runs from bottom to top.
			int IY    = IX ^ 1;

			// The step is flipped so its IX component is positive, which lets the first loop run
			// up to AMax and the second loop run down to AMin.
			vNewD     = vD;
			if (vD[IX] < 0.0)
			{
				vNewD.X = -vD.X;
				vNewD.Y = -vD.Y;
			}

			vNewBaseP = ABaseP;
			vDoub     = vNewBaseP[IX];
			while (vNewBaseP[IX] <= AMax[IX])
			{
				SetGlob(IX, IY, AMax, AMin);
				vDoub     += vNewD[IX];
				vNewBaseP[IX] = vDoub;
				// The IY coordinate also advances, but it only feeds the base point stored with
				// each line.
				vNewBaseP[IY] = vNewBaseP[IY] + vNewD[IY];
			}

			vNewBaseP    = ABaseP;
			// The backward sweep starts one step before ABaseP so the line at ABaseP is not
			// emitted twice.
			vNewBaseP[IX] = vNewBaseP[IX] - vNewD[IX];
			vNewBaseP[IY] = vNewBaseP[IY] - vNewD[IY];
			vDoub        = vNewBaseP[IX];
			while (vNewBaseP[IX] >= AMin[IX])
			{
				SetGlob(IX, IY, AMax, AMin);
				vDoub      -= vNewD[IX];
				vNewBaseP[IX] = vDoub;
				vNewBaseP[IY] = vNewBaseP[IY] - vNewD[IY];
			}
		}

		/// <summary>
		/// Intersects the line through vNewBaseP with slope TanAAng with y = bottom and y = top.
		/// Example: base (0,0), TanAAng 1, bottom 0 and top 10 give P1 (0,0) and P2 (10,10).
		/// </summary>
		private void SetGlobDiag(double top, double bottom)
		{
			vGlobP1.Y = bottom;
			vGlobP1.X = vNewBaseP.X + (bottom - vNewBaseP.Y) / TanAAng;
			vGlobP2.Y = top;
			vGlobP2.X = vNewBaseP.X + (top - vNewBaseP.Y) / TanAAng;
		}

		private void Diagonal(double sign, double bottom, double top, DPoint ABaseP)
		{
			// Steps the line by +vD until the tested endpoint passes vRightXBorder, then steps by
			// -vD from one step before ABaseP until it passes vLeftXBorder; sign makes both tests
			// hold for either step direction.
			while (true)
			{
				SetGlobDiag(top, bottom);
				if (!bordersSwapped)
				{
					if (sign * (vRightXBorder - vGlobP2.X) <= 0.0)
					{
						break;
					}
				}
				else
				{
					if (sign * (vRightXBorder - vGlobP1.X) <= 0.0)
					{
						break;
					}
				}
				SetPoly();
				vNewBaseP.X = vNewBaseP.X + vD.X;
				vNewBaseP.Y = vNewBaseP.Y + vD.Y;
			}

			vNewBaseP    = ABaseP;
			vNewBaseP.X = vNewBaseP.X - vD.X;
			vNewBaseP.Y = vNewBaseP.Y - vD.Y;
			while (true)
			{
				SetGlobDiag(top, bottom);
				if (!bordersSwapped)
				{
					if (sign * (vGlobP1.X - vLeftXBorder) <= 0.0)
					{
						return;
					}
				}
				else
				{
					if (sign * (vGlobP2.X - vLeftXBorder) <= 0.0)
					{
						return;
					}
				}
				SetPoly();
				vNewBaseP.X = vNewBaseP.X - vD.X;
				vNewBaseP.Y = vNewBaseP.Y - vD.Y;
			}
		}

		public void GetGlobP(ref DPoint ABaseP, ref DPoint APttOffset, 
			double AAng, sgLines ALine)
		{
			bordersSwapped = false;
			// A zero-height or zero-width box yields no lines.
			if (box.top == box.bottom || box.left == box.right)
			{
				return;
			}

			vD = APttOffset;
			TanAAng = Math.Tan(AAng);
			// Returns without lines when the offset is zero or parallel to the line direction,
			// since stepping by it would never reach a new line.
			if (vD.X != 0.0)
			{
				if (!(Math.Abs(Math.PI / 2.0 - AAng) < CADConst.accuracy))
				{
					if (Math.Abs(vD.Y / vD.X - TanAAng) < 0.00001)
					{
						return;
					}
				}
			}
			else
			{
				if (Math.Abs(Math.PI / 2.0 - AAng) < CADConst.accuracy || vD.Y == 0.0)
				{
					return;
				}
			}
			Sn     = Math.Sin(AAng);
			Cs     = Math.Cos(AAng);
			if (!(Math.Abs(Math.PI / 2.0 - AAng) < CADConst.accuracy))
			{
				// vCross is where the line through the box's top-left corner at angle AAng meets
				// the line through ABaseP along vD; for vertical hatch lines it is taken at x =
				// box.left.
				B = box.top - TanAAng * box.left;
				if (vD.X == 0.0)
				{
					vCross.X = box.left;
				}
				else
				{
					vCross.X = (ABaseP.Y - ABaseP.X * vD.Y / vD.X - B) / (TanAAng - vD.Y / vD.X);
				}
				vCross.Y = TanAAng * vCross.X + B;
			}
			else
			{
				vCross.X = box.left;
				vCross.Y = vD.Y * vCross.X / vD.X + ABaseP.Y - ABaseP.X * vD.Y / vD.X;
			}
			// Whole number of offsets between the base point and vCross; SetBase then moves the
			// base by that many steps so it lands near the box.
			vStepCount = Math.Floor(Len(vCross, ABaseP) / Len(vD, CADConst.cnstFPointZero));
			SetBase(0, ref ABaseP);
			SetBase(1, ref ABaseP);
			// Pattern length is the sum of the absolute tick values. Example: ticks 0.5 and -0.25
			// give 0.75, and a top-left distance of 10 gives vStepCount 13, a shift of 9.75.
			vPatternLength = 0.0;
			if (ALine != null)
			{
				for (int n = 0; n < ALine.ticks.Count; n++)
				{
					vPatternLength += Math.Abs(Convert.ToDouble(ALine.ticks[n]));
				}
			}

			if (vPatternLength != 0.0)
			{
				vStepCount = Math.Floor(Len(box.TopLeft, vCross) / vPatternLength);
				SetCalcBase(vStepCount,ref ABaseP);
			}
			else
			{
				// Without ticks, the shift is one length of vCross minus ABaseP.
				vPatternLength = Len(vCross, ABaseP);
				SetCalcBase(1.00,ref ABaseP);
			}
			if (Len(box.TopLeft, CalcBaseP1) < Len(box.TopLeft, CalcBaseP2))
			{
				ABaseP = CalcBaseP1;
			}
			else
			{
				ABaseP = CalcBaseP2;
			}
			// A near-zero cosine means vertical lines, and a near-zero sine means horizontal ones;
			// both are handled by Ortho.
			if (Math.Abs(Cs) < 0.001)
			{
				hatchStyle = CADHatchStyle.Vertical;
				Ortho(0, box.TopLeft, box.BottomRight, ABaseP);
				return;
			}
			if (Math.Abs(Sn) < 0.001)
			{
				hatchStyle = CADHatchStyle.Horizontal;
				Ortho(1, box.BottomRight, box.TopLeft, ABaseP);
				return;
			}
			// Sine and cosine with the same sign mean a positive slope (FDiagonal), otherwise a
			// negative one (BDiagonal); BDiagonal passes top and bottom in swapped order.
			if (Cs > 0.0 && Sn > 0.0 || Cs < 0.0 && Sn < 0.0)
			{
				hatchStyle = CADHatchStyle.FDiagonal;
				Diagonal(
					SetBorders((vD.Y < vD.X * TanAAng), ABaseP),
					box.bottom, 
					box.top, 
					ABaseP);
				return;
			}
			hatchStyle = CADHatchStyle.BDiagonal;
			Diagonal(
				SetBorders((vD.Y > vD.X * TanAAng), ABaseP), 
				box.top, 
				box.bottom, 
				ABaseP);
		}

		protected override void ParseLines()
		{
			int n;
			int k            = 0;
			if (parsedLines.Count != 0)
			{
				parsedLines.Clear();
			}
			vPoly            = new ArrayList();
			ArrayList poly   = new ArrayList();
			ArrayList tmpPoly1 = new ArrayList();
			ArrayList locPoly = new ArrayList();
			// An exception in any pattern ends the whole loop and is swallowed; parsedLines keeps
			// whatever was added before it.
			try
			{
				for (int patternIndex = 0; patternIndex < hatchPatternData.Count; patternIndex++)
				{
					vPoly.Clear();
					locPoly.Clear();
					// baseP is passed by reference, so the shifted base point that GetGlobP
					// computes is left in the pattern data.
					GetGlobP(ref ((HatchPatternData) hatchPatternData[patternIndex]).baseP, 
						ref ((HatchPatternData) hatchPatternData[patternIndex]).offset,
						CADConst.Radian(((HatchPatternData) hatchPatternData[patternIndex]).lineAngle),
						((HatchPatternData) hatchPatternData[patternIndex]).lines);
					for (int vPolyIter = 0; vPolyIter < vPoly.Count; vPolyIter++)
					{
						tmpPoly1.Clear();
						// Clipped pieces come back as consecutive point pairs; the n <= Count - 2
						// bound ignores a trailing unpaired point.
						CADHatchParse.ParseLinesHatch(boundaryPolylines, (LineWithBaseP) vPoly[vPolyIter], tmpPoly1);
						for (n = 0; n <= tmpPoly1.Count  - 2; n += 2)
						{
							lineWBP = new LineWithBaseP();
							lineWBP.P1.X = ((CAD2DPoint) tmpPoly1[n]).X;
							lineWBP.P1.Y = ((CAD2DPoint) tmpPoly1[n]).Y;
							lineWBP.P2.X = ((CAD2DPoint) tmpPoly1[n + 1]).X;
							lineWBP.P2.Y = ((CAD2DPoint) tmpPoly1[n + 1]).Y;
							lineWBP.BP.X = ((LineWithBaseP) vPoly[vPolyIter]).BP.X;
							lineWBP.BP.Y = ((LineWithBaseP) vPoly[vPolyIter]).BP.Y;
							locPoly.Add(lineWBP);
						}
					}


					if (((HatchPatternData) hatchPatternData[patternIndex]).isDash)
					{
						if (locPoly.Count != 0)
						{
							// k counts whole turns, so lineAngle - k*360 lies in [0, 360).
							// Example: -90 gives k = -1 and 270, which reverses the ticks.
							k = (int) Math.Floor(((HatchPatternData) hatchPatternData[patternIndex]).lineAngle / 360.0F);
							if (((HatchPatternData) hatchPatternData[patternIndex]).lineAngle - k * 360 >= 180)
							{
								// Reverses this pattern's tick list in place, so the new order
								// stays in hatchPatternData.
								ArrayList tmpList = new ArrayList();
								try
								{
									sgLines tmpLines = ((HatchPatternData) hatchPatternData[patternIndex]).lines;
									for (int m = 0; m < tmpLines.ticks.Count; m++)
									{
										tmpList.Add(Convert.ToSingle(tmpLines.ticks[m]));
									}
									tmpLines.ticks.Clear();
									for (int m = tmpList.Count - 1; m >= 0; m--)
									{
										tmpLines.ticks.Add(Convert.ToSingle(tmpList[m]));
									}
								}
								finally
								{
									tmpList.Clear();
								}
							}

							for (k = 0; k < locPoly.Count; k++)
							{
								poly.Clear();
								DPoint LinearPoint = new DPoint();
								LinearPoint.X = ((LineWithBaseP) locPoly[k]).P1.X;
								LinearPoint.Y = ((LineWithBaseP) locPoly[k]).P1.Y;
								LinearPoint.Z = 0.0;
								DPoint Point2      = new DPoint();
								Point2.X = ((LineWithBaseP) locPoly[k]).P2.X;
								Point2.Y = ((LineWithBaseP) locPoly[k]).P2.Y;
								Point2.Z = 0.0;
								DPoint NewBaseP      = new DPoint();
								NewBaseP.X   = ((LineWithBaseP) locPoly[k]).BP.X;
								NewBaseP.Y   = ((LineWithBaseP) locPoly[k]).BP.Y;
								NewBaseP.Z   = 0.0;
								// Non-solid lines are cut by HatchLine using the line's base
								// point, and every point it returns is appended; solid lines
								// append both endpoints.
								if (!((HatchPatternData) hatchPatternData[patternIndex]).lines.IsSolid())
								{
									((HatchPatternData) hatchPatternData[patternIndex]).lines.HatchLine(
										LinearPoint, 
										Point2, 
										NewBaseP, 
										poly);
									for (n = 0; n < poly.Count; n++)
									{
										parsedLines.Add((DPoint) poly[n]);
									}
								}
								else
								{
									DPoint tmpDPoint = LinearPoint;
									parsedLines.Add(tmpDPoint);
									tmpDPoint = Point2;
									parsedLines.Add(tmpDPoint);
								}
							}
						}
					}
					else
					{
						// Without dashes, each clipped segment adds its two endpoints, so every
						// consecutive pair of points forms one segment.
						for (k = 0; k < locPoly.Count; k++)
						{
							DPoint tmpPoint1 = new DPoint();
							tmpPoint1.X = ((LineWithBaseP) locPoly[k]).P1.X;
							tmpPoint1.Y = ((LineWithBaseP) locPoly[k]).P1.Y;
							tmpPoint1.Z = 0.0;
							parsedLines.Add(tmpPoint1);

							tmpPoint1 = new DPoint();
							tmpPoint1.X = ((LineWithBaseP) locPoly[k]).P2.X;
							tmpPoint1.Y = ((LineWithBaseP) locPoly[k]).P2.Y;
							tmpPoint1.Z = 0.0;
							parsedLines.Add(tmpPoint1);
						}
					}
				}
			}
			catch(Exception)
			{
			}
			finally
			{
				locPoly.Clear();
				vPoly.Clear();
				poly.Clear();
				tmpPoly1.Clear();
			}
		}
	}
}
