/*
 * Holds a project's six folder paths, each tied to one of the column keys Z_PFAD, R_PFAD, S_PFAD,
 * T_PFAD, K_PFAD and M_PFAD. Paths come from a file's directory, from a database row or from
 * explicit values. They can be read by property, by column key, by position 0 to 5, or as a
 * Hashtable keyed by column name. SetValue writes one path by key and ignores keys it does not
 * know. The Zeichnungen path (Z_PFAD) acts as the default: unknown keys and positions return it,
 * and IsEmpty tests only it.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;

using braraVia.Common;
using braraVia.Properties;

namespace braraVia.StadtCAD
{
	public class ProjectFolders
	{
		private string _Zeichnungen = "";
		private string _Grundlagen = "";
		private string _Dokumentation = "";
		private string _Verfahren = "";
		private string _JPG_PDF = "";
		private string _Plot = "";

		#region Constructors
		public ProjectFolders()
		{
		}

		/// <summary>
		/// All six paths get the same value: the directory part of strFile, passed through
		/// FileSystem.AddBackSlash.
		/// </summary>
		public ProjectFolders(string strFile)
		{
			string path = FileSystem.AddBackSlash(Path.GetDirectoryName(strFile));

			_Zeichnungen = path;
			_Grundlagen = path;
			_Dokumentation = path;
			_Verfahren = path;
			_JPG_PDF = path;
			_Plot = path;
		}

		public ProjectFolders(Object DbObj)
		{
			_Zeichnungen		= DBServer.ToString(DbObj, "Z_PFAD");
			_Grundlagen			= DBServer.ToString(DbObj, "R_PFAD");
			_Dokumentation		= DBServer.ToString(DbObj, "S_PFAD");
			_Verfahren			= DBServer.ToString(DbObj, "T_PFAD");
			_JPG_PDF			= DBServer.ToString(DbObj, "K_PFAD");
			_Plot				= DBServer.ToString(DbObj, "M_PFAD");
		}

		public ProjectFolders(string Z_PFAD, string R_PFAD, string S_PFAD, string T_PFAD, string K_PFAD, string M_PFAD)
		{
			_Zeichnungen		= Z_PFAD;
			_Grundlagen			= R_PFAD;
			_Dokumentation		= S_PFAD;
			_Verfahren			= T_PFAD;
			_JPG_PDF			= K_PFAD;
			_Plot				= M_PFAD;
		}
		#endregion

		#region Properties
		public string Zeichnungen
		{
			get
			{
				return _Zeichnungen;
			}
			set
			{
				_Zeichnungen = value;
			}
		}

		public string Grundlagen
		{
			get
			{
				return _Grundlagen;
			}
			set
			{
				_Grundlagen = value;
			}
		}

		public string Dokumentation
		{
			get
			{
				return _Dokumentation;
			}
			set
			{
				_Dokumentation = value;
			}
		}

		public string Verfahren
		{
			get
			{
				return _Verfahren;
			}
			set
			{
				_Verfahren = value;
			}
		}

		public string JPG_PDF
		{
			get
			{
				return _JPG_PDF;
			}
			set
			{
				_JPG_PDF = value;
			}
		}

		public string Plot
		{
			get
			{
				return _Plot;
			}
			set
			{
				_Plot = value;
			}
		}

		/// <summary>
		/// Only the Zeichnungen path is tested, so the other five may hold values while IsEmpty is
		/// still true.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				return _Zeichnungen == "";
			}
		}

		/// <summary>
		/// A null key, any key not listed in the switch, and Z_PFAD itself all return the
		/// Zeichnungen path.
		/// </summary>
		public string this[string sItem]
		{
			get
			{
				if (sItem == null)
					return Zeichnungen;

				switch (sItem)
				{
					case "R_PFAD":
						return _Grundlagen;
					case "S_PFAD":
						return _Dokumentation;
					case "T_PFAD":
						return _Verfahren;
					case "K_PFAD":
						return _JPG_PDF;
					case "M_PFAD":
						return _Plot;
				}

				return _Zeichnungen;
			}
		}

		/// <summary>
		/// Positions 1 to 5 follow the R, S, T, K, M key order; 0, negative numbers and anything
		/// above 5 return Zeichnungen.
		/// </summary>
		public string this[int nPos]
		{
			get
			{
				switch (nPos)
				{
					case 1:
						return _Grundlagen;
					case 2:
						return _Dokumentation;
					case 3:
						return _Verfahren;
					case 4:
						return _JPG_PDF;
					case 5:
						return _Plot;
				}

				return _Zeichnungen;
			}
		}

		public static bool IsValidKey(string sKey)
		{
			return (sKey == "Z_PFAD" ||
					sKey == "R_PFAD" ||
					sKey == "S_PFAD" ||
					sKey == "T_PFAD" ||
					sKey == "K_PFAD" ||
					sKey == "M_PFAD");
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Unknown keys leave every path unchanged. For a valid key, oValue must be non-null,
		/// because GetType is called on it.
		/// </summary>
		public void SetValue(string sKey, object oValue)
		{
			if (IsValidKey(sKey))
			{
				string strValue = "";
				// Only values whose exact type is string are stored, after trimming; any other
				// type, such as a number or DBNull, clears the path to "".
				if (oValue.GetType() == typeof(string))
					strValue = oValue.ToString().Trim();

				if (sKey == "Z_PFAD")
					_Zeichnungen = strValue;
				else if (sKey == "R_PFAD")
					_Grundlagen = strValue;
				else if (sKey == "S_PFAD")
					_Dokumentation = strValue;
				else if (sKey == "T_PFAD")
					_Verfahren = strValue;
				else if (sKey == "K_PFAD")
					_JPG_PDF = strValue;
				else if (sKey == "M_PFAD")
					_Plot = strValue;

			}
		}

		/// <summary>
		/// Builds a new Hashtable on each call, keyed by the same column names that the string
		/// indexer and SetValue accept, so its entries can be fed back through SetValue.
		/// </summary>
		public Hashtable AsHashtable()
		{
			return (new Hashtable() {{"Z_PFAD", _Zeichnungen},
									 {"R_PFAD", _Grundlagen},
									 {"S_PFAD", _Dokumentation},
									 {"T_PFAD", _Verfahren},
									 {"K_PFAD", _JPG_PDF},
									 {"M_PFAD", _Plot}});
		}
		#endregion
	}
}
