namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// CAD object dpPoint class of point entity.
	/// </summary>
	public class CADPoint : CADLine
	{
		//---------------------------------------------------------------------------
        /// <summary>
        /// Processes the entity data.
        /// </summary>
        /// <param name="AConverter">The converter object argument.</param>
        /// <remarks>
        /// Sorce data to inside process the entity.
        /// </remarks>
		public override void Loaded(CADConverter AConverter)
		{
			// A point is treated as a zero-length line. point1 must equal point before base.Loaded
			// so both ends are processed as the same position.
			this.point1 = this.point;
			base.Loaded(AConverter);
		}

        /// <summary>
        /// Gets point's coordinates by point.
        /// </summary>
        /// <param name="Proc">Entity point in the order in the drawing.</param>
        /// <param name="Full">Full.</param>
        /// <returns>returns true, if inside.</returns>
        public override bool GetBoxPoints(FPointProc Proc, bool Full)
		{
			// Reports point alone, since point1 equals it after Loaded. This override always
			// returns true.
			Proc(point);
			return true;
		}
		//---------------------------------------------------------------------------
    }
}
