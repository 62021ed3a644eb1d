/*
 * Declares region, solid and body entity types that add no members of their own, so each relies
 * wholly on CADACISEntity for loading and drawing.
 */
namespace CADImport
{
    public class CADRegion : CADACISEntity
    {
        public CADRegion()
            : base()
        {

        }
    }

    public class CAD3DSolid : CADACISEntity
    {
        public CAD3DSolid()
            : base()
        {

        }
    }

    public class CADBody : CADACISEntity
    {
        public CADBody()
            : base()
        {

        }
    }
}
