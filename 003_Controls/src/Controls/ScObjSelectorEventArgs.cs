using braraVia.StadtCAD;

using System;

namespace braraVia.Controls
{
    /// <summary>
    /// Eventargumente ObjektSelektor
    /// </summary>
    public class ScObjSelectorEventArgs : EventArgs
    {
        private ScDbObj _ScObj;
        private ObjectProfile _Profile;

        /// <summary>
        /// Aktueln selektierten Stadtmodellobjekt
        /// </summary>
        public ScDbObj SelectedObject { get { return _ScObj; } }

        /// <summary>
        /// Selektiertes Profil
        /// </summary>
        public ObjectProfile SelectedProfile { get { return _Profile; } }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="oProfile">Selektiertes Profil</param>
        /// <param name="oScObj">Selektierter Stadtmodellobjekt</param>
        public ScObjSelectorEventArgs(ObjectProfile oProfile, ScDbObj oScObj)
        {
            _Profile = oProfile;
            _ScObj = oScObj;
        }
    }

    /// <summary>
    /// Standardeventhandler für ObjektSelektor
    /// </summary>
    /// <param name="sender">Objekt das Event ausgelöst hat</param>
    /// <param name="e">Eventargument</param>
    public delegate void ScObjSelectorEventHandler(object sender, ScObjSelectorEventArgs e);
}
