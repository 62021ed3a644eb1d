namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// CAD object class of Block Record entity.
	/// </summary>
	public class CADBlockRecord : CADPenTableItem
	{
        //---------------------------------------------------------------------------
    }
}
