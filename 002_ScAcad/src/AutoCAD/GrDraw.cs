using System.Linq;
using AcGe = Autodesk.AutoCAD.Geometry;
using AcDb = Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
    /// <summary>
    /// Static class that provides functions to draw temporarily objects that disappear when a command terminates.
    /// </summary>
    public static class GrDraw
    {
        /// <summary>
        /// Draws a line between two points
        /// </summary>
        /// <param name="ptPoint1">First point</param>
        /// <param name="ptPoint2">Second point</param>
        /// <param name="nColor">Color</param>
        /// <param name="doHighlight">Should the line be highlited</param>
        public static void Line(AcGe.Point3d ptPoint1, AcGe.Point3d ptPoint2, int nColor = 7, bool doHighlight = true)
        {
            // The vector is drawn straight away and no reference to it is kept.
            new GrVector(nColor, ptPoint1, ptPoint2, doHighlight).Draw();
        }

        /// <summary>
        /// Draws a line segment
        /// </summary>
        /// <param name="oSeg">The line segment</param>
        /// <param name="nColor">Color</param>
        /// <param name="doHighlight">Should the line be highlited</param>
        public static void Line(PlineSegment oSeg, int nColor = 7, bool doHighlight = true)
        {
            // Only the segment's endpoints are used, and they are drawn through the point
            // overload.
            Line(oSeg.Start, oSeg.End, nColor, doHighlight);
        }

        /// <summary>
        /// Draws a polyline from given set of points
        /// </summary>
        /// <param name="oPoints">A set of points</param>
        /// <param name="isClosed">Is the polyline closed</param>
        /// <param name="nColor">Color</param>
        /// <param name="doHighlight">Should the line be highlited</param>
        public static GrVectorCollection Polyline(AcGe.Point3dCollection oPoints, bool isClosed = false, int nColor = 7, bool doHighlight = true)
        {
            // The collection is returned as well as drawn, so the caller keeps a reference to the
            // drawn vectors.
            GrVectorCollection oVectors = new GrVectorCollection(nColor, oPoints, isClosed, doHighlight);
            oVectors.Draw();
            return oVectors;
        }

        /// <summary>
        /// Draws a polyline from given set of line segments
        /// </summary>
        /// <param name="oSegs">A set of line segments</param>
        /// <param name="nColor">Color</param>
        /// <param name="doHighlight">Should the line be highlited</param>
        public static GrVectorCollection Polyline(PlineSegmentCollection oSegs, int nColor = 1, bool doHighlight = true)
        {
            // The default color here and in the curve overload is 1, unlike the point overload,
            // which defaults to 7.
            GrVectorCollection oVectors = new GrVectorCollection(nColor, oSegs, doHighlight);
            oVectors.Draw();
            return oVectors;
        }

        /// <summary>
        /// Draws a polyline from given DB curve
        /// </summary>
        /// <param name="oPoly">The curve</param>
        /// <param name="nColor">Color</param>
        /// <param name="doHighlight">Should the line be highlited</param>
        public static GrVectorCollection Polyline(AcDb.Curve oPoly, int nColor = 1, bool doHighlight = true)
        {
            // Closedness comes from the curve itself rather than a parameter, so a closed curve is
            // drawn with its closing edge.
            GrVectorCollection oVectors = new GrVectorCollection(nColor, Pline.GetPoints(oPoly, 0d), oPoly.Closed, doHighlight);
            oVectors.Draw();
            return oVectors;
        }

        /// <summary>
        /// Shows a + graphical item with default settings
        /// </summary>
        /// <param name="ptPoint"></param>
        /// <param name="nColor"></param>
        /// <param name="nSize"></param>
        public static void ShowCross(AcGe.Point2d ptPoint, int nColor = 1, double nSize = 1)
        {
            // The 2D point is lifted to elevation zero, so the cross is always drawn in the Z=0
            // plane whatever the current view.
            ShowCross(ptPoint.To3d(0d), nColor, nSize);
        }

        /// <summary>
        /// Shows a + graphical item with default settings
        /// </summary>
        /// <param name="ptPoint"></param>
        /// <param name="nColor"></param>
        /// <param name="nSize"></param>
        public static void ShowCross(AcGe.Point3d ptPoint, int nColor = 1, double nSize = 1)
        {
            // Unlike the Polyline overloads, the cross collection is not returned, so the caller
            // gets no reference to it.
            GrVectorCollection col = new GrVectorCollection();
            col.AddCross(ptPoint, nColor, nSize * - 1);
            col.Draw();
        }
    }
}
