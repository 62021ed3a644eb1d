/*
 * Turns lines, polylines, curves and hatch lines into lists of points that bound the dashes of a
 * dash pattern held in ticks. The absolute tick values add up to patternLength, and every measured
 * length is divided by scale before it is compared with the pattern. Line, HatchLine, Poly and
 * Curve each call Reset and then hand off to AddLine, AddHatchLine, AddPoly or AddCurve, which
 * append points to the caller's output list. The tick position in index is advanced by AddPt,
 * AddPt3 and IncFIndex. The hatch path also shares Pt1, vDX, vDY, vCur, vLen and DottedSingPts as
 * fields, which AddHatchLine sets before AddPtHatch reads them. A piece that has zero length, or
 * that would hold more than CADConst.iMaxNumDottedLines pattern repeats, gets its end points
 * instead of dashes.
 */
using System;
namespace CADImport
{
    using System.Collections;
    public class sgLines
    {
        /// <summary>
        /// Lengths of the pattern's pieces, stored as objects and read through Convert.ToSingle.
        /// The hatch path treats a tick &gt;= 0 as drawn and a negative one as a gap. The line and
        /// curve paths treat a zero first tick as a dot.
        /// </summary>
        internal ArrayList ticks = new ArrayList();
        /// <summary>
        /// Every measured length is divided by this, so a bigger scale means fewer pattern repeats
        /// per piece: a segment 10 units long with scale 2 counts as 5.
        /// </summary>
        internal double scale = 1;
        /// <summary>
        /// Position of the tick now being walked. AddLine and AddCurve start it at -1, so their
        /// first point advance lands on tick 0 without counting a finished pattern.
        /// </summary>
        int index = 0;

        /// <summary>
        /// AddLine, AddHatchLine and AddCurve recompute this as the sum of absolute tick values,
        /// which replaces anything set through SetPatternLength.
        /// </summary>
        internal float patternLength = 0;
        /// <summary>
        /// Hatch state: Pt1 is the start point, which may be swapped with the end point, and
        /// vPFPoint is the last point AddPtHatch created.
        /// </summary>
        DPoint Pt1, vPFPoint;
        /// <summary>
        /// Unscaled direction of the hatch line from Pt1, recomputed if the end points are swapped.
        /// </summary>
        float vDX;
        float vDY;
        /// <summary>
        /// vCur is the scaled distance walked along the hatch line, and vLen is its scaled length.
        /// AddPtHatch places points at vCur / vLen of the way along.
        /// </summary>
        float vCur;
        float vLen;
        /// <summary>
        /// Output list of the hatch path. It refers to the caller's list, so AddPtHatch appends
        /// straight into it.
        /// </summary>
        ArrayList DottedSingPts;
        public sgLines()
        {
            ticks = new ArrayList();
            scale = 1;
            patternLength = 0;
        }

        private void Reset()
        {
            index = 0;
        }

        /// <summary>
        /// Copies the pattern settings, but ticks is an ArrayList reference, so both objects share
        /// one tick list afterwards and a change through either shows in both.
        /// </summary>
        public void Assign(sgLines ASource)
        {
            scale = ASource.scale;
            index = ASource.index;
            this.patternLength = ASource.patternLength;
            ticks = ASource.ticks;
        }

        public ArrayList Ticks
        {
            get
            {
                return ticks;
            }
        }
        /// <summary>
        /// Zero or one tick counts as solid, because one tick cannot alternate between drawn and
        /// gap pieces.
        /// </summary>
        public bool IsSolid()
        {
            bool retValue = false;
            if (ticks.Count <= 1)
            {
                retValue = true;
            }
            return retValue;

        }
        /// <summary>
        /// Dashes the single segment Pt1 to Pt2 through AddLine, appending the point pairs to
        /// DottedSingPts.
        /// </summary>
        public void Line(DPoint Pt1, DPoint Pt2, CADDPointCollection DottedSingPts)
        {
            string vecerrorMessage;
            if (this.IsSolid())
            {
                vecerrorMessage = String.Format("TsgLines.Line: FTicks.Count <= 1");
                Exception exc = new Exception(vecerrorMessage);
            }

            Reset();
            if (DottedSingPts.Count > 0)
            {
                vecerrorMessage = String.Format("TsgLines.Line: DottedSingPts.Count > 0");
                Exception exc = new Exception(vecerrorMessage);
            }
            AddLine(Pt1, Pt2, DottedSingPts);

        }
        /// <summary>
        /// Throws unless the pattern has at least two ticks and the output list is empty. BasePt
        /// sets where the pattern phase starts, so that parallel hatch lines with the same base
        /// line up their dashes.
        /// </summary>
        public void HatchLine(DPoint Pt1, DPoint Pt2, DPoint BasePt, ArrayList DottedSingPts)
        {
            if (IsSolid())
            {
                throw new Exception("sgLines.Line: ticks.Count <= 1");
            }
            Reset();
            if (DottedSingPts.Count > 0)
            {

                throw new Exception("sgLines.Line: DottedSingPts.Count > 0");
            }
            AddHatchLine(Pt1, Pt2, BasePt, DottedSingPts);
        }
        /// <summary>
        /// With Close set, AddPoly appends a copy of the first point to the caller's SingPts
        /// collection, so the collection grows by one.
        /// </summary>
        internal void Poly(CADDPointCollection SingPts, CADDPointCollection DottedSingPts, bool Close)
        {
            string vecerrorMessage;
            if (this.IsSolid())
            {
                vecerrorMessage = String.Format("TsgLines.Line: FTicks.Count <= 1");
                Exception exc = new Exception(vecerrorMessage);
            }
            Reset();
            if (DottedSingPts.Count > 0)
            {
                vecerrorMessage = String.Format("TsgLines.Line: DottedSingPts.Count > 0");
                Exception exc = new Exception(vecerrorMessage);
            }
            AddPoly(SingPts, DottedSingPts, Close);
        }

        /// <summary>
        /// Unlike Poly, the pattern carries on across vertices here, because AddCurve spaces it
        /// over the whole curve length rather than per segment.
        /// </summary>
        public void Curve(CADDPointCollection SingPts, CADDPointCollection DottedSingPts, bool Close)
        {
            string vecerrorMessage;

            if (this.IsSolid())
            {
                vecerrorMessage = String.Format("TsgLines.Line: FTicks.Count <= 1");
                Exception exc = new Exception(vecerrorMessage);
            }

            this.Reset();

            if (DottedSingPts.Count > 0)
            {
                vecerrorMessage = String.Format("TsgLines.Line: DottedSingPts.Count > 0");
                Exception exc = new Exception(vecerrorMessage);
            }
            AddCurve(SingPts, DottedSingPts, Close);
        }



        /// <summary>
        /// Clears ticks only when every entry is null. One non-null entry leaves the list
        /// untouched, and an empty list stays empty.
        /// </summary>
        internal void Check()
        {
            for (int i = 0; i < this.ticks.Count; i++)
            {
                if (this.ticks[i] != null)
                    return;
            }

            this.ticks.Clear();
        }
        internal void SetPatternLength(float Value)
        {
            patternLength = Value;
        }
        /// <summary>
        /// The point lies at the fraction Cur / Len of the raw offset DX, DY, DZ. Both Cur and Len
        /// are scaled, so the fraction is in line units: Pt1 (0,0,0), Pt2 (10,0,0), Cur 4 and Len
        /// 10 give (4,0,0). index then moves on, and a wrap to 0 counts one finished pattern.
        /// </summary>
        private void AddPt(DPoint Pt1, CADDPointCollection DottedSingPts, ref DPoint PSingPt, double DX, double DY, double DZ, ref int counterPatterns, double Cur, double Len)
        {
            PSingPt = new DPoint();
            PSingPt.X = Pt1.X + DX * Cur / Len;
            PSingPt.Y = Pt1.Y + DY * Cur / Len;
            PSingPt.Z = Pt1.Z + DZ * Cur / Len;

            DottedSingPts.Add(PSingPt);

            index++;
            if (index > ticks.Count - 1)
            {
                index = 0;
                counterPatterns++;
            }
        }
        /// <summary>
        /// Spaces the pattern so that the leftover length is split between the two end dashes. With
        /// ticks {5,-2}, patternLength 7 and Len 20: NPt is 2, leftover is 6 and dCur is 5.5. The
        /// points come out at 0, 5.5, 7.5, 12.5, 14.5 and 20, giving the dashes 0–5.5, 7.5–12.5 and
        /// 14.5–20.
        /// </summary>
        private void AddLine(DPoint Pt1, DPoint Pt2, CADDPointCollection DottedSingPts)
        {
            double DX;
            double DY;
            double DZ;
            double Cur;
            double Len;
            int counterPatterns;
            int NPt;
            bool firstPoint;
            DPoint _PSingPt = new DPoint();

            DX = Pt2.X - Pt1.X;
            DY = Pt2.Y - Pt1.Y;
            DZ = Pt2.Z - Pt1.Z;
            // Scaled length. The raw DX, DY, DZ stay unscaled because AddPt only uses their ratio
            // to Len.
            Len = Math.Sqrt(DX * DX + DY * DY + DZ * DZ) / this.scale;

            this.patternLength = 0;

            for (int i = 0; i < ticks.Count; i++)
            {
                this.patternLength += Math.Abs(Convert.ToSingle(ticks[i]));
            }
            // A pattern whose ticks are all zero gives patternLength 0, so the ratio becomes
            // infinite and also takes this branch. With Len exactly 0, both points are Pt1 and
            // form a dot.
            if (Len == 0 || Len / this.patternLength > CADConst.iMaxNumDottedLines)
            {
                if (Len == 0)
                {
                    Pt2 = Pt1;
                }
                _PSingPt = new DPoint();
                _PSingPt = Pt1;
                DottedSingPts.Add(_PSingPt);
                _PSingPt = new DPoint();
                _PSingPt = Pt2;
                DottedSingPts.Add(_PSingPt);
                return;
            }
            Cur = 0f;
            // Starting at -1 makes the first AddPt call move to tick 0 while counterPatterns stays
            // at 0.
            index = -1;
            firstPoint = true;
            counterPatterns = 0;
            // Whole pattern repeats that fit: 20 / 7 gives 2.
            NPt = SGFloor((float)(Len / this.patternLength));
            // The first tick is stretched by half the leftover. When NPt is 0, dCur becomes Len,
            // so one step reaches the end and the line is drawn as a single dash.
            double dCur = ((Convert.ToSingle(this.ticks[0]) + (Len - NPt * this.patternLength)) / 2d);
            if (NPt == 0)
            {
                dCur = Len;
            }
            this.AddPt(Pt1, DottedSingPts, ref _PSingPt, DX, DY, DZ, ref counterPatterns, Cur, Len);
            // do first cycle interations
            do
            {

                // The stretched dCur step is used only for the first and last repeat, which keeps
                // both end dashes the same length.
                if ((firstPoint || counterPatterns == NPt) && this.index != -1)
                {
                    // add short halfs of pattern as well
                    if ((Convert.ToSingle(this.ticks[0]) == 0))
                    {
                        // dot
                        this.AddPt(Pt1, DottedSingPts, ref _PSingPt, DX, DY, DZ, ref counterPatterns, Cur, Len);
                        // On the last repeat, or when just one fits, a closing dot made of two
                        // points at the end finishes the line and the method returns.
                        if ((counterPatterns == NPt || NPt == 1))
                        {
                            Cur = Len;
                            this.AddPt(Pt1, DottedSingPts, ref _PSingPt, DX, DY, DZ, ref counterPatterns, Cur, Len);
                            this.AddPt(Pt1, DottedSingPts, ref _PSingPt, DX, DY, DZ, ref counterPatterns, Cur, Len);
                            return;
                        }
                        else
                        {
                            counterPatterns++;
                            Cur = Cur + Math.Abs(Convert.ToSingle(this.ticks[this.index]));
                        }

                    }
                    Cur = Cur + dCur;
                    firstPoint = false;
                }
                else
                {
                    Cur = Cur + Math.Abs(Convert.ToSingle(this.ticks[this.index]));
                }

                // Clamping makes the last point land exactly on Pt2, so the loop's exit test is
                // met.
                if (Cur > Len)
                {
                    Cur = Len;
                }
                // add point
                this.AddPt(Pt1, DottedSingPts, ref _PSingPt, DX, DY, DZ, ref counterPatterns, Cur, Len);
            }
            while (!(Math.Abs(Cur - Len) < CADConst.accuracy));
        }
        /// <summary>
        /// Floor built from rounding: 2.7 rounds to 3, which is above 2.7, so it drops to 2; -1.2
        /// rounds to -1, which drops to -2; 2.5 rounds to 2 and stays there.
        /// </summary>
        static internal int SGFloor(float AValue)
        {
            int retValue = (int)Math.Round(AValue);

            if (retValue > AValue)
                retValue--;
            return retValue;
        }
        /// <summary>
        /// Wraps like AddPt but counts no patterns, since the hatch path does not track repeats.
        /// </summary>
        private void IncFIndex()
        {
            index++;
            if (index > ticks.Count - 1)
            {
                index = 0;
            }
        }
        /// <summary>
        /// The point lies in the XY plane (Z is forced to 0) at vCur / vLen along the line. The
        /// tick index then moves on, so each call also consumes one tick.
        /// </summary>
        private void AddPtHatch()
        {

            vPFPoint = new DPoint();
            vPFPoint.X = Pt1.X + vDX * vCur / vLen;
            vPFPoint.Y = Pt1.Y + vDY * vCur / vLen;
            vPFPoint.Z = 0;

            DottedSingPts.Add(vPFPoint);


            IncFIndex();
        }
        /// <summary>
        /// Shifts BasePt along the line by whole pattern lengths to near its lower or left end. It
        /// then finds which tick the start point falls in and walks the pattern to the end, adding
        /// a point only where a drawn run and a gap meet.
        /// </summary>
        private void AddHatchLine(DPoint aPt1, DPoint Pt2, DPoint BasePt, ArrayList aDottedSingPts)
        {
            float VM;
            float M1;
            float M2;
            float vAngrad;
            int NPt;
            int tickIndex;

            Pt1 = aPt1;
            DottedSingPts = aDottedSingPts;

            patternLength = 0;
            for (int i = 0; i <= ticks.Count - 1; i++)
            {
                patternLength = patternLength + (float)(Math.Abs(Convert.ToSingle(ticks[(i)])));
            }

            vDX = (float)((Pt2.X - Pt1.X));
            vDY = (float)((Pt2.Y - Pt1.Y));
            // Length in XY only, scaled. The Z of the end points plays no part in hatching.
            vLen = (float)(Math.Sqrt(CADConst.Sqr(vDX) + CADConst.Sqr(vDY)) / this.scale);

            // A zero-length line, or one with too many repeats, is sent out as its two end points.
            if ((Math.Abs(vLen) < 0.0001) || vLen / this.patternLength > CADConst.iMaxNumDottedLines)
            {
                if ((vLen == 0))
                {
                    Pt2 = Pt1;
                }
                DottedSingPts.Add(Pt1);
                DottedSingPts.Add(Pt2);

                return;
            }
            // Only the slope sign and the vertical case are used below. Math.Atan returns -π/2 to
            // π/2, so the cosine is never negative.
            if ((Pt1.X != Pt2.X))
            {
                vAngrad = (float)(Math.Atan((Pt2.Y - Pt1.Y) / (Pt2.X - Pt1.X)));
            }
            else
            {
                vAngrad = (float)(Math.PI / 2);
            }

            // Unless both end points lie on BasePt's horizontal line, the lower end point is the
            // reference. For a horizontal line through BasePt, the left end point is used instead.
            if (!(Math.Abs(BasePt.Y - Pt1.Y) < CADConst.accuracy && Math.Abs(BasePt.Y - Pt2.Y) < CADConst.accuracy))
            {
                if (Pt1.Y < Pt2.Y)
                {
                    M1 = (float)(Math.Sqrt(CADConst.Sqr(Pt1.X - BasePt.X) + CADConst.Sqr(Pt1.Y - BasePt.Y)) / this.scale);
                }
                else
                {
                    M1 = (float)(Math.Sqrt(CADConst.Sqr(Pt2.X - BasePt.X) + CADConst.Sqr(Pt2.Y - BasePt.Y)) / this.scale);
                }

                // When BasePt is above an end point, it moves back by floor(M1/patternLength)+1
                // patterns. Both slope branches lower Y: for a negative slope the sine is
                // negative, so adding moves right and down. Otherwise it moves forward by the
                // floor count.
                if ((BasePt.Y > Pt1.Y || BasePt.Y > Pt2.Y))
                {
                    NPt = SGFloor(M1 / this.patternLength) + 1;
                    if (Math.Abs(vAngrad - Math.PI / 2) > CADConst.accuracy)
                    {
                        if (Math.Tan(vAngrad) >= 0)
                        {
                            BasePt.X = (float)(BasePt.X - this.patternLength * NPt * Math.Cos(vAngrad));
                            BasePt.Y = (float)(BasePt.Y - this.patternLength * NPt * Math.Sin(vAngrad));
                        }
                        else
                        {
                            BasePt.X = (float)(BasePt.X + this.patternLength * NPt * Math.Cos(vAngrad));
                            BasePt.Y = (float)(BasePt.Y + this.patternLength * NPt * Math.Sin(vAngrad));
                        }
                    }
                    else
                    {
                        BasePt.Y = BasePt.Y - this.patternLength * NPt;
                    }
                }
                else
                {
                    NPt = SGFloor(M1 / this.patternLength);
                    if (Math.Abs(vAngrad - Math.PI / 2) > CADConst.accuracy)
                    {
                        if (Math.Tan(vAngrad) >= 0)
                        {
                            BasePt.X = (float)(BasePt.X + this.patternLength * NPt * Math.Cos(vAngrad));
                            BasePt.Y = (float)(BasePt.Y + this.patternLength * NPt * Math.Sin(vAngrad));
                        }
                        else
                        {
                            BasePt.X = (float)(BasePt.X - this.patternLength * NPt * Math.Cos(vAngrad));
                            BasePt.Y = (float)(BasePt.Y - this.patternLength * NPt * Math.Sin(vAngrad));
                        }
                    }
                    else
                    {
                        BasePt.Y = BasePt.Y + this.patternLength * NPt;
                    }
                }
            }
            else
            {
                if (Pt1.X < Pt2.X)
                {
                    M1 = (float)(Math.Sqrt(CADConst.Sqr(Pt1.X - BasePt.X) + CADConst.Sqr(Pt1.Y - BasePt.Y)) / this.scale);
                }
                else
                {
                    M1 = (float)(Math.Sqrt(CADConst.Sqr(Pt2.X - BasePt.X) + CADConst.Sqr(Pt2.Y - BasePt.Y)) / this.scale);
                }

                // Horizontal case: the shift is along X only, back past the left end point or
                // forward toward it.
                if ((BasePt.X > Pt1.X || BasePt.X > Pt2.X))
                {
                    NPt = SGFloor(M1 / this.patternLength) + 1;
                    BasePt.X = BasePt.X - patternLength * NPt;
                }
                else
                {
                    NPt = SGFloor(M1 / this.patternLength);
                    BasePt.X = BasePt.X + this.patternLength * NPt;
                }
            }

            // Measures the distances from the shifted base to each end point. The smaller one is
            // the pattern phase at the start.
            M1 = (float)(Math.Sqrt(CADConst.Sqr(Pt1.X - BasePt.X) + CADConst.Sqr(Pt1.Y - BasePt.Y)) / this.scale);
            M2 = (float)(Math.Sqrt(CADConst.Sqr(Pt2.X - BasePt.X) + CADConst.Sqr(Pt2.Y - BasePt.Y)) / this.scale);

            // Swaps so that Pt1 is the end nearer the base. The direction is recomputed so that
            // points still run from Pt1 toward Pt2.
            if (M1 > M2)
            {
                M1 = M2;
                DPoint temp = new DPoint();
                temp = Pt1;
                Pt1 = Pt2;
                Pt2 = temp;
                vDX = (float)((Pt2.X - Pt1.X));
                vDY = (float)((Pt2.Y - Pt1.Y));
            }

            vCur = 0;
            // The start lies inside a pattern. This sums ticks until the total reaches M1 to find
            // the tick holding the start, and returns with no points if M1 goes past the whole
            // pattern.
            if (this.patternLength != M1)
            {
                tickIndex = -1;
                VM = 0;

                do
                {
                    tickIndex++;
                    if (tickIndex > ticks.Count - 1)
                    {
                        return;
                    }
                    VM = VM + (float)(Math.Abs(Convert.ToSingle(Ticks[tickIndex])));
                }
                while (!(VM >= M1));

                // The start gets a point only when its tick is drawn (>= 0).
                if (Convert.ToSingle(Ticks[tickIndex]) >= 0)
                {
                    this.AddPtHatch();
                }
                // What is left of the current tick past the start, used as the first distance
                // along the line.
                vCur = VM - M1;
                if (vCur >= vLen)
                {
                    vCur = vLen;
                    if (Convert.ToSingle(Ticks[tickIndex]) >= 0)
                    {
                        this.AddPtHatch();
                    }
                    return;
                }

                // Adds a boundary point only where the next tick, wrapping from the last to
                // ticks[0], has a different sign or is zero. The product of two ticks is > 0 only
                // for equal signs, so same-sign ticks merge into one run.
                if ((tickIndex == ticks.Count - 1) || !((Convert.ToSingle(Ticks[tickIndex]) * Convert.ToSingle(Ticks[(tickIndex + 1)])) > 0))
                {
                    if ((tickIndex != ticks.Count - 1) || !(((Convert.ToSingle(Ticks[tickIndex])) * Convert.ToSingle(Ticks[0])) > 0))
                    {
                        this.AddPtHatch();
                    }
                }

                // Finishes the first, partial pattern with the same end and boundary rules.
                for (tickIndex = tickIndex + 1; tickIndex <= ticks.Count - 1; tickIndex++)
                {
                    this.vCur = this.vCur + (Math.Abs(Convert.ToSingle(Ticks[tickIndex])));
                    if (vCur >= vLen)
                    {
                        vCur = vLen;
                        if (Convert.ToSingle(Ticks[tickIndex]) >= 0)
                        {
                            this.AddPtHatch();
                        }
                        return;
                    }
                    if ((tickIndex == ticks.Count - 1) || !((Convert.ToSingle(Ticks[tickIndex])) * Convert.ToSingle(Ticks[tickIndex + 1]) > 0))
                    {
                        if ((tickIndex != ticks.Count - 1) || !(Convert.ToSingle(Ticks[tickIndex]) * Convert.ToSingle(Ticks[0]) > 0))
                        {
                            this.AddPtHatch();
                        }
                    }
                }
            }
            else
            {
                // The start falls exactly on a pattern boundary, so the walk begins at tick 0.
                if (Convert.ToSingle(Ticks[0]) >= 0)
                {
                    this.AddPtHatch();
                }
            }
            // Repeats whole patterns until vCur reaches vLen, and leaves only through the return.
            // Each branch moves index once, because AddPtHatch calls IncFIndex itself.
            index = 0;
            do
            {
                vCur = vCur + Math.Abs(Convert.ToSingle(Ticks[index]));
                if (Math.Abs(vCur - vLen) < CADConst.accuracy || vCur > vLen)
                {
                    vCur = vLen;
                    if (Convert.ToSingle(Ticks[index]) >= 0)
                    {
                        this.AddPtHatch();
                    }
                    return;
                }
                if ((index == ticks.Count - 1) || !((Convert.ToSingle(Ticks[index]) * Convert.ToSingle(Ticks[index + 1])) > 0))
                {
                    if ((index != ticks.Count - 1) || !((Convert.ToSingle(Ticks[index]) * Convert.ToSingle(Ticks[0])) > 0))
                    {
                        this.AddPtHatch();
                    }
                    else
                    {
                        this.IncFIndex();
                    }
                }
                else
                {
                    this.IncFIndex();
                }

            }
            while (true);
        }
        /// <summary>
        /// Each segment goes to AddLine on its own, so the pattern restarts and is centred per
        /// segment. Zero-length segments are skipped, except the first, which becomes a dot.
        /// </summary>
        private void AddPoly(CADDPointCollection SingPts, CADDPointCollection DottedSingPts, bool Close)
        {

            int I;
            DPoint Pt1;
            DPoint Pt2;
            if (Close)
            {
                DPoint _PSingPt = new DPoint();

                _PSingPt = new DPoint();
                _PSingPt.X = SingPts[0].X;
                _PSingPt.Y = SingPts[0].Y;
                _PSingPt.Z = SingPts[0].Z;

                SingPts.Add(_PSingPt);
            }

            for (I = 0; I < SingPts.Count - 1; I++)
            {
                Pt1 = SingPts[I];
                Pt2 = SingPts[I + 1];
                if (I == 0 || Pt1.X != Pt2.X || Pt1.Y != Pt2.Y || Pt1.Z != Pt2.Z)
                {
                    AddLine(Pt1, Pt2, DottedSingPts);
                }

            }
        }

        /// <summary>
        /// Unlike AddPt, the index advance is optional and comes before the point. The point is
        /// placed at Current / SegmentLen along the given segment start and offset.
        /// </summary>
        private void AddPt3(float Current, float SegmentLen, bool ChangeFIndex, ref DPoint vPFPoint, ref int CounterPatterns, CADDPointCollection DottedSingPts, double X1, double Y1, double Z1, double DX, double DY, double DZ)
        {
            if (ChangeFIndex)
            {
                index++;
                if (index > ticks.Count - 1)
                {
                    index = 0;
                    CounterPatterns++;
                }
            }

            vPFPoint = new DPoint();
            vPFPoint.X = X1 + DX * Current / SegmentLen;
            vPFPoint.Y = Y1 + DY * Current / SegmentLen;
            vPFPoint.Z = Z1 + DZ * Current / SegmentLen;

            DottedSingPts.Add(vPFPoint);
        }
        /// <summary>
        /// Spaces one pattern over the whole curve length and lets dashes bend around vertices. The
        /// finally block keeps the output in pairs.
        /// </summary>
        private void AddCurve(CADDPointCollection SingPts, CADDPointCollection DottedSingPts, bool Close)
        {

            DPoint PrevSingPt;
            double Current;
            double Current2;
            double NCurLen;
            double DX;
            double DY;
            double DZ;
            float SegmentLen;
            int NPt;
            int segment;
            bool isFirst;
            bool isSingle, isTooDPoints;
            int CounterPatterns;
            ArrayList SegmentsLen;
            DPoint _PtFrom = new DPoint();
            DPoint _PtTo = new DPoint();
            DPoint _PSingPt = new DPoint();
            isTooDPoints = false;
            patternLength = 0;
            for (int i = 0; i < ticks.Count; i++)
            {
                patternLength = patternLength + (float)(Math.Abs(Convert.ToSingle(ticks[i])));
            }
            // draw
            if (Close)
            {
                _PSingPt = new DPoint();
                _PSingPt.X = SingPts[0].X;
                _PSingPt.Y = SingPts[0].Y;
                _PSingPt.Z = SingPts[0].Z;

                SingPts.Add(_PSingPt);
            }

            NCurLen = 0;
            SegmentsLen = new ArrayList();
            try
            {

                // Walks backward from the last point, removing any point equal to the one after
                // it. Removing at i leaves the points not yet visited at their indices. Segment
                // lengths are therefore stored last-to-first.
                PrevSingPt = SingPts[SingPts.Count - 1];
                for (int i = SingPts.Count - 2; i != -1; i--)
                {
                    _PtFrom = SingPts[i];
                    if (PrevSingPt.X == _PtFrom.X && PrevSingPt.Y == _PtFrom.Y && PrevSingPt.Z == _PtFrom.Z)
                    {
                        SingPts.RemoveAt(i);
                    }
                    else
                    {
                        SegmentLen = (float)(Math.Sqrt((_PtFrom.X - PrevSingPt.X) * (_PtFrom.X - PrevSingPt.X) + (_PtFrom.Y - PrevSingPt.Y) * (_PtFrom.Y - PrevSingPt.Y) + (_PtFrom.Z - PrevSingPt.Z) * (_PtFrom.Z - PrevSingPt.Z)) / this.scale);
                        SegmentsLen.Add(SegmentLen);
                        NCurLen = NCurLen + SegmentLen;
                        PrevSingPt = SingPts[i];
                        // If any single segment would hold more than the allowed repeats, the
                        // whole curve is sent out undashed below.
                        if (SegmentLen / patternLength > CADConst.iMaxNumDottedLines)
                        {
                            isTooDPoints = true;
                        }
                    }
                }
                // Every point coincided, so one point is added twice as a dot.
                if (SingPts.Count < 2)
                {
                    _PSingPt = new DPoint();
                    _PSingPt = SingPts[0];
                    DottedSingPts.Add(_PSingPt);
                    _PSingPt = new DPoint();
                    _PSingPt = SingPts[0];
                    DottedSingPts.Add(_PSingPt);
                    return;
                }
                // Adds vertex pairs: P0 and P1, then for each later i the pair P(i-1), P(i),
                // stopping at i = Count-2. Four points give P0, P1, P1, P2.
                if (isTooDPoints)
                {
                    for (int i = 0; i < SingPts.Count - 1; i++)
                    {
                        if (i > 1)
                        {
                            _PSingPt = new DPoint();
                            _PSingPt = SingPts[i - 1];
                            DottedSingPts.Add(_PSingPt);
                        }
                        _PSingPt = new DPoint();
                        _PSingPt = SingPts[i];
                        DottedSingPts.Add(_PSingPt);
                    }
                    return;
                }
                // As in AddLine, but the leftover of the total length NCurLen is split between the
                // curve's two end dashes.
                NPt = SGFloor((float)(NCurLen / this.patternLength));
                double dCur = ((Convert.ToSingle(Ticks[0]) + (NCurLen - NPt * this.patternLength)) / 2d);
                index = -1;
                segment = 0;
                _PtFrom = SingPts[segment];
                _PtTo = SingPts[segment + 1];

                // SegmentsLen was filled in reverse, so segment k's length sits at Count-1-k.
                SegmentLen = (float)SegmentsLen[SegmentsLen.Count - 1 - segment];
                DX = _PtTo.X - _PtFrom.X;
                DY = _PtTo.Y - _PtFrom.Y;
                DZ = _PtTo.Z - _PtFrom.Z;
                Current = 0;
                Current2 = 0;
                isFirst = true;
                isSingle = true;
                CounterPatterns = 0;
                // First point at the curve start. index goes from -1 to 0.
                AddPt3(0, SegmentLen, true, ref _PSingPt, ref CounterPatterns, DottedSingPts, _PtFrom.X, _PtFrom.Y, _PtFrom.Z, DX, DY, DZ);
                do
                {

                    // isSingle is false right after a move to the next segment. The carried-over
                    // Current is then placed on the new segment without taking a new tick.
                    if (isSingle)
                    {
                        if (isFirst || CounterPatterns == NPt)
                        {
                            if (Convert.ToSingle(Ticks[0]) == 0)  //особый случай.
                            {
                                AddPt3(0, SegmentLen, true, ref _PSingPt, ref CounterPatterns, DottedSingPts, _PtFrom.X, _PtFrom.Y, _PtFrom.Z, DX, DY, DZ);

                                if (CounterPatterns == NPt || NPt == 1)
                                {
                                    // The closing dot goes on the last vertex. Its offset is 0, so
                                    // DX, DY, DZ do not matter here.
                                    _PtFrom = SingPts[SingPts.Count - 1];
                                    AddPt3(0, SegmentLen, false, ref _PSingPt, ref CounterPatterns, DottedSingPts, _PtFrom.X, _PtFrom.Y, _PtFrom.Z, DX, DY, DZ);
                                    AddPt3(0, SegmentLen, false, ref _PSingPt, ref CounterPatterns, DottedSingPts, _PtFrom.X, _PtFrom.Y, _PtFrom.Z, DX, DY, DZ);
                                    return;
                                }
                                else
                                {
                                    CounterPatterns++;
                                    Current = Current + Math.Abs(Convert.ToSingle(Ticks[index]));
                                }

                            }
                            Current = Current + dCur;
                            isFirst = false;
                        }
                        else
                        {
                            Current = Current + Math.Abs(Convert.ToSingle(Ticks[index]));
                        }
                    }
                    // A tick end inside the current segment becomes a point, and index moves to
                    // the next tick.
                    if (Current < SegmentLen)
                    {
                        // add point
                        AddPt3((float)Current, SegmentLen, true, ref _PSingPt, ref CounterPatterns, DottedSingPts, _PtFrom.X, _PtFrom.Y, _PtFrom.Z, DX, DY, DZ);
                        isSingle = true;
                    }
                    else
                    {
                        // The tick crosses the vertex. At the first step, or for an even index
                        // (the positions treated as drawn), two points at the vertex end the piece
                        // and start a new one on the next segment.
                        if (isFirst || index % 2 == 0)
                        {
                            // add two points
                            AddPt3((float)SegmentLen, SegmentLen, false, ref _PSingPt, ref CounterPatterns, DottedSingPts, _PtFrom.X, _PtFrom.Y, _PtFrom.Z, DX, DY, DZ);
                            AddPt3((float)SegmentLen, SegmentLen, false, ref _PSingPt, ref CounterPatterns, DottedSingPts, _PtFrom.X, _PtFrom.Y, _PtFrom.Z, DX, DY, DZ);
                        }
                        Current2 = Current2 + SegmentLen;
                        // Finished segment lengths add up to the total, and the walk stops once
                        // they match within CADConst.accuracy.
                        if (Math.Abs(Current2 - NCurLen) < CADConst.accuracy)
                        {
                            break;
                        }
                        else
                        {
                            // jump to the next segment
                            Current = Current - SegmentLen;
                            // Current keeps only the part past the vertex, measured from the new
                            // segment's start.
                            segment++;
                            _PtFrom = SingPts[segment];
                            _PtTo = SingPts[segment + 1];
                            SegmentLen = (float)SegmentsLen[SegmentsLen.Count - 1 - segment];
                            DX = _PtTo.X - _PtFrom.X;
                            DY = _PtTo.Y - _PtFrom.Y;
                            DZ = _PtTo.Z - _PtFrom.Z;
                            isSingle = false;
                        }
                    }
                }
                while (true);
            }
            catch (Exception)
            {
                // Any exception ends the walk with the points added so far, which the finally
                // block then trims.
                return;
            }
            finally
            {
                // Dropping the last point of an odd count keeps the output in start/end pairs.
                if (DottedSingPts.Count > 0 && DottedSingPts.Count % 2 != 0)
                {
                    // !!! Если кол-во точек нечетное, что скорее всего ошибка.
                    DottedSingPts.RemoveAt(DottedSingPts.Count - 1);
                }

            }
        }
    }
}
