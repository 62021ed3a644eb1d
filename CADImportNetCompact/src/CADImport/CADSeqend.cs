namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// CAD object class of Sequence End entity.
	/// </summary>
	public class CADSeqend : CADEntity
	{
        //---------------------------------------------------------------------------

    }
}
