/*
 * Straight edge between two stored points; there is no sampling step, so the accessors return the
 * endpoints directly and Count is fixed at 2.
 */
namespace CADImport
{
	public class CAD2DLine : CAD2DCurve
	{
		CAD2DPoint endPoint;
		CAD2DPoint startPoint;

		internal override int Count
		{
			get
			{	
				return 2;
			}
		}

		internal override byte EdgeType
		{
			get
			{
				return 1;
			}
		}

		internal override CAD2DPoint EndPoint
		{
			get
			{
				return endPoint;
			}
			set
			{
				endPoint = value;
			}
		}

		internal override CAD2DPoint StartPoint
		{
			get
			{
				return startPoint;
			}
			set
			{
				startPoint = value;
			}
		}

		/// <summary>
		/// Index 0 gives the start point; every other index, including out-of-range ones, gives the
		/// end point.
		/// </summary>
		internal override CAD2DPoint GetPoints(int index)
		{
			if (index == 0) 
			{
				return startPoint;
			}
			return endPoint;
		}

		internal override void Assign(CAD2DCurve aVal)
		{
			CAD2DLine line;
			line = (CAD2DLine)aVal;
			endPoint = line.endPoint;
			startPoint = line.startPoint;
		}
	}
}
