namespace CADImport
{
	using System;

    public class CADEllipse : CADArc
    {
        /// <summary>
        /// Angle of rotation (rad) of the ellipse in the WCS
        /// </summary>
        public double Angle
        {
            get
            {
                return this.angle;
            }
            set
            {
                this.angle = value;
            }
        }
        /// <summary>
        ///Ratio of radius X (X axis of ellipse) to radius Y (Y axis)
        /// </summary>
        public double Ratio
        {
            get
            {
                
                return this.ratio;
            }
            set
            {
                this.ratio = value;
            }
        }

        /// <summary>
        /// The terminal point of the major axis, relative to the center.
        /// </summary>
        public DPoint RadPt
        {
            get
            {
                return this.radPt;
            }
        }
        
		
		public CADEllipse()
		{
			// True means the extrusion has not yet been applied to the points.
			this.isExtruded = true;
		}

		public override void Loaded(CADConverter AConverter)
		{
			// Clearing the flag keeps a repeated Loaded from extruding the center and radPt twice.
			if(this.isExtruded && CADConst.Extruded(this.pen.Extrusion))
			{
				this.isExtruded = false;
                CADExtrusion.DoPreExtrusion(ref pen.point, pen.Extrusion);
                CADExtrusion.DoPreExtrusion(ref radPt, pen.Extrusion);
			}
			// Both must be set before base.Loaded. radPt (3,4) gives Radius 5 and angle about
			// 0.927 rad.
			Radius = Math.Sqrt(this.radPt.X * this.radPt.X + this.radPt.Y * this.radPt.Y);
            angle = Math.Atan2(this.radPt.Y, this.radPt.X);
            base.Loaded(AConverter);
        }
        /// <summary>
        /// Calculate necessary parameters of ellipsed arc.
        /// </summary>
        internal override void Params()
        {
            base.Params();
            // Minor axis from the major one: A 10 and ratio 0.5 give B 5.
            this.B = this.A * this.ratio;
            // This guards against dividing by a zero-length major axis. The fallback takes the
            // axis as pointing along +Y.
            if (Math.Abs(this.Radius) > 1e-10)
            {
                this.ASin = this.radPt.Y / this.Radius;
                this.ACos = this.radPt.X / this.Radius;
            }
            else
            {
                this.ASin = 1;
                this.ACos = 0;
            }
        }

        private double angle;
        internal DPoint radPt;
        private double ratio;
        internal bool isExtruded;
	}
}
