using System;
using System.Collections;
using System.Drawing.Drawing2D;

namespace CADImport
{
	/// <summary>
	/// A CAD object class of CADViewPort entity.
	/// </summary>
	public class CADViewPort : CADPenEntity
	{
        private CADMatrix matrix;
        
        internal DRect box;
        
        private DPoint scale;
        
        internal CADBlock paperSpaceBlock;                                // Paperspace block owning this entity:
        
        private float pSpaceWidth;                                     // View width for paperspace viewport
		private float pSpaceHeight = 0;                                // View height for paperspace viewport
        private float mSpaceHeight;                                    // View height for modelspace viewport
		private float backClipPlane;                                   // Back clip plane
		private float frontClipPlane;                                  // Front clip plane
		private int            flags;									// View port flags bitcoded
		private DPoint pSpaceCenter = new DPoint();                             // Viewport center in DCS
		private DPoint mSpaceCenter = new DPoint();                             // Viewport center in MCS
		private float viewTwistAngle;                                  // View twist angle
		private DPoint viewDirection = new DPoint(0, 0, 1);                   // View direction vector
		private DPoint viewTarget = new DPoint();                              // View target point
        private System.Collections.ArrayList frozenLayers = new System.Collections.ArrayList();   // Layers that frozen in this viewport
		private bool visibleBoundary = true;                           // Boundary is visible
		private CADEntity            clippingBoundary;                 // Clipping boundary
		private long              clippingBoundaryHandle;           // Clipping boundary handle
		
        internal string               xDataAppName;                     // Application name for XData:
        internal int                  ordIndex = -1;
        
        private DRect                   rect;
		
        internal int                  statusField = 1;                  // Viewport status flag:
		internal int                  thisID = 1;

        /// <summary>
        /// A list of layers that are frozen in this viewport.
        /// </summary>
        public System.Collections.ArrayList FrozenLayers
        {
            get { return frozenLayers; }
            set { frozenLayers = value; }
        }

        internal long ClippingBoundaryHandle
        {
            get { return clippingBoundaryHandle; }
            set { clippingBoundaryHandle = value; }
        }
        
        /// <summary>
        /// Gets and sets coordinates of viewing direction.
        /// </summary>
        public DPoint ViewDirection
        {
            get
            {
                return viewDirection;
            }

            set
            {
                viewDirection = value;
            }
        }
        
        /// <summary>
        /// Gets and sets coordinates of target of viewing direction.
        /// </summary>
        public DPoint ViewTarget
        {
            get
            {
                return viewTarget;
            }

            set
            {
                viewTarget = value;
            }
        }
        
        /// <summary>
        /// Gets and sets twist angle of viewing direction.
        /// </summary>
        public float ViewTwistAngle
        {
            get
            {
                return viewTwistAngle;
            }

            set
            {
                viewTwistAngle = value;
            }
        }

        /// <summary>
        /// Gets and sets indicator that boundary of clipping is enabled.
        /// </summary>
        public bool VisibleBoundary
        {
            get
            {
                return visibleBoundary;
            }

            set
            {
                visibleBoundary = value;
            }
        }

        internal float BackClipPlane
        {
            get
            {
                return backClipPlane;
            }

            set
            {
                backClipPlane = value;
            }
        }
        
        internal float FrontClipPlane
        {
            get
            {
                return frontClipPlane;
            }

            set
            {
                frontClipPlane = value;
            }
        }
        
        internal int Flags
        {
            get
            {
                return flags;
            }

            set
            {
                flags = value;
            }
        }

        /// <summary>
        /// Gets and sets coordinates of center in model space.
        /// </summary>
        public DPoint MSpaceCenter
        {
            get
            {
                return mSpaceCenter;
            }

            set
            {
                mSpaceCenter = value;
            }
        }

        /// <summary>
        /// Gets and sets height in model space.
        /// </summary>
        public float MSpaceHeight
        {
            get
            {
                return mSpaceHeight;
            }

            set
            {
                mSpaceHeight = value;
            }
        }
       
        /// <summary>
        /// Gets and sets coordinates of center in paper space.
        /// </summary>
        public DPoint PSpaceCenter
        {
            get
            {
                return pSpaceCenter;
            }

            set
            {
                pSpaceCenter = value;
            }
        }

        /// <summary>
        /// Gets and sets height in paper space.
        /// </summary>
        public float PSpaceHeight
        {
            get
            {
                return pSpaceHeight;
            }

            set
            {
                pSpaceHeight = value;
            }
        }

        /// <summary>
        /// Gets and sets width in paper space.
        /// </summary>
        public float PSpaceWidth
        {
            get
            {
                return pSpaceWidth;
            }

            set
            {
                pSpaceWidth = value;
            }
        }

        internal int OrdIndex
        {
            get { return ordIndex; }
            set { ordIndex = value; }
        }

        internal DRect Rect
        {
            get { return rect; }
        }

        internal int StatusField
        {
            get { return statusField; }
        }

        internal int ThisID
        {
            get { return thisID; }
        }
        
        /// <summary>
        /// Gets layout dimensions.
        /// </summary>
        public override DRect Box
		{
			get
			{
				// Before Loaded, and whenever model space is not drawn and statusField is not 0,
				// the box is reported as BadRect.
				DRect AResult = CADConst.BadRect();
                if (GetDrawModel() || (statusField == 0))
					AResult = box;
				return AResult;
			}
		}

		//---------------------------------------------------------------------------		
		//###########################################################################
        
        /// <summary>
        /// Method determines whether the model space for this layout should be rendered.
        /// </summary>
        /// <returns>True if model space is exists else false.</returns>
		public bool GetDrawModel()
		{
            bool result;

            // Bit 17 (0x20000) of flags being set means model space is not drawn. A viewport owned
            // by a paper-space block also needs ordIndex > 0. One without an owner needs
            // statusField > 0 and either thisID other than 1 or ordIndex > 0. With the constructor
            // defaults (ordIndex -1, statusField 1, thisID 1) the result is false.
            long temp = (flags & 0x00020000);
            temp = temp >> 17;
            result = (temp == 0);
            if (paperSpaceBlock != null)
                result = result && (ordIndex > 0);
            else
                result = result && (statusField > 0 && (thisID != 1 || ordIndex > 0));

			return result;
		}
		//---------------------------------------------------------------------------
		
        /// <summary>
        /// Initializes a new instance of the <see cref="CADViewPort"></see> class.
        /// </summary>
		public CADViewPort()
		{
            box           = CADConst.BadRect();
            frozenLayers = new ArrayList();
			// ordIndex -1 keeps GetDrawModel false until a positive value is assigned.
			ordIndex = -1;
            statusField        =  1;
            thisID             =  1;
            visibleBoundary    = true;
            viewDirection.Z    = 1;
            xDataAppName = "BradeDor";
		}
		//---------------------------------------------------------------------------
        
        /// <summary>
        /// Generates ClippingBoundary in this ViewPort in case of its clipping.
        /// </summary>
		public CADEntity GetBoundary(CADConverter AConverter)
		{
            int I;

            // A boundary given through SetBoundary takes precedence over the handle. A zero handle
            // means there is no boundary, and null is returned.
            CADEntity oboundary = clippingBoundary;
            if (clippingBoundary != null)
                return oboundary;
            if (clippingBoundaryHandle == 0)
                return oboundary;

            int count = AConverter.GetCounts(ConvSection.Entities);
            // Without an owning block, the converter's Entities section is searched; otherwise the
            // block's own entities are. The match is not stored, so each call scans again, and no
            // match returns null.
            if (paperSpaceBlock == null)
            {
                for (I = 0; I < count; I++)
                {
                    oboundary = AConverter.Entities[I];
                    if (oboundary.Handle == clippingBoundaryHandle)
                        return oboundary;
                }
            }
            else
            {
                for (I = 0; I < paperSpaceBlock.Count; I++)
                {
                    oboundary = paperSpaceBlock.Entities[I];
                    if (oboundary.Handle == clippingBoundaryHandle)
                        return oboundary;
                }
            }
			return null;
        }
		//---------------------------------------------------------------------------
        internal void Offset(DPoint P)
        {
            // Only the model center moves. The matrix is built in Loaded, so the shift reaches
            // drawing only after Loaded runs again.
            mSpaceCenter.X +=P.X;
            mSpaceCenter.Y +=P.Y;
        }

		/// <summary>
        /// Sets ClippingBoundary.
        /// </summary>
        /// <param name="ABoundary">new ClippingBoundary.</param>
        public void SetBoundary(CADEntity ABoundary)
		{
			clippingBoundary = ABoundary;
		}

        /// <summary>
        /// Processes the entity data.
        /// </summary>
        /// <param name="AConverter">The converter object argument.</param>
        /// <remarks>
        /// Sorce data to inside process the entity.
        /// </remarks>
		public override void Loaded(CADConverter AConverter)
		{
			converter = AConverter;
            
            // The box is in paper units with top above bottom. Center (10,5), width 4 and height 2
            // give left 8, right 12, top 6, bottom 4.
            box.left   = pSpaceCenter.X - 0.5f * pSpaceWidth;
            box.top    = pSpaceCenter.Y + 0.5f * pSpaceHeight;
            box.right  = pSpaceCenter.X + 0.5f * pSpaceWidth;
            box.bottom = pSpaceCenter.Y - 0.5f * pSpaceHeight;
            box.z1 = 0;
            box.z2 = 0;
			         
			// rect keeps this untransformed box, while Invoke maps box separately for clipping.
			rect = box;
			// The uniform scale is paper height over model height. A zero paper height counts as
			// 1, and a zero model height falls back to the paper height, which gives ratio 1.
			// Paper height 100 with model height 1000 gives 0.1 on every axis.
			scale.X = pSpaceHeight;
			scale.Y = mSpaceHeight;

			if (scale.X==0)
				scale.X=1;
			if (scale.Y==0)
				scale.Y=scale.X;
			
			//Все координаты в собственной системе сз:
			scale.X=scale.X/scale.Y;
			scale.Y=scale.X;
			scale.Z=scale.X;
            // The twist rotation is applied first and the scale-plus-offset second, following the
            // MatXMat order of A then B.
            matrix = CADExtrusion.GetViewTwistMatrix(viewDirection, viewTwistAngle);
            DPoint tmpPosition;
            tmpPosition = matrix.PtXMat(viewTarget);
			// The offset puts a model point on pSpaceCenter when its rotated coordinates equal the
			// rotated target plus mSpaceCenter. Z has no mSpaceCenter term.
			tmpPosition.X = pSpaceCenter.X - ( tmpPosition.X + mSpaceCenter.X)*scale.X;
			tmpPosition.Y = pSpaceCenter.Y - ( tmpPosition.Y + mSpaceCenter.Y)*scale.Y;
			tmpPosition.Z = pSpaceCenter.Z - ( tmpPosition.Z )*scale.Z;
            matrix = CADMatrix.MatXMat(matrix, CADMatrix.StdMat(scale, tmpPosition));
            
            // This marks the viewport entity itself as paper space before the base class processes
            // it.
            PaperSpace = 1;
            base.Loaded(AConverter);
		}

        private void ApplyLayers(CADConverter AConverter)
        {
            // frozenLayers holds layer handles. IndexOf compares with Equals, so entries must be
            // boxed with the same type as the layer Handle.
            if (frozenLayers == null || frozenLayers.Count == 0) return;

            for (int I = 0; I < AConverter.GetCounts(ConvSection.Layers); I++)
            {
                if (frozenLayers.IndexOf(AConverter.Layers[I].Handle) != -1)
                    ((CADLayer)(AConverter.Layers[I])).IsFrozenByViewPort = true;
            }
        }

        private void RestoreLayers(CADConverter AConverter)
        {
            // This clears the flag set by ApplyLayers. Invoke calls it from finally, so the flags
            // are reset even when iteration throws.
            if (frozenLayers == null || frozenLayers.Count == 0) return;

            for (int I = 0; I < AConverter.GetCounts(ConvSection.Layers); I++)
            {
                if (frozenLayers.IndexOf(AConverter.Layers[I].Handle) != -1)
                    ((CADLayer)(AConverter.Layers[I])).IsFrozenByViewPort = false;
            }
        }
        
        /// <summary>
        /// Entities enumeration method.
        /// </summary>
        /// <param name="AConverter">The converter object argument</param>
        /// <param name="Proc">The delegate method, which will be called for each enum entity. </param>
        internal override void Invoke(CADConverter AConverter, CADEntityProc Proc)
		{
            if (GetDrawModel())
            {
                // The viewport entity itself is drawn first, while the paper-space parameters are
                // still in place.
                base.Invoke(AConverter, Proc);
                AConverter.viewPortCut = true;
                AConverter.viewPortRect = box;
                // The clip rectangle is the paper box mapped by the caller's current matrix. That
                // matrix can flip axes, so the corners go through NormDRect afterwards.
                CADMatrix m = AConverter.Params.matrix;
                AConverter.viewPortRect.TopLeft = m.PtXMat(box.TopLeft);
                AConverter.viewPortRect.BottomRight = m.PtXMat(box.BottomRight);
                CADConst.NormDRect(ref AConverter.viewPortRect);

                ApplyLayers(AConverter);

                // Params and PaperSpace are saved here and restored in finally, so the caller's
                // iteration state survives the nested model-space pass.
                CADIterate tmpCADIterate = (CADIterate)AConverter.Params.Clone();
                int tmpPaperSpace = AConverter.PaperSpace;
                try
                {
                    // The viewport matrix comes first, mapping model to paper, followed by the
                    // caller's paper-to-output transform.
                    AConverter.Params.matrix = CADMatrix.MatXMat(matrix, AConverter.Params.matrix);
                    AConverter.Params.additional = Convert.ToInt32(CADConst.IsRotated(AConverter.Params.matrix));
                    // The insert context and scales are cleared for the model pass. PaperSpace 0
                    // makes Iterate walk model space.
                    AConverter.Params.insert = null;
                    AConverter.Params.xScale = 0;
                    AConverter.Params.yScale = 0;
                    AConverter.PaperSpace = 0;
                    AConverter.Iterate(Proc, AConverter.Params);
                }
                catch
                { }

                finally
                {
                    // OnViewPort runs after Params and PaperSpace are restored, but while
                    // viewPortRect and viewPortCut are still set.
                    CADConst.CopyConv(AConverter, tmpCADIterate);
                    AConverter.PaperSpace = tmpPaperSpace;
                    AConverter.OnViewPort(this);
                    AConverter.viewPortRect = CADConst.BadRect();
                    AConverter.viewPortCut = false;

                    RestoreLayers(AConverter);
                }
            }
            else
                if (statusField == 0)
                {
                    // When model space is not drawn, a viewport with statusField 0 still draws its
                    // own entity and raises OnViewPort, but no model-space content.
                    base.Invoke(AConverter, Proc);
                    AConverter.OnViewPort(this);
                }
		}
    }
}
