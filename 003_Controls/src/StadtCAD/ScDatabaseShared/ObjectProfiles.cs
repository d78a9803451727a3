using System.Collections.Generic;

using braraVia.Common;

namespace braraVia.StadtCAD
{
    /// <summary>
    /// Die installierten Objektprofile (Tabelle Objektprofile.dbf der Produktdatenbank)
    /// </summary>
    public class ObjectProfiles : List<ObjectProfile>
    {
        /// <summary>
        /// Kennung des aktiven Profils (Benutzereinstellung "Objektprofil")
        /// </summary>
        public static string ActiveProfileID { get { return (string)ScProduct.ScSubKeyValueGet("", "Objektprofil"); } }
        /// <summary>
        /// Das aktive Profil oder null
        /// </summary>
        public static ObjectProfile ActiveProfile { get { return Installed[ActiveProfileID]; } }
        /// <summary>
        /// Alle installierten Profile
        /// </summary>
        public static ObjectProfiles Installed
        {
            get
            {
                ObjectProfiles lstProfiles = new ObjectProfiles();
                foreach (DataRecord oRow in ObjectManager.Read("Objektprofile.dbf", null, null, "PROFIL", "NAME"))
                    lstProfiles.Add(new ObjectProfile((string)oRow["PROFIL"], (string)oRow["NAME"]));
                return lstProfiles;
            }
        }

        /// <summary>
        /// Gibt das Profil mit der Kennung strID zurück oder null
        /// </summary>
        public ObjectProfile this[string strID] { get { return Find(p => p.ID == strID); } }

        /// <summary>
        /// Gibt den Namen des Profils mit der Kennung strID zurück oder ""
        /// </summary>
        public static string NameOf(string strID)
        {
            ObjectProfile oProfile = Installed[strID];
            return oProfile == null ? "" : oProfile.Name;
        }
    }
}
