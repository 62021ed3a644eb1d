namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// CAD object class LineType entity.
	/// </summary>
	public class CADLineType : CADPenTableItem
	{
        /// <summary>
        /// Always created in the constructor. Lines has no setter, so only internal code can
        /// replace this list.
        /// </summary>
        internal sgLines lines;

        /// <summary>
        /// Gets lines that describes the linetype in LineType table definition.
        /// </summary>
        /// <remarks>
        /// LineType array that contains values for position of dashes in linetype.
        /// A positive value denotes a dash, a negative value denotes a space and 0.0 denotes a dot.
        /// </remarks>
        public sgLines Lines
        {
            get { return lines; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CADLineType"></see> class.
        /// </summary>
		public CADLineType()
        {
            lines = new sgLines();
        }
	}
}
