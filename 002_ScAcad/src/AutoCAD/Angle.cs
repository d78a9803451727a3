/*
 * Provides radian constants for common angles, degree-to-radian conversion, and helpers that
 * measure a segment's direction in the world XY plane and the signed turn between two directions.
 * Delta on three points builds on Get for the legs p1→p2 and p2→p3, then hands both headings to
 * the two-angle Delta. The tolerance and the plane are single static instances shared by every
 * caller.
 */
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
    public static class Angle
    {
        public const double Ang000 = 0.0; // 0 Deg
        /// <summary>
        /// One degree in radians (π/180); Grd2Rad multiplies by this, so 90 becomes about 1.5708,
        /// matching Ang090.
        /// </summary>
        public const double Ang001 = 0.017453292519943295; // 1 Deg
        public const double Ang030 = 0.5235987755982988; // 30 Deg
        public const double Ang045 = 0.7853981633974483; // 45 Deg
        public const double Ang060 = 1.0471975511965976; // 60 Deg
        public const double Ang090 = 1.5707963267948966; // 90 Deg
        public const double Ang135 = 2.356194490192345; // 135 Deg
        public const double Ang150 = 2.6179938779914944; // 150 Deg
        public const double Ang180 = 3.141592653589793; // 180 Deg
        public const double Ang210 = 3.6651914291880923; // 210 Deg
        public const double Ang225 = 3.9269908169872414; // 225 Deg
        public const double Ang270 = 4.71238898038469; // 270 Deg
        public const double Ang315 = 5.497787143782138; // 315 Deg
        public const double Ang330 = 5.759586531581287; // 330 Deg
        public const double Ang360 = 6.283185307179586; // 360 Deg

        /// <summary>
        /// Turn at p2 between the heading p1→p2 and the heading p2→p3; a positive result is a
        /// counterclockwise turn.
        /// </summary>
        public static
        double
        Delta
        (
            Point3d p1,
            Point3d p2,
            Point3d p3
        )
        {
            return Delta(Get(p1, p2), Get(p2, p3));
        }

        public static
        double
        Delta
        (
            double ang1,
            double ang2
        )
        {
            // Adds a full turn to the smaller angle when the two are more than π apart, so the
            // result is the short way round. Example: ang1 = 350° (6.109), ang2 = 10° (0.175);
            // ang1 > ang2 + π, so ang2 becomes 6.458 and the result is 0.349 (+20°) rather than
            // -340°. With inputs in 0..2π, as Get returns, the result lies in -π..π.
            if (ang1 > ang2 + Ang180)
                ang2 += Ang360;
            else if (ang2 > ang1 + Ang180)
                ang1 += Ang360;

            return ang2 - ang1;
        }

        /// <summary>
        /// Shared tolerance of 1e-7 for both equal-point and equal-vector tests, exposed read-only
        /// through ArcTol.
        /// </summary>
        static Tolerance _ArcTol = new Tolerance(0.0000001, 0.0000001);
        public static
        Tolerance
        ArcTol
        {
            get
            {
                return _ArcTol;
            }
        }
        public static
        double
        Get
        (
            Point3d p1,
            Point3d p2
        )
        {
            // AngleOnPlane measures the vector counterclockwise from the plane's X axis about its
            // +Z normal, giving 0..2π; the Z part of the points is ignored.
            return p1.GetVectorTo(p2).AngleOnPlane(_Plane);
        }

        public static
        double
        Grd2Rad
        (
            double nAngleDec
        )
        {
            return nAngleDec * Angle.Ang001;
        }

        /// <summary>
        /// World XY plane through the origin with +Z normal; Get measures against it and WCS
        /// exposes it.
        /// </summary>
        static Plane _Plane = new Plane(new Point3d(0.0, 0.0, 0.0), new Vector3d(0.0, 0.0, 1.0));
        public static
        Plane
        WCS
        {
            get
            {
                return _Plane;
            }
        }
    }
}
