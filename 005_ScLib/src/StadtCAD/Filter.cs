using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.StadtCAD
{
	/// <summary>
	/// Auswahlfilter für StadtCAD-Objekte
	/// </summary>
	public static class Filter
	{
		/// <summary>
		/// Alle Objekte mit StadtCAD-Code
		/// </summary>
		public static TypedValue[] AllScObj
		{
			get
			{
				return new TypedValue[] { new TypedValue(1001, ScObj.AppCode) };
			}
		}

		/// <summary>
		/// Alle Polylinien mit StadtCAD-Code im Modellbereich
		/// </summary>
		public static TypedValue[] AllScPolygonsOfModelspace
		{
			get
			{
				return new TypedValue[]
				{
					new TypedValue(0, "LWPOLYLINE,POLYLINE"),
					new TypedValue(67, (short)0),
					new TypedValue(1001, ScObj.AppCode)
				};
			}
		}
	}
}
