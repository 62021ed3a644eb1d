/*
 * Reads a spline from the DWG stream into a CADSpline: knots, control points and fit points. Bit 2
 * of the scenario value marks fit data: end tangents and a fit count. Bit 1 marks control data:
 * the periodic flag, a knot count, a control count and a weights flag. The counts are read first
 * and the lists afterwards, in the order knots, controls, fits. Any count whose block is absent
 * stays 0, so its loop reads nothing.
 */
using CADImport;

namespace DWG
{
    /// <summary>
    /// Класс, описывающий объект dwg-файла AcDbSpline
    /// </summary>
    public class DWGSpline : DWGEntity
    {
        internal override void ReadEntityData(DWGReader reader)
        {
            int scenario;
            int fitCount = 0;
            int controlCount = 0;
            int knotCount = 0;
            float knot = 0;
            DPoint fit, control;
            bool hasWeights = false;
            CADSpline pline = (CADSpline)this.Entity;

            scenario = reader.ReadBS(reader.Pointer);
            reader.ReadBS(reader.Pointer); // curve degree
            // The leading double in this block is read but not stored.
            if ((scenario & 2) != 0)
            {
                reader.ReadBD(reader.Pointer);
                pline.BeginningTangent = reader.Read3D(reader.Pointer); //beginning tangent vector
                pline.EndingTangent = reader.Read3D(reader.Pointer); //ending tangent vector
                fitCount = (int)reader.ReadBL(reader.Pointer); // number of fit points
            }
            if ((scenario & 1) != 0)
            {
                // Single bits around the periodic flag are skipped, as is a following pair of
                // doubles.
                reader.Pointer += 1;
                pline.Closed = reader.ReadBit(reader.Pointer) != 0; // periodic
                reader.Pointer += 1;
                reader.Read2D(reader.Pointer);
                knotCount = (int)reader.ReadBL(reader.Pointer); // number of knots
                controlCount = (int)reader.ReadBL(reader.Pointer); // number of control points
                hasWeights = reader.ReadBit(reader.Pointer) != 0;
            }
            for (int index = 0; index < knotCount; index++)
            {
                // Knots are narrowed to float before storing.
                knot = (float)reader.ReadBD(reader.Pointer); //knot value
                pline.Knots.Add(knot);
            }
            for (int index = 0; index < controlCount; index++)
            {
                control = reader.Read3D(reader.Pointer); // control points
                pline.Controls.Add(control);
                // When a weight is present, it follows each control point. It is consumed to stay
                // aligned but not kept.
                if (hasWeights) // weight
                    reader.ReadBD(reader.Pointer);
            }
            for (int index = 0; index < fitCount; index++)
            {
                fit = reader.Read3D(reader.Pointer); // fit point
                pline.Fit.Add(fit);
            }
            // True when there are more fit points than control points. For example, a fit-only
            // spline with 5 fits and 0 controls gives true.
            pline.IsByAngles = fitCount > controlCount;
        }
    }
}
