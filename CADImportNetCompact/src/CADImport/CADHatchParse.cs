/*
 * Clips one hatch line against closed boundary polylines and appends the crossing points to a
 * shared list. ParseLinesHatch tests every edge of each polyline, where the last point links back
 * to the first, for a parametric intersection with the hatch segment. When a crossing lands on a
 * vertex already found from the neighbouring edge, IsHatchLineBetweenBoundaryLines compares
 * directions to decide whether the repeat is dropped. Only the range appended in this call is then
 * sorted.
 */
using System;
using System.Collections;
using System.Drawing.Drawing2D;

namespace CADImport
{
	class CADHatchParse
	{
		/// <summary>
		/// Atan2 gives the direction from BegPt to EndPt in radians, within -π to π; for example
		/// (0,0) to (0,1) gives π/2.
		/// </summary>
		private static double GetAngle(CAD2DPoint BegPt, CAD2DPoint EndPt)
		{
			double dx, dy;
			dx = EndPt.X - BegPt.X;
			dy = EndPt.Y - BegPt.Y;
			return Math.Atan2(dy, dx);
		}
		//Calculates whether an hatch line  drowns between 2 points of the 
		//boundary line
		private static bool IsHatchLineBetweenBoundaryLines(CAD2DPoint CrossPt, CAD2DPoint LinePt, CAD2DPoint Boundary1Pt, CAD2DPoint Boundary2Pt)
		{
			double angle1 = GetAngle(CrossPt, Boundary1Pt);
			double angle2 = GetAngle(CrossPt, Boundary2Pt);
			double angle3 = GetAngle(CrossPt, LinePt);
			// angle4 points the opposite way from angle3, so both halves of the hatch line through
			// CrossPt are tested.
			double angle4;
			if (angle3 > 0)
				angle4 = angle3 - Math.PI;
			else
				angle4 = angle3 + Math.PI;

			double temp;
			// Ordering the pair keeps diff non-negative.
			if (angle2 < angle1)
			{
				temp = angle1;
				angle1 = angle2;
				angle2 = temp;
			}
			double diff = angle2 - angle1;
			// Opposite boundary directions mean a straight vertex, which any line through it
			// crosses.
			if (Math.Abs(diff - Math.PI) < CADConst.accuracy) 
				return true;
			else
			{
				// When the wedge from angle1 to angle2 is under π, either hatch direction must lie
				// strictly inside it. Otherwise the narrow wedge wraps across ±π, so lying outside
				// the range counts instead.
				if (diff < Math.PI)
				{
					if ((angle3 > angle1 && angle2 > angle3) ||
						(angle4 > angle1 && angle2 > angle4))
						return true;
					else
						return false;
				}
				else
				{
					if ((angle3 < angle1 || angle2 < angle3 ||
						angle4 < angle1 || angle2 < angle4))
						return true;
					else 
						return false;
				}
			}
		}
		
		/// <summary>
		/// Only appends to parsedLines. Entries before countStart are never read for matching or
		/// sorted.
		/// </summary>
		public static void ParseLinesHatch(ArrayList boundaryPolylines, LineWithBaseP hatchLine, ArrayList parsedLines)
		{
			if (boundaryPolylines.Count == 0)
				return;

			double a = -1, b = -1;
			double p;
			ArrayList polyline;
			bool bShouldSort = false;
			bool bIsFirst = false;
			ArrayList boundaryLinesHalf = new ArrayList();;

			CAD2DPoint hatchLineBegPt = new CAD2DPoint(hatchLine.P1.X, hatchLine.P1.Y);
			CAD2DPoint hatchLineEndPt = new CAD2DPoint(hatchLine.P2.X, hatchLine.P2.Y);

			int countStart = parsedLines.Count;
			for (int i = 0; i < boundaryPolylines.Count; i++)
			{
				polyline = (ArrayList)boundaryPolylines[i];
				if (polyline == null || polyline.Count == 0)
					continue;

				for (int j = 0; j < polyline.Count; j++)
				{
					CAD2DPoint Pt3, Pt4, Pt5;
					int shiftRight, shiftLeft;

					// The last point pairs with the first, closing the polyline.
					if (j == polyline.Count - 1) // last point
					{
						Pt3 = (CAD2DPoint)polyline[j];
						Pt4 = (CAD2DPoint)polyline[0];
					}
					else
					{
						Pt3 = (CAD2DPoint)polyline[j];
						Pt4 = (CAD2DPoint)polyline[j + 1];
					}
					CAD2DPoint Pt1 = hatchLineBegPt, Pt2 = hatchLineEndPt;
					CAD2DPoint BoundaryPt1 = Pt3, BoundaryPt2 = Pt4;

					// p is the cross product of the hatch and edge directions. Zero means they are
					// parallel, and the edge is skipped.
					p = ((Pt2.X - Pt1.X) * (BoundaryPt2.Y - BoundaryPt1.Y) - (Pt2.Y - Pt1.Y) * (BoundaryPt2.X - BoundaryPt1.X));

					if (p != 0)
					{
						try
						{
							// a is the position along the hatch line and b the position along the
							// edge. Hatch (0,0)-(10,0) with edge (5,-1)-(5,1) gives p=20, a=0.5,
							// b=0.5, and Pt5=(5,0).
							a = (((Pt1.Y - BoundaryPt1.Y) * (BoundaryPt2.X - BoundaryPt1.X) - (Pt1.X - BoundaryPt1.X) * (BoundaryPt2.Y - BoundaryPt1.Y)) / p);
							b = (((Pt1.Y - BoundaryPt1.Y) * (Pt2.X - Pt1.X) - (Pt1.X - BoundaryPt1.X) * (Pt2.Y - Pt1.Y)) / p);
						}
						catch
						{
							continue;
						}
						if (a >= 0 - CADConst.accuracy &&
							a <= 1 + CADConst.accuracy &&
							b >= 0 - CADConst.accuracy &&
							b <= 1 + CADConst.accuracy
							)
						{
							Pt5 = new CAD2DPoint(hatchLine.P1.X + a * (hatchLine.P2.X - hatchLine.P1.X),
								hatchLine.P1.Y + a * (hatchLine.P2.Y - hatchLine.P1.Y));

							CAD2DPoint CrossPt = Pt5;
							CAD2DPoint PrevBoundaryPt, NextBoundaryPt, NextBoundaryPt2;

							bool isPointAlreadyAvailable = false;
							CAD2DPoint existingPt = new CAD2DPoint();
							int existingPtIndex = 0;

							// Because we are calculation intersection points in turn for each boundary line
							// The same intersection point of 2 neiborhood boundary lines will be calculated
							// twice. To avoid it we check every found intersection point.
							// We shouldn't forget also about degenerated polylins, when they intersect.

							for (shiftLeft = countStart; shiftLeft < parsedLines.Count; shiftLeft++)
								if (Math.Abs(CrossPt.X - ((CAD2DPoint)parsedLines[shiftLeft]).X) < CADConst.accuracy &&
									Math.Abs(CrossPt.Y - ((CAD2DPoint)parsedLines[shiftLeft]).Y) < CADConst.accuracy)
								{
									// If several earlier points match, the last index is kept.
									isPointAlreadyAvailable = true;
									existingPt = (CAD2DPoint)parsedLines[shiftLeft];
									existingPtIndex = shiftLeft;
								}

							// existingPt stays the default when no match was found. Only a
							// repeated crossing at an edge endpoint reaches the vertex check.
							if (!existingPt.IsZeroPoint &&
								(((Math.Abs(CrossPt.X - BoundaryPt1.X) < CADConst.accuracy) && (Math.Abs(CrossPt.Y - BoundaryPt1.Y) < CADConst.accuracy)) ||
								((Math.Abs(CrossPt.X - BoundaryPt2.X) < CADConst.accuracy) && (Math.Abs(CrossPt.Y - BoundaryPt2.Y) < CADConst.accuracy))))
							{
								if (parsedLines.Count - countStart >= 1 &&
									((Math.Abs(CrossPt.X - ((CAD2DPoint)parsedLines[parsedLines.Count - 1]).X) < CADConst.accuracy) &&
									(Math.Abs(CrossPt.Y - ((CAD2DPoint)parsedLines[parsedLines.Count - 1]).Y) < CADConst.accuracy) ||
									isPointAlreadyAvailable == true))
								{ // Skip the corner points
									shiftRight = 1; // calculate offset right
									if ((Math.Abs(CrossPt.X - ((CAD2DPoint)parsedLines[parsedLines.Count - 1]).X) < CADConst.accuracy) &&
									(Math.Abs(CrossPt.Y - ((CAD2DPoint)parsedLines[parsedLines.Count - 1]).Y) < CADConst.accuracy))
									{
										// The crossing equals the last added point. Walk back over
										// repeated vertices for the previous distinct point, then
										// pair it with the edge end.
										NextBoundaryPt2 = BoundaryPt1;
										NextBoundaryPt = NextBoundaryPt2;
										if (j - shiftRight >= 0)
										{
											NextBoundaryPt2 = (CAD2DPoint)polyline[j - shiftRight]; // search prev point
											while (NextBoundaryPt2.X == NextBoundaryPt.X &&
												NextBoundaryPt2.Y == NextBoundaryPt.Y)
											{
												NextBoundaryPt = NextBoundaryPt2;
												shiftRight++;

												NextBoundaryPt2 = (CAD2DPoint)polyline[j - shiftRight]; // search prev point
											}
										}
										NextBoundaryPt = BoundaryPt2;
									}
									else
									{
										// The matched earlier point stored its edge end in
										// boundaryLinesHalf. Walk forward past repeats, then pair
										// with this edge start.
										NextBoundaryPt2 = (CAD2DPoint)boundaryLinesHalf[existingPtIndex - countStart];
										NextBoundaryPt = NextBoundaryPt2;
										if (j + shiftRight < polyline.Count - 1)
										{
											NextBoundaryPt2 = (CAD2DPoint)polyline[j + shiftRight]; // search next point
											while (NextBoundaryPt2.X == NextBoundaryPt.X &&
												NextBoundaryPt2.Y == NextBoundaryPt.Y)
											{
												NextBoundaryPt = NextBoundaryPt2;
												shiftRight++;

												NextBoundaryPt2 = (CAD2DPoint)polyline[j + shiftRight]; // search next point
											}
										}
										NextBoundaryPt = BoundaryPt1;
									}

									// The reference direction needs a hatch endpoint that differs
									// from the crossing.
									PrevBoundaryPt = hatchLineEndPt;
									if (Math.Abs(hatchLineEndPt.X - CrossPt.X) < CADConst.accuracy && Math.Abs(hatchLineEndPt.Y - CrossPt.Y) < CADConst.accuracy)
										PrevBoundaryPt = hatchLineBegPt;

									// If the hatch line runs between the two boundary directions,
									// the vertex is already recorded and the repeat is dropped.
									// Otherwise it is added a second time.
									if (IsHatchLineBetweenBoundaryLines(CrossPt, PrevBoundaryPt, NextBoundaryPt2, NextBoundaryPt))
										continue;
								}
							}


							// Any Y change among added points turns on the extra Y sort.
							if (bIsFirst &&
								Pt5.Y != ((CAD2DPoint)parsedLines[parsedLines.Count - 1]).Y)
								bShouldSort = true;
							parsedLines.Add(Pt5);
							// This list runs parallel to parsedLines from countStart, so index
							// existingPtIndex - countStart finds a point's edge end.
							boundaryLinesHalf.Add(Pt4);
							bIsFirst = true;
						}
					}
				}
			}
			if (parsedLines.Count == 0)
				return;
			// Sorting needs at least two new points. Points are sorted by X, then again by Y over
			// the same range.
			if (countStart < parsedLines.Count - 1)
			{
				CADConst.SortList(parsedLines, new CADConst.CADListSortCompare(CADConst.Compare2DPointByXCoord), countStart, parsedLines.Count - 1);
				if (bShouldSort)
					CADConst.SortList(parsedLines, new CADConst.CADListSortCompare(CADConst.Compare2DPointByYCoord), countStart, parsedLines.Count - 1);
			}
			boundaryLinesHalf.Clear();
		}
	}
}
