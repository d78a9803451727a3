using System;
using System.IO;

namespace braraVia.Common
{
	public static class FileSystem
	{
		public static string AddBackSlash(this string strPath)
		{
			if (strPath == null || strPath == "" || strPath.EndsWith("\\") || strPath.EndsWith("/"))
				return strPath;
			return strPath + "\\";
		}

		/// <summary>
		/// The file name with its extension (from the last dot of the name on) replaced by strExtension, e.g. ".dbf" or "_stat_ov.dbf".
		/// </summary>
		public static string FileNameReplaceExtension(string strFile, string strExtension)
		{
			int nDot = strFile.LastIndexOf('.');
			if (nDot > strFile.LastIndexOfAny(new char[] { '\\', '/' }))
				strFile = strFile.Substring(0, nDot);
			return strFile + strExtension;
		}
	}
}
