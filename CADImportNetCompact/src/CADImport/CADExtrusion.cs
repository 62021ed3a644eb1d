/*
 * Converts 3D points between world coordinates and a frame whose Z axis follows a given normal,
 * and builds CADMatrix values from that frame. DoNewAutoCADAxes derives unit, mutually
 * perpendicular axes using the helpers Vector (cross product) and Ort (normalize). DoPreExtrusion
 * expresses a point in those axes, and DoExtrusion applies the transposed mapping, which undoes
 * it. MatFromExtr and GetViewTwistMatrix pack the same axes into a matrix together with a rotation
 * about the normal.
 */
using System;
using HPGL2;
using System.Windows.Forms;
using Math = System.Math;

namespace CADImport
    {
    public class CADExtrusion
        {
        // ############################
        public static DPoint Ort(DPoint P)
            {
            double Modul;
            DPoint Result = new DPoint();

            // Dividing by the length turns (3,0,4) into (0.6,0,0.8); a zero vector gives 0/0, so
            // every component is NaN.
            Modul = Math.Sqrt(P.X * P.X + P.Y * P.Y + P.Z * P.Z);
            Result.X = P.X / Modul;
            Result.Y = P.Y / Modul;
            Result.Z = P.Z / Modul;
            return Result;
            }
        // #####################################
        public static void DoPreExtrusion(ref DPoint P, DPoint N)
            {
            DPoint Old = new DPoint(0, 0, 0);
            DPoint UX = new DPoint();
            DPoint UY = new DPoint();
            DPoint UZ = new DPoint();

            DoNewAutoCADAxes(N, ref UX, ref UY, ref UZ);
            // Each component is P dotted with one local axis, so P equal to UX yields (1,0,0).
            Old.X = P.X * UX.X + P.Y * UX.Y + P.Z * UX.Z;
            Old.Y = P.X * UY.X + P.Y * UY.Y + P.Z * UY.Z;
            Old.Z = P.X * UZ.X + P.Y * UZ.Y + P.Z * UZ.Z;
            P = Old;
            }
        // #####################################
        public static void DoNewAutoCADAxes(DPoint V, ref DPoint UX, ref DPoint UY, ref DPoint UZ)
            {
            // When the normal lies near the Z axis, crossing it with world Z would give a
            // near-zero vector, so world Y is used instead. Example: V = (0,0,1) gives UX (1,0,0),
            // UY (0,1,0) and UZ (0,0,1).
            if ((Math.Abs(V.X) < CADConst.one_64) && (Math.Abs(V.Y) < CADConst.one_64))
                { UX = Ort(Vector(new DPoint(0, 1, 0), V)); }
            else
                { UX = Ort(Vector(new DPoint(0, 0, 1), V)); };
            // V × UX is perpendicular to both and completes the triple; V need not be unit length
            // because each axis goes through Ort.
            UY = Ort(Vector(V, UX));
            UZ = Ort(V);
            }
        // #########################
        public static void DoExtrusion(ref DPoint P, DPoint N)
            {
            DPoint Old = new DPoint(0, 0, 0);
            DPoint UX = new DPoint(1, 0, 0);
            // Mapping the world basis through DoPreExtrusion yields the transposed axes, so the
            // dot products below map local coordinates back to world.
            DoPreExtrusion(ref UX, N);
            DPoint UY = new DPoint(0, 1, 0);
            DoPreExtrusion(ref UY, N);
            DPoint UZ = new DPoint(0, 0, 1);
            DoPreExtrusion(ref UZ, N);

            UX = Ort(UX);
            UY = Ort(UY);
            UZ = Ort(UZ);
            Old.X = P.X * UX.X + P.Y * UX.Y + P.Z * UX.Z;
            Old.Y = P.X * UY.X + P.Y * UY.Y + P.Z * UY.Z;
            Old.Z = P.X * UZ.X + P.Y * UZ.Y + P.Z * UZ.Z;
            P = Old;
            }
        // ########################
        static DPoint Vector(DPoint P1, DPoint P2)
            {
            DPoint Result = new DPoint();

            // Computes P1 × P2, and swapping the arguments negates the result, e.g. (0,1,0) ×
            // (0,0,1) = (1,0,0).
            Result.X = P1.Y * P2.Z - P1.Z * P2.Y;
            Result.Y = P1.Z * P2.X - P1.X * P2.Z;
            Result.Z = P1.X * P2.Y - P1.Y * P2.X;
            return Result;
            }
        // ##################
        static DPoint reverse(DPoint P)
            {
            return new DPoint(-P.X, -P.Y, -P.Z);
            }
        // ###################
        static void Part(int I, DPoint A, ref CADMatrix Result)
            {
            Result.data[0, I] = A.X;
            Result.data[1, I] = A.Y;
            Result.data[2, I] = A.Z;
            Result.data[3, I] = 0;
            }
        // ##########################
        public static CADMatrix MatFromExtr(DPoint P, float Angle)
            {
            CADMatrix Result;
            CADMatrix Old = new CADMatrix();

            DPoint Unit;
            DPoint UnitX;
            DPoint UnitY;
            DPoint UnitZ;

            Unit = Ort(P);
            UnitX = new DPoint(1, 0, 0);
            UnitY = new DPoint(0, 1, 0);
            UnitZ = new DPoint(0, 0, 1);

            // Part stores each result as a column, so row r of Old holds local axis r.
            DoPreExtrusion(ref UnitX, Unit);
            DoPreExtrusion(ref UnitY, Unit);
            DoPreExtrusion(ref UnitZ, Unit);

            Part(0, UnitX, ref Old);
            Part(1, UnitY, ref Old);
            Part(2, UnitZ, ref Old);

            // Converts degrees to radians; 90 gives cos ≈ 0 and sin 1, so rows 0 and 1 start (0,1)
            // and (-1,0).
            double ang = (Angle * Math.PI / 180);
            double dif = Math.Cos(ang);
            ang = Math.Sin(ang);
            Result = new CADMatrix();
            Result.data[0, 0] = (float)dif;
            Result.data[0, 1] = (float)ang;
            Result.data[1, 0] = (float)-ang;
            Result.data[1, 1] = (float)dif;
            Result.data[2, 2] = 1;
            // The rotation is MatXMat's first argument, and the product is what is returned.
            Old = CADMatrix.MatXMat(Result, Old);
            return Old;
            }
        // ###################################
        public static DPoint TurnAroundOfVector(DPoint APoint, DPoint AVect, double AAngle)
            {
            double Ux, Uy, Uz;
            double Ox, Oy, Oz;
            double Cs, Sn;
            double a;
            DPoint Result = APoint;

            // Tiny angles and zero-length axes leave the coordinates unchanged.
            if (Math.Abs(AAngle) < CADConst.accuracy)
                { return Result; };
            Ux = AVect.X;
            Uy = AVect.Y;
            Uz = AVect.Z;
            Ox = APoint.X;
            Oy = APoint.Y;
            Oz = APoint.Z;
            // Cosine and sine are rounded to float precision.
            Cs = (float)Math.Cos(AAngle);
            Sn = (float)Math.Sin(AAngle);

            a = Ux * Ux + Uz * Uz + Uy * Uy;
            if (a == 0) return Result;
            // The axis is normalized unless it is already unit length. Example: axis (0,0,1),
            // angle π/2 and point (1,0,0) give (0,1,0).
            if (a != 1)
                {
                a = (float)Math.Sqrt(a);
                Ux = Ux / a;
                Uy = Uy / a;
                Uz = Uz / a;
                }
            Result.X = Ox * (Ux * Ux * (1 - Cs) + Cs) +
                       Oy * (Ux * Uy * (1 - Cs) - Uz * Sn) +
                       Oz * (Ux * Uz * (1 - Cs) + Uy * Sn);
            Result.Y = Ox * (Ux * Uy * (1 - Cs) + Uz * Sn) +
                       Oy * (Uy * Uy * (1 - Cs) + Cs) +
                       Oz * (Uy * Uz * (1 - Cs) - Ux * Sn);
            Result.Z = Ox * (Ux * Uz * (1 - Cs) - Uy * Sn) +
                       Oy * (Uy * Uz * (1 - Cs) + Ux * Sn) +
                       Oz * (Uz * Uz * (1 - Cs) + Cs);
            return Result;
            }
        // ########################################
        public static CADMatrix GetViewTwistMatrix(DPoint ADirect, float AAngle)
            {
            DPoint UX = new DPoint();
            DPoint UY = new DPoint();
            DPoint UZ = new DPoint();
            CADMatrix R = new CADMatrix();

            R.IdentityMat();
            DoNewAutoCADAxes(ADirect, ref UX, ref UY, ref UZ);
            // Only the in-plane axes turn about the normal, by the negated converted angle.
            UX = TurnAroundOfVector(UX, UZ, -CADConst.Radian(AAngle));
            UY = TurnAroundOfVector(UY, UZ, -CADConst.Radian(AAngle));
            // Unlike MatFromExtr, the axes fill columns here.
            R.data[0, 0] = UX.X; R.data[1, 0] = UX.Y; R.data[2, 0] = UX.Z;
            R.data[0, 1] = UY.X; R.data[1, 1] = UY.Y; R.data[2, 1] = UY.Z;
            R.data[0, 2] = UZ.X; R.data[1, 2] = UZ.Y; R.data[2, 2] = UZ.Z;
            return R;
            }
        // #################################
        public static DPoint Reverse(DPoint P)
            {
            return new DPoint(-P.X, -P.Y, -P.Z);
            }
        // ###################################
        }

    }
