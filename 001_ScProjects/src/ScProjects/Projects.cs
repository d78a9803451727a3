/*
 * Resolves project names and project folder paths for drawings, backed by the table Projekte.dbf
 * and its companion index file. Each lookup opens a DBServer instance, opens the table, positions
 * on a record by project name or drawing path, reads one field, and closes the table and the
 * instance in a finally block. Searches use the index when the index file exists and fall back to
 * a linear Locate from the top when it does not. When the table has no match, path and name
 * lookups fall back to folder names from the INI files and to the most recent project.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

using braraVia.Common;
using braraVia.Properties;

namespace braraVia.StadtCAD
{
	public static class Projects
	{
		static string Table
		{
			get
			{
				return ScProduct.ScProductDb + "Projekte.dbf";
			}
		}

		static string Index
		{
			get
			{
				return Path.ChangeExtension(Table, "cdx");
			}
		}

		static bool IndexExists
		{
			get
			{
				return File.Exists(Index);
			}
		}

		/// <summary>
		/// Picks a delimiter that does not occur in the value so it can go into a Locate
		/// expression: O'Neil becomes "O'Neil" in double quotes; if the value has both quote types,
		/// it is bracketed and every ']' is removed.
		/// </summary>
		static string ToLiteral(string sValue)
		{
			if (sValue.IndexOf('\'') < 0)
				return "'" + sValue + "'";
			if (sValue.IndexOf('"') < 0)
				return "\"" + sValue + "\"";
			return "[" + sValue.Replace("]", "") + "]";
		}

		#region Public methods
		/// <summary>
		/// Returns true at once if the index file already exists. Otherwise it builds four orders
		/// in the index file, then reports success by checking again whether the file now exists.
		/// It returns false if no DBServer instance can be created.
		/// </summary>
		public static bool CreateIndex()
		{
			bool bResult = IndexExists;

			if (!bResult)
			{
				Object DbObj = null;
				if (DBServer.CreateInstance())
				{
					try
					{
						DbObj = DBServer.OpenDbEx(Table);
						DBServer.Do(DbObj, "CreateOrder", "PROJEKTE", Index, "UPPER(P_NAME)");
						DBServer.Do(DbObj, "CreateOrder", "PROJ_NR", Index, "STR(P_NR,8,0)");
						DBServer.Do(DbObj, "CreateOrder", "PARENT_ID", Index, "UPPER(PARENT)");
						DBServer.Do(DbObj, "CreateOrder", "Z_PFAD", Index, "UPPER(Z_PFAD)");
						DBServer.Do(DbObj, "ClearIndex");
					}
					catch (Exception exp)
					{
						DBServer.Error(exp);
					}
					finally
					{
						if (DbObj != null)
							DBServer.Close(DbObj);

						DBServer.DestroyInstance();
					}

					bResult = IndexExists;
				}
			}

			return bResult;
		}

		public static bool DeleteIndex()
		{
			bool bResult = !IndexExists;

			if (!bResult)
			{
				try
				{
					// Any failure to delete is swallowed; the result comes only from re-checking
					// whether the file still exists.
					File.Delete(Index);
				}
				catch (Exception exp)
				{
					string sError = exp.Message;
				}

				bResult = !IndexExists;
			}

			return bResult;
		}

		/// <summary>
		/// Rebuilds the index from scratch; it does not attempt creation if the old file could not
		/// be removed.
		/// </summary>
		public static bool ForceCreateIndex()
		{
			bool bResult = false;

			if (DeleteIndex())
				bResult = CreateIndex();

			return bResult;
		}
		#endregion

		#region Internal methods
		internal static Object OpenProjectDb()
		{
			return DBServer.OpenDb(Table);
		}

		/// <summary>
		/// The name is upper-cased, trailing blanks are cut and one space is appended, so "Test  "
		/// becomes "TEST ". On success the table is positioned on the matching record, which
		/// callers then read.
		/// </summary>
		internal static bool SeekProject(Object DbObj, string strName)
		{
			strName = strName.ToUpper().TrimEnd() + " ";
			// The indexed seek is used only when the index file exists and the PROJEKTE order can
			// be set; otherwise every record is scanned from the top.
			if (IndexExists && DBServer.SetOrder(DbObj, "PROJEKTE"))
				return DBServer.IsTrue(DBServer.Seek(DbObj, strName));
			else
			{
				DBServer.GoTop(DbObj);
				return DBServer.IsTrue(DBServer.Do(DbObj, "Locate", "UPPER(P_NAME)=" + ToLiteral(strName)));
			}
		}

		internal static bool SeekPath(Object DbObj, string strPath)
		{
			// Stored paths may or may not end in a backslash, so both forms are tried: "C:\Proj\"
			// becomes "C:\PROJ" and is looked up as "C:\PROJ " and then "C:\PROJ\ ".
			strPath = strPath.ToUpper().TrimEnd('\\');
			if (IndexExists && DBServer.SetOrder(DbObj, "Z_PFAD"))
				return DBServer.IsTrue(DBServer.Seek(DbObj, strPath + " ")) || DBServer.IsTrue(DBServer.Seek(DbObj, strPath + "\\ "));
			else
			{
				DBServer.GoTop(DbObj);
				return DBServer.IsTrue(DBServer.Do(DbObj, "Locate", "UPPER(Z_PFAD)=" + ToLiteral(strPath + " "))) ||
						DBServer.IsTrue(DBServer.Do(DbObj, "Locate", "UPPER(Z_PFAD)=" + ToLiteral(strPath + "\\ ")));
			}
		}
		#endregion

		#region Actual project
		public static string ProjectName(string strDwg)
		{
			string name;

			DirectoryInfo folder, parent = null;
			// A path ending in .dwg is taken as a drawing file whose folder is used; any other
			// path is taken as the folder itself.
			if (new FileInfo(strDwg).Extension.ToUpper() == ".DWG")
			{
				// strDwg is the name of a file
				FileInfo fi = new FileInfo(strDwg);
				folder = fi.Directory;
				parent = folder.Parent;
			}
			else
			{
				// strDwg is the name of a folder/directory
				folder = new DirectoryInfo(strDwg);
				parent = folder.Parent;
			}

			// A folder directly below a drive root has no parent, so it is never matched against
			// the project table.
			if (parent != null)
			{
				name = GetProjectFolderByDrawingFolder(folder.FullName, "P_NAME");
				if (name == null)
				{
					string s = GetProjectFolders().Zeichnungen;
					// Inside the configured drawings folder, the project is named after the folder
					// above it.
					if (folder.Name.ToUpper() == s.ToUpper())
						name = parent.Name;
					else
					{
						name = RecentProjects.Last;
						if (name == null)
							name = folder.Name;
					}
				}

			}
			else
			{
				// an actual project doesn't exist

				// check, whether the last project can be used
				name = RecentProjects.Last;
				if (name == null)
					name = folder.Name;
			}
			return name;
		}

		/// <summary>
		/// Null or empty extensions become "txt". The folder from GetDrawingDataDir already ends in
		/// a backslash, so "plan.dwg" gives that folder plus "plan.txt".
		/// </summary>
		public static string GetExportFileName(string strFile, string strExt = "txt")
		{
			if (strExt == null || strExt == "")
				strExt = "txt";
			return GetDrawingDataDir(strFile) + Path.GetFileNameWithoutExtension(strFile) + "." + strExt;
		}

		/// <summary>
		/// Builds a map from project name to drawing path, reading records in the PROJEKTE order.
		/// Records with an empty name are skipped, and for duplicate names the first record wins.
		/// It returns null rather than an empty map when nothing was read.
		/// </summary>
		public static DataRecord GetProjects()
		{
			DataRecord pResults = new DataRecord();

			string strName, strPath;

			Object DbObj = null;
			try
			{
				if (DBServer.CreateInstance())
				{
					DbObj = OpenProjectDb();
					if (DbObj != null)
					{
						DBServer.SetOrder(DbObj, "PROJEKTE");

						while (DBServer.NotEOF(DbObj))
						{
							strName = DBServer.ToString(DbObj, "P_NAME");
							strPath = DBServer.ToString(DbObj, "Z_PFAD");

							if (strName != "" && !pResults.ContainsKey(strName))
								pResults.Add(strName, strPath);

							DBServer.Skip(DbObj);
						}
					}
				}
			}
			catch (Exception exp)
			{
				DBServer.Error(exp);
			}
			finally
			{
				DBServer.Close(DbObj);
				DBServer.DestroyInstance();
			}

			return pResults.Count == 0 ? null : pResults;
		}

		/// <summary>
		/// Called with no arguments, C# binds to the parameterless overload above, so this list
		/// version needs an explicit argument. It returns an empty list when nothing is read or an
		/// error occurs.
		/// </summary>
		public static List<Project> GetProjects(bool isReadInfos = false)
		{
			Object DbObj = null;
			List<Project> pResults = new List<Project>();
			try
			{
				if (DBServer.CreateInstance())
				{
					DbObj = OpenProjectDb();
					if (DbObj != null)
					{
						DBServer.SetOrder(DbObj, "PROJEKTE");

						while (DBServer.NotEOF(DbObj))
						{
							pResults.Add(new Project(DbObj, isReadInfos));
							DBServer.Skip(DbObj);
						}
					}
				}
			}
			catch (Exception exp)
			{
				DBServer.Error(exp);
			}
			finally
			{
				DBServer.Close(DbObj);
				DBServer.DestroyInstance();
			}

			return pResults;
		}

		/// <summary>
		/// Gets the foldernames defined in the user or product INI file.
		/// </summary>
		public static ProjectFolders GetProjectFolders(bool isTabs = false)
		{
			ProjectFolders folders = new ProjectFolders();

			// The tab section uses the keys 01 to 06, and the assistant section uses DIR01 to
			// DIR06. The user INI takes precedence over the product INI, and the built-in names
			// apply only when neither file exists.
			string sIniKey = isTabs ? "TABPAGENAMES" : "PROJEKTASSISTENT";
			string sEntryPre = isTabs ? "" : "DIR";
			string strUserFile = ScProduct.ScProductDb + "SC_USER.INI";
			string strProductFile = ScProduct.ScProductDb + Resources.ProductName.ToUpper() + ".INI";

			string strIniFile = null;
			if (File.Exists(strUserFile))
				strIniFile = strUserFile;
			else if (File.Exists(strProductFile))
				strIniFile = strProductFile;

			if (strIniFile == null)
			{
				folders.Zeichnungen = "Planung";
				folders.Grundlagen = "Grundlagen";
				folders.Dokumentation = "Dokumentation";
				folders.Verfahren = "Verfahren";
				folders.JPG_PDF = "JPG_PDF";
				folders.Plot = "Plot";
			}
			else
			{
				INIFile iniFile = new INIFile(strIniFile);

				folders.Zeichnungen = iniFile.ReadValue(sIniKey, sEntryPre + "01");
				folders.Grundlagen = iniFile.ReadValue(sIniKey, sEntryPre + "02");
				folders.Dokumentation = iniFile.ReadValue(sIniKey, sEntryPre + "03");
				folders.Verfahren = iniFile.ReadValue(sIniKey, sEntryPre + "04");
				folders.JPG_PDF = iniFile.ReadValue(sIniKey, sEntryPre + "05");
				folders.Plot = iniFile.ReadValue(sIniKey, sEntryPre + "06");
			}

			return folders;
		}

		/// <summary>
		/// An empty name, a name with no record, or a failure gives a default ProjectFolders
		/// instead of null.
		/// </summary>
		public static ProjectFolders GetProjectFolders(string strProjectName)
		{
			ProjectFolders pResult = null;

			Object DbObj = null;
			if (strProjectName != null && strProjectName.Trim() != "")
			{
				try
				{
					if (DBServer.CreateInstance())
					{
						DbObj = OpenProjectDb();
						if (DbObj != null && SeekProject(DbObj, strProjectName))
						{
							pResult = new ProjectFolders(DbObj);
						}
					}
				}
				catch (Exception exp)
				{
					DBServer.Error(exp);
				}
				finally
				{
					DBServer.Close(DbObj);
					DBServer.DestroyInstance();
				}
			}
			return pResult == null ? new ProjectFolders() : pResult;
		}

		public static string GetProjectFolder(string strProjectName, string strField = "Z_PFAD")
		{
			string strResult = null;

			Object oResult;
			Object DbObj = null;

			if (strField == null)
				strField = "Z_PFAD";

			strField = strField.ToUpper();
			// A single letter is expanded to a field name, so "r" becomes "R_PFAD". The result is
			// null when the project is not found or the field is not text.
			if (strField.Length == 1)
				strField += "_PFAD";

			if (strProjectName != null && strProjectName.Trim() != "")
			{
				try
				{
					if (DBServer.CreateInstance())
					{
						DbObj = OpenProjectDb();
						if (DbObj != null && SeekProject(DbObj, strProjectName))
						{
							oResult = DBServer.ValueGet(DbObj, strField);
							if (oResult.GetType() == typeof(string))
								strResult = oResult.ToString().Trim();
						}
					}
				}
				catch (Exception exp)
				{
					DBServer.Error(exp);
				}
				finally
				{
					DBServer.Close(DbObj);
					DBServer.DestroyInstance();
				}
			}

			return strResult;
		}

		/// <summary>
		/// Returns the path stored in the database for the given fieldname.
		/// If the folder is not found, the parent folder will be determined.
		/// </summary>
		/// <param name="strFile">The filename of a DWG file or a folder</param>
		/// <param name="strField">The fieldname of the searched folder (Z = Zeichnungen, R = Grundlagen, S = Dokumentation, T = Verfahren, etc.)</param>
		public static string GetProjectFolderByDrawingFolder(string strFile, string strField = "S_PFAD")
		{
			string strResult = null;

			Object oResult;
			Object DbObj = null;

			string strPath, strRootPath;

			// strRootPath is the folder above the drawing folder, or the folder itself at a drive
			// root. It is used to find sibling folders.
			DirectoryInfo folder, parent;

			if (Path.GetExtension(strFile).ToUpper() == ".DWG")
			{
				// strFile is the name of a dwg file
				FileInfo fi = new FileInfo(strFile);
				folder = fi.Directory;
				strPath = folder.FullName;
				if (folder.Parent == null)
					strRootPath = strPath.TrimEnd('\\');
				else
					strRootPath = folder.Parent.FullName.TrimEnd('\\');
			}
			else
			{
				// strFile is the name of a folder/directory
				folder = new DirectoryInfo(strFile);
				strPath = folder.FullName;
				if (folder.Parent == null)
					strRootPath = strPath.TrimEnd('\\');
				else
					strRootPath = folder.Parent.FullName.TrimEnd('\\');
			}
			// The path gets a trailing backslash here and loses it again for SeekPath, which tries
			// both stored forms.
			strPath = FileSystem.AddBackSlash(strPath);

			if (strField == null || strField == "")
				strField = "S_PFAD";

			strField = strField.ToUpper();
			if (strField.Length == 1)
				strField += "_PFAD";

			if (strPath != null && strPath.Trim() != "")
			{
				try
				{
					if (DBServer.CreateInstance())
					{
						DbObj = OpenProjectDb();
						if (DbObj != null)
						{
							if (SeekPath(DbObj, strPath.TrimEnd('\\')))
							{
								oResult = DBServer.ValueGet(DbObj, strField);
								if (oResult.GetType() == typeof(string))
									strResult = oResult.ToString().Trim();
							}
						}
					}
				}
				catch (Exception exp)
				{
					DBServer.Error(exp);
				}
				finally
				{
					DBServer.Close(DbObj);
					DBServer.DestroyInstance();
				}

				// Table fallback. For P_NAME it names the project after the parent of a drawings
				// folder, or else after the last recent project or the folder. For a known folder
				// key, a drawing in C:\Proj\<drawings folder>\ resolves to the sibling
				// C:\Proj\<configured name>, but only if that sibling exists; otherwise it uses
				// the drawing's own folder.
				if (strResult == null || strResult == "")
				{
					ProjectFolders pFolder = GetProjectFolders();
					if (strField.ToUpper() == "P_NAME")
					{
						if (folder.Name.ToUpper() == pFolder.Zeichnungen.ToUpper())
							strResult = folder.Parent.Name;
						else
							strResult = RecentProjects.Last ?? folder.Name;
					}
					else if (ProjectFolders.IsValidKey(strField))
					{
						string sFolder = pFolder[strField];
						if (folder.Name.ToUpper() == pFolder.Zeichnungen.ToUpper() && Directory.Exists(strRootPath + "\\" + sFolder))
							strResult = strRootPath + "\\" + sFolder;
						else
							strResult = folder.FullName;
					}
					else
						strResult = strPath;
				}
			}
			else
				strResult = strPath;

			// Folder results always end in a backslash; project names are left as they are.
			if (strResult != null && strField.ToUpper() != "P_NAME")
				strResult = FileSystem.AddBackSlash(strResult);

			return strResult;
		}

		public static string GetDrawingDataDir(string strDwg)
		{
			return Projects.GetProjectFolderByDrawingFolder(strDwg, "S_PFAD");
		}
		#endregion
	}
}
