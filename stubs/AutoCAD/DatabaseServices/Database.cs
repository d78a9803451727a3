// Stand-in for AutoCAD (not Autodesk code): the in-memory drawing database with its tables and dictionaries, and transactions over it.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database : DisposableWrapper
    {
        private readonly Dictionary<long, ObjectId> _Handles = new Dictionary<long, ObjectId>();
        private long _NextHandle = 1;
        private ObjectId _Clayer;
        internal readonly List<Transaction> _Stack = new List<Transaction>();
        // objects opened for write; they are closed when the outermost transaction ends
        internal readonly List<DBObject> _OpenForWrite = new List<DBObject>();
        // a new drawing always holds the default tables, dictionaries and layouts
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            // Both arguments are ignored and the defaults are always built, though in AutoCAD
            // passing false for buildDefaultDrawing gives an empty database to read a file into.
            // Only the block, layer, linetype and registered application tables are made here,
            // while a new AutoCAD drawing also holds text style, dimension style, view, UCS and
            // viewport tables.
            TransactionManager = new TransactionManager(this);
            NamedObjectsDictionaryId = Add(new DBDictionary(), ObjectId.Null);
            BlockTableId = Add(new BlockTable(), ObjectId.Null);
            LayerTableId = Add(new LayerTable(), ObjectId.Null);
            LinetypeTableId = Add(new LinetypeTable(), ObjectId.Null);
            RegAppTableId = Add(new RegAppTable(), ObjectId.Null);
            _Clayer = LayerZero = Table(LayerTableId).Add(new LayerTableRecord { Name = "0" });
            foreach (string strName in new[] { "ByBlock", "ByLayer", "Continuous" }) Table(LinetypeTableId).Add(new LinetypeTableRecord { Name = strName });
            Table(RegAppTableId).Add(new RegAppTableRecord { Name = "ACAD" });
            var oNod = (DBDictionary)NamedObjectsDictionaryId.Obj;
            var oLayouts = new DBDictionary();
            oNod.SetAt("ACAD_LAYOUT", oLayouts);
            foreach (string strSpace in new[] { BlockTableRecord.ModelSpace, BlockTableRecord.PaperSpace })
            {
                var oBlock = new BlockTableRecord { Name = strSpace };
                var oLayout = new Layout { LayoutName = strSpace == BlockTableRecord.ModelSpace ? "Model" : "Layout1" };
                Table(BlockTableId).Add(oBlock);
                oBlock.LayoutId = oLayouts.SetAt(oLayout.LayoutName, oLayout);
            }
            // the paper space layout's overall viewport
            ((BlockTableRecord)Table(BlockTableId)[BlockTableRecord.PaperSpace].Obj).AppendEntity(new Viewport());
            var oStyles = new DBDictionary();
            VisualStyleDictionaryId = oNod.SetAt("ACAD_VISUALSTYLE", oStyles);
            foreach (ReservedStringEnumType nType in Enum.GetValues(typeof(ReservedStringEnumType))) oStyles.SetAt(Utilities.GetReservedString(nType, false), new DBVisualStyle());
            foreach (string strName in new[] { "Basic", "Flat", "Gouraud", "Thicken" }) oStyles.SetAt(strName, new DBVisualStyle { InternalUseOnly = true });
        }
        private static SymbolTable Table(ObjectId id) => (SymbolTable)id.Obj;
        public TransactionManager TransactionManager { get; }
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId LinetypeTableId { get; }
        public ObjectId RegAppTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId VisualStyleDictionaryId { get; }
        public ObjectId LayerZero { get; }
        public ObjectId Clayer
        {
            get => _Clayer;
            set
            {
                if (!(value.Obj is LayerTableRecord) || value.Database != this || value.IsErased) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                _Clayer = value;
            }
        }
        public bool TileMode { get; set; } = true;
        // the number of the layout's active viewport (system variable CVPORT): 1 is the paper space viewport itself
        internal short _Cvport = 1;
        // the viewports of the current layout; the paper space viewport (number 1) only when asked for
        public ObjectIdCollection GetViewports(bool bGetPaperspaceVports)
        {
            var oBlock = (BlockTableRecord)Table(BlockTableId)[BlockTableRecord.PaperSpace].Obj;
            return new ObjectIdCollection(oBlock.Entities.Where(id => id.Obj is Viewport && (bGetPaperspaceVports || ((Viewport)id.Obj).Number > 1)).ToArray());
        }
        public bool TryGetObjectId(Handle handle, out ObjectId id) => _Handles.TryGetValue(handle.Value, out id);
        // makes an object resident in this database: id, handle, owner
        internal ObjectId Add(DBObject obj, ObjectId ownerId)
        {
            if (obj.Database != null) throw new Runtime.Exception(ErrorStatus.AlreadyInDb);
            ObjectId id;
            lock (ObjectId._All)
            {
                ObjectId._All.Add(obj);
                id = new ObjectId(ObjectId._All.Count);
            }
            obj._Database = this;
            obj._Id = id;
            obj._Handle = new Handle(_NextHandle++);
            obj._OwnerId = ownerId;
            _Handles[obj._Handle.Value] = id;
            obj.OnAdded();
            return id;
        }
    }

    public partial class TransactionManager
    {
        private readonly Database _Database;
        protected internal TransactionManager(Database database)
        {
            _Database = database;
        }
        public Transaction StartTransaction()
        {
            var oTr = new Transaction(_Database);
            _Database._Stack.Add(oTr);
            return oTr;
        }
        public Transaction TopTransaction => _Database._Stack.LastOrDefault();
        public int NumberOfActiveTransactions => _Database._Stack.Count;
    }

    public partial class Transaction : DisposableWrapper
    {
        private readonly Database _Database;
        // the state of each object before this transaction first changed it, and the objects it created
        internal readonly Dictionary<DBObject, object[]> _Before = new Dictionary<DBObject, object[]>();
        private readonly List<DBObject> _Created = new List<DBObject>();
        internal Transaction(Database database)
        {
            _Database = database;
        }
        public DBObject GetObject(ObjectId id, OpenMode mode) => GetObject(id, mode, false, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => GetObject(id, mode, openErased, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            if (!_Database._Stack.Contains(this)) throw new Runtime.Exception(ErrorStatus.NoActiveTransactions);
            return Open(id, mode, openErased, forceOpenOnLockedLayer);
        }
        internal static DBObject Open(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer)
        {
            DBObject oObj = id.Obj;
            if (oObj == null) throw new Runtime.Exception(ErrorStatus.NullObjectId);
            if (oObj.IsErased && !openErased) throw new Runtime.Exception(ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite) oObj.OpenForWrite(forceOpenOnLockedLayer);
            return oObj;
        }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj.Database == null) throw new Runtime.Exception(ErrorStatus.NoDatabase);
            // Passing false does nothing here, while AutoCAD then takes the object back out of the
            // transaction.
            if (add) _Created.Add(obj);
        }
        public void Commit() => End(true);
        public void Abort() => End(false);
        protected override void DeleteUnmanagedObject()
        {
            if (_Database._Stack.Contains(this)) Abort();
        }
        private void End(bool isCommit)
        {
            List<Transaction> lstStack = _Database._Stack;
            if (lstStack.LastOrDefault() != this) throw new Runtime.Exception(ErrorStatus.NotTopTransaction);
            lstStack.RemoveAt(lstStack.Count - 1);
            Transaction oOuter = lstStack.LastOrDefault();
            if (!isCommit)
            {
                foreach (var oItem in _Before) oItem.Key.Restore(oItem.Value);
                _Created.ForEach(oObj => oObj._IsErased = true);
            }
            else if (oOuter != null)
            {
                foreach (var oItem in _Before.Where(oItem => !oOuter._Before.ContainsKey(oItem.Key))) oOuter._Before.Add(oItem.Key, oItem.Value);
                oOuter._Created.AddRange(_Created);
            }
            if (oOuter == null)
            {
                _Database._OpenForWrite.ForEach(oObj => oObj._IsWriteEnabled = false);
                _Database._OpenForWrite.Clear();
                // changed objects tell so when the outermost transaction commits
                if (isCommit) _Before.Keys.ToList().ForEach(oObj => oObj.RaiseModified());
            }
        }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetLinetypeByBlockId(Database database) => ((SymbolTable)database.LinetypeTableId.Obj)["ByBlock"];
        public static ObjectId GetLinetypeByLayerId(Database database) => ((SymbolTable)database.LinetypeTableId.Obj)["ByLayer"];
        public static ObjectId GetLinetypeContinuousId(Database database) => ((SymbolTable)database.LinetypeTableId.Obj)["Continuous"];
    }
}
