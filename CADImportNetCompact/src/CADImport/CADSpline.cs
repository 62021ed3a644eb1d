/*
 * Turns spline data into the polyline points that CADLWPolyLine draws, builds leaders on top of
 * that, and holds vertex data. CADSpline.Loaded clears polyPoints and fills them in one of three
 * ways: a cubic spline through the fit points with end tangents (BuildSplineByAngles with
 * SplCoord), a cubic B-spline over the control points and knots (GetSpline, GetNURBS, Normalize),
 * or the control points as they stand. It then adds up the fit-point chord lengths. The tangent
 * path keeps its working values in fields (CoordN, vFit*, T*, H), so SetFits and XYZ read
 * whichever coordinate CoordN currently selects. CADLeader builds chord-length knots when it is a
 * spline, runs the spline load, then places an arrow block insert at the first control point,
 * creating and registering a filled-arrow block when none is found.
 */
namespace CADImport
{
    using System;
    using System.Collections;
    using System.Drawing;

    public class CADSpline : CADLWPolyLine
    {
        /// <summary>
        /// Start tangent for BuildSplineByAngles, normalised there in X and Y; an all-zero value
        /// gives a zero second derivative (free end) at the first fit point.
        /// </summary>
        private DPoint beginningTangent;
        /// <summary>
        /// Control points used by GetSpline and GetNURBS, and by CADLeader as the leader's
        /// vertices.
        /// </summary>
        internal CADDPointCollection controls;
        private DPoint endingTangent;
        /// <summary>
        /// Points the curve passes through, used by BuildSplineByAngles, ReloadPolyPoints and the
        /// length sum in Loaded.
        /// </summary>
        private ArrayList fit;
        private bool isByAngles;
        /// <summary>
        /// Knot values held as float (AddKnot converts them) and read back with (float) casts;
        /// GetSpline pads the list to at least ControlCount + 4 entries.
        /// </summary>
        internal ArrayList knots;
        /// <summary>
        /// Running sum of fit-point chord lengths added in Loaded and exposed as Length.
        /// </summary>
        private double len;
        /// <summary>
        /// Evaluation state shared by BuildSplineByAngles and SplCoord: T is the parameter being
        /// sampled, T0 and T1 are the ends of the current segment, and H is its width, always 1
        /// here.
        /// </summary>
        private float T1;
        private float T;
        private float T0;
        private float H;
        /// <summary>
        /// Current, previous and next fit coordinates that SetFits loads for the coordinate CoordN
        /// selects.
        /// </summary>
        private float vFit;
        private float vFitPrev;
        private float vFitNext;
        /// <summary>
        /// Coordinate selector for XYZ: 1 for X, 2 for Y, 3 for Z, since XYZ reads index CoordN - 1
        /// of a DPoint.
        /// </summary>
        private int CoordN;

        /// <summary>
        /// Starts with empty fit, control and knot lists, the non-tangent path, and CADConst's
        /// default segment count; Loaded replaces that count with the converter's.
        /// </summary>
        public CADSpline()
        {
            this.fit = new ArrayList();
            this.controls = new CADDPointCollection();
            this.isByAngles = false;
            this.knots = new ArrayList();
            this.numberOfParts = CADConst.iDefaultNumberOfSplineParts;
        }

        /// <summary>
        /// Used only when there are more fit points than controls and nothing has been generated
        /// yet. The fit points become straight polyline segments with Z set to 0, and DoExtrusions
        /// then runs on them.
        /// </summary>
        protected override void ReloadPolyPoints()
        {
            if ((this.fit != null) && (this.fit.Count > this.controls.Count) && (this.polyPoints.Count == 0))
            {
                CADConst.ClearRecordList(this.polyPoints);
                int count = this.fit.Count;
                for (int i = 0; i < count; i++)
                {
                    DPoint point = (DPoint) this.fit[i];
                    point.Z = 0.0;
                    this.polyPoints.Add(point);
                }
                this.DoExtrusions();
            }
        }

        private void AddControl(double X)
        {
            DPoint point = new DPoint(X, 0.0, 0.0);
            this.controls.Add(point);
        }

        /// <summary>
        /// Fit points take the entity's zValue as Z, while AddControl leaves Z at 0.
        /// </summary>
        private void AddFit(double X)
        {
            DPoint point = new DPoint(X, 0.0, this.zValue);
            this.fit.Add(point);
        }

        /// <summary>
        /// Stored as float, so knots keep single precision; Normalize and GetSpline cast them back
        /// with (float).
        /// </summary>
        internal void AddKnot(double X)
        {
            this.knots.Add(Convert.ToSingle(X));
        }

        /// <summary>
        /// Builds a cubic spline through the fit points, with a parameter step of 1 between
        /// neighbours. It solves the tridiagonal system for the second derivatives (moments)
        /// separately for X, Y and Z. The forward pass writes each moment as M[i] =
        /// coefsA[i]·M[i+1] + coefsB[i]; the end condition fixes the last moment, and back
        /// substitution fills in the rest. SplCoord then samples each segment NumberOfParts times
        /// into polyPoints. With fewer than two fit points it returns right after normalising the
        /// tangents.
        /// </summary>
        internal void BuildSplineByAngles()
        {
            int i;
            int j;
            float prevStep;
            double norm;
            double coefA = 0.0;
            double coefB = 0.0;
            double prevCoefA;
            double factor;
            double tangent;
            double prevCoefB;
            double moment = 0.0;
            double nextMoment;
            // Only X and Y enter the norm, so a tangent's Z is left as given; a zero vector is
            // left untouched and later selects the free end.
            norm = Math.Sqrt(CADConst.Sqr(this.beginningTangent.X) + CADConst.Sqr(this.beginningTangent.Y));
            if (norm != 0.0)
            {
                this.beginningTangent.X = this.beginningTangent.X / norm;
                this.beginningTangent.Y = this.beginningTangent.Y / norm;
            }
            norm = Math.Sqrt(CADConst.Sqr(this.endingTangent.X) + CADConst.Sqr(this.endingTangent.Y));
            if (norm != 0.0)
            {
                this.endingTangent.X = this.endingTangent.X / norm;
                this.endingTangent.Y = this.endingTangent.Y / norm;
            }
            if (this.fit.Count < 2)
            {
                return;
            }
            DPoint point = (DPoint) this.Fit[0];
            DPoint point2 = (DPoint) this.Fit[1];
            // Chord lengths of the first and last segments. Because the parameter step is 1, the
            // unit end tangents are scaled by these to approximate derivatives with respect to
            // that parameter.
            double startLength = Math.Sqrt((Math.Pow((point2.X - point.X), 2.0) + Math.Pow((point2.Y - point.Y), 2.0)) + Math.Pow((point2.Z - point.Z), 2.0));
            point = (DPoint) this.Fit[this.fit.Count - 2];
            point2 = (DPoint) this.Fit[this.fit.Count - 1];
            double endLength = Math.Sqrt((Math.Pow((point2.X - point.X), 2.0) + Math.Pow((point2.Y - point.Y), 2.0)) + Math.Pow((point2.Z - point.Z), 2.0));
            double xNext;
            double yCur;
            double yNext;
            double zCur;
            double zNext;
            ArrayList coefsA;
            ArrayList coefsB;
            // One moment list per coordinate; each ends with one entry per fit point, and the
            // sampling loop reads them in pairs.
            ArrayList momentsX = new ArrayList();
            ArrayList momentsY = new ArrayList();
            ArrayList momentsZ = new ArrayList();
            try
            {
                try
                {
                    ArrayList moments;
                    // Each pass solves one coordinate. XYZ and SetFits read the coordinate CoordN
                    // names, so CoordN must be set before SetFits runs.
                    this.CoordN = 1;
                    while (this.CoordN <= 3)
                    {
                        coefsA = new ArrayList();
                        coefsB = new ArrayList();
                        try
                        {
                            try
                            {
                                // Zero start tangent: the first moment is 0, stored as the pair
                                // (0, 0). With more than two points, the row for fit point 1 is
                                // then solved with M[0] = 0, giving M[1] = -M[2]/4 + 3·d/2, where
                                // d is the coordinate's second difference around point 1.
                                if ((this.beginningTangent.X == 0.0) && (this.beginningTangent.Y == 0.0) && (this.beginningTangent.Z == 0.0))
                                {
                                    coefA = 0.0;
                                    coefB = 0.0;
                                    if (this.fit.Count > 2)
                                    {
                                        coefsA.Add(coefA);
                                        coefsB.Add(coefB);
                                        this.SetFits(1);
                                        this.H = 1.0f;
                                        prevStep = 1.0f;
                                        coefA = -this.H / (((prevStep / 3f) + (this.H / 3f)) * 6f);
                                        coefB = (3f * (((this.vFitNext - this.vFit) / this.H) - ((this.vFit - this.vFitPrev) / prevStep))) / (prevStep + this.H);
                                    }
                                }
                                else
                                {
                                    // Given start tangent: the end row (2·M[0] + M[1])/6 = (y1 -
                                    // y0) - y'0 rearranges to M[0] = -M[1]/2 + 3·((y1 - y0) -
                                    // y'0).
                                    this.SetFits(0);
                                    tangent = this.XYZ(this.beginningTangent) * startLength;
                                    this.H = 1.0f;
                                    coefA = -0.5;
                                    coefB = (((this.vFitNext - this.vFit) / this.H) - tangent) * 3.0;
                                    coefB /= this.H;
                                }
                                coefsA.Add(coefA);
                                coefsB.Add(coefB);
                                prevCoefA = coefA;
                                prevCoefB = coefB;
                                int lastFit = this.fit.Count - 1;
                                // Forward elimination: substituting M[i-1] = a·M[i] + b into
                                // M[i-1]/6 + 2·M[i]/3 + M[i+1]/6 = d gives the new pair. The loop
                                // starts after the rows already stored and stops before the last
                                // fit point, so pairs exist for indices 0 to fit.Count - 2.
                                for (i = coefsA.Count; i < lastFit; i++)
                                {
                                    this.SetFits(i);
                                    prevStep = 1.0f;
                                    this.H = 1.0f;
                                    factor = 1.0 / (((prevStep * prevCoefA) / 6.0) + ((prevStep + this.H) / 3f));
                                    coefA = (-factor * this.H) / 6.0;
                                    coefB = factor * ((((this.vFitNext - this.vFit) / this.H) - ((this.vFit - this.vFitPrev) / prevStep)) - ((prevStep * prevCoefB) / 6.0));
                                    coefsA.Add(coefA);
                                    coefsB.Add(coefB);
                                    prevCoefA = coefA;
                                    prevCoefB = coefB;
                                }
                                // Selects the list that receives this coordinate's moments.
                                switch (this.CoordN)
                                {
                                    case 1:
                                        moments = momentsX;
                                        break;

                                    case 2:
                                        moments = momentsY;
                                        break;

                                    default:
                                        moments = momentsZ;
                                        break;
                                }
                                // Zero end tangent: the last moment is 0, so the one before it
                                // equals the last stored coefB. Both are placed, and back
                                // substitution continues from there. Example for X values 0, 1, 4
                                // with both ends free: d = (4 - 1) - (1 - 0) = 2, the row for
                                // point 1 gives (-1/4, 3), and the moments become 0, 3, 0.
                                if ((this.endingTangent.X == 0.0) && (this.endingTangent.Y == 0.0) && (this.endingTangent.Z == 0.0))
                                {
                                    moment = 0.0;
                                    moments.Add(moment);
                                    moment = coefB;
                                    moments.Insert(0, moment);
                                }
                                else
                                {
                                    // Given end tangent: (M[n-2] + 2·M[n-1])/6 = y'n - (yn -
                                    // yn-1), with M[n-2] = a·M[n-1] + b taken from the last pair,
                                    // is solved for the last moment directly.
                                    this.SetFits(this.fit.Count - 1);
                                    tangent = this.XYZ(this.endingTangent) * endLength;
                                    prevStep = 1.0f;
                                    moment = ((tangent - ((this.vFit - this.vFitPrev) / prevStep)) - ((prevStep * coefB) / 6.0)) / (((prevStep * coefA) / 6.0) + (prevStep / 3f));
                                    moments.Add(moment);
                                }
                                // Back substitution runs from the last moment already placed down
                                // to index 0, inserting at the front so the list stays in
                                // fit-point order.
                                for (i = (this.fit.Count - 1) - moments.Count; i >= 0; i--)
                                {
                                    coefA = (double) coefsA[i];
                                    coefB = (double) coefsB[i];
                                    nextMoment = (coefA * moment) + coefB;
                                    moments.Insert(0, nextMoment);
                                    moment = nextMoment;
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure while solving abandons the whole build and leaves
                                // polyPoints as they stand; the finally blocks still clear the
                                // working lists.
                                return;
                            }
                        }
                        finally
                        {
                            coefsA.Clear();
                            coefsB.Clear();
                        }
                        this.CoordN++;
                    }
                    // Segment i runs from T0 = i to T1 = i + 1 and gets NumberOfParts samples at T
                    // = i + j/NumberOfParts; with 4 parts, segment 2 is sampled at 2, 2.25, 2.5
                    // and 2.75.
                    int lastSegment = this.fit.Count - 2;
                    for (i = 0; i <= lastSegment; i++)
                    {
                        point = (DPoint) this.fit[i];
                        point2 = (DPoint) this.fit[i + 1];
                        this.H = 1.0f;
                        moment = (double) momentsX[i];
                        xNext = (double) momentsX[i + 1];
                        yCur = (double) momentsY[i];
                        yNext = (double) momentsY[i + 1];
                        zCur = (double) momentsZ[i];
                        zNext = (double) momentsZ[i + 1];
                        for (j = 0; j < (this.NumberOfParts); j++)
                        {
                            this.T = j / ((float) this.NumberOfParts);
                            this.T += i;
                            this.T0 = i;
                            this.T1 = i + 1;
                            // Each coordinate uses its own pair of moments together with the
                            // matching coordinates of the segment's end fit points.
                            DPoint point3 = new DPoint(this.SplCoord(moment, xNext, point.X, point2.X), this.SplCoord(yCur, yNext, point.Y, point2.Y), this.SplCoord(zCur, zNext, point.Z, point2.Z));
                            this.polyPoints.Add(point3);
                        }
                    }
                }
                catch (Exception)
                {
                    return;
                }
            }
            finally
            {
                momentsX.Clear();
                momentsY.Clear();
                momentsZ.Clear();
            }
        }

        /// <summary>
        /// After the base list is built, a non-solid line type also gets its pattern laid along
        /// polyPoints into DottedSingPts, reusing that collection when it already exists.
        /// </summary>
        protected override void CreateDottedList()
        {
            base.CreateDottedList();
            if (!this.Lines.IsSolid())
            {
                if (this.dottedSingPts == null)
                {
                    this.dottedSingPts = new CADDPointCollection();
                }
                else
                {
                    CADConst.ClearRecordList(this.DottedSingPts);
                }
                this.pen.Lines.Curve(this.polyPoints, this.DottedSingPts, this.Closed);
            }
        }

        private DPoint GetControlPoint(int Index)
        {
            return this.controls[Index];
        }

        /// <summary>
        /// Returns fit point Index; when the spline is closed, Index == fit.Count wraps to fit
        /// point 0, so Loaded can measure the closing chord. At Index == fit.Count + closed it
        /// takes a control point instead, possibly averaged with the previous control (or with
        /// control 0 for the last control of a closed spline). Any larger Index gives a default
        /// DPoint.
        /// </summary>
        private DPoint GetFitPoint(int Index)
        {
            int fitCount = this.FitCount;
            if (Index <= (fitCount + Convert.ToByte(this.closed)))
            {
                int limit = (this.fit.Count + Convert.ToByte(this.closed));
                DPoint point = new DPoint();
                if (Index < limit)
                {
                    if (Index == this.fit.Count)
                    {
                        Index = 0;
                    }
                    return (DPoint) this.fit[Index];
                }
                if ((!this.closed) && (Index > 0))
                {
                    Index++;
                }
                if (Index >= this.Count)
                {
                    Index--;
                }
                point = this.Controls[Index];
                DPoint point2 = point;
                if (this.closed || ((Index > 0) && (Index < (this.Count - 1))))
                {
                    if (this.closed && (Index == (this.Count - 1)))
                    {
                        Index = 0;
                    }
                    else
                    {
                        Index--;
                    }
                    point = this.Controls[Index];
                    point2.X = (point2.X + point.X) / 2.0;
                    point2.Y = (point2.Y + point.Y) / 2.0;
                    point2.Z = (point2.Z + point.Z) / 2.0;
                }
                return point2;
            }
            return new DPoint();
        }

        /// <summary>
        /// Does nothing when there are more fit points than controls, since ReloadPolyPoints covers
        /// that case. With knots it samples the cubic B-spline span by span; without knots the
        /// controls themselves become the polyline and DoExtrusions runs.
        /// </summary>
        internal void GetSpline()
        {
            DPoint point = new DPoint(0.0, 0.0, 0.0);
            double t;
            double step;
            int j;
            int controlCount = this.ControlCount;
            if (this.FitCount <= controlCount)
            {
                if (this.knots.Count != 0)
                {
                    step = 1.0f / this.numberOfParts;
                    // With fewer than two fit points, more than four controls, and controls 3 and
                    // 4 equal in X and Y, a fixed step replaces 1/numberOfParts.
                    if ((this.FitCount < 2) && ((controlCount > 4) && (this.Controls[3].X == this.Controls[4].X)) && (this.Controls[3].Y == this.Controls[4].Y))
                    {
                        step = 0.0099999997764825821;
                    }
                    // A cubic B-spline over n controls reads n + 4 knots, so a short list is
                    // padded with copies of the knot at CADConst.Last(Knots).
                    while ((this.Knots.Count - controlCount) < 4)
                    {
                        this.Knots.Add(this.Knots[CADConst.Last(this.Knots)]);
                    }
                    point = this.Controls[0];
                    this.polyPoints.Add(point);
                    // Span j (knot j to knot j + 1) depends on controls j - 3 to j. t advances by
                    // step times the span width, so each non-empty span gets about 1/step samples,
                    // and a zero-width span adds none. Example: 4 controls, knots 0,0,0,0,1,1,1,1
                    // and step 0.25 sample only j = 3, at t = 0, 0.25, 0.5 and 0.75, between the
                    // first and last controls added around the loop.
                    for (j = 3; j <= (controlCount - 1); j++)
                    {
                        t = (float) this.Knots[j];
                        double delta = step * Math.Abs((float) (((float) this.Knots[j + 1]) - ((float) this.Knots[j])));
                        while (t < ((float) this.Knots[j + 1]))
                        {
                            point = this.GetNURBS(j, t);
                            this.polyPoints.Add(point);
                            t += delta;
                        }
                    }
                    point = this.Controls[controlCount - 1];
                    this.polyPoints.Add(point);
                }
                else
                {
                    int count = this.controls.Count;
                    for (j = 0; j < count; j++)
                    {
                        point = this.controls[j];
                        this.polyPoints.Add(point);
                    }
                    this.DoExtrusions();
                }
            }
        }

        /// <summary>
        /// Evaluates the curve at Param inside span Index as the sum of controls Index - 3 to
        /// Index, weighted by their degree-3 basis values from Normalize; no per-control weights
        /// are applied. Index must be at least 3, and the knots must reach Index + 4, which
        /// GetSpline's padding ensures for Index up to ControlCount - 1.
        /// </summary>
        internal DPoint GetNURBS(int Index, double Param)
        {
            double weight;
            DPoint point = new DPoint(0.0, 0.0, 0.0);
            for (int i = Index - 3; i <= Index; i++)
            {
                weight = this.Normalize(3, i, Param);
                point.X += this.GetControlPoint(i).X * weight;
                point.Y += this.GetControlPoint(i).Y * weight;
                point.Z += this.GetControlPoint(i).Z * weight;
            }
            return point;
        }

        /// <summary>
        /// Rebuilds polyPoints on each call. It clears them, takes the segment count from the
        /// converter, resets the extrusion to +Z, fills the points by the tangent path or
        /// GetSpline, and lets the base polyline finish loading from them. It then adds the
        /// fit-point chord lengths to len.
        /// </summary>
        public override void Loaded(CADConverter AConverter)
        {
            CADConst.ClearRecordList(this.polyPoints);
            this.numberOfParts = AConverter.NumberOfPartsInSpline;
            this.pen.extrusion = new DPoint(0.0, 0.0, 1.0);
            if (this.IsByAngles)
            {
                this.BuildSplineByAngles();
            }
            else
            {
                this.GetSpline();
            }
            base.Loaded(AConverter);
            if (this.FitCount != 0)
            {
                DPoint point = this.GetFitPoint(0);
                // Closed runs one index further, where GetFitPoint wraps to fit point 0; 3 fit
                // points give chords 0-1 and 1-2 when open, plus 2-0 when closed.
                int lastIndex = this.FitCount - Convert.ToByte(!this.Closed);
                for (int i = 1; i <= lastIndex; i++)
                {
                    DPoint fitPoint = this.GetFitPoint(i);
                    this.len += Math.Sqrt(((CADConst.Sqr(fitPoint.X - point.X) + CADConst.Sqr(fitPoint.Y - point.Y)) + CADConst.Sqr(fitPoint.Z - point.Z)));
                    point = fitPoint;
                }
            }
        }

        /// <summary>
        /// Cox-de Boor recursion for the degree-N B-spline basis that starts at knot I. Degree 0 is
        /// 1 on [knots[I], knots[I+1]) and 0 elsewhere, and each higher degree blends two lower
        /// ones. A zero knot span makes its term 0 instead of dividing by zero. Knots up to index I
        /// + N + 1 must exist.
        /// </summary>
        internal double Normalize(int N, int I, double Param)
        {
            double left;
            double right;
            double leftSpan;
            double rightSpan;
            double result;
            if (N == 0)
            {
                // The interval is half-open, so a Param exactly on the last knot gets 0 from every
                // span; GetSpline's loop stops before that value and adds the last control
                // separately.
                if ((((float) this.knots[I]) <= Param) && (Param < ((float) this.knots[I + 1])))
                {
                    result = 1.0;
                }
                else
                {
                    result = 0.0;
                }
            }
            else
            {
                leftSpan = ((float) this.knots[I + N]) - ((float) this.knots[I]);
                left = (Param - ((float) this.knots[I])) * this.Normalize(N - 1, I, Param);
                if (leftSpan == 0.0)
                {
                    left = 0.0;
                }
                else
                {
                    left /= leftSpan;
                }
                rightSpan = ((float) this.knots[I + N + 1]) - ((float) this.knots[I + 1]);
                right = (((float) this.knots[I + N + 1]) - Param) * this.Normalize(N - 1, I + 1, Param);
                if (rightSpan == 0.0)
                {
                    right = 0.0;
                }
                else
                {
                    right /= rightSpan;
                }
                result = left + right;
            }
            return result;
        }

        /// <summary>
        /// Cubic spline value between T0 and T1 from the end moments A and ANext and the end values
        /// P and PNext, using fields T, T0, T1 and H. At T = T0 the cubic term gives A·H²/6, which
        /// the last term cancels, leaving P; at T = T1 the terms likewise reduce to PNext.
        /// </summary>
        private double SplCoord(double A, double ANext, double P, double PNext)
        {
            double startTerm = A * Math.Pow((this.T1 - this.T), 3.0);
            double endTerm = ANext * Math.Pow((this.T - this.T0), 3.0);
            return (((((startTerm + endTerm) / ((double) (6f * this.H))) + ((((A - ANext) * this.H) / 6.0) + ((PNext - P) / this.H))) * (this.T - this.T0)) + P) - ((A * CADConst.Sqr(this.H)) / 6.0);
        }

        /// <summary>
        /// Loads vFit from fit point Index and its neighbours where they exist. At either end the
        /// missing neighbour keeps its earlier value; the callers here read only neighbours that
        /// exist at those ends.
        /// </summary>
        private void SetFits(int Index)
        {
            this.vFit = this.XYZ((DPoint) this.fit[Index]);
            if (Index > 0)
            {
                this.vFitPrev = this.XYZ((DPoint) this.fit[Index - 1]);
            }
            if (Index < (this.fit.Count - 1))
            {
                this.vFitNext = this.XYZ((DPoint) this.fit[Index + 1]);
            }
        }

        /// <summary>
        /// Reads coordinate CoordN - 1 of p narrowed to float, so the tangent path works with point
        /// values in single precision.
        /// </summary>
        private float XYZ(DPoint p)
        {
            return (float) p[this.CoordN - 1];
        }

        internal DPoint BeginningTangent
        {
            get
            {
                return this.beginningTangent;
            }
            set
            {
                this.beginningTangent = value;
            }
        }

        public CADDPointCollection Controls
        {
            get
            {
                return this.controls;
            }
            set
            {
                this.controls = value;
            }
        }

        public int ControlCount
        {
            get
            {
                return this.controls.Count;
            }
        }

        internal DPoint EndingTangent
        {
            get
            {
                return this.endingTangent;
            }
            set
            {
                this.endingTangent = value;
            }
        }

        public int FitCount
        {
            get
            {
                return this.fit.Count;
            }
        }

        public ArrayList Fit
        {
            get
            {
                return this.fit;
            }
            set
            {
                this.fit = value;
            }
        }

        internal bool IsByAngles
        {
            get
            {
                return this.isByAngles;
            }
            set
            {
                this.isByAngles = value;
            }
        }

        public ArrayList Knots
        {
            get
            {
                return this.knots;
            }
        }

        /// <summary>
        /// Zero until Loaded adds the fit-point chords.
        /// </summary>
        internal double Length
        {
            get
            {
                return this.len;
            }
        }

        public int NumberOfParts
        {
            get
            {
                return this.numberOfParts;
            }
        }
    }

    /// <summary>
    /// A leader drawn as a spline or polyline through its control points, with an arrow insert at
    /// the first control point.
    /// </summary>
    public class CADLeader : CADSpline
    {
        private bool arrowhead;
        private DPoint arrowPoint;
        /// <summary>
        /// Size and scale of 0 mean unset; LoadInsert then takes the converter's values.
        /// </summary>
        private float arrowScale;
        private float arrowSize;
        /// <summary>
        /// Insert rotation in degrees, computed in Loaded from the first segment.
        /// </summary>
        private float lineAngle;
        /// <summary>
        /// Soft pointer searched for among the converter's blocks to find the arrow; the lookup
        /// passes it in upper case.
        /// </summary>
        internal string iDPointer;
        /// <summary>
        /// Arrow insert owned by the leader: LoadInsert fills and loads it, Invoke draws it, and
        /// Color keeps its color in step.
        /// </summary>
        private CADInsert insert;
        private bool isSpline;
        private DPoint textPoint;

        public CADLeader()
        {
            this.arrowhead = true;
            this.isSpline = false;
            this.iDPointer = "#";
            this.insert = new CADInsert();
            this.arrowSize = 0f;
            this.arrowScale = 0f;
            this.arrowPoint = new DPoint();
            this.textPoint = new DPoint();
        }

        /// <summary>
        /// Returns the first converter block whose softPointerID compares equal to APointer, or
        /// null when none does.
        /// </summary>
        private CADBlock FindBlockByPointer(CADConverter AConverter, string APointer)
        {
            int count = AConverter.Blocks.Count;
            for (int i = 0; i < count; i++)
            {
                CADBlock block = (CADBlock) AConverter.Blocks[i];
                if (block.softPointerID.CompareTo(APointer) == 0)
                {
                    return block;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing unless arrowhead is set. It finds the arrow block by the leader's pointer,
        /// then by the shared new-block ID. Otherwise it creates that shared block once and
        /// registers it with the converter, so later leaders find it through the second lookup.
        /// Finally it places, rotates and scales the insert and loads it.
        /// </summary>
        private void LoadInsert(CADConverter AConverter)
        {
            this.insert.Layer = this.layer;
            if (this.arrowhead)
            {
                // Zero size and scale fall back to the converter's values.
                if (this.arrowSize == 0f)
                {
                    this.arrowSize = AConverter.arrowSize;
                }
                if (this.arrowScale == 0f)
                {
                    this.arrowScale = AConverter.arrowScale;
                }
                if (this.arrowSize == 0f)
                {
                    if (CADConst.DistanceD(this.controls[0], this.controls[1] * 0.7f) < (this.arrowScale * this.arrowSize))
                    {
                        if (((this.insert.Block != null) && (this.insert.Block.Count > 0)))
                        {
                            this.insert.Block.entities[0].Visibility = false;
                        }
                        return;
                    }
                    if (((this.insert.Block != null) && (this.insert.Block.Count > 0)))
                    {
                        this.insert.Block.entities[0].Visibility = true;
                    }
                }
                // The lookup runs only while the insert has no block, so a block found or created
                // once is kept across reloads.
                if (this.insert.block == null)
                {
                    this.insert.block = this.FindBlockByPointer(AConverter, this.iDPointer.ToUpper());
                    if (this.insert.block == null)
                    {
                        this.insert.block = this.FindBlockByPointer(AConverter, CADConst.sNewBlockID.ToUpper());
                        if (this.insert.block == null)
                        {
                            // The corners form a triangle with its tip at the origin and its base
                            // at x = -1, from y = -1/6 to 1/6, so before rotation the arrow points
                            // along +X, and the insert's uniform scale sets its length.
                            CADSolid solid = new CADSolid();
                            AConverter.OnCreate(solid);
                            solid.point = new DPoint(-1.0, 1.0 / 6, 0.0);
                            solid.point1 = new DPoint(0.0, 0.0, 0.0);
                            solid.Point2 = solid.point;
                            solid.Point3 = new DPoint(-1.0, -1.0 / 6, 0.0);
                            solid.Pen.Color = this.pen.Pen.Color;
                            solid.Layer = this.layer;
                            this.insert.block = new CADBlock();
                            this.insert.block.Layer = this.layer;
                            this.insert.block.Name = CADConst.sFilledArrowForLeader;
                            this.insert.block.softPointerID = CADConst.sNewBlockID.ToUpper();
                            this.insert.block.AddEntity(solid);
                            this.insert.block.Loaded(AConverter);
                            // Entities are set to CADConst.clByBlock after the block is loaded;
                            // the insert later receives the leader's pen color.
                            int count = this.insert.block.Count;
                            for (int i = 0; i < count; i++)
                            {
                                this.insert.Block.entities[i].Color = CADConst.clByBlock;
                            }
                            AConverter.blocks.AddEntity(this.insert.block);
                        }
                    }
                }
                // Example: lineAngle 90, arrowScale 1 and arrowSize 2.5 rotate the arrow by 90
                // degrees and scale it by 2.5 on every axis.
                this.insert.angle = this.lineAngle;
                this.insert.scale.X = this.arrowScale * this.arrowSize;
                this.insert.scale.Y = this.insert.scale.X;
                this.insert.scale.Z = this.insert.scale.X;
                this.insert.Color = this.pen.Pen.Color;
                this.insert.point = this.arrowPoint;
                this.insert.Loaded(AConverter);
            }
        }

        /// <summary>
        /// Draws the spline first, then the arrow insert with AutoInsert forced on, and restores
        /// the converter's previous setting afterwards.
        /// </summary>
        internal override void Invoke(CADConverter AConverter, CADEntityProc Proc)
        {
            base.Invoke(AConverter, Proc);
            bool auto = AConverter.AutoInsert;
            AConverter.AutoInsert = true;
            this.insert.Invoke(AConverter, Proc);
            AConverter.AutoInsert = auto;
        }

        /// <summary>
        /// With fewer than two controls only the spline load runs, and no arrow is set up.
        /// Otherwise the first control becomes arrowPoint and the last becomes textPoint, and
        /// lineAngle is taken from the direction from control 1 to control 0.
        /// </summary>
        public override void Loaded(CADConverter AConverter)
        {
            int i;
            float knotValue;
            double distance;
            DPoint point = new DPoint();
            DPoint point2 = new DPoint();
            if (this.controls.Count < 2)
            {
                base.Loaded(AConverter);
            }
            else
            {
                point = this.controls[0];
                point2 = this.controls[this.controls.Count - 1];
                this.arrowPoint = point;
                this.textPoint = point2;
                point2 = this.controls[1];
                distance =
                    Math.Sqrt(
                        (((Math.Pow((this.arrowPoint.X - point2.X), 2.0) + Math.Pow((this.arrowPoint.Y - point2.Y), 2.0)) +
                          Math.Pow((this.arrowPoint.Z - point2.Z), 2.0))));
                int sign = Math.Sign(this.arrowPoint.Y - point2.Y);
                if (sign == 0)
                {
                    sign = 1;
                }
                // acos gives 0 to 180 degrees, and the sign of the Y difference picks the
                // half-plane, with 0 counted as positive. Example: control 1 at (0, 0) and control
                // 0 at (0, 1) give acos(0) = 90 and sign +1, so 90 degrees; control 1 at (1, 0)
                // and control 0 at (0, 0) give 180.
                this.lineAngle = (float) (sign * CADConst.Degree(Math.Acos((this.arrowPoint.X - point2.X) / distance)));
                // Spline leaders get chord-length knots: two zeros, the running distance after
                // each control, and three more copies of the total, which makes n + 4 knots for n
                // controls. Controls (0,0), (3,0), (3,4) give 0, 0, 3, 7, 7, 7, 7.
                if (this.isSpline)
                {
                    knotValue = 0.0f;
                    this.knots.Add(knotValue);
                    this.knots.Add(knotValue);
                    int lastIndex = this.controls.Count - 1;
                    for (i = 1; i <= lastIndex; i++)
                    {
                        knotValue += (float) Math.Sqrt(CADConst.Sqr(this.controls[i].X - this.controls[i - 1].X) + CADConst.Sqr(this.controls[i].Y - this.controls[i - 1].Y) + CADConst.Sqr(this.controls[i].Z - this.controls[i - 1].Z));
                        this.knots.Add(knotValue);
                    }
                    this.knots.Add(knotValue);
                    this.knots.Add(knotValue);
                    this.knots.Add(knotValue);
                }
                base.Loaded(AConverter);
                // LoadInsert uses the arrowPoint and lineAngle set above.
                this.LoadInsert(AConverter);
            }
        }

        public CADInsert Insert
        {
            get
            {
                return this.insert;
            }
        }

        public bool IsSpline
        {
            get
            {
                return this.isSpline;
            }
            set
            {
                this.isSpline = value;
            }
        }

        public bool Arrowhead
        {
            get
            {
                return this.arrowhead;
            }
            set
            {
                this.arrowhead = value;
            }
        }

        public float ArrowSize
        {
            get
            {
                return this.arrowSize;
            }
            set
            {
                this.arrowSize = value;
            }
        }

        public float ArrowScale
        {
            get
            {
                return this.arrowScale;
            }
            set
            {
                this.arrowScale = value;
            }
        }

		/// <summary>
		/// Setting the color also recolors the arrow insert, which LoadInsert otherwise colors only
		/// while loading.
		/// </summary>
		public override Color Color
		{
			get
			{
				return this.pen.Color;
			}
			set
			{
				this.pen.Color = value;
				this.insert.Color = value;
			}
		}
    }

    /// <summary>
    /// A vertex record holding a point, bulge, start and end widths, flags and four face vertex
    /// indices, with no behaviour beyond its bounding box.
    /// </summary>
    public class CADVertex : CADEntity
    {
        internal double bulge;
        internal float endWidth;
        internal byte flags;
        internal float startWidth;
        private int polyFaceVertexIndex1;
        private int polyFaceVertexIndex2;
        private int polyFaceVertexIndex3;
        private int polyFaceVertexIndex4;
        internal DPoint point;

        public CADVertex()
        {
        }

        public DPoint Point
        {
            get
            {
                return this.point;
            }
            set
            {
                this.point = value;
            }
        }

		/// <summary>
		/// A vertex bounds only itself: both corners of the box are its point.
		/// </summary>
		public override DRect Box
        {
            get
            {
                return new DRect() { TopLeft = point, BottomRight = point };
            }
        }

        public double Bulge
        {
            get
            {
                return this.bulge;
            }
            set
            {
                this.bulge = value;
            }
        }

        public float EndWidth
        {
            get
            {
                return this.endWidth;
            }
            set
            {
                this.endWidth = value;
            }
        }

        public byte Flags
        {
            get
            {
                return this.flags;
            }
            set
            {
                this.flags = value;
            }
        }

        public float StartWidth
        {
            get
            {
                return this.startWidth;
            }
            set
            {
                this.startWidth = value;
            }
        }

        public int PolyFaceVertexIndex1
        {
            get
            {
                return this.polyFaceVertexIndex1;
            }
            set
            {
                this.polyFaceVertexIndex1 = value;
            }
        }

        public int PolyFaceVertexIndex2
        {
            get
            {
                return this.polyFaceVertexIndex2;
            }
            set
            {
                this.polyFaceVertexIndex2 = value;
            }
        }

        public int PolyFaceVertexIndex3
        {
            get
            {
                return this.polyFaceVertexIndex3;
            }
            set
            {
                this.polyFaceVertexIndex3 = value;
            }
        }

        public int PolyFaceVertexIndex4
        {
            get
            {
                return this.polyFaceVertexIndex4;
            }
            set
            {
                this.polyFaceVertexIndex4 = value;
            }
        }
    }
}
