/*
 * Checks the user-facing jobs by queueing answers with Editor.QueueInput before each call that
 * prompts, then reading back what ended up on screen through the transient manager. Shown turns
 * every transient block reference into sorted text (block name, position, scale and colour index),
 * so a whole marker display can be compared with a single assertion. The tests cover splitting a
 * closed polyline at a picked side, error markers that move with their polyline, filtering picked
 * block references by block name, and adding, finding, recolouring, removing and auto-scaling
 * transient markers. Each test runs against the fresh drawing created by its own instance.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using braraVia.AutoCAD;
using Xunit;

namespace Tests.ScAcad
{
    /// <summary>
    /// The jobs that ask the user (answers queued for the editor) or show transient graphics.
    /// </summary>
    public class InteractiveTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own drawing, which
        /// Dispose closes when the test ends.
        /// </summary>
        private readonly Drawing _Dwg = new Drawing();

        public void Dispose()
        {
            _Dwg.Dispose();
        }

        // the block references on screen as "name x,y scale colour"
        private static string[] Shown() => TransientManager.CurrentTransientManager.Transients.Select(t => t.Drawable).OfType<BlockReference>()
            .Select(b => FormattableString.Invariant($"{b.Name} {b.Position.X:0.###},{b.Position.Y:0.###} {b.ScaleFactors.X:0.###} {b.ColorIndex}")).OrderBy(s => s).ToArray();

        [Fact]
        public void GetSegmentsOfAClosedPolylineTakesThePickedSide()
        {
            // A closed 10 by 10 square; the cut from 5,0 to 5,10 divides it into a left half and a
            // right half.
            var oSegs = new PlineSegmentCollection(Drawing.Pline(true, 0, 0, 0, 10, 0, 0, 10, 10, 0, 0, 10, 0));
            // The count is taken before any picking so that the last assertion proves the prompt
            // leaves no temporary graphics behind.
            int nShown = TransientManager.CurrentTransientManager.Transients.Count;
            // The answer is queued before GetSegments runs, so the prompt inside it consumes that
            // answer instead of waiting for the user.
            Func<object, PlineSegmentCollection> fnPick = oAnswer =>
            {
                Editor.QueueInput(oAnswer);
                return oSegs.GetSegments(new Point3d(5, 0, 0), new Point3d(5, 10, 0));
            };
            PlineSegmentCollection oLeft = fnPick(new Point3d(1, 4, 0)), oRight = fnPick(new Point3d(9, 6, 0));
            // Each side is 5 along the bottom, 10 up the outer edge and 5 along the top, which
            // makes 20; the comparison is to 9 decimal places.
            Assert.Equal(20, oLeft.Length, 9);
            Assert.Equal(20, oRight.Length, 9);
            Assert.All(oLeft, oSeg => Assert.True(oSeg.Start.X <= 5 && oSeg.End.X <= 5));
            Assert.All(oRight, oSeg => Assert.True(oSeg.Start.X >= 5 && oSeg.End.X >= 5));
            // A cancelled prompt makes GetSegments return null rather than either half.
            Assert.Null(fnPick(PromptStatus.Cancel));
            Assert.Equal(nShown, TransientManager.CurrentTransientManager.Transients.Count);
        }

        [Fact]
        public void ErrorMarkersFollowThePolylineUntilRemoved()
        {
            // a doubled vertex at 10,10 and a crossing at 5,5; markers of size 20 in a view 100 high are scaled 5
            _Dwg.Doc.Editor.SetCurrentView(new ViewTableRecord { Height = 100 });
            // The vertices run 0,0 to 10,10, then 10,10 again, then 10,0 and 0,10, and the
            // polyline is closed. The repeated 10,10 is the doubled vertex, and the edges
            // 0,0–10,10 and 10,0–0,10 cross at 5,5.
            ObjectId nPoly = _Dwg.Add(Drawing.Pline(true, 0, 0, 0, 10, 10, 0, 10, 10, 0, 10, 0, 0, 0, 10, 0));
            using (Transaction oTr = _Dwg.Db.TransactionManager.StartTransaction())
            {
                var oPoly = (Curve)oTr.GetObject(nPoly, OpenMode.ForRead);
                // Adding the markers returns the error count, and in the same step it shows one
                // marker per error, with colour 20 for the crossing and 51 for the doubled vertex.
                PlineErrorData oData = PlineErrorMarkerCollection.Add(oPoly);
                Assert.Equal(2, oData.NumberOfErrors);
                Assert.Equal(new[] { "ScErrorCross 5,5 5 20", "ScErrorDouble 10,10 5 51" }, Shown());
                oTr.Commit();
            }
            // The polyline is moved by 5 along X in a separate, committed transaction. Both
            // markers follow it, from 5,5 to 10,5 and from 10,10 to 15,10, and their scale of 5
            // does not change.
            using (Transaction oTr = _Dwg.Db.TransactionManager.StartTransaction())
            {
                ((Entity)oTr.GetObject(nPoly, OpenMode.ForWrite)).TransformBy(Matrix3d.Displacement(new Vector3d(5, 0, 0)));
                oTr.Commit();
            }
            Assert.Equal(new[] { "ScErrorCross 10,5 5 20", "ScErrorDouble 15,10 5 51" }, Shown());
            var oCurve = (Curve)nPoly.GetObject(OpenMode.ForRead);
            PlineErrorMarkerCollection.Remove(oCurve);
            Assert.Empty(Shown());
            PlineErrorMarkerCollection.Add(oCurve);
            Assert.Equal(2, Shown().Length);
            // Closing the drawing without saving removes its markers and the curve's registration.
            _Dwg.Doc.CloseAndDiscard();
            Assert.Empty(Shown());
            Assert.False(PlineErrorMarkerCollection.Has(oCurve));
        }

        [Fact]
        public void GetReferencesKeepsThePickedReferencesOfTheBlock()
        {
            ObjectId nHaus = Blocks.GetOrCreate("Haus"), nBaum = Blocks.GetOrCreate("Baum");
            ObjectId nRef1 = _Dwg.Add(new BlockReference(new Point3d(0, 0, 0), nHaus)), nRef2 = _Dwg.Add(new BlockReference(new Point3d(5, 0, 0), nHaus));
            ObjectId nOther = _Dwg.Add(new BlockReference(new Point3d(9, 0, 0), nBaum)), nLine = _Dwg.Add(new Line(new Point3d(0, 0, 0), new Point3d(1, 1, 0)));
            // Console output is redirected so that the filter message can be checked. It is
            // restored in finally so that a failed assertion does not leave later tests writing
            // into this StringWriter.
            TextWriter oOut = Console.Out;
            var oMessages = new StringWriter();
            Console.SetOut(oMessages);
            try
            {
                // The picks are queued in this order. Only the two references to the requested
                // block come back, and they stay in pick order; the reference to the other block
                // and the line are dropped.
                Editor.QueueInput(new[] { nRef1, nOther, nLine, nRef2 });
                Assert.Equal(new[] { nRef1, nRef2 }, Blocks.GetReferences(null, "Haus", false, null).Cast<ObjectId>());
            }
            finally
            {
                Console.SetOut(oOut);
            }
            Assert.EndsWith("\nEin Objekt ausgefiltert...", oMessages.ToString());
        }

        [Fact]
        public void TransientMarkersAreAddedFoundAndRemoved()
        {
            ObjectId nMark = Blocks.GetOrCreate("Mark"), nPin = Blocks.GetOrCreate("Pin");
            // Four Add overloads are used: a plain marker, a marker with text, a marker with a
            // leader line from a second point, and a list form that places one marker per point
            // and returns one id per point. None of them is auto-scaled, so a size of 2 shows as
            // scale 2.
            long nA = TransientMarkers.Add(new Point3d(1, 1, 0), nMark, 2, 0, 1, false, "a");
            long nB = TransientMarkers.Add(new Point3d(2, 2, 0), nPin, "Text", 2, 2, false, "b");
            long nC = TransientMarkers.Add(new Point3d(3, 3, 0), new Point3d(0, 3, 0), nMark, 2, 3, false, "c");
            var lstD = TransientMarkers.Add(new Point3dCollection { new Point3d(4, 4, 0), new Point3d(5, 5, 0), new Point3d(3, 3, 0) }, nPin, 2, 0, 4, false, "d");
            var oDoc = _Dwg.Doc;
            Assert.True(TransientMarkers.HasMarkers(oDoc) && TransientMarkers.HasMarkers(nPin));
            // Markers of a drawing are listed in the order they were added.
            Assert.Equal(new[] { nA, nB, nC }.Concat(lstD), TransientMarkers.GetMarkers(oDoc));
            Assert.Equal(new[] { nA, nC }, TransientMarkers.GetMarkers(nMark));
            // A lookup by point finds every marker placed there, even when they come from
            // different Add calls.
            Assert.Equal(new[] { nC, lstD[2] }, TransientMarkers.GetMarkers(oDoc, new Point3d(3, 3, 0)));
            Assert.Equal(lstD, TransientMarkers.GetMarkers(oDoc, "d"));
            var lstAll = TransientManager.CurrentTransientManager.Transients;
            Assert.Equal("Text", lstAll.Select(t => t.Drawable).OfType<DBText>().Single().TextString);
            Line oLine = lstAll.Select(t => t.Drawable).OfType<Line>().Single();
            Assert.Equal(new Point3d(0, 3, 0), oLine.StartPoint);

            // SetColor returns false for an id that no marker has, such as 999.
            Assert.True(TransientMarkers.SetColor(oDoc, nC, 6) && TransientMarkers.SetColor(oDoc, lstD, 5) && !TransientMarkers.SetColor(oDoc, 999, 6));
            // without a drawing the active one is meant
            Assert.True(TransientMarkers.SetColor(nId: nA, nACI: 1) && TransientMarkers.SetColor(lstMarkers: new[] { nA }.ToList(), nACI: 1));
            // The leader line of the marker at 3,3 took that marker's new colour 6.
            Assert.Equal(6, oLine.ColorIndex);
            Assert.Equal(new[] { "Mark 1,1 2 1", "Mark 3,3 2 6", "Pin 2,2 2 2", "Pin 3,3 2 5", "Pin 4,4 2 5", "Pin 5,5 2 5" }, Shown());

            TransientMarkers.Remove(oDoc, nA);
            Assert.Equal(new[] { nB, nC }.Concat(lstD), TransientMarkers.GetMarkers(oDoc));
            // Removing by tag also takes away the text that belongs to that marker.
            TransientMarkers.Remove(oDoc, "b");
            Assert.Equal(new[] { "Mark 3,3 2 6", "Pin 3,3 2 5", "Pin 4,4 2 5", "Pin 5,5 2 5" }, Shown());
            Assert.Empty(lstAll.Select(t => t.Drawable).OfType<DBText>());
            // Filtering by block and point removes only the Pin at 3,3 and leaves the Mark at the
            // same point. The next call, by drawing and point, removes the Pin at 4,4.
            TransientMarkers.Remove(nPin, new Point3d(3, 3, 0));
            TransientMarkers.Remove(oDoc, new Point3d(4, 4, 0));
            Assert.Equal(new[] { "Mark 3,3 2 6", "Pin 5,5 2 5" }, Shown());
            // Removing by block takes away the Mark at 3,3 together with its leader line.
            TransientMarkers.Remove(nMark);
            Assert.Empty(lstAll.Select(t => t.Drawable).OfType<Line>());
            TransientMarkers.Remove(oDoc, lstD, true);
            Assert.Empty(Shown());
            Assert.False(TransientMarkers.HasMarkers(oDoc));

            TransientMarkers.Add(new Point3d(1, 1, 0), nMark, 2, 0, 1, false);
            TransientMarkers.Remove(oDoc);
            Assert.False(TransientMarkers.HasMarkers(oDoc));
            // another drawing's markers are its own; removing the last one leaves none
            long nE = TransientMarkers.Add(new Point3d(1, 1, 0), nMark, 2, 0, 1, false);
            // While this using block runs, the second drawing is the active one.
            using (var other = new Drawing("Other.dwg"))
            {
                TransientMarkers.Add(new Point3d(2, 2, 0), Blocks.GetOrCreate("Mark"), 2, 0, 1, false);
                Assert.Equal(new[] { nE }, TransientMarkers.GetMarkers(oDoc));
                // a block definition's markers are those of its own drawing, not of the active one
                Assert.True(TransientMarkers.HasMarkers(nMark));
                Assert.Equal(new[] { nE }, TransientMarkers.GetMarkers(nMark));
                TransientMarkers.Remove(oDoc, nE);
                Assert.False(TransientMarkers.HasMarkers(oDoc));
                Assert.Empty(TransientMarkers.GetMarkers(oDoc));
            }
            TransientMarkers.Add(new Point3d(1, 1, 0), nMark, 2, 0, 1, false);
            // Remove with no arguments clears the markers, so nothing is left on screen.
            TransientMarkers.Remove();
            Assert.Empty(Shown());
        }

        [Fact]
        public void AutoScaledMarkersFollowTheZoom()
        {
            var oEd = _Dwg.Doc.Editor;
            oEd.SetCurrentView(new ViewTableRecord { Height = 100 });
            ObjectId nMark = Blocks.GetOrCreate("Mark");
            // an auto-scaled marker's scale is the view height divided by its size
            TransientMarkers.Add(new Point3d(1, 1, 0), nMark, 20, 0, 1, true);
            TransientMarkers.Add(new Point3d(2, 2, 0), nMark, 4, 0, 1, false);
            Assert.Equal(new[] { "Mark 1,1 5 1", "Mark 2,2 4 1" }, Shown());
            oEd.SetCurrentView(new ViewTableRecord { Height = 300 });
            // Zooming to a height of 300 rescales only the auto-scaled marker, to 300 / 20 = 15.
            Assert.Equal(new[] { "Mark 1,1 15 1", "Mark 2,2 4 1" }, Shown());
            // without a drawing the active one is meant
            Assert.True(TransientMarkers.GetAutoScale());
            // With auto-scaling off, the zoom to 200 leaves the marker at 15 until Update is
            // called. Update recomputes 200 / 20 = 10.
            TransientMarkers.SetAutoScale(doAutoScale: false);
            Assert.False(TransientMarkers.GetAutoScale(_Dwg.Doc));
            oEd.SetCurrentView(new ViewTableRecord { Height = 200 });
            Assert.Equal(new[] { "Mark 1,1 15 1", "Mark 2,2 4 1" }, Shown());
            TransientMarkers.Update(_Dwg.Doc);
            Assert.Equal(new[] { "Mark 1,1 10 1", "Mark 2,2 4 1" }, Shown());
            // updating a drawing that is not the active one scales its own markers to its own view
            oEd.SetCurrentView(new ViewTableRecord { Height = 60 });
            // Update uses the view height of its own drawing, 60, even though the other drawing is
            // active, which gives 60 / 20 = 3.
            using (new Drawing("Other.dwg"))
                TransientMarkers.Update(_Dwg.Doc);
            Assert.Equal(new[] { "Mark 1,1 3 1", "Mark 2,2 4 1" }, Shown());
        }
    }
}
