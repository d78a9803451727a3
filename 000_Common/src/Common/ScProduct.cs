using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace braraVia.Common
{
	/// <summary>
	/// The product's settings under HKEY_CURRENT_USER\Software\braraVia\StadtCAD.
	/// </summary>
	public static class ScProduct
	{
		public const string ScRegistryKey = @"Software\braraVia\StadtCAD";

		/// <summary>
		/// The product database folder (value "DBK" of the product key).
		/// </summary>
		public static string ScProductDb
		{
			get
			{
				object oValue = ScSubKeyValueGet("", "DBK");
				return oValue == null ? "" : FileSystem.AddBackSlash(oValue.ToString());
			}
		}

		/// <summary>
		/// The user's name as the product addresses him (value "Benutzer" of the product key), else the login name.
		/// </summary>
		public static string ScUserName
		{
			get
			{
				object oValue = ScSubKeyValueGet("", "Benutzer");
				return oValue == null || oValue.ToString() == "" ? Environment.UserName : oValue.ToString();
			}
		}

		public static SortedList<string, object> ScUserKeyValues(string strSubKey)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SubKeyName(strSubKey)))
			{
				if (key == null)
					return null;
				SortedList<string, object> lstValues = new SortedList<string, object>();
				foreach (string strName in key.GetValueNames())
					lstValues[strName] = key.GetValue(strName);
				return lstValues;
			}
		}

		private static string SubKeyName(string strSubKey)
		{
			strSubKey = (strSubKey ?? "").Trim('\\');
			return strSubKey == "" ? ScRegistryKey : ScRegistryKey + "\\" + strSubKey;
		}

		public static object ScSubKeyValueGet(string strSubKey, string strName)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SubKeyName(strSubKey)))
				return key == null ? null : key.GetValue(strName);
		}

		public static void ScSubKeyValueSet(string strSubKey, string strName, object oValue)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SubKeyName(strSubKey)))
				key.SetValue(strName, oValue);
		}
	}
}
