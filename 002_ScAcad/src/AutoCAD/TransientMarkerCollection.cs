using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;

using View = braraVia.AutoCAD.View;


namespace braraVia.AutoCAD
{
    public static partial class TransientMarkers
    {

        /// <summary>
        /// A marker collection 
        /// </summary>
        private class TransientMarkerCollection : List<TransientMarker>
        {

            /// <summary>
            /// The document
            /// </summary>
            private Document _Document;


            /// <summary>
            /// Document close event
            /// </summary>
            private DocumentBeginCloseEventHandler _CloseEvent = null;


            /// <summary>
            /// Flag to find if editor poll is active
            /// </summary>
            private bool _AutoScale = false;


            /// <summary>
            /// Display props for blocks
            /// </summary>
            private int _BlockColor = 1;
            /// <summary>
            /// An alpha of 255 draws the marker opaque.
            /// </summary>
            private Transparency _BlockTrans = new Transparency(255);
            private LineWeight _BlockLineWeight = LineWeight.LineWeight000;
            /// <summary>
            /// This is assigned in the constructor to the Continuous linetype of the document's
            /// database.
            /// </summary>
            private ObjectId _BlockLinetype;
            private double _BlockRotation = 0;
            private Scale3d _BlockScale = new Scale3d(1);


            /// <summary>
            /// Cache the last height
            /// </summary>
            private double _LastHeight;


            /// <summary>
            /// Initializes the event per AutoScale
            /// </summary>
            private void EventCreate()
            {
                // The release test here must match the one in EventRemove, so that the handlers
                // detached are the ones that were attached. Older releases listen to PointMonitor
                // and zoom commands; newer ones listen to ViewChanged and regen commands.
                if (AcadApp.AcadRel < 18.1)
                    EventCreateOld();
                else
                    EventCreateNew();
                // The flag is set only after subscribing. The AutoScale setter compares against
                // it, so repeated requests never attach the handlers twice.
                _AutoScale = true;
            }
            private void EventCreateOld()
            {
                Document.Editor.PointMonitor += UpdateBlocks_PointMonitor;
                Document.CommandEnded += UpdateBlocks_Command;
            }
            private void EventCreateNew()
            {
                Document.ViewChanged += UpdateBlocks_ViewChanged;
                Document.CommandEnded += UpdateBlocks_Regen;
            }


            /// <summary>
            /// Removes the event per AutoScale
            /// </summary>
            private void EventRemove()
            {
                if (AcadApp.AcadRel < 18.1)
                    EventRemoveOld();
                else
                    EventRemoveNew();
                _AutoScale = false;
            }
            private void EventRemoveOld()
            {
                Document.Editor.PointMonitor -= UpdateBlocks_PointMonitor;
                Document.CommandEnded -= UpdateBlocks_Command;
            }
            private void EventRemoveNew()
            {
                Document.ViewChanged -= UpdateBlocks_ViewChanged;
                Document.CommandEnded -= UpdateBlocks_Regen;
            }


            /// <summary>
            /// Default class override
            /// </summary>
            private TransientMarkerCollection() : base() { }


            /// <summary>
            /// Create a new collection
            /// </summary>
            /// <param name="oDoc">The document to add this collection to</param>
            public TransientMarkerCollection(Document oDoc) : base()
            {
                _AutoScale = false;
                _Document = oDoc;
                // The height is seeded from the current view, so the first update does nothing
                // until the height actually changes.
                _LastHeight = (oDoc.Editor.GetCurrentView()).Height;
                _BlockLinetype = SymbolUtilityServices.GetLinetypeContinuousId(oDoc.Database);

                // Add close event
                _CloseEvent = new DocumentBeginCloseEventHandler(TransientMarkers._Document_BeginDocumentClose);
                // The handler is kept in _CloseEvent so it can be detached later through
                // CloseEvent.
                oDoc.BeginDocumentClose += _CloseEvent;
            }


            /// <summary>
            /// Changes the AutoScale feature per document
            /// </summary>
            public bool AutoScale
            {
                get { return _AutoScale; }
                set
                {
                    // This acts only on a real change and only while a document is bound. Both the
                    // attach and detach paths go through Document.
                    if (value != _AutoScale && IsValid)
                    {
                        if (value == true)
                            EventCreate();
                        else
                            EventRemove();
                    }
                }
            }


            /// <summary>
            /// Exposes the close event
            /// </summary>
            public DocumentBeginCloseEventHandler CloseEvent { get { return _CloseEvent; } }


            /// <summary>
            /// Exposes the document
            /// </summary>
            public Document Document
            {
                get { return _Document; }
                // Setting null makes IsValid false, which turns the AutoScale setter into a no-op.
                set { _Document = value; }
            }


            /// <summary>
            /// Checks the document to see if the collection is valid
            /// </summary>
            public bool IsValid { get { return _Document != null; } }


            /// <summary>
            /// Checks autoscale flag
            /// </summary>
            /// <param name="doAutoScale">The option to update self</param>
            /// <returns>An autoscale flag</returns>
            private bool CheckAutoScale(bool doAutoScale)
            {
                // This only ever turns auto-scaling on. Once any add asks for it, the handlers
                // stay attached for every marker until Purge switches them off.
                if (doAutoScale == true & AutoScale == false)
                    AutoScale = true;
                // The return value reflects the collection's state, not the value that was
                // requested.
                return AutoScale;
            }


            /// <summary>
            /// Initializes a marker block default property values
            /// </summary>
            /// <param name="nScale">The block scale</param>
            /// <param name="nRot">The block rotation</param>
            /// <param name="nACIColor">The display color</param>
            /// <param name="doAutoScale">The autoupdate option</param>
            private void InitProperties(double nScale = 1, double nRot = 0, int nACIColor = 1, bool doAutoScale = false)
            {
                _BlockColor = nACIColor;
                _BlockRotation = nRot;

                // With auto-scale on, the stored block scale is derived through View.CurrentSize.
                // The private Add still receives the raw nSize.
                if (doAutoScale)
                    _BlockScale = new Scale3d(View.CurrentSize(nScale));
                else
                    _BlockScale = new Scale3d(nScale);
            }


            /// <summary>
            /// Set block property values
            /// </summary>
            /// <param name="oBlock">The raw block reference</param>
            private void SetProperties(BlockReference oBlock)
            {
                // These values come from the cached fields, so InitProperties must run before each
                // call. The fields keep whatever the last add set, so adds must not interleave.
                oBlock.ScaleFactors = _BlockScale;
                oBlock.Rotation = _BlockRotation;
                oBlock.ColorIndex = _BlockColor;
                oBlock.LineWeight = _BlockLineWeight;
                oBlock.LinetypeId = _BlockLinetype;
                oBlock.Transparency = _BlockTrans;
            }


            /// <summary>
            /// Set line property values
            /// </summary>
            /// <param name="oLine">The raw line</param>
            private void SetProperties(Line oLine)
            {
                oLine.ColorIndex = _BlockColor;
                oLine.LineWeight = _BlockLineWeight;
                oLine.LinetypeId = _BlockLinetype;
                oLine.Transparency = _BlockTrans;
            }


            /// <summary>
            /// Gets the current AutoCAD Viewport Numbers
            /// </summary>
            /// <param name="oViews">Value to be used as a default</param>
            /// <returns>A viewport number per viewport. Value will default to all if not specified.</returns>
            private IntegerCollection GetViews(IntegerCollection oViews)
            {
                // Null means all viewports. A non-null collection is returned unchanged, so
                // resolving it twice does no harm.
                if (oViews == null)
                    return View.GetViewportNumbers();
                else
                    return oViews;
            }


            /// <summary>
            /// Add a marker to the transient collection
            /// </summary>
            /// <param name="oBlock">A block to add to the list</param>
            /// <param name="nScale">The scale factor to apply to the transient marker</param>
            /// <param name="nRot">The rotation to apply to the transient marker</param>
            /// <param name="doAutoScale">A flag to determine if the transient should update with scale</param>
            /// <param name="sTag">A identifier to assign to the transient marker</param>
            /// <param name="oViews">A collection of viewport identifiers. Null applies the marker to all viewports.</param>
            private long Add(BlockReference oBlock, double nScale, double nRot, bool doAutoScale, string sTag, IntegerCollection oViews)
            {
                TransientMarker oMarker = new TransientMarker(oBlock, GetViews(oViews), nScale, nRot, doAutoScale, sTag);
                // The Id returned here is the key that the indexer and Remove(long) use later.
                this.Add(oMarker);
                return oMarker.Id;
            }


            /// <summary>
            /// Add a labelled marker to the transient collection
            /// </summary>
            /// <param name="oBlock">A block to add to the list</param>
            /// <param name="strText">The label of the transient marker</param>
            /// <param name="nScale">The scale factor to apply to the transient marker</param>
            /// <param name="doAutoScale">A flag to determine if the transient should update with scale</param>
            /// <param name="sTag">A identifier to assign to the transient marker</param>
            /// <param name="oViews">A collection of viewport identifiers. Null applies the marker to all viewports.</param>
            private long Add(BlockReference oBlock, string strText, double nScale, bool doAutoScale, string sTag, IntegerCollection oViews)
            {
                TransientMarker oMarker = new TransientMarker(oBlock, GetViews(oViews), nScale, 0, doAutoScale, sTag);
                // The label is set before the marker joins the collection.
                oMarker.SetText(strText);
                this.Add(oMarker);
                return oMarker.Id;
            }


            /// <summary>
            /// Add a marker with a base line to the transient collection
            /// </summary>
            /// <param name="oBlock">A block to add to the list</param>
            /// <param name="oLine">A line that extends from the block</param>
            /// <param name="nScale">The scale factor to apply to the transient marker</param>
            /// <param name="nRot">The rotation to apply to the transient marker</param>
            /// <param name="doAutoScale">A flag to determine if the transient should update with scale</param>
            /// <param name="sTag">A identifier to assign to the transient marker</param>
            /// <param name="oViews">A collection of viewport identifiers. Null applies the marker to all viewports.</param>
            private long Add(BlockReference oBlock, Line oLine, double nScale, double nRot, bool doAutoScale, string sTag, IntegerCollection oViews)
            {
                TransientMarker oMarker = new TransientMarker(oBlock, oLine, GetViews(oViews), nScale, nRot, doAutoScale, sTag);
                this.Add(oMarker);
                return oMarker.Id;
            }


            /// <summary>
            /// Add a marker to the transient collection
            /// </summary>
            /// <param name="ptPosition">the poition per marker</param>
            /// <param name="nBlockDef">A block definition per marker</param>
            /// <param name="nSize">size of the marker</param>
            /// <param name="nRotation">Rotation of the marker</param>
            /// <param name="nACIColor">The color per marker</param>
            /// <param name="doAutoScale">True to autoscale marker, false to ignore</param>
            /// <param name="strTag">A string to identify marker</param>
            /// <param name="oViews">The viewports per marker, null for all</param>
            public long Add(Point3d ptPosition, ObjectId nBlockDef, double nSize, double nRotation, int nACIColor, bool doAutoScale, string strTag = "", IntegerCollection oViews = null)
            {
                // Check autoscale
                CheckAutoScale(doAutoScale);

                oViews = GetViews(oViews);

                // Initialize
                InitProperties(nSize, nRotation, nACIColor, doAutoScale);
                // The reference is built only in memory and is not appended to any database here.
                BlockReference oBlock = new BlockReference(ptPosition, nBlockDef);
                SetProperties(oBlock);

                return Add(oBlock, nSize, nRotation, doAutoScale, strTag, oViews);
            }


            /// <summary>
            /// Add a labelled marker to the transient collection
            /// </summary>
            /// <param name="ptPosition">the poition per marker</param>
            /// <param name="nBlockDef">A block definition per marker</param>
            /// <param name="strText">The label per marker</param>
            /// <param name="nSize">size of the marker</param>
            /// <param name="nACIColor">The color per marker</param>
            /// <param name="doAutoScale">True to autoscale marker, false to ignore</param>
            /// <param name="strTag">A string to identify marker</param>
            /// <param name="oViews">The viewports per marker, null for all</param>
            public long Add(Point3d ptPosition, ObjectId nBlockDef, string strText, double nSize, int nACIColor, bool doAutoScale, string strTag = "", IntegerCollection oViews = null)
            {
                // Check autoscale
                CheckAutoScale(doAutoScale);

                oViews = GetViews(oViews);

                // Initialize
                InitProperties(nSize, 0, nACIColor, doAutoScale);
                BlockReference oBlock = new BlockReference(ptPosition, nBlockDef);
                SetProperties(oBlock);

                return Add(oBlock, strText, nSize, doAutoScale, strTag, oViews);
            }


            /// <summary>
            /// Add a marker to the transient collection
            /// </summary>
            /// <param name="ptPosition">the poition per marker</param>
            /// <param name="ptBase">A marker base per marker</param>
            /// <param name="nBlockDef">A block definition per marker</param>
            /// <param name="nSize">size of the marker</param>
            /// <param name="nACIColor">The color per marker</param>
            /// <param name="doAutoScale">True to autoscale marker, false to ignore</param>
            /// <param name="strTag">A string to identify marker</param>
            /// <param name="oViews">The viewports per marker, null for all</param>
            public long Add(Point3d ptPosition, Point3d ptBase, ObjectId nBlockDef, double nSize, int nACIColor, bool doAutoScale, string strTag = "", IntegerCollection oViews = null)
            {
                // Check autoscale
                CheckAutoScale(doAutoScale);

                oViews = GetViews(oViews);

                // Initialize
                double nRotation = Angle.Get(ptBase, ptPosition);
                // The block rotation follows the angle Angle.Get gives from ptBase to ptPosition,
                // so the block lines up with the base line.
                InitProperties(nSize, nRotation, nACIColor, doAutoScale);
                BlockReference oBlock = new BlockReference(ptPosition, nBlockDef);
                SetProperties(oBlock);

                // The line runs from the base point to the marker position and shares the block's
                // display properties.
                Line oLine = new Line(ptBase, ptPosition);
                SetProperties(oLine);

                return Add(oBlock, oLine, nSize, nRotation, doAutoScale, strTag, oViews);
            }


            /// <summary>
            /// Adds a list of markers to the transient collection
            /// </summary>
            /// <param name="lstPoints">A list of points per marker</param>
            /// <param name="nBlockDef">A block definition per marker</param>
            /// <param name="nSize">size of the marker</param>
            /// <param name="nRotation">Rotation of the marker</param>
            /// <param name="nACIColor">The color per marker</param>
            /// <param name="doAutoScale">True to autoscale marker, false to ignore</param>
            /// <param name="strTag">A string to identify marker</param>
            /// <param name="oViews">The viewports per marker, null for all</param>
            public List<long> Add(List<Point3d> lstPoints, ObjectId nBlockDef, double nSize, double nRotation, int nACIColor, bool doAutoScale, string strTag = "", IntegerCollection oViews = null)
            {
                // Check autoscale
                CheckAutoScale(doAutoScale);

                // Initialize
                oViews = GetViews(oViews);
                // Properties are set once, so every point in the list gets the same scale,
                // rotation and color.
                InitProperties(nSize, nRotation, nACIColor, doAutoScale);

                List<long> lstReturn = new List<long>();
                // An empty list returns an empty list. Auto-scaling may still have been switched
                // on above.
                foreach (Point3d oPoint in lstPoints)
                {
                    BlockReference oBlock = new BlockReference(oPoint, nBlockDef);
                    SetProperties(oBlock);
                    // Each point gets its own BlockReference, but all of them share the settings
                    // from InitProperties.
                    lstReturn.Add(Add(oBlock, nSize, nRotation, doAutoScale, strTag, oViews));
                }

                return lstReturn;
            }

            #region "list queries"

            /// <summary>
            /// Gets a marker by Id
            /// </summary>
            /// <param name="nMarker">The Marker Id</param>
            /// <returns>The TransientMarker object</returns>
            public TransientMarker this[long nMarker]
            {
                // This returns null when no marker has the id; the first match wins.
                get { return (from oMarker in this where oMarker.Id == nMarker select oMarker).FirstOrDefault(); }
            }


            /// <summary>
            /// Gets a marker by Block
            /// </summary>
            /// <param name="oBlock">The Block object</param>
            /// <returns>The TransientMarker object</returns>
            public TransientMarker this[BlockReference oBlock]
            {
                // Markers without a block are skipped before Equals is called on their
                // BlockReference.
                get { return (from oMarker in this where oMarker.HasBlock && oMarker.BlockReference.Equals(oBlock) select oMarker).FirstOrDefault(); }
            }


            /// <summary>
            /// Gets markers by string tag
            /// </summary>
            /// <param name="strTag">The tag object</param>
            /// <returns>The TransientMarker objects</returns>
            public List<TransientMarker> GetMarkers(string strTag)
            {
                // This is exact string equality, so the default empty tag matches every untagged
                // marker.
                return (from oMarker in this where oMarker.Tag == strTag select oMarker).ToList();
            }


            /// <summary>
            /// Gets markers by Point
            /// </summary>
            /// <param name="ptPoint">The Point object</param>
            /// <returns>The TransientMarker objects</returns>
            public List<TransientMarker> GetMarkers(Point3d ptPoint)
            {
                // IsEqualTo compares positions within the global geometric tolerance.
                return (from oMarker in this where oMarker.Position.IsEqualTo(ptPoint) select oMarker).ToList();
            }


            /// <summary>
            /// Gets markers by Block definition
            /// </summary>
            /// <param name="nBlockDef">The BlockDef object</param>
            /// <returns>The TransientMarker objects</returns>
            public List<TransientMarker> GetMarkers(ObjectId nBlockDef)
            {
                return (from oMarker in this where oMarker.BlockDefinition == nBlockDef select oMarker).ToList();
            }


            /// <summary>
            /// Gets markers by Block definition and Point
            /// </summary>
            /// <param name="nBlockDef">The BlockDef object</param>
            /// <param name="ptPoint">The Point object</param>
            /// <returns>The TransientMarker objects</returns>
            public List<TransientMarker> GetMarkers(ObjectId nBlockDef, Point3d ptPoint)
            {
                return (from oMarker in this where oMarker.BlockDefinition == nBlockDef && oMarker.Position.IsEqualTo(ptPoint) select oMarker).ToList();
            }

            #endregion

            #region "removeal methods"

            /// <summary>
            /// Removes disposed markers
            /// </summary>
            public bool Purge()
            {
                bool doReturn = false;

                // FindAll returns a separate list, so the loop does not enumerate the collection
                // it removes from.
                if (this.Count(oMarker => !oMarker.HasBlock) > 0)
                {
                    // Get all disposed items
                    foreach (var oMarker in FindAll(oMarker => !oMarker.HasBlock))
                        Remove(oMarker);
                }

                // Teardown runs once the collection is empty and still bound to a document.
                // AutoScale is switched off before _Document is cleared, because the AutoScale
                // setter does nothing once IsValid is false, which would leave the view handlers
                // attached. After this, IsValid is false and later calls return false.
                if (doReturn = (Count == 0 && IsValid))
                {
                    AutoScale = false;
                    if (TransientMarkers.HasMarkers(_Document))
                        TransientMarkers.DocumentMarkers.Remove(_Document);
                    Clear();
                    _Document = null;
                }

                return doReturn;
            }


            /// <summary>
            /// Removes a marker
            /// </summary>
            /// <param name="oMarker">A marker, if any</param>
            /// <param name="doDispose">A flag to determine if marker frame should be disposed</param>
            public void Remove(TransientMarker oMarker, bool doDispose)
            {
                if (oMarker == null) return;

                // Hiding leaves the marker in the collection. Purge drops only markers whose
                // HasBlock is false.
                if (doDispose)
                    oMarker.Dispose();
                else
                    oMarker.Hide();
            }


            /// <summary>
            /// Removes a marker by block
            /// </summary>
            /// <param name="oBlock">A block object, if any</param>
            /// <param name="doDispose">A flag to determine if marker frame should be disposed</param> 
            public void Remove(BlockReference oBlock, bool doDispose = false)
            {
                Remove(this[oBlock], doDispose);
                // Purge may empty the collection and detach it from its document.
                Purge();
            }


            /// <summary>
            /// Removes a marker by id
            /// </summary>
            /// <param name="nMarker">A marker id, if any</param>
            /// <param name="doDispose">A flag to determine if marker frame should be disposed</param> 
            public void Remove(long nMarker, bool doDispose = false)
            {
                Remove(this[nMarker], doDispose);
                Purge();
            }


            /// <summary>
            /// Removes a list of markers
            /// </summary>
            /// <param name="lstMarkers">A list of marker objects, if any</param>
            /// <param name="doDispose">A flag to determine if marker frame should be disposed</param> 
            public void Remove(List<TransientMarker> lstMarkers, bool doDispose = false)
            {
                // A null or empty list returns without calling Purge.
                if (lstMarkers == null || lstMarkers.Count == 0) return;
                // The hide path never calls Purge, so hidden markers stay listed.
                if (!doDispose)
                    lstMarkers.ForEach(oMarker => oMarker.Hide());
                else
                {
                    foreach (var oMarker in lstMarkers)
                    {
                        oMarker.Dispose();
                        // The list comes from a GetMarkers query, so removing items from this
                        // collection does not disturb the loop.
                        Remove(oMarker);
                    }
                    Purge();
                }
            }


            /// <summary>
            /// Removes markers by tag
            /// </summary>
            /// <param name="strTag">A marker tag, if any</param>
            /// <param name="doDispose">A flag to determine if marker frame should be disposed</param>
            public void Remove(string strTag, bool doDispose = false)
            {
                Remove(GetMarkers(strTag), doDispose);
            }


            /// <summary>
            /// Removes all markers by definition
            /// </summary>
            /// <param name="nBlockDef">A block definition, if any</param> 
            /// <param name="doDispose">A flag to determine if marker frame should be disposed</param> 
            public void Remove(ObjectId nBlockDef, bool doDispose = false)
            {
                Remove(GetMarkers(nBlockDef), doDispose);
            }


            /// <summary>
            /// Removes all markers by point
            /// </summary>
            /// <param name="ptPoint">A point to search markers for, if any</param>
            /// <param name="doDispose">A flag to determine if markers should be disposed</param>
            public void Remove(Point3d ptPoint, bool doDispose = false)
            {
                Remove(GetMarkers(ptPoint), doDispose);
            }


            /// <summary>
            /// Removes all markers by point and block def
            /// </summary>
            /// <param name="nBlockDef">A block definition</param> 
            /// <param name="ptPoint">A point to search markers for, if any</param>
            /// <param name="doDispose">A flag to determine if markers should be disposed</param>
            public void Remove(ObjectId nBlockDef, Point3d ptPoint, bool doDispose = false)
            {
                Remove(GetMarkers(nBlockDef, ptPoint), doDispose);
            }


            /// <summary>
            /// Removes all markers
            /// </summary>
            public void RemoveAll()
            {
                // ToList takes a snapshot, because the loop body removes items from this
                // collection.
                foreach (var oMarker in this.ToList())
                {
                    oMarker.Dispose();
                    Remove(oMarker);
                }
                // With every marker gone, Purge tears the collection down and clears its document.
                Purge();
            }

            #endregion

            #region "transient methods"


            /// <summary>
            /// Updates block graphics against block reference 
            /// </summary>
            public void UpdateBlocks()
            {
                // Get the current view
                ViewTableRecord oCurrView = _Document.Editor.GetCurrentView();
                // This runs only when the view height differs from the cached one. InitForceUpdate
                // sets the cache to 0 so the next call always refreshes.
                if (oCurrView.Height != _LastHeight)
                {
                    TransientMarkers.InitTransientManager();
                    double nHeight = oCurrView.Height;
                    double nViewTwist = oCurrView.ViewTwist;

                    foreach (var oMarker in this)
                    {
                        if (oMarker.HasBlock)
                        {
                            if (oMarker.AutoScale)
                                oMarker.ScaleFactor = nHeight / oMarker.ScaleFactor;
                            if (!oMarker.HasLine)
                                oMarker.Rotation -= nViewTwist;
                            oMarker.Refresh();
                        }
                    }
                    // The height is cached after the refresh, so later events at the same height
                    // are skipped.
                    _LastHeight = nHeight;
                }
            }


            /// <summary>
            /// A update detection section
            /// </summary>
            private void UpdateBlocks_PointMonitor(object sender, PointMonitorEventArgs e)
            {
                // PointMonitor fires on cursor movement, so this runs often. The height check
                // keeps most of these calls from refreshing anything.
                UpdateBlocks();
            }
            private void UpdateBlocks_Command(object sender, CommandEventArgs e)
            {
                // Only commands that Lisp.IsZoomCmd accepts trigger a refresh. The cache is reset
                // first so the refresh happens even when the height matches.
                if (Lisp.IsZoomCmd(e.GlobalCommandName) == true)
                {
                    InitForceUpdate();
                    UpdateBlocks();
                }
            }
            private void UpdateBlocks_Regen(object sender, CommandEventArgs e)
            {
                if (Lisp.IsRegenCmd(e.GlobalCommandName) == true)
                {
                    InitForceUpdate();
                    UpdateBlocks();
                }
            }
            private void UpdateBlocks_ViewChanged(object sender, System.EventArgs e)
            {
                UpdateBlocks();
            }


            /// <summary>
            /// Forces an update for blocks
            /// </summary>
            public void InitForceUpdate()
            {
                // Zero never equals a nonzero current view height, so the next UpdateBlocks always
                // refreshes.
                _LastHeight = 0;
            }


            #endregion

        }

    }

}
