using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
    public static class Pline
    {
        /// <summary>
        /// The vertices of a curve, its arcs divided into steps of nAngle degrees (0: the drawing's cleanup setting).
        /// </summary>
        public static Point3dCollection GetPoints(Curve oCurve, double nAngle)
        {
            return new PlineSegmentCollection(oCurve).GetSegments(nAngle).GetVertices();
        }

        /// <summary>
        /// Builds a complete segment collection on every call and keeps only its Clockwise flag.
        /// </summary>
        public static bool IsClockwise(Curve oCurve)
        {
            return new PlineSegmentCollection(oCurve).Clockwise;
        }
    }
}
