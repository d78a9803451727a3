/*
 * Static shortcuts into the AutoCAD document manager: active document, working database, editor,
 * transaction manager and transaction starters. It also finds the document that owns a database or
 * object, and builds full paths for drawing names that carry no directory. Every property reads
 * the host state again on each access; nothing is cached.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System.IO;
using Autodesk.AutoCAD.EditorInput;

namespace braraVia.AutoCAD
{
    public static class Docs
    {
        public static int Count { get { return Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Count; } }
        /// <summary>
        /// This is the working database, which code can switch away from the active document's
        /// database.
        /// </summary>
        public static Database CurrentDb { get { return HostApplicationServices.WorkingDatabase; } }
        public static Document CurrentDoc { get { return Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument; } }
        public static string CurrentDocDir
        {
            get
            {
                // An unsaved drawing's name has no directory, so the DWGPREFIX system variable is
                // used instead, and a trailing backslash is ensured.
                string strOrigin = Path.GetDirectoryName(CurrentDoc.Name);
                if (strOrigin == "") strOrigin = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("DWGPREFIX").ToString();
                if (strOrigin.Substring(strOrigin.Length - 1) != @"\") strOrigin = strOrigin + @"\";
                return strOrigin;
            }
        }
        public static Editor CurrentEd { get { return CurrentDoc.Editor; } }
        public static string CurrentFile { get { return FullName(CurrentDoc.Name); } }
        public static TransactionManager CurrentTM { get { return CurrentDb.TransactionManager; } }
        public static bool IsLast { get { return Count == 1; } }
        /// <summary>
        /// Starts a new transaction on every read; the caller must commit and dispose it.
        /// </summary>
        public static Transaction NewTransaction { get { return CurrentTM.StartTransaction(); } }
        public static Transaction TopTransaction
        {
            get
            {
                // Returns null rather than querying the manager when no transaction is open.
                if (CurrentTM.NumberOfActiveTransactions > 0) return CurrentTM.TopTransaction;
                else return null;
            }
        }
        public static bool TransactionStarted { get { return CurrentTM.NumberOfActiveTransactions > 0; } }
        public static Document Get(Database oDb)
        {
            return Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.GetDocument(oDb);
        }
        /// <summary>
        /// A null id, or an id without a database, yields null.
        /// </summary>
        public static Document Get(ObjectId nObj)
        {
            if (nObj != ObjectId.Null)
            {
                if (nObj.Database != null) return Get(nObj.Database);
                else return null;
            }
            else return null;
        }
        public static Document Get(DBObject oObj)
        {
            if (oObj != null)
            {
                if (oObj.Database != null) return Get(oObj.Database);
                else return null;
            }
            else return null;
        }
        public static string FullName(Document oDoc)
        {
            return FullName(oDoc.Name);
        }
        /// <summary>
        /// A bare name is prefixed with DWGPREFIX: "Drawing1.dwg" with prefix "C:\Temp" becomes
        /// "C:\Temp\Drawing1.dwg". Names that already contain a directory are returned unchanged.
        /// </summary>
        public static string FullName(string strName)
        {
            if (Path.GetDirectoryName(strName) == "")
            {
                string strOrigin = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("DWGPREFIX").ToString();
                if (strOrigin.Substring(strOrigin.Length - 1) != @"\") strOrigin = strOrigin + @"\";
                strName = strOrigin + strName;
            }
            return strName;
        }
        /// <summary>
        /// The returned transaction belongs to the caller, who must commit or abort it and dispose
        /// it.
        /// </summary>
        public static Transaction NewTransactionIn(Database oDb)
        {
            return oDb.TransactionManager.StartTransaction();
        }
        public static Transaction NewTransactionIn(Document oDoc)
        {
            return oDoc.Database.TransactionManager.StartTransaction();
        }
    }
}
