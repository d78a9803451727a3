namespace braraVia.StadtCAD
{
    /// <summary>
    /// Ein Objektprofil (Objektkatalog) aus der Produktdatenbank
    /// </summary>
    public class ObjectProfile
    {
        /// <summary>
        /// Kennung des Profils
        /// </summary>
        public string ID { get { return _ID; } }
        /// <summary>
        /// Bezeichnung des Profils
        /// </summary>
        public string Name { get { return _Name; } }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public ObjectProfile(string strID, string strName)
        {
            _ID = strID;
            _Name = strName;
        }

        #region private Members

        string _ID;
        string _Name;

        #endregion
    }
}
