/*
 * Tests PlineSegmentCollection and its helpers on shapes whose measures are known exactly. The
 * collections are built from polylines, every kind of curve, point lists or ids. They are checked
 * for area, length, extents, containment, closest points, direction, conversion back to polylines
 * and result buffers, paths between two points, error detection and arc approximation. Arched
 * gives the standard shape, a 10 x 10 square capped by a half circle, and Rect gives a 10 x 5
 * rectangle. Near compares points within 1e-7.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;
using Xunit;

namespace Tests.ScAcad
{
    public class GeometryTests
    {
        private const double Tol = 1e-9;

        // 10 x 10 square, counterclockwise, its top side a half circle of radius 5 bulging out to (5,15):
        // area 100 + 25 pi / 2, length 30 + 5 pi
        private static Polyline Arched(double x = 0, double y = 0)
        {
            // Bulge 1 on vertex (x+10, y+10) makes the segment to (x, y+10) a counterclockwise
            // half circle, which bulges up to (x+5, y+15).
            return Drawing.Pline(true, x, y, 0, x + 10, y, 0, x + 10, y + 10, 1, x, y + 10, 0);
        }

        // 10 x 5 rectangle from (x,0), counterclockwise
        private static PlineSegmentCollection Rect(double x)
        {
            // The last point repeats the first, and the point constructor treats such a list as
            // closed.
            return new PlineSegmentCollection(new[] { P(x, 0), P(x + 10, 0), P(x + 10, 5), P(x, 5), P(x, 0) });
        }

        private static Point3d P(double x, double y, double z = 0)
        {
            return new Point3d(x, y, z);
        }

        private static void Near(Point3d ptExpected, Point3d ptActual)
        {
            // The 1e-7 tolerance absorbs rounding from arc and trigonometric calculations, where
            // exact equality would fail.
            Assert.True(ptExpected.DistanceTo(ptActual) < 1e-7, $"{ptExpected} <> {ptActual}");
        }

        [Fact]
        public void PolylineWithArcGivesAreaLengthAndShape()
        {
            using (var dwg = new Drawing())
            {
                var lstSegs = new PlineSegmentCollection(Arched());
                Assert.Equal(PlineSegmentSourceType.FromPolyline, lstSegs.BornBy);
                // The square's 100 plus half of pi * 5² gives 100 + 12.5 pi ≈ 139.27.
                Assert.Equal(100 + 12.5 * Math.PI, lstSegs.Area, 9);
                // Three straight sides give 30, plus half of 2 pi * 5 = 5 pi, about 45.71 in
                // total.
                Assert.Equal(30 + 5 * Math.PI, lstSegs.Length, 9);
                Assert.True(lstSegs.Closed);
                Assert.False(lstSegs.Clockwise);
                // A closed collection has four vertices; the closing point is not repeated.
                Assert.Equal(4, lstSegs.NumberOfVertices);
                Assert.Equal(new[] { P(0, 0), P(10, 0), P(10, 10), P(0, 10) }, lstSegs.Vertices);
                // Segment 2 is the arc from (10,10) to (0,10), and its Mid lies on the arc, not on
                // the chord.
                Near(P(5, 15), lstSegs[2].Mid);
                Near(P(0, 0), lstSegs.Extents.MinPoint);
                // The extents include the top of the arc at y 15, not only the vertices.
                Near(P(10, 15), lstSegs.Extents.MaxPoint);
                // away from the origin the extents hold the segments alone
                Near(P(50, 0), Rect(50).Extents.MinPoint);

                Assert.True(lstSegs.Contains(P(5, 5)));
                // A point on the boundary counts as inside.
                Assert.True(lstSegs.Contains(P(10, 5)));
                Assert.False(lstSegs.Contains(P(12, 5)));
                // the ray from (7,5) meets the diamond's vertex (0,5): one crossing
                Assert.True(new PlineSegmentCollection(new[] { P(5, 0), P(10, 5), P(5, 10), P(0, 5), P(5, 0) }).Contains(P(7, 5)));
                // equal in area and length, yet apart
                Assert.False(Rect(0).Contains(Rect(50)));

                Near(P(5, 15), lstSegs.ClosestPointTo(P(5, 20)));
                PointOnSegment3d oOn = lstSegs.ClosestSegmentTo(P(5, 20));
                Assert.Equal(2, oOn.Segment.Id);
                // A parameter splits into segment index and fraction: 2.5 is segment 2, halfway
                // along, at the top of the arc.
                Assert.Equal(2.5, oOn.Parameter, 9);
                // (2.5,-3) is nearest to (2.5,0) on segment 0, a quarter of the way along its 10
                // units, so the parameter is 0.25.
                Assert.Equal(0.25, lstSegs.ClosestSegmentTo(P(2.5, -3)).Parameter, 9);

                // Reversing keeps the first vertex, reverses the order of the others, negates the
                // bulges and renumbers the ids; the area does not change.
                lstSegs.Clockwise = true;
                Assert.True(lstSegs.Clockwise);
                Assert.Equal(100 + 12.5 * Math.PI, lstSegs.Area, 9);
                Assert.Equal(new[] { P(0, 0), P(0, 10), P(10, 10), P(10, 0) }, lstSegs.Vertices);
                // After reversal the arc is segment 1, from (0,10) to (10,10), and turning
                // clockwise gives it bulge -1.
                Assert.Equal(-1, lstSegs[1].Bulge);
                Assert.Equal(new[] { 0, 1, 2, 3 }, lstSegs.Select(s => s.Id));
            }
        }

        [Fact]
        public void SegmentsBecomePolylinesAndLispVertexLists()
        {
            using (var dwg = new Drawing())
            {
                var lstSegs = new PlineSegmentCollection(Arched());
                // The collection's elevation carries into Create as the polyline's elevation and
                // as the z of its points.
                lstSegs.Elevation = 2;
                Polyline oPoly = lstSegs.Create();
                Assert.True(oPoly.Closed);
                Assert.Equal(2, oPoly.Elevation);
                Assert.Equal(new[] { P(0, 0, 2), P(10, 0, 2), P(10, 10, 2), P(0, 10, 2) }, Enumerable.Range(0, oPoly.NumberOfVertices).Select(oPoly.GetPoint3dAt));
                // The arc's bulge 1 is stored on vertex 2.
                Assert.Equal(new[] { 0.0, 0, 1, 0 }, Enumerable.Range(0, 4).Select(oPoly.GetBulgeAt));

                // Draw with null adds the polyline to model space, as the block lookup below
                // confirms.
                ObjectId oId = lstSegs.Draw(null);
                using (Transaction oTr = dwg.Db.TransactionManager.StartTransaction())
                {
                    var oBlocks = (BlockTable)oTr.GetObject(dwg.Db.BlockTableId, OpenMode.ForRead);
                    var oModel = (BlockTableRecord)oTr.GetObject(oBlocks[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                    Assert.Contains(oId, oModel.Cast<ObjectId>());
                    oTr.Commit();
                }
                // Reading the drawn id back gives the same area and elevation.
                var lstDrawn = new PlineSegmentCollection(oId);
                Assert.Equal(100 + 12.5 * Math.PI, lstDrawn.Area, 9);
                Assert.Equal(2, lstDrawn.Elevation);

                // The result buffer has 16 entries. Group 10 carries a vertex with the elevation
                // as its z, and the group 42 after it carries that vertex's bulge.
                TypedValue[] arrRb = lstSegs.AsResultBuffer().AsArray();
                Assert.Equal(16, arrRb.Length);
                Assert.Equal(new TypedValue(10, P(10, 10, 2)), arrRb[9]);
                Assert.Equal(new TypedValue(42, 1.0), arrRb[10]);
                lstSegs.Closed = false;
                // The open form also has 16 entries, but its vertex data sits at other positions;
                // the last vertex (0,10) has bulge 0.
                arrRb = lstSegs.AsResultBuffer().AsArray();
                Assert.Equal(16, arrRb.Length);
                Assert.Equal(new TypedValue(10, P(0, 10, 2)), arrRb[13]);
                Assert.Equal(new TypedValue(42, 0.0), arrRb[14]);
            }
        }

        [Fact]
        public void EveryCurveKindBecomesSegments()
        {
            using (var dwg = new Drawing())
            {
                var lstCircle = new PlineSegmentCollection(new Circle(P(3, 4), Vector3d.ZAxis, 5));
                // A circle becomes four segments, and the exact area of 25 pi shows they are arcs,
                // not chords.
                Assert.Equal(4, lstCircle.Count);
                Assert.Equal(25 * Math.PI, lstCircle.Area, 9);
                Assert.Equal(10 * Math.PI, lstCircle.Length, 9);
                Near(P(-2, -1), lstCircle.Extents.MinPoint);
                // The extents are the centre (3,4) plus and minus the radius 5.
                Near(P(8, 9), lstCircle.Extents.MaxPoint);

                // The arc runs counterclockwise from angle pi to 0, which is the lower half circle
                // starting at (-5,0): one segment with bulge 1 and length 5 pi.
                var lstArc = new PlineSegmentCollection((Curve)new Arc(P(0, 0), 5, Math.PI, 0));
                Assert.Equal(PlineSegmentSourceType.FromArc, lstArc.BornBy);
                Assert.Equal(1, lstArc[0].Bulge, 12);
                Assert.Equal(5 * Math.PI, lstArc.Length, 9);
                Near(P(-5, 0), lstArc.Start);

                var lstLine = new PlineSegmentCollection((Curve)new Line(P(1, 1), P(4, 5)));
                // From (1,1) to (4,5) is a 3-4-5 triangle, so the length is 5.
                Assert.Equal(5, lstLine.Length, 12);
                Assert.False(lstLine.Closed);

                // The same shape as Arched, built as a 2d polyline at elevation 2 with the bulge
                // on its third vertex, and added to the drawing so it can be read by id.
                var oPoly2d = new Polyline2d { Elevation = 2, Closed = true };
                foreach (var v in new[] { new Vertex2d(P(0, 0), 0, 0, 0, 0), new Vertex2d(P(10, 0), 0, 0, 0, 0), new Vertex2d(P(10, 10), 1, 0, 0, 0), new Vertex2d(P(0, 10), 0, 0, 0, 0) })
                    oPoly2d.AppendVertex(v);
                var lst2d = new PlineSegmentCollection(dwg.Add(oPoly2d));
                Assert.Equal(PlineSegmentSourceType.From2dPolyline, lst2d.BornBy);
                Assert.Equal(100 + 12.5 * Math.PI, lst2d.Area, 9);
                Assert.Equal(30 + 5 * Math.PI, lst2d.Length, 9);
                Assert.Equal(new[] { P(0, 0, 2), P(10, 0, 2), P(10, 10, 2), P(0, 10, 2) }, lst2d.Vertices);
                // the segment of a closed 2d polyline's last vertex closes on its first, an open one's ends where it starts
                var oTri = new Polyline2d { Closed = true };
                foreach (var pt in new[] { P(5, 5), P(15, 5), P(15, 15) })
                    oTri.AppendVertex(new Vertex2d(pt, 0, 0, 0, 0));
                Assert.Equal(new[] { P(15, 15), P(5, 5) }, new[] { new PlineSegment(oTri, 2).Start, new PlineSegment(oTri, 2).End });
                oTri.Closed = false;
                Assert.True(new PlineSegment(oTri, 2).IsZeroLength);
                // a cubic spline-fit 2d polyline runs along its fit points, not over its frame: a Bezier curve here, its middle (15,5)
                var oFitPoly = new Polyline2d();
                foreach (var pt in new[] { P(0, 0), P(10, 10), P(20, 0), P(30, 10) })
                    oFitPoly.AppendVertex(new Vertex2d(pt, 0, 0, 0, 0));
                oFitPoly.SplineFit(Poly2dType.CubicSplinePoly, 8);
                var lstFit2d = new PlineSegmentCollection(oFitPoly);
                // There are eight segments. The four points are symmetric about (15,5), so segment
                // 4 starts at the curve's middle.
                Assert.Equal(8, lstFit2d.Count);
                Near(P(15, 5), lstFit2d[4].Start);
                // The length matches the fitted curve's own distance from its start to its end
                // parameter.
                Assert.Equal(oFitPoly.GetDistanceAtParameter(oFitPoly.EndParam), lstFit2d.Length, 9);

                var oPoly3d = new Polyline3d();
                foreach (var pt in new[] { P(0, 0, 0), P(3, 0, 4), P(3, 12, 9) })
                    oPoly3d.AppendVertex(new PolylineVertex3d(pt));
                var lst3d = new PlineSegmentCollection(oPoly3d);
                Assert.Equal(2, lst3d.Count);
                // The first leg (3,0,4) is 5 long and the second, sqrt(12² + 5²), is 13, so the
                // total is 18.
                Assert.Equal(18, lst3d.Length, 12);
                Assert.False(lst3d.Closed);
                Assert.Equal(P(3, 12, 9), lst3d.End);

                // ellipse 10 x 5: area 50 pi, circumference about 48.442 (Ramanujan)
                var lstEllipse = new PlineSegmentCollection((Curve)new Ellipse(P(0, 0), Vector3d.ZAxis, new Vector3d(10, 0, 0), 0.5, 0, 2 * Math.PI));
                // The ellipse is approximated by arcs, as HasBulges shows, so its area and length
                // are checked only as ratios to three places.
                Assert.Equal(PlineSegmentSourceType.FromEllipse, lstEllipse.BornBy);
                Assert.True(lstEllipse.Closed);
                Assert.True(lstEllipse.HasBulges);
                Assert.Equal(1, lstEllipse.Area / (50 * Math.PI), 3);
                Assert.Equal(1, lstEllipse.Length / 48.442, 3);
                // its upper half, open: to (-10,0), half as long
                var lstHalfEllipse = new PlineSegmentCollection((Curve)new Ellipse(P(0, 0), Vector3d.ZAxis, new Vector3d(10, 0, 0), 0.5, 0, Math.PI));
                Assert.False(lstHalfEllipse.Closed);
                Near(P(-10, 0), lstHalfEllipse.End);
                // The half ellipse is half the full length to three places, and it ends at
                // (-10,0).
                Assert.Equal(0.5, lstHalfEllipse.Length / lstEllipse.Length, 3);

                // spline through 16 points of a circle of radius 10: area about 100 pi
                var lstFit = new Point3dCollection();
                // i runs from 0 to 16 inclusive, so the last fit point repeats the first and the
                // spline closes.
                for (int i = 0; i <= 16; i++)
                    lstFit.Add(P(10 * Math.Cos(i * Math.PI / 8), 10 * Math.Sin(i * Math.PI / 8)));
                var lstSpline = new PlineSegmentCollection((Curve)new Spline(lstFit, 4, 0));
                Assert.Equal(PlineSegmentSourceType.FromSpline, lstSpline.BornBy);
                Assert.True(lstSpline.Closed);
                // The area is within two places of 100 pi ≈ 314.16.
                Assert.Equal(1, lstSpline.Area / (100 * Math.PI), 2);

                // Repeating the first point at the end makes a point list closed.
                var lstPoints = new PlineSegmentCollection(new[] { P(0, 0), P(10, 0), P(10, 10), P(0, 10), P(0, 0) });
                Assert.True(lstPoints.Closed);
                Assert.Equal(100, lstPoints.Area, 12);
                var lstOpen = new PlineSegmentCollection(new Point2dCollection { new Point2d(0, 0), new Point2d(10, 0), new Point2d(10, 10), new Point2d(0, 10) });
                Assert.False(lstOpen.Closed);
                // An open list of four points still reports the enclosed area of 100.
                Assert.Equal(100, lstOpen.Area, 12);
                Assert.True(lstOpen.Clockwise == false && lstOpen.NumberOfVertices == 4);

                // a chord tolerance of 0 in the drawing's settings: the ellipse is divided as by the standard tolerance
                var oSettings = braraVia.StadtCAD.CleanupSettings.FromDwg;
                // The collection is built on a worker thread with a 30 second limit, so a
                // tolerance of 0 that never finishes fails the test instead of stalling the run.
                // The segment count has to match the earlier ellipse.
                oSettings.ToleranceChordToSpline = 0;
                oSettings.Save();
                var oRead = System.Threading.Tasks.Task.Run(() => new PlineSegmentCollection((Curve)new Ellipse(P(0, 0), Vector3d.ZAxis, new Vector3d(10, 0, 0), 0.5, 0, 2 * Math.PI)));
                Assert.True(oRead.Wait(30000), "hangs");
                Assert.Equal(lstEllipse.Count, oRead.Result.Count);
            }
        }

        [Fact]
        public void SegmentsBetweenTwoPointsRunTheChosenWay()
        {
            using (var dwg = new Drawing())
            {
                var lstSegs = new PlineSegmentCollection(Arched());
                // from (2,0) along the polyline to the top of the arch: 8 + 10 + a quarter circle; the other way round 2 + 10 + a quarter circle
                PlineSegmentCollection lstAlong = lstSegs.GetSegments(P(2, 0), P(5, 15), 1), lstAgainst = lstSegs.GetSegments(P(2, 0), P(5, 15), -1);
                Assert.Equal(18 + 2.5 * Math.PI, lstAlong.Length, 9);
                Assert.Equal(12 + 2.5 * Math.PI, lstAgainst.Length, 9);
                // The last piece along is the quarter arc from (10,10) to the top, with bulge
                // tan(90°/4) = sqrt 2 - 1 ≈ 0.414. Going against, it runs clockwise from (0,10),
                // so the bulge is negative.
                Assert.Equal(Math.Sqrt(2) - 1, lstAlong.Last.Bulge, 9);
                Assert.Equal(-(Math.Sqrt(2) - 1), lstAgainst.Last.Bulge, 9);
                foreach (PlineSegmentCollection lst in new[] { lstAlong, lstAgainst })
                {
                    Near(P(2, 0), lst.Start);
                    Near(P(5, 15), lst.End);
                }
                // A third point chooses the way: (12,5) lies on the right, so the path through x
                // 10 is taken, while (-2,5) gives the left way.
                Assert.Equal(18 + 2.5 * Math.PI, lstSegs.GetSegments(P(2, 0), P(5, 15), P(12, 5)).Length, 9);
                Assert.Equal(12 + 2.5 * Math.PI, lstSegs.GetSegments(P(2, 0), P(5, 15), P(-2, 5)).Length, 9);

                // both points on one side: the piece between them, or all the rest
                Assert.Equal(6, lstSegs.GetSegments(P(2, 0), P(8, 0), 1).Length, 9);
                // Along, (2,0) to (8,0) is just 6; against, it runs around everything else: 30 + 5
                // pi - 6 = 24 + 5 pi.
                Assert.Equal(24 + 5 * Math.PI, lstSegs.GetSegments(P(2, 0), P(8, 0), -1).Length, 9);

                // an open polyline has one way only, from the first point to the second
                var lstOpen = new PlineSegmentCollection(Drawing.Pline(false, 0, 0, 0, 10, 0, 0, 10, 10, 0));
                PlineSegmentCollection lstPart = lstOpen.GetSegments(P(10, 5), P(5, 0));
                // The points are given against the polyline's order, yet the piece runs from
                // (10,5) down to (10,0) and across to (5,0), 5 + 5 = 10 long.
                Assert.Equal(10, lstPart.Length, 9);
                Near(P(10, 5), lstPart.Start);
                Near(P(5, 0), lstPart.End);
            }
        }

        [Fact]
        public void ErrorsAreFoundAndDoublesCleaned()
        {
            using (var dwg = new Drawing())
            {
                var lstBowTie = new PlineSegmentCollection(new[] { P(0, 0), P(10, 10), P(10, 0), P(0, 10), P(0, 0) });
                // The bow tie's diagonals cross once, at (5,5).
                Assert.Equal(new[] { P(5, 5) }, lstBowTie.SelfIntersects);
                Assert.False(lstBowTie.HasDoubledPoints);
                Assert.Equal(1, lstBowTie.NumberOfErrors);

                var lstDoubled = new PlineSegmentCollection(new[] { P(0, 0), P(10, 0), P(10, 0), P(10, 10), P(0, 10), P(0, 0) });
                // (10,0) entered twice makes one zero-length segment.
                Assert.Equal(new[] { P(10, 0) }, lstDoubled.DoubledPoints);
                Assert.Equal(1, lstDoubled.NumberOfZeroSegments);
                Assert.Empty(lstDoubled.SelfIntersects);
                // CleanDoubles removes the zero segment, leaving four, and renumbers the ids from
                // 0.
                lstDoubled.CleanDoubles();
                Assert.Equal(4, lstDoubled.Count);
                Assert.False(lstDoubled.HasGeometricErrors);
                Assert.Equal(100, lstDoubled.Area, 12);
                Assert.Equal(new[] { 0, 1, 2, 3 }, lstDoubled.Select(s => s.Id));
                // an open polyline keeps its last segment once: 6 + 6
                Point3d[] arrOpen = { P(0, 0), P(6, 0), P(6, 0), P(6, 6) };
                PlineSegmentCollection lstOpen = new PlineSegmentCollection(arrOpen), lstOpenTol = new PlineSegmentCollection(arrOpen);
                lstOpen.CleanDoubles();
                // A tolerance of 0.1 also removes the doubled point; the length stays 6 + 6 = 12.
                lstOpenTol.CleanDoublesByTolerance(0.1);
                Assert.Equal(new[] { P(0, 0), P(6, 0), P(6, 6) }, lstOpen.Vertices);
                Assert.Equal(12, lstOpenTol.Length, 9);

                // a half circle of radius 5 in steps of 10 degrees: 18 chords of 10 sin 5°, their ends on the circle
                var lstHalf = new PlineSegmentCollection { new PlineSegment(P(0, 0), P(10, 0), 1) };
                // Steps of 10 degrees over 180 give 18 chords, each 2 * 5 * sin 5°, so the total
                // is 180 sin(pi/36) ≈ 15.69.
                PlineSegmentCollection lstChords = lstHalf.GetSegments(10);
                Assert.Equal(18, lstChords.Count);
                Assert.False(lstChords.HasBulges);
                Assert.Equal(180 * Math.Sin(Math.PI / 36), lstChords.Length, 9);
                Assert.All(lstChords.Vertices.Cast<Point3d>(), pt => Assert.Equal(5, pt.DistanceTo(P(5, 0)), 9));
                // Chord 9 starts after 90 degrees at (5,-5), because the arc with bulge 1 from
                // (0,0) to (10,0) runs below the chord.
                Near(P(5, -5), lstChords[9].Start);
                // without a step angle the drawing's setting of 5 degrees is taken
                Assert.Equal(36, lstHalf.GetSegments().Count);
                // the approximated rectangle keeps the ids 0..3: its right side is segment 1
                Assert.Equal(1, new PlineSegmentCollection(Rect(0), 5).ClosestSegmentTo(P(13, 4)).Segment.Id);
            }
        }

        /// <summary>
        /// Pure geometry with no drawing: bulges from three points or from a centre and direction,
        /// arc centres from bulges, angle differences and point list helpers.
        /// </summary>
        [Fact]
        public void BulgesPointsAndAngles()
        {
            // Through (5,-5) is a counterclockwise half circle with bulge 1, through (5,5) the
            // clockwise one with -1, and a collinear third point gives 0.
            Assert.Equal(1, ArcBulge.GetBulge(P(0, 0), P(5, -5), P(10, 0)), 12);
            Assert.Equal(-1, ArcBulge.GetBulge(P(0, 0), P(5, 5), P(10, 0)), 12);
            Assert.Equal(0, ArcBulge.GetBulge(P(0, 0), P(5, 0), P(10, 0)));
            // A quarter circle about (0,0) from (5,0) to (0,5) gives tan(90°/4) = sqrt 2 - 1. With
            // the clockwise flag the arc covers 270 degrees, giving -tan 67.5° = -(sqrt 2 + 1).
            // For the centre check, tan(pi/8) means 90 degrees, and half the chord, 2, divided by
            // tan 45° puts the centre 2 from the chord.
            Assert.Equal(Math.Sqrt(2) - 1, ArcBulge.GetBulge(P(5, 0), P(0, 5), P(0, 0), false), 12);
            // clockwise from (5,0) to (0,5): three quarters of the circle
            Assert.Equal(-(Math.Sqrt(2) + 1), ArcBulge.GetBulge(P(5, 0), P(0, 5), P(0, 0), true), 12);
            // a quarter circle counterclockwise over the chord (0,0)-(4,0): radius 2 sqrt 2, centre 2 left of the chord
            Near(P(2, 2), new PlineSegment(P(0, 0), P(4, 0), Math.Tan(Math.PI / 8)).Center);

            // From 350 to 10 degrees the difference wraps around to 20 degrees, not -340.
            Assert.Equal(Angle.Grd2Rad(20), Angle.Delta(Angle.Grd2Rad(350), Angle.Grd2Rad(10)), 12);
            // The path turns from heading east to heading south at (10,0), a clockwise quarter
            // turn of -pi/2.
            Assert.Equal(-Math.PI / 2, Angle.Delta(P(0, 0), P(10, 0), P(10, -10)), 12);

            var lstSquare = new Point3dCollection { P(0, 0), P(10, 0), P(10, 10), P(0, 10) };
            Assert.Equal(P(5, 5), lstSquare.Mid());
            Assert.False(Points.IsClockwise(lstSquare));
            // Reversing the order of the corners makes the square clockwise.
            Assert.True(Points.IsClockwise(lstSquare.Cast<Point3d>().Reverse().ToArray()));
            Assert.True(Points.Contains(lstSquare, P(5, 5)));
            Assert.False(Points.Contains(lstSquare, P(15, 5)));
            // 5.6 + 4.6 > 10: past the triangle's side x + y = 10
            Assert.False(Points.Contains(new Point3dCollection { P(0, 0), P(10, 0), P(0, 10) }, P(5.6, 4.6)));
            // The Point2dCollection overload gives the same result: 5.6 + 4.6 = 10.2 lies past the
            // side.
            Assert.False(Points.Contains(new Point2dCollection { new Point2d(0, 0), new Point2d(10, 0), new Point2d(0, 10) }, new Point2d(5.6, 4.6)));
            Assert.True(Points.ContainsBySegment(lstSquare, new Point3dCollection { P(2, 1), P(9, 2) }));
            // (11,2) lies outside the square, so the segment to it is not contained.
            Assert.False(Points.ContainsBySegment(lstSquare, new Point3dCollection { P(1, 1), P(11, 2) }));
            Assert.Equal(P(5, 5), Points.Center3d(Points.Extents(lstSquare)));
            // A distance of 5 at the angle of a 3-4-5 triangle reaches (3,4).
            Near(P(3, 4), Points.Polar(P(0, 0), Math.Atan2(4, 3), 5));
        }

        /// <summary>
        /// PlineGeometryData records an id, area, length and points for each curve, and the
        /// collection is indexed by ObjectId. Containment, same size and same geometry are compared
        /// between entries: a moved copy has the same size but not the same geometry.
        /// </summary>
        [Fact]
        public void GeometryDataComparesPolylines()
        {
            using (var dwg = new Drawing())
            {
                // Inner is a 2 x 2 square from (2,2) inside Outer, and Moved is Arched shifted 20
                // to the right.
                ObjectId oOuter = dwg.Add(Arched()), oInner = dwg.Add(Drawing.Pline(true, 2, 2, 0, 4, 2, 0, 4, 4, 0, 2, 4, 0)), oMoved = dwg.Add(Arched(20, 0));
                var lstData = new PlineGeometryDataCollection();
                using (Transaction oTr = dwg.Db.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId oId in new[] { oOuter, oInner, oMoved })
                        lstData.Add(new PlineGeometryData((Curve)oTr.GetObject(oId, OpenMode.ForRead)));
                    oTr.Commit();
                }
                PlineGeometryData oData = lstData[oOuter];
                Assert.Equal(oOuter, oData.ObjectId);
                Assert.Equal(100 + 12.5 * Math.PI, oData.Area, 9);
                // Points lists the vertices with each arc's midpoint inserted after the arc's
                // start, giving five points.
                Assert.Equal(30 + 5 * Math.PI, oData.Length, 9);
                // the vertices and the arc's middle
                Assert.Equal(new[] { P(0, 0), P(10, 0), P(10, 10), P(5, 15), P(0, 10) }, oData.Points);

                // The outer shape contains the inner square but not the other way round, and a
                // shape contains itself.
                Assert.True(oData.Contains(lstData[oInner]));
                Assert.False(lstData[oInner].Contains(oData));
                Assert.True(oData.Contains(oData));
                Assert.False(oData.Contains(lstData[oMoved]));
                Assert.True(oData.SameSizeAs(lstData[oMoved]));
                Assert.False(oData.SameGeometryAs(lstData[oMoved]));
                Assert.True(oData.SameGeometryAs(oData));
                // An id that was never added gives an empty entry with ObjectId.Null rather than
                // null.
                Assert.Equal(ObjectId.Null, lstData[ObjectId.Null].ObjectId);
                Assert.Empty(lstData[ObjectId.Null].Segments);

                var oAreas = new PolygonAreaCollections { { oOuter, oData.Area } };
                Assert.Equal(oData.Area, oAreas[oOuter]);
                // PolygonAreaCollections maps ids to areas, and an id that was never added reads
                // as 0.
                Assert.Equal(0, oAreas[oInner]);
            }
        }
    }
}
