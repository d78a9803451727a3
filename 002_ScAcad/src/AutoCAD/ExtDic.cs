/*
 * Reads and writes values kept in named dictionaries and Xrecords of a drawing database, including
 * an object's extension dictionary. Each lookup checks that the key exists, that its entry is a
 * non-null ObjectId and that its runtime class name matches before opening it for read in the
 * caller's transaction. The create variants upgrade the parent dictionary to write, add a new
 * object under the key and register it with the transaction. Values are stored as a one-element
 * ResultBuffer built by FirstValue and read back by GetFirstValue, which falls back to a default
 * on a missing value or a type mismatch.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace braraVia.AutoCAD
{
    public static class ExtDic
    {
        // Creates a ResultBuffer instance given a single value.
        //************************************************************************************
        // http://docs.autodesk.com/ACD/2010/ENU/AutoCAD%202010%20User%20Documentation/
        // StartTr.html?url=files/GUID-6DE721E6-1CFD-46E0-AEDC-062601AC2A72.htm,topicNumber=d0e421764
        //************************************************************************************
        private static
        ResultBuffer
        FirstValue
        (
            object oData
        )
        {
            // Chooses the DXF group code from the exact runtime type: short → Int16, int → Int32,
            // double → Real, string → Text, Point3d → XCoordinate, ObjectId → SoftPointerId. Null
            // or any other type (long, float, bool) leaves the buffer empty, so writing it clears
            // a record's data.
            ResultBuffer oBuf = new ResultBuffer();
            if (oData != null)
                if (oData.GetType() == typeof(System.Int16))
                    oBuf.Add(new TypedValue((int)DxfCode.Int16, oData));
                else if (oData.GetType() == typeof(System.Int32))
                    oBuf.Add(new TypedValue((int)DxfCode.Int32, oData));
                else if (oData.GetType() == typeof(System.Double))
                    oBuf.Add(new TypedValue((int)DxfCode.Real, oData));
                else if (oData.GetType() == typeof(System.String))
                    oBuf.Add(new TypedValue((int)DxfCode.Text, oData));
                else if (oData.GetType() == typeof(Autodesk.AutoCAD.Geometry.Point3d))
                    oBuf.Add(new TypedValue((int)DxfCode.XCoordinate, oData));
                else if (oData.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.ObjectId))
                    oBuf.Add(new TypedValue((int)DxfCode.SoftPointerId, oData));
            return oBuf;
        }

        // Returns a DBDictionary instance given string Key. Otherwise returns null.
        public static
        DBDictionary
        GetDictionary
        (
            Transaction _tr,
            DBDictionary oDic,
            string strKey
        )
        {
            ObjectId idObj;
            // A key holding something other than a dictionary (an Xrecord, say) gives null, the
            // same as a missing key.
            if (oDic.Contains(strKey) == true)
            {
                Object oObj = oDic[strKey];
                if ((oObj != null) && (oObj is ObjectId))
                    if ((idObj = (ObjectId)oObj) != ObjectId.Null)
                        if (idObj.ObjectClass.Name == "AcDbDictionary")
                            return _tr.GetObject(idObj, OpenMode.ForRead) as DBDictionary;
            }
            return null;
        }

        public static
        string
        GetName
        (
            DBDictionary oDic
        )
        {
            string strName = null;
            // The owner is opened through the ObjectId, not a transaction. The name is the key the
            // owning dictionary stores this object under; it is null when the owner is not a
            // dictionary, as for an extension dictionary, whose owner is the object it extends.
            DBObject oOwn = oDic.OwnerId.GetObject(OpenMode.ForRead);
            try
            {
                if (oOwn is DBDictionary)
                    strName = (oOwn as DBDictionary).NameAt(oDic.ObjectId);
                oOwn.Dispose();
            }
            finally
            {
                if (oOwn != null)
                    oOwn.Dispose();
            }


            return strName;
        }
        public static
        string
        GetName
        (
            Xrecord oRec
        )
        {
            string strName = null;
            DBObject oOwn = oRec.OwnerId.GetObject(OpenMode.ForRead);
            try
            {
                if (oOwn is DBDictionary)
                    strName = (oOwn as DBDictionary).NameAt(oRec.ObjectId);
                oOwn.Dispose();
            }
            finally
            {
                if (oOwn != null)
                    oOwn.Dispose();
            }
            return strName;
        }

        // Returns or creates a DBDictionary instance given string Key. Returns null if it fails.
        public static
        DBDictionary
        GetOrCreateDictionary
        (
            Transaction _tr,
            DBDictionary oDic,
            string strKey
        )
        {
            ObjectId idObj;
            // An existing key whose entry is not a dictionary gives null; it is never replaced.
            if (oDic.Contains(strKey) == true)
            {
                Object oObj = oDic[strKey];
                if ((oObj != null) && (oObj is ObjectId))
                    if ((idObj = (ObjectId)oObj) != ObjectId.Null)
                        if (idObj.ObjectClass.Name == "AcDbDictionary")
                            return _tr.GetObject(idObj, OpenMode.ForRead) as DBDictionary;
                return null;
            }
            else
            {
                DBDictionary oNewDic = new DBDictionary();
                // SetAt needs the parent open for write; it stays write-open after this call.
                if (oDic.IsWriteEnabled == false)
                    oDic.UpgradeOpen();
                try
                {
                    oDic.SetAt(strKey, oNewDic);
                    // Registering with the transaction makes the new dictionary persist on commit
                    // and disappear on abort.
                    _tr.AddNewlyCreatedDBObject(oNewDic, true);
                }
                catch (System.Exception E)
                {
                    // The message is captured but not reported; the caller only sees null.
                    string strErr = E.Message;
                    oNewDic = null;
                }
                return oNewDic;
            }
        }
        //__________________________________________________________________________________
        //
        // Returns or creates the ObjectId of the extension dictionary of a DBObject.
        //__________________________________________________________________________________
        public static
        ObjectId
        GetOrCreateExtensionDictionary
        (
            DBObject oObj
        )
        {
            // CreateExtensionDictionary needs oObj open for write when it has no extension
            // dictionary yet; an existing one is returned unchanged.
            ObjectId oID = oObj.ExtensionDictionary;
            if (oID == ObjectId.Null)
            {
                oObj.CreateExtensionDictionary();
                oID = oObj.ExtensionDictionary;
            }
            return oID;
        }

        // Returns a Xrecord instance if the Key exists, otherwise null.
        public static
        Xrecord
        GetXrecord
        (
            Transaction _tr,
            DBDictionary oDic,
            string strKey
        )
        {
            ObjectId idObj;
            // Same checks as GetDictionary, but expecting the class name AcDbXrecord.
            if (oDic.Contains(strKey) == true)
            {
                Object oObj = oDic[strKey];
                if ((oObj != null) && (oObj is ObjectId))
                    if ((idObj = (ObjectId)oObj) != ObjectId.Null)
                        if (idObj.ObjectClass.Name == "AcDbXrecord")
                            return _tr.GetObject(idObj, OpenMode.ForRead) as Xrecord;
            }
            return null;
        }

        public static
        Xrecord
        GetOrCreateXrecord
        (
            Transaction _tr,
            DBDictionary oDic,
            string strKey
        )
        {
            ObjectId idObj;
            // Check if such an Xrecord already exists
            if (oDic.Contains(strKey) == true)
            {
                Object oObj = oDic[strKey];
                if ((oObj != null) && (oObj is ObjectId))
                    if ((idObj = (ObjectId)oObj) != ObjectId.Null)
                        if (idObj.ObjectClass.Name == "AcDbXrecord")
                            return _tr.GetObject(idObj, OpenMode.ForRead) as Xrecord;
                return null; // To indicate error
            }
            else
            {
                Xrecord oNewRec = new Xrecord();
                if (oDic.IsWriteEnabled == false)
                    oDic.UpgradeOpen();
                try
                {
                    // The parent dictionary takes the new record under strKey;
                    // AddNewlyCreatedDBObject then ties it to the transaction.
                    oDic.SetAt(strKey, oNewRec);
                    _tr.AddNewlyCreatedDBObject(oNewRec, true);
                }
                catch (System.Exception E)
                {
                    string strErr = E.Message;
                    oNewRec = null; // To indicate error
                }
                return oNewRec;
            }
        }

        // Gets the first value an XRecord holds.
        public static
        object
        GetFirstValue
        (
            Xrecord oRec,
            object oDefault = null
        )
        {
            object uRet = null;
            // The buffer returned by Data is disposed by the using block; only the first
            // TypedValue's value is read.
            using (ResultBuffer oData = oRec.Data)
                if (oData != null)
                    uRet = oData.AsArray()[0].Value;

            // When a default is given, a stored value of another type is discarded. Example:
            // default 0.0 (double) and stored int 5 gives 0.0. With a null default any stored
            // value is returned.
            if (oDefault != null && uRet != null) // Just check the limited data we need to check (not the three boxed values!)
                if ((uRet.GetType() != oDefault.GetType()))
                    uRet = null;
            return uRet == null ? oDefault : uRet;
        }

        // Gets the first value an XRecord holds.
        public static
        object
        GetFirstValue
        (
            Transaction _tr,
            DBDictionary oDic,
            string strKey,
            object oDefault = null
        )
        {
            object uRet = null;
            // The record is created if the key is missing, so this read can write to the database.
            Xrecord oRec = GetOrCreateXrecord(_tr, oDic, strKey);
            if (oRec == null)
                return oDefault;
            using (ResultBuffer oData = oRec.Data)
                if (oData != null)
                    uRet = oData.AsArray()[0].Value;

            if (oDefault != null && uRet != null) // Just check the limited data we need to check (not the three boxed values!)
                if ((uRet.GetType() != oDefault.GetType()))
                    uRet = null;

            // A missing or mismatched value is replaced by the default, so the next read finds it;
            // a null or unsupported default stores an empty buffer.
            if (uRet == null)
            {
                SetFirstValue(oRec, oDefault);
                // The record is disposed here; the caller receives only the value.
                oRec.Dispose();
                oRec = null;
                return oDefault;
            }
            else
            {
                oRec.Dispose();
                oRec = null;
                return uRet;
            }
        }

        // Sets the first value an XRecord holds.
        public static
        void
        SetFirstValue
        (
            Xrecord oRec,
            object oVal
        )
        {
            try
            {
                if (oRec.IsWriteEnabled == false)
                    oRec.UpgradeOpen();
                // Replaces the whole Data with a single value; the catch clause catches only
                // Autodesk.AutoCAD.Runtime.Exception through the using alias, so other exception
                // types propagate.
                oRec.Data = FirstValue(oVal);
            }
            catch (Exception E)
            {
                string strErr = E.Message;
            }
        }

        // Sets the first value an XRecord holds.
        public static
        void
        SetFirstValue
        (
            Transaction _tr,
            DBDictionary oDic,
            string strKey,
            object oVal
        )
        {
            // Returns silently when the key holds something that is not an Xrecord.
            Xrecord oRec = GetOrCreateXrecord(_tr, oDic, strKey);
            if (oRec == null)
                return;
            try
            {
                if (oRec.IsWriteEnabled == false)
                    oRec.UpgradeOpen();
                oRec.Data = FirstValue(oVal);
            }
            catch (Exception E)
            {
                string strErr = E.Message;
            }
            // Disposes the record this call obtained, whether or not the write succeeded.
            oRec.Dispose();
            oRec = null;
        }
    }
}
