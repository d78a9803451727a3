/*
 * Tests the library's registry registration, DBF export, summary report, overlap table and island
 * analysis against a throwaway drawing and a scratch database folder. The constructor fills the
 * object-profile and object tables with three objects across two profiles and registers the three
 * XData application names that the test polygons carry. Square and Add then place square polylines
 * tagged with profile, code and overlap type. Rows reads a written DBF back through DBServer as
 * pipe-joined strings, so each assertion compares whole records. Dispose releases the drawing
 * before the database folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using braraVia;
using braraVia.Analyse;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.StadtCAD;
using Microsoft.Win32;
using Tests.ScAcad;
using Xunit;

namespace Tests.ScLib
{
    public class ScLibTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own scratch tables and
        /// drawing.
        /// </summary>
        private readonly Dbk _Dbk = new Dbk();
        /// <summary>
        /// The drawing lies in a Planung subfolder, and exports named after it land beside it, e.g.
        /// Plan-1_stat_ov.dbf.
        /// </summary>
        private readonly Drawing _Dwg = new Drawing(Path.Combine("Planung", "Plan-1.dwg"));

        public ScLibTests()
        {
            _Dbk.Append("Objektprofile.dbf", new DataRecord { { "PROFIL", "ALK" }, { "NAME", "Liegenschaften" } });
            _Dbk.Append("Objektprofile.dbf", new DataRecord { { "PROFIL", "DEW" }, { "NAME", "Entwässerung" } });
            // The last two arguments fill INSEL_KENN and FLAECHE: only Wohnhaus has island flag 1
            // and only Kanal has area flag 1.
            AddObject("ALK", "11", "Wohnhaus", "1", "Pflicht", 1, 0);
            AddObject("ALK", "12", "Garten", "1", "Kann", 0, 0);
            AddObject("DEW", "5", "Kanal", "2", "Pflicht", 0, 1);
            // AutoCAD only accepts XData whose application name is registered, so this must run
            // before any Square is added.
            foreach (string strApp in new[] { ScObj.AppCode, ScObj.AppProf, ScObj.AppOvl })
                EED.RegApp(strApp);
        }

        private void AddObject(string strProf, string strCode, string strName, string strTyp, string strRecht, int nIsland, int nArea)
        {
            // PARENT is always empty and RECHT2 always Bestand, which the summary report returns
            // as LEG2.
            _Dbk.Append("Objekte.dbf", new DataRecord { { "PROFIL", strProf }, { "CODE", strCode }, { "PARENT", "" }, { "NAME", strName }, { "TYP", strTyp },
                { "RECHT", strRecht }, { "RECHT2", "Bestand" }, { "INSEL_KENN", nIsland }, { "FLAECHE", nArea } });
        }

        /// <summary>
        /// A square StadtCAD polygon (counterclockwise) with code, profile and overlap type in its XData.
        /// </summary>
        private static Polyline Square(string strProf, string strCode, int nOvl, double x, double y, double nSize)
        {
            // Corners run (x,y), (x+n,y), (x+n,y+n), (x,y+n) and the polyline is closed; e.g. x=0,
            // y=0, nSize=2 spans 0..2 with area 4.
            Polyline oPoly = Drawing.Pline(true, x, y, 0, x + nSize, y, 0, x + nSize, y + nSize, 0, x, y + nSize, 0);
            // Group code 1001 names the application, 1000 holds a string and 1070 a 16-bit
            // integer, hence the cast of the overlap type to short.
            oPoly.XData = new ResultBuffer(new TypedValue(1001, ScObj.AppCode), new TypedValue(1000, strCode), new TypedValue(1001, ScObj.AppProf),
                new TypedValue(1000, strProf), new TypedValue(1001, ScObj.AppOvl), new TypedValue(1070, (short)nOvl));
            return oPoly;
        }

        private ObjectId Add(string strProf, string strCode, int nOvl, double x, double y, double nSize)
        {
            return _Dwg.Add(Square(strProf, strCode, nOvl, x, y, nSize));
        }

        /// <summary>
        /// Empty fields yield adjacent bars, as in "-2.5|A2||||||||||", so blank lookups stay
        /// visible in the expected strings.
        /// </summary>
        private static string[] Rows(string strFile, params string[] arrFields)
        {
            List<string> lstRows = new List<string>();
            // Each call creates and destroys its own server instance, so Rows can be used after
            // the code under test has finished with the file.
            Assert.True(DBServer.CreateInstance());
            object db = DBServer.OpenDb(strFile);
            for (; DBServer.NotEOF(db); DBServer.Skip(db))
                lstRows.Add(string.Join("|", arrFields.Select(f => DBServer.ToString(db, f))));
            DBServer.Close(db);
            DBServer.DestroyInstance();
            return lstRows.ToArray();
        }

        public void Dispose()
        {
            // The drawing is disposed first, because it lives in the folder that Dbk owns.
            _Dwg.Dispose();
            _Dbk.Dispose();
        }

        [Fact]
        public void DllRegisterWritesTheDemandLoadKeyAndDllUnRegisterRemovesIt()
        {
            Assembly oLib = typeof(ScAssembly).Assembly;
            string strKey = AcadApp.AcadKey + "\\Applications\\ScLib";
            // Registration writes under the current user's AutoCAD Applications key, and
            // unregistering removes the whole ScLib subkey.
            ScAssembly.DllRegister(oLib);
            using (RegistryKey oKey = Registry.CurrentUser.OpenSubKey(strKey))
            {
                Assert.StartsWith("StadtCAD-Bibliothek", (string)oKey.GetValue("Description"));
                Assert.Equal(oLib.Location, oKey.GetValue("LOADER"));
                // Registry DWORD values come back as boxed ints, so an object array compares equal
                // to LOADCTRLS 2 and MANAGED 1.
                Assert.Equal(new object[] { 2, 1 }, new[] { oKey.GetValue("LOADCTRLS"), oKey.GetValue("MANAGED") });
            }
            ScAssembly.DllUnRegister(oLib);
            Assert.Null(Registry.CurrentUser.OpenSubKey(strKey));
        }

        [Fact]
        public void ExportToDbfWritesTheRecordsBesideTheDrawingElseDeletesTheTable()
        {
            // a row left in the template does not reach the export
            _Dbk.Append("statistic_overview.dbf", new DataRecord { { "SC_ID", "99" }, { "NUMBOFENT", 5 } });
            DataRecords lstData = new DataRecords { new DataRecord { { "SC_ID", "11" }, { "NUMBOFENT", 3 } }, new DataRecord { { "SC_ID", "12" }, { "NUMBOFENT", 1 } } };
            // The suffix is appended to the drawing's base name, and the file is written next to
            // the drawing.
            string strFile = Export.ExportToDbf(null, "statistic_overview", lstData, "_stat_ov");
            Assert.Equal(Path.Combine(_Dwg.Folder, "Planung", "Plan-1_stat_ov.dbf"), Dbk.Unix(strFile));
            Assert.Equal(new[] { "11|3", "12|1" }, Rows(strFile, "SC_ID", "NUMBOFENT"));

            // With no records the export returns null and deletes the table it wrote before.
            Assert.Null(Export.ExportToDbf(null, "statistic_overview", new DataRecords(), "_stat_ov"));
            Assert.False(File.Exists(strFile));
        }

        [Fact]
        public void CreateDatabaseShowsTheErrorWhenTheTemplateIsMissing()
        {
            string strCaption = null;
            // A WinForms timer only ticks while a message loop runs, which the modal message box
            // supplies; every 50 ms it closes all open forms.
            using (Timer oTimer = new Timer { Interval = 50 })
            {
                // plays the user who closes the message box
                oTimer.Tick += (s, e) =>
                {
                    foreach (Form oBox in Application.OpenForms.Cast<Form>().ToList())
                    {
                        strCaption = oBox.Text;
                        oBox.Close();
                    }
                };
                oTimer.Start();
                // The template "Fehlt" does not exist, so CreateDatabase reports an error and
                // returns null.
                Assert.Null(Export.CreateDatabase("Fehlt", Path.Combine(_Dwg.Folder, "Fehlt.dbf")));
            }
            Assert.Equal("StadtCAD", strCaption);
        }

        [Fact]
        public void ReportSummaryDatabaseCountsTheObjectsOfTheDrawingByCode()
        {
            // The squares are 2 units apart so none overlap; ALK/11 occurs twice, and the XYZ
            // profile is missing from the tables.
            Add("ALK", "12", 0, 0, 0, 1);
            Add("ALK", "11", 0, 2, 0, 1);
            Add("XYZ", "7", 0, 4, 0, 1);
            Add("ALK", "11", 0, 6, 0, 1);
            // The ALT row stands in the template only and must not show up in the report.
            _Dbk.Append("statistic_overview.dbf", new DataRecord { { "PROF_ID", "ALT" }, { "NUMBOFENT", 5 } });
            string strFile = Export.ReportSummaryDatabase(null);
            Assert.Equal(Path.Combine(_Dwg.Folder, "Planung", "Plan-1_stat_ov.dbf"), Dbk.Unix(strFile));
            Assert.Equal(new[]
            {
                "ALK|Liegenschaften|Wohnhaus|Fläche|Pflicht|Bestand|2",
                "ALK|Liegenschaften|Garten|Fläche|Kann|Bestand|1",
                "XYZ|Unbekanntes Objektprofil: XYZ|Unbekanntes Objekt: 7||||1"
            }, Rows(strFile, "PROF_ID", "PROF_NAME", "SC_NAME", "TOPOL", "LEG1", "LEG2", "NUMBOFENT"));
        }

        [Fact]
        public void ReportSummaryCountsEveryLayoutWhileThePolygonFilterKeepsToModelSpace()
        {
            // One square goes to model space through the helper, and a second one goes to paper
            // space inside a separate transaction.
            ObjectId nModel = Add("ALK", "11", 0, 0, 0, 1);
            using (Transaction oTr = Docs.NewTransaction)
            {
                Polyline oPaper = Square("ALK", "11", 0, 2, 0, 1);
                Blocks.GetOrCreate(BlockTableRecord.PaperSpace, oTr).AppendEntity(oPaper);
                oTr.AddNewlyCreatedDBObject(oPaper, true);
                oTr.Commit();
            }
            // The summary groups both squares under one code with a count of 2, while the
            // selection filter returns only the model-space one.
            Assert.Equal(2, Export.ReportSummary().Single().Count);
            Assert.Equal(new[] { nModel }, Docs.CurrentEd.SelectAll(new SelectionFilter(Filter.AllScPolygonsOfModelspace)).Value.GetObjectIds());
        }

        [Fact]
        public void OverlapTableHoldsBothRecordKindsInTheDataFolderAndGoesWhenEmpty()
        {
            // With a Dokumentation folder present, the table goes there and is named OVL_ plus the
            // drawing name in upper case with the hyphen turned into an underscore.
            Directory.CreateDirectory(Path.Combine(_Dwg.Folder, "Dokumentation"));
            // Both polygons share code 11 but differ in profile, so each side of the record
            // resolves to its own profile and object name.
            AddObject("DEW", "11", "Rinne", "2", "Pflicht", 0, 1);
            string strP1 = Add("ALK", "11", 0, 0, 0, 4).Handle.ToString(), strP2 = Add("DEW", "11", 0, 2, 2, 4).Handle.ToString();
            DataRecords lstData = new DataRecords
            {
                new DataRecord { { "OV", "A1" }, { "O1", strP1 }, { "O2", strP2 }, { "AREA", -4.0 } },
                new DataRecord { { "OV", "A2" }, { "O1", "" }, { "O2", "" }, { "AREA", 2.5 } }
            };
            string strFile = Export.ExportOverlapTable(lstData);
            Assert.Equal(Path.Combine(_Dwg.Folder, "Dokumentation", "OVL_PLAN_1.dbf"), Dbk.Unix(strFile));
            // AREA comes back with its sign flipped (-4.0 to 4, 2.5 to -2.5), and a record without
            // handles leaves all lookup columns blank.
            Assert.Equal(new[]
            {
                "4|A1|" + strP1 + "|" + strP2 + "|11|11|ALK|DEW|Liegenschaften|Entwässerung|Wohnhaus|Rinne",
                "-2.5|A2||||||||||"
            }, Rows(strFile, "AREA", "HANDLE_OVL", "HANDLE_P1", "HANDLE_P2", "CODE_NR_P1", "CODE_NR_P2", "ID_P1", "ID_P2", "PROFILE_P1", "PROFILE_P2", "TYPUS_P1", "TYPUS_P2"));

            // As with ExportToDbf, an empty set returns null and removes the file.
            Assert.Null(Export.ExportOverlapTable(new DataRecords()));
            Assert.False(File.Exists(strFile));
        }

        [Fact]
        public void IslandDataSubtractsTheOutermostIslandsOfThePolygon()
        {
            // Expected area 80 = 100 - 16 (4x4 at 1,1) - 4 (overlap type 2 square, also listed in
            // Exclude). The 1x1 inside the 4x4 is not outermost, the overlap type 1 square is no
            // island, and the identical square goes to Identic.
            ObjectId nOuter = Add("ALK", "11", 0, 0, 0, 10);
            Add("ALK", "12", 0, 1, 1, 4);
            Add("ALK", "12", 0, 2, 2, 1);
            ObjectId nExcluded = Add("ALK", "12", 2, 6, 6, 2);
            Add("ALK", "12", 1, 6, 1, 3);
            ObjectId nIdentic = Add("ALK", "12", 0, 0, 0, 10);
            // apart: an island of 3 x 3 and one of 0.5 x 0.5 nested in it at fractional places
            ObjectId nApart = Add("ALK", "11", 0, 100, 0, 10);
            Add("ALK", "12", 0, 100.5, 0.5, 3);
            Add("ALK", "12", 0, 101, 2.5, 0.5);
            using (Transaction oTr = _Dwg.Db.TransactionManager.StartTransaction())
            {
                IslandData oData = Islands.Get((Curve)oTr.GetObject(nOuter, OpenMode.ForRead));
                Assert.Equal(100 - 16 - 4, oData.Area, 6);
                Assert.Equal(2, oData.Islands.Count);
                Assert.Equal(new[] { nExcluded }, oData.Exclude.Cast<ObjectId>());
                Assert.Equal(new[] { nIdentic }, oData.Identic.Cast<ObjectId>());
                Assert.Equal(100 - 9, Islands.Get((Curve)oTr.GetObject(nApart, OpenMode.ForRead)).Area, 6);
            }
        }

        /// <summary>
        /// Rates a 2x2 ALK square against an ALK/11 reference of area 100 with the given island
        /// type.
        /// </summary>
        private static int Rate(int nIslandType, string strCode, int nOvl)
        {
            return Islands.IsIslandOf("ALK", "11", 100, nIslandType, Square("ALK", strCode, nOvl, 0, 0, 2));
        }

        [Fact]
        public void IsIslandOfRatesTheSmallerPolygonByItsOverlapTypeAndCode()
        {
            // A null curve gives -2.
            Assert.Equal(-2, Islands.IsIslandOf("ALK", "11", 100, 1, null));
            // With a reference area of 4 the candidate of area 4 is not smaller, so it gives 0.
            Assert.Equal(0, Islands.IsIslandOf("ALK", "11", 4, 1, Square("ALK", "12", 0, 0, 0, 2)));
            // A triangle without XData and a square of another profile both give -1.
            Assert.Equal(-1, Islands.IsIslandOf("ALK", "11", 100, 1, Drawing.Pline(true, 0, 0, 0, 1, 0, 0, 1, 1, 0)));
            Assert.Equal(-1, Islands.IsIslandOf("ALK", "11", 100, 1, Square("DEW", "5", 0, 0, 0, 2)));
            // island type 1: overlap type 0 island, 1 none, 2 excluded island, 3 excluded island of the same code only
            Assert.Equal(new[] { 2, 1, 3, 3, 1 }, new[] { Rate(1, "12", 0), Rate(1, "12", 1), Rate(1, "12", 2), Rate(1, "11", 3), Rate(1, "12", 3) });
            // other island types: the same code is an excluded island, except overlap type 1 in island type 0
            Assert.Equal(new[] { 1, 4, 4, 1, 3, 1 }, new[] { Rate(0, "11", 1), Rate(0, "11", 0), Rate(2, "11", 1), Rate(0, "12", 1), Rate(0, "12", 2), Rate(0, "12", 0) });
        }

        [Fact]
        public void ReadIslandsIsKeptInTheProductSettings()
        {
            // The setter stores 1 or 0 under ScAnalysis/ScStatisticAnalyseIslands, so the value
            // survives as a product setting.
            Islands.ReadIslands = true;
            Assert.True(Islands.ReadIslands);
            Assert.Equal(1, ScProduct.ScSubKeyValueGet("ScAnalysis", "ScStatisticAnalyseIslands"));
            Islands.ReadIslands = false;
            Assert.Equal(0, Islands.ReadIslandsGet());
        }
    }
}
