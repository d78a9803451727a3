using System;
using System.Collections.Generic;

namespace braraVia.StadtCAD
{
	/// <summary>
	/// Profil und Code eines StadtCAD-Objekts und die Anzahl der Objekte mit diesem Code
	/// </summary>
	public class ScCode
	{
		private String _Prof = "";
		private String _Code = "";
		private Int32 _Count = 1;

		public String Prof { get { return _Prof; } }
		public String Code { get { return _Code; } }
		public String Comb { get { return _Prof + "/" + _Code; } }
		public Int32 Count { get { return _Count; } set { _Count = value; } }

		public ScCode(String strProf, String strCode)
		{
			_Prof = strProf;
			_Code = strCode;
		}
	}

	/// <summary>
	/// Liste der Codes; ein Code, der schon enthalten ist, erhöht dessen Anzahl
	/// </summary>
	public class ScCodes : List<ScCode>
	{
		public new void Add(ScCode oScCode)
		{
			ScCode oFound = Find(o => o.Comb == oScCode.Comb);
			if (oFound == null)
				base.Add(oScCode);
			else
				oFound.Count += oScCode.Count;
		}
	}
}
