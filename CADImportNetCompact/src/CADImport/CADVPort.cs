namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// CAD object class of VPort entity.
	/// </summary>
	public class CADVPort : CADEntity
	{

        /// <summary>
        /// Processes the entity data.
        /// </summary>
        /// <param name="AConverter">The converter object argument.</param>
        /// <remarks>
        /// Sorce data to inside process the entity.
        /// </remarks>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);
			// Any VPort sets the flag after base.Loaded, and nothing here ever clears it.
			AConverter.HasActiveVPort = true;
		}
		//---------------------------------------------------------------------------
	}
}
