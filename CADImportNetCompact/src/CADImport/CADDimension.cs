/*
 * While the converter is calculating extents, builds a block holding the dimension's two
 * definition points when the dimension has no block yet. Before that it makes sure three shared
 * helper blocks exist in the Blocks section. Each helper is built only if BlockByName finds no
 * block of that name, so one converter creates it once. Loaded does all of this before calling the
 * base class, so the base sees the new block and the insert point reset to the origin. Any
 * exception raised while building is caught and ignored, and base.Loaded still runs.
 */
using System;
namespace CADImport
{
	// ----------------------------------------------------------------------------//
	/// <summary>
	/// CAD object class of Dimension entity.
	/// </summary>
	public class CADDimension : CADInsert
	{
        private DPoint defPoint;                    //root dimension point
        private CADDimensionStyle dimStyle;         //style of dimension
        private byte		flags;                  //type of dimension
        private DPoint linDefPoint1;                //start definition point for linear, angular or rotated dimension types
        private DPoint linDefPoint2;                //end definition point for linear, angular or rotated dimension types
        private DPoint middlePoint;                 //middle point of dimension text

        /// <summary>
        /// Gets the dimension root def point.
        /// </summary>
        public DPoint DefPoint
        {
            get { return defPoint; }
            set { defPoint = value; }
        }
       
        /// <summary>
        /// Gets the dimension type.
        /// </summary>
        public byte Flags
        {
            get { return flags; }
            set { flags = value; }
        }
        /// <summary>
        /// Gets the def point1 for certain types of dimension.
        /// </summary>
        public DPoint LinDefPoint1
        {
            get { return linDefPoint1; }
            set { linDefPoint1 = value; }
        }
        /// <summary>
        /// Gets the def point2 for certain types of dimension.
        /// </summary>
        public DPoint LinDefPoint2
        {
            get { return linDefPoint2; }
            set { linDefPoint2 = value; }
        }
        /// <summary>
        /// Gets the middle point of dimension text.
        /// </summary>
        public DPoint MiddlePoint
        {
            get { return middlePoint; }
            set { middlePoint = value; }
        }
        /// <summary>
        /// Gets or sets the dimension style.
        /// </summary>
        public CADDimensionStyle Style
        {
            get{return dimStyle;}
            set { dimStyle = value; }
        }
        /// <summary>
        /// Returns true if MiddlePoint is equal to DefPoint
        /// </summary>
        /// <returns></returns>
        private bool Error()
        {
            // Compares only X and Y and ignores Z, so two points that differ only in height still
            // count as equal, and block creation is skipped.
            return ((middlePoint.X == defPoint.X) && (middlePoint.Y == defPoint.Y));
        }

		private void MakeBlockClosedFilledDefault(CADConverter AConverter)
		{
			// The triangle has its tip at the origin and its base at x = -1, from y = -1/6 to y =
			// 1/6. Point2 repeats Point, so the four-point solid has three distinct corners.
			if (AConverter.BlockByName(CADConst.cnstBlockNameDefault) == null)
            {
                // An unnamed Blocks section is not yet attached to Main. Naming it "BLOCKS" here
                // means later calls see a non-empty name and do not add it a second time.
                if (AConverter.GetSection(ConvSection.Blocks).Name == "")
                {
                    AConverter.Main.AddEntity(AConverter.GetSection(ConvSection.Blocks));
                    AConverter.GetSection(ConvSection.Blocks).Name = "BLOCKS";
                }
				CADBlock block;
				CADSolid solid = new CADSolid();
				AConverter.OnCreate(solid);
				solid.Point = new DPoint(-1.0f, -1.0f / 6, 0);
				solid.Point1 = new DPoint(0, 0, 0);
				solid.Point2 = solid.Point;
				solid.Point3 = new DPoint(-1.0f, 1.0f / 6, 0);
				solid.Color = CADConst.clByBlock;
				block = new CADBlock();
				block.Name = CADConst.cnstBlockNameDefault;
				// The solid is loaded before it goes into the block, and the block is loaded after
				// it holds the solid.
				AConverter.Loads(solid);
				block.AddEntity(solid);
				AConverter.Loads(block);
				AConverter.GetSection(ConvSection.Blocks).AddEntity(block);
			}
		}

		private void MakeBlockClosedFilledExt(CADConverter AConverter)
		{
			// Builds the same triangle as the default helper, plus a line from (-1,0) to (-2,0)
			// that continues past the triangle's base along the negative X axis.
			if (AConverter.BlockByName(CADConst.cnstBlockNameExt) == null)
            {
				if (AConverter.GetSection(ConvSection.Blocks).name == "")
				{
					AConverter.Main.AddEntity(AConverter.GetSection(ConvSection.Blocks));
					AConverter.GetSection(ConvSection.Blocks).Name = "BLOCKS";
				}
				CADSolid solid;
				CADBlock block;
				CADLine line;
				solid = new CADSolid();
				AConverter.OnCreate(solid);
				solid.Point = new DPoint(-1.0f, -1.0f / 6, 0);
				solid.Point1 = CADConst.cnstFPointZero;
				solid.Point2 = solid.Point;
				solid.Point3 = new DPoint(-1.0f, 1.0f / 6, 0);
				solid.Color = CADConst.clByBlock;
				AConverter.Loads(solid);
				line = new CADLine();
				AConverter.OnCreate(line);
				line.Color = CADConst.clByBlock;
				line.Point = new DPoint(-1.0f, 0, 0);
				line.Point1 = new DPoint(-2.0f, 0, 0);
				AConverter.Loads(line);
				block = new CADBlock();
				block.Name = CADConst.cnstBlockNameExt;
				block.AddEntity(solid);
				block.AddEntity(line);
				AConverter.Loads(block);
				AConverter.GetSection(ConvSection.Blocks).AddEntity(block);
			}
		}

		private void MakeBlockClosedFilledLine(CADConverter AConverter)
		{
			// Holds a single unit line from the origin down to (0,-1). OnCreate and Loads reach
			// the line through block.Entities[0], after it has been added, and the block is loaded
			// only after it is in the Blocks section.
			if (AConverter.BlockByName(CADConst.cnstBlockNameLine) == null)
			{
				CADLine line;
				CADBlock block= new CADBlock();
				block.Name = CADConst.cnstBlockNameLine;
				line = new CADLine();
				line.Color = CADConst.clByBlock;
				line.Point = new DPoint(0, 0, 0);
				line.Point1 = new DPoint(0, -1.0f, 0);
				block.AddEntity(line);
				AConverter.OnCreate(block.Entities[0]);
				AConverter.Loads(block.Entities[0]);
				AConverter.GetSection(ConvSection.Blocks).AddEntity(block);
				AConverter.Loads(block);
			}
		}

		private void AddPoint(CADConverter AConverter)
		{
			// Writes into this.block, so Loaded must assign the new block before calling this. The
			// second definition point is added first, then the first. Each one is copied component
			// by component and colored by block.
			CADPoint point = new CADPoint();
			AConverter.OnCreate(point);
			point.point.X = this.linDefPoint2.X;
			point.point.Y = this.linDefPoint2.Y;
			point.point.Z = this.linDefPoint2.Z;
			point.Color = CADConst.clByBlock;
			AConverter.Loads(point);
			this.block.AddEntity(point);
			
			point = new CADPoint();
			AConverter.OnCreate(point);
			point.point.X = this.linDefPoint1.X;
			point.point.Y = this.linDefPoint1.Y;
			point.point.Z = this.linDefPoint1.Z;
			point.Color = CADConst.clByBlock;
			AConverter.Loads(point);
			this.block.AddEntity(point);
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
            CADDimensionStyle dimStyle = this.dimStyle;
            // Runs only for a dimension that has no block yet and only during extents calculation;
            // otherwise the entity goes straight to base.Loaded.
            if ((block == null) && (AConverter.isCalculatingExtents))
            {
                try
                {
                    if (dimStyle == null)
                    {
                        dimStyle = new CADDimensionStyle();
                    }
                    string blockName;
                    // An unnamed dimension gets a name from the converter's counter. For example,
                    // a counter of 3 gives "sgDim3" and leaves the counter at 4, so each generated
                    // name is distinct within that converter.
                    if (name == "")
                    {
                        blockName = "sgDim" + AConverter.addedDimensionsCount;
                        AConverter.addedDimensionsCount++;
                    }
                    else
                    {
                        blockName = name;
                    }
                    // The accepted flag values are exactly those whose only set bits are 1 and
                    // 128. Any other value, or a middle point lying on the root point, leaves
                    // block unset.
                    if (blockName != "" && !Error() && (flags == 0 || flags == 1 || flags == 128 || flags == 129))
                    {
                        this.MakeBlockClosedFilledDefault(AConverter);
                        this.MakeBlockClosedFilledExt(AConverter);
                        this.MakeBlockClosedFilledLine(AConverter);
                        // The helper blocks are created before this block, and block is assigned
                        // before AddPoint, which adds its points to it.
                        block = new CADBlock();
                        block.Name = blockName;
                        block.offset = CADConst.cnstFPointZero;
                        block.Color = CADConst.clByLayer;
                        this.AddPoint(AConverter);
                        AConverter.Loads(block);
                        AConverter.GetSection(ConvSection.Blocks).AddEntity(block);
                        // The insert point is reset to the origin. With the zero block offset, the
                        // point entities keep the coordinates they were copied with.
                        Point = CADConst.cnstFPointZero;
                    }
                }
                catch (Exception)
                {
                }
            }
            base.Loaded(AConverter);
        }

        //---------------------------------------------------------------------------
     }
}
