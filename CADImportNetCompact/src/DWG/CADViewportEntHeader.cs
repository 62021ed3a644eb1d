/*
 * Holds the viewport entity header flag value that DWGViewportEntHeader.ReadData stores.
 */
using CADImport;

namespace DWG
{
    class CADViewportEntHeader : CADEntity
    {
        public int flags;

        public CADViewportEntHeader()
        {
        }

    }
}
