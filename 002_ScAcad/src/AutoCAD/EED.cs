/*
 * Handles extended entity data (XData): removing one application's data or a fixed set of
 * application names, reading the first string value, testing presence, and registering application
 * names. Removal assigns a buffer that holds only the 1001 application-name entry, which clears
 * that application's data. The delete methods open a read-only entity for write while working,
 * restore it afterwards, and report success as a bool, swallowing any exception.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using System.Linq;
using System;

namespace braraVia.AutoCAD
{
    public static class EED
    {
        public static bool Delete(Entity oEnt, string strApp)
        {
            bool hasReturnValue = false;
            // True when the entity was opened read-only, so it must be downgraded again in
            // finally.
            bool isForWrite = !oEnt.IsWriteEnabled;
            if (isForWrite) oEnt.UpgradeOpen();
            try
            {
                ResultBuffer rb = new ResultBuffer();
                // A lone 1001 entry with no following values removes that application's XData from
                // the entity.
                rb.Add(new TypedValue(1001, strApp));
                oEnt.XData = rb;
                hasReturnValue = true;
            }
            catch { }
            finally
            {
                // Downgrades only if this method did the upgrade and the entity is still
                // write-enabled.
                if (isForWrite && oEnt.IsWriteEnabled) oEnt.DowngradeOpen();
            }

            return hasReturnValue;
        }
        public static bool DeleteAllOfSc(Entity oEnt)
        {
            // Stays false if any step throws, because the catch swallows the exception.
            bool hasReturnValue = false;
            bool isForWrite = !oEnt.IsWriteEnabled;
            if (isForWrite) oEnt.UpgradeOpen();
            try
            {
                string strKey;
                // Only names that currently carry data on the entity are cleared; the others are
                // skipped.
                string[] astrKeys = new string[] { "StadtCAD_NT", "StadtCAD_OP", "StadtCAD_GF", "StadtCAD_OV", "StadtCAD_TB", "UEBERL", "SC_FASSUNG", "SC_NUMMER" };
                for (int i = 0; i < astrKeys.Length; i++)
                {
                    strKey = astrKeys[i];
                    if (oEnt.GetXDataForApplication(strKey) != null) oEnt.XData = new ResultBuffer(new TypedValue(1001, strKey));
                }
                hasReturnValue = true;
            }
            catch { }
            finally
            {
                if (isForWrite && oEnt.IsWriteEnabled) oEnt.DowngradeOpen();
            }

            return hasReturnValue;
        }
        public static string FirstGC1000(ResultBuffer rb)
        {
            if (rb != null)
            {
                // TypedValue is a struct, so FirstOrDefault returns a default value with TypeCode
                // 0 when there is no match; the next line tells that case apart.
                TypedValue oFirst = rb.AsArray().Where(oVal => oVal.TypeCode == 1000).FirstOrDefault();
                if (oFirst.TypeCode == 1000) return oFirst.Value.ToString();
                else return null;
            }
            else return null;
        }
        public static string FirstGC1000(Entity oEnt, string strAppId)
        {
            return EED.FirstGC1000(oEnt.GetXDataForApplication(strAppId));
        }
        public static bool Has(Entity oEnt, string strAppId)
        {
            return oEnt.GetXDataForApplication(strAppId) != null;
        }
        /// <summary>
        /// Application names must be registered in the RegApp table before XData under them can be
        /// attached. A record is added only if the name is missing, and the transaction is
        /// committed in either case.
        /// </summary>
        public static void RegApp(string strAppId)
        {
            using (Transaction orTrans = Docs.NewTransaction)
            {
                RegAppTableRecord orTableRec;
                RegAppTable orTable = orTrans.GetObject(Docs.CurrentDb.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!orTable.Has(strAppId))
                {
                    // The table was opened for read and must be upgraded before Add.
                    orTable.UpgradeOpen();
                    orTableRec = new RegAppTableRecord();
                    orTableRec.Name = strAppId;
                    orTable.Add(orTableRec);
                    // Hands the new record to the transaction so it is committed with it.
                    orTrans.AddNewlyCreatedDBObject(orTableRec, true);
                    orTableRec.Dispose();
                    orTableRec = null;
                    orTable.DowngradeOpen();
                }
                orTable.Dispose();
                orTable = null;
                orTrans.Commit();
                orTrans.Dispose();
            }
        }
        /// <summary>
        /// Same as the overload above, but works in the given document's transaction manager and
        /// database instead of the current ones.
        /// </summary>
        public static void RegApp(Document oDoc, string strAppId)
        {
            using (Transaction orTrans = oDoc.TransactionManager.StartTransaction())
            {
                RegAppTableRecord orTableRec;
                RegAppTable orTable = orTrans.GetObject(oDoc.Database.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!orTable.Has(strAppId))
                {
                    orTable.UpgradeOpen();
                    orTableRec = new RegAppTableRecord();
                    orTableRec.Name = strAppId;
                    orTable.Add(orTableRec);
                    orTrans.AddNewlyCreatedDBObject(orTableRec, true);
                    orTableRec.Dispose();
                    orTableRec = null;
                    orTable.DowngradeOpen();
                }
                orTable.Dispose();
                orTable = null;
                orTrans.Commit();
                orTrans.Dispose();
            }
        }
    }
}
