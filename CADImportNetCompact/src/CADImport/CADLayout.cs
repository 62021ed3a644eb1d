using System;


namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// CAD object class of Layout entity.
	/// </summary>
	public class CADLayout : CADPlotEntity
	{

		private  CADSpace           cADSpace;
		private  bool              isEmpty;
        private  string name;
		private  CADBlock          paperSpaceBlock;
        internal string paperSpaceName;
        /// <summary>
        /// Read in Loaded only when no paper space block is linked, to look up the block record
        /// name.
        /// </summary>
        private long paperSpaceHandle; 
		private  PlotSettings      plotSettings;
		internal CADMatrix         rotMatrix;
		private  double               rotZAngle;
        
        /// <summary>
        /// Starts as a bad rect and stays so unless a paper space block or an image supplies
        /// extents.
        /// </summary>
        internal DRect box;
        /// <summary>
        /// Held as object and cast to CADImage wherever it is used; when set, Loaded and Iterate
        /// take the image branch.
        /// </summary>
        internal object             cADImage;
		

	
        /// <summary>
        /// Gets or sets space to which this layout corresponds.
        /// </summary>
        internal CADSpace Space
        {
            get { return cADSpace; }
            set { cADSpace = value; }
        }
	
        /// <summary>
        /// Layout name.
        /// </summary>
		public string Name
		{
			get{return name;}
            set { name = value; }
		}

        /// <summary>
        /// PaperSpaceBlock linked to the Layout.
        /// </summary>
		public CADBlock PaperSpaceBlock
		{
			get{return paperSpaceBlock;}
			set{paperSpaceBlock = value;}
		}
		        
        /// <summary>
        /// Gets handle that refers to the physical space associated with the layout.
        /// </summary>
        internal long PaperSpaceHandle
        {
            get { return paperSpaceHandle; }
            set { paperSpaceHandle = value; }
        }
            
        /// <summary>
        /// Gets settings information contained in the layout
        /// </summary>
		internal PlotSettings PlotSettings
		{
			get{return plotSettings;}
            set { plotSettings = value; }
		}

        /// <summary>
        /// The rotation angle with which the viewport should be positioned in decimal angle. Default is 0
        /// </summary>
		internal double RotZAngle
		{
			get{return rotZAngle;}
			set{rotZAngle = value;}
		}

		/// <summary>
        /// Gets a value indicating whether the region is empty.
        /// </summary>
        /// <returns>true if layout object is set to empty; otherwise false.</returns>
        internal bool IsEmpty
        {
            get { return isEmpty; }
        }

        /// <summary>
        /// Gets a value indicating whether the region is model layout.
        /// </summary>
        /// <returns>true if layout is the model layout; otherwise false.</returns>
        internal bool IsModel
        {
            get { return GetIsModel(); }
        }

        /// <summary>
        /// Gets layout dimensions.
        /// </summary>
		public override DRect Box
		{
			get{return box;}
		}

		//###########################################################################
        
		/// <summary>
        /// Initializes a new instance of the <see cref="CADLayout"></see> class.
        /// </summary>
		public CADLayout()
		{	
			// Defaults describe the model layout. PaperSpace -1 means the index is not yet
			// assigned; Loaded turns it into 0 for model or 1 for the first paper.
			box        = CADConst.BadRect();
            isEmpty = false;
            name       = CADConst.sModel;
			PaperSpace =     -1;
            paperSpaceBlock = null;
            paperSpaceName  = CADConst.sModelSpace;
			cADSpace        = CADSpace.Undefined;

			rotMatrix       = new CADMatrix();
			rotMatrix.IdentityMat();
        }

		
		
		/// <summary>
        /// Sets the paper layout.
        /// </summary>
		/// <param name="aPaperSpaceIndex">Typically: 0 - Model, 1 - first paper, 2 - second paper and etc. And it is independent of name.</param>
		public CADLayout(int aPaperSpaceIndex) : this()
		{
			// Index 0 keeps the model names from the default constructor. Indexes above 1 get
			// empty names, so GetIsModel is false for them.
			switch (aPaperSpaceIndex)
			{
				case 0:
					cADSpace   =      CADSpace.S3D;
					PaperSpace =                0;
					break;
				case 1:
                    name               = CADConst.sLayout;
                    paperSpaceName     = CADConst.sPaperSpace;
					PaperSpace         =        1;
					break;
				default:
					name               = "";
                    paperSpaceName     = "";
                    PaperSpace         = aPaperSpaceIndex;
					break;
			}
		}

        /// <summary>
        /// Sets the rotation matrix with viewpoert.
        /// </summary>
        internal void SetRotMatrix(CADMatrix ARotMatrix)
        {
            rotMatrix = ARotMatrix;
        }
		

        /// <summary>
        /// Sets the model layout.
        /// </summary>
        /// <param name="AModelSpace">If it is true, sets the model layout, otherwise first paper layout.</param>
		public CADLayout(bool AModelSpace) : this()
		{		
			// True keeps the defaults, so PaperSpace stays -1 until Loaded decides it.
			if (!AModelSpace)
			{
                name = CADConst.sLayout;
                paperSpaceName = CADConst.sPaperSpace;
			}
		}

        /// <summary>
        /// Entities enumeration method.
        /// </summary>
        /// <param name="AConverter">The converter object argument</param>
        /// <param name="Proc">The delegate method, which will be called for each enum entity. </param>
		public void Iterate(CADConverter AConverter, CADEntityProc Proc)
		{
            // Clears the shared iteration state so insert, colour and scale from an earlier pass
            // do not leak into this layout.
            AConverter.Params.insert = null;
            AConverter.Params.color = CADConst.clByLayer;
            AConverter.Params.xScale = 0;
            AConverter.Params.yScale = 0;

            if (cADImage == null)
            {
                if (paperSpaceBlock == null)
                    AConverter.Iterate(Proc, AConverter.Params);
                else
                    paperSpaceBlock.Iterate(AConverter, Proc);
            }
            else
            {
                CADIterate tmpCADIterate;
                // Params are saved before the nested converter iterates with them and are put back
                // afterwards.
                tmpCADIterate = (CADIterate)AConverter.Params.Clone();

                bool ViewPortCut;
                bool AutoInsert;
                // The image converter's own settings are saved, replaced with this converter's
                // viewport settings and with PaperSpace 0 (its model space), and then restored. If
                // the nested Iterate throws, none of them are restored.
                int tmpPaperSpace = ((CADImage)cADImage).converter.PaperSpace;
                DRect tmpViewPortRect = ((CADImage)cADImage).converter.viewPortRect;
                ViewPortCut = ((CADImage)cADImage).converter.ViewPortCut;
                AutoInsert = ((CADImage)cADImage).converter.AutoInsert;
                ((CADImage)cADImage).converter.PaperSpace = 0;
                ((CADImage)cADImage).converter.viewPortRect = AConverter.viewPortRect;
                ((CADImage)cADImage).converter.viewPortCut = AConverter.ViewPortCut;
                ((CADImage)cADImage).converter.AutoInsert = AConverter.AutoInsert;
                ((CADImage)cADImage).converter.Iterate(Proc, AConverter.Params);
                // A fresh clone is assigned, so later changes to Params do not reach the saved
                // copy.
                AConverter.Params = (CADIterate)tmpCADIterate.Clone();
                ((CADImage)cADImage).converter.PaperSpace = tmpPaperSpace;
                ((CADImage)cADImage).converter.viewPortRect = tmpViewPortRect;
                ((CADImage)cADImage).converter.viewPortCut = ViewPortCut;
                ((CADImage)cADImage).converter.AutoInsert = AutoInsert;
            }
		}
	    
        /// <summary>
        /// Gets a value indicating whether the region is model layout.
        /// </summary>
        /// <returns>true if layout is the model layout; otherwise false.</returns>
		protected bool GetIsModel()
		{
            // Only the layout name is upper-cased, so the match works only when sModelSpace holds
            // the same upper-case text.
            return (paperSpaceName.ToUpper() == CADConst.sModelSpace);
        }

        /// <summary>
        /// Finds the paper space block by its name.
        /// </summary>
        /// <param name="AName">Name of block.</param>
        /// <param name="AConverter">The converter object argument</param>
        /// <returns>The found block.</returns>
        private CADBlock FindPaperSpaceBlock(string AName, CADConverter AConverter)
        {
            return (CADBlock)AConverter.Blocks[AName];
        }
               

		//---------------------------------------------------------------------------
        /// <summary>
        /// Processes the entity data.
        /// </summary>
        /// <param name="AConverter">The converter object argument.</param>
        /// <remarks>
        /// Sorce data to inside process the entity.
        /// </remarks>
		public override void Loaded(CADConverter AConverter)
		{
            if (cADImage == null)
            {
                if (paperSpaceBlock == null)
                {
                    // With no linked block, the name comes from the handle and the block is then
                    // looked up by that name.
                    paperSpaceName = AConverter.BlockRecordNameByHandle(paperSpaceHandle);

                    paperSpaceBlock = FindPaperSpaceBlock(paperSpaceName, AConverter);
                }
                else
                    paperSpaceName = paperSpaceBlock.Name.Trim();

                // A block that is not marked as paper space is dropped, but the name found above
                // stays and still decides model against paper.
                if (paperSpaceBlock != null && !paperSpaceBlock.SpecPaperSpace)
                    paperSpaceBlock = null;
                if (paperSpaceBlock != null)
                {
                    // 2 marks a layout with its own paper space block. A bad rect in that block
                    // makes the layout empty.
                    PaperSpace = 2;
                    box = paperSpaceBlock.box;
                    isEmpty = CADConst.IsBadRect(paperSpaceBlock.box);
                }
                // пространство модели
                if (GetIsModel() || (PaperSpace == 0))
                {
                    cADSpace = CADSpace.S3D;
                    AConverter.SetModelLayout(this);
                    if (PaperSpace < 0)
                        PaperSpace = 0;
                }
                else
                {
                    cADSpace = CADSpace.Undefined;

                    // The layout is added first and the index is then clamped to the last slot.
                    // For example, with LayoutsCount 3 after the Add, a value of 5 becomes 2.
                    if (PaperSpace > 1)
                    {
                        AConverter.Layouts.Add(this);
                        if (PaperSpace >= AConverter.LayoutsCount)
                            PaperSpace = AConverter.LayoutsCount - 1;
                    }
                    else
                    {
                        // -1 or 1 ends up here and always becomes the first paper layout.
                        PaperSpace = 1;
                        AConverter.SetPaperLayout(this);
                    }
                }
            }
            else
            {
                // An image layout is always 2D, takes the image extents and is added to the list
                // without any name or block checks.
                cADSpace = CADSpace.S2D;
                box = ((CADImage)cADImage).Extents;
                AConverter.Layouts.Add(this);

            }
            // Runs last, after PaperSpace, box and registration are settled.
            base.Loaded(AConverter);
         }
    }
}
