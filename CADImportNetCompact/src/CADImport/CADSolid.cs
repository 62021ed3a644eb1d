namespace CADImport
{	
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// A CAD object class of Solid entity.
	/// </summary>
	public class CADSolid : CADLine
	{
		/// <summary>
		/// Start at the origin, so Box and GetBoxPoints still have values before anything is
		/// loaded.
		/// </summary>
		internal DPoint point2 = new DPoint(0,0,0);
		internal DPoint point3 = new DPoint(0,0,0);

        /// <summary>
        /// Gets or sets second point's coordinates.
        /// </summary>
		public DPoint Point2
		{
            get { return point2; }
			set{point2 = value;}
		}
		
        /// <summary>
        /// Gets or sets third point's coordinates.
        /// </summary>
		public DPoint Point3
		{
            get { return point3; }
			set{point3 = value;}
		}

		public override DRect Box
		{
			get
			{
				// The base box grows to hold the third and fourth corners, and thickness is added
				// only after that.
				DRect Rect = base.Box;
				CADConst.ExpandDRect(ref Rect, point2);
				CADConst.ExpandDRect(ref Rect, point3);
				AddThick(ref Rect);
				return Rect;
			}
		}
		
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);

			// All four corners go through the same extrusion after base.Loaded, so they stay in
			// one coordinate system.
			if (CADConst.Extruded(Extrusion))
			{
				CADConst.DoExtrusion(ref point,Extrusion);
				CADConst.DoExtrusion(ref point1,Extrusion);
				CADConst.DoExtrusion(ref point2,Extrusion);
				CADConst.DoExtrusion(ref point3,Extrusion);
			};
		}

        /// <summary>
        /// Gets point's coordinates by point.
        /// </summary>
        /// <param name="Proc">Entity point in the order in the drawing.</param>
        /// <param name="Full">Full.</param>
        /// <returns>returns true, if inside.</returns>
		public override bool GetBoxPoints(FPointProc Proc, bool Full)
		{
			// The two extra corners are reported after the base points. The result comes from the
			// base call alone.
			bool result = base.GetBoxPoints(Proc, Full);
			Proc(point2);
			Proc(point3);
			return result;
		}
		//---------------------------------------------------------------------------

        
	}
}
