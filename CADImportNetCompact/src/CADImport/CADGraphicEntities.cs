/*
 * Defines drawable CAD entities that prepare their geometry in Loaded and are drawn through a
 * CADConverter. CADPenEntity keeps a Pen whose color is also the entity color. CADPenLine adds an
 * anchor point, extrusion, thickness and a line pattern taken from the entity, its layer or
 * CADConst.StdLines. CADLine turns its two endpoints into solid or dashed point lists. During
 * import it can swap in viewport-clipped endpoints and an identity matrix for one Invoke, then
 * restore them. CADCircle samples its outline into polyPoints before its polyline base finishes
 * loading, and CADCustomVertex is a single point.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CADImport
{
    public class CADPenEntity: CADPlotEntity
    {
        private Pen pen;

        public Pen Pen
        {
            get { return pen; }
            set { pen= value; }
        }

        /// <summary>
        /// Reads and writes the pen's own color, so it relies on pen being non-null; the
        /// constructor always creates one.
        /// </summary>
        public override Color Color
        {
            get { return pen.Color; }
            set { pen.Color= value; }
        }

        public CADPenEntity():base()
        {
            pen = new Pen(CADConst.clByLayer);
        }

        /// <summary>
        /// Copies the base data and then shares Source's Pen object instead of making a new one, so
        /// a later color change on either entity shows on both.
        /// </summary>
        internal virtual void AssignEntity(CADPenEntity Source)
        {
            base.AssignEntity(Source);
            pen = Source.pen;
        }
    }

    public class CADPenLine: CADPenEntity
    {
        internal DPoint extrusion;
        private sgLines lines;
        internal DPoint point;
        internal float thickness;
        private float zThick;

        public DPoint Extrusion
        {
            get { return extrusion; }
            set { extrusion = value; }
        }
        
        public sgLines Lines
        {
            get { return lines; }
            // The setter does not store the assigned value; it only runs SetLines to resolve and
            // check the current pattern.
            set { this.SetLines(); }
        }
        
        public DPoint Point
        {
            get { return point; }
            set { point = value; }
        }
        
        internal override double Thickness
        {
            get { return thickness; }
        }
        
        public float ZThick
        {
            get { return zThick; }
            set { zThick = value; }
        }

        /// <summary>
        /// The extrusion starts as the unit Z vector (0,0,1), the value used when no extrusion is
        /// set.
        /// </summary>
        public CADPenLine(): base()
        {
	        extrusion   = new DPoint(0, 0, 1);
        }

        /// <summary>
        /// Resolves the pattern only when none is set yet: first the layer's Lines, then
        /// CADConst.StdLines if that is still null. Check runs on whichever pattern results.
        /// </summary>
        public void SetLines()
        {
            if (lines == null)
            {
                if (this.Layer != null) lines = this.Layer.Lines;
                if (lines == null) lines = CADConst.StdLines;
            }
            lines.Check();
        }

        void SetFLines(sgLines Value)
        {
            lines = new sgLines();
            lines.Assign(Value);
        }

        /// <summary>
        /// Widens the rectangle by half the thickness on every side, with top raised and bottom
        /// lowered. For example, thickness 2 turns left 0, top 5, right 4, bottom 1 into -1, 6, 5,
        /// 0. Zero or negative thickness leaves it unchanged.
        /// </summary>
        public void AddThick(ref DRect R)
        {
            if (thickness <= 0) return;
            float AThick = thickness / 2.0F;

            R.left = R.left - AThick;
            R.top = R.top + AThick;
            R.right = R.right + AThick;
            R.bottom = R.bottom - AThick;
        }

        /// <summary>
        /// A degenerate box at the anchor point; CADLine widens it with its second endpoint and
        /// thickness.
        /// </summary>
        public override DRect Box
        {
            get { return new DRect(point.X, point.Y, point.Z, point.X, point.Y, point.Z); }
        }

        public override void Loaded(CADConverter AConverter)
        {
            // The anchor point is moved into the extrusion's coordinate system only when
            // CADConst.Extruded accepts the extrusion vector.
            if (CADConst.Extruded(extrusion))
                CADExtrusion.DoExtrusion(ref point, extrusion);
        }

        public override int LWeight
        {
            // Lineweight is thickness in hundredths, truncated: thickness 0.35 gives 35. Setting
            // 35 stores 0.35, but only while thickness is still 0.
            get { return (int) (thickness * 100); }
            set { if (thickness == 0) thickness = ((float) value) / 100; }
        }

        /// <summary>
        /// A null type restores the standard pattern, a CADLineType supplies its own Lines, and any
        /// other entity type leaves the pattern unchanged.
        /// </summary>
        public override void SetLType(CADEntity Value)
        {
            if (Value == null)
                lines = CADConst.StdLines;
            else if (Value is CADLineType)
                lines = ((CADLineType) Value).Lines;
        }

        /// <summary>
        /// Copies point, extrusion, thickness and zThick, and shares the same sgLines reference
        /// with Source; a non-CADPenLine source copies only the base data.
        /// </summary>
        internal override void AssignEntity(CADEntity Source)
        {
            base.AssignEntity(Source);
            if (Source is CADPenLine)
            {
                extrusion = ((CADPenLine) Source).extrusion;
                lines     = ((CADPenLine) Source).lines;
                point     = ((CADPenLine) Source).point;
                thickness = ((CADPenLine) Source).thickness;
                zThick    = ((CADPenLine) Source).zThick;
            }
        }
    }

    public class CADLine: CADPenLine
    {
        /// <summary>
        /// Output of Loaded: the endpoint points for a solid pattern, or the dash points produced
        /// by the line pattern.
        /// </summary>
        private CADDPointCollection dottedSingPts;
        
        internal DPoint point1;                //second point of segment
        
        /// <summary>
        /// Set by IsInvoke when it has replaced the endpoints and iteration parameters with
        /// viewport-clipped ones; Invoke uses it to restore them.
        /// </summary>
        private bool pointChanged;                //plug
        private DPoint prevPoint;             //plug - first  last point of entity
        private DPoint prevPoint1;            //plug - second last point of entity
        private CADIterate prevCADIterate;        //plug - temporary parameters of iteration

        public DPoint Point1
        {
            get{ return point1; }
            set{ point1= value; }
        }

        public CADDPointCollection DottedSingPts            //dotted lines
        {
            get { return dottedSingPts; }
        }

        public override DRect Box
        {
            get
            {
                DRect result = base.Box;
                CADConst.ExpandDRect(ref result, point1);
                AddThick(ref result);
                return result;
            }
        }

        public CADLine() : base()
        {
            dottedSingPts = new CADDPointCollection();
            pointChanged = false;
            prevCADIterate = new CADIterate();
        }

        internal override void Invoke(CADConverter AConverter, CADEntityProc Proc)
        {
            // The finally block restores the saved endpoints and converter Params even if drawing
            // throws. This way the clipped geometry and identity matrix apply to a single Invoke
            // only.
            try
            {
                base.Invoke(AConverter, Proc);
            }
            finally
            {
                if (pointChanged)//returning initial values
                {
                    AConverter.Params= (CADIterate) prevCADIterate.Clone();
                    Point = prevPoint;
                    point1 = prevPoint1;
                    pointChanged = false;
                }
            }
        }

        public override bool GetBoxPoints(FPointProc Proc, bool Full)
        {
            // With no Z thickness the two endpoints alone bound the line, so both go to Proc and
            // the base is skipped.
            if (ZThick == 0)
            {
                Proc.Invoke(point);
                Proc.Invoke(point1);
                return true;
            }
            return base.GetBoxPoints(Proc, Full);
        }

        public override void Loaded(CADConverter AConverter)
        {
            // An entity without a layer is placed on the layer named "0" before the pattern is
            // resolved, so SetLines can fall back to that layer's lines.
            if (Layer == null) Layer = AConverter.LayerByName("0");
            SetLines();

            // The pattern scale is the converter's global line scale times this entity's own
            // scale, and it must be set before dashes are generated.
            Lines.scale = AConverter.LScale * LineTypeScale;
            if (Lines.IsSolid())
            {
                DPoint[] APoints = new DPoint[2];
                APoints[0] = Point;
                APoints[1] = point1;
                CADConst.GetSinglePts(APoints, dottedSingPts);
            }
            else
            {
                dottedSingPts.Clear();
                // Clearing first matters: Lines.Line writes dash points into the collection, so
                // without it a reload would keep the old points.
                Lines.Line(Point, point1, dottedSingPts);
            }
        }

        internal override bool IsInvoke(CADConverter AConverter)
        {
            bool AResult = base.IsInvoke(AConverter);
            // Clipping is tried only in import mode, when the base declined to draw the line and
            // IntersectRects returns 0 for the transformed box against the viewport.
            if ((AConverter.ImportMode == ImportMode.Import) && !AResult && (CADConst.IntersectRects(Box, AConverter.viewPortRect, AConverter.Params.matrix) == 0))
            {
                prevPoint = Point;
                prevPoint1 = point1;
                // Both endpoints are saved before the clip. If no visible part is found they are
                // put back and the base result (false) is returned.
                if (!(CADConst.GetLineInViewPort(Point, point1, AConverter.viewPortRect, AConverter.Params.matrix)))
                {
                    Point = prevPoint;
                    point1 = prevPoint1;
                    return AResult;
                }
                else
                {
                    pointChanged = true;
                    // A clone of the current Params is saved for Invoke to restore. The live
                    // matrix is then reset to identity, presumably because the clipped points are
                    // meant to be used as they are, and the line is reported drawable.
                    prevCADIterate = (CADIterate)AConverter.Params.Clone();
                    AConverter.Params.matrix.IdentityMat();
                    AResult= true;
                }
            }
            return AResult;
        }
    }

    /// <summary>
    /// Builds a circle (or, through Params overrides, an elliptical or partial outline) as a
    /// polyline whose points are computed in Loaded.
    /// </summary>
    public class CADCircle: CADPolyLine
    {
        private double radius;

        /// <summary>
        /// Semi-axes along the local X and Y directions; Params sets both to radius.
        /// </summary>
        internal double A;
        internal double B;

        /// <summary>
        /// Start and end angles, set in degrees by Params and converted to radians in Loaded, where
        /// AStart is also advanced as the loop cursor.
        /// </summary>
        internal double AStart;
        internal double AEnd;

        /// <summary>
        /// Sine and cosine of the outline's rotation angle; Params uses 0 and 1, meaning no
        /// rotation.
        /// </summary>
        internal double ASin;
        internal double ACos;

        public double Radius
        {
            get { return radius; }
            set { radius= value; }
        }

        public DPoint Point
        {
            get { return pen.point; }
            set { pen.point= value; }
        }

        public int NumberOfParts
        {
            get { return numberOfParts; }
        }

        public CADCircle() : base()
        {
            numberOfParts = CADConst.iDefaultNumberOfCircleParts;
        }

        protected override void ReloadPolyPoints()
        {
            DoExtrusions();
        }

        /// <summary>
        /// For a non-solid pattern, the dashes along the sampled outline are rebuilt into
        /// dottedSingPts, which is created if absent and emptied otherwise. The closed flag is
        /// passed through to the curve routine.
        /// </summary>
        protected override void CreateDottedList()
        {
            base.CreateDottedList();
            if (!Lines.IsSolid())
            {
                if (this.dottedSingPts == null)
                    this.dottedSingPts = new CADDPointCollection();
                else
                    CADConst.ClearRecordList(this.dottedSingPts);
                pen.Lines.Curve(polyPoints, this.dottedSingPts, closed);
            }
        }

        public override void Loaded(CADConverter AConverter)
        {
            double AComputeSin, AComputeCos, AX, AY, AStep;
            CADConst.ClearRecordList(polyPoints);
            AX = 0;
            AY = 0;
            AStep = 0;
            this.numberOfParts = AConverter.NumberOfPartsInCircle;
            // Anything except a CADArc is a closed loop; an arc leaves closed as it is.
            bool AArc = (this is CADArc);

            if (!AArc) closed = true;
            Params();
            AStart = CADConst.Radian(AStart);
            AEnd = CADConst.Radian(AEnd);
            // The point count is the sweep in half-turns times numberOfParts. A full circle with
            // 50 parts gives round(2π/π·50) = 100 points, and a step of 2π/99 makes the last point
            // land on the first. Short sweeps are raised to at least 3 points.
            int ANumber = (int) Math.Round((AEnd - AStart) / Math.PI * numberOfParts);
            if (ANumber < 3) ANumber = 3;
            AStep = (AEnd - AStart) / (ANumber - 1);
            for (int J = 0; J <= ANumber-1; J++)
            {
                AComputeSin = Math.Sin(AStart);
                AComputeCos = Math.Cos(AStart);
                DPoint APoint;
                APoint = new DPoint();
                AX= A * AComputeCos;
                AY= B * AComputeSin;
                // Each sample (A·cos t, B·sin t) is rotated by the outline angle and offset from
                // the center, and keeps the center's Z.
                APoint.X = Point.X + AX * ACos - AY * ASin;
                APoint.Y = Point.Y + AX * ASin + AY * ACos;
                APoint.Z = Point.Z;
                polyPoints.Add(APoint);
                AStart= AStart + AStep;
            }
            nonZero = true;
            base.Loaded(AConverter);
        }

        /// <summary>
        /// Default parameters for a full, unrotated circle. Overriding types can supply other axes,
        /// angle range and rotation before Loaded samples the outline.
        /// </summary>
        internal virtual void Params()
        {
            A= radius;
            B= radius;
            AStart= 0;
            AEnd= 360;
            ASin= 0;
            ACos= 1;
        }
    }

    public class CADCustomVertex: CADPlotEntity
    {
        internal DPoint point;

        public DPoint Point
        {
            get { return point; }
            set { point= value; }
        }

        public override DRect Box
        {
            // A zero-size rectangle at the vertex, with both corners equal to point.
            get
            {
                DRect result = new DRect();
                result.TopLeft = point;
                result.BottomRight = point;
                return result;
            }
        }

        public CADCustomVertex() : base()
        {
        }
    }
}
