using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using braraVia.Common;

namespace braraVia.AutoCAD
{
    /// <summary>
    /// Handle Lisp lists are documented in Lisp
    /// Instruction Set User's Guide (AutoCAD Command Reference chapter 8.2.1).
    /// Lisp Lists in Lisp code are in the form of parenthesed strings 
    /// e.g. (1.0 2.0 3.0) converted to ResultBuffers that consist of a 
    /// list of Type Code / Value Pairs
    /// and begin with ListBegin(5016) and end with  ListEnd(5017) Typed values
    /// </summary>
    public static class Convert
    {
        #region Convert ObjectIds, HandleStrings and References
        /// <summary>
        /// Takes handles as hex strings separated by spaces. Repeated spaces yield empty tokens,
        /// which are skipped, as are handles that are unknown or erased, so the result may be
        /// shorter than the input. A token that is not hex makes System.Convert throw.
        /// </summary>
        public static ObjectIdCollection HandleListToObjectIdCollection(string HandleList)
        {
            string[] arrStrings = HandleList.Trim().Split(' ');
            ObjectIdCollection objIds = new ObjectIdCollection();
            ObjectId objId;
            if (arrStrings != null && arrStrings.Length > 0)
                foreach (string sHandle in arrStrings)
                    if (!(
                            (sHandle == "") ||
                            (objId = HandleToObjectId(sHandle)) == default ||
                            Objects.Erased(objId)
                        ))
                        objIds.Add(objId);

            return objIds;
        }
        public static ObjectId HandleToObjectId(string strHandle)
        {
            return HandleToObjectId(Docs.CurrentDb, strHandle);
        }

        public static ObjectId HandleToObjectId(Database oDb, string strHandle)
        {
            // Handles are base 16: "1A3" is handle 419.
            long lHandle = System.Convert.ToInt64(strHandle, 16);
            Handle h = new Handle(lHandle);
            //Check if item exists and is clean
            ObjectId objId;
            // When the handle is absent or erased, ObjectId.Null is returned, never an erased id.
            if (oDb.TryGetObjectId(h, out objId) && !Objects.Erased(objId))
                return objId;
            return ObjectId.Null;
        }
        #endregion

        #region Deal with various ResultBuffer and TypedValue data structures

        /// <summary>
        /// Does the ResultBuffer contain any Lists (of any type)?
        /// </summary>
        /// <param name="arrArgs"></param>
        /// <returns></returns>
        public static bool ContainsList(TypedValue[] arrArgs)
        {
            return ContainsType(arrArgs, LispDataType.ListBegin);
        }

        public static bool ContainsList(ResultBuffer rb)
        {
            return (rb != null && ContainsType(rb.AsArray(), LispDataType.ListBegin));
        }

        /// <summary>
        /// Does an array contain a given TypedValue.TypeCode?
        /// </summary>
        /// <param name="arrValues"></param>
        /// <param name="nType"></param>
        /// <returns></returns>
        public static bool ContainsType(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrValues, Autodesk.AutoCAD.Runtime.LispDataType nType)
        {
            // When nothing matches, FirstOrDefault yields a default TypedValue with TypeCode 0, so
            // this test only works for nonzero type codes.
            TypedValue oTypedValue = arrValues.Where(oItem => oItem.TypeCode == (short)nType).FirstOrDefault();
            return (oTypedValue.TypeCode != 0);
        }
        public static bool ContainsType(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rb, Autodesk.AutoCAD.Runtime.LispDataType nType)
        {
            return (rb != null && ContainsType(rb.AsArray(), nType));
        }

        /// <summary>
        /// Count the elements of a ResultBuffer (entire List)
        /// </summary>
        /// <param name="rb"></param>
        public static int Count(ResultBuffer rb)
        {
            // Every TypedValue is counted, list markers included, so the Lisp list (1 2 3) counts
            // 5.
            if (rb == null)
                return 0;

            TypedValue[] arrData = rb.AsArray();
            return arrData.GetLength(0);
        }

        /// <summary>
        /// Returns the Nth element of a ResultBuffer
        /// </summary>
        /// <param name="rb"></param>
        /// <param name="nPos"></param>
        /// <returns></returns>
        public static object Nth(ResultBuffer rb, int nPos = 0, LispDataType uType = LispDataType.Text)
        {
            return rb == null ? null : Nth(rb.AsArray(), nPos, uType);
        }

        /// <summary>
        /// Positions count list markers too, so in (1 2 3) the first number is at 1. Returns null
        /// when nPos is past the end or the item's type code differs from uType. A negative nPos
        /// throws.
        /// </summary>
        public static object Nth(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrArgs, int nPos = 0, LispDataType uType = LispDataType.Text)
        {
            if (arrArgs != null && nPos < arrArgs.Length)
                if (arrArgs.GetLength(0) > 0 && arrArgs.GetLength(0) > nPos && arrArgs[nPos].TypeCode == (short)uType)
                    return arrArgs[nPos].Value;
                else
                    return null;
            else
                return null;
        }

        /// <summary>
        /// Returns the starting position of the 
        /// next list given an array of typed arguments
        /// i.e. the next position of ListBegin
        /// </summary>
        /// <param name="arrArgs"></param>
        /// <param name="nStart"></param>
        /// <returns></returns>
        public static int StartOfList(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrArgs, int nStart = 0)
        {
            // Array.IndexOf matches on equality with the probe, its value of -1 included, not on
            // the type code alone. It returns -1 when nothing matches from nStart on.
            return (System.Array.IndexOf(arrArgs, new TypedValue((int)LispDataType.ListBegin, -1), nStart));
        }

        /// <summary>
        /// Extracts a string array from a ResultBuffer or TypedValue[] beginning
        /// at index nStart (default =0, an optional List express maybe at this position)
        /// Returns null if anything but the 5005 type code is found
        /// </summary>
        /// <param name="rb"></param>
        /// <param name="nStart"></param>
        /// <returns></returns>
        public static string[] GetArrayOfStrings(ResultBuffer rb, int nStart = 0)
        {
            return rb == null ? null : GetArrayOfStrings(rb.AsArray(), nStart);
        }

        /// <summary>
        /// Accepts either a list opening at nStart and closing at the last element of the whole
        /// array, or bare items from nStart to the end. A single item of another type, a nested
        /// list included, makes the result null rather than partial. An empty list gives an empty
        /// array. nStart must index an existing element.
        /// </summary>
        public static string[] GetArrayOfStrings(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrArgs, int nStart = 0)
        {
            string[] ret;
            List<string> lstRet = new List<string>();
            bool ok = true;
            if (arrArgs[nStart].TypeCode == (short)LispDataType.ListBegin && arrArgs[arrArgs.Length - 1].TypeCode == (short)LispDataType.ListEnd)
            {
                for (int i = nStart + 1; i < arrArgs.Length - 1; i++)
                    if (arrArgs[i].TypeCode == (short)LispDataType.Text)
                        lstRet.Add(((string)arrArgs[i].Value).ToString());
                    else
                    { ok = false; break; }
            }
            else
                foreach (TypedValue value in arrArgs.Skip(nStart))
                    if (value.TypeCode == (short)LispDataType.Text)
                        lstRet.Add(((string)value.Value).ToString());
                    else
                    { ok = false; break; }

            if (ok)
            {
                ret = new string[lstRet.Count];
                lstRet.CopyTo(ret);
            }
            else
                ret = null;

            return ret;
        }

        /// <summary>
        /// Extracts a double array from a ResultBuffer beginning
        /// at index nStart (default =0, an optional List express maybe at this position)
        /// Returns null if anything but the 5001 or 5003 type codes is found
        /// </summary>
        /// <param name="rb"></param>
        /// <param name="nStart"></param>
        /// <returns></returns>
        public static double[] GetArrayOfDoubles(ResultBuffer rb, int nStart = 0)
        {
            return rb == null ? null : GetArrayOfDoubles(rb.AsArray(), nStart);
        }
        /// <summary>
        /// Accepts the same shapes as GetArrayOfStrings. Int16 items are widened to double, but
        /// Int32 items make the result null.
        /// </summary>
        public static double[] GetArrayOfDoubles(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrArgs, int nStart = 0)
        {
            double[] ret;
            List<double> lstRet = new List<double>();
            bool ok = true;
            if (arrArgs[nStart].TypeCode == (short)LispDataType.ListBegin && arrArgs[arrArgs.Length - 1].TypeCode == (short)LispDataType.ListEnd)
            {
                for (int i = nStart + 1; i < arrArgs.Length - 1; i++)
                    if (arrArgs[i].TypeCode == (short)LispDataType.Double || arrArgs[i].TypeCode == (short)LispDataType.Int16)
                        lstRet.Add(System.Convert.ToDouble(arrArgs[i].Value));
                    else
                    { ok = false; break; }
            }
            else
                foreach (TypedValue value in arrArgs.Skip(nStart))
                    if (value.TypeCode == (short)LispDataType.Double || value.TypeCode == (short)LispDataType.Int16)
                        lstRet.Add(System.Convert.ToDouble(value.Value));
                    else
                    { ok = false; break; }

            if (ok)
            {
                ret = new double[lstRet.Count];
                lstRet.CopyTo(ret);
            }
            else
                ret = null;

            return ret;
        }

        /// <summary>
        /// Extracts a ObjectId array from a ResultBuffer beginning
        /// at position nStart (default 0 or optionally a List or SelectionSet at nStart)
        /// Returns null if anything but type code 5006 is found
        /// </summary>
        /// <param name="rb"></param>
        /// <param name="nStart"></param>
        /// <returns></returns>
        public static ObjectId[] GetArrayOfObjectIds(ResultBuffer rb, int nStart = 0)
        {
            return rb == null ? null : GetArrayOfObjectIds(rb.AsArray(), nStart);
        }
        public static ObjectId[] GetArrayOfObjectIds(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrArgs, int nStart = 0)
        {
            ObjectId[] ret;
            List<ObjectId> lstRet = new List<ObjectId>();
            bool ok = true;
            // A selection set at nStart returns all its ids at once, and everything after it is
            // ignored.
            if (arrArgs[nStart].TypeCode == (short)LispDataType.SelectionSet)
            {
                SelectionSet ss = (SelectionSet)(arrArgs[nStart].Value);
                return (ss.GetObjectIds());
            }

            if (arrArgs[nStart].TypeCode == (short)LispDataType.ListBegin && arrArgs[arrArgs.Length - 1].TypeCode == (short)LispDataType.ListEnd)
            {
                for (int i = nStart + 1; i < arrArgs.Length - 1; i++)
                    if (arrArgs[i].TypeCode == (short)LispDataType.ObjectId)
                        lstRet.Add((ObjectId)(arrArgs[i].Value));
                    else
                    { ok = false; break; }
            }
            else
                foreach (TypedValue value in arrArgs.Skip(nStart))
                    if (value.TypeCode == (short)LispDataType.ObjectId)
                        lstRet.Add((ObjectId)(value.Value));
                    else
                    { ok = false; break; }

            if (ok)
            {
                ret = new ObjectId[lstRet.Count];
                lstRet.CopyTo(ret);
            }
            else
                ret = null;

            return ret;
        }

        /// <summary>
        /// Extracts a Point3D array from a ResultBuffer or TypedValue[]
        /// beginning
        /// at position nStart (default 0), optionally a List
        /// Returns null if a type code that is not Point3d is found
        /// </summary>
        /// <param name="rb"></param>
        /// <param name="nStart"></param>
        /// <returns></returns>
        public static Point3d[] GetArrayOfPoints(ResultBuffer rb, int nStart = 0)
        {
            return rb == null ? null : GetArrayOfPoints(rb.AsArray(), nStart);
        }

        /// <summary>
        /// Only Point3d items are accepted; a Point2d item makes the result null.
        /// </summary>
        public static Point3d[] GetArrayOfPoints(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrArgs, int nStart = 0)
        {
            Point3d[] ret;
            List<Point3d> lstRet = new List<Point3d>();
            bool ok = true;
            if (arrArgs[nStart].TypeCode == (short)LispDataType.ListBegin && arrArgs[arrArgs.Length - 1].TypeCode == (short)LispDataType.ListEnd)
            {
                for (int i = nStart + 1; i < arrArgs.Length - 1; i++)
                    if (arrArgs[i].TypeCode == (short)LispDataType.Point3d)
                        lstRet.Add((Point3d)(arrArgs[i].Value));
                    else
                    { ok = false; break; }
            }
            else
                foreach (TypedValue value in arrArgs.Skip(nStart))
                    if (value.TypeCode == (short)LispDataType.Point3d)
                        lstRet.Add((Point3d)(value.Value));
                    else
                    { ok = false; break; }

            if (ok)
            {
                ret = new Point3d[lstRet.Count];
                lstRet.CopyTo(ret);
            }
            else
                ret = null;

            return ret;
        }

        /// <summary>
        /// Return an associated list (Hashtable) from a Lisp list type Recordset from within a ResultBuffer
        /// </summary>
        /// <param name="rb"></param>
        /// <param name="nPos"></param>
        /// <returns></returns>
        public static Hashtable GetAssociatedList(ResultBuffer rb, int nPos = 0)
        {
            return rb == null ? null : GetAssociatedList(rb.AsArray(), nPos);
        }

        /// <summary>
        /// Parses ((key . value) ...) into a Hashtable. Depth 1 is the outer list and depth 2 is
        /// inside a pair; the DottedPair marker closes a pair and stores it. For example, (("A" .
        /// 1) ("B" . T)) arrives as ListBegin, ListBegin, "A", 1, DottedPair, ListBegin, "B", T,
        /// DottedPair, ListEnd, and yields A = 1, B = true.
        /// </summary>
        public static Hashtable GetAssociatedList(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrArgs, int nPos = 0)
        {
            Hashtable tRet = new Hashtable();
            int nList = 0;
            string sPropName = null;
            System.Object oPropValue = null;
            short nTypeCode;


            for (int i = nPos; i < arrArgs.Length; i++)
            {
                nTypeCode = arrArgs[i].TypeCode;

                #region handle key/value pairs

                if (nTypeCode == (short)LispDataType.ListBegin) //ListBegin
                {//"5: ListBegin"
                    nList++;
                }
                else if (nTypeCode == (short)LispDataType.DottedPair) //DottedPair
                {//"6: DottedPair"
                    nList--;
                    if (
                        nList == 1 &&
                        sPropName != null &&
                        oPropValue != null
                    )
                    {//End of an associated datum pair
                        // For a repeated key the first value wins, and later ones are dropped
                        // silently.
                        if (!tRet.Contains(sPropName))
                            tRet.Add(sPropName, oPropValue);
                        sPropName = null;
                        oPropValue = null;
                    }
                    else
                    {//might be a dotted list 
                    }
                }
                else if (nTypeCode == (short)LispDataType.ListEnd) //ListEnd
                {//"7: List End"
                    nList--;
                    // If a list closes at any depth but 1 while a filled pair is not yet stored,
                    // the parse fails.
                    if (nList != 1 && sPropName != null && oPropValue != null)
                    {
                        tRet = null;
                        break;
                    }
                }

                #endregion

                #region check for valid TypeCodes

                else if (System.Enum.IsDefined(typeof(Autodesk.AutoCAD.DatabaseServices.DxfCode), nTypeCode))
                {//Should have caught this in the previous condition: Dxf
                    nList--;
                    tRet.Add(nTypeCode.ToString(), oPropValue);
                }
                else if (nList == 2)
                {
                    // Keys must be Text. Values may be text, integers, doubles or ObjectIds, with
                    // T read as true and nil as false, so a stored false cannot be told apart from
                    // nil.
                    if (sPropName == null && oPropValue == null && nTypeCode == (short)LispDataType.Text)
                    {
                        sPropName = ((string)arrArgs[i].Value).ToString();
                    }
                    else if (
                        (sPropName != null && oPropValue == null) &&
                        (nTypeCode == (short)LispDataType.Text ||
                        nTypeCode == (short)LispDataType.Int16 ||
                        nTypeCode == (short)LispDataType.Int32 ||
                        nTypeCode == (short)LispDataType.Double ||
                        nTypeCode == (short)LispDataType.ObjectId)
                        )
                    {
                        // Int16 values are widened so that both integer codes come back as int.
                        if (nTypeCode == (short)LispDataType.Int16)
                            oPropValue = System.Convert.ToInt32(arrArgs[i].Value);
                        else //Allow structures as Hashtables....
                            oPropValue = arrArgs[i].Value;
                    }
                    else if (sPropName != null && oPropValue == null && nTypeCode == (short)LispDataType.T_atom)
                    {
                        oPropValue = true;
                    }
                    else if (sPropName != null && oPropValue == null && (arrArgs[i].Value == null || nTypeCode == (short)LispDataType.Nil)) //Nil
                    {
                        oPropValue = false;
                    }
                    else
                    {
                        tRet = null;
                        break;
                    }
                }
                else
                {
                    tRet = null;
                    break;
                }
                #endregion
            }

            // An empty list, an unfinished pair or unbalanced markers give null, never an empty
            // table.
            if (tRet != null && tRet.Count > 0 && sPropName == null && oPropValue == null && nList == 0)
                return tRet;
            else
                return null;
        }

        /// <summary>
        /// Return an List of Hashtables (Recordsets) from a Lisp list of association lists
        /// </summary>
        /// <param name="rb"></param>
        /// <param name="nPos"></param>
        /// <returns></returns>
        public static List<Hashtable> GetAssociatedLists(ResultBuffer rb, int nPos = 0)
        {
            return rb == null ? null : GetAssociatedLists(rb.AsArray(), nPos);
        }

        /// <summary>
        /// Parses a list of records, each a list of (key . value) pairs: depth 1 is the outer list,
        /// 2 a record and 3 a pair. Keys may be Text or Int16 and are stored as read. Unlike in
        /// GetAssociatedList, nil becomes null, and a repeated key within one record makes
        /// Hashtable.Add throw.
        /// </summary>
        public static List<Hashtable> GetAssociatedLists(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrRecords, int nPos = 0)
        {
            List<Hashtable> lstRecords = new List<Hashtable>();
            Hashtable tRecord = null;
            int nRecords = arrRecords.Length;
            int nlist = 0;
            System.Object sPropName = null;
            System.Object oPropValue = null;

            short nTypeCode;
            for (int i = nPos; i < nRecords; i++)
            {
                TypedValue trsMember = arrRecords[i];
                nTypeCode = trsMember.TypeCode;

                if (nTypeCode == (short)LispDataType.ListBegin) //"5: ListBegin"
                {
                    nlist++;
                    // A record table is created only when a list opens at depth 2. A list opening
                    // at depth 3 resets any pending key and value.
                    if (nlist == 2) tRecord = new Hashtable();
                    if (nlist == 3)
                    {
                        sPropName = null;
                        oPropValue = null;
                    }
                }
                else if (nTypeCode == (short)LispDataType.DottedPair) //"6: DottedPair"
                {
                    nlist--;
                    // A pair with a key but no value is stored with a null value.
                    if (nlist == 2 && sPropName != null)
                    {//End of an associated datum pair
                        tRecord.Add(sPropName, oPropValue);
                        sPropName = null;
                        oPropValue = null;
                    }
                }
                else if (nTypeCode == (short)LispDataType.ListEnd) //"7: List End"
                {
                    nlist--;

                    // Closing the outer list ends parsing; any elements after it are ignored.
                    if (nlist == 0)
                    {//We've reached the end of our structure
                        break;
                    }
                    else if (nlist == 1 && tRecord != null)
                    {//Store the current temporary vars
                        // Records without pairs are dropped, so an empty record does not survive a
                        // round trip through GetRecordsets.
                        if (tRecord.Count > 0) lstRecords.Add(tRecord);
                        tRecord = null;
                    }
                    else
                    {
                        // Reached when a ListEnd closes a pair instead of a DottedPair, or when
                        // the depth goes wrong; the whole result is then null.
                        lstRecords = null;
                        break;
                    }
                }
                else if (nlist == 3) //A key or value in our pair
                {
                    if (sPropName == null && oPropValue == null && (nTypeCode == (short)LispDataType.Text || nTypeCode == (short)LispDataType.Int16))
                    {
                        sPropName = trsMember.Value;
                    }
                    else if (
                        sPropName != null && oPropValue == null &&
                        (nTypeCode == (short)LispDataType.Text ||
                        nTypeCode == (short)LispDataType.Int16 ||
                        nTypeCode == (short)LispDataType.Int32 ||
                        nTypeCode == (short)LispDataType.Double ||
                        nTypeCode == (short)LispDataType.ObjectId ||
                        nTypeCode == (short)LispDataType.SelectionSet ||
                        nTypeCode == (short)LispDataType.Nil ||
                        nTypeCode == (short)LispDataType.T_atom ||
                        nTypeCode == (short)LispDataType.Point2d ||
                        nTypeCode == (short)LispDataType.Point3d
                        ))
                    {
                        if (nTypeCode == (short)LispDataType.Int16)
                            oPropValue = System.Convert.ToInt32(trsMember.Value);
                        else
                        {
                            if (nTypeCode == (short)LispDataType.Nil)
                                oPropValue = null;
                            else if (nTypeCode == (short)LispDataType.T_atom)
                                oPropValue = true;
                            else oPropValue = trsMember.Value;
                        }
                    }
                    else
                    {
                        lstRecords = null;
                        break;
                    }
                }
                else
                {
                    lstRecords = null;
                    break;
                }
            }
            return lstRecords;
        }
        #endregion

        #region Convert simple arrays and values to ResultBuffers for Lisp

        /// <summary>
        /// Create a TypedValue for an input of any basic .Net type 
        /// (strings, ObjectIds, numeric, datetime types)
        /// </summary>
        /// <param name="oVal"></param>
        /// <returns></returns>
        public static TypedValue GetTypedValue(object oVal)
        {
            // Types are matched exactly, so byte, uint, char and any other unlisted type become
            // nil and lose their value. Every listed integer type is sent as Int32, and every
            // floating type as Double.
            System.Type oType = oVal == null ? null : oVal.GetType();

            if (oVal == null)
                return new TypedValue((int)LispDataType.Nil, null);
            else if (oType == typeof(string))
                return new TypedValue((int)LispDataType.Text, oVal);
            else if (oType == typeof(ObjectId))
                return new TypedValue((int)LispDataType.ObjectId, oVal);
            else if (oType == typeof(short) || oType == typeof(int) || oType == typeof(long))
                return new TypedValue((int)LispDataType.Int32, oVal);
            else if (oType == typeof(decimal) || oType == typeof(double) || oType == typeof(float))
                return new TypedValue((int)LispDataType.Double, oVal);
            else if (oType == typeof(bool) && (bool)(oVal) == true)
                return new TypedValue((int)LispDataType.T_atom);
            else if (oType == typeof(Point2d))
                return new TypedValue((int)LispDataType.Point2d, oVal);
            else if (oType == typeof(Point3d))
                return new TypedValue((int)LispDataType.Point3d, oVal);
            else if (oType == typeof(System.DateTime))
                return new TypedValue((int)LispDataType.Text, oVal.ToString());
            else //could also pass anything else as string
                return new TypedValue((int)LispDataType.Nil);
        }

        /// <summary>
        /// Must begin a List to use these methods..
        /// </summary>
        /// <param name="rbRes"></param>
        /// <param name="oItem"></param>
        public static void AddDottedPair(ResultBuffer rbRes, System.Collections.DictionaryEntry oItem)
        {
            // Writes ListBegin, key, value, DottedPair. The DottedPair marker itself closes the
            // pair, which is what the parsers in this class expect. An enclosing list must already
            // be open.
            ListBegin(rbRes);
            rbRes.Add(GetTypedValue(oItem.Key));
            rbRes.Add(GetTypedValue(oItem.Value));
            ListDotted(rbRes);
        }
        public static void AddDottedPair(ResultBuffer rbRes, System.Collections.Generic.KeyValuePair<string, object> oItem)
        {
            ListBegin(rbRes);
            rbRes.Add(GetTypedValue(oItem.Key));
            rbRes.Add(GetTypedValue(oItem.Value));
            ListDotted(rbRes);
        }
        public static void AddDottedPair(ResultBuffer rbRes, object oKey, object oValue)
        {
            ListBegin(rbRes);
            rbRes.Add(GetTypedValue(oKey));
            rbRes.Add(GetTypedValue(oValue));
            ListDotted(rbRes);
        }
        /// <summary>
        ///  Converts any .Net array to a ResultBuffer for Lisp 
        ///  
        /// </summary>
        /// <param name="arrValues"></param>
        /// <returns></returns>
        public static ResultBuffer GetList(IEnumerable<System.Object> arrValues)
        {
            // Null or empty input gives null, not an empty Lisp list. A lazy sequence is
            // enumerated twice, once by Count.
            if (arrValues != null && arrValues.Count() > 0)
            {
                ResultBuffer rb = new ResultBuffer();
                ListBegin(rb); //Start of list!
                foreach (System.Object val in arrValues)
                    rb.Add(GetTypedValue(val));
                ListEnd(rb);
                return rb;
            }
            else
                return null;
        }

        /// <summary>
        /// Converts a DataRecods or other Hashtable (Lisp Association List)
        /// into a Lisp ResultsBuffer with embedded dotted pairs
        /// (key . value) pairs
        /// </summary>
        /// <param name="lstRecord"></param>
        /// <returns></returns>
        public static ResultBuffer GetRecordset(Hashtable lstRecord)
        {
            // Unlike GetList, an empty Hashtable yields an empty list (ListBegin, ListEnd), not
            // null.
            if (lstRecord != null)
            {
                ResultBuffer rb = new ResultBuffer();
                ListBegin(rb); //Start of list!
                foreach (System.Collections.DictionaryEntry prop in lstRecord)
                    AddDottedPair(rb, prop);
                ListEnd(rb);//End of list!
                return rb;
            }
            else
                return null;
        }

        /// <summary>
        /// Converts a DataRecords or other List of Hashtables (Lisp Association List) to TypedValues
        /// </summary>
        /// <param name="lstRecords"></param>
        /// <returns></returns>
        public static ResultBuffer GetRecordsets(List<Hashtable> lstRecords)
        {
            // An empty Hashtable in the list is written as an empty record, which
            // GetAssociatedLists drops when reading back.
            if (lstRecords != null && lstRecords.Count > 0)
            {
                ResultBuffer rb = new ResultBuffer();
                ListBegin(rb); //Start of list!
                foreach (Hashtable lstRecord in lstRecords)
                {
                    ListBegin(rb); //Start of list!
                    foreach (System.Collections.DictionaryEntry prop in lstRecord)
                        AddDottedPair(rb, prop);
                    ListEnd(rb);//End of list!
                }
                ListEnd(rb);//End of list!

                return rb;
            }
            else
                return null;
        }

        /// <summary>
        /// Add a Lisp list definition/directive to a ResultBuffer
        /// </summary>
        /// <param name="rb"></param>
        public static void ListBegin(this Autodesk.AutoCAD.DatabaseServices.ResultBuffer rb)
        {
            rb.Add(new TypedValue((int)LispDataType.ListBegin)); //Start of list!
        }
        /// <summary>
        /// Add a Lisp dotted pair character to a ResultBuffer
        /// </summary>
        /// <param name="rb"></param>
        public static void ListDotted(Autodesk.AutoCAD.DatabaseServices.ResultBuffer rb)
        {
            rb.Add(new TypedValue((int)LispDataType.DottedPair)); //Dotted pair!
        }
        /// <summary>
        /// Add a Lisp list definition/directive to a ResultBuffer
        /// </summary>
        /// <param name="rb"></param>
        public static void ListEnd(this ResultBuffer rb)
        {
            rb.Add(new TypedValue((int)LispDataType.ListEnd)); //End of list!
        }

        /// <summary>
        /// Converts a DataRecord to a ResultBuffer
        /// with embedded dotted pairs (key . value)
        /// </summary>
        /// <param name="rbRes"></param>
        /// <param name="oRec"></param>
        public static void AddRecord(ResultBuffer rbRes, DataRecord oRec)
        {
            ListBegin(rbRes);
            foreach (KeyValuePair<string, object> item in oRec)
                AddDottedPair(rbRes, item);
            ListEnd(rbRes);
        }
        /// <summary>
        /// Every value is sent as text, and null values become nil.
        /// </summary>
        public static void AddRecordStringValues(ResultBuffer rbRes, DataRecord oRec)
        {
            ListBegin(rbRes);
            foreach (KeyValuePair<string, object> item in oRec)
                AddDottedPair(rbRes, item.Key, item.Value?.ToString());
            ListEnd(rbRes);
        }

        /// <summary>
        /// Converts a ResultBuffer to a DataRecord for .Net
        /// </summary>
        /// <param name="arrArgs"></param>
        /// <param name="nPos"></param>
        /// <returns></returns>
        public static DataRecord GetRecord(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrArgs, int nPos = 0)
        {

            // Uses the same grammar and outcomes as GetAssociatedList, but fills a DataRecord.
            // ObjectId values are not accepted here and fail the parse.
            DataRecord tRecord = new DataRecord();
            int nlistLevel = 0;
            string sCurrentPropName = null;
            System.Object oCurrentPropValue = null;
            short nTypeCode;
            for (int i = nPos; i < arrArgs.Length; i++)
            {
                nTypeCode = arrArgs[i].TypeCode;
                #region Found Dotted Keys and Values
                if (nTypeCode == (short)LispDataType.ListBegin) //"5: ListBegin"
                {//List Level indicates the level of the property we encounter outside of a list
                    //Currently we are handling association lists or keyvaluepairs in a list so the level
                    //we want to find our structure phrases is at 2
                    nlistLevel++;
                }
                else if (nTypeCode == (short)LispDataType.DottedPair) //"6: DottedPair"
                {//A dotted pair
                    nlistLevel--;
                    // For a repeated key the first value wins.
                    if (nlistLevel == 1 && sCurrentPropName != null && oCurrentPropValue != null)
                    {//End of an associated datum pair
                        if (!tRecord.ContainsKey(sCurrentPropName))
                            tRecord.Add(sCurrentPropName, oCurrentPropValue);
                        sCurrentPropName = null;
                        oCurrentPropValue = null;
                    }
                }
                else if (nTypeCode == (short)LispDataType.ListEnd) //"7: List End"
                {
                    nlistLevel--;
                    if (nlistLevel != 1 && sCurrentPropName != null && oCurrentPropValue != null)
                    {
                        tRecord = null;
                        break;
                    }
                }
                #endregion

                #region if we have a valid recordset and 2 levels (a Name (Value) != nil kv pair, then parse

                else if (nlistLevel == 2)
                {
                    if (sCurrentPropName == null && oCurrentPropValue == null && nTypeCode == (short)LispDataType.Text)
                    {
                        sCurrentPropName = ((string)arrArgs[i].Value).ToString();
                    }
                    else if (
                        sCurrentPropName != null && oCurrentPropValue == null &&
                        (nTypeCode == (short)LispDataType.Text ||
                        nTypeCode == (short)LispDataType.Int16 ||
                        nTypeCode == (short)LispDataType.Int32 ||
                        nTypeCode == (short)LispDataType.Double)
                        )
                    {
                        if (nTypeCode == (short)LispDataType.Int16)
                            oCurrentPropValue = System.Convert.ToInt32(arrArgs[i].Value);
                        else
                            oCurrentPropValue = arrArgs[i].Value;
                    }
                    else if (sCurrentPropName != null && oCurrentPropValue == null && nTypeCode == (short)LispDataType.T_atom)
                    {
                        oCurrentPropValue = true;
                    }
                    else if (
                        sCurrentPropName != null && oCurrentPropValue == null
                        && (arrArgs[i].Value == null || nTypeCode == (short)LispDataType.Nil)
                        )
                    {
                        // nil is stored as false, so it reads back as false rather than null.
                        oCurrentPropValue = false;
                    }
                    else
                    {
                        tRecord = null;
                        break;
                    }
                }
                else
                {
                    tRecord = null;
                    break;
                }
                #endregion
            }
            if (tRecord != null && tRecord.Count > 0 && sCurrentPropName == null && oCurrentPropValue == null && nlistLevel == 0)
                return tRecord;
            else
                return null;
        }

        /// <summary>
        /// Converts a DataRecord to a ResultBuffer for Lisp
        /// with embedded DottedPairs (key . value)
        /// </summary>
        /// <param name="lstRecord"></param>
        /// <returns></returns>
        public static ResultBuffer GetRecord(DataRecord lstRecord)
        {
            // An empty record gives null. Otherwise the result is a single list of dotted pairs
            // that GetRecord(TypedValue[]) reads back.
            if (lstRecord != null && lstRecord.Count > 0)
            {
                ResultBuffer rb = new ResultBuffer();
                AddRecord(rb, lstRecord);
                return rb;
            }
            else
                return null;
        }

        /// <summary>
        /// Converts a ResultBuffer to a DataRecords (list Of DataRecord) for .Net 
        /// </summary>
        /// <param name="arrRecords"></param>
        /// <param name="nPos"></param>
        /// <returns></returns>
        public static DataRecords GetRecords(Autodesk.AutoCAD.DatabaseServices.TypedValue[] arrRecords, int nPos = 0)
        {
            // Uses the same grammar as GetAssociatedLists, but keys must be Text and values are
            // limited to text, integers, doubles, T and nil, with nil becoming null.
            DataRecords lstRecords = new DataRecords();
            DataRecord tRecord = null;
            int nRecords = arrRecords.Length;
            int nlist = 0;
            string sPropName = null;
            System.Object oPropValue = null;

            short nTypeCode;
            for (int i = nPos; i < nRecords; i++)
            {
                TypedValue trsMember = arrRecords[i];
                nTypeCode = trsMember.TypeCode;

                if (nTypeCode == (short)LispDataType.ListBegin) //"5: ListBegin"
                {//List Level indicates the level of the property we encounter outside of a list
                    //Currently we are handling association lists or keyvaluepairs in a list so the level
                    //we want to find our structure phrases is at 2
                    nlist++;
                    if (nlist == 2) tRecord = new DataRecord();
                    if (nlist == 3)
                    {
                        sPropName = null;
                        oPropValue = null;
                    }
                }
                else if (nTypeCode == (short)LispDataType.DottedPair) //"6: DottedPair"
                {//A dotted pair
                    nlist--;
                    if (nlist == 2 && sPropName != null)
                    {//End of an associated datum pair
                        tRecord.Add(sPropName, oPropValue);
                        sPropName = null;
                        oPropValue = null;
                    }
                }
                else if (nTypeCode == (short)LispDataType.ListEnd) //"7: List End"
                {
                    nlist--;

                    if (nlist == 0)
                    {//We've reached the end of our structure
                        break;
                    }
                    else if (nlist == 1 && tRecord != null)
                    {//Store the current temporary vars
                        if (tRecord.Count > 0) lstRecords.Add(tRecord);
                        tRecord = null;
                    }
                    else
                    {
                        lstRecords = null;
                        break;
                    }
                }
                else if (nlist == 3) //A key or value in our pair
                {
                    if (sPropName == null && oPropValue == null && nTypeCode == (short)LispDataType.Text)
                    {
                        sPropName = ((string)trsMember.Value).ToString();
                    }
                    else if (
                        sPropName != null && oPropValue == null &&
                        (nTypeCode == (short)LispDataType.Text ||
                        nTypeCode == (short)LispDataType.Int16 ||
                        nTypeCode == (short)LispDataType.Int32 ||
                        nTypeCode == (short)LispDataType.Double ||
                        nTypeCode == (short)LispDataType.Nil ||
                        nTypeCode == (short)LispDataType.T_atom
                        ))
                    {
                        if (nTypeCode == (short)LispDataType.Int16)
                            oPropValue = System.Convert.ToInt32(trsMember.Value);
                        else
                        {
                            if (nTypeCode == (short)LispDataType.Nil)
                                oPropValue = null;
                            else if (nTypeCode == (short)LispDataType.T_atom)
                                oPropValue = true;
                            else oPropValue = trsMember.Value;
                        }
                    }
                    else
                    {
                        lstRecords = null;
                        break;
                    }
                }
                else
                {
                    lstRecords = null;
                    break;
                }
            }

            return lstRecords;
        }

        /// <summary>
        /// Converts any List of DataRecords (List of DataRecord) to a ResultBuffer
        /// </summary>
        /// <param name="lstRecords"></param>
        /// <returns></returns>
        public static ResultBuffer GetRecords(DataRecords lstRecords)
        {
            // Empty records inside are written as empty lists, and GetRecords(TypedValue[]) drops
            // them on reading.
            if (lstRecords != null && lstRecords.Count > 0)
            {
                ResultBuffer rb = new ResultBuffer();
                ListBegin(rb); //Start of list!
                foreach (DataRecord record in lstRecords)
                {
                    ListBegin(rb); //Start of list!
                    foreach (KeyValuePair<string, object> prop in record)
                        AddDottedPair(rb, prop);
                    ListEnd(rb);//End of list!
                }
                ListEnd(rb);//End of list!

                return rb;
            }
            else
                return null;
        }

        #endregion
    }
}
