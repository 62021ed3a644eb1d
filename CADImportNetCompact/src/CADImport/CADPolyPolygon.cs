/*
 * Filled-region entities whose outline is held as a list of boundary point lists. Loaded fixes the
 * sequence: it runs CalcFMatrix and MakeBorderPolylines around the base loading, closes two-point
 * boundaries, then rebuilds box from every boundary point. Only when some point was found does it
 * normalize the box and run ParseLines and BoxTransformation. These hook methods are empty in this
 * class. CADGradientPolygon adds a second color and a name, which its AssignEntity copies.
 */
namespace CADImport
{
	using System.Collections;
	using System.Drawing;
	using System;
	
	public class CAD2DBoundaryList : ArrayList
	{
		/// <summary>
		/// Bit 3 of boundaryType marks the boundary as a text box.
		/// </summary>
		internal byte boundaryType = 0;

		public bool IsTextBox
		{
			get
			{
				return ((boundaryType & 0x08) == 0) ? false : true;
			}
		}
	}

	public class CADPolyPolygon : CADPlotEntity
	{
		internal DRect box;
		/// <summary>
		/// Each entry is an ArrayList of CAD2DPoint; Loaded skips null entries.
		/// </summary>
		internal ArrayList boundaryPolylines = null;
		Color color;
		

		public CADPolyPolygon()
		{
			boundaryPolylines = new ArrayList();
			box = CADConst.BadRect();
		}

		public virtual void Destroy()
		{
			boundaryPolylines.Clear();
		}

		public ArrayList Boundaries
		{
			get
			{
				return boundaryPolylines;
			}
		}
		
		public override DRect Box
		{
			get
			{
				return box;
			}
		}

		public override Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
			}
		}

		protected virtual void CalcFMatrix()
		{
		}

		protected virtual void ClearBoundaryData()
		{
		}

		protected virtual void BoxTransformation(CADConverter converter)
		{
		}

		protected virtual void MakeBorderPolylines(CADConverter converter)
		{
		}
		
		protected virtual void ParseLines()
		{
		}

		/// <summary>
		/// Appends a copy of the first point only to a boundary of exactly two points whose X and Y
		/// both differ by more than CADConst.accuracy; [(0,0),(5,3)] becomes [(0,0),(5,3),(0,0)].
		/// </summary>
		protected virtual void CloseBoundary()
		{
			int i;
			CAD2DPoint p;


			for (i = 0; i < boundaryPolylines.Count; i++)
			{
				ArrayList list = (ArrayList)boundaryPolylines[i];
				if (list != null && list.Count != 0 && 
					Math.Abs(((CAD2DPoint)list[0]).X - ((CAD2DPoint)list[list.Count - 1]).X) > CADConst.accuracy && 
					Math.Abs(((CAD2DPoint)list[0]).Y - ((CAD2DPoint)list[list.Count - 1]).Y) > CADConst.accuracy && 
					list.Count == 2)
				{
					p = new CAD2DPoint();
					p.X = ((CAD2DPoint)list[0]).X;
					p.Y = ((CAD2DPoint)list[0]).Y;
					list.Add(p);
				}
			}
		}
		
		/// <summary>
		/// Replaces this entity's boundaries with new lists holding the source's points and drops
		/// null or empty boundaries; a source that is not a CADPolyPolygon gets only the base
		/// assignment.
		/// </summary>
		internal override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (!(source is CADPolyPolygon))
				return;
			CADPolyPolygon poly = (CADPolyPolygon)source;
			color = poly.color;
			if (boundaryPolylines.Count != 0)
			{
				boundaryPolylines.Clear();
			}
			boundaryPolylines.Capacity = poly.boundaryPolylines.Count;
			for(int i = 0; i < poly.boundaryPolylines.Count; i++)
			{
				ArrayList list = (ArrayList)poly.boundaryPolylines[i];
				if (list != null && list.Count != 0)
				{
					ArrayList newList = new ArrayList();
					newList.Capacity = list.Count;
					for (int l = 0; l < list.Count; l++)
					{
						CAD2DPoint p;
						p = (CAD2DPoint)list[l];
						newList.Add(p);
					}
					boundaryPolylines.Add(newList);
				}
			}
		}

		public override bool GetBoxPoints(FPointProc Proc, bool Full)
		{
			return base.GetBoxPoints(Proc, Full);
		}

		public override void Loaded(CADConverter AConverter)
		{
			converter = AConverter;
			CalcFMatrix();
			if (layer == null)
			{
				// An entity without a layer falls back to layer "0" before the base Loaded runs.
				layer = AConverter.LayerByName("0");
			}
			base.Loaded(AConverter);
			MakeBorderPolylines(AConverter);
			CloseBoundary();
			// box restarts as BadRect so it reflects only the current boundaries.
			box = CADConst.BadRect();

			if (boundaryPolylines == null || boundaryPolylines.Count == 0)
				return;

			for (int i = 0; i < boundaryPolylines.Count; i++)
			{
				if (boundaryPolylines[i] != null)
				{
					ArrayList list = (ArrayList)boundaryPolylines[i];
					for (int l = 0; l < list.Count; l++)
					{
						// Points enter the box with Z = 0.
						box.ExpandDRect(new DPoint(((CAD2DPoint)list[l]).X, ((CAD2DPoint)list[l]).Y, 0));
					}
				}
			}
			// If no point expanded the box, its bottom still matches BadRect and the remaining
			// steps are skipped.
			if (box.bottom == CADConst.BadRect().bottom)
				return;

			CADConst.NormDRect(ref box);
			ParseLines();
			BoxTransformation(AConverter);
		}
	}

	public class CADGradientPolygon : CADPolyPolygon
	{
		internal Color gradientColor;
		string gradientName;
		
		public Color GradientColor
		{
			get
			{
				return gradientColor;
			}
			set
			{
				gradientColor = value;
			}
		}

		public string GradientName
		{
			get
			{
				return gradientName;
			}
			set
			{
				gradientName = value;
			}
		}

		internal override void AssignEntity(CADEntity source)
		{
			base.AssignEntity(source);
			if (!(source is CADGradientPolygon)) return;
			// Gradient fields are taken only from another CADGradientPolygon; other sources keep
			// the current values.
			gradientColor = ((CADGradientPolygon)source).gradientColor;
			gradientName = ((CADGradientPolygon)source).gradientName;
		}
	}
}
