/*
 * Turns 2D edge descriptions into point lists: each curve type stores its defining data, and
 * Loaded samples it into a points list that StartPoint, EndPoint, Count and GetPoints then read.
 * CAD2DCurve supplies inert defaults. CAD2DArc samples a circular arc into
 * CADConst.iDefaultNumberOfCircleParts points. CAD2DEllipse reuses that sampling by overriding
 * Params, which supplies the axis lengths and rotation, and GetParamByAngle, which turns angles
 * into ellipse parameters. Loaded must run before the arc's point accessors because points stays
 * null until then. Assign copies only the defining data, so a copy needs its own Loaded.
 */
namespace CADImport
{
	using System.Collections;
	using System;



	/// <summary>
	/// Base defaults: no points, an empty point for either end, and EdgeType 255, which no subclass
	/// shown here returns; the setters and lifecycle methods do nothing.
	/// </summary>
	public class CAD2DCurve
	{
		virtual internal int Count
		{
			get
			{
				return 0;
			}
		}

		virtual internal CAD2DPoint EndPoint
		{
			get
			{
				 return new CAD2DPoint();
			}
			set
			{}
		}

		virtual internal byte EdgeType
		{
			get
			{
				return 255;
			}
		}

		virtual internal CAD2DPoint GetPoints(int index)
		{
			return new CAD2DPoint();
		}

		virtual internal CAD2DPoint StartPoint
		{
			get
			{
				return new CAD2DPoint();
			}
			set
			{}
		}

		virtual internal void Assign(CAD2DCurve aVal)
		{}

		virtual internal void ClearPoints()
		{}

		virtual internal void Loaded()
		{}
		
		virtual internal void Destroy()
		{}
	}


	public class CAD2DArc : CAD2DCurve
	{
		CAD2DPoint centerPoint;
		double endParam;
		/// <summary>
		/// Bit 0 holds CounterClockWise; CAD2DEllipse keeps IsAngleInParam in bit 1 of the same
		/// byte.
		/// </summary>
		internal byte flag;
		ArrayList points;
		internal double radius;
		double startParam;

		public CAD2DArc()
		{
			points = null;
		}

		internal override void Destroy()
		{
			ClearPoints();
		}

		public CAD2DPoint CenterPoint
		{
			get
			{
				return centerPoint;
			}
			set
			{
				centerPoint = value;
			}
		}
	
		public double EndParam
		{
			get
			{
				return endParam;
			}
			set
			{
				endParam = value;
			}
		}

		public double Radius
		{
			get
			{
				return radius;
			}
			set
			{
				radius = value;
			}
		}

		public double StartParam
		{
			get
			{
				return startParam;
			}
			set
			{
				startParam = value;
			}
		}

		internal override int Count
		{
			get
			{
				return CADConst.iDefaultNumberOfCircleParts;
			}
		}

		internal bool CounterClockWise
		{
			get
			{
				return ((flag & 1) == 0) ? false : true;
			}
			set
			{
				// Clears bit 0 and ORs in 1 or 0, leaving the other bits as they are.
				flag = (byte)(flag & 0xFE | Convert.ToByte(value));
			}
		}

		internal override CAD2DPoint EndPoint
		{
			get
			{
				return (CAD2DPoint)points[Count - 1];
			}
		}

		internal override byte EdgeType
		{
			get
			{
				return 2;
			}
		}

		internal virtual double GetParamByAngle(double angle)
		{
			return angle;
		}

		internal override CAD2DPoint GetPoints(int index)
		{
			return (CAD2DPoint)points[index];
		}

		internal override CAD2DPoint StartPoint
		{
			get
			{
				return (CAD2DPoint)points[0];
			}
		}

		/// <summary>
		/// Throws InvalidCastException unless aVal is a CAD2DArc; the sampled points are not
		/// copied.
		/// </summary>
		internal override void Assign(CAD2DCurve aVal)
		{
			CAD2DArc arc;
			arc = (CAD2DArc)aVal;
			centerPoint = arc.CenterPoint;
			flag = arc.flag;
			endParam = arc.endParam;
			radius = arc.radius;
			startParam = arc.startParam;
		}

		internal override void ClearPoints()
		{
			if (points != null) 
			{
				points.Clear();
			}
		}

		/// <summary>
		/// Returns the semi-axes and the sine and cosine of the rotation that Loaded uses. For an
		/// arc both axes equal the radius and the rotation is zero, so Loaded's formula reduces to
		/// a plain circle.
		/// </summary>
		protected virtual void Params(out double a, out double b, out double sin, out double cos)
		{
			a = radius;
			b = radius;
			sin = 0;
			cos = 1;
		}

		internal override void Loaded()
		{
			int Loop;
			double a, b;
			double c;
			double d, e, f, g;
			double h, i, j, k, l;
			CAD2DPoint m;

			ClearPoints();
			points = new ArrayList();
			points.Capacity = Count;
			a = EndParam;
			b = StartParam;
			// A clockwise arc is traced as the counter-clockwise arc from -end to -start; for
			// example, start 0 and end 90 become -90 to 0.
			if (!CounterClockWise) 
			{
				c = a;
				a = -b;
				b = -c;
			}
			// Brings each angle into the range -180 to 180, e.g. 350 - round(350/360)*360 = -10.
			b = b - Math.Round(b / 360) * 360;
			a = a - Math.Round(a / 360) * 360;
			Params(out d, out e, out f, out g);
			b = GetParamByAngle(b);
			a = GetParamByAngle(a);
			// Guarantees a positive sweep, so equal start and end angles yield a full 360-degree
			// circle.
			if (a <= b) 
			{
				a = a + 360;
			}
			for (Loop = 0; Loop <= Count - 1; Loop++) 
			{
				// Count points span b to a inclusive: step k uses b + k*(a-b)/(Count-1), so the
				// first point lies at b and the last at a.
				j = CADConst.Radian(b + (Loop * (a - b)) / (Count - 1));
				k = Math.Sin(j);
				l = Math.Cos(j);
				h = d * l;
				i = e * k;
				// Takes the point (d*cos t, e*sin t) on the axis-aligned curve, rotates it by the
				// angle whose sine is f and cosine is g, then moves it to the center.
				m = new CAD2DPoint(centerPoint.X + h * g - i * f, centerPoint.Y + h * f + i * g);
				points.Add(m);
			}
		}
	}


	public class CAD2DEllipse : CAD2DArc
	{
		internal CAD2DPoint majorPoint;
		
		internal override byte EdgeType
		{
			get
			{
				return 3;
			}
		}

		public CAD2DEllipse() : base()
		{
			IsAngleInParam = true;
		}

		internal bool IsAngleInParam
		{
			get
			{
				return ((flag & 2) == 0) ? false : true;
			}
			set
			{
				flag = (byte)(flag & 0xFD | Convert.ToByte(value) << 1);
			}
		}

		/// <summary>
		/// When IsAngleInParam is set, converts a polar angle into the ellipse parameter t with tan
		/// t = tan(angle)/radius, where radius is the minor-to-major ratio used in Params; for
		/// example, 45 degrees with ratio 0.5 gives atan(2) ≈ 63.43.
		/// </summary>
		internal override double GetParamByAngle(double angle)
		{
			double Sin, Cos, T;

			if (IsAngleInParam) 
			{
				T = CADConst.Radian(angle);
				Sin = Math.Sin(T);
				Cos = Math.Cos(T);
				// Near 90 or 270 degrees the tangent is unbounded, so the angle is returned
				// unchanged, which is also its parameter value there.
				if (Math.Abs(Cos) > CADConst.accuracy) 
				{
					T = Sin / Cos / radius;
					T = CADConst.Degree(Math.Atan(T));
					// Atan only covers -90 to 90, so when the cosine is negative (cases 1 and 3)
					// 180 is added and the result is wrapped into 0 to 360; 135 degrees with ratio
					// 0.5 gives -63.43 + 180 = 116.57.
					switch ((Convert.ToInt32((Sin < 0)) << 1) + Convert.ToInt32((Cos < 0))) 
					{
						case 1:
						case 3:
							T += 180;
							T -= 360 * Math.Floor(T / 360);
							break;
					}
				} 
				else 
				{
					T = angle;
				}
			}
			else 
			{
				T = angle;
			}
			return T;
		}

		internal override void Assign(CAD2DCurve aVal)
		{
			base.Assign(aVal);
			majorPoint = ((CAD2DEllipse)aVal).majorPoint;
		}

		/// <summary>
		/// majorPoint is read as the major-axis vector from the center: its length is the major
		/// semi-axis, radius scales that to the minor one, and its direction gives the rotation.
		/// </summary>
		protected override void Params(out double a, out double b, out double sin, out double cos)
		{
			a = Math.Sqrt(CADConst.Sqr(majorPoint.X) + CADConst.Sqr(majorPoint.Y));
			b = a * radius;
			double fT = Math.Atan2(majorPoint.Y, majorPoint.X);
			sin = Math.Sin(fT);
			cos = Math.Cos(fT);
		}
	}
}
