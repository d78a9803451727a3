/*
 * Reads the recently used project list from the user's "Projekte" key-values, where each key is a
 * position and each value is a project name. Items sorts the entries by ascending position, and
 * List and Last build on that order.
 */
using System;
using System.Collections.Generic;

using braraVia.Common;

namespace braraVia.StadtCAD
{
	/// <summary>
	/// Description of RecentProject.
	/// </summary>
	public class RecentProject
	{
		private string _Name = "";
		private int _Position = 0;

		#region Constructors
		public RecentProject(int nPosition, string sName)
		{
			// A null name throws here; surrounding blanks are removed.
			_Name = sName.Trim();
			_Position = nPosition;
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

		public int Position
		{
			get
			{
				return _Position;
			}
		}
		#endregion
	}

	/// <summary>
	/// Description of RecentProjects.
	/// </summary>
	public class RecentProjects : List<RecentProject>
	{
		/// <summary>
		/// Rebuilt from settings on every access. Keys become integer positions and are sorted
		/// ascending; the property returns null rather than an empty list when there are no
		/// entries.
		/// </summary>
		public static RecentProjects Items
		{
			get
			{
				SortedList<string, object> pProjects = ScProduct.ScUserKeyValues("Projekte");
				if (pProjects != null && pProjects.Count > 0)
				{
					RecentProjects r = new RecentProjects();
					foreach (KeyValuePair<string, object> kv in pProjects)
						r.Add(new RecentProject(braraVia.Common.Convert.ToInt(kv.Key), kv.Value.ToString()));

					r.Sort(delegate(RecentProject Proj1, RecentProject Proj2) { return Proj1.Position.CompareTo(Proj2.Position); });

					return r;
				}
				else
					return null;
			}
		}

		public static string[] List
		{
			get
			{
				// Never null: with no entries it returns an empty array.
				RecentProjects pProjects = RecentProjects.Items ?? new RecentProjects();
				string[] sList = new string[pProjects.Count];
				for (int pos = 0; pos < pProjects.Count; pos++)
					sList[pos] = pProjects[pos].Name;

				return sList;
			}
		}

		/// <summary>
		/// The entry with the lowest position, or null when there is none.
		/// </summary>
		public static string Last
		{
			get
			{
				RecentProjects pProjects = RecentProjects.Items;
				return pProjects != null && pProjects.Count > 0 ? pProjects[0].Name : null;
			}
		}

	}
}
