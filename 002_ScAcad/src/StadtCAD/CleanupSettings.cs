using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.AutoCAD;
using System;

namespace braraVia.StadtCAD
{
  public struct CleanupSettings
  {
    private double _AngleOfArcSegments;
    private double _ToleranceChordToSpline;
    private double _TolaranceDeviation;
    private double _ToleranceDoubled;
    private short _CleanUpPolylines;
    private short _CleanUpDoubleSegments;
    private short _CreateNewPolylines;
    private short _ShowResultOfEach;
    private short _ShowFinalResult;

    public double AngleOfArcSegments
    {
      get
      {
        return this._AngleOfArcSegments;
      }
      set
      {
        this._AngleOfArcSegments = Math.Abs(value);
      }
    }

    public double ToleranceChordToSpline
    {
      get
      {
        return this._ToleranceChordToSpline;
      }
      set
      {
        this._ToleranceChordToSpline = Math.Abs(value);
      }
    }

    public double TolaranceDeviation
    {
      get
      {
        return this._TolaranceDeviation;
      }
      set
      {
        this._TolaranceDeviation = Math.Abs(value);
      }
    }

    public double ToleranceDoubled
    {
      get
      {
        return this._ToleranceDoubled;
      }
      set
      {
        this._ToleranceDoubled = Math.Abs(value);
      }
    }

    public bool CleanUpPolylines
    {
      get
      {
        return this._CleanUpPolylines == 1;
      }
      set
      {
        this._CleanUpPolylines = !value ? (short) 0 : (short) 1;
      }
    }

    public bool CleanUpDoubleSegments
    {
      get
      {
        return this._CleanUpDoubleSegments == 1;
      }
      set
      {
        this._CleanUpDoubleSegments = !value ? (short) 0 : (short) 1;
      }
    }

    public bool CreateNewPolylines
    {
      get
      {
        return this._CreateNewPolylines == 1;
      }
      set
      {
        this._CreateNewPolylines = !value ? (short) 0 : (short) 1;
      }
    }

    public bool ShowResultOfEach
    {
      get
      {
        return this._ShowResultOfEach == 1;
      }
      set
      {
        this._ShowResultOfEach = !value ? (short) 0 : (short) 1;
      }
    }

    public bool ShowFinalResult
    {
      get
      {
        return this._ShowFinalResult == 1;
      }
      set
      {
        this._ShowFinalResult = !value ? (short) 0 : (short) 1;
      }
    }

    public static CleanupSettings Standard
    {
      get
      {
        return new CleanupSettings()
        {
          _AngleOfArcSegments = 5.0,
          _CleanUpDoubleSegments = (short) 1,
          _CleanUpPolylines = (short) 1,
          _CreateNewPolylines = (short) 0,
          _ShowFinalResult = (short) 1,
          _ShowResultOfEach = (short) 1,
          _TolaranceDeviation = 0.0,
          _ToleranceChordToSpline = 0.01,
          _ToleranceDoubled = 0.01
        };
      }
    }

    public static CleanupSettings FromDwg
    {
      get
      {
        CleanupSettings standard = CleanupSettings.Standard;
        Document currentDoc = braraVia.AutoCAD.Docs.CurrentDoc;
        Database database = currentDoc.Database;
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
          DBDictionary dbDictionary1 = transaction.GetObject(database.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
          DBDictionary dbDictionary2 = braraVia.AutoCAD.ExtDic.GetOrCreateDictionary(transaction, dbDictionary1, "ScDbGlobals");
          DBDictionary orCreateDictionary = braraVia.AutoCAD.ExtDic.GetOrCreateDictionary(transaction, dbDictionary2, "Global");
          standard._AngleOfArcSegments = (double) braraVia.AutoCAD.ExtDic.GetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_ARC", (object) standard._AngleOfArcSegments);
          standard._CleanUpDoubleSegments = (short) braraVia.AutoCAD.ExtDic.GetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_DBL", (object) standard._CleanUpDoubleSegments);
          standard._CleanUpPolylines = (short) braraVia.AutoCAD.ExtDic.GetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_ID", (object) standard._CleanUpPolylines);
          standard._CreateNewPolylines = (short) braraVia.AutoCAD.ExtDic.GetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_NEW", (object) standard._CreateNewPolylines);
          standard._ShowFinalResult = (short) braraVia.AutoCAD.ExtDic.GetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_PRT", (object) standard._ShowFinalResult);
          standard._ShowResultOfEach = (short) braraVia.AutoCAD.ExtDic.GetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_TXT", (object) standard._ShowResultOfEach);
          standard._TolaranceDeviation = (double) braraVia.AutoCAD.ExtDic.GetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_ABW", (object) standard._TolaranceDeviation);
          standard._ToleranceChordToSpline = (double) braraVia.AutoCAD.ExtDic.GetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_SPL", (object) standard._ToleranceChordToSpline);
          standard._ToleranceDoubled = (double) braraVia.AutoCAD.ExtDic.GetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_TOL", (object) standard._ToleranceDoubled);
          orCreateDictionary.Dispose();
          dbDictionary2.Dispose();
          dbDictionary1.Dispose();
          transaction.Commit();
          transaction.Dispose();
        }
        return standard;
      }
    }

    public void Save()
    {
      Document currentDoc = braraVia.AutoCAD.Docs.CurrentDoc;
      Database database = currentDoc.Database;
      using (Transaction transaction = currentDoc.TransactionManager.StartTransaction())
      {
        DBDictionary dbDictionary1 = transaction.GetObject(database.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
        DBDictionary dbDictionary2 = braraVia.AutoCAD.ExtDic.GetOrCreateDictionary(transaction, dbDictionary1, "ScDbGlobals");
        DBDictionary orCreateDictionary = braraVia.AutoCAD.ExtDic.GetOrCreateDictionary(transaction, dbDictionary2, "Global");
        braraVia.AutoCAD.ExtDic.SetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_ARC", (object) this._AngleOfArcSegments);
        braraVia.AutoCAD.ExtDic.SetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_DBL", (object) this._CleanUpDoubleSegments);
        braraVia.AutoCAD.ExtDic.SetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_ID", (object) this._CleanUpPolylines);
        braraVia.AutoCAD.ExtDic.SetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_NEW", (object) this._CreateNewPolylines);
        braraVia.AutoCAD.ExtDic.SetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_PRT", (object) this._ShowFinalResult);
        braraVia.AutoCAD.ExtDic.SetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_TXT", (object) this._ShowResultOfEach);
        braraVia.AutoCAD.ExtDic.SetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_ABW", (object) this._TolaranceDeviation);
        braraVia.AutoCAD.ExtDic.SetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_SPL", (object) this._ToleranceChordToSpline);
        braraVia.AutoCAD.ExtDic.SetFirstValue(transaction, orCreateDictionary, "ENT_CLEAN_TOL", (object) this._ToleranceDoubled);
        transaction.Commit();
        transaction.Dispose();
      }
    }
  }
}
