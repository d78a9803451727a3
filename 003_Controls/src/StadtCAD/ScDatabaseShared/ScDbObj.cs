using System;

namespace braraVia.StadtCAD
{
    /// <summary>
    /// Serverstandardklasse zur Speicherung von allen Daten bezüglich SynCity.
    /// </summary>
    public class ScDbObj
    {
        public bool AtRoot { get { return _Parent != null && ObjectManager.IsRoot(_Parent); } }
        /// <summary>
        /// Codenummer
        /// </summary>    
        public string Code { get { return _Code; } set { _Code = value; } }
        /// <summary>
        /// Code des übergeordneten Codes
        /// </summary>
        public string Parent { get { return _Parent; } set { _Parent = value; } }
        /// <summary>
        /// Bezeichnung
        /// </summary>
        public string Name { get { return _Name; } set { _Name = value; } }
        /// <summary>
        /// Punkt, Linie oder Fläche usw.
        /// </summary>
        public GeometryType Type { get { return _Type; } set { _Type = value; } }
        /// <summary>
        /// Index im ImageList für Baumansicht
        /// </summary>
        public int Icon { get { return _Icon; } set { _Icon = value; } }
        public override string ToString()
        {
            return GetType().Name + " " + Code + (Name != "" ? " " + Name : "");
        }

        #region private Members

        string _Code = "";
        string _Parent = "";
        string _Name = "";
        GeometryType _Type = GeometryType.None;
        int _Icon = -1;

        #endregion
    }
}
