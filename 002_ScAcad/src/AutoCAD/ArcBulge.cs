/*
 * Computes polyline bulge values, where the bulge is the tangent of a quarter of an arc's included
 * angle and is negative for clockwise arcs. It can start from three points, a centre and
 * direction, a curve, or an arc. Each overload shifts the start angle down by 2π when needed so
 * the sweep is positive before the tangent is taken.
 */
using System;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
    public static class ArcBulge
    {
        public static double GetBulge(Point3d ptStart, Point3d ptMid, Point3d ptEnd)
        {
            LineSegment3d oLine = new LineSegment3d(ptStart, ptEnd);
            // Collinear points describe a straight segment, whose bulge is 0.
            if (oLine.IsOn(ptMid)) return 0.0;
            return GetBulge(new CircularArc3d(ptStart, ptMid, ptEnd));
        }
        public static double GetBulge(Point3d ptStart, Point3d ptEnd, Point3d ptCen, bool isClockwise)
        {
            double nStartAngle = ptCen.GetVectorTo(ptStart).AngleOnPlane(Angle.WCS);
            double nEndAngle = ptCen.GetVectorTo(ptEnd).AngleOnPlane(Angle.WCS);
            // Makes end minus start the positive sweep: start 3π/2 and end π/2 become -π/2 and π,
            // a sweep of π, so the bulge is tan(π/4) = 1, a semicircle.
            if (nStartAngle > nEndAngle) nStartAngle -= Math.PI * 2.0;
            // A clockwise arc covers the remaining part of the circle. A counter-clockwise sweep
            // of π/2 becomes 3π/2, giving tan(3π/8) ≈ 2.414, which is then negated.
            double nBulge = Math.Tan((isClockwise ? Math.PI * 2.0 - (nEndAngle - nStartAngle) : nEndAngle - nStartAngle) / 4);
            return nBulge * (isClockwise ? -1.0 : 1.0);
        }
        public static double GetBulge(this Point3d ptStart, Point3d ptEnd, Curve oCurve)
        {
            Point3d ptMid = Points.Mid(ptStart, ptEnd);
            Point3d ptArc = oCurve.GetClosestPointTo(ptMid, false);
            // The curve point closest to the chord midpoint serves as the arc's middle point. A
            // distance of zero means the curve runs through the midpoint, so the segment is
            // treated as straight.
            if (ptArc.DistanceTo(ptMid) > 0) return GetBulge(new CircularArc3d(ptStart, ptArc, ptEnd));
            else return 0.0;
        }
        public static double GetBulge(Point3d ptStart, Point3d ptEnd, CircularArc3d oArc)
        {
            Plane oPlane = oArc.GetPlane();
            double nStartAngle = oArc.Center.GetVectorTo(ptStart).AngleOnPlane(oPlane);
            double nEndAngle = oArc.Center.GetVectorTo(ptEnd).AngleOnPlane(oPlane);
            if (nStartAngle > nEndAngle) nStartAngle -= Math.PI * 2.0;
            // An arc whose plane normal points down runs clockwise when seen from +Z, so its bulge
            // is negated.
            return Math.Tan((nEndAngle - nStartAngle) / 4) * (oArc.Normal.Z < 0 ? -1.0 : 1.0);
        }
        public static double GetBulge(CircularArc3d oArc)
        {
            double nStartAngle = oArc.StartAngle;
            double nEndAngle = oArc.EndAngle;
            if (nStartAngle > nEndAngle) nStartAngle -= Math.PI * 2.0;
            return Math.Tan((nEndAngle - nStartAngle) / 4) * (oArc.Normal.Z < 0 ? -1.0 : 1.0);
        }
        public static double GetBulge(this Arc oArc)
        {
            double nStartAngle = oArc.StartAngle;
            double nEndAngle = oArc.EndAngle;
            if (nStartAngle > nEndAngle) nStartAngle -= Math.PI * 2.0;
            // No normal check is made here, so the sign follows only the start and end angles.
            return Math.Tan((nEndAngle - nStartAngle) / 4);
        }
    }
}
