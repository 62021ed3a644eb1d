namespace CADImport
{
    public class CADLWPolyLine : CADPolyLine
    {
        
		public CADLWPolyLine()
		{
			this.zValue = 0;
		}
		/// <summary>
		/// Create new entity and add it to the list of entities of the polyline.
		/// </summary>
		/// <param name="X">A value, specifying x coordinate.</param>
		internal void AddVertex(double X)
		{
			// Only X and Z are set here. Every vertex shares the polyline's single zValue
			// elevation.
			CADVertex vVertex = new CADVertex();
			vVertex.point.X = X;
			vVertex.point.Z = this.zValue;
			this.AddEntity(vVertex);
		}
        internal float zValue;
	}
}
