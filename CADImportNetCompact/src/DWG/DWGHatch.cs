using System;
using System.Collections.Generic;
using System.Drawing;
using CADImport;

namespace DWG
{
    /// <summary>
    /// DWG hatch entity class
    /// </summary>
    public class DWGHatch : DWGEntity
    {
        /// <summary>
        /// I, J, np and ns are shared counters and scratch values reused across steps; pf holds the
        /// flags of the boundary being read, for AddElem.
        /// </summary>
        private long np;
        private long ns;
        private int I;
        private int J;
        private int pType;
        private int pf;
        private CADHatch hatch;
        private CADCurvePolygon p;
        private HatchPatternData pData;
        private bool bulges;
        private bool pixSize;
        public Color gradientColor;

        private DWGReader reader;

        internal override void ReadEntityData(DWGReader reader)
        {
            // Stored so the helper readers below use the same reader and bit position.
            this.reader = reader;
            p = (CADCurvePolygon)Entity;
            // The same entity is viewed as both types. DoSolidHatch may later replace p and set
            // hatch to null, which turns off the pattern reading below.
            hatch = (CADHatch)Entity;
            CADImport.DPoint n;

            // Gradient data is present only for version values 6 and above.
            if ((int)Version >= 6)
            {
                long patBeginDef = reader.ReadBL(reader.Pointer); // bool
                reader.ReadBL(reader.Pointer); // background color
                reader.ReadBD(reader.Pointer); // unknown
                reader.ReadBD(reader.Pointer); // scale parameter
                J = (int)reader.ReadBL(reader.Pointer); // bool pattern is double
                reader.ReadBD(reader.Pointer); // pattern angle
                I = (int)reader.ReadBL(reader.Pointer); // number of pattern or gradient def.
                reader.ReadBS(reader.Pointer); // pixel size
                // With no pattern definition, a nonzero gradient count and J other than 1, the
                // rest of the hatch data is not read.
                if (patBeginDef == 0 && I != 0 && J != 1)
                    return;
                if (I != 0)
                {
                    // Skips 4 bits before the two colour records.
                    reader.Pointer += 4;
                    p.Color = RGB();
                    p.GradientColor = RGB();
                    I = reader.ReadBB(reader.Pointer); 
                    I = (I << 2) + reader.ReadBB(reader.Pointer); 
                    J = 0;
                    while (J < I)
                    {
                        p.GradientName += (char)reader.ReadRC(reader.Pointer);
                        J++;
                    }
                }
                // A pattern definition sets Color to int.MaxValue so References keeps the entity
                // colour; otherwise the gradient name is cleared.
                if (patBeginDef != 0)
                    Color = Int32.MaxValue; // bReg flag
                else
                    p.GradientName = "";
            }
            // -------- data for curve polygon table:
            n = new CADImport.DPoint(0, 0, reader.ReadBD(reader.Pointer));
            p.Elevation = n;
            p.Extrusion = reader.Read3D(reader.Pointer);
            hatch.HatchName = reader.ReadText(reader.Pointer);
            if (reader.ReadBit(reader.Pointer) != 0)
                DoSolidHatch(); // solid hatch flag
            reader.Pointer += 1; // used by gradient pattern something
            np = reader.ReadBL(reader.Pointer);
            pixSize = false;

            for (I = 0; I < np; I++)
            {
                pf = (int)reader.ReadBL(reader.Pointer); // flags
                // A new boundary list is added before its edges are read, because AddElem always
                // appends to the last list.
                p.BoundaryData.Add(new CAD2DBoundaryList());
                ((CAD2DBoundaryList)p.BoundaryData[p.BoundaryData.Count-1]).boundaryType = (byte)pf;
                // Any boundary with flag 4 means a pixel size value follows the pattern lines.
                if (!pixSize && (pf & 4) != 0)
                    pixSize = true;


                if ((pf & 2) == 0) // not polyline
                {
                    ns = reader.ReadBL(reader.Pointer); // number of segments
                    for (J = 0; J < ns; J++)
                    {
                        pType = reader.ReadRC(reader.Pointer); // get edge type
                        switch (pType)
                        {
                            case 1: // line
                                Line();
                                break;
                            case 2: // circular arc
                                Arc(true);
                                break;
                            case 3: // non circular arc
                                Arc(false);
                                break;
                            case 4: // spline
                                Spline();
                                break;
                        }
                    }
                }
                else // polyline
                {
                    Polyline();
                }
                reader.ReadBL(reader.Pointer); // number of boundary object handle
            }
            reader.ReadBS(reader.Pointer); // associative pattern flag
            reader.ReadBS(reader.Pointer); // hatch pattern doube flag

            // Null after DoSolidHatch, so solid fills skip the base point and pattern lines.
            if (hatch != null) // pattern fill
            {
                reader.Read2D(reader.Pointer); // base point
                reader.Pointer += 1; // bool associative
                np = reader.ReadBS(reader.Pointer); // number of pattern lines
                for (I = 0; I < np; I++)
                {
                    pData = new HatchPatternData();
                    hatch.HatchPatternData.Add(pData);
                    pData.isDash = false;
                    pData.lines = null;
                    // Converted from radians to degrees, e.g. pi/2 gives 90.
                    pData.lineAngle = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI);
                    pData.baseP = reader.Read2D(reader.Pointer);
                    pData.offset = reader.Read2D(reader.Pointer);
                    ns = reader.ReadBS(reader.Pointer);
                    pData.dashNum = (int)ns;
                    // A dash count of zero leaves a continuous line with lines null.
                    if (ns != 0)
                    {
                        pData.isDash = true;
                        pData.lines = new sgLines();
                        for (J = 0; J < ns; J++)
                            pData.lines.Ticks.Add((float)reader.ReadBD(reader.Pointer));
                    }
                }
            }
            if(pixSize)
                reader.ReadBD(reader.Pointer); // pixel size
            np = reader.ReadBL(reader.Pointer); // number of seed points
            for (I = 0; I < np; I++)
                reader.Read2RD(reader.Pointer); // seed point
        }
        // -----------------------------
        /// <summary>
        /// Add a boundary edge to the pixture
        /// </summary>
        /// <param name="elem">Added edge</param>
        private void AddElem(CAD2DCurve elem)
        {
            // Flag 0x20 drops the edge. Its data has already been read, so the stream position is
            // unaffected.
            if ((pf & 0x20) != 0) // not exported
            {
                elem = null;
                return;
            }
            ((System.Collections.IList)p.BoundaryData[p.BoundaryData.Count - 1]).Add(elem);
        }
        // -----------------------------
        /// <summary>
        /// Read 2D point data
        /// </summary>
        /// <returns>2D point data</returns>
        private CAD2DPoint ReadPoint()
        {
            double x = reader.ReadRD(reader.Pointer);
            double y = reader.ReadRD(reader.Pointer);
            return new CAD2DPoint(x, y);
        }
        // -----------------------------
        /// <summary>
        /// Read line boundary edge data
        /// </summary>
        private void Line()
        {
            CAD2DLine line = new CAD2DLine();
            line.StartPoint = ReadPoint(); // start point
            line.EndPoint = ReadPoint(); // end point
            AddElem(line);
        }
        // -----------------------------
        /// <summary>
        /// Read arc boundary edge data
        /// </summary>
        /// <param name="circ">Make circular arc</param>
        private void Arc(bool circ)
        {
            if (circ == true)
            {
                CAD2DArc arc = new CAD2DArc();
                arc.CenterPoint = ReadPoint(); // center point
                arc.radius = (float)reader.ReadBD(reader.Pointer); // radius
                arc.StartParam = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI); // start angle
                arc.EndParam = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI); // end angle
                arc.CounterClockWise = reader.ReadBit(reader.Pointer) != 0; // is counter clockwise
                AddElem(arc); // put func
            }
            else // non circular arc (ellipse)
            {
                CAD2DEllipse el = new CAD2DEllipse();
                el.CenterPoint = ReadPoint(); // center point
                el.majorPoint = ReadPoint(); // endpoint of major axis
                el.IsAngleInParam = false;
                // For this edge type, radius holds the axis length ratio, not a length.
                el.radius = (float)reader.ReadBD(reader.Pointer); // length ratio
                el.StartParam = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI); // start angle
                el.EndParam = (float)(reader.ReadBD(reader.Pointer) * 180 / Math.PI); // end angle
                el.CounterClockWise = reader.ReadBit(reader.Pointer) != 0; // is counter clockwise
                AddElem(el); // put func
            }
        }
        // -----------------------------
        /// <summary>
        /// Spline edge data
        /// </summary>
        private void Spline()
        {
            int i;
            bool rational;
            long numk, nump;
            CAD2DSpline sp = new CAD2DSpline();
            reader.ReadBL(reader.Pointer); // degree
            rational = reader.ReadBit(reader.Pointer) != 0; // is rational
            // The periodic bit is skipped.
            reader.Pointer += 1; // is periodic
            numk = reader.ReadBL(reader.Pointer); // num knots
            nump = reader.ReadBL(reader.Pointer); // num control points
            for (i = 0; i < numk; i ++) // knots
                sp.AddKnot(reader.ReadBD(reader.Pointer));
            for (i = 0; i < nump; i ++) // control points
            {
                sp.AddControl(ReadPoint());
                // Weights are read only to keep alignment; only control points are kept.
                if (rational) // weight
                {
                    reader.ReadBD(reader.Pointer);
                }
            }
            AddElem(sp);
        }
        // -----------------------------
        /// <summary>
        /// Pixture background color
        /// </summary>
        /// <returns>Background color</returns>
        private Color RGB()
        {
            // C# evaluates operands left to right, so the first byte is red, e.g. 0x10, 0x20, 0x30
            // give 0x102030. Then 22 bits are skipped, and the alpha is forced to 255.
            int rgb = (reader.ReadRC(reader.Pointer) << 16) + (reader.ReadRC(reader.Pointer) << 8) + reader.ReadRC(reader.Pointer); // RGB
            reader.Pointer += 22;
            return System.Drawing.Color.FromArgb(255, System.Drawing.Color.FromArgb(rgb));
        }
        // -----------------------------
        /// <summary>
        /// Polyline edge data
        /// </summary>
        private void Polyline()
        {
            bulges = reader.ReadBit(reader.Pointer) != 0; // has bulges
            reader.Pointer += 1; // closed flag
            ns = reader.ReadBL(reader.Pointer); // num vertices
            CAD2DPolyline pl = new CAD2DPolyline();
            // Counting down only sets the number of passes; vertices are still added in file
            // order.
            for (long k = ns - 1; k >= 0; k--)
            {
                pl.AddVertex(ReadPoint()); // read vertice
                if (bulges) // and bulge
                    pl.AddBulge((float)reader.ReadBD(reader.Pointer));
            }
            AddElem(pl);
        }
        // -----------------------------
        private void DoSolidHatch() // solid fill
        {
            // The hatch becomes a plain curve polygon. Entity now points at the new object, and
            // hatch null stops pattern reading in ReadEntityData.
            p = new CADCurvePolygon();
            p.AssignEntity(hatch);
            hatch = null;
            Entity = p;
            reader.Converter.OnCreate(p);
        }
        // -----------------------------
    }
}
