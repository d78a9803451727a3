using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using View = braraVia.AutoCAD.View;

/// <summary>
/// Displays transient markers with dynamic zoom update.
/// </summary>

namespace braraVia.AutoCAD
{
    /// <summary>
    /// Methods for "transient markers" - these are temporary graphics. Typically used in grip highlights and to highlight features.
    ///   
    ///   TransientMarkers.Remove(); // removes all markers
    ///   TransientMarkers.Remove(oDoc, nMarker); //removes a specific marker
    ///   
    ///   TransientMarkers.SetColor(); //sets colors, either of a single marker or a list of markers
    ///   TransientMarkers.SetAutoScale(); //toggles to autoscale of a marker group
    ///   TransientMarkers.Update(); // initiates autoscale of the markergroup
    /// </summary>
    public static partial class TransientMarkers
    {
        #region " properties "

        /// <summary>
        /// Document marker portal
        /// </summary>
        private static Hashtable DocumentMarkers
        {
            // Creates the table on first read. HasMarkers reads the backing field directly, so a
            // query never allocates the table.
            get
            {
                if (_DocumentMarkers == null)
                    _DocumentMarkers = new Hashtable();
                return _DocumentMarkers;
            }
        }


        /// <summary>
        /// Document closing handler
        /// </summary>
        /// <param name="oDoc">The document to be closed</param>
        private static void CloseDocument(Document oDoc)
        {
            // A null document is ignored. The entry is removed only when the document has one. Its
            // markers are removed and its close handler is detached first, so a later Current
            // access for the same document starts an empty collection.
            if (oDoc != null)
            {
                var markersCurrent = Get(oDoc);
                if (markersCurrent != null)
                {
                    markersCurrent.RemoveAll();
                    oDoc.BeginDocumentClose -= markersCurrent.CloseEvent;
                    DocumentMarkers.Remove(oDoc);
                }
                markersCurrent = null;
                oDoc = null;
            }
        }


        /// <summary>
        /// The current Document Markers
        /// </summary>
        private static TransientMarkerCollection Current
        {
            // On first access this creates and registers a collection for the current document, so
            // every Add path registers the document. A current document is required, because
            // Hashtable rejects a null key.
            get
            {
                // Get current document
                Document oDoc = Docs.CurrentDoc;

                // Check for exisiting markers
                if (HasMarkers(oDoc))

                    // Return the document collection
                    return (DocumentMarkers[oDoc] as TransientMarkerCollection);

                else
                {
                    // Initialize new document markers
                    TransientMarkerCollection markersCurrent = new TransientMarkerCollection(oDoc);

                    // Add new document markers to collection
                    DocumentMarkers.Add(oDoc, markersCurrent);

                    // Return the markers collection
                    return markersCurrent;
                }

            }
        }


        /// <summary>
        /// Gets the current Document Markers
        /// </summary>
        private static TransientMarkerCollection Get(Document oDoc)
        {
            // Returns null when the document has no entry. It never creates an entry; callers fall
            // back with ?. and ??.
            if (HasMarkers(oDoc))
                return (DocumentMarkers[oDoc] as TransientMarkerCollection);
            else
                return null;
        }


        /// <summary>
        /// Initialize the transient manager
        /// </summary>
        private static TransientManager _TransientManager = null;
        /// <summary>
        /// Called at the start of each public method, so the field holds the manager that is
        /// current at that call.
        /// </summary>
        private static void InitTransientManager()
        {
            _TransientManager = TransientManager.CurrentTransientManager;
        }


        /// <summary>
        /// Document markers portal
        /// </summary>
        private static Hashtable _DocumentMarkers = null;


        /// <summary>
        /// Document close event
        /// </summary>
        private static void _Document_BeginDocumentClose(object sender, DocumentBeginCloseEventArgs e)
        {
            // Only a Document sender is handled; any other sender is ignored.
            if (sender.GetType() == typeof(Document))
                CloseDocument(sender as Document);
        }


        /// <summary>
        /// Gets a list of ALL markers per document
        /// </summary>
        /// <param name="oDoc">The current document</param>
        /// <returns>All markers</returns>
        public static List<long> GetMarkers(Document oDoc)
        {
            // Returns an empty list, never null, when the document has no entry.
            return (from oMarker in Get(oDoc) ?? new List<TransientMarker>()
                    select oMarker.Id).ToList();
        }


        /// <summary>
        /// Gets a list of ALL markers per specified block definition
        /// </summary>
        /// <param name="nBlockDef">The block definition</param>
        /// <returns>All markers</returns>
        public static List<long> GetMarkers(ObjectId nBlockDef)
        {
            // The owning document is resolved from the block definition id. An unresolved document
            // or a block without markers gives an empty list.
            return (from oMarker in Get(Docs.Get(nBlockDef))?.GetMarkers(nBlockDef) ?? new List<TransientMarker>()
                    select oMarker.Id).ToList();
        }


        /// <summary>
        /// Gets a list of ALL markers per specified point
        /// </summary>
        /// <param name="ptAtPosition">The point location per marker</param>
        /// <returns>All markers</returns>
        public static List<long> GetMarkers(Document oDoc, Point3d ptAtPosition)
        {
            return (from oMarker in Get(oDoc)?.GetMarkers(ptAtPosition) ?? new List<TransientMarker>()
                    select oMarker.Id).ToList();
        }


        /// <summary>
        /// Gets a list of ALL markers per specified tag
        /// </summary>
        /// <param name="strTag">The tag per marker</param>
        /// <returns>All markers</returns>
        public static List<long> GetMarkers(Document oDoc, string strTag)
        {
            return (from oMarker in Get(oDoc)?.GetMarkers(strTag) ?? new List<TransientMarker>()
                    select oMarker.Id).ToList();
        }


        /// <summary>
        /// Checks if the document contains markers
        /// </summary>
        /// <param name="oDoc">The document</param>
        /// <returns>True if the document contains markers, false if not</returns>
        public static bool HasMarkers(Document oDoc)
        {
            // Reads the backing field so a check never creates the table. A null document counts
            // as having no markers.
            return (oDoc != null && _DocumentMarkers != null && _DocumentMarkers.Count > 0 && _DocumentMarkers.ContainsKey(oDoc));
        }


        /// <summary>
        /// Checkts if the block definition contains markers
        /// </summary>
        /// <param name="nBlockDef">The block definition</param>
        /// <returns>True if the block definition contains markers, false if not</returns>
        public static bool HasMarkers(ObjectId nBlockDef)
        {
            Document oDoc = Docs.Get(nBlockDef);
            // True only when the owning document has an entry and at least one of its markers uses
            // this block definition.
            return (HasMarkers(oDoc) && GetMarkers(nBlockDef).Count > 0);
        }

        #endregion

        #region "add methods"


        /// <summary>
        /// Adds block markers per document 
        /// </summary>
        /// <param name="ptPosition">The position per marker</param>
        /// <param name="nBlockDef">The block definition</param>
        /// <param name="nSize">The scale of the marker</param>
        /// <param name="nRotation">The rotation of the markers</param>
        /// <param name="nACIColor">The color per marker</param>
        /// <param name="doAutoScale">Update convert - true to update the markers against size, false to ignore</param>
        /// <param name="strTag">An identifying string per marker</param>
        public static long Add(Point3d ptPosition, ObjectId nBlockDef, double nSize, double nRotation, int nACIColor, bool doAutoScale, string strTag = "")
        {
            InitTransientManager();
            // The first marker added to the current document creates its collection. Returns the
            // new marker id.
            return (Current.Add(ptPosition, nBlockDef, nSize, nRotation, nACIColor, doAutoScale, strTag));
        }


        /// <summary>
        /// Adds block label markers per document 
        /// </summary>
        /// <param name="ptPosition">The position per marker</param>
        /// <param name="nBlockDef">The block definition</param>
        /// <param name="strText">The label per marker</param>
        /// <param name="doAutoScale">Update convert - true to update the markers against size, false to ignore</param>
        /// <param name="strTag">An identifying string per marker</param>
        public static long Add(Point3d ptPosition, ObjectId nBlockDef, string strText, double nSize, int nACIColor, bool doAutoScale, string strTag = "")
        {
            InitTransientManager();
            return (Current.Add(ptPosition, nBlockDef, strText, nSize, nACIColor, doAutoScale, strTag));
        }


        /// <summary>
        /// Adds center markers per document 
        /// </summary>
        /// <param name="ptPosition">The position per marker</param>
        /// <param name="ptBase">The base to connect the marker to</param>
        /// <param name="nBlockDef">The block definition</param>
        /// <param name="doAutoScale">Update convert - true to update the markers against size, false to ignore</param>
        /// <param name="strTag">An identifying string per marker</param>
        public static long Add(Point3d ptPosition, Point3d ptBase, ObjectId nBlockDef, double nSize, int nACIColor, bool doAutoScale, string strTag = "")
        {
            InitTransientManager();
            return (Current.Add(ptPosition, ptBase, nBlockDef, nSize, nACIColor, doAutoScale, strTag));
        }


        /// <summary>
        /// Adds block markers per document 
        /// </summary>
        /// <param name="lstPoints">The positions per marker</param>
        /// <param name="nBlockDef">The block definition</param>
        /// <param name="nSize">The scale of the marker</param>
        /// <param name="nRotation">The rotation of the markers</param>
        /// <param name="nACIColor">The color per marker</param>
        /// <param name="doAutoScale">Update convert - true to update the markers against size, false to ignore</param>
        /// <param name="strTag">An identifying string per marker</param>
        /// <param name="oViews">Administrator to choose viewports</param>
        public static List<long> Add(Point3dCollection lstPoints, ObjectId nBlockDef, double nSize, double nRotation, int nACIColor, bool doAutoScale, string strTag = "", IntegerCollection oViews = null)
        {
            InitTransientManager();
            List<long> lstReturn = new List<long>();

            // An empty point collection returns an empty list without touching Current, so no
            // document entry is created.
            if (lstPoints.Count > 0)
            {
                TransientMarkerCollection markersCurrent = Current;
                lstReturn = markersCurrent.Add(Points.AsList(lstPoints), nBlockDef, nSize, nRotation, nACIColor, doAutoScale, strTag, oViews);
            }

            return lstReturn;
        }

        #endregion

        #region "removal methods"

        /// <summary>
        /// Purges the documents markers collection
        /// </summary>
        /// <param name="oDoc">The document per markers</param>
        private static bool Purge(Document oDoc)
        {
            bool doReturn = false;

            // Returns true when the document had an entry, even though that entry is dropped
            // below.
            if (doReturn = HasMarkers(oDoc))
            {
                TransientMarkerCollection lstMarkers = Get(oDoc);
                lstMarkers.Purge();
                // The entry is dropped after purging; the check covers a purge that already
                // removed it. The next Current access then builds a fresh collection.
                if (HasMarkers(oDoc))
                    DocumentMarkers.Remove(oDoc);
            }

            return doReturn;
        }


        /// <summary>
        /// Removes ALL markers from ALL documents
        /// </summary>
        public static void Remove()
        {
            // Reading DocumentMarkers here creates the table if it does not exist yet.
            if (DocumentMarkers.Count > 0)
            {
                try
                {
                    InitTransientManager();

                    // The entries are copied first so the table can be cleared before the markers
                    // are disposed. The copies keep the collections reachable after the clear.
                    List<DictionaryEntry> lstEntries = new List<DictionaryEntry>();
                    foreach (DictionaryEntry oEntry in DocumentMarkers)
                        lstEntries.Add(oEntry);

                    DocumentMarkers.Clear();
                    for (int i = lstEntries.Count - 1; !(i < 0); i--)
                    {
                        var oEntry = lstEntries[i];
                        oEntry.Key = null;
                        var lstMarkers = (oEntry.Value as TransientMarkerCollection);
                        // Every marker is disposed before its collection is cleared.
                        if (lstMarkers.Count > 0)
                            lstMarkers.ForEach(oMarker => oMarker.Dispose());

                        lstMarkers.Clear();
                        lstMarkers = null;
                    }
                    lstEntries.Clear();
                }
                catch (System.Exception er)
                {
                    // Any exception during removal is caught here and not rethrown.
                    string strERS = er.Message;
                }
            }
        }


        /// <summary>
        /// Removes ALL markers from document
        /// </summary>
        /// <param name="oDoc">The document per markers</param>
        public static void Remove(Document oDoc)
        {
            // A document without an entry is left untouched. With an entry, its markers are
            // removed but the entry stays registered.
            if (HasMarkers(oDoc))
            {
                InitTransientManager();
                Get(oDoc).RemoveAll();
            }
        }


        /// <summary>
        /// Removes a specific marker from the document
        /// </summary>
        /// <param name="oDoc">The document per marker</param>
        /// <param name="nMarker">The marker id</param>
        public static void Remove(Document oDoc, long nMarker)
        {
            if (HasMarkers(oDoc))
            {
                InitTransientManager();
                Get(oDoc).Remove(nMarker, true);
            }
        }


        /// <summary>
        /// Remove all markers per tag in document
        /// </summary>
        /// <param name="oDoc">The document per markers</param>
        /// <param name="strTag">The tag per markers</param>
        public static void Remove(Document oDoc, string strTag)
        {
            if (HasMarkers(oDoc))
            {
                InitTransientManager();
                Get(oDoc).Remove(strTag, true);
            }
        }


        /// <summary>
        /// Remove all markers per position in document
        /// </summary>
        /// <param name="oDoc">The document per markers</param>
        /// <param name="ptAtPosition">The position per markers</param>
        public static void Remove(Document oDoc, Point3d ptAtPosition)
        {
            if (HasMarkers(oDoc))
            {
                InitTransientManager();
                Get(oDoc).Remove(ptAtPosition, true);
            }
        }


        /// <summary>
        /// Removes all markers in the document from the specific block definition
        /// </summary>
        /// <param name="nBlockDef">The block definintion</param>
        public static void Remove(ObjectId nBlockDef)
        {
            // The document is resolved from the block definition; nothing happens when it has no
            // entry.
            Document oDoc = Docs.Get(nBlockDef);
            if (HasMarkers(oDoc))
            {
                InitTransientManager();
                Get(oDoc).Remove(nBlockDef, true);
            }
        }


        /// <summary>
        /// Removes all markers per block definition and per position from the document collection
        /// </summary>
        /// <param name="nBlockDef">The block definition</param>
        /// <param name="ptAtPosition">The position to remove markers from</param>
        public static void Remove(ObjectId nBlockDef, Point3d ptAtPosition)
        {
            Document oDoc = Docs.Get(nBlockDef);
            if (HasMarkers(oDoc))
            {
                InitTransientManager();
                Get(oDoc).Remove(nBlockDef, ptAtPosition, true);
            }
        }


        /// <summary>
        /// Removes or hides a list of markers from document
        /// </summary>
        /// <param name="oDoc">The document per markers</param>
        public static void Remove(Document oDoc, IEnumerable<long> lstMarkers, bool doDispose)
        {
            if (HasMarkers(oDoc))
            {
                InitTransientManager();
                TransientMarkerCollection tmcMarkers = Get(oDoc);
                TransientMarker oMarker;
                // Ids not found in the collection are skipped. With doDispose true a marker is
                // disposed, then taken out of the collection. Otherwise it is only hidden and
                // stays in the collection.
                foreach (long nMarker in lstMarkers)
                {
                    oMarker = tmcMarkers[nMarker];
                    if (oMarker != null)
                    {
                        if (doDispose)
                        {
                            oMarker.Dispose();
                            tmcMarkers.Remove(oMarker);
                        }
                        else
                            oMarker.Hide();
                        oMarker = null;
                    }
                }
                // The collection is purged after the loop in both modes.
                tmcMarkers.Purge();
            }
        }

        #endregion

        #region "transient marker methods"

        /// <summary>
        /// Gets the initial status of autoscale per document 
        /// </summary>
        /// <param name="oDoc">The document to add the marker to</param>
        public static bool GetAutoScale(Document oDoc = null)
        {
            InitTransientManager();
            // A null document means the current document, here and in the setters below.
            if (oDoc == null) oDoc = Docs.CurrentDoc;

            // False both when autoscale is off and when the document has no markers yet.
            if (HasMarkers(oDoc))
                return Get(oDoc).AutoScale;
            else
                return false;
        }


        /// <summary>
        /// Sets the initial status of autoscale per document 
        /// </summary>
        /// <param name="oDoc">The document to add the marker to</param>
        public static void SetAutoScale(Document oDoc = null, bool doAutoScale = true)
        {
            InitTransientManager();
            if (oDoc == null) oDoc = Docs.CurrentDoc;

            // Without an existing entry the value is dropped, so setting autoscale before the
            // first marker in a document has no effect.
            if (HasMarkers(oDoc))
                Get(oDoc).AutoScale = doAutoScale;
        }


        /// <summary>
        /// Sets the ACI color of the marker
        /// </summary>
        /// <param name="oDoc">The document the marker resides in</param>
        /// <param name="nId">The specific marker id</param>
        /// <param name="nACI">The ACI color to set</param>
        public static bool SetColor(Document oDoc = null, long nId = 0, int nACI = 7)
        {
            // Returns false when the document has no entry or the id is not found. nId defaults to
            // 0.
            bool doReturn = false;

            InitTransientManager();
            if (oDoc == null) oDoc = Docs.CurrentDoc;

            if (HasMarkers(oDoc))
            {
                var oMarker = Get(oDoc)[nId];
                if (oMarker != null)
                {
                    oMarker.ColorIndex = nACI;
                    doReturn = true;
                }
            }

            return doReturn;
        }


        /// <summary>
        /// Sets the ACI color of the marker
        /// </summary>
        /// <param name="oDoc">The document the marker resides in</param>
        /// <param name="lstMarkers">A markers list of ids to set color</param>
        /// <param name="nACI">The ACI color to set</param>
        public static bool SetColor(Document oDoc = null, List<long> lstMarkers = null, int nACI = 7)
        {
            // Returns true only when every id was found; a missing id does not stop the others
            // from being colored. A null or empty list returns false without touching any
            // document.
            bool doReturn = true;

            if (lstMarkers != null && lstMarkers.Count > 0)
            {
                InitTransientManager();
                if (oDoc == null) oDoc = Docs.CurrentDoc;

                if (HasMarkers(oDoc))
                {
                    foreach (long nMarker in lstMarkers)
                    {
                        var oMarker = Get(oDoc)[nMarker];
                        if (oMarker != null)
                            oMarker.ColorIndex = nACI;
                        else
                            doReturn = false;
                    }
                }
                else
                    doReturn = false;
            }
            else
                doReturn = false;

            return doReturn;
        }


        /// <summary>
        /// Forces the markers to initialize and update position at current doc zoom
        /// </summary>
        /// <param name="oDoc">The document to add the marker to</param>
        public static void Update(Document oDoc = null)
        {
            InitTransientManager();

            // Initialize
            if (oDoc == null) oDoc = Docs.CurrentDoc;

            // Does nothing for a document without markers.
            if (HasMarkers(oDoc))
                Get(oDoc).UpdateBlocks();
        }

        #endregion

    }

}
