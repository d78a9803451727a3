/*
 * Tests the file readers: linetype and hatch pattern files found along the search path stored in
 * the registry, plot parameter text compressed into a pc3 file and back, and shape names read from
 * an shx file. Each test instance creates its own random folder under the temp path in a field
 * initializer. Dispose deletes that folder with its contents, so every test starts with an empty
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;
using Microsoft.Win32;
using Xunit;

namespace Tests.ScAcad
{
    public class FilesTests : IDisposable
    {
        private readonly string _Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_Dir, true);
        }

        [Fact]
        public void LinetypesAndHatchPatternsAreReadFromTheFilesOnTheSearchPaths()
        {
            using (var dwg = new Drawing())
            {
                // The profile's support path is the temp folder plus a subfolder that is never
                // created; the readers have to pass over the missing one.
                Registry.CurrentUser.CreateSubKey(HostApplicationServices.Current.RegistryProductRootKey + @"\Profiles\<<Unnamed Profile>>\General").SetValue("ACAD", _Dir + ";" + Path.Combine(_Dir, "Fehlt"));
                // a metric drawing (MEASUREMENT 1) takes acadiso.*, not acad.*
                File.WriteAllLines(Path.Combine(_Dir, "acad.lin"), new[] { "*INCH,Inch", "A,.5,-.25" });
                File.WriteAllLines(Path.Combine(_Dir, "acadiso.lin"), new[] { ";; AutoCAD", "*DASHED,Dashed __ __", "A,12.7,-6.35", "", "*BORDER", "A,12.7,-6.35,0,-6.35" });
                // A linetype file in the drawing's own folder, which is listed ahead of the files
                // on the search path.
                File.WriteAllLines(Path.Combine(dwg.Folder, "Strassen.lin"), new[] { "*BORD,Bordstein", " A, 1,-0.5" });
                File.WriteAllLines(Path.Combine(_Dir, "acad.pat"), new[] { "*INCH31,Inch", "45, 0,0, 0,.125" });
                File.WriteAllLines(Path.Combine(_Dir, "acadiso.pat"), new[] { "*ANSI31,ANSI Iron", "45, 0,0, 0,3.175", "*SOLID" });
                // a pattern file of its own holds one pattern
                File.WriteAllLines(Path.Combine(dwg.Folder, "Pflaster.pat"), new[] { "; Pflaster", "*PFLASTER,Pflaster", "0, 0,0, 0,1", "*ZWEITES" });
                try
                {
                    // The drawing folder's file comes first, then acadiso.lin; acad.lin is not
                    // read.
                    Assert.Equal(new[] { dwg.Folder + "/Strassen.lin", _Dir + "/acadiso.lin" }, Linetypes.LinetypeFiles.Select(Dbk.Unix));
                    LinetypeDefinition[] arrLinetypes = Linetypes.LinetypePatterns.ToArray();
                    // Each pattern gives its name, description and definition in file order.
                    // BORDER has no description, which leaves two spaces in its line.
                    Assert.Equal(new[] { "BORD Bordstein A, 1,-0.5", "DASHED Dashed __ __ A,12.7,-6.35", "BORDER  A,12.7,-6.35,0,-6.35" },
                        arrLinetypes.Select(o => o.PatternName + " " + o.Description + " " + o.Definition));
                    Assert.Equal(_Dir + "/acadiso.lin", Dbk.Unix(arrLinetypes[2].FileName));
                    // PFLASTER from the drawing folder comes first, and the second pattern in that
                    // file is not read. SOLID has an empty description.
                    Assert.Equal(new[] { "PFLASTER Pflaster", "ANSI31 ANSI Iron", "SOLID " }, Hatches.HatchPatterns.Select(o => o.PatternName + " " + o.Description));
                }
                finally
                {
                    // The whole registry tree is removed even when an assertion failed, so the
                    // profile path cannot reach other tests.
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\Autodesk");
                }

                // a solid hatch fills the boundary and is drawn below it
                ObjectId nSquare = dwg.Add(Drawing.Pline(true, 0, 0, 0, 10, 0, 0, 10, 10, 0, 0, 10, 0));
                using (Transaction oTr = Docs.NewTransaction)
                {
                    var oModel = (BlockTableRecord)oTr.GetObject(Objects.Owner(nSquare), OpenMode.ForWrite);
                    // CreateSolid adds an associative solid hatch to model space over the square's
                    // boundary and returns the hatch's id.
                    var oHatch = (Hatch)oTr.GetObject(Hatches.CreateSolid(oModel, new ObjectIdCollection(new[] { nSquare })), OpenMode.ForRead);
                    Assert.Equal(new object[] { "Solid", true, new Point3d(10, 10, 0) }, new object[] { oHatch.PatternName, oHatch.Associative, oHatch.GeometricExtents.MaxPoint });
                    // The draw order lists the hatch before the square, so the outline is drawn on
                    // top of the hatch.
                    Assert.Equal(new[] { oHatch.ObjectId, nSquare }, ((DrawOrderTable)oTr.GetObject(oModel.DrawOrderTableId, OpenMode.ForRead)).GetFullDrawOrder(0));
                    oTr.Commit();
                }
            }
        }

        /// <summary>
        /// CompressPlotParam writes the text behind a pc3 header in compressed form.
        /// DecompressPlotParam returns the text as a string or writes it to a file. For a file
        /// without that header it gives null, and for a source file that does not exist it gives
        /// false.
        /// </summary>
        [Fact]
        public void PlotParametersAreCompressedBehindThePc3HeaderAndBack()
        {
            string strPmp = Path.Combine(_Dir, "A3.pmp"), strPc3 = Path.Combine(_Dir, "A3.pc3"), strOut = Path.Combine(_Dir, "A3.txt");
            string strText = "{\n  name=\"A3 quer\"\n  media_size=297,420\n}\n";
            File.WriteAllText(strPmp, strText);
            Assert.True(Plot.CompressPlotParam(strPmp, strPc3));
            // The first 48 bytes are the plain ASCII header, and the compressed data follows them.
            Assert.Equal("PIAFILEVERSION_2.0,PC3VER1,compress\r\npmzlibcodec", Encoding.ASCII.GetString(File.ReadAllBytes(strPc3), 0, 48));
            Assert.Equal(strText, Plot.DecompressPlotParam(strPc3));
            Assert.True(Plot.DecompressPlotParam(strPc3, strOut));
            Assert.Equal(strText, File.ReadAllText(strOut));
            // a file that is not compressed, or none
            Assert.Null(Plot.DecompressPlotParam(strPmp));
            // The source path with x appended does not exist, so the call returns false instead of
            // throwing.
            Assert.False(Plot.CompressPlotParam(strOut + "x", strPc3));
            Assert.False(Plot.DecompressPlotParam(strOut + "x", strOut));
        }

        [Fact]
        public void ShapeNamesAreReadFromAShxFile()
        {
            // the header, first and last number and count, the table (number, size), then each shape: its name, 0, its vectors, 0
            string strShx = Path.Combine(_Dir, "Symbole.shx");
            File.WriteAllBytes(strShx, Encoding.ASCII.GetBytes("AutoCAD-86 shapes 1.0\r\n\x1A\x01\0\x02\0\x02\0\x01\0\x09\0\x02\0\x0A\0"
                + "BOX\0\x01\x14\x1C\x18\x10\0" + "TRI2\0\x01\x14\x2C\x2A\0"));
            // The names come back in file order from a file built byte by byte above; a missing
            // file gives null.
            Assert.Equal(new[] { "BOX", "TRI2" }, SHX.GetShapeNamesFromSHX(strShx));
            Assert.Null(SHX.GetShapeNamesFromSHX(strShx + "x"));
        }
    }
}
