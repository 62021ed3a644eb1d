/*
 * Polyline edge built from vertexes added by AddVertex, plus optional per-vertex bulges from
 * AddBulge. Loaded expands it into the points list and samples every bulged segment as an arc.
 * StartPoint, EndPoint and LastVertex read the vertex list, while Count and GetPoints read the
 * sampled points, so those two need Loaded to have run. props packs the Closed flag in bit 0 and
 * HasBulge in bit 1.
 */
namespace CADImport
{
	using System.Collections;
	using System;

	public class CAD2DPolyline : CAD2DCurve
	{
		/// <summary>
		/// The bulge for vertex i sits at index i; the list may be null or shorter than vertexes,
		/// and missing entries count as 0.
		/// </summary>
		ArrayList bulges;
		ArrayList points;
		byte props;
		ArrayList vertexes;
		
		public CAD2DPolyline() : base()
		{
			vertexes = new ArrayList();
			bulges = null;
			points = null;		
		}
		

		internal float GetBulges(int index)
		{
			if (bulges != null)
			{
				if (index < bulges.Count)
				{
					return (float)bulges[index];
				}
			}
			return 0;
		}

		internal void SetBulges(int index, float val)
		{
			if (bulges != null)
			{
				if (index < bulges.Count)
				{
					bulges[index] = val;
				}
			}
		}

		internal bool Closed
		{
			get
			{
				return ((props & 1) == 0) ? false : true;
			}
			set
			{
				props = (byte)(props & 0xFE | Convert.ToByte(value));
			}
		}

		/// <summary>
		/// Counts sampled points, so points must already have been created by Loaded.
		/// </summary>
		internal override int Count
		{
			get
			{
				return points.Count;
			}
		}

		internal override CAD2DPoint EndPoint
		{
			get
			{
				int Last;
				Last = CADConst.Last(vertexes);
				if (vertexes.Count > 0) 
				{
					return (CAD2DPoint)vertexes[Last];
				}
				return new CAD2DPoint();
			}
			set
			{
				base.EndPoint = value;
			}
		}

		internal override byte EdgeType
		{
			get
			{
				return 0;
			}
		}

		internal bool HasBulge
		{
			get
			{
				return ((props & 2) == 0) ? false : true;
			}
			set
			{
				props = (byte)(props & 0xFD | Convert.ToByte(value) << 1);
			}
		}
		
		internal override CAD2DPoint GetPoints(int index)
		{
			if (index < points.Count) 
			{
				return (CAD2DPoint)points[index];
			}
			return new CAD2DPoint();
		}

		internal override CAD2DPoint StartPoint
		{
			get
			{
				if (vertexes.Count > 0) 
				{
					return (CAD2DPoint)vertexes[0];
				}
				else 
				{
					return new CAD2DPoint();
				}
			}
			set
			{
				base.StartPoint = value;
			}
		}

		/// <summary>
		/// Appends the source's vertexes to the current ones without clearing them; bulges are
		/// replaced by a new list only when the source has one.
		/// </summary>
		internal override void Assign(CAD2DCurve aVal)
		{
			int i;
			CAD2DPoint C;
			CAD2DPolyline polyline;
			polyline = (CAD2DPolyline)aVal;
			props = polyline.props;
			vertexes.Capacity = polyline.vertexes.Count;
			if (polyline.bulges != null) 
			{
				bulges = new ArrayList();
				bulges.Capacity = polyline.bulges.Count;
				bulges.AddRange(polyline.bulges);
			}
			for (i = 0; i <= polyline.vertexes.Count - 1; i++) 
			{
				C = (CAD2DPoint)polyline.vertexes[i];
				vertexes.Add(C);
			}
		}

		internal override void ClearPoints()
		{
			if (points != null) 
			{
				points.Clear();
			}
		}

		/// <summary>
		/// Direction from (X0,Y0) to (X,Y) in radians, shifted into the range 0 to 2π.
		/// </summary>
		private double Angle(double X0, double Y0, double X, double Y)
		{
			double A;
			A = Math.Atan2(Y - Y0, X - X0);
			if (A < 0) A = A + 2 * Math.PI;
			return A;
		}
		
		/// <summary>
		/// Each straight vertex adds one point. A vertex with a nonzero bulge adds itself,
		/// CADConst.iDefaultNumberOfCircleParts - 1 arc points and the next vertex, and the last
		/// vertex is joined back to the first.
		/// </summary>
		internal override void Loaded()
		{
			int NumSegments;
			int Index;
			int Index2;
			double centerX, centerY;
			double HX, HY;
			double B, AlphaS, AlphaE, PartAlpha;
			float Bulge;
			double cx;
			double sx;
			CAD2DPoint point1;
			CAD2DPoint point2;
			CAD2DPoint F;
			double d;
			

			ClearPoints();
			points = new ArrayList();
			NumSegments = CADConst.iDefaultNumberOfCircleParts - 1;
			for (Index = 0; Index <= vertexes.Count - 1; Index++) 
			{
				point1 = (CAD2DPoint)(vertexes[Index]);
				Bulge = GetBulges(Index);
				if (Bulge != 0) 
				{
					if (Index < vertexes.Count - 1) 
					{
						point2 = (CAD2DPoint)(vertexes[Index + 1]);
					}
					else 
					{
						point2 = (CAD2DPoint)(vertexes[0]);
					}
					// Starts from the chord midpoint M with H = point1 - M. (B, AlphaS)
					// temporarily holds the arc's apex M + bulge*(-HY, HX), and the center becomes
					// M + ((1 - bulge²)/(2*bulge))*(HY, -HX). For (0,0) to (2,0) with bulge 1, the
					// apex is (1,-1) and the center is (1,0).
					centerX = (point1.X + point2.X) / 2;
					centerY = (point1.Y + point2.Y) / 2;
					d = Bulge;
					HX = point1.X - centerX;
					HY = point1.Y - centerY;
					B = centerX - d * HY;
					AlphaS = centerY + d * HX;
					d = (1 - d * d) / 2 / d;
					centerX = centerX + d * HY;
					centerY = centerY - d * HX;
					HY = B - centerX;
					HX = AlphaS - centerY;
					// The radius is the distance from the center to the apex, which is 1 in the
					// example above.
					d = Math.Sqrt(HY * HY + HX * HX);
					AlphaS = Angle(centerX, centerY, point1.X, point1.Y);
					AlphaE = Angle(centerX, centerY, point2.X, point2.Y);
					// A positive bulge must run with increasing angle and a negative one with
					// decreasing angle, so one end is shifted by a full turn when needed; in the
					// example AlphaS goes from π to -π.
					if ((Bulge > 0) && (AlphaS > AlphaE))
						AlphaS -= 2 * Math.PI;
					if ((Bulge < 0) && (AlphaS < AlphaE))
						AlphaE -= 2 * Math.PI;
					F = point1;
					points.Add(F);
					// AlphaE becomes the signed step, negative for positive bulges, so subtracting
					// it walks from point1 toward point2. In the example the step is -π/N, and the
					// middle sample at -π/2 is the apex (1,-1).
					AlphaE = (AlphaS - AlphaE)/CADConst.iDefaultNumberOfCircleParts;
					for (Index2 = 0; Index2 < NumSegments; Index2++) 
					{
						AlphaS -= AlphaE;
						sx = Math.Sin(AlphaS);
						cx = Math.Cos(AlphaS);
						F = new CAD2DPoint();
						F.X = centerX + d * cx;
						F.Y = centerY + d * sx;
						points.Add(F);
					}
					points.Add(point2);
				}
				else 
				{
					points.Add(point1);
				}
			}
		}

		internal override void Destroy()
		{
			if (bulges != null) 
			{
				bulges.Clear();
			}
			if (vertexes != null) 
			{
				vertexes.Clear();
			}
			ClearPoints();
			base.Destroy();
		}

		/// <summary>
		/// Pads with zero bulges so the new value lands at the index of the last added vertex; with
		/// three vertexes and no bulges it stores 0, 0, val.
		/// </summary>
		internal void AddBulge(float val)
		{
			if (bulges == null) 
			{
				bulges = new ArrayList();
				bulges.Capacity = vertexes.Count;
			}
			for (int i = bulges.Count; i < vertexes.Count - 1; i++) 
			{
				bulges.Add(0f);
			}
			bulges.Add(val);
		}

		internal void AddVertex (CAD2DPoint point)
		{
			vertexes.Add(point);
		}

		internal CAD2DPoint LastVertex
		{
			get
			{
				int Last;
				Last = CADConst.Last(vertexes);
				if (vertexes.Count > 0) 
				{
					return (CAD2DPoint)vertexes[Last];
				}
				else 
				{
					return new CAD2DPoint();
				}
			}
			// Replaces the last vertex in place; with no vertexes nothing happens.
			set
			{
				int Last;
				Last = CADConst.Last(vertexes);
				if (vertexes.Count > 0) 
				{
					vertexes[Last] = value;
				}
			}
		}
	}
}
