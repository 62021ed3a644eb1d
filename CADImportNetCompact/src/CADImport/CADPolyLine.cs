/*
 * Turns the CADVertex children collected by AddEntity into drawable geometry when Loaded runs.
 * Loaded settles handle and layer, then ReloadPolyPoints rebuilds the flat point list through
 * DoVertexes and DoArrows. DoVertexes expands bulged segments into arc points via
 * ApplyBulgeByPoint and dashed line types into dash points; DoArrows builds width outlines.
 * CreateDottedList, DoZThick and ApplyBox then finish the dash list, thickness copies and bounding
 * box, in that order. In Import mode the same pass builds separate CADLine and CADArc entities,
 * and the converter's AllArcsAsCurves setting decides whether Entities, Count and Iterate expose
 * those or the raw vertices.
 */
using System;
using System.Collections;
using System.Drawing;


namespace CADImport
{
	/// <summary>
	/// Заменяет CAD-сущности: LWPOLYLINE, POLYLINE
	/// </summary>
	public class CADPolyLine : CADGroup
	{
		internal float startW;
		internal float endW;
		internal bool closed;
		/// <summary>
		/// Filled by DoArrows when every segment has the same nonzero width; ApplyBox then pushes
		/// each side of the box out by half of it.
		/// </summary>
		private float globalW;
		// Если внутри группы все вершины с нулевыми координатами, то 
		// группу можно не рисовать. 
		// Признак в том, что была вершина с ненулевыми координатами. 
		internal bool nonZero;
		// Если стрелки отсутствуют, arrows = null. 
		private CADDPointCollection arrows;
		/// <summary>
		/// Bit 32 is what IsMeshNClosed tests, and GetIsPolyFaceMesh needs the whole value to equal
		/// 64; Loaded overwrites it with 32 for a thick polyline that is not a mesh.
		/// </summary>
		private int flags;

		//	В полигональной сетке справедливо равенство:
		//		N(вершин) = meshM * meshN
		private int meshM;
		private int meshN;

		/// <summary>
		/// Lines and arcs made in Import mode; created on first use, released at each reload and
		/// exposed by Entities and Iterate only when AllArcsAsCurves is off.
		/// </summary>
		private CADEntityCollection polyLineEntities;

		// Список индексов, очищается явно.  
		private ArrayList polyFaceVertexIndexes;

		/// <summary>
		/// Either a separate list of dash points or, after CreateDottedList, the very same object
		/// as polyPoints, so code that frees or extends it compares the references first.
		/// </summary>
		internal CADDPointCollection dottedSingPts;

		/// <summary>
		/// Expanded outline: one point per straight vertex and, for each bulged segment, its start
		/// point, numberOfParts - 1 arc points and its end point.
		/// </summary>
		internal CADDPointCollection polyPoints;

		/// <summary>
		/// Holds color, line type, thickness, extrusion, handle and layer; several properties here
		/// only forward to it.
		/// </summary>
		internal CADPenLine pen;

		/// <summary>
		/// Arc subdivision count from the last non-mesh DoVertexes pass; the polygon-mesh path
		/// leaves it unchanged.
		/// </summary>
		internal int numberOfParts;

		public CADDPointCollection Arrows
		{
			get { return arrows; }
			set { arrows = value; }
		}

		public bool Closed
		{
			get { return closed; }
			set { closed = value; }
		}

		public CADDPointCollection DottedSingPts
		{
			get { return dottedSingPts; }
		}

		public DPoint Extrusion
		{
			get { return pen.extrusion; }
			set { pen.extrusion = value; }
		}

		public int Flags
		{
			get { return flags; }
			set { flags = value; }
		}

		public float GlobalWidth
		{
			get { return globalW; }
			set { globalW = value; }
		}

		public bool IsMeshMClosed
		{
			get { return GetIsMeshMClosed(); }
		}

		public bool IsMeshNClosed
		{
			get { return GetIsMeshNClosed(); }
		}

		public bool IsPolygonMesh
		{
			get
			{
				// Needs both sizes above one and their product to match the point count; for
				// example meshM 3 and meshN 4 require 12 points. DoVertexes makes its own test
				// against the vertex count instead.
				bool result = meshM > 1 && meshN > 1;
				if (polyPoints != null)
				{
					result = result && (meshM * meshN == polyPoints.Count);
				}
				return result;
			}
		}

		public bool IsPolyFaceMesh
		{
			get { return GetIsPolyFaceMesh(); }
		}

		public bool IsPolyZThickness
		{
			get { return !(pen.ZThick == 0); }
		}

		public  sgLines Lines
		{
			get { return pen.Lines; }
			set { pen.Lines = value; }
		}

		//	Этот блок необходим для работы с Polygon Mesh
		public int MeshM
		{
			get { return meshM; }
			set { meshM = value; }
		}

		public int MeshN
		{
			get { return meshN; }
			set { meshN = value; }
		}
    
		public CADPenLine Pen
		{
			get { return pen; }
		}

		public ArrayList PolyFaceVertexIndexes
		{
			get { return polyFaceVertexIndexes; }
		}

		public CADEntityCollection PolyLineEntities
		{
			get { return polyLineEntities; }
		}

		public CADDPointCollection PolyPoints
		{
			get { return polyPoints; }
		}

		/// <summary>
		/// Always the raw vertex list, unlike Entities, which may switch to the generated lines and
		/// arcs.
		/// </summary>
		public CADEntityCollection Vertexes
		{
			get { return entities; }
		}

		public override Color Color
		{
			get { return pen.Color; }
			set { pen.Color = value; }
		}

		public override int Count
		{
			get { return GetCount(); }
		}

		// Этот блок  позволяет  создавать  одиночную  сущность  
		// CADImport-а  для  всей  сложной  полилинии:
		public override CADEntityCollection Entities
		{
			// With a converter that has AllArcsAsCurves off this returns the generated entities,
			// which is null when none were built.
			get 
			{
				if (Converter != null && !Converter.AllArcsAsCurves)
				{
					return polyLineEntities;
				}
				return entities;
			}
		}

		//
		// Constructor
		//
		public CADPolyLine()
		{
			// Created here because many properties and Loaded dereference pen and polyPoints
			// without checking for null.
			pen = new CADPenLine();
			polyPoints = new CADDPointCollection();
		}

		// Этот блок  позволяет  создавать  одиночную  сущность  
		// CADImport-а  для  всей  сложной  полилинии:
		private int GetCount()
		{
			// Mirrors the Entities switch, counting zero when no generated list exists.
			int result = base.Count;
			if (Converter != null && !Converter.AllArcsAsCurves)
			{
				if (polyLineEntities != null)
				{
					result = polyLineEntities.Count;
				}
				else
				{
					result = 0;
				}
			}
			return result;
		}
	
		private bool GetIsPolyFaceMesh()
		{
			bool result;
			if (polyFaceVertexIndexes == null)
			{
				result = false;
			}
			else
			{
				// The index list exists only after a vertex with flags 128 was seen, and
				// AddPolyFaceVertex adds four indices per such vertex, so one face vertex already
				// meets the Count >= 2 test.
				result = flags == 64 && ((meshM > 1 && meshN >= 1) || (polyFaceVertexIndexes.Count >= 2));
			}
			return result;
		}

		private bool GetIsMeshMClosed()
		{
			return Closed;
		}

		private bool GetIsMeshNClosed()
		{
			return (flags & 32) != 0;
		}

		//
		//
		// 	Добавляет экструзию ко всем точкам полилинии:
		//
		protected void DoExtrusions()
		{
			// DPoint is a value type, so each point is copied out, extruded through ref and
			// written back; without the write-back the list would stay unchanged.
			if (CADConst.Extruded(Extrusion))
			{
				for (int i = 0; i < polyPoints.Count; i++)
				{
					DPoint point = polyPoints[i];
					CADConst.DoExtrusion(ref point ,Extrusion);
					polyPoints[i] = point;
				}
			}
		}

		/// <summary>
		/// Order matters: pen.SetLines precedes the line scale, the point list is rebuilt before
		/// CreateDottedList may alias it and before DoZThick doubles it, and ApplyBox comes last so
		/// the box covers the thickness copies.
		/// </summary>
		public override void Loaded(CADConverter AConverter)
		{
			converter = AConverter;

			box = CADConst.BadRect();
			if (handle == -1)
			{
				// With no handle of its own the polyline takes handle and paper space from the
				// pen.
				handle = pen.Handle;
				paperSpace = pen.PaperSpace;
			}
			pen.SetLines();
			if (layer == null)
			{
				layer = pen.Layer;
			}
			if (layer == null)
			{
				// Falls back to the layer named 0 when neither the polyline nor its pen carries
				// one.
				layer = AConverter.LayerByName("0");
			}	

			if (IsPolyZThickness && !IsPolygonMesh)
			{
				// Setting bit 32 makes IsMeshNClosed true, so DoVertexes joins the last vertex
				// back to the first even though closed is cleared.
				flags = 32;
				closed = false;
			}

			Lines.scale = AConverter.LScale * lineTypeScale;
			ReloadPolyPoints();
			CreateDottedList();
			DoZThick();

			ApplyBox();
			// nonZero only ever becomes true, in AddEntity and ApplyBox; with every point at the
			// origin the box stays BadRect.
			if (!nonZero)
			{
				box = CADConst.BadRect();
			}
		}

		protected virtual void ReloadPolyPoints()
		{
			// polyPoints is cleared in place while the index list and generated entities are
			// released and rebuilt lazily; with no vertices nothing else runs, leaving an empty
			// outline and no arrows.
			CADConst.ClearRecordList(polyPoints);
			CADConst.FreeRecordList(polyFaceVertexIndexes);
			CADConst.FreeRecordList(polyLineEntities); 
			if (entities.Count == 0)
			{
				return;
			}
			DoVertexes();
			DoArrows();
		}

		private bool IsSplineFrameControlPoint(CADVertex aVertex)
		{
			return (aVertex.Flags & 16) != 0;   //CADVertex ,spline frame CONTROLLING POINT
		}

		/// <summary>
		/// Exact comparison: a vertex with 128 plus any other bit is treated as an ordinary point.
		/// </summary>
		private bool IsPolyfaceMeshVertex(CADVertex aVertex)
		{
			return aVertex.Flags == 128; //PolyFace meshDefining vertex  cadvertex flags
		}

		private void AddPointToPolyPoints(DPoint aP)
		{
			polyPoints.Add(aP);
		}

		/// <summary>
		/// Appends the vertex's four indices in order, so the list length is four times the number
		/// of face vertices.
		/// </summary>
		private void AddPolyFaceVertex(int aIndex)
		{
			if (polyFaceVertexIndexes == null)
			{
				polyFaceVertexIndexes = new ArrayList();
			}
			polyFaceVertexIndexes.Add(
				((CADVertex)Vertexes[aIndex]).PolyFaceVertexIndex1);
			polyFaceVertexIndexes.Add(
				((CADVertex)Vertexes[aIndex]).PolyFaceVertexIndex2);
			polyFaceVertexIndexes.Add(
				((CADVertex)Vertexes[aIndex]).PolyFaceVertexIndex3);
			polyFaceVertexIndexes.Add(
				((CADVertex)Vertexes[aIndex]).PolyFaceVertexIndex4);
		}

		private void ApplyExtrusion(ref DPoint aPoint)
		{
			if (CADConst.Extruded(Extrusion))
			{
				CADExtrusion.DoExtrusion(ref aPoint, Extrusion);
			}
		}

		private void CreateLineByImport(DPoint Pt1, DPoint Pt2)
		{
			CADLine line = new CADLine();

			// OnCreate runs before pen, layer and points are copied, and Loaded after, so the line
			// derives its own state from the copied values.
			converter.OnCreate(line);

			line.Pen = pen.Pen;
			line.Lines = pen.Lines;
			line.LineTypeScale = lineTypeScale;
			line.Layer = layer;
			line.Visibility = visibility;
			line.PaperSpace = paperSpace;
			line.point = Pt1;
			line.point1 = Pt2;

			line.Loaded(converter);

			if (polyLineEntities == null) 
			{
				polyLineEntities = new CADEntityCollection();
			}
			polyLineEntities.Add(line);
		}

		// к концу коллекции
		private  void CopyData(CADDPointCollection aSource, CADDPointCollection aReceiver)
		{
			for(int i = aSource.Count, j = 0; j < i; j++)
			{
				aReceiver.Add(aSource[j]);
			}
		}

		// Угол к горизонтали ориентации двух точек:
		private  double Angle(double X0, double Y0, double X, double Y)
		{
			// Result lies in [0, 2π): for a point straight below the origin point Atan2 gives
			// -π/2, which becomes 3π/2.
			double alfa = Math.Atan2(Y - Y0, X - X0);
			if (alfa < 0)
			{
				alfa += 2 * Math.PI;
			}
			return alfa;
		}

		/// <summary>
		/// (A2, B2) is the arc midpoint, found by moving from the chord midpoint perpendicularly by
		/// Bulge half-chords, and the center lies on that perpendicular at (1 - Bulge²) / (2 *
		/// Bulge) half-chords, so Bulge must be nonzero, which DoVertexes ensures. Example: P1
		/// (0,0), P2 (2,0), Bulge 1 give midpoint (1,-1), center (1,0), radius 1 and start angle π
		/// moved to -π, so points run counterclockwise below the chord.
		/// </summary>
		private void ApplyBulgeByPoint(
			DPoint P1, DPoint P2, double Bulge, CADDPointCollection AList,int I, int ANumberOfCircleParts)
		{
			int j;
			CADArc arc;
			double CenterX, CenterY, Z0, DeltaZ, alfa0, alfa, EndAngle, StartAngle, DX;
			Double DY, factor, R, A2, B2;
			DPoint P;

			CenterX = (P1.X + P2.X) / 2;
			CenterY = (P1.Y + P2.Y) / 2;

			Z0 = P1.Z;
			// Z advances by one fifteenth of the rise per interior point, starting from P1.Z.
			DeltaZ = (P2.Z - Z0) / 15;

			factor = Bulge;
			DX = P1.X - CenterX;
			DY = P1.Y - CenterY;
			A2 = CenterX - factor * DY;
			B2 = CenterY + factor * DX;

			factor = (1 - factor * factor) / 2 / factor;
			CenterX = CenterX + factor * DY;
			CenterY = CenterY - factor * DX;

			DX = A2 - CenterX;
			DY = B2 - CenterY;
			R = Math.Sqrt(DX * DX + DY * DY);
			StartAngle = Angle(CenterX, CenterY, P1.X, P1.Y);
			EndAngle = Angle(CenterX, CenterY, P2.X, P2.Y);
			// These shifts make the sweep run counterclockwise for positive bulge and clockwise
			// for negative.
			if ((Bulge > 0) && (StartAngle > EndAngle))
			{
				StartAngle -= 2 * Math.PI;
			}
			if ((Bulge < 0) && (StartAngle < EndAngle))
			{
				EndAngle -= 2 * Math.PI;
			}

			if (converter.ImportMode == ImportMode.Import)
			{
				arc = new CADArc();
				converter.OnCreate(arc);
				arc.pen = pen; 
				arc.lineTypeScale = lineTypeScale; 
				arc.layer = layer;
				arc.visibility = visibility;
				arc.paperSpace = paperSpace;
				arc.Point = new DPoint(CenterX, CenterY, 0);
				arc.Radius = R;
				arc.StartAngle = CADConst.Degree(EndAngle);
				arc.EndAngle = CADConst.Degree(StartAngle);
				// The degree angles are swapped when needed so the arc is stored with StartAngle
				// not above EndAngle.
				if (arc.StartAngle > arc.EndAngle)
				{
					CADConst.SwapDouble(ref arc.startAngle, ref arc.endAngle);
				}
				arc.Loaded(converter);
				if (polyLineEntities == null)
				{
					polyLineEntities = new CADEntityCollection();
				}
				polyLineEntities.Add(arc);
			}

			AList.Add(P1);
			// EndAngle is reused as the signed step; the loop adds ANumberOfCircleParts - 1
			// interior points, so the list gains N + 1 points with both ends included.
			EndAngle = (StartAngle - EndAngle) / ANumberOfCircleParts;
			for (j = 0; j < ANumberOfCircleParts - 1; j++)
			{
				StartAngle -= EndAngle;
				alfa = Math.Sin(StartAngle);
				alfa0 = Math.Cos(StartAngle);
				P = new DPoint(CenterX + R * alfa0, CenterY + R * alfa, Z0);
				AList.Add(P);

				//	Set up the new Z value for the next point
				Z0 += DeltaZ;
			}
			AList.Add(P2);
		}	//	ApplyBulgeByPoint
	
		//	Формирует список точек полилинии:
		private void DoVertexes()
		{
			int j;
			CADDPointCollection aList1, aList2;
			DPoint PP1, PP2;
			double Bulge;
			bool NotSolid = false;

			bool bIsPolygonMesh = ((meshM * meshN) == entities.Count);
			NotSolid = !Lines.IsSolid();

			if (bIsPolygonMesh)
			{
				for (int i = 0; i < entities.Count; i++)
				{
					if (!IsSplineFrameControlPoint((CADVertex)Vertexes[i]))
					{
						if (!IsPolyfaceMeshVertex((CADVertex)Vertexes[i]))
						{
							AddPointToPolyPoints(
								((CADVertex)Vertexes[i]).point);
						}
						else
						{
							AddPolyFaceVertex(i);
						}
					}
				}
			}
			else
			{
				if (converter != null)
				{
					numberOfParts = converter.NumberOfPartsInCircle;
				}
				else
				{ 
					numberOfParts = CADConst.iDefaultNumberOfCircleParts;
				}

				if (dottedSingPts == null)
				{
					dottedSingPts = new CADDPointCollection();
				}	
				else
				{
					CADConst.ClearRecordList(dottedSingPts);
				}

				aList1 = new CADDPointCollection();
				aList2 = new CADDPointCollection();
				{
					int upToCount = entities.Count;
					for (int i=0;i<upToCount;i++)
					{
						if (!IsSplineFrameControlPoint((CADVertex)Vertexes[i]))
						{
							if (!IsPolyfaceMeshVertex((CADVertex)Vertexes[i]))
							{
								PP1 = ((CADVertex)Vertexes[i]).point;
								Bulge = ((CADVertex)Vertexes[i]).Bulge;
								if (i == entities.Count - 1)
								{
									if (IsMeshNClosed || Closed)
									{
										PP2 = ((CADVertex)Vertexes[0]).point;
									}
									else
									{
										ApplyExtrusion(ref PP1);
										AddPointToPolyPoints(PP1);
										continue;
									}
								}
								else
								{
									PP2 = ((CADVertex)Vertexes[i + 1]).point;
								}
								// Only when ComparePoint returns true is the segment expanded;
								// otherwise just the extruded start point is added.
								if (CADConst.ComparePoint(PP1, PP2))
								{
									if (Bulge == 0)
									{
										if (converter.ImportMode == ImportMode.Import)
										{
											CreateLineByImport(PP1, PP2);
										}
										// Only the start point goes into polyPoints; the end point
										// arrives as the next vertex's start.
										ApplyExtrusion(ref PP1);
										AddPointToPolyPoints(PP1);
										if (NotSolid)
										{
											ApplyExtrusion(ref PP2);
											// Dash points land in aList1, are appended to
											// dottedSingPts, and aList1 is emptied for the next
											// segment.
											Lines.Line(PP1, PP2, aList1);
											CopyData(aList1, dottedSingPts);
											aList1.Clear();
										}

									}
									else
									{
										ApplyBulgeByPoint(
											PP1, PP2, Bulge, aList2, i, numberOfParts);
								
										{
							
											// Arc points are extruded in place before feeding both
											// the dash pattern and polyPoints, so both hold
											// extruded coordinates.
											int upToCount1 = aList2.Count;
											for (j = 0; j < upToCount1; j++)
											{
												DPoint PPointVal = aList2[j];
												ApplyExtrusion(
													ref PPointVal);
												aList2[j] = PPointVal;
											}
										}
										if (NotSolid)
										{
											Lines.Curve(aList2, aList1, false);
											CopyData(aList1, dottedSingPts);
											aList1.Clear();
										}
										// Unlike a straight segment, the bulge list includes its
										// end point, so that point appears again as the next
										// vertex's start.
										CopyData(aList2, polyPoints);
										aList2.Clear();
									}
								}
								else
								{
									ApplyExtrusion(ref PP1);
									AddPointToPolyPoints(PP1);
								}
							}
							else
							{
								AddPolyFaceVertex(i);
							}
						}
					}
				}
				CADConst.FreeRecordList(aList2);
				CADConst.FreeRecordList(aList1);
			}
		}	//	DoVertexes


		/// <summary>
		/// Rebuilds the box from polyPoints, then lets the pen add thickness; for example globalW 2
		/// widens every side by 1, top raised and bottom lowered.
		/// </summary>
		private void ApplyBox()
		{
			box = CADConst.BadRect();
			
			{
				for(int i = 0; i < polyPoints.Count; i++)
				{
					CADConst.ExpandDRect(ref box,polyPoints[i]);
					//	Есть точки с ненулевыми координатами:
					nonZero = (nonZero || CADConst.NotZeroPoint(polyPoints[i]));
				}	
			}
			pen.AddThick(ref box);
			if (globalW != 0)
			{
				float deltaDelta;
				deltaDelta = globalW / 2;	
				box.left	= box.left - deltaDelta;
				box.top		= box.top + deltaDelta;
				box.right	= box.right + deltaDelta;
				box.bottom	= box.bottom - deltaDelta;		
			}
		}	//	ApplyBox


		/// <summary>
		/// Offsets the vertex by half of Width along the left normal (-DY, DX) of the unit
		/// direction; a negative Width gives the right side. Example: direction (1,0) and Width 2
		/// give (x, y + 1).
		/// </summary>
		private  void AddPt(CADVertex V, double Width, double DX, double DY)
		{
			Width = Width / 2;
			DPoint tr = new DPoint(V.point.X - DY * Width, V.point.Y + DX * Width, V.point.Z);	
			arrows.Add(tr);
 
		}

		/// <summary>
		/// Same center construction as ApplyBulgeByPoint, returning the center at P1's height.
		/// </summary>
		private DPoint PointCenter(DPoint P1, DPoint P2, double Bulge)
		{
			DPoint SelfPoint;
			DPoint R;
			double SelfBulge;

			R = new DPoint();
			R.X = (P1.X + P2.X) / 2;
			R.Y = (P1.Y + P2.Y) / 2;
			R.Z = P1.Z;
			SelfPoint.Z = (P2.Z - R.Z) / 15;
			SelfBulge = Bulge;
			SelfPoint.X = P1.X - R.X;
			SelfPoint.Y = P1.Y - R.Y;
			SelfBulge = (1 - SelfBulge * SelfBulge) / 2 / SelfBulge;
			R.X = R.X + SelfBulge * SelfPoint.Y;
			R.Y = R.Y - SelfBulge * SelfPoint.X;
			return R;
		}

		// Угол к горизонтали точки относительно центра: 
		private double  Angle(DPoint aPoint, DPoint aPointCenter)
		{
			double  result;
			result = Math.Atan2(aPoint.Y - aPointCenter.Y, aPoint.X - aPointCenter.X);
			if (result < 0)
			{
				result = result + 2 * Math.PI;
			}
			return result;
		}

		private  int FindPoint(DPoint aPoint, int aStart)
		{
			// Linear search from aStart with exact equality of DPoint values; -1 when no later
			// point matches.
			int result = aStart;
			for(int stopAt = polyPoints.Count; 
				result<stopAt && aPoint != polyPoints[result]; 
				result++);
			if (result == polyPoints.Count)
			{
				result = -1;
			}
			return result;
		}	//	FindPoint

		private  void  AddPoint(DPoint aPoint, DPoint aD, int Sign)
		{ 
			DPoint dp;
			dp = new DPoint();
			// Sign +1 or -1 picks the side of aPoint the offset lands on; Z is kept.
			dp.X = aPoint.X + Sign * aD.X;
			dp.Y = aPoint.Y + Sign * aD.Y;
			dp.Z = aPoint.Z;
			arrows.Add(dp);
		}	//	AddPoint

		/// <summary>
		/// If vertex 0 has a positive start width and every vertex before the last has equal start
		/// and end width matching it, that width becomes globalW and no outline is built; widths
		/// 1,1,1 give globalW 1, while 1 then 2 fall through. The last vertex's widths are never
		/// read.
		/// </summary>
		private  void DoArrows()
		{
			int k;

			CADVertex v0, v1;
			double  Dx, Dy, len, width0, delta, cosA, sinA, width1;
			bool sameWidth = false;
			int First = 0;
			int CircleSteps = 0;

			if (converter != null)
			{
				CircleSteps = converter.NumberOfPartsInCircle+1;
			}
			else
			{
				CircleSteps = CADConst.iDefaultNumberOfCircleParts + 1;
			}

			{
				if (entities.Count>0 && ((CADVertex)Vertexes[0]).StartWidth > 0)
				{
					sameWidth = true;
					width1 = ((CADVertex)Vertexes[0]).StartWidth;
					
					v0 = null;
					{
						int upToCount = entities.Count - 1;
						for(int i=0;i<upToCount;i++)
						{
							v0 = (CADVertex)Vertexes[i];
							sameWidth = (sameWidth && (v0.StartWidth == v0.EndWidth)
								&& (v0.StartWidth == width1));
							width1 = v0.StartWidth;
							if (!sameWidth) 
							{
								break;
							}
						}
					}
					if (sameWidth)
					{
						globalW = v0.StartWidth;
						return;
					}
				}
				else if (sameWidth && globalW == 0)
				{
					globalW = startW;
				}
			}
			{
				int upToCount = entities.Count - 1;
				// Each segment with any nonzero width adds points; a straight one adds start-left,
				// start-right, end-right, end-left, going round its quadrilateral.
				for (int i = 0; i < upToCount; i++)
				{
					v0 = (CADVertex)Vertexes[i];
					if (!(v0.StartWidth == 0 && v0.EndWidth == 0))
					{
						width1 = v0.StartWidth;
						width0 = v0.EndWidth;

						if (arrows == null)
						{
							arrows = new CADDPointCollection();
						}
						v1 = (CADVertex)Vertexes[i + 1];
						Dx = v1.point.X - v0.point.X;
						Dy = v1.point.Y - v0.point.Y;
						len = Math.Sqrt(Dx * Dx + Dy * Dy);
						if (len != 0)
						{
							Dx = Dx / len;
							Dy = Dy / len;
							if (v0.Bulge == 0)
							{
								AddPt(v0, width1, Dx, Dy);
								AddPt(v0, -width1, Dx, Dy);
								AddPt(v1, -width0, Dx, Dy);
								AddPt(v1, width0, Dx, Dy);
							}
							else
							{
								DPoint dVal, PCenter, PPoint;
								double angle;
								PCenter = PointCenter(v0.Point,v1.Point, v0.Bulge);
								width0 = width0 / 2;
								width1 = width1 / 2;
								double halfStartWidth = width1;
								// Half widths step by delta between successive arc points,
								// starting from half the start width.
								delta = (width0 - width1) / (CircleSteps - 2);

								// Searching from First, just past the last arc handled, resolves a
								// repeated coordinate to its later occurrence; indexes k to k +
								// CircleSteps - 1 span exactly the N + 1 points ApplyBulgeByPoint
								// appended.
								k = FindPoint(v0.Point, First);
								First = k;
								if (k >= 0)
								{
									int firstPPointCount = k + CircleSteps;
									for(int j = k; j < firstPPointCount - 1; j++)
									{
										width1 = halfStartWidth + (j - k) * delta;
										width0 = halfStartWidth + (j + 1 - k) * delta;
										PPoint = PolyPoints[j];
										angle = Angle(PPoint, PCenter);
										sinA = Math.Sin(angle);
										cosA = Math.Cos(angle);

										// Offsets are radial, along the line from the center
										// through each arc point, two points at each end of every
										// sub-segment.
										dVal = new DPoint();
										dVal.X = width1 * cosA;
										dVal.Y = width1 * sinA;
										AddPoint(PPoint, dVal, 1);
										AddPoint(PPoint, dVal, -1);
										PPoint = PolyPoints[j + 1];
										angle = Angle(PPoint, PCenter);
										sinA = Math.Sin(angle);
										cosA = Math.Cos(angle);
										dVal.X = width0 * cosA;
										dVal.Y = width0 * sinA;
										AddPoint(PPoint, dVal, -1);
										AddPoint(PPoint, dVal, 1);
									}
									
									First = firstPPointCount;
								}
							}
						}
					}
				}
			}
		}	//	DoArrows

		/// <summary>
		/// Appends a copy of every existing point shifted by the thickness vector, extruded when
		/// needed; lastIndex is fixed first so new points are not shifted again. Example: three
		/// points and ZThick 5 become six, the last three raised by 5.
		/// </summary>
		private void AddZTicks(CADDPointCollection AList)
		{
			int i;
			
			int lastIndex = AList.Count-1;

			DPoint normal = new DPoint(0.0, 0.0, pen.ZThick);
			if (CADConst.Extruded(Extrusion))
			{
				CADConst.DoExtrusion(ref normal,Extrusion);
			}

			for(i = 0; i <= lastIndex; i++)
			{
				DPoint ppointVal = AList[i];
				ppointVal.X = ppointVal.X + normal.X;
				ppointVal.Y = ppointVal.Y + normal.Y;
				ppointVal.Z = ppointVal.Z + normal.Z;
				AList.Add(ppointVal);
			}
		}	//	AddZTicks

		private void DoZThick()
		{
			// Thin polylines and meshes get no copies.
			if (!IsPolyZThickness || IsPolygonMesh)
			{
				return;
			}
			AddZTicks( dottedSingPts);
			// When both names refer to one list it is extended once; a second call would double it
			// again.
			if (dottedSingPts != polyPoints)
			{
				AddZTicks(polyPoints);
			}
		}		
	
		public override bool AddEntity(CADEntity E)
		{
			// Only vertices are accepted; any other entity returns false and is not stored.
			bool result = (E is CADVertex);

			if(result)
			{
				entities.Add(E);
				nonZero = (nonZero || CADConst.NotZeroPoint(((CADVertex)E).point));
			}
			return result;
		}	//	AddEntity
			
		protected virtual void CreateDottedList()
		{
			// Solid line types and meshes need no dash list, so dottedSingPts becomes polyPoints
			// itself after any separate list is released; otherwise the dashes from DoVertexes
			// stay.
			if (Lines.IsSolid() || IsPolygonMesh)
			{
				if (dottedSingPts != null && dottedSingPts != polyPoints)
				{
					CADConst.FreeRecordList(dottedSingPts);
				}
				dottedSingPts = polyPoints;
			}
		}	//	CreateDottedList

		protected CADVertex Last()
		{
			// Expects at least one vertex; lastIndex is -1 on an empty list.
			int lastIndex = entities.Count-1;
			return (CADVertex)entities[lastIndex];
		}

		public override bool GetBoxPoints(FPointProc Proc, bool Full)
		{
			// Uses the dotted points directly only when Full is set, the box is valid and there
			// are at most eight points, returning true; otherwise defers to the base and returns
			// false.
			bool Result = Full && (box.right >= box.left) 
			 						   && (dottedSingPts.Count <= 8);
			if (!Result)
			{
				base.GetBoxPoints(Proc, Full);
			}
			else
			{
				for(int i = 0; i < dottedSingPts.Count; i++)
				{
					Proc(dottedSingPts[i]);
				}
			}
			return Result;
		}	//	GetBoxPoints
		
		public override void Iterate(CADConverter AConverter, CADEntityProc Proc)
		{
			// Only the generated lines and arcs are passed on, and only when AllArcsAsCurves is
			// off.
			int upToCount = polyLineEntities == null ? 0 : polyLineEntities.Count;
			if (!AConverter.AllArcsAsCurves)
			{
				for(int i=0;i<upToCount;i++)
				{
					polyLineEntities[i].Invoke(AConverter, Proc);
				}
			}
		}

		public override int LWeight
		{
			get 
			{
				return pen.LWeight;
			}
			set 
			{
				pen.LWeight = value;
			}
		}

		public override void SetLType(CADEntity Value) 
		{
			pen.SetLType(Value);
		}
	}
}
