using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Tests.ScAcad
{
    /// <summary>
    /// Plays AutoCAD's part: a new drawing, opened and made current in the stand-in, closed at the end.
    /// </summary>
    public class Drawing : IDisposable
    {
        public readonly Document Doc;
        public readonly string Folder;

        public Drawing(string strName = "Plan.dwg")
        {
            // Each drawing gets its own folder, so the path tests see only this file there.
            Folder = Path.Combine(Path.GetTempPath(), "dwg" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Folder);
            Doc = Application.DocumentManager.Open(Path.Combine(Folder, strName));
        }

        public Database Db => Doc.Database;

        /// <summary>
        /// Adds the entity to model space, as a command would.
        /// </summary>
        public ObjectId Add(Entity oEntity)
        {
            using (Transaction oTr = Db.TransactionManager.StartTransaction())
            {
                BlockTable oBlocks = (BlockTable)oTr.GetObject(Db.BlockTableId, OpenMode.ForRead);
                BlockTableRecord oModel = (BlockTableRecord)oTr.GetObject(oBlocks[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                // The entity is appended before AddNewlyCreatedDBObject, because a transaction can
                // only take an object that already belongs to the database.
                ObjectId oId = oModel.AppendEntity(oEntity);
                oTr.AddNewlyCreatedDBObject(oEntity, true);
                oTr.Commit();
                return oId;
            }
        }

        /// <summary>
        /// A lightweight polyline from x, y, bulge triples.
        /// </summary>
        public static Polyline Pline(bool isClosed, params double[] arrXYB)
        {
            Polyline oPoly = new Polyline();
            // Only whole triples count, so one or two trailing numbers are ignored.
            for (int i = 0; i < arrXYB.Length / 3; i++)
                oPoly.AddVertexAt(i, new Point2d(arrXYB[3 * i], arrXYB[3 * i + 1]), arrXYB[3 * i + 2], 0, 0);
            oPoly.Closed = isClosed;
            return oPoly;
        }

        public void Dispose()
        {
            // The document may already be closed. Only one that is still open is discarded,
            // unsaved.
            if (Application.DocumentManager.GetDocument(Db) != null)
                Doc.CloseAndDiscard();
            Directory.Delete(Folder, true);
        }
    }
}
