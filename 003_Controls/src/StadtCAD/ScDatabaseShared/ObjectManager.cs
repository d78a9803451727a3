using System;

using braraVia.Common;

namespace braraVia.StadtCAD
{
    /// <summary>
    /// Liest die Objekte der Profile (Tabelle Objekte.dbf der Produktdatenbank)
    /// </summary>
    public static class ObjectManager
    {
        /// <summary>
        /// Prüft, ob der übergeordnete Code strParent die Wurzel ist (leer)
        /// </summary>
        public static bool IsRoot(string strParent)
        {
            return strParent.Trim() == "";
        }

        /// <summary>
        /// Liest alle Objekte des Profils oProfile nach lstObjects
        /// </summary>
        public static void Query(ScDbObjs lstObjects, ObjectProfile oProfile)
        {
            lstObjects.Clear();
            foreach (DataRecord oRow in Read("Objekte.dbf", oProfile.ID, null, "CODE", "PARENT", "NAME", "TYP"))
            {
                ScDbObj oObj = new ScDbObj();
                oObj.Code = (string)oRow["CODE"];
                oObj.Parent = (string)oRow["PARENT"];
                oObj.Name = (string)oRow["NAME"];
                oObj.Type = GeometryTypeReader.Get((string)oRow["TYP"]);
                // Index im ImageList von ScCodeTree
                switch (oObj.Type)
                {
                    case GeometryType.Polygon:
                        oObj.Icon = 2;
                        break;
                    case GeometryType.Polyline:
                        oObj.Icon = 3;
                        break;
                    case GeometryType.Block:
                        oObj.Icon = 4;
                        break;
                    default:
                        oObj.Icon = 0;
                        break;
                }
                lstObjects.Add(oObj);
            }
        }

        /// <summary>
        /// Gibt die Felder arrFields des Objekts strCode im Profil strProfID zurück oder null
        /// </summary>
        public static DataRecord FieldsGet(string strProfID, string strCode, params string[] arrFields)
        {
            DataRecords lstRows = Read("Objekte.dbf", strProfID, strCode, arrFields);
            return lstRows.Count == 0 ? null : lstRows[0];
        }

        /// <summary>
        /// Liest die Felder arrFields aller Zeilen der Tabelle, deren PROFIL und CODE passen (null passt immer)
        /// </summary>
        internal static DataRecords Read(string strTable, string strProfID, string strCode, params string[] arrFields)
        {
            DataRecords lstRows = new DataRecords();
            Object DbObj = null;
            try
            {
                if (DBServer.CreateInstance())
                {
                    DbObj = DBServer.OpenDb(ScProduct.ScProductDb + strTable);
                    while (DBServer.NotEOF(DbObj))
                    {
                        if ((strProfID == null || DBServer.ToString(DbObj, "PROFIL") == strProfID) && (strCode == null || DBServer.ToString(DbObj, "CODE") == strCode))
                        {
                            DataRecord oRow = new DataRecord();
                            foreach (string strField in arrFields)
                            {
                                object oValue = DBServer.ValueGet(DbObj, strField);
                                oRow.Add(strField, oValue is string ? ((string)oValue).Trim() : oValue);
                            }
                            lstRows.Add(oRow);
                        }
                        DBServer.Skip(DbObj);
                    }
                }
            }
            catch (Exception exp)
            {
                DBServer.Error(exp);
            }
            finally
            {
                DBServer.Close(DbObj);
                DBServer.DestroyInstance();
            }
            return lstRows;
        }
    }
}
