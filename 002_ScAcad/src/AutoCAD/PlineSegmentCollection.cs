/*
 * Turns AutoCAD curves or point lists into an ordered list of PlineSegment items, answers
 * geometric questions about that path, and writes it back as a lightweight polyline or a result
 * buffer. Lines, arcs, circles and lightweight polylines map directly to segments. Old-style 2D
 * and 3D polylines first get one zero-length placeholder per vertex, which FinalizeOldPoly then
 * joins to the next start. Ellipses and splines are sampled and refined by Divide, using
 * tolerances from the drawing's cleanup settings. Many members look segments up by Id, so Ids must
 * match list positions; ReIndex and Reverse restore that after edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

using Acap = Autodesk.AutoCAD.ApplicationServices;
using Acgi = Autodesk.AutoCAD.GraphicsInterface;

namespace braraVia.AutoCAD
{
    /// <summary>
    /// List order is path order: each segment's End is meant to coincide with the next segment's
    /// Start. Closed-ness is not stored anywhere; it is computed from the first start and the last
    /// end.
    /// </summary>
    public class PlineSegmentCollection : List<PlineSegment>
    {

        #region Private-Funktionen

        /// <summary>
        /// Approximates a curve by points in three passes. First it samples at a fixed arc-length
        /// step. Then it splits every chord whose midpoint strays too far from the curve. Last,
        /// when a deviation tolerance is set, it drops points that barely bend the path. nNumParts
        /// only sets the initial sampling density.
        /// </summary>
        private static Point3dCollection Divide(Curve oCurve, int nNumParts)
        {
            // Both tolerances come from the drawing's cleanup settings. Only the chord tolerance
            // gets a fallback, because the refinement loop below can only stop if it is positive.
            var settings = braraVia.StadtCAD.CleanupSettings.FromDwg;
            var fTolDev = settings.TolaranceDeviation;
            var fTolChordSpline = settings.ToleranceChordToSpline;
            if (fTolChordSpline <= 0.0)
                fTolChordSpline = braraVia.StadtCAD.CleanupSettings.Standard.ToleranceChordToSpline;   //ohne Toleranz endet die Teilung nie

            double fTolChord;
            // The total curve length is taken as the distance at the end parameter, so sampling
            // covers the whole curve from start to end.
            double fLenAll = oCurve.GetDistanceAtParameter(oCurve.EndParam);
            // Each part is sampled ten times. For example, length 100 and nNumParts 4 give a step
            // of 2.5, so samples fall at 0, 2.5, …, 97.5: 40 points before the end point is added.
            double fStep = fLenAll * (0.1 / nNumParts);
            double fIndex = 0;
            var lstTemp = new Point3dCollection();
            var lstPoints = new Point3dCollection();
            // A do-while ensures the start point is sampled even when the curve has zero length.
            do
            {
                lstPoints.Add(oCurve.GetPointAtDist(fIndex));
                fIndex += fStep;
            } while (fIndex < fLenAll);

            // The last sample usually falls short of the end. A closed curve gets its start point
            // repeated, so the point list returns to its beginning.
            if (oCurve.Closed)
                lstPoints.Add(oCurve.StartPoint);
            else
                lstPoints.Add(oCurve.EndPoint);

            lstTemp = new Point3dCollection();
            // Builds lstTemp from the refined chords. A chord that passes adds only its first
            // point; the second point arrives as the next chord's first point. Chords of zero
            // length add nothing.
            for (int i = 0; i < lstPoints.Count - 1; i++)
            {
                var pt1 = lstPoints[i];
                var pt2 = lstPoints[i + 1];
                fStep = pt1.DistanceTo(pt2);
                if (0 < fStep)
                {
                    var ptMid = pt1.Mid(pt2);
                    var ptClose = oCurve.GetClosestPointTo(ptMid, false);
                    // A chord is refined when the gap between its midpoint and the curve is at
                    // least chord length times the tolerance. For example, with a chord of 2 and a
                    // tolerance of 0.01, a gap of 0.02 or more triggers the split.
                    if (ptMid.DistanceTo(ptClose) >= fStep * fTolChordSpline)
                    {
                        bool isLoop = true;
                        var lstTempLocal = new List<Point3d>();
                        var lstPointsLocal = new List<Point3d>();
                        lstTempLocal.Add(pt1);
                        lstTempLocal.Add(pt2);
                        // Each pass replaces every failing chord p1–p2 with p1 and the curve point
                        // nearest its midpoint. Passes repeat until a full pass splits nothing, so
                        // chords shrink until each one meets the tolerance.
                        while (isLoop)
                        {
                            lstPointsLocal.Clear();
                            isLoop = false;
                            for (int j = 0; j < lstTempLocal.Count - 1; j++)
                            {
                                Point3d p1 = lstTempLocal[j];
                                Point3d p2 = lstTempLocal[j+1];
                                fTolChord = p1.DistanceTo(p2);
                                if(0<fTolChord)
                                {
                                    Point3d pm = p1.Mid(p2);
                                    Point3d pc = oCurve.GetClosestPointTo(pm,false);
                                    if (pm.DistanceTo(pc) >= fTolChord * fTolChordSpline)
                                    {
                                        lstPointsLocal.Add(p1);
                                        lstPointsLocal.Add(pc);
                                        isLoop = true;
                                    }
                                    else
                                        lstPointsLocal.Add(p1);
                                }
                            }

                            // lstPointsLocal never receives the chord's end point, and it may hold
                            // repeats. Consecutive duplicates are dropped here and pt2 is
                            // appended, so the next pass again spans pt1 to pt2.
                            lstTempLocal.Clear();
                            lstTempLocal.Add(lstPointsLocal[0]);
                            foreach (var p1 in lstPointsLocal)
                            {
                                if (p1.DistanceTo(lstTempLocal[lstTempLocal.Count - 1]) > 0.0)
                                    lstTempLocal.Add(p1);
                            }
                            lstTempLocal.Add(pt2);
                        }

                        // The refined run includes pt2. The next outer chord starts with pt2
                        // again, and the dedupe pass below removes that repeat.
                        lstTempLocal.ForEach(ptPoint => lstTemp.Add(ptPoint));
                    }
                    else
                        lstTemp.Add(pt1);
                }
            }

            // Removes consecutive duplicate points. Repeats come from split chords and from the
            // closing point.
            lstPoints.Clear();
            lstPoints.Add(lstTemp[0]);
                for (int i = 1; i < lstTemp.Count; i++)
            {
                if (lstPoints[lstPoints.Count - 1].DistanceTo(lstTemp[i]) > 0.0)
                    lstPoints.Add(lstTemp[i]);
            }

            // When the last chord passed refinement, only its first point was kept. For an open
            // curve the true end point is therefore appended here if it is missing.
            if (!oCurve.Closed
                    && lstPoints[lstPoints.Count - 1].DistanceTo(oCurve.EndPoint) > 0.0)
                lstPoints.Add(oCurve.EndPoint);


            // Point thinning: a point is removed when it lies within fTolDev of the midpoint of
            // its two neighbours. For example, (0,0), (1,0.01), (2,0) with fTolDev 0.05 loses the
            // middle point, because its distance to (1,0) is 0.01.
            if (0 < fTolDev)
            {
                if (oCurve.Closed)
                {
                    // On closed curves the neighbour indices wrap. At the last index the
                    // neighbours are 0 and 1; at the second-to-last index the far neighbour is 0.
                    // After a removal, i is decremented so the same position is tested again
                    // against its new neighbour.
                    for (int i = 0; i < lstPoints.Count; i++)
                    {
                        int i1 = i + 1;
                        int i2 = i + 2;
                        if (i == lstPoints.Count - 1)
                        {
                            i1 = 0;
                            i2 = 1;
                        }
                        else if (i == lstPoints.Count - 2)
                            i2 = 0;

                        var pt1 = lstPoints[i].Mid(lstPoints[i2]);
                        var pt2 = lstPoints[i1];
                        if (pt1.DistanceTo(pt2) < fTolDev)
                        {
                            lstPoints.RemoveAt(i1);
                            i--;
                        }
                    }
                }
                else
                {
                    // On open curves the first and last points are never candidates for removal,
                    // so both ends of the curve are kept.
                    for (int i = 0; i < lstPoints.Count - 2; i++)
                    {
                        var pt1 = lstPoints[i].Mid(lstPoints[i + 2]);
                        var pt2 = lstPoints[i + 1];
                        if (pt1.DistanceTo(pt2) < fTolDev)
                        {
                            lstPoints.RemoveAt(i + 1);
                            i--;
                        }
                    }
                }
            }

            return lstPoints;
        }

        #endregion

        /// <summary>
        /// Records which kind of source built the collection; BornBy exposes it. Read(Curve) sets
        /// nothing for curve types it does not handle, so this initializer leaves None in that
        /// case.
        /// </summary>
        private PlineSegmentSourceType _BornBy = PlineSegmentSourceType.None;

        #region Constructors

        public PlineSegmentCollection()
        {
            _BornBy = PlineSegmentSourceType.None;
        }
        public PlineSegmentCollection(Circle oCircle)
        {
            Read(oCircle);
        }
        public PlineSegmentCollection(Polyline2d oPoly)
        {
            Read(oPoly);
        }
        public PlineSegmentCollection(Polyline3d oPoly)
        {
            Read(oPoly);
        }
        public PlineSegmentCollection(Polyline oPoly)
        {
            Read(oPoly);
        }
        /// <summary>
        /// Opens the object read-only in a transaction from Objects.StartTransaction. Any Curve
        /// goes through the type dispatch in Read(Curve); a non-curve object leaves the collection
        /// empty with source None.
        /// </summary>
        public PlineSegmentCollection(ObjectId oObj)
        {
            using (Transaction _tr = Objects.StartTransaction(oObj))
            {
                var oEnt = _tr.GetObject(oObj, OpenMode.ForRead) as Curve;
                if (oEnt != null)
                    Read(oEnt);
                else
                    _BornBy = PlineSegmentSourceType.None;
                _tr.Commit();
            }
        }
        public PlineSegmentCollection(Curve oCurve)
        {
            Read(oCurve);
        }
        /// <summary>
        /// Each consecutive pair of points becomes a straight segment whose Id is the index of its
        /// first point. For example, three points give segments 0 and 1. A single point gives one
        /// zero-length segment, and an empty list gives an empty collection.
        /// </summary>
        public PlineSegmentCollection(Point2dCollection lstPoints)
        {
            _BornBy = PlineSegmentSourceType.FromPointList;
            if (2 <= lstPoints.Count)
            {
                for (int nLoop = 0; nLoop < lstPoints.Count - 1; nLoop++)
                {
                    var ptS = lstPoints[nLoop];
                    var ptE = lstPoints[nLoop + 1];
                    Add(new PlineSegment(ptS, ptE, 0.0, nLoop));
                }
            }
            else if (lstPoints.Count == 1)
            {
                var ptS = lstPoints[0];
                var ptE = lstPoints[0];
                Add(new PlineSegment(ptS, ptE, 0.0, 0));
            }
        }
        /// <summary>
        /// Same construction as the Point2dCollection overload, but the points keep their Z values.
        /// </summary>
        public PlineSegmentCollection(IList<Point3d> lstPoints)
        {
            _BornBy = PlineSegmentSourceType.FromPointList;
            int nCount = lstPoints.Count;
            if (2 <= nCount)
            {
                for (int nLoop = 0; nLoop < nCount - 1; nLoop++)
                {
                    var ptS = lstPoints[nLoop];
                    var ptE = lstPoints[nLoop + 1];
                    Add(new PlineSegment(ptS, ptE, 0.0, nLoop));
                }
            }
            else if (nCount == 1)
            {
                var ptS = lstPoints[0];
                var ptE = lstPoints[0];
                Add(new PlineSegment(ptS, ptE, 0.0, 0));
            }
        }
        /// <summary>
        /// Rebuilds lstOld by asking each non-zero-length segment to split itself with GetSegments
        /// at the given angle step. The angle is given in degrees: 0 means use the drawing setting,
        /// and if that is also 0, 5 degrees is used. The conversion below turns 5 degrees into
        /// about 0.0873 radians.
        /// </summary>
        public PlineSegmentCollection(PlineSegmentCollection lstOld, double reaAngDist)
        {
            if (reaAngDist == 0.0)
                reaAngDist = braraVia.StadtCAD.CleanupSettings.FromDwg.AngleOfArcSegments;
            if (reaAngDist == 0.0)
                reaAngDist = 5.0;              //5 Grad für alle Polylines, die keine Einstellungen erhalten.
            reaAngDist = (reaAngDist / 180.0) * Math.PI;
            foreach (PlineSegment oSeg in lstOld)
            {
                if (!oSeg.IsZeroLength)
                    oSeg.GetSegments(reaAngDist).ForEach(oNew => Add(oNew));
            }
            // Segments from different sources arrive with their own numbering, so they are
            // renumbered 0..Count-1.
            ReIndex();
        }

        #endregion

        #region Privat

        /// <summary>
        /// Dispatch on the runtime type. Polyline is tested first, before the old-style polyline
        /// types. A curve of any other type adds no segments.
        /// </summary>
        private void Read(Curve oCurve)
        {
            if (oCurve is Polyline)
                Read(oCurve as Polyline);
            else if (oCurve is Polyline2d)
                Read(oCurve as Polyline2d);
            else if (oCurve is Polyline3d)
                Read(oCurve as Polyline3d);
            else if (oCurve is Circle)
                Read(oCurve as Circle);
            else if (oCurve is Line)
                Read(oCurve as Line);
            else if (oCurve is Arc)
                Read(oCurve as Arc);
            else if (oCurve is Ellipse)
                Read(oCurve as Ellipse);
            else if (oCurve is Spline)
                Read(oCurve as Spline);
        }
        /// <summary>
        /// Expects one placeholder segment per vertex whose Start is the vertex position. Each
        /// placeholder's end is set to the next placeholder's start. A closed curve wraps its last
        /// segment back to the first start; an open curve drops the last placeholder, since its
        /// vertex is already the previous segment's end. For example, 4 vertices give 3 segments
        /// when open and 4 when closed.
        /// </summary>
        private void FinalizeOldPoly(Curve oCurve)
        {
            for (int nLoop = 0; nLoop < LastIndex; nLoop++)
            {
                var oSeg = this[nLoop];
                oSeg.SetPoints(oSeg.Start, this[nLoop + 1].Start);
            }
            if (oCurve.Closed)
            {
                var oSeg = this[LastIndex];
                oSeg.SetPoints(oSeg.Start, this[0].Start);
            }
            else
                RemoveAt(LastIndex);
        }
        /// <summary>
        /// A single segment carries the whole arc through the bulge returned by oArc.GetBulge().
        /// </summary>
        private void Read(Arc oArc)
        {
            _BornBy = PlineSegmentSourceType.FromArc;
            Add(new PlineSegment(oArc.StartPoint, oArc.EndPoint, oArc.GetBulge(), 0));
        }
        private void Read(Ellipse oEllipse)
        {

            _BornBy = PlineSegmentSourceType.FromEllipse;
            // The ellipse is sampled with nNumParts 4. For a closed ellipse the repeated start
            // point is removed first, so the closing segment added below is not doubled.
            var lstPointsLocal = Divide(oEllipse,4);
            if (lstPointsLocal[lstPointsLocal.Count - 1].IsEqualTo(lstPointsLocal[0]))
                lstPointsLocal.RemoveAt(lstPointsLocal.Count - 1);
            for (int i = 0; i < lstPointsLocal.Count - 1; i++)
            {
                // Each chord gets a bulge computed by GetBulge from its two points and the
                // ellipse, so consecutive sample points are joined by arcs rather than straight
                // lines.
                Add(new PlineSegment(lstPointsLocal[i], lstPointsLocal[i + 1], 
                            lstPointsLocal[i].GetBulge(lstPointsLocal[i + 1], oEllipse),i));
            }
            if (oEllipse.Closed)
            {
                Add(new PlineSegment(lstPointsLocal[lstPointsLocal.Count - 1], lstPointsLocal[0],
                        lstPointsLocal[lstPointsLocal.Count - 1].GetBulge(lstPointsLocal[0], oEllipse), lstPointsLocal.Count - 1));
            }
        }
        private void Read(Spline oSpline)
        {
            _BornBy = PlineSegmentSourceType.FromSpline;
            // Sampling density follows the spline's control points, or its fit points when it has
            // no control points. Segments stay straight with bulge 0.
            int cnt = oSpline.NumControlPoints;
            if (cnt == 0)
                cnt = oSpline.NumFitPoints;
            var lstPointsLocal = Divide(oSpline,cnt);
            for (int i = 0; i < lstPointsLocal.Count - 1; i++)
            {
                Add(new PlineSegment(lstPointsLocal[i], lstPointsLocal[i + 1], 0.0, i));
            }
            // A closing chord is added only when the sampled points do not already return to the
            // first point.
            if (oSpline.Closed && !lstPointsLocal[lstPointsLocal.Count - 1].IsEqualTo(lstPointsLocal[0]))
            {
                Add(new PlineSegment(lstPointsLocal[lstPointsLocal.Count - 1], lstPointsLocal[0], 0.0, lstPointsLocal.Count - 1));
            }
        }
        private void Read(Line oLine)
        {
            _BornBy = PlineSegmentSourceType.FromLine;
            Add(new PlineSegment(oLine.StartPoint, oLine.EndPoint, 0.0, 0));
        }
        private void Read(Polyline2d oPoly)
        {
            _BornBy = PlineSegmentSourceType.From2dPolyline;
            // Every vertex is flattened to the polyline's elevation, so all segments share one Z
            // value.
            var oPolyType = oPoly.PolyType;
            double nElevationLocal = oPoly.Elevation;
            int nID = 0;
            try
            {
                using (Transaction _tr = Objects.StartTransaction(oPoly))
                {
                    if (oPolyType == Poly2dType.SimplePoly)
                    {
                        // Enumerating the polyline may yield ObjectIds or vertex objects, and both
                        // are handled. Each vertex becomes a zero-length placeholder carrying its
                        // bulge, and it is disposed once read.
                        foreach (var oVert in oPoly)
                        {
                            Vertex2d vt;
                            if (oVert is ObjectId)
                                vt = _tr.GetObject((ObjectId)oVert, OpenMode.ForRead) as Vertex2d;
                            else
                                vt = oVert as Vertex2d;
                            var pt = new Point3d(vt.Position.X, vt.Position.Y, nElevationLocal);
                            Add(new PlineSegment(pt, pt, vt.Bulge, nID));
                            vt.Dispose();
                            nID++;
                        }
                    }
                    else if (oPolyType == Poly2dType.FitCurvePoly)
                    {
                        foreach (var oVert in oPoly)
                        {
                            Vertex2d vt;
                            if (oVert is ObjectId)
                                vt = _tr.GetObject((ObjectId)oVert, OpenMode.ForRead) as Vertex2d;
                            else
                                vt = oVert as Vertex2d;
                            var pt = new Point3d(vt.Position.X, vt.Position.Y, nElevationLocal);
                            // In fit-curve polylines only curve-fit and simple vertices become
                            // placeholders. nID counts only the kept vertices, so the Ids stay
                            // contiguous.
                            if ((vt.VertexType == Vertex2dType.CurveFitVertex)
                                || (vt.VertexType == Vertex2dType.SimpleVertex))
                            {
                                Add(new PlineSegment(pt, pt, vt.Bulge, nID));
                                nID++;
                            }
                            vt.Dispose();
                        }
                    }
                    else if ((oPolyType == Poly2dType.CubicSplinePoly)
                                || (oPolyType == Poly2dType.QuadSplinePoly))
                    {
                        foreach (var oVert in oPoly)
                        {
                            Vertex2d vt;
                            if (oVert is ObjectId)
                                vt = _tr.GetObject((ObjectId)oVert, OpenMode.ForRead) as Vertex2d;
                            else
                                vt = oVert as Vertex2d;
                            var pt = new Point3d(vt.Position.X, vt.Position.Y, nElevationLocal);
                            double nBulge = vt.Bulge;
                            // In spline polylines only spline-fit vertices are kept. A fit vertex
                            // at the same position as the previous placeholder updates that
                            // placeholder's bulge instead of adding a zero-length duplicate.
                            if (vt.VertexType == Vertex2dType.SplineFitVertex)
                            {
                                int nCount = Count;
                                if (0 < nCount)
                                {
                                    var oSeg = this[nCount - 1];
                                    if (oSeg.Start.DistanceTo(pt) == 0.0)
                                    {
                                        oSeg.Bulge = nBulge;
                                        // The updated segment is stored back at the same list
                                        // position.
                                        this[nCount - 1] = oSeg;
                                    }
                                    else
                                    {
                                        Add(new PlineSegment(pt, pt, nBulge, nID));
                                        nID++;
                                    }
                                }
                                else
                                {
                                    Add(new PlineSegment(pt, pt, nBulge, nID));
                                    nID++;
                                }
                            }
                            vt.Dispose();
                        }
                    }

                    // The placeholders become real segments only here, inside the try block. An
                    // exception before this point is caught below, leaving the collection holding
                    // whatever unjoined placeholders had been added.
                    FinalizeOldPoly(oPoly);
                    _tr.Commit();
                }
            }
            catch (Exception exc)
            {
                // The exception is swallowed, and the message is kept only in a local variable.
                string msg = exc.Message;
            }
        }
        private void Read(Polyline3d oPoly)
        {
            _BornBy = PlineSegmentSourceType.From3dPolyline;
            var oPolyType = oPoly.PolyType;
            int nID = 0;
            try
            {
                using (Transaction _tr = Objects.StartTransaction(oPoly))
                {
                    // Simple 3D polylines contribute every vertex. Other 3D polylines contribute
                    // only their fit vertices. All segments are straight, because 3D vertices
                    // carry no bulge.
                    if (oPolyType == Poly3dType.SimplePoly)
                    {
                        foreach (var oVert in oPoly)
                        {
                            PolylineVertex3d vt;
                            if (oVert is ObjectId)
                                vt = _tr.GetObject((ObjectId)oVert, OpenMode.ForRead) as PolylineVertex3d;
                            else
                                vt = oVert as PolylineVertex3d;
                            Add(new PlineSegment(vt.Position, vt.Position, 0.0, nID));
                            vt.Dispose();
                            nID++;
                        }
                    }
                    else
                    {
                        foreach (var oVert in oPoly)
                        {
                            PolylineVertex3d vt;
                            if (oVert is ObjectId)
                                vt = _tr.GetObject((ObjectId)oVert, OpenMode.ForRead) as PolylineVertex3d;
                            else
                                vt = oVert as PolylineVertex3d;
                            if (vt.VertexType == Vertex3dType.FitVertex)
                            {
                                Add(new PlineSegment(vt.Position, vt.Position, 0.0, nID));
                                nID++;
                            }
                        }
                    }
                    FinalizeOldPoly(oPoly);
                    _tr.Commit();
                }
            }
            catch (Exception exc)
            {
                string msg = exc.Message;
            }
        }
        /// <summary>
        /// Four quarter-circle arcs at 0, 90, 180 and 270 degrees run counterclockwise. A bulge is
        /// the tangent of a quarter of the included angle, so 90 degrees gives tan(22.5°) = √2 − 1
        /// ≈ 0.4142. The last arc ends at ptV1, which makes the collection Closed.
        /// </summary>
        private void Read(Circle oCircle)
        {
            _BornBy = PlineSegmentSourceType.FromCircle;
            double nRadius = oCircle.Radius;
            var ptCenter = oCircle.Center;
            var ptV1 = Points.Polar(ptCenter, 0.0, nRadius);
            var ptV2 = Points.Polar(ptCenter, Math.PI / 2.0, nRadius);
            var ptV3 = Points.Polar(ptCenter, Math.PI, nRadius);
            var ptV4 = Points.Polar(ptCenter, Math.PI * 1.5, nRadius);
            var nBulge = Math.Sqrt(2.0) - 1;

            Add(new PlineSegment(ptV1, ptV2, nBulge, 0));
            Add(new PlineSegment(ptV2, ptV3, nBulge, 1));
            Add(new PlineSegment(ptV3, ptV4, nBulge, 2));
            Add(new PlineSegment(ptV4, ptV1, nBulge, 3));
        }
        /// <summary>
        /// One segment per vertex pair, with Id equal to the first vertex index. A closed polyline
        /// adds a segment from the last vertex back to vertex 0, using the last vertex's bulge. For
        /// example, 4 vertices give 3 segments when open and 4 when closed.
        /// </summary>
        private void Read(Polyline oPoly)
        {
            _BornBy = PlineSegmentSourceType.FromPolyline;
            int nNMax = oPoly.NumberOfVertices - 1;
            for (int nLoop = 0; nLoop <= nNMax - 1; nLoop++)
            {
                Add(new PlineSegment(oPoly.GetPoint3dAt(nLoop), oPoly.GetPoint3dAt(nLoop + 1),
                                     oPoly.GetBulgeAt(nLoop), nLoop));
            }
            if (oPoly.Closed)
                Add(new PlineSegment(oPoly.GetPoint3dAt(nNMax), oPoly.GetPoint3dAt(0),
                                     oPoly.GetBulgeAt(nNMax), Count));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Shoelace area over segment chord endpoints, corrected by each arc segment's own Area.
        /// The term Start.Y*End.X − Start.X*End.Y is the negative of the usual cross product. For
        /// example, the counterclockwise unit square (0,0), (1,0), (1,1), (0,1) sums to −2, giving
        /// area 1.
        /// </summary>
        public double Area
        {
            get
            {
                double nAreaLocal = 0.0;
                double nAreaArcs = 0.0;
                foreach (PlineSegment oSeg in this)
                {
                    // Zero-length segments add nothing to either sum.
                    if (!oSeg.IsZeroLength)
                    {
                        nAreaLocal += (oSeg.Start.Y * oSeg.End.X - oSeg.Start.X * oSeg.End.Y);
                        if (oSeg.IsArc)
                            nAreaArcs += oSeg.Area;
                    }
                }
                // An open path is closed with an implicit chord from the last end back to the
                // first start, so it is measured as if closed.
                if (!Closed)
                    nAreaLocal += (Last.End.Y * First.Start.X - Last.End.X * First.Start.Y);

                // Arc corrections are subtracted when the sum is positive (clockwise in this sign
                // order) and added otherwise. The final Abs makes the result independent of
                // direction.
                nAreaLocal = (Math.Abs(nAreaLocal) * 0.5) + ((nAreaLocal > 0.0) ? -nAreaArcs : nAreaArcs);
                return Math.Abs(nAreaLocal);
            }
        }
        public PlineSegmentSourceType BornBy => _BornBy;
        public Point3d Centroid => Empty ? new Point3d() : MidPoints.Mid();
        public double ChordLength => Empty ? 0.0 : this.Sum(oSeg => oSeg.ChordLength);
        /// <summary>
        /// Orientation from the same sign convention as Area: a positive sum means clockwise.
        /// Closed paths with arcs include arc midpoints (mode −0.5), so bulges affect the result.
        /// Otherwise mode −1 uses chord vertices without zero-length segments. One segment or none
        /// reports false.
        /// </summary>
        public bool Clockwise
        {
            get
            {
                if (Count > 1)
                {
                    double lSum = 0.0;
                    var lstPointsLocal = GetVertices(Closed && HasBulges ? -0.5 : -1.0);
                    for (int nLoop = 0; nLoop <= lstPointsLocal.Count - 2; nLoop++)
                        lSum += (lstPointsLocal[nLoop].Y * lstPointsLocal[nLoop + 1].X -
                                 lstPointsLocal[nLoop].X * lstPointsLocal[nLoop + 1].Y);
                    lSum += (lstPointsLocal[lstPointsLocal.Count - 1].Y * lstPointsLocal[0].X -
                                     lstPointsLocal[lstPointsLocal.Count - 1].X * lstPointsLocal[0].Y);

                    return lSum > 0.0 ? true : false;
                }
                else
                    return false;
            }
            set
            {
                // Setting a different orientation reverses the whole path, which also reverses
                // each segment and renumbers the Ids.
                if (value != Clockwise)
                    Reverse();
            }
        }
        public bool Closed
        {
            // Closure requires an exact zero distance, with no tolerance. A single segment whose
            // end meets its own start is still not Closed.
            get { return Count >= 2 && this[0].Start.DistanceTo(this[LastIndex].End) == 0.0; }
            set
            {
                // Closing adds a straight segment from the last end to the first start. Opening
                // keeps removing the last segment for as long as the path still tests as closed.
                if (value)
                {
                    if (!Closed)
                        Add(new PlineSegment(Last.End, First.Start, 0.0, Count));
                }
                else
                    while (Closed)
                        RemoveAt(LastIndex);
            }
        }
        /// <summary>
        /// Reports every repeated occurrence of a vertex after its first appearance. For example,
        /// vertices A, B, A, A give A, A. For a closed path GetVertices(0) omits the closing end,
        /// so the shared start and end point is not counted.
        /// </summary>
        public Point3dCollection DoubledPoints
        {
            get
            {
                var lstResult = new Point3dCollection();
                var lstLocal = new Point3dCollection();
                foreach (Point3d ptLocal in GetVertices(0.0))
                {
                    if (lstLocal.Contains(ptLocal))
                        lstResult.Add(ptLocal);
                    else
                        lstLocal.Add(ptLocal);
                }
                return lstResult;
            }
        }
        /// <summary>
        /// Like DoubledPoints, but each repeated point is listed once. For example, A, B, A, A
        /// gives A.
        /// </summary>
        public Point3dCollection DoubledPointsDistinct
        {
            get
            {
                var lstResult = new Point3dCollection();
                var lstLocal = new Point3dCollection();
                foreach (Point3d ptLocal in GetVertices(0.0))
                {
                    if (lstLocal.Contains(ptLocal))
                    {
                        if (!lstResult.Contains(ptLocal))
                            lstResult.Add(ptLocal);
                    }
                    else
                        lstLocal.Add(ptLocal);
                }
                return lstResult;
            }
        }
        public double Elevation
        {
            // Reads the Z of the first start only. The setter passes the value to every segment's
            // Flatten.
            get { return Count > 0 ? this[0].Start.Z : 0.0; }
            set { ForEach(oSeg => oSeg.Flatten(value)); }
        }
        public bool Empty => Count == 0;
        public Extents3d Extents
        {
            get
            {
                if (Empty)
                    return new Extents3d();
                else
                {
                    // Starts from the first segment's box and grows it by each segment's box. An
                    // empty collection returns a default Extents3d.
                    var oExt = this[0].Extents;
                    for (int i = 0; i < Count; i++)
                    {
                        var oSeg = this[i];
                        oExt.AddExtents(oSeg.Extents);
                    }
                    return oExt;
                }
            }
        }
        public PlineSegment First => Empty ? null : this[0];
        public PlineErrorData GeometricErrors
        {
            // Computes both DoubledPoints and SelfIntersects on every access.
            get { return new PlineErrorData(DoubledPoints, SelfIntersects); }
        }
        public bool HasBulges
        {
            get
            {
                foreach (PlineSegment oSeg in this)
                    if (oSeg.IsArc)
                        return true;
                return false;
            }
        }
        public bool HasDoubledPoints => DoubledPoints.Count > 0;
        public bool HasGeometricErrors => NumberOfErrors > 0;
        public bool HasSelfIntersects => SelfIntersects.Count > 0;
        public bool HasZeroSegments => this.Any(oSeg => oSeg.IsZeroLength);
        /// <summary>
        /// Neighbourhood is decided by Id, not by list position or geometry. On a closed path the
        /// first and the last Id (Count−1) are also neighbours.
        /// </summary>
        public bool IsNeighbour(PlineSegment oFirst, PlineSegment oSecond)
        {
            if (Closed)
                return oFirst.Id == oSecond.Id - 1 || oFirst.Id == oSecond.Id + 1 ||
                            (oFirst.Id == 0 && oSecond.Id == Count - 1) ||
                            (oSecond.Id == 0 && oFirst.Id == Count - 1);
            else
                return oFirst.Id == oSecond.Id - 1 || oFirst.Id == oSecond.Id + 1;
        }
        public PlineSegment Last => Empty ? null : this[LastIndex];
        public int LastIndex => Empty ? -1 : Count - 1;
        /// <summary>
        /// Compares the last segment's start, not its end, with the first start.
        /// </summary>
        public bool LastPointOnFirst =>
            Count >= 2 && this[LastIndex].Start.Equals(this[0].Start);

        public double Length => Empty ? 0.0 : this.Sum(oSeg => oSeg.Length);
        public Point3dCollection MidPoints
        {
            get
            {
                var lstPoints = new Point3dCollection();
                ForEach(oSeg => lstPoints.Add(oSeg.Mid));
                return lstPoints;
            }
        }
        public int NumberOfDoubledPoints => DoubledPoints.Count;
        public int NumberOfErrors => NumberOfSelfIntersectings + NumberOfDoubledPoints;
        public int NumberOfSelfIntersectings => SelfIntersects.Count;
        /// <summary>
        /// A closed path has as many vertices as segments, and an open path has one more. For
        /// example, 3 open segments give 4 vertices.
        /// </summary>
        public int NumberOfVertices
        {
            get
            {
                if (Empty)
                    return 0;
                else if (Closed)
                    return Count;
                else
                    return Count + 1;
            }
        }
        public int NumberOfZeroSegments => this.Count(oSeg => oSeg.IsZeroLength);
        /// <summary>
        /// Tests every pair of non-zero-length segments, so the cost grows with the square of
        /// Count. HasSelfIntersects, NumberOfSelfIntersectings and NumberOfErrors each run this
        /// again. Points where adjacent segments merely touch are filtered out.
        /// </summary>
        public Point3dCollection SelfIntersects
        {
            get
            {
                var lstResult = new Point3dCollection();
                bool isClosed = Closed;
                bool isNeighbour = false;
                int nCount = Count;
                int nLast = nCount - 1;
                if (nCount > 1)
                {
                    for (int nLoop1 = 0; nLoop1 < nCount-1; nLoop1++)
                    {
                        var oSeg1 = this[nLoop1];
                        if (oSeg1.IsZeroLength) continue;
                    
                        for (int nLoop2 = nLoop1 + 1; nLoop2 < nCount; nLoop2++)
                        {
                            var oSeg2 = this[nLoop2];
                            if (oSeg2.IsZeroLength) continue;

                            // Because nLoop1 < nLoop2 throughout, adjacency means consecutive
                            // indices, plus the first–last pair when the path is closed.
                            if (isClosed)
                                isNeighbour = (nLoop1 == nLoop2 - 1 || nLoop1 == nLoop2 + 1 ||
                                               (nLoop1 == 0 && nLoop2 == nLast) ||
                                               (nLoop2 == 0 && nLoop1 == nLast));
                            else
                                isNeighbour = (nLoop1 == nLoop2 - 1 || nLoop1 == nLoop2 + 1);

                            var points = oSeg1.IntersectWith(oSeg2);
                            if (points != null)
                                foreach (var point in points)
                                {
                                    // For neighbours, a point is reported unless it is the first
                                    // segment's end, or the shared wrap joint of segment 0 and the
                                    // last segment. For other pairs, a point is dropped only when
                                    // it is an endpoint of both segments.
                                    if (isNeighbour ? ((!oSeg1.End.Equals(point)) && (!(oSeg1.Start.Equals(point) &&
                                                    oSeg2.End.Equals(point)) || !(nLoop1==0 && nLoop2==nLast )))
                                            : (!(point.Equals(oSeg1.Start) || point.Equals(oSeg1.End))
                                                || (!point.Equals(oSeg2.End) && !point.Equals(oSeg2.Start))))
                                        lstResult.Add(point);
                                }
                        }
                    }
                }
                return lstResult;
            }
        }
        public Point3d Start => Empty ? new Point3d() : First.Start;
        public Point3d End => Empty ? new Point3d() : Last.End;
        /// <summary>
        /// Segment starts in order; an open path also gets the final end. A closed path does not
        /// repeat its first point.
        /// </summary>
        public Point3dCollection Vertices
        {
            get
            {
                var lstPoints = new Point3dCollection();
                if (!Empty)
                {
                    ForEach(oSeg => lstPoints.Add(oSeg.Start));
                    if (!Closed)
                        lstPoints.Add(Last.End);
                }
                return lstPoints;
            }
        }
        /// <summary>
        /// Interleaves each segment's start and midpoint. An open path appends the final end.
        /// SameAs uses this list to compare shapes.
        /// </summary>
        public Point3dCollection VerticesAndMids
        {
            get
            {
                var lstPoints = new Point3dCollection();
                if (!Empty)
                {
                    ForEach(oSeg =>
                    {
                        lstPoints.Add(oSeg.Start);
                        lstPoints.Add(oSeg.Mid);
                    });
                    if (!Closed)
                        lstPoints.Add(Last.End);
                }
                return lstPoints;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// One nested list per vertex, holding group code 10 (the point) and 42 (the bulge). An
        /// open path adds its end point with bulge 0. An empty collection yields null rather than
        /// an empty buffer.
        /// </summary>
        public ResultBuffer AsResultBuffer()
        {
            ResultBuffer rbVertices = null;
            if (!Empty)
            {
                rbVertices = new ResultBuffer();
                foreach (PlineSegment oSeg in this)
                {
                    rbVertices.ListBegin();
                    rbVertices.Add(new TypedValue(10, oSeg.Start));
                    rbVertices.Add(new TypedValue(42, oSeg.Bulge));
                    rbVertices.ListEnd();
                }
                if (!Closed)
                {
                    rbVertices.ListBegin();
                    rbVertices.Add(new TypedValue(10, Last.End));
                    rbVertices.Add(new TypedValue(42, 0.0));
                    rbVertices.ListEnd();
                }
            }
            return rbVertices;
        }
        /// <summary>
        /// Removes zero-length segments. If the path was open and its last segment was among those
        /// removed, that segment is appended again so the path keeps its end point. Ids are
        /// renumbered afterwards.
        /// </summary>
        public void CleanDoubles()
        {
            if (!Empty)
            {
                var oLast = Last;
                bool bDoAdd = !Closed;
                RemoveAll(oSeg => oSeg.IsZeroLength);
                if (bDoAdd && !Contains(oLast))
                    Add(oLast);
                ReIndex();
            }
        }
        public void CleanDoublesByTolerance()
        {
            CleanDoublesByTolerance(braraVia.StadtCAD.CleanupSettings.FromDwg.ToleranceDoubled);
        }
        /// <summary>
        /// Removes segments whose chord is shorter than nTolerance. For example, with 0.001 a chord
        /// of 0.0005 goes. An arc whose ends coincide has chord 0 and is removed too. The
        /// last-segment handling matches CleanDoubles.
        /// </summary>
        public void CleanDoublesByTolerance(double nTolerance)
        {
            if (!Empty)
            {
                var oLast = Last;
                bool bDoAdd = !Closed;

                RemoveAll(oSeg => oSeg.ChordLength < nTolerance);

                if (bDoAdd && !Contains(oLast))
                    Add(oLast);
                ReIndex();
            }
        }
        public void Close()
        {
            if (!Closed)
                Closed = true;
        }
        /// <summary>
        /// Returns the point nearest ptPoint, searching each segment's Curve3d and keeping the
        /// smallest distance. On ties the earlier segment wins. An empty collection returns ptPoint
        /// unchanged.
        /// </summary>
        public Point3d ClosestPointTo(Point3d ptPoint)
        {
            if (!Empty)
            {
                var ptClose = this[0].Curve3d.GetClosestPointTo(ptPoint).Point;
                var dDist = ptClose.DistanceTo(ptPoint);

                for (int nLoop = 1; nLoop < Count; nLoop++)
                {
                    var ptTemp = this[nLoop].Curve3d.GetClosestPointTo(ptPoint);
                    if (ptTemp.Point.DistanceTo(ptPoint) < dDist)
                    {
                        ptClose = ptTemp.Point;
                        dDist = ptClose.DistanceTo(ptPoint);
                    }
                }
                return ptClose;
            }
            else
                return ptPoint;
        }
        /// <summary>
        /// Computes the closest point on every segment and sorts by distance, so the first entry is
        /// the nearest segment. An empty collection returns a default PointOnSegment3d.
        /// </summary>
        public PointOnSegment3d ClosestSegmentTo(Point3d ptPoint)
        {
            if (!Empty)
            {
                var lstResult = new List<PointOnSegment3d>();
                ForEach(oSegItem => lstResult.Add(new PointOnSegment3d(oSegItem.Curve3d.GetClosestPointTo(ptPoint), oSegItem)));
                lstResult.Sort(delegate (PointOnSegment3d oSeg1, PointOnSegment3d oSeg2)
                {
                    Point3d ptClose = oSeg1.Curve.Point;
                    double dDist = ptClose.DistanceTo(ptPoint);
                    return dDist.CompareTo(oSeg2.Curve.Point.DistanceTo(ptPoint));
                });
                return lstResult[0];
            }
            else
                return new PointOnSegment3d();
        }
        /// <summary>
        /// A point on any segment counts as contained. Otherwise a horizontal ray runs from the
        /// point to one unit left of the extents, and its crossings with segments that reach this Y
        /// value are counted. An odd count means inside: a point in a square's interior crosses
        /// only the left edge, so the count is 1 and the result is true.
        /// </summary>
        public bool Contains(Point3d ptPoint)
        {
            if (Count >= 2)
            {
                //Wenn ein oSeg.IsOn bereits trifft dann true
                if (this.Any(oSeg => oSeg.IsOn(ptPoint)))
                    return true;
                else
                {
                    bool bMeets = false;
                    var oLineTemp = new LineSegment3d(ptPoint, new Point3d(Extents.MinPoint.X - 1.0, ptPoint.Y, ptPoint.Z));
                    var enmMeets = MeetsOrdinate(ptPoint.Y);
                    if (enmMeets != null && enmMeets.Count() > 0)
                    {
                        var lstTemp = new Point3dCollection();
                        foreach (PlineSegment oSeg in enmMeets)
                        {
                            var arrTemp = oSeg.IntersectWith(oLineTemp);
                            if (arrTemp != null && arrTemp.Length > 0)
                            {
                                foreach (var pt in arrTemp)
                                    lstTemp.Add(pt);
                            }
                        }
                        bMeets=!braraVia.Common.Convert.IsEven(lstTemp.Count);
                    }
                    return bMeets;
                }
            }
            else
                return false;
        }
        /// <summary>
        /// When areas and lengths are exactly equal, the shapes are compared instead: every vertex
        /// and arc midpoint of this path must appear in the other's list. Otherwise every vertex
        /// and arc midpoint of the other path must lie inside or on this one. Either collection
        /// being empty gives false.
        /// </summary>
        public bool Contains(PlineSegmentCollection oOtherSegs)
        {
            if (Empty || oOtherSegs.Empty)
                return false;
            else
            {
                bool bResult = true;
                var lstGeom = oOtherSegs.GetVertices(-0.5);
                if (Area == oOtherSegs.Area && Length == oOtherSegs.Length)
                {
                    var lstTemp = GetVertices(-0.5);
                    foreach (Point3d ptGeom in lstTemp)
                    {
                        if (!lstGeom.Contains(ptGeom))
                        {
                            bResult = false;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (Point3d ptGeom in lstGeom)
                    {
                        if (!Contains(ptGeom))
                        {
                            bResult = false;
                            break;
                        }
                    }
                }
                return bResult;
            }
        }
        /// <summary>
        /// Each segment start becomes a 2D vertex, converted on the plane from Angle.WCS, with its
        /// bulge and zero widths. A closed path sets the Closed flag instead of repeating its first
        /// point; an open path adds the last end with bulge 0. The elevation comes from the first
        /// start's Z.
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.Polyline Create()
        {
            var oPline = new Autodesk.AutoCAD.DatabaseServices.Polyline();
            var oPL = Angle.WCS;
            int nLoop = 0;
            for (; nLoop < Count; nLoop++)
            {
                var oSeg = this[nLoop];
                oPline.AddVertexAt(nLoop, oSeg.Start.Convert2d(oPL), oSeg.Bulge, 0, 0);
            }
            if (Closed)
                oPline.Closed = true;
            else
            {
                var oSeg = this[LastIndex];
                oPline.AddVertexAt(nLoop, oSeg.End.Convert2d(oPL), 0, 0, 0);
            }
            oPline.Elevation = Elevation;
            return oPline;
        }
        /// <summary>
        /// Appends to model space of the current database. With no transaction passed in, it uses
        /// the top transaction if there is one. Otherwise it locks the document, runs its own
        /// transaction and commits it. It returns ObjectId.Null when empty, or when the polyline
        /// would have fewer than two vertices.
        /// </summary>
        public ObjectId Draw(Transaction _tr)
        {
            var oResult = ObjectId.Null;
            if (!Empty)
            {
                if (_tr != null)
                {
                    BlockTable oBT = _tr.GetObject(Docs.CurrentDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord oBTR = _tr.GetObject(oBT[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    var oPoly = this.Create();
                    if (oPoly != null && oPoly.NumberOfVertices>1)
                    {
                        oBTR.AppendEntity(oPoly);
                        _tr.AddNewlyCreatedDBObject(oPoly, true);
                        oResult = oPoly.ObjectId;
                        oPoly.Dispose(); oPoly = null;
                    }

                    // Downgrades the model-space record to read once the entity is added, before
                    // releasing both table objects.
                    oBTR.DowngradeOpen();
                    oBTR.Dispose(); oBTR = null;
                    oBT.Dispose(); oBT = null;
                }
                else if ((_tr = Docs.CurrentTM.TopTransaction) != null)
                    oResult = Draw(_tr);
                else
                {
                    var oDoc = Docs.CurrentDoc;
                    using (Acap.DocumentLock dlLock = oDoc.LockDocument())
                    {
                        using (Transaction _trLocal = oDoc.TransactionManager.StartTransaction())
                        {
                            oResult = Draw(_trLocal);
                            _trLocal.Commit();
                        }
                        dlLock.Dispose();
                    }
                }
            }
            return oResult;
        }
        /// <summary>
        /// The position is found by Id through IndexOf, so Ids must match positions. A closed path
        /// wraps from last to first; an open path returns null past the end.
        /// </summary>
        public PlineSegment FindNext(PlineSegment oSeg)
        {
            if (!Empty)
            {
                int nIndex = IndexOf(oSeg);
                if (nIndex == LastIndex && !Closed)
                    return null;
                else if (nIndex == LastIndex)
                    return this[0];
                else
                    return this[nIndex + 1];
            }
            else
                return null;
        }
        /// <summary>
        /// Mirror of FindNext: a closed path wraps from first to last, and an open path returns
        /// null before the start.
        /// </summary>
        public PlineSegment FindPrev(PlineSegment oSeg)
        {
            if (!Empty)
            {
                int nIndex = IndexOf(oSeg);
                if (nIndex == 0 && !Closed)
                    return null;
                else if (nIndex == 0)
                    return Last;
                else
                    return this[nIndex - 1];
            }
            else
                return null;
        }

        /// <summary>
        /// Findet die Segmente zwischen den gegebenen Punkten
        /// </summary>
        /// <param name="ptStart">Startpunkt</param>
        /// <param name="ptEnde">Endpunkt</param>
        /// <param name="oDir">-1 Richtung entgegen der Objektrichtung; +1 Richtung wie Objekt; Point3d Richtung anhand dieses Punkts bestimmen;
        ///                  null Per Maus bestimmen;</param>
        public PlineSegmentCollection GetSegments(Point3d ptStart, Point3d ptEnde, object oDir = null)
        {
            // A closed path has two ways from one point to the other: oSegs1 runs forward along
            // the path, and oSegs2 runs the other way round. oDir then picks one of them. An open
            // path has a single answer.
            var oResult = new PlineSegmentCollection();
            if (Closed)
            {
                var oSegStart = ClosestSegmentTo(ptStart);
                var oSegEnd = ClosestSegmentTo(ptEnde);
                var oSegs1 = new PlineSegmentCollection();
                var oSegs2 = new PlineSegmentCollection();
                // The code compares Parameter with the segment Id: a larger value means the picked
                // point lies past that segment's start. When both points fall on one segment,
                // oSegs1 is just the piece between them, and oSegs2 goes round the rest of the
                // ring.
                if (oSegStart.Segment.Id == oSegEnd.Segment.Id)
                {
                    bool isSwapped = oSegStart.Parameter > oSegEnd.Parameter;
                    if (isSwapped)
                    {
                        PointOnSegment3d oSegTemp = oSegStart;
                        oSegStart = oSegEnd;
                        oSegEnd = oSegTemp;
                    }
                    if (isSwapped)
                        oSegs1.Add(new PlineSegment(oSegEnd.Curve.Point, oSegStart.Curve.Point, oSegStart.Segment, 0));
                    else
                        oSegs1.Add(new PlineSegment(oSegStart.Curve.Point, oSegEnd.Curve.Point, oSegStart.Segment, 0));

                    var oSegTmp = oSegEnd.Segment;
                    oSegs2.Add(new PlineSegment((oSegEnd.Parameter > oSegTmp.Id) ? oSegEnd.Curve.Point : oSegTmp.Start, oSegTmp.End, oSegTmp, 0));
                    // Walks forward from the end segment through FindNext, cloning whole segments
                    // until it reaches the start segment again. The loop ends only if the start
                    // segment's Id is reached.
                    do
                    {
                        oSegTmp = FindNext(oSegTmp);
                        if (oSegTmp.Id != oSegStart.Segment.Id)
                            oSegs2.Add(oSegTmp.Clone());
                    }
                    while (oSegTmp.Id != oSegStart.Segment.Id);
                    oSegTmp = oSegStart.Segment;
                    if (oSegStart.Parameter > oSegTmp.Id)
                        oSegs2.Add(new PlineSegment(oSegTmp.Start, oSegStart.Curve.Point, oSegTmp, 0));

                    // Unless the points were swapped, oSegs2 is reversed so it starts at ptStart.
                    // Reverse also renumbers the segments.
                    if (isSwapped)
                        oSegs2.ReIndex();
                    else
                        oSegs2.Reverse();
                }
                else
                {
                    // With different segments, oSegs1 runs from the start point forward to the end
                    // point. It is made of a partial first segment, whole middle segments and a
                    // partial last segment.
                    var oSegTmp = oSegStart.Segment;
                    oSegs1.Add(new PlineSegment((oSegStart.Parameter > oSegTmp.Id) ? oSegStart.Curve.Point : oSegTmp.Start, oSegTmp.End, oSegTmp, 0));
                    do
                    {
                        oSegTmp = FindNext(oSegTmp);
                        if (oSegTmp.Id != oSegEnd.Segment.Id)
                            oSegs1.Add(oSegTmp.Clone());
                    }
                    while (oSegTmp.Id != oSegEnd.Segment.Id);
                    oSegTmp = oSegEnd.Segment;
                    if (oSegEnd.Parameter > oSegTmp.Id)
                        oSegs1.Add(new PlineSegment(oSegTmp.Start, oSegEnd.Curve.Point, oSegTmp, 0));
                    oSegs1.ReIndex();

                    // oSegs2 continues from the end point forward round the ring back to the start
                    // point. The reversal below makes it run from ptStart the other way round.
                    oSegs2.Add(new PlineSegment((oSegEnd.Parameter > oSegTmp.Id) ? oSegEnd.Curve.Point : oSegTmp.Start, oSegTmp.End, oSegTmp, 0));
                    do
                    {
                        oSegTmp = FindNext(oSegTmp);
                        if (oSegTmp.Id != oSegStart.Segment.Id)
                            oSegs2.Add(oSegTmp.Clone());
                    }
                    while (oSegTmp.Id != oSegStart.Segment.Id);
                    oSegTmp = oSegStart.Segment;
                    if (oSegStart.Parameter > oSegTmp.Id)
                        oSegs2.Add(new PlineSegment(oSegTmp.Start, oSegStart.Curve.Point, oSegTmp, 0));
                    oSegs2.Reverse();
                }
                // oDir −1 selects the way against the object direction and +1 the way with it. A
                // Point3d selects the way passing nearer that point. Any other value, including
                // null, asks the user.
                if ((oDir is int) && (((int)oDir) == -1))
                    oResult = oSegs2;
                else if ((oDir is int) && (((int)oDir) == 1))
                    oResult = oSegs1;
                else if (oDir is Point3d)
                {
                    var ptDir = (Point3d)oDir;
                    if (oSegs2.ClosestPointTo(ptDir).DistanceTo(ptDir) < oSegs1.ClosestPointTo(ptDir).DistanceTo(ptDir))
                        oResult = oSegs2;
                    else
                        oResult = oSegs1;
                }
                else
                {
                    PointMonitorEventHandler oMonitor = null;

                    var _ed = Docs.CurrentEd;
                    // Preview width tracks zoom at view height / 60. For example, a view 120 units
                    // high draws 2-unit-wide previews.
                    double nOldSize = _ed.GetCurrentView().Height;
                    double nMeasure = 60.0;
                    // Running object snaps are switched off (OSMODE 0) while the user picks. The
                    // old value is restored in the finally block.
                    var oOldOsmode = Acap.Application.GetSystemVariable("OSMODE");
                    Acap.Application.SetSystemVariable("OSMODE", 0);
                    var oViews = View.GetViewportNumbers();
                    var oMode = Acgi.TransientDrawingMode.DirectShortTerm;
                    var oTrMan = Acgi.TransientManager.CurrentTransientManager;


                    Point3d ptPoint = new Point3d();
                    oResult = null;
                    int nCol1 = 10;
                    int nCol2 = 8;

                    // Both candidate ways become temporary polylines, shown as transient graphics
                    // in all viewports. Colour nCol1 marks the currently chosen one.
                    var oPolyAT = oSegs1.Create();
                    var oPolyBT = oSegs2.Create();
                    oPolyAT.ColorIndex = nCol1;
                    oPolyBT.ColorIndex = nCol1;
                    oPolyAT.ConstantWidth = nOldSize / nMeasure;
                    oPolyBT.ConstantWidth = nOldSize / nMeasure;
                    try
                    {
                        oTrMan.AddTransient(oPolyAT, oMode, 128, oViews);
                        oTrMan.AddTransient(oPolyBT, oMode, 128, oViews);
                        // On every cursor move, the width is refreshed if the zoom changed. The
                        // candidate nearer the cursor gets nCol1 and the other gets nCol2. The
                        // transients are redrawn only when something actually changed.
                        oMonitor = (oSender, e) =>
                        {
                            bool doSetUpdate = false;
                            double nSize = _ed.GetCurrentView().Height;
                            if (nSize != nOldSize)
                            {
                                oPolyAT.ConstantWidth = nSize / nMeasure;
                                oPolyBT.ConstantWidth = nSize / nMeasure;
                                nOldSize = nSize;
                                doSetUpdate = true;
                            }
                            if (e.Context.PointComputed)
                                ptPoint = e.Context.ComputedPoint;
                            else
                                ptPoint = e.Context.RawPoint;
                            var ptACl = oPolyAT.GetClosestPointTo(ptPoint, false);
                            var ptBCl = oPolyBT.GetClosestPointTo(ptPoint, false);
                            if (ptACl.DistanceTo(ptPoint) < ptBCl.DistanceTo(ptPoint))
                            {
                                if (oPolyAT.ColorIndex != nCol1)
                                {
                                    oPolyAT.ColorIndex = nCol1;
                                    doSetUpdate = true;
                                }
                                if (oPolyBT.ColorIndex == nCol1)
                                {
                                    oPolyBT.ColorIndex = nCol2;
                                    doSetUpdate = true;
                                }
                            }
                            else
                            {
                                if (oPolyAT.ColorIndex == nCol1)
                                {
                                    oPolyAT.ColorIndex = nCol2;
                                    doSetUpdate = true;
                                }
                                if (oPolyBT.ColorIndex != nCol1)
                                {
                                    oPolyBT.ColorIndex = nCol1;
                                    doSetUpdate = true;
                                }
                            }
                            if (doSetUpdate)
                            {
                                oTrMan.UpdateTransient(oPolyAT, oViews);
                                oTrMan.UpdateTransient(oPolyBT, oViews);
                            }
                            e.AppendToolTipText("Wählen Sie die gewünschte Seite.\nIhre aktuelle Auswahl wird rot hervorgehoben.");
                        };
                        _ed.PointMonitor += oMonitor;
                        var oPointOptions = new PromptPointOptions("\nWählen Sie die gewünschte Seite des Abschnitts: ");
                        oPointOptions.AllowNone = true;
                        var prrTemp = _ed.GetPoint(oPointOptions);
                        // Both a picked point and Enter accept the candidate currently in colour
                        // nCol1. Cancelling leaves oResult null.
                        if (prrTemp.Status == PromptStatus.OK
                                || prrTemp.Status == PromptStatus.None)
                        {
                            if (oPolyBT.ColorIndex == nCol1)
                                oResult = oSegs2;
                            else
                                oResult = oSegs1;
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception exc)
                    {
                        string msg = exc.Message;
                    }
                    finally
                    {
                        // Cleanup runs however the prompt ends: the monitor is detached, the
                        // transients are erased and disposed, and the snap mode is restored.
                        if (oMonitor != null)
                            _ed.PointMonitor -= oMonitor;
                        oTrMan.EraseTransient(oPolyAT, oViews);
                        oTrMan.EraseTransient(oPolyBT, oViews);
                        oPolyAT.Dispose(); oPolyAT = null;
                        oPolyBT.Dispose(); oPolyBT = null;
                        Acap.Application.SetSystemVariable("OSMODE", oOldOsmode);
                    }
                }
            }
            else
            {
                oResult = new PlineSegmentCollection();
                var oSegStart = ClosestSegmentTo(ptStart);
                var oSegEnd = ClosestSegmentTo(ptEnde);

                // Points are ordered by Parameter so the path can be built forward. A swap is
                // undone at the end by reversing, so the result still starts near ptStart.
                bool isSwapped = oSegStart.Parameter > oSegEnd.Parameter;

                if (isSwapped)
                {
                    PointOnSegment3d oSegTemp = oSegStart;
                    oSegStart = oSegEnd;
                    oSegEnd = oSegTemp;
                }

                if (oSegStart.Segment.Id == oSegEnd.Segment.Id)
                    oResult.Add(new PlineSegment(oSegStart.Curve.Point, oSegEnd.Curve.Point, oSegStart.Segment, 0));
                else
                {
                    var oSegTmp = oSegStart.Segment;
                    oResult.Add(new PlineSegment((oSegStart.Parameter > oSegTmp.Id) ? oSegStart.Curve.Point : oSegTmp.Start, oSegTmp.End, oSegTmp, 0));
                    // Middle segments are taken by list position from the start Id + 1 up to the
                    // end Id − 1, which relies on Ids equalling positions.
                    for (int i = oSegTmp.Id + 1; i < oSegEnd.Segment.Id; i++)
                        oResult.Add(this[i].Clone());
                    oSegTmp = oSegEnd.Segment;
                    if (oSegEnd.Parameter > oSegTmp.Id)
                        oResult.Add(new PlineSegment(oSegTmp.Start, oSegEnd.Curve.Point, oSegTmp, 0));
                }

                if (isSwapped)
                    oResult.Reverse();
                else
                    oResult.ReIndex();
            }

            return oResult;
        }
        /// <summary>
        /// Returns a new collection in which each segment is split by the angle step nAngDif, given
        /// in degrees; 0 means the default from settings.
        /// </summary>
        public PlineSegmentCollection GetSegments(double nAngDif = 0.0)
        {
            return new PlineSegmentCollection(this, nAngDif);
        }
        /// <summary>
        /// The mode is chosen by exact value. −1 gives the starts of non-zero-length segments. −0.5
        /// also adds arc midpoints. Any other value gives all starts. An open path adds the last
        /// end, in the first two modes only if it differs from both the first and the last
        /// collected point.
        /// </summary>
        public Point3dCollection GetVertices(double nAngle = 0.0)
        {
            var lstPoints = new Point3dCollection();
            if (nAngle == -1.0)
            {
                foreach (var oSeg in this)
                {
                    if (!oSeg.IsZeroLength)
                        lstPoints.Add(oSeg.Start);
                }
                if (!Closed
                        && Last.End.DistanceTo(lstPoints[0]) > 0.0
                        && Last.End.DistanceTo(lstPoints[lstPoints.Count - 1]) > 0.0)
                    lstPoints.Add(Last.End);
            }
            else if (nAngle == -0.5)
            {
                foreach (var oSeg in this)
                {
                    if (!oSeg.IsZeroLength)
                    {
                        lstPoints.Add(oSeg.Start);
                        if (oSeg.IsArc)
                            lstPoints.Add(oSeg.Mid);
                    }
                }
                if (Count > 1 && !Closed
                        && Last.End.DistanceTo(lstPoints[0]) > 0.0
                        && Last.End.DistanceTo(lstPoints[lstPoints.Count - 1]) > 0.0)
                    lstPoints.Add(Last.End);
            }
            else
            {
                foreach (var oSeg in this)
                    lstPoints.Add(oSeg.Start);
                if (!Empty && !Closed)
                    lstPoints.Add(Last.End);
            }

            return lstPoints;
        }
        /// <summary>
        /// Matches by Id, not by reference or equality, and returns the first segment with that Id,
        /// or −1 if none.
        /// </summary>
        public int IndexOf(PlineSegment oSeg)
        {
            return FindIndex(oListSeg => oListSeg.Id == oSeg.Id);
        }
        /// <summary>
        /// Intersects every segment with every segment of the other path. Each point is kept once,
        /// based on Point3dCollection.Contains.
        /// </summary>
        public Point3dCollection IntersectWith(PlineSegmentCollection oOtherSegs)
        {
            var lstResult = new Point3dCollection();
            foreach (PlineSegment oSeg1 in this)
            {
                foreach (PlineSegment oSeg2 in oOtherSegs)
                {
                    var lstPoints = oSeg1.IntersectWith(oSeg2);
                    if (lstPoints != null && lstPoints.Length > 0)
                    {
                        foreach (var ptPoint in lstPoints)
                            if (!lstResult.Contains(ptPoint))
                                lstResult.Add(ptPoint);

                    }
                }
            }
            return lstResult;
        }
        public bool IsIntersecting(PlineSegmentCollection oOtherSegs)
        {
            return IntersectWith(oOtherSegs).Count > 0;
        }
        public IEnumerable<PlineSegment> MeetsOrdinate(double nY)
        {
            return this.Where(oSeg => oSeg.MeetsOrdinate(nY));
        }
        public void Move(Vector3d oVector)
        {
            if (Count > 0)
                ForEach(oSeg => oSeg.Move(oVector));
        }
        /// <summary>
        /// Numbers the segments 0, 1, 2, … in list order. This restores the Id-equals-position rule
        /// that IndexOf, FindNext and GetSegments depend on.
        /// </summary>
        public void ReIndex()
        {
            int id = 0;
            ForEach(oSeg => oSeg.SetIndex(id++));
        }
        /// <summary>
        /// Reverses the list order and the direction of each segment, so every end again meets the
        /// next start, then renumbers. Plain List.Reverse would leave the segments pointing
        /// backwards.
        /// </summary>
        public new void Reverse()
        {
            base.Reverse();
            ForEach(oSeg => oSeg.Reverse());
            ReIndex();
        }
        /// <summary>
        /// Requires exactly equal area and length, then checks that every start and midpoint of
        /// this path appears in the other's list. Extra points in the other path do not prevent a
        /// match.
        /// </summary>
        public bool SameAs(PlineSegmentCollection oOtherSegs)
        {
            if (Area == oOtherSegs.Area
                        && Length == oOtherSegs.Length)
            {
                var lstGeom = VerticesAndMids;
                var lstTemp = oOtherSegs.VerticesAndMids;
                bool okay = true;
                foreach (Point3d ptGeom in lstGeom)
                {
                    if (!lstTemp.Contains(ptGeom))
                    {
                        okay = false;
                        break;
                    }
                }
                return okay;
            }
            else
                return false;
        }

        #endregion

    } //PlineSegmentCollection
} //braraVia.AutoCAD
