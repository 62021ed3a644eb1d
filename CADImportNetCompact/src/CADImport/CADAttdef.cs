using System;
namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// CAD object class of Attdef entity.
	/// </summary>
	public class CADAttdef : CADText
	{
		private string tag="";

		private bool hasChanging;


		private CADText            other;
        private byte flags;

        /// <summary>
        /// Gets flag with value 1, the attribute is invisible.
        /// </summary>
        public byte Flags
        {
            get { return flags; }
            set { flags = value; }
        }
		
        /// <summary>
        /// Atribute tag. The identifier of attribute.
        /// </summary>
		public string Tag
		{
			get{return tag;}
            set { tag = value; }
		}
		
        /// <summary>
        /// Indicates that the Insert block was added.
        /// </summary>
		internal bool HasChanging
		{
			get{return hasChanging;}
            set
            {hasChanging = value;}
		}
        
        /// <summary>
        /// Gets a type of entity.
        /// </summary>
		public override string EntName
        {
            get
            {
                return GetType().ToString().Replace("CADImport.CAD", "");
            }
 		}
        //---------------------------------------------------------------------------
		public CADAttdef()
		{       
			this.other = null;
			this.hasChanging = false;
		}
		
		/// <summary>
		/// Bit 1 hides the attribute before the tag copy is built, so the copy takes over the
		/// hidden state through Visibility.
		/// </summary>
		public override void Loaded(CADConverter AConverter)
		{
			base.Loaded(AConverter);

			if ((flags & 1) != 0)
				Visibility = false;

			ReloadOther(this);
		
		}  
        

		/// <summary>
		/// Builds the tag copy at most once: a second call keeps the existing copy. Without a
		/// converter the copy stays null and Invoke draws this entity itself.
		/// </summary>
		private CADText ReloadOther(CADAttdef AOther)
		{
			if (AOther == null)
				other = null;
			else
				if ((other == null) && (Converter != null))
                {
                    other = new CADText();
                    Converter.OnCreate(other);

					other.Color      = AOther.Color;
					// The copy shows the tag, not the text value of this entity.
					other.Text = AOther.tag;
					other.Visibility = AOther.Visibility;
					other.backward   = AOther.backward;
					other.HAlign     = AOther.HAlign;
					other.height     = AOther.height;
					other.obliqueAngle     = AOther.obliqueAngle;
					other.point      = AOther.point;
					other.point1     = AOther.point1;
					other.rotation   = AOther.rotation;
					other.style      = AOther.style;
					other.upsideDown = AOther.upsideDown;
					other.vAlign     = AOther.vAlign;
                    other.scale = AOther.scale;

					other.Extrusion = AOther.Extrusion;

                    // Loaded on the copy runs only after every field is copied, so it works on the
                    // final values.
                    other.Loaded(Converter);
				}
			return other;
		}

        /// <summary>
        /// Entities enumeration method.
        /// </summary>
        /// <param name="AConverter">The converter object argument</param>
        /// <param name="Proc">The delegate method, which will be called for each enum entity. </param>
		internal override void Invoke(CADConverter AConverter, CADEntityProc Proc)
		{
			// CADAttrib skips these checks and always goes straight to base.Invoke.
			if (!((this is CADAttrib)))
			{
				// Inside an insert, an Attdef with no flags set is not drawn at all.
				if ((AConverter.Params.insert != null) && (flags == 0))
					return;
				// HasChanging suppresses exactly one enumeration and then clears itself.
				if (this.hasChanging)
				{
					hasChanging = false;
					return;
				}
				// Unless flags is exactly 2, the tag copy is drawn in place of this entity; a
				// value of 3 still takes this path.
				if ((flags != 2) && (other != null))
				{
					other.Invoke(AConverter, Proc);
					return;
				}
			}
			base.Invoke(AConverter, Proc);
		}
	}
}
