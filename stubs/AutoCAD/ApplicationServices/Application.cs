// Stand-in for AutoCAD (not Autodesk code): the application: document manager, system variables, main window, status bar.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        internal const string Release = "18.2";
        private static readonly string[] _ReadOnly = { "ACADVER", "CPROFILE", "DIASTAT" };
        private static readonly Dictionary<string, object> _SysVars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "ACADVER", Release + "s (LMS Tech)" }, { "CPROFILE", "<<Unnamed Profile>>" }, { "DIASTAT", (short)1 },
            { "LAYERDLGMODE", (short)1 }, { "MEASUREMENT", (short)1 }, { "OSMODE", (short)4133 }
        };
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static Window MainWindow { get; } = new Window();
        public static StatusBar StatusBar { get; } = new StatusBar();
        public static object GetSystemVariable(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "CLAYER":
                    return CurrentLayer(null);
                case "CVPORT":
                    return HostApplicationServices.WorkingDatabase._Cvport;
                case "DWGNAME":
                    return Path.GetFileName(DocumentManager.MdiActiveDocument.Name);
                case "DWGPREFIX":
                    // AutoCAD ends the folder with a backslash
                    return Path.GetDirectoryName(Path.GetFullPath(DocumentManager.MdiActiveDocument.Name)) + "\\";
            }
            // This stub knows only the six variables listed plus CLAYER, CVPORT, DWGNAME and
            // DWGPREFIX, and it throws InvalidInput for any other name, whereas AutoCAD has many
            // more system variables.
            if (_SysVars.TryGetValue(name, out object oValue)) return oValue;
            throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
        }
        public static void SetSystemVariable(string name, object value)
        {
            if (name.ToUpperInvariant() == "CLAYER") CurrentLayer(value.ToString());
            else if (name.ToUpperInvariant() == "CVPORT") ActiveViewport(System.Convert.ToInt16(value));
            else if (_SysVars.TryGetValue(name, out object oOld) && Array.IndexOf(_ReadOnly, name.ToUpperInvariant()) < 0) _SysVars[name] = System.Convert.ChangeType(value, oOld.GetType());
            else throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
        }
        // only a viewport of the current layout can be made active
        private static void ActiveViewport(short nNumber)
        {
            Database oDb = HostApplicationServices.WorkingDatabase;
            if (!oDb.GetViewports(true).Any(id => ((Viewport)id.Obj).Number == nNumber)) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
            oDb._Cvport = nNumber;
        }
        private static string CurrentLayer(string strName)
        {
            Database oDb = HostApplicationServices.WorkingDatabase;
            using (Transaction oTr = oDb.TransactionManager.StartTransaction())
            {
                LayerTable oTable = (LayerTable)oTr.GetObject(oDb.LayerTableId, OpenMode.ForRead);
                if (strName != null)
                {
                    if (!oTable.Has(strName)) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput);
                    oDb.Clayer = oTable[strName];
                }
                strName = ((LayerTableRecord)oTr.GetObject(oDb.Clayer, OpenMode.ForRead)).Name;
                oTr.Commit();
                return strName;
            }
        }
    }
}
