/*
 * Spline edge: control points and knots are collected by AddControl and AddKnot, and Loaded turns
 * them into the points list. With knots it evaluates a cubic B-spline between successive knots;
 * without knots it copies the control points. Normalize computes the basis functions recursively,
 * and GetNURBS sums four of them against control points. Count, EndPoint and GetPoints read the
 * sampled points, so Loaded must run first.
 */
namespace CADImport
{
	using System.Collections;
	using System;

	public class CAD2DSpline : CAD2DCurve
	{
		internal ArrayList controls;
		internal ArrayList knots;
		internal ArrayList points;
	
		public CAD2DSpline() : base()
		{
			controls = new ArrayList();
			knots = new ArrayList();
			points = null;
		}

		internal override int Count
		{
			get
			{
				return points.Count;
			}
		}

		internal override void Destroy()
		{
			knots.Clear();
			controls.Clear();
			ClearPoints();
			base.Destroy();
		}

		internal override byte EdgeType
		{
			get
			{
				return 4;
			}
		}

		internal override CAD2DPoint EndPoint
		{
			get
			{
				return (CAD2DPoint)points[Count - 1];
			}
			set
			{
				base.EndPoint = value;
			}
		}

		internal double GetKnots(int index)
		{
			if (index < knots.Count) 
			{
				return Convert.ToDouble(knots[index]);
			}
			return 0;
		}

		internal override CAD2DPoint GetPoints(int index)
		{
			if (points.Count > 0) 
			{
				return (CAD2DPoint)points[index];
			}
			return new CAD2DPoint();
		}

		/// <summary>
		/// Always an empty point; the start is not taken from points or controls.
		/// </summary>
		internal override CAD2DPoint StartPoint
		{
			get
			{
				return new CAD2DPoint();
			}
			set
			{
			}
		}

		/// <summary>
		/// Appends the source's controls and knots to any existing ones; sampled points are not
		/// copied.
		/// </summary>
		internal override void Assign(CAD2DCurve aVal)
		{
			int Loop;
			CAD2DSpline spline;

			CAD2DPoint V;

			spline = (CAD2DSpline)aVal;
			controls.Capacity = spline.controls.Count;
			for (Loop = 0; Loop <= spline.controls.Count - 1; Loop++) 
			{
				V = new CAD2DPoint();
				V = (CAD2DPoint)spline.controls[Loop];
				controls.Add(V);
			}
			knots.Capacity = spline.knots.Count;
			for (Loop = 0; Loop <= spline.knots.Count - 1; Loop++) 
			{
				knots.Add(spline.knots[Loop]);
			}
		}

		internal override void ClearPoints()
		{
			if (points == null) 
			{
				return;
			}
			points.Clear();
		}

		private double Normalize(int N, int I, double Param)
		{
			double P1, P2;
			double XI, XI1;
			if (N == 0) 
			{
				return Convert.ToInt32(Convert.ToDouble(knots[I]) <= Param && Param < Convert.ToDouble(knots[I + 1]));
			}
			else
			{
				double sum = Convert.ToDouble(knots[I + N]) - Convert.ToDouble(knots[I]);
				P1 = (Param - Convert.ToDouble(knots[I])) * Normalize(N - 1, I, Param);
				if (sum == 0) 
				{
					P1 = 0;
				}
				else 
				{
					P1 = P1 / sum;
				}
				double sum2 = Convert.ToDouble(knots[I + N + 1]) - Convert.ToDouble(knots[I + 1]);
				P2 = (Convert.ToDouble(knots[I + N + 1]) - Param) * Normalize(N - 1, I + 1, Param);
				if (sum2 == 0) 
				{
					P2 = 0;
				}
				else 
				{
					P2 = P2 / sum2;
				}
				return P1 + P2;
			}
		}

		/// <summary>
		/// Point at param in span index: the sum of controls index-3 through index, each weighted
		/// by its cubic basis value.
		/// </summary>
		private CAD2DPoint GetNURBS(int index, double param)
		{
			double Value;
			CAD2DPoint PTHS;
			PTHS = new CAD2DPoint();
			for (int i = index - 3; i <= index; i++) 
			{
				Value = Normalize(3, i, param);
				CAD2DPoint point2 = (CAD2DPoint)controls[i];
				PTHS.X += point2.X * Value;
				PTHS.Y += point2.Y * Value;
			}
			return PTHS;
		}


		internal override void Loaded()
		{
			int PointCount;
			CAD2DPoint PN;

			ClearPoints();
			points = new ArrayList();
			PointCount = controls.Count;
			if (knots.Count != 0) 
			{
				int Loop, N;
				double param;
				double step = 1.0/CADConst.iDefaultNumberOfSplineParts;

				// When controls 3 and 4 coincide, the step becomes 0.01 of each span instead of
				// 1/iDefaultNumberOfSplineParts.
				if (PointCount > 4) 
				{
					CAD2DPoint point1 = (CAD2DPoint)controls[3];
					CAD2DPoint point2 = (CAD2DPoint)controls[4];
					if (point1.X == point2.X &&
						point1.Y == point2.Y)
					{
						step = 0.01;
					}
				}
				// Repeats the last knot until there are at least four more knots than controls,
				// because evaluating span Loop reads knots up to Loop+4 and Loop reaches
				// PointCount-1.
				while (knots.Count - PointCount < 4) 
				{
					N = CADConst.Last(knots);
					AddKnot(Convert.ToDouble(knots[N]));
				};
				// The first and last controls are added as the curve's ends, since sampling stops
				// short of each span's right knot.
				PN = (CAD2DPoint)controls[0];
				points.Add(PN);
				// Samples spans knots[3] to knots[PointCount], each starting at its left knot; a
				// zero-length span adds nothing. With four controls and knots 0,0,0,0,1,1,1,1,
				// only span 3, from 0 to 1, is sampled.
				for (Loop = 3; Loop < PointCount; Loop++) 
				{
					param = Convert.ToDouble(knots[Loop]);
					double stepParam = step * Math.Abs(Convert.ToDouble(knots[Loop + 1]) - Convert.ToDouble(knots[Loop]));
					while (param < Convert.ToDouble(knots[Loop + 1])) 
					{
						PN = GetNURBS(Loop, param);
						points.Add(PN);
						param = param + stepParam;
					}
				}
				PN = (CAD2DPoint)controls[PointCount - 1];
				points.Add(PN);
			}
			else 
			{
				// Without knots, the control points themselves form the polyline.
				for (int i = 0; i < controls.Count; i++) 
				{
					PN = PN = (CAD2DPoint)controls[i];
					points.Add(PN);
				}
			}
		}

		internal void AddControl (CAD2DPoint point)
		{
			controls.Add(point);
		}

		internal void AddKnot(double val)
		{
			knots.Add(val);
		}

		internal CAD2DPoint LastVertex
		{
			get
			{
				int i = CADConst.Last(controls);
				return (controls.Count > 0)?((CAD2DPoint)controls[i]):new CAD2DPoint();
			}
			set
			{
				int i = CADConst.Last(controls);
				if (controls.Count > 0)
					controls[i] = value;
			}
		}
	}
}
