/*
 * Static helper class shared by the CAD import code. It holds sentinel colors, default names and
 * numeric constants, a 256-entry table from color index to RGB, and tables that map entity names
 * to CAD and DXF types. Its helpers cover 3D bounding rectangles, scale and angle taken from a
 * matrix, color, layer and line-style resolution, text control codes, sorting, and string parsing.
 * Rectangle code shares one scheme: BadRect makes an empty inverted box, ExpandDRect and
 * UnionDRect grow it, and IsBadRect detects a box that was never grown. RotateDRect and
 * TransRectCorners feed their corners into a fresh BadRect. Font switches, SHX search settings,
 * the macro list and a 1x1 bitmap behind Dpi are static state shared by all callers.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

namespace CADImport
{
    public class CADConst
    {
        private const byte limit = 41;

        /// <summary>
        /// Sentinel ARGB values behind clByBlock, clByLayer and clNone. EntColor compares entity
        /// colors against the colors built from them, so these values must not clash with any real
        /// color an entity can hold.
        /// </summary>
        internal static readonly int byBlock = 1073741823;
        internal static readonly int byLayer = 805306367;
        internal static readonly int none = 536870911;

        /// <summary>
        /// Задает шаблон для установки цвета, аналогичный установке цвета ByBlock в AutoCAD.
        /// </summary>
        public static readonly Color clByBlock = Color.FromArgb(byBlock);//0x3FFFFFFF
        /// <summary>
        /// Задает шаблон для установки цвета, аналогичный установке цвета ByLayer в AutoCAD.
        /// </summary>
        public static readonly Color clByLayer = Color.FromArgb(byLayer);//$2FFFFFFF;
        /// <summary>
        /// Задает шаблон для установки цвета, аналогичный установке цвета None в AutoCAD.
        /// </summary>
        public static readonly Color clNone = Color.FromArgb(none); //$1FFFFFFF;

        internal static readonly double Illegal = -9.382356058112E+13;//-9382356058112D; 
        /// <summary>
        /// Per-axis tolerance used by ComparePoint; a coordinate difference up to 0.000001 counts
        /// as no difference.
        /// </summary>
        internal static readonly double accuracy = 0.000001;
        internal static readonly string sTextStyleStandardName = "STANDARD";
        public static readonly int iDefaultNumberOfCircleParts = 47;
        public static readonly byte iDefaultNumberOfSplineParts = 24;
        /// <summary>
        /// Backing field for EntityTypes; it stays null until the property is first read.
        /// </summary>
        internal static SortedList entityTypes;
        internal static SortedList EntityTypes
        {
            // Builds the table on first read by pairing names[i] with classes[i]. SortedList.Add
            // throws on a duplicate key, so every entry in names must stay unique. The list is
            // kept sorted by name, so the index of a type in its value list follows alphabetical
            // key order, not array order.
            get
            {
                if (entityTypes == null)
                {
                    entityTypes = new SortedList();
                    for (int i = 0; i < classes.Length; i++)
                        entityTypes.Add(names[i], classes[i]);
                }
                return CADConst.entityTypes;
            }
        }
        internal static SortedList dxfEntityTypes;
        internal static SortedList DXFEntityTypes
        {
            // Built on first read like EntityTypes, but the loop runs over dxf_classes.Length and
            // takes keys from names[i], so names must be at least as long as dxf_classes.
            get
            {
                if (dxfEntityTypes == null)
                {
                    dxfEntityTypes = new SortedList();
                    for (int i = 0; i < dxf_classes.Length; i++)
                        dxfEntityTypes.Add(names[i], dxf_classes[i]);
                }
                return CADConst.dxfEntityTypes;
            }
        }
        /// <summary>
        /// Color index table used as a lookup by index; the trailing comments give the index range
        /// of each row, 0 through 255.
        /// </summary>
        internal static readonly uint[] arrDXFtoRGBColors = new uint[]{
            0x00000000, 0x000000ff, 0x0000ffff, 0x0000ff00, //0-3
            0x00ffff00, 0x00ff0000, 0x00ff00ff, 0x00ffffff, //4-7
            0x00808080, 0x00c0c0c0, 0x000000ff, 0x007f7fff, //8-11
            0x000000cc, 0x006666cc, 0x00000099, 0x004c4c99, //12-15
            0x0000007f, 0x003f3f7f, 0x0000004c, 0x0026264c, //16-19
            0x00003fff, 0x007f9fff, 0x000033cc, 0x00667fcc, //20-23
            0x00002699, 0x004c5f99, 0x00001f7f, 0x003f4f7f, //24-27
            0x0000134c, 0x00262f4c, 0x00007fff, 0x007fbfff, //28-31
            0x000066cc, 0x006699cc, 0x00004c99, 0x004c7299, //32-35
            0x00003f7f, 0x003f5f7f, 0x0000264c, 0x0026394c, //36-39
            0x0000bfff, 0x007fdfff, 0x000099cc, 0x0066b2cc, //40-43
            0x00007299, 0x004c8599, 0x00005f7f, 0x003f6f7f, //44-47
            0x0000394c, 0x0026424c, 0x0000ffff, 0x007fffff, //48-51
            0x0000cccc, 0x0066cccc, 0x00009999, 0x004c9999, //52-55
            0x00007f7f, 0x003f7f7f, 0x00004c4c, 0x00264c4c, //56-59
            0x0000ffbf, 0x007fffdf, 0x0000cc99, 0x0066ccb2, //60-63
            0x00009972, 0x004c9985, 0x00007f5f, 0x003f7f6f, //64-67
            0x00004c39, 0x00264c42, 0x0000ff7f, 0x007fffbf, //68-71
            0x0000cc66, 0x0066cc99, 0x0000994c, 0x004c9972, //72-75
            0x00007f3f, 0x003f7f5f, 0x00004c26, 0x00264c39, //76-79
            0x0000ff3f, 0x007fff9f, 0x0000cc33, 0x0066cc7f, //80-83
            0x00009926, 0x004c995f, 0x00007f1f, 0x003f7f4f, //84-87
            0x00004c13, 0x00264c2f, 0x0000ff00, 0x007fff7f, //88-91
            0x0000cc00, 0x0066cc66, 0x00009900, 0x004c994c, //92-95
            0x00007f00, 0x003f7f3f, 0x00004c00, 0x00264c26, //96-99
            0x003fff00, 0x009fff7f, 0x0033cc00, 0x007fcc66, //100-103
            0x00269900, 0x005f994c, 0x001f7f00, 0x004f7f3f, //104-107
            0x00134c00, 0x002f4c26, 0x007fff00, 0x00bfff7f, //108-111
            0x0066cc00, 0x0099cc66, 0x004c9900, 0x0072994c, //112-115
            0x003f7f00, 0x005f7f3f, 0x00264c00, 0x00394c26, //116-119
            0x00bfff00, 0x00dfff7f, 0x0099cc00, 0x00b2cc66, //120-123
            0x00729900, 0x0085994c, 0x005f7f00, 0x006f7f3f, //124-127
            0x00394c00, 0x00424c26, 0x00ffff00, 0x00ffff7f, //128-131
            0x00cccc00, 0x00cccc66, 0x00999900, 0x0099994c, //132-135
            0x007f7f00, 0x007f7f3f, 0x004c4c00, 0x004c4c26, //136-139
            0x00ffbf00, 0x00ffdf7f, 0x00cc9900, 0x00ccb266, //140-143
            0x00997200, 0x0099854c, 0x007f5f00, 0x007f6f3f, //144-147
            0x004c3900, 0x004c4226, 0x00ff7f00, 0x00ffbf7f, //148-151
            0x00cc6600, 0x00cc9966, 0x00994c00, 0x0099724c, //152-155
            0x007f3f00, 0x007f5f3f, 0x004c2600, 0x004c3926, //156-159
            0x00ff3f00, 0x00ff9f7f, 0x00cc3300, 0x00cc7f66, //160-163
            0x00992600, 0x00995f4c, 0x007f1f00, 0x007f4f3f, //164-167
            0x004c1300, 0x004c2f26, 0x00ff0000, 0x00ff7f7f, //168-171
            0x00cc0000, 0x00cc6666, 0x00990000, 0x00994c4c, //172-175
            0x007f0000, 0x007f3f3f, 0x004c0000, 0x004c2626, //176-179
            0x00ff003f, 0x00ff7f9f, 0x00cc0033, 0x00cc667f, //180-183
            0x00990026, 0x00994c5f, 0x007f001f, 0x007f3f4f, //184-187
            0x004c0013, 0x004c262f, 0x00ff007f, 0x00ff7fbf, //188-191
            0x00cc0066, 0x00cc6699, 0x0099004c, 0x00994c72, //192-195
            0x007f003f, 0x007f3f5f, 0x004c0026, 0x004c2639, //196-199
            0x00ff00bf, 0x00ff7fdf, 0x00cc0099, 0x00cc66b2, //200-203
            0x00990072, 0x00994c85, 0x007f005f, 0x007f3f6f, //204-207
            0x004c0039, 0x004c2642, 0x00ff00ff, 0x00ff7fff, //208-211
            0x00cc00cc, 0x00cc66cc, 0x00990099, 0x00994c99, //212-215
            0x007f007f, 0x007f3f7f, 0x004c004c, 0x004c264c, //216-219
            0x00bf00ff, 0x00df7fff, 0x009900cc, 0x00b266cc, //220-223
            0x00720099, 0x00854c99, 0x005f007f, 0x006f3f7f, //224-227
            0x0039004c, 0x0042264c, 0x007f00ff, 0x00bf7fff, //228-231
            0x006600cc, 0x009966cc, 0x004c0099, 0x00724c99, //232-235
            0x003f007f, 0x005f3f7f, 0x0026004c, 0x0039264c, //236-239
            0x003f00ff, 0x009f7fff, 0x003300cc, 0x007f66cc, //240-243
            0x00260099, 0x005f4c99, 0x001f007f, 0x004f3f7f, //244-247
            0x0013004c, 0x002f264c, 0x00333333, 0x005b5b5b, //248-251
            0x00848484, 0x00adadad, 0x00d6d6d6, 0x00ffffff  //252-255
        };
        internal static readonly double one_64 = 0.015625;
        internal static readonly string sModelSpace = "*MODEL_SPACE";
        internal static readonly string sModel = "Model";
        internal static readonly string sPaperSpace = "*PAPER_SPACE";
        internal static readonly string sLayout = "Layout1";
        internal static readonly byte DEFAULT_CHARSET = 1;
        internal static readonly string sActiveVPort = "*ACTIVE";
        internal static readonly int iMaxNumDottedLines = 1000;
        internal static readonly double winTextHeightFactor = 1.2;
        internal static readonly float BadSingValue = -2.4444444E+7f;
        /// <summary>
        /// Shared list of "name=value" strings that SetTextStr applies to every text it processes;
        /// entries are read as strings, so anything else added here fails the cast there.
        /// </summary>
        internal static ArrayList macroStrings = new ArrayList();
        internal static readonly double winTextYOffsetFactor = 0.27;
        internal static readonly string sACADXDataAppName = "ACAD";
        internal static readonly string sNewBlockID = "#NewBlockID";
        internal static readonly string sFilledArrowForLeader = "Filled_arrow_for_leader";
        internal static sgLines StdLines = new sgLines(); // Patterns
        /// <summary>
        /// A NumberFormatInfo created with new carries culture-independent defaults, such as "." as
        /// the decimal separator, whatever the machine's culture is.
        /// </summary>
        internal static NumberFormatInfo N = new NumberFormatInfo();
        internal static readonly string sDefaultSHXFont = "txt.shx";

        internal static readonly double fWinTextHeightFactor = 1.6;
        internal static readonly int cnstHeigthDef = 5472;
        internal static readonly string cnstBlockNameDefault = "_CLOSEDFILLED";
        internal static readonly string cnstBlockNameExt = "sgCLOSEDFILEDEXT";
        internal static readonly string cnstBlockNameLine = "sgCLOSEDFILEDLINE";

        /// <summary>
        /// Разрешить поиск по директориям с SHX шрифтами
        /// </summary>
        public static bool SearchSHXPaths
        {
            get { return bSearchSHXPaths; }
            set { bSearchSHXPaths = value; }
        }
        internal static bool bSearchSHXPaths = true;

        /// <summary>
        /// Пути для поиска по директориям с SHX шрифтами
        /// </summary>
        public static string SHXSearchPaths
        {
            get { return sSHXSearchPaths; }
            set { sSHXSearchPaths = value; }
        }
        internal static string sSHXSearchPaths = "";

        internal static readonly double f180DividedByPi = 57.29577951308232;
        /// <summary>
        /// Never assigned, so it holds the default DPoint, with every coordinate at zero.
        /// </summary>
        internal static DPoint cnstFPointZero;
        internal static DPoint cnstFPointOne = new DPoint(1,1,1);
        #region Draw element properties
        /// <summary>
        /// Устанавливать шрифт SHX при рисовании
        /// </summary>
        public static bool UseSHXFonts
        {
            get { return bUseSHXFonts; }
            set { bUseSHXFonts = value; }
        }
        internal static bool bUseSHXFonts = true;
        /// <summary>
        /// Устанавливать различные шрифты TTF при рисовании
        /// </summary>
        public static bool UseMultyTTFFonts
        {
            get { return bUseMultyTTFFonts; }
            set { bUseMultyTTFFonts = value; }
        }
        internal static bool bUseMultyTTFFonts = false;
        /// <summary>
        /// Устанавливать шрифт TTF при рисовании
        /// </summary>
        public static bool UseTTFFonts
        {
            get { return bUseTTFFonts; }
            set { bUseTTFFonts = value; }
        }
        internal static bool bUseTTFFonts = false;
        #endregion
        /// <summary>
        /// Off-screen 1x1 bitmap that exists only so a Graphics can be obtained without a window or
        /// printer.
        /// </summary>
        private static Bitmap graphBitmap = new Bitmap(1, 1);
        /// <summary>
        /// Each read creates a new Graphics on graphBitmap, so two reads never return the same
        /// object.
        /// </summary>
        internal static Graphics Graph {get {return Graphics.FromImage(graphBitmap); }
        }
        /// <summary>
        /// Static initializers run in text order, so graphBitmap must stay declared above this line
        /// or Graph would see null. The value is the vertical DPI relative to 96: a 96 DPI device
        /// gives 1 and a 120 DPI device gives 1.25.
        /// </summary>
        internal static float Dpi = Graph.DpiY / 96;
        internal static int Last(ArrayList aVal)
        {
            // Returns the index of the last item, but null and empty lists also give 0, so a
            // result of 0 cannot tell an empty list from a one-item list.
            if (aVal == null) return 0;
            if (aVal.Count == 0) return 0;
            return aVal.Count - 1;
        }
        /// <summary>
        /// Resolves the color an entity is drawn with. The starting value comes from the polyline's
        /// pen, the pen entity or the text, whichever type matches. ByLayer on a layer other than
        /// "0" takes the layer pen color. Otherwise ByBlock, or ByLayer on layer "0", walks outward
        /// through the insert chain. Example: an entity on layer "0" with ByBlock inside an insert
        /// colored red returns red. Anything still ByLayer or ByBlock at the end becomes clNone.
        /// </summary>
        public static Color EntColor(CADEntity E, CADInsert Ins)
        {
            CADInsert MyInsert;
            Color Result;
            CADPolyLine polyLine;
            CADPenEntity sg_pen_ent;
            MyInsert = Ins;
            Result = E.Color;
            if (E is CADPolyLine)
            {
                polyLine = (CADPolyLine)E;
                Result = polyLine.Pen.Pen.Color;
            }
            if (E is CADPenEntity)
            {
                sg_pen_ent = (CADPenEntity)E;
                Result = sg_pen_ent.Color;
            }
            if (E is CADText)
            {
                CADText Text = (CADText)E;
                Result = Text.Color;
            }
            // An entity with no layer returns its raw color, which may still be one of the
            // sentinels, because the clNone mapping below is skipped.
            if (E.Layer == null)
                return Result;
            if ((Result == clByLayer) && (E.Layer.Name != "0")) Result = E.Layer.Pen.Color;
            if ((Result == clByLayer) || (Result == clByBlock))
            {
                // The chain walk is used for ByBlock, and for ByLayer only on layer "0". ByLayer
                // on a named layer was already resolved above.
                if ((MyInsert != null) && ((Result != clByLayer) || (E.Layer.Name == "0")))
                {
                    while (MyInsert != null)
                    {
                        // Only ByBlock takes the insert's own color; a ByLayer result from layer
                        // "0" is carried up unchanged until the outermost insert.
                        if (Result == clByBlock)
                        {
                            Result = MyInsert.Color;
                            if ((Result == clByLayer) && (MyInsert.Layer.Name != "0"))
                                Result = MyInsert.Layer.Pen.Color;
                            // Stops as soon as an insert supplies a concrete color. ByBlock on an
                            // insert sends the walk on to its owner, and ByLayer on a layer "0"
                            // insert does the same.
                            if ((Result != clByBlock) && (Result != clByLayer))
                                break;
                        }
                        // At the outermost insert, where Owner is null, a remaining ByLayer takes
                        // that insert's layer pen color.
                        if ((MyInsert).Owner == null)
                            if (Result == clByLayer)
                                Result = MyInsert.Layer.Pen.Color;

                        MyInsert = MyInsert.Owner;
                    }
                }
                else if (Result == clByLayer)
                    Result = E.Layer.Pen.Color;
            }

            if (Result == clByLayer)
                Result = clNone;
            if (Result == clByBlock)
                Result = clNone;
            return Result;
        }
        /// <summary>
        /// Straight-line distance in 3D; for example, (0,0,0) and (3,4,0) are 5 apart.
        /// </summary>
        internal static double DistanceD(DPoint APoint1, DPoint APoint2)
        {
            return Math.Sqrt(Sqr(APoint2.X - APoint1.X) + Sqr(APoint2.Y - APoint1.Y) + Sqr(APoint2.Z - APoint1.Z));
        }
        /// <summary>
        /// Reverse lookup from the runtime type to its name. IndexOf finds the first match in the
        /// sorted value list, so a type listed under several names gets the alphabetically first
        /// one. A CADSeqend, listed under SEQEND, ENDSEC, ENDTAB, ENDBLK and EOF, returns "ENDBLK".
        /// Types not in the table give "Entity".
        /// </summary>
        public static string SetName(CADEntity aEnt)
        {
            int I;
            I = EntityTypes.GetValueList().IndexOf(aEnt.GetType());
            if (I != -1) return (string)EntityTypes.GetKey(I);
            return "Entity";
        }
        internal static double Radian(double Angle)
        {
            return Angle * Math.PI / 180d;
        }
        internal static void ReplaceNToDiameter(ref string S)
        {
            // Only a string that is exactly "n" is rewritten to the "\U+2205" escape text; an "n"
            // inside longer text is left alone.
            if (S == "n")
                S = S.Replace("n", "\\U+2205");
        }
        /// <summary>
        /// Returns an arc cosine in radians in [0, π] through Atan2. The Abs keeps the square root
        /// defined when X is a hair beyond ±1 through rounding, so no NaN results. Examples: X = 0
        /// gives π/2 and X = -1 gives π.
        /// </summary>
        public static double SGArcCos(double X)
        {
            return Math.Atan2(Math.Sqrt(Math.Abs(1 - X * X)), X);
        }
        internal static void Draw_String(Graphics g, string val, float x,
                      float y, float rotate, Font f1, Color cl)
        {

            SizeF sz;
            RectangleF clipRct;
            RectangleF textRct;

            // The text is drawn at the origin of g's current coordinate space, in a rectangle the
            // size of its measured bounds. Text that measures 0.1 or less in both directions is
            // skipped, and any exception thrown while drawing is swallowed.
            sz = g.MeasureString(val, f1);
            clipRct = new RectangleF(0, 0, x, y);
            textRct = new RectangleF(x, y, x, y);
            try
            {
                if ((sz.Width > 0.1) || (sz.Height > 0.1))
                    g.DrawString(val, f1, new SolidBrush(cl), new RectangleF(0, 0, sz.Width, sz.Height));
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Makes an inverted box: z1 starts at +1E+20 and z2 at -1E+20, and left/right and
        /// top/bottom get the same pattern. IsBadRect reports it as bad, and the first ExpandDRect
        /// collapses each side onto that point.
        /// </summary>
        internal static DRect BadRect()
        {
            DRect rect = new DRect(1E+20, -1E+20, -1E+20, 1E+20);
            rect.z1 = 1E+20;
            rect.z2 = -1E+20;
            return rect;
        }

        /// <summary>
        /// True for any extrusion vector other than exactly (0,0,1); the comparison is exact, so
        /// (0,0,0.9999999) counts as extruded.
        /// </summary>
        internal static bool Extruded(DPoint P)
        {
            return ((P.X != 0 || P.Y != 0 || P.Z != 1));
        }
        internal static void DoExtrusion(ref DPoint P, DPoint Extr)
        {
            CADExtrusion.DoExtrusion(ref P, Extr);
        }

        /// <summary>
        /// Rotates counter-clockwise about the Z axis by Angle degrees and keeps Z. Example:
        /// (1,0,5) rotated by 90 gives about (0,1,5).
        /// </summary>
        internal static DPoint RotateFPoint(DPoint P, double Angle)
        {
            DPoint Result;
            double Sin, Cos;
            Angle = Radian(Angle);
            Sin = Math.Sin(Angle);
            Cos = Math.Cos(Angle);
            Result.X = Cos * P.X - Sin * P.Y;
            Result.Y = Sin * P.X + Cos * P.Y;
            Result.Z = P.Z;
            return Result;
        }

        internal static void OffsetDRect(ref DRect R, double DX, double DY, double DZ)
        {
            R.left = R.left + DX;
            R.top = R.top + DY;
            R.right = R.right + DX;
            R.bottom = R.bottom + DY;
            R.z1 = R.z1 + DZ;
            R.z2 = R.z2 + DZ;
        }

        /// <summary>
        /// Rotates (X,Y) about the origin with the given cosine C and sine S, then grows R1 to take
        /// in the result.
        /// </summary>
        private static void DoPoint(double X, double Y, double Z, ref DRect R1, double C, double S)
        {
            ExpandDRect(ref R1, new DPoint(X * C - Y * S, X * S + Y * C, Z));
        }

        /// <summary>
        /// Rotates all eight corners about the origin, not about the box's center, and returns
        /// their axis-aligned bounds. The result can therefore be larger and shifted. Example: the
        /// box x 0..1, y 0..1 rotated 90 degrees gives x -1..0, y 0..1. An angle of exactly 0
        /// returns early and leaves R untouched.
        /// </summary>
        internal static void RotateDRect(ref DRect R, double Angle)
        {
            DRect Result;
            double Sin, Cos;
            if (Angle == 0) return;
            Angle = Radian(Angle);
            Sin = Math.Sin(Angle);
            Cos = Math.Cos(Angle);
            Result = BadRect();
            DoPoint(R.left, R.top, R.z1, ref Result, Cos, Sin);
            DoPoint(R.right, R.top, R.z1, ref Result, Cos, Sin);
            DoPoint(R.left, R.bottom, R.z1, ref Result, Cos, Sin);
            DoPoint(R.right, R.bottom, R.z1, ref Result, Cos, Sin);
            DoPoint(R.left, R.top, R.z2, ref Result, Cos, Sin);
            DoPoint(R.right, R.top, R.z2, ref Result, Cos, Sin);
            DoPoint(R.left, R.bottom, R.z2, ref Result, Cos, Sin);
            DoPoint(R.right, R.bottom, R.z2, ref Result, Cos, Sin);
            R = Result;
        }

        /// <summary>
        /// Grows R to include P. Left, bottom and z1 hold the minimums, while right, top and z2
        /// hold the maximums, so top is the larger Y.
        /// </summary>
        internal static void ExpandDRect(ref DRect R, DPoint P)
        {
            if (R.left > P.X) R.left = P.X;
            if (R.top < P.Y) R.top = P.Y;
            if (R.z1 > P.Z) R.z1 = P.Z;
            if (R.right < P.X) R.right = P.X;
            if (R.bottom > P.Y) R.bottom = P.Y;
            if (R.z2 < P.Z) R.z2 = P.Z;
        }

        /// <summary>
        /// A bad Src is ignored, so boxes that were never filled add nothing. Dst may start as
        /// BadRect to gather a union from several sources.
        /// </summary>
        internal static void UnionDRect(ref DRect Dst, DRect Src)
        {
            if (IsBadRect(Src)) return;
            ExpandDRect(ref Dst, new DPoint(Src.left, Src.top, Src.z1));
            ExpandDRect(ref Dst, new DPoint(Src.right, Src.bottom, Src.z2));
        }

        /// <summary>
        /// A box is bad only when a maximum is below its minimum on some axis. A zero-size box,
        /// such as left equal to right, is still valid.
        /// </summary>
        internal static bool IsBadRect(DRect ARect)
        {
            if ((ARect.right < ARect.left) || (ARect.top < ARect.bottom)
              || (ARect.z2 < ARect.z1)) return true;
            else return false;
        }

        /// <summary>
        /// Takes the X and Y scale from the XY lengths of the first two matrix rows, and the angle
        /// in degrees from the first row. A negative 2D determinant negates xScale to mark a
        /// mirror. Example: rows (0,2) and (-3,0) give xScale 2, yScale 3 and angle 90. Rows (1,0)
        /// and (0,-1) give xScale -1.
        /// </summary>
        public static void DoScale2D(ref CADIterate P)
        {
            DPoint row2, row1;
            // Расчет масштаба и угла по матрице
            row2 = new DPoint(P.matrix.data[1, 0], P.matrix.data[1, 1], P.matrix.data[1, 2]);
            row1 = new DPoint(P.matrix.data[0, 0], P.matrix.data[0, 1], P.matrix.data[0, 2]);
            P.xScale = (float)Math.Sqrt(row1.X * row1.X + row1.Y * row1.Y);
            P.yScale = (float)Math.Sqrt(row2.X * row2.X + row2.Y * row2.Y);
            // Rounds a tiny xScale to exactly 0 before the sign test, so a collapsed axis is not
            // reported as mirrored.
            if (Math.Abs(P.xScale) < 0.0000000001) P.xScale = 0;
            if (row1.X * row2.Y < row1.Y * row2.X) P.xScale = -P.xScale;
            P.angle = (float)(180.0 / Math.PI * Math.Atan2(row1.Y, row1.X));
        }
        internal static DRect UnitRect()
        {
            DRect rect = new DRect(0, 1, 1, 0);
            rect.z1 = 0;
            rect.z2 = 0;
            return rect;
        }
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a CADDimension insert supplies its RealLayer
        /// whatever the entity's own layer is. Any other non-null insert does so only when the
        /// entity has no layer or is on layer "0". In all other cases the entity's layer is
        /// returned, which can be null.
        /// </summary>
        public static CADLayer EntLayer(CADEntity E, CADInsert Ins)
        {
            CADLayer Result;
            Result = E.Layer;
            if (((Result == null) || (Result.Name == "0")) && (Ins != null) ||
              (Ins is CADDimension))
                Result = Ins.RealLayer();
            return Result;
        }
        internal static double Degree(double ARadian)
        {
            return ARadian * 180.0 / Math.PI;
        }
        /// <summary>
        /// Replaces AList's contents with the points of APts in array order; both arguments must be
        /// non-null.
        /// </summary>
        internal static void GetSinglePts(DPoint[] APts, CADDPointCollection AList)
        {
            AList.Clear();
            for (int I = 0; I < APts.Length; I++)
              AList.Add(APts[I]);
        }
        /// <summary>
        /// True when any off-diagonal cell of the upper-left 3x3 block is non-zero. The test is
        /// exact, so a pure scale matrix reports false.
        /// </summary>
        internal static bool IsRotated(CADMatrix M)
        {
            int I, K;
            bool Result = false;
            for (I = 0; I < 3; I++)
                for (K = 0; K < 3; K++)
                {
                    if (I != K)
                    {
                        Result = M.data[I, K] != 0;
                        if (Result) return Result;
                    }
                }
            return Result;
        }
        /// <summary>
        /// Transforms two corners of AFirstRect by AMatrix and puts them back in order, then tests
        /// the result against ARect. It returns -1 when either box is bad or they do not meet, 0
        /// when they overlap, and 1 when ARect fully contains the transformed box. Edges that only
        /// touch count as overlap. Example: a unit box against ARect -1..2 on both axes gives 1.
        /// </summary>
        internal static int IntersectRects(DRect AFirstRect, DRect ARect, CADMatrix AMatrix)
        {
            int Result = -1;
            DRect FirstRect;
            if (IsBadRect(AFirstRect) || IsBadRect(ARect)) return Result;
            FirstRect = AFirstRect;
            FirstRect.TopLeft = AMatrix.PtXMat(FirstRect.TopLeft);
            FirstRect.BottomRight = AMatrix.PtXMat(FirstRect.BottomRight);
            if (FirstRect.left > FirstRect.right)
              SwapDouble(ref FirstRect.left, ref FirstRect.right);
            if (FirstRect.bottom > FirstRect.top)
              SwapDouble(ref FirstRect.top, ref FirstRect.bottom);
            if ((ARect.left <= FirstRect.right) && (ARect.right >= FirstRect.left) && 
              (ARect.bottom <= FirstRect.top) && (ARect.top >= FirstRect.bottom) )
            {
                Result = 0;
                if ((ARect.left <= FirstRect.left) && (ARect.right >= FirstRect.right) && 
                  (ARect.bottom <= FirstRect.bottom) && (ARect.top >= FirstRect.top) )
                  Result = 1;
            }
            return Result;
        }
        internal static void SwapSGFloats(ref float A, ref float B)
        {
            float C;
            C = A;
            A = B;
            B = C;
        }
        internal static void SwapDouble(ref double A, ref double B)
        {
            double C;
            C = A;
            A = B;
            B = C;
        }
        internal static void SwapInts(ref int A, ref int B)
        {
            int C;
            C = A;
            A = B;
            B = C;
        }
        /// <summary>
        /// Y where segment APt1-APt2 crosses the vertical line at X. X must lie strictly between
        /// the endpoint X values, so a vertical segment or an endpoint exactly on X finds nothing.
        /// A Y outside ARect's bottom..top range also counts as no hit. In every no-hit case the
        /// result is BadSingValue, and callers compare against it exactly.
        /// </summary>
        private static float GetYByX(float X, DPoint APt1, DPoint APt2, DRect ARect)
        {
            float Result= BadSingValue;
            if (((APt1.X > X) && (APt2.X < X)) || ((APt1.X < X) && (APt2.X > X)) )
              Result =(float)( APt1.Y + (APt2.Y - APt1.Y) * (X - APt1.X) / (APt2.X - APt1.X));
            if ((Result < ARect.bottom) || (Result > ARect.top)) Result = BadSingValue;
            return Result;
        }
        /// <summary>
        /// Mirror of GetYByX for a horizontal line at Y, checked against ARect's left..right range.
        /// </summary>
        private static float GetXByY(float Y, DPoint APt1, DPoint APt2, DRect ARect)
        {
            float Result = BadSingValue;
            if (((APt1.Y > Y) && (APt2.Y < Y)) || ((APt1.Y < Y) && (APt2.Y > Y)) )
            {
                Result = (float)(APt1.X + (APt2.X - APt1.X) * (Y - APt1.Y) / (APt2.Y - APt1.Y));
            }
            if ((Result > ARect.right) || (Result < ARect.left)) Result = BadSingValue;
            return Result;
        }
        /// <summary>
        /// Transforms both points, then clips the segment against the left, right, bottom and top
        /// edges in that order, and returns true if any edge is crossed. Each clip moves one
        /// endpoint, so later edge tests see the shortened segment. Example: (-1,0.5) to (2,0.5) in
        /// the unit box clips to (0,0.5) and (1,0.5) and returns true. The clipped points are local
        /// copies, so only the bool reaches the caller.
        /// </summary>
        internal static bool GetLineInViewPort(DPoint APt1, DPoint APt2, DRect ARect, CADMatrix AMatrix)
        {
            float Val;
            bool Result = false;
            if (IsBadRect(ARect)) return Result;
            if (ARect.left > ARect.right) SwapDouble(ref ARect.left, ref ARect.right);
            if (ARect.bottom > ARect.top) SwapDouble(ref ARect.bottom, ref ARect.top);
            APt1 = AMatrix.PtXMat(APt1);
            APt2 = AMatrix.PtXMat(APt2);
            Val = GetYByX((float)ARect.left, APt1, APt2, ARect);
            if (Val != BadSingValue)
            {
                if (APt1.X < ARect.left)
                {
                  APt1.X = ARect.left; APt1.Y = Val;
                }else
                {
                  APt2.X = ARect.left; APt2.Y = Val;
                }
                Result = true;
            }
            Val = GetYByX((float)ARect.right, APt1, APt2, ARect);
            if (Val != BadSingValue)
            {
                if (APt2.X > ARect.right)
                {
                  APt2.X = ARect.right; APt2.Y = Val;
                }else
                {
                  APt1.X = ARect.right; APt1.Y = Val;
                }
                Result = true;
            }
            Val = GetXByY((float)ARect.bottom, APt1, APt2, ARect);
            if (Val != BadSingValue)
            {
                if (APt1.Y < ARect.bottom)
                {
                  APt1.Y = ARect.bottom; APt1.X = Val;
                }else
                {
                  APt2.Y = ARect.bottom; APt2.X = Val;
                }
                Result = true;
            }
            Val = GetXByY((float)ARect.top, APt1, APt2, ARect);
            if (Val != BadSingValue)
            {
                if (APt2.Y > ARect.top)
                {
                  APt2.Y = ARect.top; APt2.X = Val;
                }else
                {
                  APt1.Y = ARect.top; APt1.X = Val;
                }
                Result = true;
            }
            return Result;
        }
        /// <summary>
        /// Maps a dash pattern to a pen style. A polyline is judged by its pen, and anything that
        /// is not a pen line, or has no pattern or a solid one, gives Solid. Otherwise
        /// |ticks[1]/ticks[0]| ≤ 0.25 gives Dash, and anything else, including ticks[0] = 0, gives
        /// Dot. A Dash with a third tick where |ticks[2]/ticks[0]| ≤ 0.125 becomes DashDot.
        /// Example: ticks (1, -0.2, 0.1) give DashDot.
        /// </summary>
        public static PenStyle EntStyle(CADEntity E)
        {
            float T1, T2;
            sgLines Lines;
            PenStyle Result = PenStyle.Solid;
            if (E is CADPolyLine)
              E = ((CADPolyLine)E).Pen;
            if (!(E is CADPenLine)) return Result;
            Lines = ((CADPenLine)E).Lines;
            if (Lines == null) return Result;
            if (Lines.IsSolid()) return Result;
            // A non-solid pattern needs at least two ticks here; ticks[2] further down is unboxed
            // with a direct float cast, so that element must be a boxed float.
            T1 = Convert.ToSingle(Lines.ticks[0]);
            T2 = Convert.ToSingle(Lines.ticks[1]);
            if (T1 != 0 && Math.Abs(T2 / T1) <= 0.25F)
              Result = PenStyle.Dash;
            else
              Result = PenStyle.Dot;
            if ((Result == PenStyle.Dash) && (Lines.ticks.Count > 2) &&
              (Math.Abs((float)Lines.ticks[2] / T1) <= 0.125F))
              Result = PenStyle.DashDot;
            return Result;
        }
        internal static string SetTextStr(string Value)
        {// Если текст имеет вид = текст или макрос 
            int I, p;
            string Result = Value;
            if (macroStrings != null)
            {
                // Each macro entry is split at its first "="; entries with no "=" or with "=" at
                // index 0 are skipped. Replacements run in list order, so text inserted by one
                // entry can be matched by a later one.
                for(I = 0; I < macroStrings.Count; I++)
                {
                    p = ((string)macroStrings[I]).IndexOf("=");
                    if (p > 0)
                        Result = Result.Replace(((string)macroStrings[I]).Substring(0, p), ((string)macroStrings[I]).Substring(p + 1));
                }
            }
            // Control codes are matched case by case with exact text. None of these codes is a
            // prefix of another, so their order does not change the result. Example: "%%c25"
            // becomes the "\U+2205" escape followed by "25".
            Result = Result.Replace("%%D", "°");//%%176
            Result = Result.Replace("%%d", "°");
            Result = Result.Replace("%%P", "±");//%%179
            Result = Result.Replace("%%p", "±");
            Result = Result.Replace("%%U", "\\L"); // underline
            Result = Result.Replace("%%u", "\\L"); // underline
            Result = Result.Replace("%%O", "\\O");// overline
            Result = Result.Replace("%%o", "\\O");// overline
            Result = Result.Replace("%%127", "?");
            Result = Result.Replace("%%128", "ˆ");
            Result = Result.Replace("%%176", "°");
            Result = Result.Replace("%%179", "?");
            Result = Result.Replace("%%220", "U");
            Result = Result.Replace("%%C", "\\U+2205");//the ASCII invalid chracter in codepage 0
            Result = Result.Replace("%%c", "\\U+2205");
            ReplaceNToDiameter(ref Result);
            return Result;
        }

        internal static double Sqr(double X)
        {
            return X * X;
        }

        /// <summary>
        /// Transforms one corner by AMatrix and grows R1 to include it.
        /// </summary>
        private static void ExpR(ref DRect R1, double X, double Y, double Z, CADMatrix AMatrix)
        {
            ExpandDRect(ref R1, AMatrix.PtXMat(new DPoint(X, Y, Z)));
        }
        /// <summary>
        /// Replaces ARect with the axis-aligned bounds of its eight corners after the transform, so
        /// the box stays correct under rotation at the cost of growing. ARect should be a valid
        /// box, because the corners of a BadRect would be transformed too.
        /// </summary>
        internal static void TransRectCorners(ref DRect ARect, CADMatrix AMatrix)
        {
            DRect Rct;
            Rct = BadRect();
            ExpR(ref Rct, ARect.left, ARect.top, ARect.z1, AMatrix);
            ExpR(ref Rct, ARect.left, ARect.top, ARect.z2, AMatrix);
            ExpR(ref Rct, ARect.left, ARect.bottom, ARect.z1, AMatrix);
            ExpR(ref Rct, ARect.left, ARect.bottom, ARect.z2, AMatrix);
            ExpR(ref Rct, ARect.right, ARect.top, ARect.z1, AMatrix);
            ExpR(ref Rct, ARect.right, ARect.top, ARect.z2, AMatrix);
            ExpR(ref Rct, ARect.right, ARect.bottom, ARect.z1, AMatrix);
            ExpR(ref Rct, ARect.right, ARect.bottom, ARect.z2, AMatrix);
            ARect = Rct;
        }
        internal static void TextParms(ref CADIterate P)
        {
            DoScale2D(ref P);
        }
        /// <summary>
        /// Puts left ≤ right and bottom ≤ top; z1 and z2 are left as they are.
        /// </summary>
        internal static void NormDRect(ref DRect R)
        {
            if (R.left > R.right) SwapDouble(ref R.left, ref R.right);
            if (R.bottom > R.top) SwapDouble(ref R.bottom, ref R.top);
        }
        /// <summary>
        /// Copies seven iteration fields into the converter's parameters; any other fields of
        /// Params keep their values.
        /// </summary>
        internal static void CopyConv(CADConverter AConverter, CADIterate P)
        {
            AConverter.Params.additional = P.additional;
            AConverter.Params.angle = P.angle;
            AConverter.Params.color = P.color;
            AConverter.Params.insert = P.insert;
            AConverter.Params.matrix = P.matrix;
            AConverter.Params.xScale = P.xScale;
            AConverter.Params.yScale = P.yScale;
        }
        /// <summary>
        /// True when any coordinate is non-zero; the comparison is exact, with no tolerance.
        /// </summary>
        internal static bool NotZeroPoint(DPoint P)
        {
            return (P.X != 0 || P.Y != 0 || P.Z != 0);
        }
        /// <summary>
        /// Returns only 1 or -1. It gives 1 when both transformed endpoints lie inside ARect's X
        /// and Y ranges, edges included. When AZCompare is set, both Z values must also lie within
        /// z1..z2. A segment that crosses the box with an endpoint outside still gives -1.
        /// </summary>
        internal static int IntersectLineRect(DPoint APt1, DPoint APt2, DRect ARect, CADMatrix AMatrix, bool AZCompare)
        {
            int Result = -1;
            DPoint Pt1, Pt2;
            if (IsBadRect(ARect)) return Result;
            Pt1 = AMatrix.PtXMat(APt1);
            Pt2 = AMatrix.PtXMat(APt2);
            if ((Pt1.X >= ARect.left) && (Pt1.X <= ARect.right) && (Pt1.Y >= ARect.bottom) &&
              (Pt1.Y <= ARect.top)   && (Pt2.X >= ARect.left) && (Pt2.X <= ARect.right) &&
              (Pt2.Y >= ARect.bottom) && (Pt2.Y <= ARect.top))
                Result = 1;
            if (AZCompare)
            {
                if ((Result == 1) && (Pt1.Z >= ARect.z1) && (Pt1.Z <= ARect.z2) &&
                  (Pt2.Z >= ARect.z1) && (Pt2.Z <= ARect.z2))
                    Result = 1;
                else
                    Result = -1;
            }
            return Result;
        }
        internal delegate int CADListSortCompare(object Item1, object Item2);
        /// <summary>
        /// Comparers for SortList return 1, 0 or -1 by one coordinate; the items must be of the
        /// cast type or the cast throws.
        /// </summary>
        internal static int CompareDXFPointByXCoord(object Item1, object Item2)
        {
            int Result;
            if (((DPoint)Item1).X > ((DPoint)Item2).X) Result = 1;
            else if (((DPoint)Item1).X == ((DPoint)Item2).X) Result = 0;
            else Result = -1;
            return Result;
        }
        internal static int CompareDXFPointByYCoord(object Item1, object Item2)
        {
            int Result;
            if (((DPoint)Item1).Y > ((DPoint)Item2).Y) Result = 1;
            else if (((DPoint)Item1).Y == ((DPoint)Item2).Y) Result = 0;
            else Result = -1;
            return Result;
        }
        internal static int Compare2DPointByXCoord(object Item1, object Item2)
        {
            int Result;
            if (((CAD2DPoint)Item1).X > ((CAD2DPoint)Item2).X) Result = 1;
            else if (((CAD2DPoint)Item1).X == ((CAD2DPoint)Item2).X) Result = 0;
            else Result = -1;
            return Result;
        }
        internal static int Compare2DPointByYCoord(object Item1, object Item2)
        {
            int Result;
            if (((CAD2DPoint)Item1).Y > ((CAD2DPoint)Item2).Y) Result = 1;
            else if (((CAD2DPoint)Item1).Y == ((CAD2DPoint)Item2).Y) Result = 0;
            else Result = -1;
            return Result;
        }
        /// <summary>
        /// In-place quicksort over the inclusive range ALeftPos..ARightPos, using the middle item
        /// as pivot. The left part is sorted by recursion and the right part by the outer loop,
        /// which keeps recursion off that side. A whole list is sorted with 0 and Count - 1. The
        /// list must not be empty, because a range of 0..-1 would read index -1.
        /// </summary>
        internal static void SortList(ArrayList AList, CADListSortCompare ACompareFunc, int ALeftPos, int ARightPos)
        {
            int I, J;
            object Val, Obj;
            do
            {
                I = ALeftPos;
                J = ARightPos;
                Val = AList[(ALeftPos + ARightPos) >> 1];

                do
                {
                    while (ACompareFunc(AList[I], Val) < 0) I++;
                    while (ACompareFunc(AList[J], Val) > 0) J--;
                    if (I <= J)
                    {
                        Obj = AList[I];
                        AList[I] = AList[J];
                        AList[J] = Obj;
                        I++;
                        J--;
                    }
                }
                while (I <= J);

                if (ALeftPos < J)
                    SortList(AList, ACompareFunc, ALeftPos, J);
                ALeftPos = I;
            }
            while (I < ARightPos);
        }
        /// <summary>
        /// Same algorithm as the ArrayList overload, for entity collections; the comparer receives
        /// CADEntity items.
        /// </summary>
        internal static void SortList(CADEntityCollection AList, CADListSortCompare ACompareFunc, int ALeftPos, int ARightPos)
        {
            int I, J;
            CADEntity Val, Obj;
            do
            {
                I = ALeftPos;
                J = ARightPos;
                Val = AList[(ALeftPos + ARightPos) / 2];

                do
                {
                    while (ACompareFunc(AList[I], Val) < 0) I++;
                    while (ACompareFunc(AList[J], Val) > 0) J--;
                    if (I <= J)
                    {
                        Obj = AList[I];
                        AList[I] = AList[J];
                        AList[J] = Obj;
                        I++;
                        J--;
                    }
                }
                while (I <= J);

                if (ALeftPos < J)
                    SortList(AList, ACompareFunc, ALeftPos, J);
                ALeftPos = I;
            }
            while (I < ARightPos);
        }
        internal static SizeF TextSize(CADText Text)
        {
            SizeF Result = new SizeF(0.0f, 0.0f);
            return Result;
        }
        /// <summary>
        /// Trims s and returns val when it is empty or when Convert.ToInt32 fails on format or
        /// overflow. Example: "  42 " gives 42, while "4.2" and "99999999999" give val. The Trim
        /// happens before the try, so s must not be null.
        /// </summary>
        internal static int StrToIntDef(string s, int val)
        {
            int chk;
            s = s.Trim();
            try
            {
                if (s == "")
                    return val;
                chk = Convert.ToInt32(s);
            }catch{
                chk =  val;
            }
            return chk;
        }
        /// <summary>
        /// Parses trimmed hexadecimal text without a "0x" prefix. Null gives -1, empty gives 0,
        /// "VDDIM_DEFAULT" gives 1, and text that fails to parse gives 0. Example: "1F" gives 31
        /// and "0x1F" gives 0. Sixteen F digits parse as two's complement, so they also give -1.
        /// </summary>
        internal static long StringHexToIntDef(string AStr)
        {
            long chk;
            if (AStr == null) return -1;
            AStr = AStr.Trim();
            try
            {
                if (AStr == "")
                    return -0;
                if (AStr == "VDDIM_DEFAULT")
                    return 1;
                chk = Int64.Parse(AStr, NumberStyles.AllowHexSpecifier);
            }catch{
                chk = 0;
            }
            return chk;
        }
        /// <summary>
        /// Clears the list's items. Setting AList to null changes only this method's parameter, so
        /// callers must drop their own reference themselves.
        /// </summary>
        internal static void FreeRecordList(CollectionBase AList)
        {
            ClearRecordList(AList);
            AList = null;
        }
        internal static void FreeRecordList(NameObjectCollectionBase AList)
        {
            ClearRecordList(AList);
            AList = null;
        }
        internal static void FreeRecordList(ArrayList AList)
        {
            ClearRecordList(AList);
            AList = null;
        }
        internal static void ClearRecordList(CollectionBase AList)
        {
            if (AList == null) return;
            AList.Clear();
        }
        /// <summary>
        /// Only a CADEntityCollection is cleared; any other NameObjectCollectionBase is left as it
        /// is.
        /// </summary>
        internal static void ClearRecordList(NameObjectCollectionBase AList)
        {
            if (AList == null) return;
            if (AList is CADEntityCollection)
                ((CADEntityCollection)AList).Clear();
        }
        internal static void ClearRecordList(ArrayList AList)
        {
            if (AList == null) return;
            AList.Clear();
        }
        /// <summary>
        /// Returns true when the points differ by more than accuracy on any axis, and false when
        /// they match within tolerance. Example: (0,0,0) against (0.0000005,0,0) gives false.
        /// </summary>
        internal static bool ComparePoint(DPoint AP1, DPoint AP2)
        {
            return (Math.Abs(AP1.X - AP2.X) > accuracy) || (Math.Abs(AP1.Y - AP2.Y) > accuracy) ||
              (Math.Abs(AP1.Z - AP2.Z) > accuracy);
        }
        /// <summary>
        /// Opens a current-user registry subkey read-only, fills aNameLst with its subkey names and
        /// reads aValName, with "" when that value is absent. When the key is missing, it returns
        /// false and both ref arguments keep whatever they held before. A non-string value makes
        /// the cast throw.
        /// </summary>
        private static bool GetKeyNames(ref string[] aNameLst, string aValName, ref string aValue, string aRegPath)
        {
            bool Result = false;
            Microsoft.Win32.RegistryKey sp=Microsoft.Win32.Registry.CurrentUser ;
            sp = sp.OpenSubKey(aRegPath);
            if ( sp != null)
            {
              Result = true;
              aNameLst = sp.GetSubKeyNames();
              aValue = (string)sp.GetValue(aValName,"");
              sp.Close();
            }
            return Result;
        }
        /// <summary>
        /// Appends a trailing backslash when one is missing, then checks only the folder itself,
        /// not its subfolders, for at least one *.shx file. An empty string stays empty and gives
        /// false.
        /// </summary>
        private static bool IsSHXInFolder(string aFolder)
        {
            string aStr = aFolder;
            int Len = aStr.Length;
            if ((Len > 0) && (aStr[Len-1] != '\\'))
            {
                aStr += "\\";
            }
            if (!System.IO.Directory.Exists(aStr)) return false;
            if (System.IO.Directory.GetFiles(aStr, "*.shx").Length > 0) return true; else return false;
        }
        /// <summary>
        /// Walks the registry path in the code down through release, product and profile subkeys,
        /// and reads each profile's "ACAD" value from its General key. Every folder listed there
        /// that holds SHX files is appended to aPaths. A folder named in several profiles is added
        /// once for each of them. Any exception during the walk returns false, even if folders were
        /// already added. Otherwise the result is true when aPaths holds any entries, including
        /// ones it had before the call.
        /// </summary>
        public static bool FindAutoCADSHXPaths(ArrayList aPaths)
        {
            bool Result = false;
            if (aPaths == null) return Result;
            string aValue, aPath, aPath1, aProfPath, aFolder;
            string[] aKeyNames = null, aProdNames = null, aProfNames = null, aProfNames1 = null;
            aValue = "";
            try
            {
                aPath1 = "Software\\Autodesk\\AutoCAD";
                GetKeyNames(ref aKeyNames, "", ref aValue, aPath1);
                if (aKeyNames == null) return Result;
                for (int i = 0; i < aKeyNames.Length; i++)
                {
                    aPath1 = "Software\\Autodesk\\AutoCAD\\" + aKeyNames[i];
                    GetKeyNames(ref aProdNames, "", ref aValue, aPath1);
                    for (int j = 0; j < aProdNames.Length; j++)
                    {
                        aPath = aPath1 + "\\" + aProdNames[j] + "\\Profiles";
                        GetKeyNames(ref aProfNames, "", ref aValue, aPath);
                        for (int c = 0; c < aProfNames.Length; c++)
                        {
                            aProfPath = aPath + "\\" + aProfNames[c] + "\\General";
                            GetKeyNames(ref aProfNames1, "ACAD", ref aValue, aProfPath);
                            // Takes only segments ended by ";". A last segment with no ";" after
                            // it is dropped when IndexOf returns -1. Example: "C:\a;C:\b" checks
                            // only "C:\a".
                            while (aValue != "")
                            {
                                int pos = aValue.IndexOf(";");
                                if (pos == -1) break;
                                aFolder = aValue.Substring(0, pos);
                                if (IsSHXInFolder(aFolder))
                                    aPaths.Add(aFolder);
                                aValue = aValue.Remove(0, pos + 1);
                            }
                        }
                    }
                }
            }catch(Exception)
            {
                return false;
            }
            Result = aPaths.Count > 0;
            return Result;
        }
        /// <summary>
        /// Returns a default SHXVertex for an index outside the list. Otherwise it returns the
        /// stored vertex with x scaled by ASy * SignX and y by ASy * SignY. Example: (2,3) with ASy
        /// 0.5, SignX -1 and SignY 1 gives (-1,1.5).
        /// </summary>
        internal static SHXVertex GetVertex(ArrayList AList, int Index, int SignX, int SignY, double ASy)
        {

            SHXVertex Result = new SHXVertex();
            if (Index < 0) return Result;
            if (Index >= AList.Count) return Result;
            Result = (SHXVertex)AList[Index];
            Result.x = Result.x * ASy * SignX;
            Result.y = Result.y * ASy * SignY;
            return Result;
        }

        /// <summary>
        /// Entity names, matched by index with classes and dxf_classes to build the lookup tables.
        /// Adding or moving a name means editing all three arrays at the same position, and names
        /// must stay unique for SortedList.Add.
        /// </summary>
        internal static readonly string[] names = {"SEQEND", "VERTEX", "LINE", "SOLID", "CIRCLE", "ARC", "ELLIPSE",
                                                "DIMENSION","LEADER","LTYPE","LAYER","BLOCK_RECORD","POLYLINE","LWPOLYLINE","SPLINE",
                                                "HATCH","INSERT","TEXT","MTEXT","ATTDEF","VIEWPORT","TABLE","BLOCK","VPORT","3DFACE",
                                                "POINT", "ATTRIB","SECTION","LAYOUT", "ENDSEC","ENDTAB","ENDBLK","EOF",
                                                "STYLE","DIMSTYLE","SORTENTSTABLE",
                                                "IMAGE","IMAGEDEF","REGION","3DSOLID","BODY"};
        /// <summary>
        /// CAD types matched by index with names. Several names share a type here, for example
        /// SEQEND, ENDSEC, ENDTAB, ENDBLK and EOF all map to CADSeqend.
        /// </summary>
        internal static readonly Type[] classes ={typeof(CADSeqend),typeof(CADVertex),typeof(CADLine),typeof(CADSolid),
                          typeof(CADCircle),typeof(CADArc),typeof(CADEllipse),typeof(CADDimension),typeof(CADLeader),
                          typeof(CADLineType),typeof(CADLayer),typeof(CADBlockRecord),
                          typeof(CADPolyLine),typeof(CADLWPolyLine),typeof(CADSpline),typeof(CADHatch),
                          typeof(CADInsert),typeof(CADText),typeof(CADMText),typeof(CADAttdef),typeof(CADViewPort),typeof(CADTable),
                          typeof(CADBlock),typeof(CADVPort),typeof(CAD3dFace), typeof(CADPoint),
                          typeof(CADAttrib),typeof(CADSection),typeof(CADLayout),typeof(CADSeqend),
                          typeof(CADSeqend),typeof(CADSeqend),typeof(CADSeqend),
                          typeof(CADStyle),typeof(CADDimensionStyle),typeof(CADSortEntsTable),
                          typeof(CADImageEnt),
                          typeof(CADImageDef),typeof(CADRegion),
                          typeof(CAD3DSolid),
                          typeof(CADBody)};
        /// <summary>
        /// DXF types matched by index with names for DXFEntityTypes. Some names share a type here
        /// as well, such as the last three entries.
        /// </summary>
        internal static readonly Type[] dxf_classes ={typeof(DXF.DXFSeqend), typeof(DXF.DXFVertex), typeof(DXF.DXFLine),typeof(DXF.DXFSolid),
                          typeof(DXF.DXFCircle),typeof(DXF.DXFArc),typeof(DXF.DXFEllipse),typeof(DXF.DXFDimension),typeof(DXF.DXFLeader),
                          typeof(DXF.DXFLType),typeof(DXF.DXFLayer),typeof(DXF.DXFBlockRecord),
						  typeof(DXF.DXFPolyLine),typeof(DXF.DXFLWPline),typeof(DXF.DXFSpline),typeof(DXF.DXFHatch),
                          typeof(DXF.DXFInsert),typeof(DXF.DXFText),typeof(DXF.DXFMText),typeof(DXF.DXFAttdef),typeof(DXF.DXFViewport),typeof(DXF.DXFTable),
                          typeof(DXF.DXFBlock),typeof(DXF.DXFVport),typeof(DXF.DXFFace), typeof(DXF.DXFLine),
                          typeof(DXF.DXFAttdef),typeof(DXF.DXFTable),typeof(DXF.DXFLayout),typeof(DXF.DXFSeqend),
                          typeof(DXF.DXFSeqend),typeof(DXF.DXFSeqend),typeof(DXF.DXFSeqend),
                          typeof(DXF.DXFStyle),typeof(DXF.DXFDimStyle), typeof(DXF.DXFSortEntsTable),
                          typeof(DXF.DXFImageEnt),typeof(DXF.DXFImageDef),typeof(DXF.DXFACIS),typeof(DXF.DXFACIS),typeof(DXF.DXFACIS)};
    }
}
