/*
 * Checks the jobs that call AutoCAD's native functions. Each call is observed afterwards through
 * Native, which records the command lines handed over and the temporary vectors drawn. The tests
 * cover the layer dialog, DXF data read through EntGet, environment values, Lisp symbols and
 * commands, and temporary vector drawing. Vectors turns the recorded vectors into text, so a whole
 * drawing run can be compared in one assertion.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Tests.ScAcad
{
    /// <summary>
    /// The jobs that reach AutoCAD's C functions (acad.exe, acdb18.dll): here the C stand-in libacad.so, read back through Native.
    /// </summary>
    public class NativeTests : IDisposable
    {
        private readonly Drawing _Dwg = new Drawing();
        /// <summary>
        /// The command count is taken when the instance is built, so NewCommands reports only the
        /// commands sent by the current test.
        /// </summary>
        private readonly int _Commands = Native.Commands.Count;

        public void Dispose()
        {
            _Dwg.Dispose();
        }

        // the command lines handed over since the test began
        private string[] NewCommands() => Native.Commands.Skip(_Commands).ToArray();

        // the temporary vectors on screen, as "x,y>x,y colour" with a "!" for highlighted ones
        private static string[] Vectors() => Native.Vectors.Select(v => FormattableString.Invariant($"{v.From.X:0.###},{v.From.Y:0.###}>{v.To.X:0.###},{v.To.Y:0.###} {v.Color}{(v.IsHighlighted ? "!" : "")}")).ToArray();

        [Fact]
        public void LayerManagerRunsTheClassicDialogAndKeepsTheCurrentLayer()
        {
            Layer.Init("Mauer");
            // The call returns the layer passed in, opens the dialog and runs the classic layer
            // command. The current layer stays "Mauer", and LAYERDLGMODE ends up at 1.
            Assert.Equal("0", Layer.Manager("0"));
            Assert.Equal(new[] { "DIALOG 1", "CMD _CLASSICLAYER" }, NewCommands());
            Assert.Equal("Mauer", AcApp.GetSystemVariable("CLAYER"));
            Assert.Equal((short)1, AcApp.GetSystemVariable("LAYERDLGMODE"));
            // With the second argument set to true, the returned layer also becomes the current
            // one.
            Assert.Equal("0", Layer.Manager("0", true));
            Assert.Equal("0", AcApp.GetSystemVariable("CLAYER"));
        }

        [Fact]
        public void EntGetGivesTheEntitysDxfData()
        {
            Layer.Init("Mauer");
            ObjectId nLine = _Dwg.Add(new Line(new Point3d(1, 2, 0), new Point3d(4, 6, 0)));
            // The entity name (group -1) comes first. The type (0), layer (8) and end point (11)
            // are only required to be present somewhere in the data.
            TypedValue[] arrData = Objects.EntGet(nLine).AsArray();
            Assert.Equal(new TypedValue(-1, nLine), arrData[0]);
            Assert.Contains(new TypedValue(0, "LINE"), arrData);
            Assert.Contains(new TypedValue(8, "Mauer"), arrData);
            Assert.Contains(new TypedValue(11, new Point3d(4, 6, 0)), arrData);
        }

        [Fact]
        public void EnvironmentValuesRoundTrip()
        {
            Assert.True(SysVar.SetEnv("ScTestEnv", "Grün 42"));
            Assert.Equal("Grün 42", SysVar.GetEnv("ScTestEnv"));
        }

        [Fact]
        public void LispSymbolsAndCommandsReachAutoCAD()
        {
            Assert.Equal(5100, Lisp.SetSym("sc:test", new ResultBuffer(new TypedValue(5005, "Haus"), new TypedValue(5001, 2.5), new TypedValue(5009, new Point3d(1, 2, 3)))));
            // The symbol reads back with the same types and values, in the same order.
            Assert.Equal(new[] { new TypedValue(5005, "Haus"), new TypedValue(5001, 2.5), new TypedValue(5009, new Point3d(1, 2, 3)) }, Lisp.GetSym("sc:test").AsArray());
            Assert.True(Lisp.IsSym("sc:test"));
            Assert.False(Lisp.IsSym("sc:unbekannt"));
            // AutoCAD keeps its own copy of every string group, also after the caller's buffer is gone
            using (var rb = new ResultBuffer(new TypedValue(-4, "<OR"), new TypedValue(430, "RAL 3000"))) Lisp.SetSym("sc:gruppen", rb);
            Assert.Equal(new[] { new TypedValue(-4, "<OR"), new TypedValue(430, "RAL 3000") }, Lisp.GetSym("sc:gruppen").AsArray());

            Lisp.PostCmd("_ZOOM _E ");
            Lisp.SendExpr("(princ)");
            Lisp.StartCmd("_REGEN");
            // Each call is recorded with its own prefix, in the order the calls were made.
            Assert.Equal(new[] { "POST _ZOOM _E ", "EXPR (princ)", "CMD _REGEN" }, NewCommands());
            Assert.True(Lisp.IsRegenCmd("REGENALL") && !Lisp.IsRegenCmd("ZOOM"));
            Assert.True(Lisp.IsZoomCmd("PAN") && !Lisp.IsZoomCmd("LINE"));
        }

        [Fact]
        public void RedrawTakesTheTemporaryVectorsAway()
        {
            GrDraw.Line(new Point3d(0, 0, 0), new Point3d(1, 1, 0));
            Assert.NotEmpty(Native.Vectors);
            // Redraw clears every temporary vector drawn so far.
            View.Redraw();
            Assert.Empty(Native.Vectors);
        }

        [Fact]
        public void TemporaryVectorsReachTheScreenWithTheirColours()
        {
            // The screen is cleared first so that only this test's vectors are compared.
            View.Redraw();
            GrDraw.Line(new Point3d(0, 0, 0), new Point3d(3, 4, 0), 3);
            // The closed flag adds the segment from 2,2 back to 0,0.
            GrDraw.Polyline(new Point3dCollection { new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 2, 0) }, true, 2, false);
            // Without further arguments, the polyline segments are drawn in colour 1 and
            // highlighted.
            GrDraw.Polyline(new PlineSegmentCollection(Drawing.Pline(false, 5, 0, 0, 6, 0, 0)));
            new GrVector(4, new Point3d(1, 1, 0), new Point3d(1, 2, 0), false).Draw();
            new GrVectorCollection(5, new Point3dCollection { new Point3d(7, 0, 0), new Point3d(7, 1, 0) }).Draw(-1);
            Assert.Equal(new[] { "0,0>3,4 3!", "0,0>2,0 2", "2,0>2,2 2", "2,2>0,0 2", "5,0>6,0 1!", "1,1>1,2 4", "7,0>7,1 5" }, Vectors());

            // a cross of the given size in fiftieths of the view height: arms of 0.95 and 1 times the size, diagonal
            View.Redraw();
            _Dwg.Doc.Editor.SetCurrentView(new ViewTableRecord { Height = 100 });
            Points.ShowAsCross(new Point3d(10, 10, 0), 6, 1.5);
            // A size of 1.5 fiftieths of a view height of 100 gives 3. Each arm is split into
            // diagonal offsets: 3 × 0.95 / √2 ≈ 2.015 on one side of 10,10 and 3 / √2 ≈ 2.121 on
            // the other. Both lines are drawn in colour 6.
            double a = 3 * 0.95 / Math.Sqrt(2), b = 3 / Math.Sqrt(2);
            Assert.Equal(new[] { FormattableString.Invariant($"{10 - a:0.###},{10 - a:0.###}>{10 + b:0.###},{10 + b:0.###} 6"),
                FormattableString.Invariant($"{10 - a:0.###},{10 + a:0.###}>{10 + b:0.###},{10 - b:0.###} 6") }, Vectors());
        }
    }
}
