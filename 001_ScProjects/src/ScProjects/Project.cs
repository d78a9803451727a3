/*
 * Models a project record made of a name, a numeric ID, a set of folder paths and optional
 * creation and modification metadata. Instances are built either from plain values or from a
 * database cursor object whose current row supplies the P_NAME, P_NR, path and info columns. The
 * string-only FromDb overload runs a whole database session: it opens the project database, sets
 * the PROJEKTE order, seeks the named project and reads it. It then closes the handle and releases
 * the server instance whatever the outcome. ProjectInfos records who created and last wrote the
 * record, from which machine, plus a free text.
 */
using System;

using braraVia.Common;
using braraVia.Properties;

namespace braraVia.StadtCAD
{
	/// <summary>
	/// Description of Project.
	/// </summary>
	public class Project
	{
		private string _Name = "";
		private int _ID = 0;
		/// <summary>
		/// Stays null when the parameterless constructor is used, so callers of Folders must allow
		/// for null.
		/// </summary>
		private ProjectFolders _Folders = null;
		/// <summary>
		/// Set only by the name-only constructor, and by the DbObj constructor when isReadInfo is
		/// true; with every other constructor Infos returns null.
		/// </summary>
		private ProjectInfos _Infos = null;

		#region Constructors
		public Project()
		{
		}

		/// <summary>
		/// Starts a new project with empty folder paths, ID 0 and info stamped with the current
		/// time, user and machine as creator.
		/// </summary>
		public Project(string sName)
		{
			_Name = sName;
			_Folders = new ProjectFolders();
			_Infos = new ProjectInfos(true);
		}

		public Project(string sName, ProjectFolders oFolders)
		{
			_Name = sName;
			_Folders = oFolders;
		}

		public Project(string sName, string Z_PFAD, string R_PFAD, string S_PFAD, string T_PFAD, string K_PFAD, string M_PFAD)
		{
			_Name = sName;
			_Folders = new ProjectFolders(Z_PFAD, R_PFAD, S_PFAD, T_PFAD, K_PFAD, M_PFAD);
		}

		/// <summary>
		/// Reads the current row of DbObj, so the cursor must already stand on the wanted project;
		/// the info columns are read only when isReadInfo is true.
		/// </summary>
		public Project(Object DbObj, bool isReadInfo = false)
		{
			_Name = DBServer.ToString(DbObj, "P_NAME");
			_ID = DBServer.ToInt(DbObj, "P_NR");

			_Folders = new ProjectFolders(DbObj);

			if (isReadInfo)
				_Infos = new ProjectInfos(DbObj);
		}

		/// <summary>
		/// Returns null when SeekProject reports that ProjName was not found; otherwise builds the
		/// project from DbObj after the seek.
		/// </summary>
		public static Project FromDb(Object DbObj, string ProjName, bool isReadInfo = false)
		{
			if (Projects.SeekProject(DbObj, ProjName))
				return new Project(DbObj, isReadInfo);
			else
				return null;
		}

		/// <summary>
		/// Each step runs only if the one before it succeeded. Any exception is handed to
		/// DBServer.Error and the method returns null. The finally block calls Close and
		/// DestroyInstance even when DbObj is still null because opening failed.
		/// </summary>
		public static Project FromDb(string ProjName, bool isReadInfo = false)
		{
			Object DbObj = null;
			Project pResult = null;
			try
			{
				if (DBServer.CreateInstance())
				{
					DbObj = Projects.OpenProjectDb();
					if (DbObj != null)
					{
						// The PROJEKTE order is set before the seek in FromDb(DbObj, ...), so that
						// seek runs under this order.
						DBServer.SetOrder(DbObj, "PROJEKTE");
						pResult = FromDb(DbObj, ProjName, isReadInfo);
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

			return pResult;
		}
		#endregion

		#region Properties
		public string Name
		{
			get
			{
				return _Name;
			}
		}

		public int ID
		{
			get
			{
				return _ID;
			}
		}

		public ProjectFolders Folders
		{
			get
			{
				return _Folders;
			}
		}

		public ProjectInfos Infos
		{
			get
			{
				return _Infos;
			}
		}
		#endregion
	}

	public class ProjectInfos
	{
		private DateTime _Created = new DateTime();
		private string _CreatedByUser = "";
		private string _CreatedByWorkstation = "";
		private DateTime _Modified = new DateTime();
		private string _ModifiedByUser = "";
		private string _ModifiedByWorkstation = "";
		private string _Text = "";

		#region Initialization of ProjectInfos
		/// <summary>
		/// Uses DateTime.Today, so the creation stamp has no time-of-day part, unlike the bool
		/// constructor, which uses DateTime.Now.
		/// </summary>
		public ProjectInfos()
		{
			_Created = DateTime.Today;
			_CreatedByUser = System.Environment.UserName;
			_CreatedByWorkstation = System.Environment.MachineName;
		}

		/// <summary>
		/// isNew decides whether the current time, user and machine go into the created group or
		/// the modified group; the other group keeps the default DateTime and empty strings.
		/// </summary>
		public ProjectInfos(bool isNew)
		{
			if (isNew)
			{
				_Created = DateTime.Now;
				_CreatedByUser = System.Environment.UserName;
				_CreatedByWorkstation = System.Environment.MachineName;
			}
			else
			{
				_Modified = DateTime.Now;
				_ModifiedByUser = System.Environment.UserName;
				_ModifiedByWorkstation = System.Environment.MachineName;
			}
		}

		/// <summary>
		/// Each timestamp is read through DBServer.ToDateTime from a pair of columns, one ending in
		/// WRITE and one in TIME.
		/// </summary>
		public ProjectInfos(Object DbObj)
		{
			// Creating time and user infos
			_Created = DBServer.ToDateTime(DbObj, "FIRSTWRITE", "FIRSTTIME");
			_CreatedByUser = DBServer.ToString(DbObj, "ERZ_NAME");
			_CreatedByWorkstation = DBServer.ToString(DbObj, "ERZEUGER");

			// Last write access time and user infos
			_Modified = DBServer.ToDateTime(DbObj, "LASTWRITE", "LASTTIME");
			_ModifiedByUser = DBServer.ToString(DbObj, "BEARB_NAME");
			_ModifiedByWorkstation = DBServer.ToString(DbObj, "BEARBEITER");

			_Text = DBServer.ToString(DbObj, "INFO");
		}

		/// <summary>
		/// Same created-or-modified split as the bool constructor, but with given values; Text is
		/// set in both cases.
		/// </summary>
		public ProjectInfos(DateTime New, string NewName, string NewMachine, string NewText = "", bool isNew = false)
		{
			if (isNew)
			{
				_Created = New;
				_CreatedByUser = NewName;
				_CreatedByWorkstation = NewMachine;
			}
			else
			{
				_Modified = New;
				_ModifiedByUser = NewName;
				_ModifiedByWorkstation = NewMachine;
			}
			_Text = NewText;
		}

		public ProjectInfos(DateTime New, string NewName, string NewMachine, DateTime Mod, string ModName, string ModMachine, string ModText)
		{
			// New infos
			_Created = New;
			_CreatedByUser = NewName;
			_CreatedByWorkstation = NewMachine;

			// Modified infos
			_Modified = Mod;
			_ModifiedByUser = ModName;
			_ModifiedByWorkstation = ModMachine;

			_Text = ModText;
		}
		#endregion

		#region Properties
		public DateTime Created
		{
			get
			{
				return _Created;
			}
		}

		public string CreatedByUser
		{
			get
			{
				return _CreatedByUser;
			}
		}

		public string CreatedByWorkstation
		{
			get
			{
				return _CreatedByWorkstation;
			}
		}

		public DateTime Modified
		{
			get
			{
				return _Modified;
			}
		}

		public string ModifiedByUser
		{
			get
			{
				return _ModifiedByUser;
			}
		}

		public string ModifiedByWorkstation
		{
			get
			{
				return _ModifiedByWorkstation;
			}
		}

		public string Text
		{
			get
			{
				return _Text;
			}
		}
		#endregion
	}
}
