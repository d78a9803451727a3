/*
 * Lists the names of the visual styles stored in a drawing, optionally including internal-only
 * styles and optionally translating built-in names into their localized form. ListNames reads the
 * drawing's visual style dictionary inside a transaction, filters its entries, and maps names
 * through a table built from AutoCAD reserved strings.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;

namespace braraVia.AutoCAD
{
  public static class VisualStyles
  {
    /// <summary>
    /// Selects enum members whose names start with "VS" and are longer than two characters; the
    /// list is rebuilt on every access.
    /// </summary>
    private static System.Collections.Generic.List<ReservedStringEnumType> VisualStyleTypes
    {
      get
      {
        System.Collections.Generic.List<ReservedStringEnumType> reservedStringEnumTypeList = new System.Collections.Generic.List<ReservedStringEnumType>();
        foreach (ReservedStringEnumType enumValue in Enum.GetValues(typeof (ReservedStringEnumType)))
        {
          string str = enumValue.ToString();
          if (str.Length > 2 && str.Substring(0, 2) == "VS")
            reservedStringEnumTypeList.Add(enumValue);
        }
        return reservedStringEnumTypeList;
      }
    }

    private static Hashtable VisualStyleNames
    {
      get
      {
        Hashtable hashtable = new Hashtable();
        // Maps each non-localized reserved string to its localized form; Hashtable.Add throws if
        // two style types yield the same key.
        foreach (ReservedStringEnumType styleType in VisualStyleTypes)
          hashtable.Add(Autodesk.AutoCAD.Runtime.Utilities.GetReservedString(styleType, false), Autodesk.AutoCAD.Runtime.Utilities.GetReservedString(styleType, true));
        return hashtable;
      }
    }

    public static System.Collections.Generic.List<string> ListNames(Database oDb = null, bool doListAll = false, bool doAsLocalName = false)
    {
      // A null database means the current drawing.
      if (oDb == null)
        oDb = Docs.CurrentDb;
      System.Collections.Generic.List<string> lstVStyles = new System.Collections.Generic.List<string>();
      using (Transaction tr = Docs.NewTransactionIn(oDb))
      {
        DBObject dbObject = tr.GetObject(oDb.VisualStyleDictionaryId, OpenMode.ForRead);
        if (dbObject != null)
        {
          if (dbObject is DBDictionary)
          {
            DBDictionary dbDictionary = dbObject as DBDictionary;
            int count = dbDictionary.Count;
            if (count > 0)
            {
              Hashtable localNames = null;
              if (doAsLocalName)
                localNames = VisualStyleNames;
              foreach (DBDictionaryEntry dictionaryEntry in dbDictionary)
              {
                DBVisualStyle dbVisualStyle = tr.GetObject(dictionaryEntry.Value, OpenMode.ForRead) as DBVisualStyle;
                if (dbVisualStyle != null)
                {
                  string str = dictionaryEntry.Key;
                  // An entry is kept if doListAll is set or the style is not internal-only. Its
                  // name is replaced only when localization is requested and the table knows the
                  // key.
                  if (doListAll || !dbVisualStyle.InternalUseOnly)
                    lstVStyles.Add(!doAsLocalName || !localNames.ContainsKey(str) ? str : localNames[str].ToString());
                  dbVisualStyle.Dispose();
                }
              }
            }
            dbDictionary.Dispose();
          }
          dbObject.Dispose();
        }
        tr.Commit();
        tr.Dispose();
      }
      if (lstVStyles.Count > 0)
        lstVStyles.Sort((strA, strB) => strA.ToUpper().CompareTo(strB.ToUpper()));
      return lstVStyles;
    }
  }
}
