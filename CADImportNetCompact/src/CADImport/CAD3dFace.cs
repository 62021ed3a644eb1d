using System;

namespace CADImport
{	
	// ----------------------------------------------------------------------------//    
	/// <summary>
	/// A CAD object class of 3dFace entity.
	/// </summary>
	public class CAD3dFace : CADSolid
	{
        /// <summary>
        /// Stored as given; nothing checks that it holds only the listed values, so combined bits
        /// pass through unchanged.
        /// </summary>
        private int flags;

        /// <summary>
        /// Gets or sets a flag with type 70. (values: 1,2,4,8)
        /// </summary>
		public int Flags
		{
			get{return flags;}
            set { flags = value; }
		}
    }
}
