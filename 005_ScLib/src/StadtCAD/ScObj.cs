using System;
using Autodesk.AutoCAD.DatabaseServices;
using braraVia.AutoCAD;
using braraVia.Common;

namespace braraVia.StadtCAD
{
	/// <summary>
	/// Ein StadtCAD-Objekt: Code, Profil und Überlappungstyp aus den XData des Objekts, Name und Topologie aus dem Objektkatalog
	/// </summary>
	public class ScObj
	{
		// XData-Anwendungen: Code (1000), Objektprofil (1000), Überlappungstyp (1070)
		public const String AppCode = "StadtCAD_NT";
		public const String AppProf = "StadtCAD_OP";
		public const String AppOvl = "StadtCAD_OV";

		private ScCode _ScData = null;
		private String _Name = "";
		private String _Topology = "";
		private Boolean _IsValid = false;

		public ScCode ScData { get { return _ScData; } }
		public String Name { get { return _Name; } }
		public String Topology { get { return _Topology; } }
		public Boolean IsValid { get { return _IsValid; } }

		public ScObj(ScCode oScData)
		{
			_ScData = oScData;
			DataRecord rsObj = ObjectManager.FieldsGet(oScData.Prof, oScData.Code, "NAME", "TYP");
			if (rsObj != null)
			{
				_IsValid = true;
				_Name = rsObj["NAME"].ToString();
				_Topology = GeometryTypeReader.Get(GeometryTypeReader.Get(rsObj["TYP"].ToString()));
			}
		}

		public ScObj(ObjectId oId)
			: this(GetScCode(oId) ?? new ScCode("", ""))
		{
		}

		/// <summary>
		/// Profil und Code des Objekts oder null, wenn es kein StadtCAD-Objekt ist; ohne Profil gilt das aktive Profil
		/// </summary>
		public static ScCode GetScCode(ObjectId oId)
		{
			if (oId.IsNull || oId.IsErased)
				return null;
			using (Transaction oTr = oId.Database.TransactionManager.StartTransaction())
			{
				Entity oEnt = oTr.GetObject(oId, OpenMode.ForRead) as Entity;
				String strCode = oEnt == null ? null : GetScCode(oEnt);
				String strProf = oEnt == null ? null : GetScProf(oEnt);
				oTr.Commit();
				if (strCode == null || strCode == "")
					return null;
				return new ScCode(strProf ?? ObjectProfiles.ActiveProfileID ?? "", strCode);
			}
		}

		public static String GetScCode(Entity oEnt)
		{
			return EED.FirstGC1000(oEnt, AppCode);
		}

		public static String GetScProf(Entity oEnt)
		{
			return EED.FirstGC1000(oEnt, AppProf);
		}

		/// <summary>
		/// Überlappungstyp des Objekts (0..3), 0 ohne Angabe
		/// </summary>
		public static Int32 GetOvlType(Entity oEnt)
		{
			ResultBuffer rb = oEnt.GetXDataForApplication(AppOvl);
			if (rb != null)
				foreach (TypedValue oValue in rb)
					if (oValue.TypeCode == 1070)
						return braraVia.Common.Convert.ToInt(oValue.Value);
			return 0;
		}
	}
}
