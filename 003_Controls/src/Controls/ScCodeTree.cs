using braraVia.StadtCAD;

using System;
using System.Collections.Generic;
using System.Windows.Forms;

using braraVia.Properties;

namespace braraVia.Controls
{
    /// <summary>
    /// Stellt eine von TreeView abgeleitete Klasse dar, zur anzeige aller vorhandenen Entitäten
    /// </summary>
    public class ScCodeTree : TreeView
    {
        private ObjectProfile _Profile;
        /// <summary>
        /// Gibt die Objektbeschreibungen an die im Profil vordefiniert sind
        /// </summary>
        public ObjectProfile Profile { get { return _Profile; } set { if (_IsInit) LoadObjectProfile(value); } }
        /// <summary>
        /// Übergibt die zum Katalog zugehörigen Datenbankobjekte
        /// </summary>
        public ScDbObjs Objects { get { return _Objects; } }
        #region Member Variables
        // Member

        ScDbObjs _Objects = new ScDbObjs();

        bool _IsInit = false;
        #endregion

        /// <summary>
        /// Konstruktor
        /// </summary>
        public ScCodeTree()
        {
            // Folder als Default-Image einstellen ...
            ImageList = new ImageList();

            // The order fixes the image indices: 0 closed folder, 1 open folder, 2 polygon, 3
            // line, 4 point. The expand and collapse handlers and ScDbObj.Icon rely on these
            // indices.
            ImageList.Images.Add(Resources.icoFolderClosed);
            ImageList.Images.Add(Resources.icoFolderOpened);
            ImageList.Images.Add(Resources.icoPolygon);
            ImageList.Images.Add(Resources.icoLine);
            ImageList.Images.Add(Resources.icoPoint);

            FullRowSelect = true;
            ShowNodeToolTips = true;
            ShowPlusMinus = true;
            ShowRootLines = true;
            HideSelection = false;

            AfterCollapse += new TreeViewEventHandler(ScCodeTree_AfterCollapse);
            AfterExpand += new TreeViewEventHandler(ScCodeTree_AfterExpand);

            if (Nodes.Count == 0)
            {
                // Initialbaum bauen (falls ohne Designer aufgerufen) ...
                TreeNode nodeKat = Nodes.Add("Kategorie", "Kategorie", 0, 0);
                // Image index 0 is the closed folder and index 2 is the polygon icon.
                nodeKat.Nodes.Add("Fläche", "Fläche", 2, 2);
            }

            _IsInit = true;
        }

        /// <summary>
        /// Fügt das Datenbankobjekt als neuen Unterknoten am Parent-Knoten oParent an
        /// </summary>
        /// <param name="oParentColl">Parent-Knoten für neuen Knoten</param>
        /// <param name="oNewItem">Neues Datenbankobjekt</param>
        private TreeNode AddItem(TreeNodeCollection oParentColl, ScDbObj oNewItem)
        {
            // Neuen Knoten anlegen, zum Parentknoten hinzufügen und Datenbankobjekt ablegen
            TreeNode oNewNode = oParentColl.Add(oNewItem.Code, oNewItem.Code + " - " + oNewItem.Name, oNewItem.Icon, oNewItem.Icon);
            // The object is removed from _Objects before its children are fetched from it. Each
            // object is therefore added only once, and the loop in LoadObjectProfile can run down
            // to zero.
            oNewNode.Tag = oNewItem;

            // In Dbo-Liste als bearbeitet markieren
            _Objects.Remove(oNewItem);

            // Rekursiver Aufruf um Unterknoten mit Objekten zu belegen ...
            AddItems(oNewNode.Nodes, _Objects.GetItems(oNewItem.Code));

            // Neuen Knoten zurückgeben ...
            return oNewNode;
        }

        /// <summary>
        /// Fügt alle Datenbankobjekte als Unterknoten an die Knotenliste an
        /// </summary>
        private void AddItems(TreeNodeCollection oParentColl, IEnumerable<ScDbObj> lstNewItems)
        {
            foreach (ScDbObj oItem in lstNewItems)
                AddItem(oParentColl, oItem);
        }

        /// <summary>
        /// Prüft, ob ein Eintrag mit dem Code in diesem Baum vorhanden ist
        /// Param: strCode
        /// Returns true oder false
        /// </summary>
        public bool Contains(string strCode)
        {
            // A null or empty code returns false without searching.
            return strCode != null && strCode != "" && Find(strCode) != null;
        }

        /// <summary>
        /// Finds an Item in this Tree
        /// Param: strCode
        /// Returns TreeNode or null
        /// </summary>
        private TreeNode Find(string strCode)
        {
            // Nodes.Find searches node keys, which hold the code, on every level. If codes repeat,
            // the first match wins.
            TreeNode[] nodes = strCode != null && strCode != "" ? Nodes.Find(strCode, true) : null;
            if (nodes != null && nodes.Length > 0)
                return nodes[0];
            else
                return null;
        }

        /// <summary>
        /// Lädt das Profil in den Baum und markiert die Kategorien.
        /// Die Referenz der Objects zeigt immer auf die Elemente
        /// die sich nicht im Baum befinden.
        /// </summary>
        public void LoadObjectProfile(ObjectProfile oProf = null)
        {
            // Snapshot of the queried objects. Building the tree empties _Objects, and this copy
            // is used afterwards to fill it again.
            ScDbObjs oOld = new ScDbObjs();

            // A null argument falls back to the active profile. If that is also null, the tree
            // stays empty and Objects is cleared.
            if (oProf == null)
                oProf = ObjectProfiles.ActiveProfile;

            _Profile = oProf;

            Nodes.Clear();

            if (oProf != null)
            {
                // Objekte aus Profil einlesen ...
                ObjectManager.Query(_Objects, oProf);
                oOld.AddRange(_Objects);

                // Objekte at Root holen ...
                ScDbObjs oAtRoot = _Objects.ItemsAtRoot;
                // Gesammelte Root-Objekte in Toplevel-Nodes einfügen ...
                AddItems(Nodes, oAtRoot);

                // Objects left over here have a parent code that was never reached from the root.
                // Each pass takes one whose parent is not among the remaining objects and adds it
                // as a top-level node with its descendants. Example: C has parent X, which is
                // missing, and D has parent C. C becomes a top-level node, with D below it.
                if (_Objects.Count > 0)
                {
                    // Root-Objekte und deren Child-Objekte werden aus dieser Liste entfernt
                    while (_Objects.Count > 0)
                        AddItem(Nodes, _Objects.Find(oObj => !_Objects.Exists(oParent => oParent.Code == oObj.Parent)));
                }
                #region Alte selektion übernehmen
                _Objects.CopyFrom(oOld);
                #endregion
            }
            else
                _Objects.Clear();
        }

        /// <summary>
        /// Sucht den Eintrag mit dem vorgegebenenen Code und selektiert diesen, ohne
        /// CodeChanged auszulösen.
        /// </summary>
        /// <param name="strCode">Code des gesuchten Eintrags</param>
        /// <returns>true, wenn der Eintrag gefunden wurde</returns>
        public bool SelectObject(string strCode)
        {
            TreeNode oFound = Find(strCode);
            if (oFound != null)
            {
                // The selection is reassigned only when it actually changes.
                if (!oFound.Equals(SelectedNode))
                    SelectedNode = oFound;

                return true;
            }
            else
                return false;
        }

        #region WinForm events

        /// <summary>
        /// Event nachdem der Benutzer einen Knoten geöffnet hat ...
        /// </summary>
        private void ScCodeTree_AfterExpand(object sender, TreeViewEventArgs e)
        {
            // Geschlossener Ordner (0) wird zu offenem Ordner (1)
            if (e.Node.ImageIndex == 0)
            {
                // SelectedImageIndex changes too, so the icon stays the same while selected. Only
                // folder images 0 and 1 swap; item icons are left alone.
                e.Node.ImageIndex = 1;
                e.Node.SelectedImageIndex = 1;
            }
        }

        /// <summary>
        /// Event nachdem der Benutzer einen Knoten geschlossen hat ...
        /// </summary>
        private void ScCodeTree_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            // Offener Ordner (1) wird zu geschlossenem Ordner (0)
            if (e.Node.ImageIndex == 1)
            {
                e.Node.ImageIndex = 0;
                e.Node.SelectedImageIndex = 0;
            }
        }
        #endregion
    }
}
