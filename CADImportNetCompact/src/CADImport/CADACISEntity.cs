/*
 * Turns an entity's masked proprietary text into drawable line, ellipse and spline sub-entities.
 * Loaded XORs each character with 95 and puts every '#'-terminated record on its own line in
 * parsedStrings. It then finds the first record containing "lump" and walks lump, shell, face,
 * loop, coedge, edge and curve records by following numeric reference fields. The lump, shell,
 * face, loop and coedge builders each return the index of the next record in their chain. Parse
 * position, current text, edge endpoints and field layout live in shared fields, so the helpers
 * only work in the order this walk calls them.
 */
using System;
using System.Collections;
using System.Text;
using System.Drawing;
using RasterImage;

namespace CADImport
{
    //***********************************************************************************
    //                                CADACISEntity
    //***********************************************************************************

    public class CADACISEntity : CADGroup //CADGroup
    {
        /// <summary>
        /// Keywords are found with IndexOf anywhere inside a record or field, so they match as
        /// substrings. After unmasking, sDelimiter0 separates fields and sEofStr closes each
        /// record.
        /// </summary>
        private const string sBldcur = "bldcur";
        private const string sBody = "body";
        private const string sClosed = "closed";
        private const string sColorAdeskAttrib = "color-adesk-attrib";
        private const string sConesurface = "cone-surface";
        private const char sDelimiter0 = '\u007F';
        private const string sEdge = "edge";
        private const string sEllipse = "ellipse-curve";
        private const char sEofStr = '#';
        private const string sExactcur = "exactcur";
        private const string sFace = "face";
        private const string sIntcurve = "intcurve-curve";
        private const string sLoop = "loop";
        private const string sLump = "lump";
        private const string sNubs = "nubs";
        private const string sNurbs = "nurbs";
        private const string sOpen = "open";
        private const string sParcur = "parcur";
        private const string sPeriodic = "periodic";
        private const string sPlanesurface = "plane-surface";
        private const string sPoint = "point";
        private const string sPrefixIndex = "$";
        private const string sReversed = "reversed";
        private const string sStraight = "straight-curve";
        private const string sSurfintcur = "surfintcur";
        private const string sTorussurface = "torus-surface";
        private const string sVertex = "vertex";


        /// <summary>
        /// Masked source text. Decoding passes each character through Convert.ToByte before the
        /// XOR, so every character must fit in a byte. AssignEntity makes two entities share this
        /// same builder rather than copying it.
        /// </summary>
        internal StringBuilder proprietaryData = new StringBuilder();
        /// <summary>
        /// Set true by the constructor and copied by AssignEntity. In AddIntCurve it lets the
        /// exactcur and parcur flags give each control point an extra number.
        /// </summary>
        private bool encoded= true;              
        internal CADPenLine pen;
        /// <summary>
        /// Unmasked records, one per element, split on '\n' so each keeps its trailing '\r';
        /// cleared when Loaded finishes.
        /// </summary>
        private ArrayList parsedStrings;

        /// <summary>
        /// Set by MakeCoEdge when its record contains "reversed". AddLine swaps endpoints on it,
        /// and the ellipse and spline builders store it as bit 3 of Flags.
        /// </summary>
        private bool vIsCoEdgeReversed;
        private StringBuilder vProprietaryData = new StringBuilder();

        /// <summary>
        /// Shared scratch text: the record terminator during decoding, then the text being parsed
        /// by ReadPoint, ReadValue and AddIntCurve.
        /// </summary>
        private string vTmpStr;
        private string vTmpLine;
        /// <summary>
        /// Reused in three ways: the masked length the decode loops run over (Loaded sets it
        /// first), the current record length in AddEllipse, and a knot counter in AddIntCurve.
        /// </summary>
        private int L;
        /// <summary>
        /// Read position in vTmpStr, moved past each field by the Read helpers.
        /// </summary>
        private int vPos;
        /// <summary>
        /// Incremented once per loop in MakeLoop and stored as the Handle of every curve built from
        /// that loop, so the curves of one loop share a handle.
        /// </summary>
        private int vLoopCount;
        private int vPos0;
        private int vCount0;
        private int vCount;
        private int L0;

        private DPoint vEllipticStartPt;
        private DPoint vEllipticEndPt;
        /// <summary>
        /// Start and end vertex of the current edge, filled by MakeEdge before MakeCurve runs.
        /// </summary>
        private DPoint[] vPoints = new DPoint[2];
        /// <summary>
        /// Field positions inside a record: [0] is the type name, and [1] to [4] are the reference
        /// or coordinate fields. Loaded sets 0,2,3,4,5 and may shift them to 0,4,5,6,7.
        /// </summary>
        private int[] vIndexes = new int[5];

        /// <summary>
        /// Scratch values: P collects one spline control point, and vP and vS hold ReadValue's
        /// field scan.
        /// </summary>
        private DPoint P;
        private double vValue;
        private int vP;
        private string vS;

        public CADACISEntity()
        {
            pen = new CADPenLine();
            encoded = true;
        }

        /// <summary>
        /// Copies the base entity, the pen and the encoded flag. Sub-entities are cleared rather
        /// than copied, since Loaded rebuilds them from the proprietary data.
        /// </summary>
        internal override void AssignEntity(CADObjectEntity source)
        {
            base.AssignEntity(source);

            if (source is CADACISEntity)
            {
                CADACISEntity entity = (CADACISEntity)source;
                entities.Clear();
                proprietaryData = entity.proprietaryData;
                pen.AssignEntity(entity.pen);
                encoded = entity.encoded;
            }
        }


        public override void SetLType(CADEntity Value)
        {
            pen.SetLType(Value);
        }

        public override Color Color
        {
            get { return pen.Color; }
            set { pen.Pen.Color = value; }
        }


        private DPoint Extrusion
        {
            get { return pen.extrusion; }
        }

        private sgLines Lines
        {
            get { return pen.Lines; }
        }


        /// <summary>
        /// Clears bit 3 of Flags with mask 247, then sets it from vIsCoEdgeReversed: flags 1 become
        /// 9 when reversed and stay 1 otherwise.
        /// </summary>
        private void SetCoEdgeReversed(CADPolyLine aEntity, bool val)
        {
            aEntity.Flags =
                (byte)(((aEntity.Flags & 247) | ((byte)Convert.ToInt32(vIsCoEdgeReversed)) << 3));
        }

        /// <summary>
        /// Parses with CADConst.N and returns code instead of throwing on any parse failure.
        /// </summary>
        private double StrToVarExpt(string stringVar, double code)
        {
            try
            {
                return Double.Parse(stringVar, CADConst.N);
            }
            catch
            {
                return code;
            }
        }

        private int StringScan(char chr, string str, int start)
        {
            int p = -1;
            if (str.Length < start)
            {
                return 0;
            }
            else
            {
                p = str.IndexOf(chr, start);
                if (p != -1)
                    return p + 1;
                else
                    return 0;
            }
        }

        private string ReadParam(string block, int pos, ref int bytesCopied)
        {
            bytesCopied = StringScan(sDelimiter0, block, pos) - pos - 1;
            string res = "";
            res = block.Substring(pos, bytesCopied);
            bytesCopied += 1;
            return res;
        }


        /// <summary>
        /// Always advances pos past the field, even when it is not numeric. The do-while loops that
        /// call it therefore skip non-numeric fields until a number appears.
        /// </summary>
        private bool ReadParamAsFloat(string block, ref int pos, ref double aVal)
        {
            string vParam;
            int bytesCopied = 0;

            vParam = ReadParam(block, pos, ref bytesCopied);
            pos += bytesCopied;
            if (IsFloatNum(vParam))
            {
                aVal = Double.Parse(vParam, CADConst.N);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts only digits, '.', '-' and lower-case 'e', so a field with '+' or 'E' counts as
        /// non-numeric, as do null and empty.
        /// </summary>
        private bool IsFloatNum(string val)
        {
            if ((val == null) || (val == ""))
                return false;
            else
            {
                bool res = true;
                for (int i = 0; i < val.Length; i++)
                {
                    res = (Char.IsNumber(val[i]) ||
                              (val[i] == '.') || (val[i] == '-') || (val[i] == 'e'));
                    if (!res)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Advances pos like ReadParamAsFloat. IsNumber accepts only digits, so a negative integer
        /// field is skipped as non-numeric.
        /// </summary>
        private bool ReadParamAsInteger(string block, ref int pos, ref int aVal)
        {
            string vParam;
            int bytesCopied = 0;

            vParam = ReadParam(block, pos, ref bytesCopied);
            pos += bytesCopied;
            if (IsNumber(vParam))
            {
                aVal = Convert.ToInt32(vParam);
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool IsNumber(string val)
        {
            if ((val == null) || (val == ""))
                return false;
            else
            {
                bool res = true;
                for (int i = 0; i < val.Length; i++)
                {
                    res = Char.IsNumber(val[i]);
                    if (!res)
                    {
                        return false;
                    }
                }
                return true;
            }
        }


        /// <summary>
        /// Unmasks the first L characters by XOR with 95 into vProprietaryData. Each decoded '#'
        /// becomes '#', delimiter, CR, LF so every record ends a line, and decoded NUL, CR and LF
        /// are dropped.
        /// </summary>
        private void DecodeProprietaryData()
        {
            vProprietaryData.Remove(0,vProprietaryData.Length);
            vTmpStr = "" + sEofStr + sDelimiter0 + '\r' + '\n';
            char tmpChar;

            for (int i = 0; i < L; i++)
            {
                tmpChar = Convert.ToChar(Convert.ToByte(proprietaryData[i]) ^ 95);
                switch (tmpChar)
                {
                    case '#':
                        {
                            vProprietaryData.Append(vTmpStr);
                        }
                        break;
                    case '\0':
                        break;
                    case '\n':
                        break;
                    case '\r':
                        break;
                    default:
                        {
                            vProprietaryData.Append(tmpChar);
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// Same unmasking as DecodeProprietaryData, but it fills a new builder sized L and swaps it
        /// into vProprietaryData; this is the variant Loaded calls.
        /// </summary>
        private void DecodeProprietaryData2()
        {
            char tmpChar;
            StringBuilder vProprietaryData1 = new StringBuilder(L);
            vTmpStr = "" + sEofStr + sDelimiter0 + '\r' + '\n';

            for (int i = 0; i < L; i++)
            {
                tmpChar = Convert.ToChar(Convert.ToByte(proprietaryData[i]) ^ 95);
                switch (tmpChar)
                {
                    case '#':
                        {
                            vProprietaryData1.Append(vTmpStr);
                        }
                        break;
                    case '\0':
                        break;
                    case '\n':
                        break;
                    case '\r':
                        break;
                    default:
                        {
                            vProprietaryData1.Append(tmpChar);
                        }
                        break;
                }
            }
            vProprietaryData = vProprietaryData1;
        }

        /// <summary>
        /// Skips fields until X parses as a number, then takes the next two fields as Y and Z
        /// without skipping, leaving either at 0 if its field is not numeric.
        /// </summary>
        private DPoint ReadPoint()
        {
            double x1 = 0, y1 = 0, z1 = 0;

            do { } while (!ReadParamAsFloat(vTmpStr, ref vPos, ref x1));
            ReadParamAsFloat(vTmpStr, ref vPos, ref y1);
            ReadParamAsFloat(vTmpStr, ref vPos, ref z1);

            return new DPoint(x1, y1, z1);
        }

        /// <summary>
        /// Builds a straight segment from the edge vertices in vPoints rather than from the curve
        /// record. A reversed coedge puts vPoints[1] in Point and vPoints[0] in Point1.
        /// </summary>
        private void AddLine(CADConverter aConverter)
        {
            CADLine aLine = new CADLine();
            aConverter.OnCreate(aLine);
            aLine.LineTypeScale = LineTypeScale;
            aLine.Color = pen.Color;
            aLine.Lines = Lines;
            aLine.Layer = Layer;
            aLine.Point = vPoints[Convert.ToInt32(vIsCoEdgeReversed)];
            aLine.Point1 = vPoints[Convert.ToInt32(!vIsCoEdgeReversed)];
            aLine.Loaded(aConverter);
            aLine.Handle = vLoopCount;
            entities.Add(aLine);
        }

        /// <summary>
        /// Returns the angle of (AX, AY) in degrees within [0, 360). The first-quadrant angle of
        /// |AY|/|AX| is mapped by sign: case 1 means only AY is negative, 2 only AX, 3 both. AY -1,
        /// AX 1 gives 360 - 45 = 315. An AX within CADConst.accuracy of 0 gives 90, or 270 when AY
        /// is negative.
        /// </summary>
        private double sgArcTan2(double AY, double AX)
        {
            double v1 = Math.Abs(AX);
            double v2 = Math.Abs(AY);
            double result;
            Point v3 = new Point(Convert.ToInt32(AX < 0), Convert.ToInt32(AY < 0));

            if (v1 < CADConst.accuracy)
            {
                result = 90 + 180 * v3.Y;
            }
            else
            {
                result = CADConst.f180DividedByPi * Math.Atan(v2 / v1);
                switch ((v3.X << 1) + v3.Y)
                {
                    case 1: result = 360 - result; break;
                    case 2: result = 180 - result; break;
                    case 3: result = 180 + result; break;
                }
            }
            return result;
        }

        /// <summary>
        /// Converts a point to the ellipse's angle parameter in degrees. The offset from the center
        /// is projected onto the unit major axis and its perpendicular, then divided by d and by d
        /// times Ratio. With center (0,0), radPt (2,0), Ratio 0.5 and point (0,1), the arguments
        /// are 1024 and 0, giving 90. The shared 1024 factor leaves the angle unchanged. A major
        /// axis shorter than 1e-10 returns 90.
        /// </summary>
        private double GetAngleParam(CADEllipse aElliptic, DPoint aPt)
        {
            double d = Math.Sqrt(aElliptic.radPt.X * aElliptic.radPt.X + aElliptic.radPt.Y * aElliptic.radPt.Y);
            if (Math.Abs(d) > 1e-10)
            {
                double AY, AX, a1, b1, result;

                AY = aElliptic.radPt.Y / d;
                AX = aElliptic.radPt.X / d;
                a1 = aPt.X - aElliptic.Point.X;
                b1 = aPt.Y - aElliptic.Point.Y;
                result = sgArcTan2(1024 * (b1 * AX - a1 * AY) / (d * aElliptic.Ratio),
                    1024 * (a1 * AX + b1 * AY) / d);
                return result;
            }
            else
            {
                return 90;
            }
        }

        /// <summary>
        /// Reads an ellipse record whose center, extrusion vector and major axis start at field
        /// vIndexes[1], followed by the ratio at the next numeric field. Start and end angles come
        /// from the current edge's vertices.
        /// </summary>
        private void AddEllipse(int index, CADConverter aConverter)
        {
            vTmpLine = (string)parsedStrings[index];

            CADEllipse aEllipse = new CADEllipse();
            aConverter.OnCreate(aEllipse);

            vEllipticStartPt = vPoints[0];
            vEllipticEndPt = vPoints[1];
            L = vTmpLine.Length;
            int t = 0;
            // Moves vPos past vIndexes[1] delimiters, searching from position 1, so vTmpStr below
            // begins at field vIndexes[1]; in the default layout that is field 2.
            vPos = StringScan(sDelimiter0, vTmpLine, 1);
            while ((vPos > 0) && (t < (vIndexes[1] - 1)))
            {
                t++;
                vPos = StringScan(sDelimiter0, vTmpLine, vPos + 1);
            }
            vTmpStr = vTmpLine.Substring(vPos, L - vPos);
            vPos = 0;
            aEllipse.Point = ReadPoint();
            aEllipse.Extrusion = ReadPoint();
            aEllipse.radPt = ReadPoint();
            do { } while (!ReadParamAsFloat(vTmpStr, ref vPos, ref vValue));
            aEllipse.Ratio = vValue;

            // For extruded ellipses, the axis, pen point and both edge endpoints all go through
            // DoPreExtrusion, so the angles below are measured from points transformed alike.
            if (CADConst.Extruded(aEllipse.Extrusion))
            {
                CADExtrusion.DoPreExtrusion(ref aEllipse.radPt, aEllipse.Extrusion);
                CADExtrusion.DoPreExtrusion(ref aEllipse.pen.point, aEllipse.Extrusion);
                CADExtrusion.DoPreExtrusion(ref vEllipticStartPt, aEllipse.Extrusion);
                CADExtrusion.DoPreExtrusion(ref vEllipticEndPt, aEllipse.Extrusion);
            }
            aEllipse.startAngle = GetAngleParam(aEllipse, vEllipticStartPt);
            aEllipse.endAngle = GetAngleParam(aEllipse, vEllipticEndPt);
            aEllipse.LineTypeScale = LineTypeScale;
            aEllipse.Color = pen.Color;
            aEllipse.Lines = Lines;
            aEllipse.Layer = Layer;
            aEllipse.isExtruded = false;
            aEllipse.Loaded(aConverter);
            aEllipse.Handle = vLoopCount;
            SetCoEdgeReversed(aEllipse, vIsCoEdgeReversed);
            entities.Add(aEllipse);
        }

        /// <summary>
        /// Reads the next non-empty field from vPos, skipping empty ones between adjacent
        /// delimiters. Returns 0 with the parsed value, or 1 with aValue set to 0 when the field
        /// does not parse.
        /// </summary>
        private int ReadValue(ref double aValue)
        {
            do
            {
                vP = StringScan(sDelimiter0, vTmpStr, vPos) - 1;
                vS = vTmpStr.Substring(vPos, vP - vPos);
                vPos = vP + 1;
            }
            while ((vS.Length == 0) && (vPos < vTmpStr.Length));

            aValue = StrToVarExpt(vS, double.NaN);
            if (double.IsNaN(aValue))
            {
                aValue = 0;
                return 1;
            }
            else
                return 0;
        }

        /// <summary>
        /// Builds a CADSpline from an intcurve record: knot values with multiplicities follow the
        /// open, periodic or closed keyword, then control points of three numbers each. The curve
        /// is dropped with fewer than two knots (three when "bldcur" is present) or fewer than two
        /// control points.
        /// </summary>
        private void AddIntCurve(int index, CADConverter aConverter)
        {
            int cl = 0, pl, deg = 0;
            vTmpLine = (string)parsedStrings[index];
            double tmpVal;
            CADSpline Spline;
            bool aNurbs;

            // When "bldcur" is present and the field right after it is "open" or "periodic", vPos0
            // becomes -2, which suppresses the spline below.
            vPos0 = vTmpLine.IndexOf(sBldcur);
            bool hasBldcur = vPos0 != -1;
            if (vPos0 != -1)
            {
                ReadParam(vTmpLine, vPos0, ref vCount0);
                vPos0 += vCount0;
                vTmpStr = ReadParam(vTmpLine, vPos0, ref vCount);
                if ((vTmpStr == sOpen) || (vTmpStr == sPeriodic))
                {
                    vPos0 = -2;
                }
                else
                {
                    vPos0 += vCount0;
                }
            }

            vTmpStr = vTmpLine;

            // Knot data is located by the first "open", else "periodic", else "closed" anywhere in
            // the record; the keyword's own field is later skipped as non-numeric.
            vPos = vTmpStr.IndexOf(sOpen);
            if (vPos == -1)
            {
                vPos = vTmpStr.IndexOf(sPeriodic);
            }
            if (vPos == -1)
            {
                vPos = vTmpStr.IndexOf(sClosed);
            }
            if ((vPos != -1) && (vPos0 != -2))
            {
                Spline = new CADSpline();
                aConverter.OnCreate(Spline);

                L = 0;
                vCount = vPos;
                // The first integer field after the keyword gives the number of distinct knot
                // values.
                do { } while (!ReadParamAsInteger(vTmpStr, ref vPos, ref cl));
                pl = cl + 2;

                // Each knot value is added once per multiplicity, plus once more when the
                // multiplicity exceeds 1, so value 0 with multiplicity 3 adds four knots. The loop
                // stops after cl values; non-numeric fields are passed over without counting.
                do
                {
                    if (ReadParamAsFloat(vTmpStr, ref vPos, ref vValue))
                    {
                        ReadParamAsInteger(vTmpStr, ref vPos, ref deg);
                        if (deg > 1)
                        {
                            Spline.AddKnot(vValue);
                        }
                        while (deg > 0)
                        {
                            Spline.AddKnot(vValue);
                            deg--;
                            L++;
                        }
                        cl--;
                        if (cl <= 0) break;
                    }
                } while (true);
                // deg, L0 and vPos0 are reused here as 0/1 flags for "parcur", for "exactcur"
                // without "periodic", and for "surfintcur" anywhere in the record.
                deg = Convert.ToInt32(!(vTmpStr.IndexOf(sParcur) == -1));
                L0 = Convert.ToInt32((vTmpStr.IndexOf(sExactcur) != -1) &&
                                       (vTmpStr.IndexOf(sPeriodic) == -1));
                vPos0 = Convert.ToInt32(!(vTmpStr.IndexOf(sSurfintcur) == -1));
                aNurbs = (vTmpStr.IndexOf(sNurbs) > -1);

                if ((Spline.knots != null) &&
                    (Spline.knots.Count >= (2 + Convert.ToInt32(hasBldcur))))
                {
                    cl = pl;
                    if ((L == cl) && (L0 != 0))
                    {
                        cl--;
                    }
                    if (vPos0 != 0)
                    {
                        cl = (L - 2);
                    }

                    // Control points carry one extra number when the record mentions "nurbs", or
                    // when the exactcur or parcur flag is set and encoded is true.
                    aNurbs = (aNurbs || (((L0 != 0) || (deg != 0)) &&
                                            encoded));


                    // Up to three numbers from ReadValue fill X, Y and Z; fewer than three before
                    // a non-number ends the list. For rational curves, the extra number after each
                    // point is read into vValue and not stored.
                    do
                    {
                        L0 = 0;
                        P = new DPoint();
                        for (tmpVal = 0; ReadValue(ref tmpVal) == 0;)
                        {
                            P[L0] = tmpVal;
                            L0++;
                            if (L0 >= 3)
                                break;

                        }
                        if (L0 < 3)
                            break;
                        else
                        {
                            Spline.controls.Add(P);
                            if (aNurbs)
                            {
                                ReadParamAsFloat(vTmpStr, ref vPos, ref vValue);
                            }
                        }
                    } while (vPos < vTmpStr.Length);

                    // A curve with fewer than two control points is discarded.
                    if (Spline.ControlCount < 2)
                    {
                        Spline = null;
                    }
                }
                else
                {
                    Spline = null;
                }
                if (Spline != null)
                {
                    Spline.LineTypeScale = LineTypeScale;
                    Spline.Color = pen.Color;
                    Spline.pen.Lines = Lines;
                    Spline.Layer = Layer;
                    Spline.Loaded(aConverter);
                    Spline.Handle = vLoopCount;
                    SetCoEdgeReversed(Spline, vIsCoEdgeReversed);
                    entities.Add(Spline);
                }
            }
        }

        private string GetSubString(string str, int index)
        {
            int v1, v2, v3;
            string result = " ";

            v2 = 0;
            v1 = -1;
            do
            {
                v3 = v2 + 1;
                v2 = StringScan(sDelimiter0, str, v3);
                v1++;
                if (v1 == index)
                {
                    result = str.Substring(v3 - 1, v2 - v3);
                    break;
                }
            }
            while (v2 != 0);
            return result;
        }

        /// <summary>
        /// Counts delimiters from position 1 onward; Loaded compares this count with 6 to choose
        /// the field layout.
        /// </summary>
        private int GetSubStringCount(string str)
        {
            int result = 0;
            for (int v1 = StringScan(sDelimiter0, str, 1); v1 > 0;
                   v1 = StringScan(sDelimiter0, str, v1 + 1))
            {
                result++;
            }
            return result;
        }

        /// <summary>
        /// Drops the field's first character before integer conversion, so "$7" gives 7 and "$-1"
        /// gives -1. The Make walks continue only while the result is above 0.
        /// </summary>
        private int GetSubStringData(int index, int offset)
        {
            string str = GetSubString((string)parsedStrings[index], offset);
            str = str.Remove(0, 1);
            return Convert.ToInt32(str);
        }

        /// <summary>
        /// Reads X, Y and Z from fields vIndexes[1] to [3] of a point record, using 0 for any field
        /// that does not parse.
        /// </summary>
        private DPoint GetPoint(int index)
        {
            string vStr, vStr0;

            DPoint aPoint = new DPoint();
            int code = 0;
            vStr = (string)parsedStrings[index];
            vStr0 = GetSubString(vStr, vIndexes[1]);
            aPoint.X = StrToVarExpt(vStr0, code);
            vStr0 = GetSubString(vStr, vIndexes[2]);
            aPoint.Y = StrToVarExpt(vStr0, code);
            vStr0 = GetSubString(vStr, vIndexes[3]);
            aPoint.Z = StrToVarExpt(vStr0, code);
            return aPoint;
        }

        /// <summary>
        /// Follows field vIndexes[2] to the referenced record. If its type field contains "point",
        /// the coordinates are read; otherwise that record is treated as another vertex and
        /// followed in turn.
        /// </summary>
        private DPoint GetVertex(int index)
        {
            int v = GetSubStringData(index, vIndexes[2]);
            DPoint aPoint;
            if (GetSubString((string)parsedStrings[v],
                   vIndexes[0]).IndexOf(sPoint) != -1)
            {
                aPoint = GetPoint(v);
            }
            else
            {
                aPoint = GetVertex(v);
            }
            return aPoint;
        }

        /// <summary>
        /// Chooses the builder from the record's type field: ellipse, intcurve or straight, with
        /// any other type handled as an ellipse. Each builder's exceptions are swallowed, so a
        /// curve that fails to parse is skipped and the walk goes on.
        /// </summary>
        private void MakeCurve(int index, CADConverter aConverter)
        {
            string[] strArr = { sEllipse, sIntcurve, sStraight };
            int type;
            string vStr = GetSubString((string)parsedStrings[index], vIndexes[0]);
            if (vStr.IndexOf(strArr[0]) != -1)
            {
                type = 0;
            }
            else
            {
                if (vStr.IndexOf(strArr[1]) != -1)
                {
                    type = 1;
                }
                else
                {
                    if (vStr.IndexOf(strArr[2]) != -1)
                    {
                        type = 2;
                    }
                    else
                    {
                        type = 0;
                    }
                }
            }
            switch (type)
            {
                case 0:
                    {
                        try
                        {
                            AddEllipse(index, aConverter);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
                case 1:
                    {
                        try
                        {
                            AddIntCurve(index, aConverter);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
                case 2:
                    {
                        try
                        {
                            AddLine(aConverter);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the start vertex, end vertex and curve reference. v1 is 1 in the shifted layout,
        /// which moves these fields from 2, 3 and 5 to 4, 6 and 9. A curve reference of 0 or less
        /// sets only the vertices.
        /// </summary>
        private void MakeEdge(int index, CADConverter aConverter)
        {
            int v = 0;
            int v1 = Convert.ToInt32(!(vIndexes[1] == 2));

            v = GetSubStringData(index, vIndexes[1]);
            vPoints[0] = GetVertex(v);

            v = GetSubStringData(index, vIndexes[2] + v1);
            vPoints[1] = GetVertex(v);

            v = GetSubStringData(index, vIndexes[4] + (v1 << 1));
            if (v > 0)
            {
                MakeCurve(v, aConverter);
            }
        }

        /// <summary>
        /// Reads the edge reference at field vIndexes[4], sets the reversal flag from the whole
        /// record, builds the edge, then returns the next coedge from field vIndexes[1].
        /// </summary>
        private int MakeCoEdge(int index, CADConverter aConverter)
        {
            int v = GetSubStringData(index, vIndexes[4]);
            vIsCoEdgeReversed = !(((string)parsedStrings[index]).IndexOf(sReversed) == -1);
            MakeEdge(v, aConverter);
            return GetSubStringData(index, vIndexes[1]);
        }

        /// <summary>
        /// Coedges form a ring: starting from field vIndexes[2], the walk follows next-coedge
        /// references until it returns to the first. Returns the next loop from field vIndexes[1].
        /// </summary>
        private int MakeLoop(int index, CADConverter aConverter)
        {
            vLoopCount++;

            int vExIdx;
            int v = GetSubStringData(index, vIndexes[2]);
            vExIdx = v;
            do
            {
                vExIdx = MakeCoEdge(vExIdx, aConverter);
            }
            while (vExIdx != v);
            return GetSubStringData(index, vIndexes[1]);
        }

        /// <summary>
        /// Field vIndexes[2] normally leads to the face's first loop. When the referenced record's
        /// type contains "face", it is processed as a face instead and its return value is ignored.
        /// Returns the next face from vIndexes[1].
        /// </summary>
        private int MakeFace(int index, CADConverter aConverter)
        {
            string vStr;
            int v = GetSubStringData(index, vIndexes[2]);
            if (v > 0)
            {
                vStr = GetSubString((string)parsedStrings[v], vIndexes[0]);
                if (vStr.IndexOf(sFace) == -1)
                {
                    while (v > 0)
                    {
                        v = MakeLoop(v, aConverter);
                    }
                }
                else
                {
                    MakeFace(v, aConverter);
                }
            }
            return GetSubStringData(index, vIndexes[1]);
        }

        /// <summary>
        /// Walks faces from field vIndexes[3] until a reference of 0 or less, then returns the next
        /// shell from vIndexes[1].
        /// </summary>
        private int MakeShell(int index, CADConverter aConverter)
        {
            int v = GetSubStringData(index, vIndexes[3]);
            while (v > 0)
            {
                v = MakeFace(v, aConverter);
            }

            return GetSubStringData(index, vIndexes[1]);
        }

        /// <summary>
        /// Walks shells from field vIndexes[2], then returns the next lump from vIndexes[1].
        /// </summary>
        private int MakeLump(int index, CADConverter aConverter)
        {
            int v = GetSubStringData(index, vIndexes[2]);
            while (v > 0)
            {
                v = MakeShell(v, aConverter);
            }
            return GetSubStringData(index, vIndexes[1]);
        }

        /// <summary>
        /// Both separator slots end up as '\n', so records split on LF only and keep any CR.
        /// </summary>
        private ArrayList StringToCollection(StringBuilder val)
        {
            char[] dd = { '\r', '\n' };
            dd[0] = '\n';
            ArrayList l = new ArrayList(val.ToString().Split(dd));
            return l;
        }


        /// <summary>
        /// Rebuilds sub-entities from proprietaryData on every call. Lines.scale becomes the
        /// converter's LScale times LineTypeScale.
        /// </summary>
        public override void Loaded(CADConverter AConverter)
        {
            entities.Clear();
            converter = AConverter;
            box = CADConst.BadRect();
            // A handle of -1 takes both handle and paper-space flag from the pen.
            if (handle == -1)
            {
                handle = pen.Handle;
                paperSpace = pen.PaperSpace;
            }
            pen.SetLines();
            Lines.scale = AConverter.LScale * LineTypeScale;

            if (layer == null)
            {
                layer = pen.Layer;
            }

            // An entity still without a layer falls back to layer "0".
            if (layer == null)
            {
                layer = AConverter.LayerByName("0");
            }
            L = proprietaryData.Length;

            // With no proprietary data only the base loading runs, and no sub-entities are built.
            if (L <= 0)
            {
                base.Loaded(AConverter);
                return;
            }

            vIndexes[0] = 0;
            vIndexes[1] = 2;
            vIndexes[2] = 3;
            vIndexes[3] = 4;
            vIndexes[4] = 5;

            // Runs outside the try block and depends on L being set just above.
            DecodeProprietaryData2();
            try
            {
                int v1;
                int v;
                v = 0;
                vLoopCount = 0;
                parsedStrings = StringToCollection(vProprietaryData);

                // A lump on the first record builds nothing, because the walk below continues only
                // while the index is above 0.
                while ((v < parsedStrings.Count) && (((string)parsedStrings[v]).IndexOf(sLump) == -1))
                {
                    v++;
                }
                if (v < parsedStrings.Count)
                {
                    // The default layout expects six delimiters in the lump record. Any other
                    // count switches to the shifted layout: eight delimiters give v1 = 2 and
                    // indexes 4 to 7.
                    v1 = GetSubStringCount((string)parsedStrings[v]) - 6;
                    if (v1 != 0)
                    {
                        vIndexes[1] = 4;
                        vIndexes[2] = 5;
                        vIndexes[3] = 6;
                        vIndexes[4] = 7;
                    }
                    while (v > 0)
                    {
                        v = MakeLump(v, AConverter);
                    }
                }
            }
            catch
            {
                // An exception that reaches here clears every sub-entity built so far.
                entities.Clear();
            }
            finally { parsedStrings.Clear(); }
            base.Loaded(AConverter);
        }


        /// <summary>
        /// Visits sub-entities through the base Iterate only while the entity is visible.
        /// </summary>
        internal override void Invoke(CADConverter AConverter, CADEntityProc Proc)
        {
            if (visibility)
                base.Iterate(AConverter, Proc);
        }


    }
}
