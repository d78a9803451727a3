// The start of the libraries: plays AutoCAD's part (opens a drawing in the AutoCAD stand-in,
// draws a polyline) and shows what ScAcad and ScProjects make of it.
using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.StadtCAD;
using Microsoft.Win32;

namespace Example
{
    public static class Program
    {
        // Example.exe [product database folder (DBK)]
        public static void Main(string[] args)
        {
            // An optional first argument is stored as the registry value DBK, the product database
            // folder that ScProduct.ScProductDb reads, as a full path before any table is opened.
            if (args.Length > 0)
                Registry.CurrentUser.CreateSubKey(ScProduct.ScRegistryKey).SetValue("DBK", Path.GetFullPath(args[0]));

            // Open makes the new document the active one and its database the working database,
            // which the later calls rely on.
            Document oDoc = Application.DocumentManager.Open(Path.Combine(Path.GetTempPath(), "Beispiel", "Planung", "Lageplan.dwg"));
            // a closed polyline that crosses itself and repeats a vertex
            Polyline oPoly = new Polyline();
            // The repeated (10,10) makes a zero-length segment, and the diagonals from (0,0) to
            // (10,10) and from (10,0) to (0,10) cross at (5,5).
            Point2d[] arrPoints = { new Point2d(0, 0), new Point2d(10, 10), new Point2d(10, 10), new Point2d(10, 0), new Point2d(0, 10) };
            // Bulge 0 and start and end widths 0 make every segment straight and without width.
            for (int i = 0; i < arrPoints.Length; i++)
                oPoly.AddVertexAt(i, arrPoints[i], 0, 0, 0);
            oPoly.Closed = true;
            using (Transaction oTr = oDoc.Database.TransactionManager.StartTransaction())
            {
                BlockTable oBlocks = (BlockTable)oTr.GetObject(oDoc.Database.BlockTableId, OpenMode.ForRead);
                // Model space is opened for write because a new entity is appended to it.
                BlockTableRecord oModel = (BlockTableRecord)oTr.GetObject(oBlocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                oModel.AppendEntity(oPoly);
                // The polyline gets a valid ObjectId only once it is appended and added to the
                // transaction, and PlineSegmentCollection works from that id.
                oTr.AddNewlyCreatedDBObject(oPoly, true);
                oTr.Commit();
            }

            PlineSegmentCollection lstSegs = new PlineSegmentCollection(oPoly.ObjectId);
            Console.WriteLine("Zeichnung: " + oDoc.Name);
            Console.WriteLine("Fläche: " + lstSegs.Area + ", Länge: " + lstSegs.Length);
            foreach (Point3d pt in lstSegs.DoubledPoints)
                Console.WriteLine("Doppelter Punkt: " + pt);
            foreach (Point3d pt in lstSegs.SelfIntersects)
                Console.WriteLine("Selbstüberschneidung: " + pt);

            // A null result is reported as having no projects; otherwise each key and value is
            // printed on its own line.
            DataRecord lstProjects = Projects.GetProjects();
            Console.WriteLine(lstProjects == null ? "Keine Projekte." : "Projekte:");
            if (lstProjects != null)
                foreach (var project in lstProjects)
                    Console.WriteLine("  " + project.Key + ": " + project.Value);
        }
    }
}
