namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// A CAD object class Attrib entity.
	/// </summary>
	public class CADAttrib : CADAttdef
    {
		/// <summary>
		/// Inherits Attdef loading, but Invoke skips the Attdef-only checks for this type.
		/// </summary>
		public CADAttrib()
		{
            
		}

		//---------------------------------------------------------------------------
	
	}
}
