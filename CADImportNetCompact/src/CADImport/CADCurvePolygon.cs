/*
 * Holds boundary loops as lists of CAD2DCurve segments, applies an elevation and extrusion
 * transform around drawing, and turns each loop into an ordered point polyline.
 * MakeBorderPolylines reorders each loop so consecutive segments touch within cnstAccuracy. It
 * moves segments that join neither end of the chain into a new loop inserted right after the
 * current one, then flattens the loop into boundaryPolylines. The helpers share the scratch fields
 * vList, cnt, vHatchSegment, vLastPoint, vLastPointType and vPolylineList, so each must be called
 * only after the fields it reads are set. Invoke, IsInvoke and GetBoxPoints swap the converter
 * matrix for the base call and restore it afterwards.
 */
using System;
using System.Collections;
using System.Drawing;

namespace CADImport
{
	public class CADCurvePolygon: CADGradientPolygon
	{
		/// <summary>
		/// Largest gap between segment endpoints that still counts as a join; GetIndexOfNeighbour
		/// compares strictly, so a gap of exactly 0.0005 does not join.
		/// </summary>
		private const double cnstAccuracy       = 0.0005;
		public  ArrayList    BoundaryData       { get { return boundaryData; } }
		public  DPoint       Elevation          { get { return elevation; }    set { elevation = value; }}
		public  DPoint       Extrusion          { get { return extrusion; }    set { extrusion = value; }}

		/// <summary>
		/// One entry per boundary loop, each an ArrayList or CAD2DBoundaryList of CAD2DCurve
		/// segments; MakeBorderPolylines reorders these lists in place and may insert new ones.
		/// </summary>
		private ArrayList boundaryData;
		private DPoint    elevation;
		private DPoint    extrusion;
		private CADMatrix matrix;
		/// <summary>
		/// Converter matrix that was in force before Invoke added this entity's transform; while
		/// null, IsInvoke and GetBoxPoints use the converter matrix unchanged.
		/// </summary>
		private CADMatrix prevMatrixPtr;
		/// <summary>
		/// Index of the last segment of vList; it bounds the neighbour search in
		/// GetIndexOfNeighbour.
		/// </summary>
		private int       cnt;
		private int       vCnt;
		private int       vIndexD;
		private int       vIndex;
		private CAD2DCurve vHatchSegment;
		private ArrayList vPolylineList;
		private double    vD;
		private CAD2DBoundaryList vList;
		private CAD2DPoint vLastPoint;
		private bool      vLastPointType;
		private double[]  vDistance = new double[2];

		public CADCurvePolygon()
		{
			boundaryData = new ArrayList();
			extrusion    = new DPoint(0.0, 0.0, 1.0);
			// Starts as identity so BoxTransformation and AssignEntity have a valid matrix before
			// CalcFMatrix runs.
			matrix       = new CADMatrix();
            matrix.IdentityMat();
            gradientColor = Color.Empty;
		}

		public override void Destroy()
		{
			ClearBoundaryData();
		}

		protected override void CalcFMatrix()
		{
			if (CADConst.Extruded(extrusion) || CADConst.NotZeroPoint(elevation))
			{
				// Combines the StdMat built from elevation with the matrix derived from the
				// extrusion vector; when neither applies, matrix keeps its previous value.
				matrix = CADMatrix.MatXMat(CADMatrix.StdMat(CADConst.cnstFPointOne, elevation), CADMatrix.MatFromExtr(extrusion, 0.0));
				if (prevMatrixPtr == null)
				{
					prevMatrixPtr = new CADMatrix();
					prevMatrixPtr.IdentityMat();
				}
			}
		}

		protected override void ClearBoundaryData()
		{
			if (boundaryData == null || boundaryData.Count == 0)
			{
				return;
			}
			boundaryData.Clear();
		}

		protected override void BoxTransformation(CADConverter converter)
		{
			// Box corners are moved through the extrusion matrix only outside pure import mode.
			if (converter.ImportMode != ImportMode.Import)
			{
				if (CADConst.Extruded(extrusion) || CADConst.NotZeroPoint(elevation))
				{
					CADConst.TransRectCorners(ref box, matrix);
				}
			}
		}

		internal override void Invoke(CADConverter AConverter, CADEntityProc Proc)
		{
			if (CADConst.Extruded(extrusion) || CADConst.NotZeroPoint(elevation))
			{
				// Remembers the outer matrix so later IsInvoke and GetBoxPoints calls see it
				// without this entity's transform.
				prevMatrixPtr               = AConverter.Params.matrix;
				// Snapshot of all params; CopyConv restores it after the base call, so the insert
				// and scale resets below do not carry over to later entities.
				CADIterate oldIterate       = (CADIterate) AConverter.Params.Clone();
				AConverter.Params.matrix    = CADMatrix.MatXMat(matrix, AConverter.Params.matrix);
				AConverter.Params.insert    = null;
				AConverter.Params.xScale    = 0.0F;
				AConverter.Params.yScale    = 0.0F;
				base.Invoke(AConverter, Proc);
				CADConst.CopyConv(AConverter, oldIterate);
			}
			else
			{
				base.Invoke(AConverter, Proc);
			}
		}

		internal override bool IsInvoke(CADConverter AConverter)
		{
			bool isIn = false;
			if (prevMatrixPtr != null && AConverter.ImportMode != ImportMode.Import)
			{
				// The clone restored afterwards keeps the converter matrix unchanged once the base
				// test has run.
				CADMatrix oldMatrix      = (CADMatrix) AConverter.Params.matrix.Clone();
				AConverter.Params.matrix = prevMatrixPtr;
				isIn                     = base.IsInvoke(AConverter);
				AConverter.Params.matrix = (CADMatrix) oldMatrix.Clone();
			}
			else
			{
				isIn = base.IsInvoke(AConverter);
			}

			return isIn;
		}

		public override bool GetBoxPoints(FPointProc Proc, bool Full)
		{
			bool proccessed;
			if (prevMatrixPtr != null)
			{
				CADMatrix oldMatrix   = (CADMatrix) converter.Params.matrix.Clone();
				converter.Params.matrix = prevMatrixPtr;
				proccessed = base.GetBoxPoints(Proc, Full);
				converter.Params.matrix = (CADMatrix) oldMatrix.Clone();
			}
			else
			{
				proccessed = base.GetBoxPoints(Proc, Full);
			}

			return proccessed;
		}

		internal override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (!(source is CADCurvePolygon))
			{
			  return;
			}

			CADCurvePolygon src = (CADCurvePolygon) source;
			// Existing loops are dropped before copying; null or empty source loops are skipped,
			// so loop indices can differ from the source's.
			if (boundaryData.Count != 0)
			{
				ClearBoundaryData();
				boundaryData = new ArrayList();
			}

            if (src.boundaryData != null)
            {
                boundaryData.Capacity = src.boundaryData.Count;
                ArrayList tmpList;
                ArrayList locBal;
                for (int i = 0; i < src.boundaryData.Count; i++)
                {
                    tmpList = (ArrayList)src.boundaryData[i];
                    if (tmpList != null && tmpList.Count != 0)
                    {
                        // A CAD2DBoundaryList keeps its boundaryType in the copy; plain lists stay
                        // plain.
                        if (tmpList is CAD2DBoundaryList)
						{
                            locBal = new CAD2DBoundaryList();
							((CAD2DBoundaryList) locBal).boundaryType = ((CAD2DBoundaryList) tmpList).boundaryType;
						}
						else
						{
                            locBal   = new ArrayList();
						}
                        boundaryData.Add(locBal);
                        locBal.Capacity = tmpList.Count;
                        for (int j = 0; j < tmpList.Count; j++)
                        {
                            vHatchSegment = (CAD2DCurve)tmpList[j];
                            locBal.Add(vHatchSegment);
                        }
                    }
                }
            }
            elevation = src.elevation;
			extrusion = src.extrusion;
			matrix    = (CADMatrix) src.matrix.Clone();
			layer     = src.layer;
		}

		private void  BoundaryLoaded(int m)
		{
			// The argument is overwritten: the loop starts at 0, stops at the first null loop, and
			// calls Loaded on each segment of each list from last to first.
			for (m = 0; m < boundaryData.Count && boundaryData[m] != null; m++)
			{
				vList = (CAD2DBoundaryList) boundaryData[m];
				for (int n = vList.Count - 1; n >= 0; n--)
				{
					((CAD2DCurve) vList[n]).Loaded();
				}
			}
		}

		private void CopyForWard()
		{
			// Appends points 0..vCnt of vHatchSegment in their own order; CopyBackWard appends the
			// same points reversed.
			for (int k = 0; k <= vCnt; k++)
			{
				vPolylineList.Add(vHatchSegment.GetPoints(k));
			}
		}

		private void CopyBackWard()
		{
			for (int k = vCnt; k >= 0; k--)
			{
				vPolylineList.Add(vHatchSegment.GetPoints(k));
			}
		}

		private double Distance(CAD2DPoint AP1, CAD2DPoint AP2)
		{
			return Math.Sqrt(CADConst.Sqr(AP1.X - AP2.X) + CADConst.Sqr(AP1.Y-AP2.Y));
		}

		private CAD2DPoint GetEndOrStartPoint(CAD2DCurve curve, bool isEnd)
		{
			if (isEnd)
			{
				return curve.EndPoint;
			}
			return curve.StartPoint;
		}

		/// <summary>
		/// Flattens vList into vPolylineList, orienting every segment after the first so that its
		/// nearer endpoint follows the last copied point. Example: last point (5,0), segment start
		/// (0,5), end (5,0.1) gives distances 7.07 and 0.1, so the segment is copied backward. Each
		/// segment's points are cleared once they are copied.
		/// </summary>
		private void CopyPoints()
		{
			cnt = vList.Count - 1;

			int prevPointIndex;
			for (int n = 0; n <= cnt; n++)
			{
				vHatchSegment = (CAD2DCurve) vList[n];
				vCnt = vHatchSegment.Count - 1;
				if (n > 0)
				{
					prevPointIndex = CADConst.Last(vPolylineList);
					vDistance[0]   = Distance(vHatchSegment.StartPoint, (CAD2DPoint) vPolylineList[prevPointIndex]);
					vDistance[1]   = Distance(vHatchSegment.EndPoint, (CAD2DPoint) vPolylineList[prevPointIndex]);
					if (vDistance[0] < vDistance[1])
					{
						CopyForWard();
					}
					else
					{
						CopyBackWard();
					}
				}
				else
				{
					CopyForWard();
				}
				vHatchSegment.ClearPoints();
			}
		}

		/// <summary>
		/// Searches only segments after i, up to cnt, for the endpoint closest to vLastPoint,
		/// accepting it only when it is nearer than cnstAccuracy; returns -1 if none qualifies. On
		/// a match, vLastPointType becomes true if the start was the nearer end, so the chain
		/// continues from that segment's end point.
		/// </summary>
		private int GetIndexOfNeighbour(int i)
		{
			vD  = cnstAccuracy;
			int vNewIndex = -1;
			for (int k = i+1; k <= cnt; k++)
			{
				vHatchSegment = (CAD2DCurve) vList[k];
				vDistance[0]  = Distance(vLastPoint, vHatchSegment.StartPoint);
				vDistance[1]  = Distance(vLastPoint, vHatchSegment.EndPoint);
				// 0 when the start is nearer or both ends are equally near, 1 when the end is
				// nearer.
				vIndexD       = Convert.ToInt32(vDistance[0] > vDistance[1]);
				if (vD > vDistance[vIndexD])
				{
					vD             = vDistance[vIndexD];
					vNewIndex      = k;
					vLastPointType = !Convert.ToBoolean(vIndexD);
				}
			}
			return vNewIndex;
		}

		protected override void MakeBorderPolylines(CADConverter converter)
		{
			if (boundaryData == null)
			{
			  return;
			}

			if (boundaryPolylines != null)
			{
				boundaryPolylines.Clear();
			}

			CAD2DBoundaryList newBoundList;
			bool locType = true;

			int vBoundIndex = 0;
			// Loads every segment before any reordering; the argument value has no effect.
			BoundaryLoaded(vBoundIndex);
			vBoundIndex = 0;

			// Processing stops at the first null or empty loop, so later loops, including ones
			// inserted below, are reached only if every earlier loop is non-empty.
			while (vBoundIndex < boundaryData.Count && boundaryData[vBoundIndex] != null && ((ArrayList) boundaryData[vBoundIndex]).Count > 0)
			{
				vList = (CAD2DBoundaryList) boundaryData[vBoundIndex];
				if (vList.IsTextBox)
				{
					vBoundIndex++;
					continue;
				}

				vPolylineList = new ArrayList();
				boundaryPolylines.Add(vPolylineList);

				// true makes the chain grow from the end point of the first segment.
				vLastPointType = locType;
				cnt            = vList.Count - 1;
				// Greedy chaining: the segment touching the free end of vList[k] is swapped into
				// k+1, so a fully joined loop ends up in walking order.
				for (int k = 0; k < vList.Count - 1; k++)
				{
					vLastPoint = GetEndOrStartPoint((CAD2DCurve) vList[k], vLastPointType);
					vIndex     = GetIndexOfNeighbour(k);

					if (vIndex > -1)
					{
						vHatchSegment = (CAD2DCurve) vList[k+1];
						vList[k+1]    = vList[vIndex];
						vList[vIndex] = vHatchSegment;
					}
					else
					{
						// No forward neighbour: the chain is grown backwards from the start of
						// vList[0], moving each found segment to the front and counting it in k.
						vLastPointType = !locType;
						do
						{
							vLastPoint = GetEndOrStartPoint((CAD2DCurve) vList[0], vLastPointType);
							vIndex     = GetIndexOfNeighbour(k);
							if (vIndex > -1)
							{
								vHatchSegment = (CAD2DCurve) vList[vIndex];
								vList.RemoveAt(vIndex);
								vList.Insert(0, vHatchSegment);
								k++;
							}
						}
						while (vIndex > 0);
            
						// Every segment is now chained, so nothing is split off.
						if (k >= cnt)
						{
							break;
						}
            
						// Segments that joined neither end form a new loop with the same
						// boundaryType, placed directly after this one so the outer loop handles
						// it next. Example: 5 segments with k ending at 2 moves segments 3 and 4
						// into the new list.
						newBoundList            = new CAD2DBoundaryList();
						newBoundList.boundaryType = vList.boundaryType;
						boundaryData.Insert(vBoundIndex + 1, newBoundList);
						newBoundList.Capacity = cnt - k;
						for (int m = k + 1; m < vList.Count; m++)
						{
							newBoundList.Add(vList[m]);
						}
            
						vList.RemoveRange(k + 1, vList.Count - k - 1);
						break;
					}
				}
				// CopyPoints recomputes cnt from the possibly shortened vList.
				CopyPoints();
				vBoundIndex++;
			}
		}
	}
}
