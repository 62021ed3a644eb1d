using System;
using System.Collections;

namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// CAD object class of SortEntsTable entity.
	/// </summary>
	public class CADSortEntsTable : CADEntity
	{

		/// <summary>
		/// Parallel lists: the handle at index n in handlesOld maps to the handle at index n in
		/// handlesNew, so both must be kept the same length.
		/// </summary>
		internal ArrayList handlesNew;
		internal ArrayList handlesOld;

		
        /// <summary>
        /// Gets values of new handles.
        /// </summary>
        public ArrayList HandlesNew
        {
            get { return handlesNew; }
        }	
		
        ///Gets values of old handles.
        public ArrayList HandlesOld
        {
            get { return handlesOld; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CADSortEntsTable"></see> class.
        /// </summary>
		public CADSortEntsTable()
		{
			handlesOld = new ArrayList();
			handlesNew = new ArrayList();
		}

        /// <summary>
        /// Replaces values of object handle with new values by object handle.
        /// </summary>
        /// <param name="aEntity">cad object.</param>
        /// <returns>returns true, if handle is replaced.</returns>
		public bool ReplaceHandle(CADObjectEntity aEntity)
		{
			// IndexOf compares the boxed values with Equals, so stored handles must have the same
			// numeric type as Handle. With duplicates, only the first match is used.
			int n = handlesOld.IndexOf(aEntity.Handle);
			bool res = n > -1;
			if (res) 
				aEntity.Handle = (long)handlesNew[n];
			return res;
		}
	
        /// <summary>
        /// Processes the entity data.
        /// </summary>
        /// <param name="aConverter">The converter object argument.</param>
        /// <remarks>
        /// Sorce data to inside process the entity.
        /// </remarks>
		public override void Loaded(CADConverter aConverter)
		{
			// Registers itself on the converter; a later table replaces an earlier one.
			aConverter.sortEntsTable = this;
			base.Loaded(aConverter);
		}
	}
}
