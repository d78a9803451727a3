/*
 * Every icon property goes through Blank, which builds a fresh Icon from the embedded resource
 * stream on each access, so no two reads share an object.
 */
using System.Drawing;

namespace braraVia.Properties
{
	/// <summary>
	/// The icons of ScAcad: each one a blank placeholder (blank.ico).
	/// </summary>
	internal class Resources
	{
		/// <summary>
		/// If the resource name does not match an embedded resource, GetManifestResourceStream
		/// returns null and building the Icon throws.
		/// </summary>
		private static Icon Blank
		{
			get
			{
				return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("braraVia.Properties.blank.ico"));
			}
		}

		/// <summary>
		/// All 36 properties return Blank, so a change to Blank changes every icon; giving one icon
		/// its own picture needs its own property body.
		/// </summary>
		internal static Icon icoArc => Blank;
		internal static Icon icoArc3P => Blank;
		internal static Icon icoArcBulge => Blank;
		internal static Icon icoArcFillet => Blank;
		internal static Icon icoArcLine => Blank;
		internal static Icon icoArcRadius => Blank;
		internal static Icon icoArcTangential => Blank;
		internal static Icon icoCenter => Blank;
		internal static Icon icoCheckMark => Blank;
		internal static Icon icoDist => Blank;
		internal static Icon icoDot => Blank;
		internal static Icon icoOsmodeAin => Blank;
		internal static Icon icoOsmodeCen => Blank;
		internal static Icon icoOsmodeEnd => Blank;
		internal static Icon icoOsmodeIns => Blank;
		internal static Icon icoOsmodeInt => Blank;
		internal static Icon icoOsmodeMid => Blank;
		internal static Icon icoOsmodeNea => Blank;
		internal static Icon icoOsmodeNone => Blank;
		internal static Icon icoOsmodePer => Blank;
		internal static Icon icoOsmodePnt => Blank;
		internal static Icon icoOsmodeQua => Blank;
		internal static Icon icoOsmodeTan => Blank;
		internal static Icon icoPlineClose => Blank;
		internal static Icon icoPlineFollower => Blank;
		internal static Icon icoPointBackward => Blank;
		internal static Icon icoPointForward => Blank;
		internal static Icon icoPointPolar => Blank;
		internal static Icon icoRedraw => Blank;
		internal static Icon icoRegen => Blank;
		internal static Icon icoReverseSegment => Blank;
		internal static Icon icoSettings => Blank;
		internal static Icon icoSurveyPoint => Blank;
		internal static Icon icoSurveyTool => Blank;
		internal static Icon icoTime => Blank;
		internal static Icon icoUndo => Blank;
	}
}
