/*
 * Gives Controls its five named icons; each read goes through Blank, which decodes a new Icon from
 * the embedded blank.ico stream, so callers get separate objects.
 */
using System.Drawing;

namespace braraVia.Properties
{
    /// <summary>
    /// Die Icons von Controls: jedes ein leerer Platzhalter (blank.ico).
    /// </summary>
    internal class Resources
    {
        private static Icon Blank
        {
            get
            {
                return new Icon(typeof(Resources).Assembly.GetManifestResourceStream("braraVia.Properties.blank.ico"));
            }
        }

        internal static Icon icoFolderClosed => Blank;
        internal static Icon icoFolderOpened => Blank;
        internal static Icon icoPolygon => Blank;
        internal static Icon icoLine => Blank;
        internal static Icon icoPoint => Blank;
    }
}
