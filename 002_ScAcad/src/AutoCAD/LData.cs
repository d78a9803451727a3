/*
 * Reads and writes string values stored under a key on a drawing object found by its handle. It
 * does this by building AutoLISP vlax-ldata expressions and evaluating them through
 * Lisp.VLispExecute. The "Sondertext" key has its own helpers, and one of them reads the value
 * directly from the object's extension dictionary inside a caller's transaction.
 */
using System;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD {
	public static class LData {

		/// <summary>
		/// Backslashes are doubled before quotes are escaped, because in the other order the
		/// backslash added for a quote would be doubled too. Example: a"b becomes a\"b.
		/// </summary>
		private static string EscapeLisp(string strValue) {
			if (strValue == null) return null;
			return strValue.Replace("\\", "\\\\").Replace("\"", "\\\"");
		}

		public static string GetString(string strHandle, string strKey) {
			string strValue = null;

			object oResult = Lisp.VLispExecute("(vlax-ldata-get (vlax-ename->vla-object (handent \"" + LData.EscapeLisp(strHandle) + "\")) \"" + LData.EscapeLisp(strKey) + "\")");
			if (oResult != null) strValue = oResult.ToString();
			return strValue;
		}

		public static string SetString(string strHandle, string strKey, string strNewValue) {
			string strExpr;
			string strReturn = null;

			// A null new value deletes the key instead of storing it.
			if (strNewValue == null)
				strExpr = "(vlax-ldata-delete (vlax-ename->vla-object (handent \"" + LData.EscapeLisp(strHandle) + "\")) \"" + LData.EscapeLisp(strKey) + "\")";
			else
				strExpr = "(vlax-ldata-put (vlax-ename->vla-object (handent \"" + LData.EscapeLisp(strHandle) + "\")) \"" + LData.EscapeLisp(strKey) + "\" \"" + LData.EscapeLisp(strNewValue) + "\")";

			object oResult = Lisp.VLispExecute(strExpr);
			// A string result is passed back as is and a true result becomes an empty string.
			// Anything else, null included, yields null.
			if (oResult?.GetType() == typeof(string))
				strReturn = oResult.ToString();

			else if (oResult?.GetType() == typeof(bool) && (bool)oResult)
				strReturn = "";

			return strReturn;
		}		

		public static string SpecialTypeGet(Transaction _tr, DBObject oObj) {
			string strValue = null;

			// Follows the extension dictionary to its "Sondertext" entry and then to an object of
			// DXF class VLO-VL. If any step is missing, the result is null.
			if (oObj.ExtensionDictionary != ObjectId.Null) {
				DBDictionary oDicExt = (_tr.GetObject(oObj.ExtensionDictionary, OpenMode.ForRead) as DBDictionary);
				if (oDicExt.Contains("Sondertext")) {
					ObjectId nXReC = (ObjectId)oDicExt["Sondertext"];
					DBObject oXObj = _tr.GetObject(nXReC, OpenMode.ForRead);
					if (oXObj.GetRXClass().DxfName == "VLO-VL") {
						strValue = Objects.EntGet(oXObj).AsArray()
							.ToList<Autodesk.AutoCAD.DatabaseServices.TypedValue>()
							.Where<Autodesk.AutoCAD.DatabaseServices.TypedValue>((oVal) => oVal.TypeCode == (short)DxfCode.XTextString)
							.Select<Autodesk.AutoCAD.DatabaseServices.TypedValue, string>((oVal) => oVal.Value.ToString())
							.FirstOrDefault<string>();
						// Drops the first and last character of the first XTextString value, so
						// "xabcx" gives "abc". Values of length 2 or less are kept unchanged.
						if (strValue != null && strValue.Length > 2) strValue = strValue.Substring(1, strValue.Length - 2);
					}

					oXObj.Dispose();
				}
				oDicExt.Dispose();
			}

			return strValue;
		}

		public static string SpecialTypeGet(string strHandle) {
			return LData.GetString(strHandle, "Sondertext");
		}

		public static string SpecialTypeSet(string strHandle, string strNewText = null) {
			return LData.SetString(strHandle, "Sondertext", strNewText);
		}
	}
}
