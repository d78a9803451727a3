// Stand-in for the xBase table server: one open dBase III table (.dbf) with a record pointer,
// orders kept in an index file beside it (one "TAG=EXPRESSION" line each), Seek/Locate compared as xBase does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace XBase
{
    public class Table
    {
        private class Field
        {
            public string Name;
            public char Type;
            public int Length, Decimals, Offset;
        }

        private static readonly Encoding _Encoding = Encoding.GetEncoding(1252);
        private readonly string _File;
        private readonly List<Field> _Fields = new List<Field>();
        private readonly List<byte[]> _Records = new List<byte[]>();
        private readonly Dictionary<string, string> _Orders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _OrderExpr = null;
        private List<int> _View = new List<int>();
        private int _Pos = 0, _RecordLength;
        private bool _Changed = false;

        public Table(string strFile)
        {
            _File = strFile;
            byte[] data = File.ReadAllBytes(strFile);
            int nCount = BitConverter.ToInt32(data, 4), nHeader = BitConverter.ToInt16(data, 8);
            _RecordLength = BitConverter.ToInt16(data, 10);
            for (int p = 32, nOffset = 1; data[p] != 0x0D; p += 32)
            {
                var f = new Field { Name = _Encoding.GetString(data, p, 11).TrimEnd('\0', ' '), Type = (char)data[p + 11], Length = data[p + 16], Decimals = data[p + 17], Offset = nOffset };
                _Fields.Add(f);
                nOffset += f.Length;
            }
            for (int i = 0; i < nCount; i++)
                _Records.Add(data.Skip(nHeader + i * _RecordLength).Take(_RecordLength).ToArray());
            foreach (string strLine in File.Exists(IndexFile) ? File.ReadAllLines(IndexFile) : new string[0])
                if (strLine.Contains("="))
                    _Orders[strLine.Substring(0, strLine.IndexOf('='))] = strLine.Substring(strLine.IndexOf('=') + 1);
            Refresh();
        }

        private string IndexFile => Path.ChangeExtension(_File, "cdx");
        private int Current => _Pos < _View.Count ? _View[_Pos] : -1;

        private Field GetField(string strName)
        {
            return _Fields.FirstOrDefault(f => string.Equals(f.Name, strName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        private void Refresh()
        {
            _View = Enumerable.Range(0, _Records.Count).Where(i => _Records[i][0] != (byte)'*').ToList();
            if (_OrderExpr != null)
                _View = _View.OrderBy(i => Evaluate(_OrderExpr, i), StringComparer.Ordinal).ToList();
            _Pos = 0;
        }

        private string Raw(int nRecord, Field f)
        {
            return _Encoding.GetString(_Records[nRecord], f.Offset, f.Length);
        }

        // Key expressions: FIELD, UPPER(FIELD), STR(FIELD,len,dec)
        private string Evaluate(string strExpr, int nRecord)
        {
            Match m = Regex.Match(strExpr.Trim(), @"^(?:(UPPER|STR)\()?\s*(\w+)\s*(?:,\s*(\d+)\s*,\s*(\d+)\s*)?\)?$", RegexOptions.IgnoreCase);
            Field f = m.Success ? GetField(m.Groups[2].Value) : null;
            if (f == null)
                throw new ArgumentException("Ungültiger Ausdruck: " + strExpr);
            string strValue = Raw(nRecord, f);
            switch (m.Groups[1].Value.ToUpper())
            {
                case "UPPER":
                    return strValue.ToUpper();
                case "STR":
                    double dValue;
                    double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue);
                    return dValue.ToString("F" + m.Groups[4].Value, CultureInfo.InvariantCulture).PadLeft(int.Parse(m.Groups[3].Value));
            }
            return strValue;
        }

        // xBase compare: a shorter right side compares only its own length
        private static bool Matches(string strLeft, string strRight)
        {
            return strLeft.PadRight(strRight.Length).StartsWith(strRight, StringComparison.Ordinal);
        }

        #region Members called by name
        public bool CreateOrder(string strTag, string strIndexFile, string strExpr)
        {
            _Orders[strTag] = strExpr;
            File.WriteAllLines(strIndexFile, _Orders.Select(kv => kv.Key + "=" + kv.Value));
            return true;
        }

        public bool ClearIndex()
        {
            _OrderExpr = null;
            Refresh();
            return true;
        }

        public bool SetOrder(string strTag)
        {
            string strExpr;
            if (!_Orders.TryGetValue(strTag, out strExpr))
                return false;
            _OrderExpr = strExpr;
            Refresh();
            return true;
        }

        public bool Seek(string strKey)
        {
            if (_OrderExpr == null)
                return false;
            _Pos = _View.FindIndex(i => Matches(Evaluate(_OrderExpr, i), strKey));
            if (_Pos < 0)
                _Pos = _View.Count;
            return _Pos < _View.Count;
        }

        // Condition: expression = literal in '...', "..." or [...]; searches all records from the top
        public bool Locate(string strCondition)
        {
            _Pos = 0;
            Match m = Regex.Match(strCondition, @"^(.+?)=\s*(?:'(.*)'|""(.*)""|\[(.*)\])\s*$");
            string strExpr = m.Groups[1].Value, strValue = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value;
            while (_Pos < _View.Count && !Matches(Evaluate(strExpr, _View[_Pos]), strValue))
                _Pos++;
            return _Pos < _View.Count;
        }

        public bool GoTop()
        {
            _Pos = 0;
            return _View.Count > 0;
        }

        public bool EOF()
        {
            return _Pos >= _View.Count;
        }

        public bool Skip()
        {
            if (_Pos < _View.Count)
                _Pos++;
            return _Pos < _View.Count;
        }

        public int RecCount()
        {
            return _Records.Count(r => r[0] != (byte)'*');
        }

        public object FieldGet(string strField)
        {
            Field f = GetField(strField);
            if (f == null)
                throw new ArgumentException("Unbekanntes Feld: " + strField);
            if (Current < 0)
                return null;
            string strValue = Raw(Current, f);
            switch (f.Type)
            {
                case 'N':
                case 'F':
                    double dValue;
                    return double.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out dValue) ? dValue : 0.0;
                case 'D':
                    DateTime dtValue;
                    return DateTime.TryParseExact(strValue, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtValue) ? (object)dtValue : null;
                case 'L':
                    return "TtYyJj".IndexOf(strValue[0]) >= 0;
            }
            return strValue;
        }

        public bool FieldPut(string strField, object oValue)
        {
            Field f = GetField(strField);
            if (f == null || Current < 0)
                return false;
            string strValue;
            if (oValue == null)
                strValue = "";
            else if (f.Type == 'D')
                strValue = System.Convert.ToDateTime(oValue).ToString("yyyyMMdd");
            else if (f.Type == 'L')
                strValue = System.Convert.ToBoolean(oValue) ? "T" : "F";
            else if (f.Type == 'N' || f.Type == 'F')
                strValue = System.Convert.ToDouble(oValue, CultureInfo.InvariantCulture).ToString("F" + f.Decimals, CultureInfo.InvariantCulture).PadLeft(f.Length);
            else
                strValue = System.Convert.ToString(oValue, CultureInfo.InvariantCulture);
            strValue = strValue.Length > f.Length ? strValue.Substring(0, f.Length) : strValue.PadRight(f.Length);
            _Encoding.GetBytes(strValue, 0, f.Length, _Records[Current], f.Offset);
            _Changed = true;
            return true;
        }

        public bool Append()
        {
            byte[] record = Enumerable.Repeat((byte)' ', _RecordLength).ToArray();
            _Records.Add(record);
            _View.Add(_Records.Count - 1);
            _Pos = _View.Count - 1;
            _Changed = true;
            return true;
        }

        public bool Delete()
        {
            if (Current < 0)
                return false;
            _Records[Current][0] = (byte)'*';
            _Changed = true;
            return true;
        }

        public bool Close()
        {
            if (_Changed)
            {
                byte[] data = File.ReadAllBytes(_File);
                int nHeader = BitConverter.ToInt16(data, 8);
                using (var stream = new MemoryStream())
                {
                    stream.Write(data, 0, nHeader);
                    foreach (byte[] record in _Records)
                        stream.Write(record, 0, record.Length);
                    stream.WriteByte(0x1A);
                    byte[] result = stream.ToArray();
                    DateTime dtToday = DateTime.Today;
                    result[1] = (byte)(dtToday.Year - 1900);
                    result[2] = (byte)dtToday.Month;
                    result[3] = (byte)dtToday.Day;
                    BitConverter.GetBytes(_Records.Count).CopyTo(result, 4);
                    File.WriteAllBytes(_File, result);
                }
                _Changed = false;
            }
            return true;
        }
        #endregion
    }
}
