namespace CADImport
{
	using System;

    public class CADArc : CADCircle
    {
        /// <summary>
        /// Specifies the angle, in degrees, of the arc end.
        /// </summary>
        public double EndAngle
        {
            get
            {
                return this.endAngle;
            }
            set
            {
                this.endAngle = value;
            }
        }
        /// <summary>
        /// Specifies the angle, in degrees, of the arc start.
        /// </summary>
        public double StartAngle
        {
            get
            {
                
                return this.startAngle;
            }
            set
            {
                this.startAngle = value;
            }
        }
        
		
		public override void Loaded(CADConverter AConverter)
        {
            // Set before base.Loaded so the base load works with an open arc, not a closed circle.
            this.closed = false;
            base.Loaded(AConverter);
        }
        /// <summary>
        /// Calculate coordinates of point in 2D - Absolute.
        /// </summary>
        /// <param name="Angle">The angle of segment.</param>
        /// <returns>The arguments returns point coordinates.</returns>
        private DPoint RotPt(double Angle)
        {
            // Angle arrives in degrees. For example, center (0,0), radius 2 and 90 give about
            // (0,2), at the center's Z.
            Angle = CADConst.Radian(Angle);
            DPoint p;
            p.X = this.Point.X + this.Radius * Math.Cos(Angle);
            p.Y = this.Point.Y + this.Radius * Math.Sin(Angle);
            p.Z = this.Point.Z;
            return p;
        }
        /// <summary>
        /// Initializes give the arc precision parameters according on the angles in radian.
        /// AStart from 0 to 360.
        /// AEnd less then 361.
        /// </summary>
        internal override void Params()
        {
            base.Params();
            // Wraps to [-180, 180], not 0..360, since Math.Round goes to the nearest even: 370
            // gives 10, 200 gives -160, 540 gives -180.
            this.AStart = this.startAngle - Math.Round(this.startAngle / 360) * 360;
            this.AEnd = this.endAngle - Math.Round(this.endAngle / 360) * 360;
            // Keeps the end after the start. Start 10 and end 350 give AStart 10 and AEnd -10,
            // which becomes 350. Equal angles give a full 360 sweep.
            if (AEnd <= AStart)
            {
                this.AEnd = this.AEnd + 360;
            }
        }

        internal double endAngle;
        internal double startAngle;
    }

}
