/*
 * Reads one value from an INI file, rereading the whole file in code page 1252 on every call;
 * section and entry names match case-blind, and the first match wins.
 */
using System;
using System.IO;

namespace braraVia.Common
{
	/// <summary>
	/// Reads the entries of an INI file ([Section] and Entry=Value lines).
	/// </summary>
	public class INIFile
	{
		private string _File;

		public INIFile(string strFile)
		{
			_File = strFile;
		}

		public string ReadValue(string strSection, string strEntry)
		{
			string strCurrent = null;
			if (File.Exists(_File))
				foreach (string strLine in File.ReadAllLines(_File, System.Text.Encoding.GetEncoding(1252)))
				{
					string s = strLine.Trim();
					if (s.StartsWith("[") && s.EndsWith("]"))
						strCurrent = s.Substring(1, s.Length - 2).Trim();
					else if (strCurrent != null && string.Equals(strCurrent, strSection, StringComparison.OrdinalIgnoreCase))
					{
						int nPos = s.IndexOf('=');
						// nPos > 0 skips lines without '=' and lines whose name is empty; only the
						// first '=' splits, so "Key = a=b" gives "a=b".
						if (nPos > 0 && string.Equals(s.Substring(0, nPos).Trim(), strEntry, StringComparison.OrdinalIgnoreCase))
							return s.Substring(nPos + 1).Trim();
					}
				}
			// A missing file, section or entry gives an empty string, not null.
			return "";
		}
	}
}
