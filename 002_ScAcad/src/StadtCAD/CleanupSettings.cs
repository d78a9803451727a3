/*
 * Holds the options of a polyline cleanup run and stores them in the current drawing's named
 * object dictionary under ScDbGlobals/Global, with one ENT_CLEAN_* entry per field. Standard
 * supplies defaults, FromDwg starts from those and reads each stored value, and Save writes all
 * nine fields back. Flags are kept as 0/1 shorts and tolerances as doubles, and FromDwg's casts
 * rely on that same typing.
 */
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
    /// <summary>
    /// Flag fields: the getters test for exactly 1, so any other stored value reads as false.
    /// </summary>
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
        // Setters keep only the magnitude, so -5 becomes 5. Standard and FromDwg assign the fields
        // directly and bypass this.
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
        // true is stored as 1 and false as 0, the form Save writes to the drawing.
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
        // Returns a new struct on each access: arc angle 5.0, chord and doubled tolerances 0.01,
        // deviation 0, and every flag on except CreateNewPolylines.
        return new CleanupSettings()
        {
          _AngleOfArcSegments = 5.0,
          _CleanUpDoubleSegments = 1,
          _CleanUpPolylines = 1,
          _CreateNewPolylines = 0,
          _ShowFinalResult = 1,
          _ShowResultOfEach = 1,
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
        // Each lookup below receives the matching Standard value alongside its key.
        CleanupSettings standard = CleanupSettings.Standard;
        Document currentDoc = Docs.CurrentDoc;
        Database database = currentDoc.Database;
        using (Transaction transaction = database.TransactionManager.StartTransaction())
        {
          DBDictionary oNamedObjects = transaction.GetObject(database.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
          DBDictionary oScDbGlobals = ExtDic.GetOrCreateDictionary(transaction, oNamedObjects, "ScDbGlobals");
          DBDictionary oGlobal = ExtDic.GetOrCreateDictionary(transaction, oScDbGlobals, "Global");
          // Unboxing casts: the stored value must be boxed as exactly double or short, or the cast
          // throws InvalidCastException.
          standard._AngleOfArcSegments = (double) ExtDic.GetFirstValue(transaction, oGlobal, "ENT_CLEAN_ARC", standard._AngleOfArcSegments);
          standard._CleanUpDoubleSegments = (short) ExtDic.GetFirstValue(transaction, oGlobal, "ENT_CLEAN_DBL", standard._CleanUpDoubleSegments);
          standard._CleanUpPolylines = (short) ExtDic.GetFirstValue(transaction, oGlobal, "ENT_CLEAN_ID", standard._CleanUpPolylines);
          standard._CreateNewPolylines = (short) ExtDic.GetFirstValue(transaction, oGlobal, "ENT_CLEAN_NEW", standard._CreateNewPolylines);
          standard._ShowFinalResult = (short) ExtDic.GetFirstValue(transaction, oGlobal, "ENT_CLEAN_PRT", standard._ShowFinalResult);
          standard._ShowResultOfEach = (short) ExtDic.GetFirstValue(transaction, oGlobal, "ENT_CLEAN_TXT", standard._ShowResultOfEach);
          standard._TolaranceDeviation = (double) ExtDic.GetFirstValue(transaction, oGlobal, "ENT_CLEAN_ABW", standard._TolaranceDeviation);
          standard._ToleranceChordToSpline = (double) ExtDic.GetFirstValue(transaction, oGlobal, "ENT_CLEAN_SPL", standard._ToleranceChordToSpline);
          standard._ToleranceDoubled = (double) ExtDic.GetFirstValue(transaction, oGlobal, "ENT_CLEAN_TOL", standard._ToleranceDoubled);
          oGlobal.Dispose();
          oScDbGlobals.Dispose();
          oNamedObjects.Dispose();
          transaction.Commit();
          transaction.Dispose();
        }
        return standard;
      }
    }

    /// <summary>
    /// Writes every field under its ENT_CLEAN_* key, with the field's own type deciding whether a
    /// double or a short is stored.
    /// </summary>
    public void Save()
    {
      Document currentDoc = Docs.CurrentDoc;
      Database database = currentDoc.Database;
      using (Transaction transaction = currentDoc.TransactionManager.StartTransaction())
      {
        DBDictionary oNamedObjects = transaction.GetObject(database.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
        DBDictionary oScDbGlobals = ExtDic.GetOrCreateDictionary(transaction, oNamedObjects, "ScDbGlobals");
        DBDictionary oGlobal = ExtDic.GetOrCreateDictionary(transaction, oScDbGlobals, "Global");
        ExtDic.SetFirstValue(transaction, oGlobal, "ENT_CLEAN_ARC", this._AngleOfArcSegments);
        ExtDic.SetFirstValue(transaction, oGlobal, "ENT_CLEAN_DBL", this._CleanUpDoubleSegments);
        ExtDic.SetFirstValue(transaction, oGlobal, "ENT_CLEAN_ID", this._CleanUpPolylines);
        ExtDic.SetFirstValue(transaction, oGlobal, "ENT_CLEAN_NEW", this._CreateNewPolylines);
        ExtDic.SetFirstValue(transaction, oGlobal, "ENT_CLEAN_PRT", this._ShowFinalResult);
        ExtDic.SetFirstValue(transaction, oGlobal, "ENT_CLEAN_TXT", this._ShowResultOfEach);
        ExtDic.SetFirstValue(transaction, oGlobal, "ENT_CLEAN_ABW", this._TolaranceDeviation);
        ExtDic.SetFirstValue(transaction, oGlobal, "ENT_CLEAN_SPL", this._ToleranceChordToSpline);
        ExtDic.SetFirstValue(transaction, oGlobal, "ENT_CLEAN_TOL", this._ToleranceDoubled);
        // Without Commit, disposing the transaction would roll back the writes.
        transaction.Commit();
        transaction.Dispose();
      }
    }
  }
}
