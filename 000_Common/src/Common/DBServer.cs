/*
 * Drives an xBase table server that is created by reflection and reached only through late-bound
 * member calls. CreateInstance builds one shared server in _Server and counts its users in
 * _Instances. Every table and field helper hands a member name and its arguments to Do, which
 * calls InvokeMember on the object. DestroyInstance drops the server once the count returns to
 * zero. OpenDb and OpenDbEx give null until CreateInstance has succeeded. Error unwraps
 * TargetInvocationException, in which server failures arrive, and writes the inner message to
 * standard error.
 */
using System;
using System.Reflection;

namespace braraVia.Common
{
	/// <summary>
	/// Drives the xBase table server through its member names.
	/// </summary>
	public static class DBServer
	{
		public const string ServerType = "XBase.Server, XBase";

		private static object _Server = null;
		private static int _Instances = 0;

		#region Server
		public static bool CreateInstance()
		{
			if (_Server == null)
			{
				try
				{
					_Server = Activator.CreateInstance(Type.GetType(ServerType, true));
				}
				catch (Exception exp)
				{
					Error(exp);
				}
			}
			if (_Server != null)
				_Instances++;
			return _Server != null;
		}

		public static void DestroyInstance()
		{
			// Calls beyond the count do nothing. After two CreateInstance calls, the first
			// DestroyInstance leaves 1 and keeps the server; the second reaches 0 and drops it.
			if (_Instances > 0 && --_Instances == 0)
				_Server = null;
		}

		public static void Error(Exception exp)
		{
			if (exp is TargetInvocationException && exp.InnerException != null)
				exp = exp.InnerException;
			Console.Error.WriteLine("DBServer: " + exp.Message);
		}

		public static object Do(object oObj, string strMember, params object[] arrArgs)
		{
			return oObj.GetType().InvokeMember(strMember, BindingFlags.InvokeMethod, null, oObj, arrArgs);
		}

		public static bool IsTrue(object oResult)
		{
			return oResult is bool && (bool)oResult;
		}
		#endregion

		#region Tables
		public static object OpenDb(string strFile)
		{
			return _Server == null ? null : Do(_Server, "Open", strFile, false);
		}

		public static object OpenDbEx(string strFile)
		{
			return _Server == null ? null : Do(_Server, "Open", strFile, true);
		}

		public static void Close(object DbObj)
		{
			if (DbObj != null)
				Do(DbObj, "Close");
		}

		public static bool SetOrder(object DbObj, string strTag)
		{
			return IsTrue(Do(DbObj, "SetOrder", strTag));
		}

		public static object Seek(object DbObj, string strKey)
		{
			return Do(DbObj, "Seek", strKey);
		}

		public static object GoTop(object DbObj)
		{
			return Do(DbObj, "GoTop");
		}

		public static bool NotEOF(object DbObj)
		{
			return !IsTrue(Do(DbObj, "EOF"));
		}

		public static object Skip(object DbObj)
		{
			return Do(DbObj, "Skip");
		}

		public static int Count(object DbObj)
		{
			return Convert.ToInt(Do(DbObj, "RecCount"));
		}

		public static object Delete(object DbObj)
		{
			return Do(DbObj, "Delete");
		}

		public static void Append(object DbObj, DataRecord oRecord)
		{
			Do(DbObj, "Append");
			// The blank record is appended first and then filled one field at a time, with each
			// key of oRecord used as the field name.
			foreach (var field in oRecord)
				Do(DbObj, "FieldPut", field.Key, field.Value);
		}
		#endregion

		#region Field values
		public static object ValueGet(object DbObj, string strField)
		{
			return Do(DbObj, "FieldGet", strField);
		}

		public static string ToString(object DbObj, string strField)
		{
			object oValue = ValueGet(DbObj, strField);
			return oValue == null ? "" : oValue.ToString().Trim();
		}

		public static int ToInt(object DbObj, string strField)
		{
			return Convert.ToInt(ValueGet(DbObj, strField));
		}

		public static DateTime ToDateTime(object DbObj, string strDateField, string strTimeField)
		{
			object oDate = ValueGet(DbObj, strDateField);
			// A date field that holds no DateTime starts from DateTime's default value. A time
			// text such as "14:30" then adds 14 h 30 min, and a text that does not parse adds
			// nothing.
			DateTime dtResult = oDate is DateTime ? (DateTime)oDate : new DateTime();
			TimeSpan tsTime;
			if (TimeSpan.TryParse(ToString(DbObj, strTimeField), out tsTime))
				dtResult = dtResult.Add(tsTime);
			return dtResult;
		}
		#endregion
	}
}
