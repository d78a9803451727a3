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
	}
}
