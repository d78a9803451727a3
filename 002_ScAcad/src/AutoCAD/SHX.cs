/*
 * Collects candidate shape names from a file by reading it as text and treating NUL characters as
 * separators. Pieces of at least two characters made only of digits and uppercase ASCII letters
 * are kept in file order, and a missing file yields null.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace braraVia.AutoCAD
{
    public static class SHX
    {

        /// <summary>
        /// Returns true only if every character is '0'–'9' or 'A'–'Z', so "AB1" passes and "Ab"
        /// fails; an empty string passes.
        /// </summary>
        private static bool IsValidSymbolName(string strName)
        {
            bool res = true;
            char[] lChar = strName.ToCharArray();
            int chInt;

            for (int i = 0; res && (i < lChar.Length); i++)
            {
                chInt = (int)lChar[i];
                if ((chInt < 48 || chInt > 57) && (chInt < 65 || chInt > 90)) res = false;
            }

            return res;
        }

        public static List<string> GetShapeNamesFromSHX(string strFile)
        {
            if (!File.Exists(strFile))
                return null;

            StreamReader sr = new StreamReader(strFile);
            string filtered = sr.ReadToEnd();
            sr.Close();

            int pos;
            string s;

            char spec = (char)255;
            List<string> shapes = new List<string>();
            filtered = filtered.Replace('\0', spec); // for processing as unicode string characters 0 should be replaced on char 255

            pos = filtered.IndexOf(spec);
            // With no NUL in the file, the list stays empty.
            if (pos >= 0)
            {
                string[] tmp = filtered.Split(spec);
                pos = 0;
                // Stops before the last element, so text after the final separator is never kept.
                for (; pos < tmp.Length - 1; pos++)
                {
                    s = tmp[pos];
                    if (s.Length > 1 && IsValidSymbolName(s))
                        shapes.Add(s);
                }
            }
            return shapes;
        }
    }
}
