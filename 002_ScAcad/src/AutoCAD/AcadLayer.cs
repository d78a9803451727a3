/*
 * Helpers for AutoCAD layers and for a status bar message. Init and UnLock take an optional
 * transaction. When none is given they use the top transaction of the current transaction manager,
 * or else open a new one, commit it and dispose it, so they work both inside and outside an
 * existing transaction. Moving an entity to another layer first unlocks its current layer through
 * UnLock and locks it again afterwards. The Init overloads that take a name or id make sure the
 * layer exists, thaw it, unlock it, turn it on and make it current; Manager shows the classic
 * layer dialog and reports the layer that was picked. StatusText keeps one shared pane on the
 * application status bar, which is created, updated or removed as the message changes.
 */
using System;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using AcadException = Autodesk.AutoCAD.Runtime.Exception;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;

namespace braraVia.AutoCAD
{
    #region LayerClass
    /// <summary>
    /// This class is used for checking and adding the required layer to the AutoCAD database.
    /// </summary>
    public static class Layer
    {
        /// <summary>
        /// Without strLayer, returns the entity's layer name. With strLayer, moves the entity to
        /// that layer and returns strLayer on success or null if the move failed. Always runs in a
        /// new transaction that it commits.
        /// </summary>
        public static string DrawnOnLayer(ObjectId oObj, string strLayer=null)
        {
            string strOrigLayer = null;
            using (Transaction _tr = Docs.NewTransaction)
            {
                Entity oEnt = _tr.GetObject(oObj, OpenMode.ForRead, false) as Entity;
                // For example, moving an entity from layer A to "B" returns "B", while a failed
                // move leaves the result null.
                if (strLayer != null) { if (Layer.DrawnOnLayer(_tr, oEnt, strLayer)) strOrigLayer = strLayer; }
                else strOrigLayer = oEnt.Layer;
                oEnt.Dispose();
                _tr.Commit();
                _tr.Dispose();
            }
            return strOrigLayer;
        }

        /// <summary>
        /// Returns true at once when the entity is already on strLayer, compared ignoring case,
        /// without opening it for write.
        /// </summary>
        public static bool DrawnOnLayer(Transaction _tr, Entity oEnt, string strLayer)
        {
            if (oEnt.Layer.ToUpper() != strLayer.ToUpper())
            {
                ObjectId oLayerId = oEnt.LayerId;
                bool isOK = false;
                // An entity on a locked layer cannot be opened for write, so its current layer is
                // unlocked first. The flag records whether it was locked, so the finally block can
                // lock it again.
                bool isUnLockedLayer = UnLock(oLayerId, _tr);
                bool isReadOnly = !oEnt.IsWriteEnabled;
                try
                {
                    // Only an entity opened for read is upgraded; the finally block downgrades it
                    // again, so the caller gets it back in the mode it passed in.
                    if (isReadOnly) oEnt.UpgradeOpen();
                    oEnt.Layer = strLayer;
                    // Any exception from the upgrade or the layer assignment is caught below and
                    // leaves isOK false.
                    isOK = true;
                }
                catch (System.Exception x) { string msg = x.Message; }
                finally
                {
                    if (isReadOnly && oEnt.IsWriteEnabled) oEnt.DowngradeOpen();
                    // Locks the original layer again, through the same transaction, only if UnLock
                    // had unlocked it.
                    if (isUnLockedLayer) { LayerTableRecord rec = _tr.GetObject(oLayerId, OpenMode.ForWrite) as LayerTableRecord; rec.IsLocked = true; rec.Dispose(); }
                }
                return isOK;
            }
            else return true;
        }

        /// <summary>
        /// Makes the current layer usable by thawing it, unlocking it and turning it on. Uses the
        /// given transaction, else the top transaction, else a new one that it commits.
        /// </summary>
        public static void Init(Transaction oTrans=null)
        {
            if (oTrans != null)
            { 
                LayerTableRecord record = oTrans.GetObject(Docs.CurrentDb.Clayer, OpenMode.ForWrite) as LayerTableRecord;
                if (record.IsFrozen) record.IsFrozen = false;
                if (record.IsLocked) record.IsLocked = false;
                if (record.IsOff) record.IsOff = false;
            }
            else if (Docs.CurrentTM.TopTransaction != null) Init(Docs.CurrentTM.TopTransaction);
            else { using (Transaction _tr = Docs.NewTransaction) { Init(_tr); _tr.Commit(); _tr.Dispose(); } }
        }

        /// <summary>
        /// Makes sure a layer named sLayer exists and is current, and returns its id.
        /// </summary>
        public static ObjectId Init(string sLayer, Transaction oTrans=null)
        {
            ObjectId retId = ObjectId.Null;
            if (oTrans != null)
            {
                LayerTable oTable = oTrans.GetObject(Docs.CurrentDb.LayerTableId, OpenMode.ForWrite) as LayerTable;
                // An existing layer goes through Init(ObjectId), which thaws it, unlocks it, turns
                // it on and makes it current; retId is assigned inside the argument.
                if (oTable.Has(sLayer)) Init(retId = oTable[sLayer], oTrans);
                else
                {
                    // The new record is added to the table, registered with the transaction so it
                    // is kept on commit, and then made current.
                    LayerTableRecord oRec = new LayerTableRecord(); oRec.Name = sLayer;
                    if (oRec.IsFrozen) oRec.IsFrozen = false;
                    if (oRec.IsLocked) oRec.IsLocked = false;
                    if (oRec.IsOff) oRec.IsOff = false;
                    retId = oTable.Add(oRec);
                    oTrans.AddNewlyCreatedDBObject(oRec, true);
                    if (oRec.Database.Clayer != retId) oRec.Database.Clayer = retId;
                }
            }
            else if (Docs.CurrentTM.TopTransaction != null)
                retId = Init(sLayer, Docs.CurrentTM.TopTransaction);
            else
            {
                using (Transaction _tr = Docs.NewTransaction)
                { retId = Init(sLayer, _tr); _tr.Commit(); _tr.Dispose(); }
            }
            return retId;
        }
        /// <summary>
        /// Thaws, unlocks and turns on the layer with id nLayer and makes it the database's current
        /// layer. Picks the transaction in the same way as the other overloads.
        /// </summary>
        public static void Init(ObjectId nLayer, Transaction oTrans=null)
        {
            if (oTrans != null)
            {
                LayerTableRecord record = oTrans.GetObject(nLayer, OpenMode.ForWrite) as LayerTableRecord;
                if (record.IsFrozen) record.IsFrozen = false;
                if (record.IsLocked) record.IsLocked = false;
                if (record.IsOff) record.IsOff = false;
                if (record.Database.Clayer != nLayer) record.Database.Clayer = nLayer;
            }
            else if (Docs.CurrentTM.TopTransaction != null) Init(nLayer, Docs.CurrentTM.TopTransaction);
            else
            {
                using (Transaction _tr = Docs.NewTransaction)
                { Init(nLayer, _tr); _tr.Commit(); _tr.Dispose(); }
            }
        }

        /// <summary>
        /// Collects the ids of all layers in _db except dependent ones, such as layers that come
        /// from external references. Each record is opened for read only to test that flag.
        /// </summary>
        public static ObjectIdCollection ListOf(Database _db, Transaction _tr)
        {
            ObjectIdCollection oLayers = new ObjectIdCollection();
            LayerTable oLayerTable = _tr.GetObject(_db.LayerTableId, OpenMode.ForRead, false) as LayerTable;
            foreach (ObjectId oLayerId in oLayerTable)
            {
                LayerTableRecord oLayerRecord = _tr.GetObject(oLayerId, OpenMode.ForRead, false) as LayerTableRecord;
                if (!oLayerRecord.IsDependent) oLayers.Add(oLayerId);
                oLayerRecord.Dispose();
            }
            return oLayers;
        }

        public static string Manager(string strSelected=null, bool doKeepActive=false)
        {
            string sLayerName = null;
            try
            { 
                // The current layer is saved first, so it can be restored after the dialog, which
                // may change CLAYER.
                ObjectId currentLayerId = Docs.CurrentDb.Clayer;
                // strSelected is made current beforehand, so the dialog opens with it as the
                // current layer.
                if(strSelected!=null) SysVar.Set("CLAYER", strSelected);
                int nLayerDlgMode = 0;
                object oLayerDlgMode = SysVar.Get("LAYERDLGMODE");
                if (oLayerDlgMode != null)
                {
                    // LAYERDLGMODE is forced to 0 for the command and restored afterwards; a null
                    // from SysVar.Get skips both steps.
                    nLayerDlgMode = System.Convert.ToInt32(oLayerDlgMode);
                    if (nLayerDlgMode != 0) SysVar.Set("LAYERDLGMODE", 0);
                }
                Lisp.StartCmd("_CLASSICLAYER", true);
                if (oLayerDlgMode != null && nLayerDlgMode != 0) SysVar.Set("LAYERDLGMODE", nLayerDlgMode);
                // A DIASTAT of 1 means the dialog was closed with OK. Only then is the layer that
                // is current at that moment returned; otherwise the result stays null.
                if ((short)SysVar.Get("DIASTAT") == 1) sLayerName = SysVar.Get("CLAYER").ToString();
                // Unless doKeepActive is set, the saved layer becomes current again, provided it
                // was not erased in the meantime. For example, picking "Walls" with doKeepActive
                // false returns "Walls" but leaves the earlier layer current.
                if (!doKeepActive && !Objects.Erased(currentLayerId)) Docs.CurrentDb.Clayer = currentLayerId;
            }
            catch (AcadException x) { string msg = x.Message; }
            // An AutoCAD exception anywhere above yields null.
            return sLayerName;
        }
        /// <summary>
        /// Unlocks the layer if it is locked and returns true only in that case, so callers know to
        /// lock it again. A layer that is not locked returns false and stays unchanged, and its
        /// record is upgraded to write only when a change is needed.
        /// </summary>
        public static bool UnLock(ObjectId LayerId, Transaction _tr=null)
        {
            bool isUnLock = false;
            if (_tr != null)
            {
                LayerTableRecord oLayerTableRecord = _tr.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;
                isUnLock = oLayerTableRecord.IsLocked;
                if (isUnLock)
                {
                    oLayerTableRecord.UpgradeOpen();
                    oLayerTableRecord.IsLocked = false;
                }
                oLayerTableRecord.Dispose();
            }
            else if (Docs.CurrentTM.TopTransaction != null) isUnLock = UnLock(LayerId, Docs.CurrentTM.TopTransaction);
            else
            {
                using (Transaction _tr1 = Docs.NewTransaction)
                { 
                    isUnLock = UnLock(LayerId, _tr1); 
                    _tr1.Commit(); 
                    _tr1.Dispose(); 
                }
            }
            return isUnLock;
        }
    }
    #endregion

    #region AppStatusBarClass
    public static class AppStatusBar
    {
        public class StatusText
        {
            /// <summary>
            /// The single pane shared by all Show calls; null means no pane is on the status bar.
            /// </summary>
            static Autodesk.AutoCAD.Windows.Pane TextItem = null;

            /// <summary>
            /// Null or empty text clears the pane's text, hides it, removes it from the status bar
            /// and resets the field. Any other text updates the existing pane, or creates a new one
            /// and inserts it first in the pane collection.
            /// </summary>
            public static void Show(string strMessage = "")
            {
                if (strMessage == "" || strMessage == null)
                {
                    if (TextItem != null)
                    {
                        TextItem.Text = "";
                        TextItem.Visible = false;
                        Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Update();
                        Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Panes.Remove(TextItem);
                        TextItem = null;
                        Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Update();
                    }
                }
                else
                {
                    if (TextItem == null)
                    {
                        TextItem = new Autodesk.AutoCAD.Windows.Pane();
                        TextItem.Enabled = true;
                        TextItem.Visible = true;
                        TextItem.Style = Autodesk.AutoCAD.Windows.PaneStyles.Normal;
                        TextItem.Text = strMessage;
                        TextItem.ToolTipText = "";
                        Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Panes.Insert(0, TextItem);
                    }
                    else
                    {
                        TextItem.Text = strMessage;
                        Autodesk.AutoCAD.ApplicationServices.Application.StatusBar.Update();
                    }
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Kinds of geometry a polyline segment can be taken from, each commented with its hexadecimal
    /// value.
    /// </summary>
    public enum PlineSegmentSourceType
    {

        None = 0, // 0x00000000
        FromPointList = 1, // 0x00000001
        FromPolyline = 2, // 0x00000002
        From2dPolyline = 4, // 0x00000004
        From3dPolyline = 8, // 0x00000008
        FromCircle = 16, // 0x00000010
        FromArc = 32, // 0x00000020
        FromLine = 48, // 0x00000030
        FromEllipse = 64, // 0x00000040
        FromSpline = 128, // 0x00000080
    }
}
