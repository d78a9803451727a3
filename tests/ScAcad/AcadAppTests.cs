/*
 * Exercises the AutoCAD helper layer in a running document session. It covers AcadApp's
 * registry-derived release, profile, name and paths, the caption and process lookup, Progress and
 * status-bar text, View zooming and visibility, viewport numbers and SysVar. Tests needing files
 * or entities open a Drawing, and the registry keys, culture and process a test sets up are
 * removed in finally blocks so a failing assertion leaves nothing behind.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.AutoCAD;
using Microsoft.Win32;
using Xunit;

namespace Tests.ScAcad
{
    public class AcadAppTests
    {
        [Fact]
        public void AcadAppReadsReleaseProductProfileAndPathsFromTheRegistry()
        {
            string strKey = HostApplicationServices.Current.RegistryProductRootKey;
            // AcadKey must equal the host's product root key, and the version text "18.2" is also
            // expected as the double 18.2.
            Assert.Equal(new object[] { strKey, "18.2", 18.2, "<<Unnamed Profile>>" }, new object[] { AcadApp.AcadKey, AcadApp.AcadVer, AcadApp.AcadRel, AcadApp.AcadProfile });
            // the release is read alike where a comma separates the decimals
            CultureInfo oCulture = CultureInfo.CurrentCulture;
            // German formatting uses a comma as decimal separator, so a culture-dependent parse of
            // "18.2" would not give 18.2. The private static GetAcadRel is reached by reflection
            // to read the release again under that culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(18.2, typeof(AcadApp).GetMethod("GetAcadRel", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null));
            }
            finally
            {
                CultureInfo.CurrentCulture = oCulture;
            }
            using (var dwg = new Drawing())
            {
                string strSupport = Path.Combine(dwg.Folder, "Support"), strFonts = Path.Combine(dwg.Folder, "Fonts"), strInstall = Path.Combine(dwg.Folder, "Acad");
                // Chooses what to delete afterwards: the whole Autodesk key if this test creates
                // it, else only the product key, so keys that existed before stay.
                string strNew = Registry.LocalMachine.OpenSubKey(@"Software\Autodesk") == null ? @"Software\Autodesk" : strKey;
                RegistryKey oProduct = Registry.LocalMachine.CreateSubKey(strKey);
                oProduct.SetValue("ProductName", "AutoCAD Map 3D 2012");
                oProduct.SetValue("Location", strInstall);
                RegistryKey oGeneral = Registry.CurrentUser.CreateSubKey(strKey + @"\Profiles\<<Unnamed Profile>>\General");
                // The value mixes a trailing space, a trailing backslash, an empty entry and an
                // upper-case repeat of the support folder. The expected result is just the support
                // and fonts folders, each ending in one backslash, so entries are trimmed, empties
                // dropped and repeats differing only in case dropped.
                oGeneral.SetValue("ACAD", strSupport + " ;" + strFonts + @"\;;" + strSupport.ToUpper());
                try
                {
                    Assert.Equal("AutoCAD Map 3D 2012", AcadApp.AcadName);
                    // The installation folder gains a trailing backslash.
                    Assert.Equal(strInstall + "\\", AcadApp.AcadInstallPath);
                    Assert.Equal(new[] { strSupport + "\\", strFonts + "\\" }, AcadApp.AcadSupportPaths);
                    // the working folder first, then the drawing's, the support paths and the installation folder
                    Assert.Equal(new[] { Directory.GetCurrentDirectory(), dwg.Folder, strSupport, strFonts, strInstall }.Select(s => s + "/"), AcadApp.AcadSearchPaths.Select(Dbk.Unix));
                }
                finally
                {
                    Registry.LocalMachine.DeleteSubKeyTree(strNew);
                }
                // With the product key deleted, the name now reads null.
                Assert.Null(AcadApp.AcadName);
                // without a value in the profile: AutoCAD's environment value
                oGeneral.DeleteValue("ACAD");
                // The environment value is emptied again afterwards so it does not reach later
                // tests.
                SysVar.SetEnv("ACAD", strFonts);
                Assert.Equal(new[] { strFonts + "\\" }, AcadApp.AcadSupportPaths);
                SysVar.SetEnv("ACAD", "");
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Autodesk");
            }
        }

        [Fact]
        public void AcadAppKnowsTheMeasurementSetsTheCaptionAndFindsTheProcess()
        {
            // MEASUREMENT 1 reads as true and 0 as false. The test sets 1 back before going on.
            Assert.True(AcadApp.AcadUsesIsometric);
            SysVar.Set("MEASUREMENT", 0);
            Assert.False(AcadApp.AcadUsesIsometric);
            SysVar.Set("MEASUREMENT", 1);
            AcadApp.SetAcadCaption("Plan.dwg - StadtCAD");
            Assert.Equal("Plan.dwg - StadtCAD", Application.MainWindow.Text);
            AcadApp.SetFocusToAutoCAD();

            // a running AutoCAD is found by its program's name
            string strDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // The sleep program, copied under the name acad and started with 60, gives a running
            // process that AcadProcess must find by name alone, checked by its Id.
            File.Copy("/bin/sleep", Path.Combine(strDir, "acad"));
            using (Process oAcad = Process.Start(Path.Combine(strDir, "acad"), "60"))
            {
                try
                {
                    Assert.Equal(oAcad.Id, AcadApp.AcadProcess.Id);
                }
                finally
                {
                    // The process is killed and waited for so it has ended before its folder is
                    // deleted.
                    oAcad.Kill();
                    oAcad.WaitForExit();
                    Directory.Delete(strDir, true);
                }
            }
        }

        [Fact]
        public void ProgressAndStatusTextAreShownAndTakenAway()
        {
            // With limit 3, Continue returns true while a meter runs, and two calls leave the
            // position at 2.
            Progress.Start("Suche...", 3);
            Assert.True(Progress.Continue());
            Progress.Continue();
            ProgressMeter oMeter = ProgressMeter.Current;
            Assert.Equal(new object[] { "Suche...", 3, 2 }, new object[] { oMeter.Message, oMeter.Limit, oMeter.Position });
            // A second Start while running reuses the same meter: a null message becomes "", the
            // limit becomes 5 and the position resets to 0.
            Progress.Start(null, 5);
            Assert.Equal(new object[] { "", 5, 0 }, new object[] { oMeter.Message, oMeter.Limit, oMeter.Position });
            Progress.Stop();
            Assert.Null(ProgressMeter.Current);
            Assert.False(Progress.Continue());

            int nPanes = Application.StatusBar.Panes.Count;
            // The first Show adds one pane and the second only changes its text, so the count
            // rises by one. Show with no text removes the pane again.
            AppStatusBar.StatusText.Show("Zeichnung wird geprüft");
            AppStatusBar.StatusText.Show("Fertig");
            Assert.Equal(nPanes + 1, Application.StatusBar.Panes.Count);
            Assert.Equal("Fertig", Application.StatusBar.Panes[0].Text);
            AppStatusBar.StatusText.Show();
            Assert.Equal(nPanes, Application.StatusBar.Panes.Count);
        }

        [Fact]
        public void ViewZoomsToObjectsAndShowsThemWhenOutside()
        {
            using (var dwg = new Drawing())
            {
                // a rectangle 10 wide and 100 high fills the view's height
                ObjectId nRect = dwg.Add(Drawing.Pline(true, 0, 0, 0, 10, 0, 0, 10, 100, 0, 0, 100, 0));
                ObjectId nLine = dwg.Add(new Line(new Point3d(0, 200, 0), new Point3d(10, 300, 0)));
                // Factor 1 fits the rectangle exactly, and the true argument leaves it selected,
                // as the implied selection checked below shows.
                View.ZoomToObj(nRect, 1, true);
                // The test expects CurrentSize(-4) to give a quarter of the 100-unit height, 25.
                Assert.Equal(new[] { 100.0, 25.0 }, new[] { View.CurrentSize(), View.CurrentSize(-4) });
                Extents2d oExt = View.GetCurrentViewExtents();
                Assert.Equal(new[] { 0.0, 100.0 }, new[] { oExt.MinPoint.Y, oExt.MaxPoint.Y });
                Assert.Equal(5, (oExt.MinPoint.X + oExt.MaxPoint.X) / 2, 9);
                Assert.Equal(new[] { nRect }, dwg.Doc.Editor.SelectImplied().Value.GetObjectIds());
                // (5,50) lies inside and (5,150) above the 0 to 100 view, and the line, reaching y
                // 300, is outside.
                Assert.Equal(new[] { true, false, true, false }, new[] { View.IsVisible(new Point3d(5, 50, 0)), View.IsVisible(new Point2d(5, 150)),
                    View.IsVisible(new[] { nRect }), View.IsVisible(new[] { nRect, nLine }) });
                // a point or box outside becomes the view's centre, which is Target + CenterPoint
                View.EnsureVisible(new[] { nLine });
                Assert.True(View.IsVisible(new[] { nLine }));

                // both together are 300 high: the view is made 1.1 times as high, centred on them
                View.EnsureVisible(new[] { nRect, nLine });
                Assert.Equal(330, View.CurrentSize(), 9);
                Assert.True(View.IsVisible(new[] { nRect, nLine }));
                // With height 330 centred on y 150, the view spans -15 to 315, so y 0 is visible.
                View.EnsureVisible(new Point2d(600, 150));
                Assert.True(View.IsVisible(new Point2d(600, 0)));
                View.ZoomToObj(new ObjectIdCollection(new[] { nRect, nLine }), 2);
                // Factor 2 on the 300-unit combined height gives 600.
                Assert.Equal(600, View.CurrentSize(), 9);
                View.EnsureVisible(new Point3d(2000, 150, 0));
                // Centred on y 150 with height 600, the view spans -150 to 450, which covers y
                // -100.
                Assert.True(View.IsVisible(new Point3d(2000, -100, 0)));
                // extents wider than the view but not higher are zoomed to as well
                View.EnsureVisible(new Extents3d(new Point3d(0, 0, 0), new Point3d(5000, 100, 0)));
                Assert.True(View.IsVisible(new Extents3d(new Point3d(0, 0, 0), new Point3d(5000, 100, 0))));

                // in model space none; in a layout paper space alone, or all of its viewports when one of them is active
                Assert.Empty(View.GetViewportNumbers());
                // Turning TileMode off switches to a layout, where only paper space, number 1, is
                // listed.
                dwg.Db.TileMode = false;
                Assert.Equal(new[] { 1 }, View.GetViewportNumbers());
                using (Transaction oTr = Docs.NewTransaction)
                {
                    foreach (Viewport oVp in new[] { new Viewport(), new Viewport() })
                    {
                        Blocks.GetOrCreate(BlockTableRecord.PaperSpace, oTr).AppendEntity(oVp);
                        oTr.AddNewlyCreatedDBObject(oVp, true);
                    }
                    oTr.Commit();
                }
                // The new viewports add nothing while paper space is current. Setting CVPORT to 3
                // makes one current, and the list then holds both viewports, 2 and 3.
                Assert.Equal(new[] { 1 }, View.GetViewportNumbers());
                Assert.True(SysVar.Set("CVPORT", 3));
                Assert.Equal(new[] { 2, 3 }, View.GetViewportNumbers());
            }
        }

        [Fact]
        public void SysVarsAreReadAndSetElseNullOrFalse()
        {
            object nOld = SysVar.Get("OSMODE");
            Assert.True(SysVar.Set("OSMODE", 512));
            // The value comes back as a short, and the name matches regardless of case. The old
            // value is restored afterwards.
            Assert.Equal((short)512, SysVar.Get("osmode"));
            SysVar.Set("OSMODE", nOld);
            // Set returns false for DIASTAT and for an unknown name, and Get returns null for the
            // unknown name.
            Assert.False(SysVar.Set("DIASTAT", 0));
            Assert.Null(SysVar.Get("NOSUCHVAR"));
            Assert.False(SysVar.Set("NOSUCHVAR", 1));
        }
    }
}
