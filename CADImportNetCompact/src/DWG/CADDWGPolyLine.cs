/*
 * Polyline that, once the base accepts a vertex, gives any vertex read with Z zero the elevation
 * held in its pen's point.
 */
using System.Drawing;

namespace DWG 
{
	public class CADDWGPolyLine : CADImport.CADPolyLine
	{
		public override bool AddEntity(CADImport.CADEntity entity) 
		{
			bool result = base.AddEntity(entity);	
			if (!result) 
			{
				return result;
			}
			CADImport.CADVertex aCADVertex = (CADImport.CADVertex) entity;

			if (aCADVertex.Point.Z == 0)
			{
				aCADVertex.point.Z = Pen.Point.Z;
			}
			return result;
		}
	}
}
