/*
 * Static geometry helpers for AutoCAD point data: converting between collections, lists, 2d and 3d
 * points, bounding extents and their centres, averages and midpoints, polar offsets, winding
 * direction, and two point-in-polygon tests. Contains casts an implicit vertical ray from the
 * point and flips a parity flag for each edge the ray crosses. ContainsBySegment instead
 * intersects an explicit LineSegment with each edge and counts the distinct hits; when the caller
 * gives no segment, it builds one from Extents. Both tests, and their list-in-list overloads,
 * close an open polygon by appending a copy of the first vertex to a new collection, so the
 * caller's collection is not changed. The 3d Contains ray test and IsClockwise use only X and Y,
 * and no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD {
    #region Functions

    /// <summary>Static class providing various points related functions</summary>
    public static class Points {

        #region Converters

        #region AsList
        /// <summary>
        /// Copies each point into a new List in the same order, so the result can be changed
        /// without touching the source collection.
        /// </summary>
        public static List<Point2d> AsList(Point2dCollection lstPoints) {
            List<Point2d> lstResult = new List<Point2d>();
            foreach (Point2d ptPoint in lstPoints) lstResult.Add(ptPoint);
            return lstResult;
        }
        /// <summary>
        /// Same copy as the 2d overload, for 3d points.
        /// </summary>
        public static List<Point3d> AsList(Point3dCollection lstPoints) {
            List<Point3d> lstResult = new List<Point3d>();
            foreach (Point3d ptPoint in lstPoints) lstResult.Add(ptPoint);
            return lstResult;
        }
        #endregion

        #region Center
        /// <summary>
        /// Centre of the box in plan: averages the X and Y of the two corners and drops Z, so min
        /// (0,0,5) and max (4,2,9) give (2,1).
        /// </summary>
        public static Point2d Center2d(Extents3d oExtents) {
            return Points.Mid(oExtents.MinPoint.X, oExtents.MinPoint.Y,
                              oExtents.MaxPoint.X, oExtents.MaxPoint.Y);
        }
        public static Point2d Center2d(Extents2d oExtents) {
            return Points.Mid(oExtents.MinPoint.X, oExtents.MinPoint.Y,
                              oExtents.MaxPoint.X, oExtents.MaxPoint.Y);
        }
        /// <summary>
        /// Centre of the box in all three axes; corners (0,0,0) and (4,2,6) give (2,1,3).
        /// </summary>
        public static Point3d Center3d(Extents3d oExtents) {
            return Points.Mid(oExtents.MinPoint.X, oExtents.MinPoint.Y, oExtents.MinPoint.Z,
                              oExtents.MaxPoint.X, oExtents.MaxPoint.Y, oExtents.MaxPoint.Z);
        }
        /// <summary>
        /// Plan centre of a 2d box, lifted to Z = 0.
        /// </summary>
        public static Point3d Center3d(Extents2d oExtents) {
            Point2d  ptMid = Points.Mid(oExtents.MinPoint.X, oExtents.MinPoint.Y,
                                        oExtents.MaxPoint.X, oExtents.MaxPoint.Y);
            return new Point3d(ptMid.X, ptMid.Y, 0);
        }
        #endregion

        #endregion

        #region Contains

        #region 2d
        /// <summary>
        /// Even-odd test with a vertical ray. For each edge whose X span holds the point's X, it
        /// checks whether the edge passes above the point and flips the result; an odd number of
        /// flips means inside. It needs at least one point, because index 0 is read before any
        /// count check, and fewer than three points after closing gives false. Unlike the 3d
        /// overload, a point equal to a vertex gets no early true.
        /// </summary>
        public static bool Contains(Point2dCollection lstPoints, Point2d ptPoint) {
            Point2d ptP1, ptP2, ptPrev;
            bool    blnResult = false;
            // When the last point already equals the first, the polygon is closed; otherwise a new
            // collection with the first point appended is used, so the loop also visits the
            // closing edge.
            if (lstPoints[0].Equals(lstPoints[lstPoints.Count - 1])) {
                // prevent adding closed point
            } else lstPoints = new Point2dCollection(lstPoints.Cast<Point2d>().Concat(new[] { lstPoints[0] }).ToArray());
            if (lstPoints.Count > 2) {
                // Starting with the last point pairs the first vertex with the closing copy of
                // itself; that edge has zero width in X, so the span test below never passes for
                // it.
                ptPrev = lstPoints[lstPoints.Count - 1];
                for (int nIndx = 0; nIndx < lstPoints.Count; nIndx++) {
                    Point2d ptNext = lstPoints[nIndx];
                    // Orders the edge ends by X so that P1 is the left end, giving the
                    // cross-product comparison below a fixed sign convention.
                    if (ptNext.X > ptPrev.X) {
                        ptP1 = ptPrev;
                        ptP2 = ptNext;
                    } else {
                        ptP1 = ptNext;
                        ptP2 = ptPrev;
                    }
                    // The first part holds when the point's X lies between the two end X values,
                    // with one end included and the other excluded. The second part, with P2.X >
                    // P1.X, holds when the point lies below the edge line. Example: for square
                    // (0,0),(2,0),(2,2),(0,2) and point (1,1), only the top edge passes, since
                    // (1-2)*2 = -2 < 0, so the result flips once to true.
                    if ((ptNext.X < ptPoint.X) == (ptPoint.X <= ptPrev.X) &&
                        (ptPoint.Y - ptP1.Y) * (ptP2.X - ptP1.X) < (ptP2.Y - ptP1.Y) * (ptPoint.X - ptP1.X)) {
                        blnResult = !blnResult;
                    }
                    ptPrev = ptNext;
                }
            }
            return blnResult;
        }
        /// <summary>
        /// True only when every inner point passes the single-point test, and it stops at the first
        /// point found outside; an empty inner collection gives true. The outer polygon is closed
        /// once here, so each single-point call finds it closed and does not copy it again.
        /// </summary>
        public static bool Contains(Point2dCollection lstOuter, Point2dCollection lstInner) {
            bool blnResult = true;
            if (lstOuter[0].Equals(lstOuter[lstOuter.Count - 1])) { } else lstOuter = new Point2dCollection(lstOuter.Cast<Point2d>().Concat(new[] { lstOuter[0] }).ToArray());
            for (int nIndx = 0; nIndx < lstInner.Count; nIndx++) {
                if (!Contains(lstOuter, lstInner[nIndx])) {
                    blnResult = false;
                    break;
                }
            }
            return blnResult;
        }
        #endregion

        #region 3d
        /// <summary>
        /// Same even-odd ray test as the 2d overload, using only X and Y, except that a point the
        /// collection reports as one of its vertices returns true before any crossings are counted.
        /// </summary>
        public static bool Contains(Point3dCollection lstPoints, Point3d ptPoint) {
            Point3d ptP1, ptP2, ptPrev;
            bool    blnResult = false;
            if (lstPoints[0].Equals(lstPoints[lstPoints.Count - 1])) {
                // prevent adding closed point
            } else lstPoints = new Point3dCollection(lstPoints.Cast<Point3d>().Concat(new[] { lstPoints[0] }).ToArray());
            if (lstPoints.Contains(ptPoint)) {  // point is within the boundary data
                blnResult = true;
            } else {
                if (lstPoints.Count > 2) {
                    ptPrev = lstPoints[lstPoints.Count - 1];
                    for (int nIndx = 0; nIndx < lstPoints.Count; nIndx++) {
                        Point3d ptNext = lstPoints[nIndx];
                        if (ptNext.X > ptPrev.X) {
                            ptP1 = ptPrev;
                            ptP2 = ptNext;
                        } else {
                            ptP1 = ptNext;
                            ptP2 = ptPrev;
                        }
                        if ((ptNext.X < ptPoint.X) == (ptPoint.X <= ptPrev.X) &&
                            (ptPoint.Y - ptP1.Y) * (ptP2.X - ptP1.X) < (ptP2.Y - ptP1.Y) * (ptPoint.X - ptP1.X)) {
                            blnResult = !blnResult;
                        }
                        ptPrev = ptNext;
                    }
                }
            }
            return blnResult;
        }
        /// <summary>
        /// Every inner point must pass the 3d single-point test; an empty inner collection gives
        /// true.
        /// </summary>
        public static bool Contains(Point3dCollection lstOuter, Point3dCollection lstInner) {
            bool blnResult = true;
            if (lstOuter[0].Equals(lstOuter[lstOuter.Count - 1])) { } else lstOuter = new Point3dCollection(lstOuter.Cast<Point3d>().Concat(new[] { lstOuter[0] }).ToArray());
            for (int nIndx = 0; nIndx < lstInner.Count; nIndx++) {
                if (!Contains(lstOuter, lstInner[nIndx])) {
                    blnResult = false;
                    break;
                }
            }
            return blnResult;
        }
        #endregion

        #endregion

        #region ContainsBySegment

        #region 2d
        /// <summary>
        /// Even-odd test with an explicit segment: counts the distinct points where oLine meets the
        /// polygon's edges, and an odd count means inside. If oLine is null, a horizontal segment
        /// is built and disposed here; a segment passed in stays owned by the caller. A point equal
        /// to a vertex returns true, while an empty collection, or one with fewer than three
        /// points, returns false.
        /// </summary>
        public static bool ContainsBySegment(Point2dCollection lstPoints, Point2d ptPoint,
                                             LineSegment2d     oLine) {
            Point2dCollection lstIntsPS;

            bool blnResult = false;
            if (lstPoints.Contains(ptPoint)) {  // point is within the boundary data
                blnResult = true;
            } else {
                if (lstPoints.Count > 2) {
                    // The polygon is closed after the count check, so three open points are
                    // enough; the closing edge then becomes the last segment the loop visits.
                    if (lstPoints[0].Equals(lstPoints[lstPoints.Count - 1])) { } else lstPoints = new Point2dCollection(lstPoints.Cast<Point2d>().Concat(new[] { lstPoints[0] }).ToArray());
                    bool blnDispose = (oLine == null);
                    // Ending one unit left of the minimum X makes the segment reach outside the
                    // polygon; point (3,2) with minimum X 0 gives the segment from (3,2) to
                    // (-1,2).
                    if (blnDispose) oLine = new LineSegment2d(ptPoint, new Point2d(Points.Extents(lstPoints).MinPoint.X - 1, ptPoint.Y));
                    // One segment object is reset for each edge instead of creating a new one each
                    // time.
                    LineSegment2d oCurSegment  = new LineSegment2d();
                    lstIntsPS = new Point2dCollection();
                    for (int nCurrSegment = 0; nCurrSegment < lstPoints.Count - 1; nCurrSegment++) {
                        oCurSegment.Set(lstPoints[nCurrSegment], lstPoints[nCurrSegment + 1]);
                        Point2d[] lstPoints2d = oLine.IntersectWith(oCurSegment);
                        // Only the first intersection with each edge is kept, and a point already
                        // collected is skipped, so a segment running through a vertex shared by
                        // two edges adds one hit, not two.
                        if (lstPoints2d != null && lstPoints2d.Length > 0) if (!lstIntsPS.Contains(lstPoints2d[0])) lstIntsPS.Add(lstPoints2d[0]);
                    }
                    // An odd number of distinct hits means inside; a point inside a square gives
                    // one hit, to its left.
                    blnResult      = !braraVia.Common.Convert.IsEven(lstIntsPS.Count);
                    oCurSegment.Dispose();
                    oCurSegment    = null;
                    // Disposes only the segment created in this call, never one the caller passed
                    // in.
                    if (blnDispose) {
                        oLine.Dispose();
                        oLine = null;
                    }
                }
            }
            return blnResult;
        }
        /// <summary>
        /// True only when every inner point passes the segment test. Each point is tested along a
        /// segment that starts one unit below and left of the outer polygon's minimum corner and
        /// ends at the point. An outer polygon with fewer than three points, or an empty inner
        /// collection, gives true with no test.
        /// </summary>
        public static bool ContainsBySegment(Point2dCollection lstOuter, Point2dCollection lstInner) {
            bool blnResult = true;
            if (lstOuter.Count > 2 && lstInner.Count > 0) {
                Point2d      ptStart  = Points.Extents(lstOuter).MinPoint.Add(new Vector2d(-1, -1));
                // One segment is reset for each inner point and passed in, so the single-point
                // overload uses it instead of building its own and leaves its disposal to this
                // method.
                LineSegment2d oCurSegment = new LineSegment2d();
                foreach (Point2d ptP in lstInner) {
                    oCurSegment.Set(ptStart, ptP);
                    if (!ContainsBySegment(lstOuter, ptP, oCurSegment)) {
                        blnResult = false;
                        break;
                    }
                }
                // Runs after the loop whether it finished or stopped early at a point outside.
                oCurSegment.Dispose();
            }
            return blnResult;
        }
        #endregion

        #region 3d
        /// <summary>
        /// 3d form of the segment test. The default segment keeps the point's Y and Z and runs to
        /// one unit beyond the minimum X. Intersections are computed in 3d, so an edge lying at
        /// another Z can give no hit.
        /// </summary>
        public static bool ContainsBySegment(Point3dCollection lstPoints, Point3d ptPoint,
                                             LineSegment3d     oLine) {
            Point3dCollection lstIntsPS;

            bool blnResult = false;
            if (lstPoints.Contains(ptPoint)) {  // point is within the boundary data
                blnResult = true;
            } else {
                if (lstPoints.Count > 2) {
                    if (lstPoints[0].Equals(lstPoints[lstPoints.Count - 1])) { } else lstPoints = new Point3dCollection(lstPoints.Cast<Point3d>().Concat(new[] { lstPoints[0] }).ToArray());
                    bool blnDispose = (oLine == null);
                    if (blnDispose) oLine = new LineSegment3d(ptPoint, new Point3d(Points.Extents(lstPoints).MinPoint.X - 1, ptPoint.Y, ptPoint.Z));
                    LineSegment3d  oCurSegment = new LineSegment3d();
                    lstIntsPS = new Point3dCollection();
                    for (int nCurrSegment = 0; nCurrSegment < lstPoints.Count - 1; nCurrSegment++) {
                        oCurSegment.Set(lstPoints[nCurrSegment], lstPoints[nCurrSegment + 1]);
                        Point3d[] lstPoints3d = oLine.IntersectWith(oCurSegment);
                        if (lstPoints3d != null && lstPoints3d.Length > 0) if (!lstIntsPS.Contains(lstPoints3d[0])) lstIntsPS.Add(lstPoints3d[0]);
                    }
                    blnResult = !braraVia.Common.Convert.IsEven(lstIntsPS.Count);
                    oCurSegment.Dispose();
                    oCurSegment = null;
                    if (blnDispose) {
                        oLine.Dispose();
                        oLine = null;
                    }
                }
            }
            return blnResult;
        }
        /// <summary>
        /// The start point is one unit below and left of the minimum corner in X and Y, at the
        /// minimum Z.
        /// </summary>
        public static bool ContainsBySegment(Point3dCollection lstOuter, Point3dCollection lstInner) {
            bool blnResult = true;
            if (lstOuter.Count > 2 && lstInner.Count > 0) {
                Point3d ptStart = Points.Extents(lstOuter).MinPoint.Add(new Vector3d(-1, -1, 0));
                LineSegment3d oCurSegment = new LineSegment3d();
                foreach (Point3d ptP in lstInner) {
                    oCurSegment.Set(ptStart, ptP);
                    if (!ContainsBySegment(lstOuter, ptP, oCurSegment)) {
                        blnResult = false;
                        break;
                    }
                }
                oCurSegment.Dispose();
            }
            return blnResult;
        }
        #endregion

        #endregion

        #region Extents

        #region List.2d
        /// <summary>
        /// Builds the axis-aligned box from the smallest and largest X and Y taken separately, so
        /// its corners need not be input points: (0,2) and (3,1) give min (0,1) and max (3,2). One
        /// point gives a zero-size box at that point, and an empty list gives a default-constructed
        /// Extents2d.
        /// </summary>
        public static Extents2d Extents(List<Point2d> lstPoints) {
            if (lstPoints.Count > 1) {
                List<double> lstX = new List<double>();
                List<double> lstY = new List<double>();
                foreach (Point2d ptPoint in lstPoints) {
                    lstX.Add(ptPoint.X);
                    lstY.Add(ptPoint.Y);
                }
                return new Extents2d(new Point2d(lstX.Min(), lstY.Min()), new Point2d(lstX.Max(), lstY.Max()));
            } else if (lstPoints.Count == 1) return new Extents2d(lstPoints[0], lstPoints[0]);
            else return new Extents2d();
        }
        #endregion

        #region Point2dCollection.2d
        /// <summary>
        /// Same calculation for a Point2dCollection; ContainsBySegment uses it to place its default
        /// segment.
        /// </summary>
        public static Extents2d Extents(Point2dCollection lstPoints) {
            if (lstPoints.Count > 1) {
                List<double> lstX = new List<double>();
                List<double> lstY = new List<double>();
                foreach (Point2d ptPoint in lstPoints) {
                    lstX.Add(ptPoint.X);
                    lstY.Add(ptPoint.Y);
                }
                return new Extents2d(new Point2d(lstX.Min(), lstY.Min()), new Point2d(lstX.Max(), lstY.Max()));
            } else if (lstPoints.Count == 1) return new Extents2d(lstPoints[0], lstPoints[0]);
            else return new Extents2d();
        }
        /// <summary>
        /// Array form of the same calculation, branching on Length.
        /// </summary>
        public static Extents2d Extents(Point2d[] lstPoints) {
            if (lstPoints.Length > 1) {
                List<double> lstX = new List<double>();
                List<double> lstY = new List<double>();
                foreach (Point2d ptPoint in lstPoints) {
                    lstX.Add(ptPoint.X);
                    lstY.Add(ptPoint.Y);
                }
                return new Extents2d(new Point2d(lstX.Min(), lstY.Min()), new Point2d(lstX.Max(), lstY.Max()));
            } else if (lstPoints.Length == 1) return new Extents2d(lstPoints[0], lstPoints[0]);
            else return new Extents2d();
        }
        #endregion

        #region List.3d
        /// <summary>
        /// 3d box from the separate minimum and maximum of X, Y and Z; one point gives a zero-size
        /// box, and an empty list gives a default Extents3d.
        /// </summary>
        public static Extents3d Extents(List<Point3d> lstPoints) {
            if (lstPoints.Count > 1) {
                List<double> lstX = new List<double>();
                List<double> lstY = new List<double>();
                List<double> lstZ = new List<double>();
                foreach (Point3d ptPoint in lstPoints) {
                    lstX.Add(ptPoint.X);
                    lstY.Add(ptPoint.Y);
                    lstZ.Add(ptPoint.Z);
                }
                return new Extents3d(new Point3d(lstX.Min(), lstY.Min(), lstZ.Min()),
                                     new Point3d(lstX.Max(), lstY.Max(), lstZ.Max()));
            } else if (lstPoints.Count == 1) return new Extents3d(lstPoints[0], lstPoints[0]);
            else return new Extents3d();
        }
        #endregion

        #region Point3dCollection.3d
        /// <summary>
        /// Collection form; ContainsBySegment reads its minimum corner to place the test segments.
        /// </summary>
        public static Extents3d Extents(Point3dCollection lstPoints) {
            if (lstPoints.Count > 1) {
                List<double> lstX = new List<double>();
                List<double> lstY = new List<double>();
                List<double> lstZ = new List<double>();
                foreach (Point3d ptPoint in lstPoints) {
                    lstX.Add(ptPoint.X);
                    lstY.Add(ptPoint.Y);
                    lstZ.Add(ptPoint.Z);
                }
                return new Extents3d(new Point3d(lstX.Min(), lstY.Min(), lstZ.Min()),
                                     new Point3d(lstX.Max(), lstY.Max(), lstZ.Max()));
            } else if (lstPoints.Count == 1) return new Extents3d(lstPoints[0], lstPoints[0]);
            else return new Extents3d();
        }
        public static Extents3d Extents(Point3d[] lstPoints) {
            if (lstPoints.Length > 1) {
                List<double> lstX = new List<double>();
                List<double> lstY = new List<double>();
                List<double> lstZ = new List<double>();
                foreach (Point3d ptPoint in lstPoints) {
                    lstX.Add(ptPoint.X);
                    lstY.Add(ptPoint.Y);
                    lstZ.Add(ptPoint.Z);
                }
                return new Extents3d(new Point3d(lstX.Min(), lstY.Min(), lstZ.Min()),
                                     new Point3d(lstX.Max(), lstY.Max(), lstZ.Max()));
            } else if (lstPoints.Length == 1) return new Extents3d(lstPoints[0], lstPoints[0]);
            else return new Extents3d();
        }
        #endregion

        #endregion

        #region IsClockwise

        #region 2d
        /// <summary>
        /// Sums y_i*x_(i+1) - x_i*y_(i+1) over every edge, closing edge included, which is minus
        /// twice the signed area; a positive sum means clockwise with Y pointing up. Example:
        /// (0,0),(1,0),(0,1) gives 0 - 1 + 0 = -1, so false (counter-clockwise). If the last point
        /// repeats the first, the closing term is zero and the result is unchanged. An empty array
        /// throws when index -1 is read.
        /// </summary>
        public static bool IsClockwise(Point2d[] lstPoints) {
            int    nCount = (lstPoints.Length - 1);
            double reaResult = 0.0;
            for (int nIndx = 0; nIndx < nCount; nIndx++) reaResult += (lstPoints[nIndx].Y * lstPoints[nIndx + 1].X) - (lstPoints[nIndx].X * lstPoints[nIndx + 1].Y);
            // Closing edge, from the last point back to the first.
            reaResult += (lstPoints[nCount].Y * lstPoints[0].X - lstPoints[nCount].X * lstPoints[0].Y);
            return (reaResult > 0);
        }
        /// <summary>
        /// Same signed sum over a List; a sum of zero, such as for collinear points, gives false.
        /// </summary>
        public static bool IsClockwise(List<Point2d> lstPoints) {
            int    nCount = (lstPoints.Count - 1);
            double reaResult = 0.0;
            for (int nIndx = 0; nIndx < nCount; nIndx++) reaResult += (lstPoints[nIndx].Y * lstPoints[nIndx + 1].X) - (lstPoints[nIndx].X * lstPoints[nIndx + 1].Y);
            reaResult += (lstPoints[nCount].Y * lstPoints[0].X - lstPoints[nCount].X * lstPoints[0].Y);
            return (reaResult > 0);
        }
        /// <summary>
        /// Same signed sum over a Point2dCollection.
        /// </summary>
        public static bool IsClockwise(Point2dCollection lstPoints) {
            int    nCount = (lstPoints.Count - 1);
            double reaResult = 0.0;
            for (int nIndx = 0; nIndx < nCount; nIndx++) reaResult += (lstPoints[nIndx].Y * lstPoints[nIndx + 1].X) - (lstPoints[nIndx].X * lstPoints[nIndx + 1].Y);
            reaResult += (lstPoints[nCount].Y * lstPoints[0].X - lstPoints[nCount].X * lstPoints[0].Y);
            return (reaResult > 0);
        }
        #endregion

        #region 3d
        /// <summary>
        /// The 3d forms use only X and Y, so they give the winding as seen in plan, whatever the Z
        /// values.
        /// </summary>
        public static bool IsClockwise(Point3d[] lstPoints) {
            int    nCount = (lstPoints.Length - 1);
            double reaResult = 0.0;
            for (int nIndx = 0; nIndx < nCount; nIndx++) reaResult += (lstPoints[nIndx].Y * lstPoints[nIndx + 1].X) - (lstPoints[nIndx].X * lstPoints[nIndx + 1].Y);
            reaResult += (lstPoints[nCount].Y * lstPoints[0].X - lstPoints[nCount].X * lstPoints[0].Y);
            return (reaResult > 0);
        }
        public static bool IsClockwise(List<Point3d> lstPoints) {
            int    nCount = (lstPoints.Count - 1);
            double reaResult = 0.0;
            for (int nIndx = 0; nIndx < nCount; nIndx++) reaResult += (lstPoints[nIndx].Y * lstPoints[nIndx + 1].X) - (lstPoints[nIndx].X * lstPoints[nIndx + 1].Y);
            reaResult += (lstPoints[nCount].Y * lstPoints[0].X - lstPoints[nCount].X * lstPoints[0].Y);
            return (reaResult > 0);
        }
        public static bool IsClockwise(Point3dCollection lstPoints) {
            int    nCount = (lstPoints.Count - 1);
            double reaResult = 0.0;
            for (int nIndx = 0; nIndx < nCount; nIndx++) reaResult += (lstPoints[nIndx].Y * lstPoints[nIndx + 1].X) - (lstPoints[nIndx].X * lstPoints[nIndx + 1].Y);
            reaResult += (lstPoints[nCount].Y * lstPoints[0].X - lstPoints[nCount].X * lstPoints[0].Y);
            return (reaResult > 0);
        }
        #endregion

        #endregion

        #region Mid

        #region 2d
        /// <summary>
        /// Arithmetic mean of the points, not the area centroid: each vertex counts equally, so a
        /// repeated closing vertex shifts the result. An empty collection divides 0 by 0 and gives
        /// NaN coordinates.
        /// </summary>
        public static Point2d Mid(Point2dCollection lstPoints) {
            double reaSumX  = 0;
            double reaSumY  = 0;
            int    nCount   = lstPoints.Count;
            foreach (Point2d ptPoint in lstPoints) {
                reaSumX += ptPoint.X;
                reaSumY += ptPoint.Y;
            }
            return new Point2d(reaSumX / nCount, reaSumY / nCount);
        }
        /// <summary>
        /// Point halfway between the two points.
        /// </summary>
        public static Point2d Mid(Point2d ptP1, Point2d ptP2) {
            return new Point2d((ptP1.X + ptP2.X) * 0.5, (ptP1.Y + ptP2.Y) * 0.5);
        }
        /// <summary>
        /// Midpoint of two corners given as separate coordinates; the Center2d overloads rely on
        /// it.
        /// </summary>
        public static Point2d Mid(double xMin, double yMin, double xMax, double yMax) {
            return new Point2d((xMin + xMax) * 0.5, (yMin + yMax) * 0.5);
        }
        #endregion

        #region 3d
        /// <summary>
        /// Extension form of the mean over all three axes, with the same weighting and empty-input
        /// result as the 2d overload.
        /// </summary>
        public static Point3d Mid(this Point3dCollection lstPoints) {
            double reaSumX = 0;
            double reaSumY = 0;
            double reaSumZ = 0;
            int    nCount  = lstPoints.Count;
            foreach (Point3d ptPoint in lstPoints) {
                reaSumX += ptPoint.X;
                reaSumY += ptPoint.Y;
                reaSumZ += ptPoint.Z;
            }
            return new Point3d(reaSumX / nCount, reaSumY / nCount, reaSumZ/nCount);
        }
        /// <summary>
        /// Extension form giving the point halfway between two 3d points.
        /// </summary>
        public static Point3d Mid(this Point3d ptP1, Point3d ptP2) {
            return new Point3d((ptP1.X + ptP2.X) * 0.5, (ptP1.Y + ptP2.Y) * 0.5, (ptP1.Z + ptP2.Z) * 0.5);
        }
        public static Point3d Mid(double xMin, double yMin, double zMin, double xMax, double yMax, double zMax) {
            return new Point3d((xMin + xMax) * 0.5, (yMin + yMax) * 0.5, (zMin + zMax) * 0.5);
        }
        #endregion

        #endregion

        #region Polar

        #region 2d
        /// <summary>
        /// Moves the base point by reaDistance in the direction reaAngle, measured in radians from
        /// the +X axis as Math.Cos and Math.Sin expect. Base (1,1), angle π/2 and distance 2 give
        /// about (1,3); a negative distance moves the opposite way.
        /// </summary>
        public static Point2d Polar(Point2d ptBase, double reaAngle, double reaDistance) {
            return new Point2d(ptBase.X + reaDistance * Math.Cos(reaAngle),
                               ptBase.Y + reaDistance * Math.Sin(reaAngle));
        }
        #endregion

        #region 3d
        /// <summary>
        /// Same offset in the XY plane; Z is copied from the base point.
        /// </summary>
        public static Point3d Polar(Point3d ptBase, double reaAngle, double reaDistance) {
            return new Point3d(ptBase.X + reaDistance * Math.Cos(reaAngle),
                               ptBase.Y + reaDistance * Math.Sin(reaAngle),
                               ptBase.Z);
        }
        #endregion

        #endregion

        #region Show

        #region AsCross

        #region 2d
        /// <summary>
        /// Passes the point, nCol and nSize unchanged to GrDraw.ShowCross.
        /// </summary>
        public static void ShowAsCross(Point2d ptPoint, int nCol = 1, double nSize = 1.0) {
            GrDraw.ShowCross(ptPoint, nCol, nSize);
        }
        /// <summary>
        /// Calls the single-point overload once for each point, in collection order.
        /// </summary>
        public static void ShowAsCross(Point2dCollection oPoints, int nCol = 1, double nSize = 1.0) {
            foreach (Point2d ptPoint in oPoints) ShowAsCross(ptPoint, nCol, nSize);
        }
        #endregion

        #region 3d
        /// <summary>
        /// 3d form, passing its arguments unchanged to GrDraw.ShowCross.
        /// </summary>
        public static void ShowAsCross(Point3d ptPoint, int nCol = 1, double nSize = 1.0) {
            GrDraw.ShowCross(ptPoint, nCol, nSize);
        }
        /// <summary>
        /// Calls the 3d single-point overload once for each point.
        /// </summary>
        public static void ShowAsCross(Point3dCollection oPoints, int nCol = 1, double nSize = 1.0) {
            foreach (Point3d ptPoint in oPoints) ShowAsCross(ptPoint, nCol, nSize);
        }
        #endregion

        #endregion

        #endregion

        #region To2d

        /// <summary>
        /// Drops Z and keeps X and Y.
        /// </summary>
        public static Point2d To2d(this Point3d oPoint) {
            return new Point2d(oPoint.X, oPoint.Y);
        }
        /// <summary>
        /// New collection in the same order, with each point's Z dropped.
        /// </summary>
        public static Point2dCollection To2d(Point3dCollection lstPoints) {
            Point2dCollection lstReturn = new Point2dCollection();
            foreach (Point3d ptPoint in lstPoints) lstReturn.Add(To2d(ptPoint));
            return lstReturn;
        }
        #endregion

        #region To3d

        /// <summary>
        /// Places the 2d point at height nNewHeight, which is 0 by default.
        /// </summary>
        public static Point3d To3d(this Point2d oPoint, double nNewHeight = 0.0) {
            return new Point3d(oPoint.X, oPoint.Y, nNewHeight);
        }
        /// <summary>
        /// All points get the same height, in the same order as the input.
        /// </summary>
        public static Point3dCollection To3d(Point2dCollection lstPoints, double nNewHeight = 0.0) {
            Point3dCollection lstReturn = new Point3dCollection();
            foreach (Point2d ptPoint in lstPoints) lstReturn.Add(To3d(ptPoint, nNewHeight));
            return lstReturn;
        }
        #endregion

    }
    #endregion

}
