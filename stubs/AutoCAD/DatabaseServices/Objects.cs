// Stand-in for AutoCAD (not Autodesk code): database objects: DBObject (open state, undo state, XData, extension dictionary, Modified), dictionaries, Xrecords, symbol tables and their records, layouts, draw order, visual styles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public abstract partial class DBObject : Drawable
    {
        private static readonly Dictionary<Type, FieldInfo[]> _Fields = new Dictionary<Type, FieldInfo[]>();
        internal Database _Database;
        internal ObjectId _Id, _OwnerId;
        internal Handle _Handle;
        internal bool _IsErased, _IsWriteEnabled;
        private ObjectId _ExtensionDictionary;
        private List<TypedValue> _XData = new List<TypedValue>();
        public event EventHandler Modified;
        public ObjectId ObjectId => _Id;
        public ObjectId OwnerId => _OwnerId;
        public Database Database => _Database;
        public Handle Handle => _Handle;
        public bool IsErased => _IsErased;
        // objects not (yet) in a database are open for write
        public bool IsWriteEnabled => _Database == null || _IsWriteEnabled;
        public bool IsReadEnabled => true;
        // called when the object became resident (vertices follow their polyline)
        internal virtual void OnAdded()
        {
            OpenForWrite(true);
        }
        internal void OpenForWrite(bool forceOpenOnLockedLayer)
        {
            if (!forceOpenOnLockedLayer && ((this as Entity)?.LayerId.Obj as LayerTableRecord)?.IsLocked == true) throw new Runtime.Exception(ErrorStatus.OnLockedLayer);
            if (_IsWriteEnabled) return;
            _IsWriteEnabled = true;
            _Database._OpenForWrite.Add(this);
        }
        public void UpgradeOpen()
        {
            if (_Database != null) OpenForWrite(false);
        }
        public void DowngradeOpen() => _IsWriteEnabled = false;
        internal void Set<T>(ref T field, T value)
        {
            AssertWriteEnabled();
            field = value;
        }
        internal void AssertWriteEnabled()
        {
            if (!IsWriteEnabled) throw new Runtime.Exception(ErrorStatus.NotOpenForWrite);
            Touch();
        }
        // keeps the state before the first change in the top transaction, for an abort and for the Modified event
        internal void Touch()
        {
            Transaction oTr = _Database?._Stack.LastOrDefault();
            if (oTr == null || oTr._Before.ContainsKey(this)) return;
            FieldInfo[] arrFields = Fields(GetType());
            oTr._Before[this] = arrFields.Select(oField => oField.GetValue(this)).Select(o => o is IList && !(o is Array) ? Activator.CreateInstance(o.GetType(), o) : o).ToArray();
        }
        internal void Restore(object[] values)
        {
            FieldInfo[] arrFields = Fields(GetType());
            for (int i = 0; i < arrFields.Length; i++) arrFields[i].SetValue(this, values[i]);
        }
        private static FieldInfo[] Fields(Type type)
        {
            lock (_Fields)
            {
                if (!_Fields.TryGetValue(type, out FieldInfo[] arrFields))
                {
                    var lstFields = new List<FieldInfo>();
                    for (Type t = type; t != typeof(Drawable); t = t.BaseType)
                    {
                        lstFields.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !typeof(Delegate).IsAssignableFrom(f.FieldType)));
                    }
                    _Fields[type] = arrFields = lstFields.ToArray();
                }
                return arrFields;
            }
        }
        internal void RaiseModified() => Modified?.Invoke(this, EventArgs.Empty);
        public void Erase() => Erase(true);
        public void Erase(bool erasing)
        {
            AssertWriteEnabled();
            _IsErased = erasing;
        }
        // the XData is kept per registered application: a group that is only the application name removes its data
        public ResultBuffer XData
        {
            get => _XData.Count == 0 ? null : new ResultBuffer(_XData.ToArray());
            set
            {
                AssertWriteEnabled();
                TypedValue[] arrValues = value?.AsArray() ?? new TypedValue[0];
                if (arrValues.Length > 0 && arrValues[0].TypeCode != (short)DxfCode.ExtendedDataRegAppName) throw new Runtime.Exception(ErrorStatus.BadDxfSequence);
                for (int i = 0, j; i < arrValues.Length; i = j)
                {
                    for (j = i + 1; j < arrValues.Length && arrValues[j].TypeCode != (short)DxfCode.ExtendedDataRegAppName; j++)
                    {
                    }
                    string strApp = arrValues[i].Value?.ToString();
                    if (_Database != null && !((SymbolTable)_Database.RegAppTableId.Obj).Has(strApp)) throw new Runtime.Exception(ErrorStatus.RegappIdNotFound);
                    int nStart = Group(strApp, out int nEnd);
                    if (nStart >= 0) _XData.RemoveRange(nStart, nEnd - nStart);
                    if (j > i + 1) _XData.AddRange(arrValues.Skip(i).Take(j - i));
                }
            }
        }
        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            int nStart = Group(applicationName, out int nEnd);
            return nStart < 0 ? null : new ResultBuffer(_XData.Skip(nStart).Take(nEnd - nStart).ToArray());
        }
        private int Group(string strApp, out int nEnd)
        {
            int nStart = _XData.FindIndex(v => v.TypeCode == (short)DxfCode.ExtendedDataRegAppName && string.Equals(v.Value?.ToString(), strApp, StringComparison.OrdinalIgnoreCase));
            for (nEnd = nStart + 1; nStart >= 0 && nEnd < _XData.Count && _XData[nEnd].TypeCode != (short)DxfCode.ExtendedDataRegAppName; nEnd++)
            {
            }
            return nStart;
        }
        public ObjectId ExtensionDictionary => _ExtensionDictionary;
        public void CreateExtensionDictionary()
        {
            if (!_ExtensionDictionary.IsNull) return;
            if (_Database == null) throw new Runtime.Exception(ErrorStatus.NoDatabase);
            AssertWriteEnabled();
            _ExtensionDictionary = _Database.Add(new DBDictionary(), _Id);
        }
    }

    public partial struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value)
        {
            Key = key;
            Value = value;
        }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    // keys are found whatever their case and kept in order
    public partial class DBDictionary : DBObject, IEnumerable
    {
        private List<DBDictionaryEntry> _Entries = new List<DBDictionaryEntry>();
        private IEnumerable<DBDictionaryEntry> Entries => _Entries.Where(e => !e.Value.IsErased);
        private int IndexOf(string key) => _Entries.FindIndex(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
        public int Count => Entries.Count();
        public bool Contains(string searchKey) => Entries.Any(e => string.Equals(e.Key, searchKey, StringComparison.OrdinalIgnoreCase));
        public ObjectId this[string key] => Contains(key) ? _Entries[IndexOf(key)].Value : throw new Runtime.Exception(ErrorStatus.KeyNotFound);
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            AssertWriteEnabled();
            if (_Database == null) throw new Runtime.Exception(ErrorStatus.NoDatabase);
            ObjectId id = newValue.Database == null ? _Database.Add(newValue, _Id) : newValue.ObjectId;
            newValue._OwnerId = _Id;
            if (IndexOf(searchKey) >= 0) _Entries.RemoveAt(IndexOf(searchKey));
            int i = _Entries.FindIndex(e => string.Compare(e.Key, searchKey, StringComparison.OrdinalIgnoreCase) > 0);
            _Entries.Insert(i < 0 ? _Entries.Count : i, new DBDictionaryEntry(searchKey, id));
            return id;
        }
        public string NameAt(ObjectId id) => _Entries.FirstOrDefault(e => e.Value == id).Key;
        public IEnumerator GetEnumerator() => Entries.GetEnumerator();
    }

    public partial class Xrecord : DBObject
    {
        private List<TypedValue> _Data = new List<TypedValue>();
        public ResultBuffer Data
        {
            get => _Data.Count == 0 ? null : new ResultBuffer(_Data.ToArray());
            set
            {
                AssertWriteEnabled();
                _Data = new List<TypedValue>(value?.AsArray() ?? new TypedValue[0]);
            }
        }
    }

    // names are found whatever their case
    public abstract partial class SymbolTable : DBObject, IEnumerable
    {
        private List<ObjectId> _Ids = new List<ObjectId>();
        private ObjectId Find(string name) => _Ids.FirstOrDefault(id => !id.IsErased && string.Equals(((SymbolTableRecord)id.Obj).Name, name, StringComparison.OrdinalIgnoreCase));
        public bool Has(string key) => !Find(key).IsNull;
        public ObjectId this[string key] => Has(key) ? Find(key) : throw new Runtime.Exception(ErrorStatus.KeyNotFound);
        public ObjectId Add(SymbolTableRecord value)
        {
            AssertWriteEnabled();
            if (string.IsNullOrEmpty(value.Name)) throw new Runtime.Exception(ErrorStatus.InvalidSymbolTableName);
            if (Has(value.Name)) throw new Runtime.Exception(ErrorStatus.DuplicateRecordName);
            ObjectId id = _Database.Add(value, _Id);
            _Ids.Add(id);
            return id;
        }
        public IEnumerator GetEnumerator() => _Ids.Where(id => !id.IsErased).GetEnumerator();
    }

    public abstract partial class SymbolTableRecord : DBObject
    {
        private string _Name;
        public string Name { get => _Name; set => Set(ref _Name, value); }
        public bool IsDependent => _Name?.Contains("|") ?? false;
    }

    public partial class BlockTable : SymbolTable
    {
    }

    public partial class LayerTable : SymbolTable
    {
    }

    public partial class LinetypeTable : SymbolTable
    {
    }

    public partial class RegAppTable : SymbolTable
    {
    }

    public partial class LinetypeTableRecord : SymbolTableRecord
    {
    }

    public partial class RegAppTableRecord : SymbolTableRecord
    {
    }

    public partial class LayerTableRecord : SymbolTableRecord
    {
        private bool _IsLocked, _IsOff, _IsFrozen;
        public bool IsLocked { get => _IsLocked; set => Set(ref _IsLocked, value); }
        public bool IsOff { get => _IsOff; set => Set(ref _IsOff, value); }
        public bool IsFrozen { get => _IsFrozen; set => Set(ref _IsFrozen, value); }
    }

    public partial class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        private List<ObjectId> _Entities = new List<ObjectId>();
        private Point3d _Origin;
        private ObjectId _DrawOrderTableId;
        internal IEnumerable<ObjectId> Entities => _Entities.Where(id => !id.IsErased);
        public Point3d Origin { get => _Origin; set => Set(ref _Origin, value); }
        public ObjectId LayoutId { get; internal set; }
        // an entity without a layer gets the database defaults
        public ObjectId AppendEntity(Entity entity)
        {
            AssertWriteEnabled();
            if (_Database == null) throw new Runtime.Exception(ErrorStatus.NoDatabase);
            ObjectId id = _Database.Add(entity, _Id);
            if (entity.LayerId.IsNull) entity.SetDatabaseDefaults();
            _Entities.Add(id);
            return id;
        }
        public BlockTableRecordEnumerator GetEnumerator() => new BlockTableRecordEnumerator(Entities.ToList());
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public ObjectId DrawOrderTableId => _DrawOrderTableId.IsNull ? _DrawOrderTableId = _Database.Add(new DrawOrderTable(), _Id) : _DrawOrderTableId;
    }

    public sealed partial class BlockTableRecordEnumerator : IEnumerator
    {
        private readonly List<ObjectId> _Ids;
        private int _Index = -1;
        internal BlockTableRecordEnumerator(List<ObjectId> ids)
        {
            _Ids = ids;
        }
        public ObjectId Current => _Ids[_Index];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++_Index < _Ids.Count;
        public void Reset() => _Index = -1;
    }

    public partial class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public Point3d Target { get; set; }
        public double ViewTwist { get; set; }
    }

    public partial class Layout : DBObject
    {
        public string LayoutName { get; set; }
    }

    // the drawing order of its block's entities
    public partial class DrawOrderTable : DBObject
    {
        private List<ObjectId> _Order = new List<ObjectId>();
        private List<ObjectId> Order()
        {
            List<ObjectId> lstBlock = ((BlockTableRecord)OwnerId.Obj).Entities.ToList();
            return _Order.Where(lstBlock.Contains).Concat(lstBlock.Where(id => !_Order.Contains(id))).ToList();
        }
        public void MoveBelow(ObjectIdCollection objectIds, ObjectId target)
        {
            AssertWriteEnabled();
            List<ObjectId> lstOrder = Order().Where(id => !objectIds.Contains(id)).ToList();
            lstOrder.InsertRange(Math.Max(0, lstOrder.IndexOf(target)), objectIds);
            _Order = lstOrder;
        }
        /// <summary>
        /// honorSortentsMask is ignored and the stored order is always returned in full, while
        /// AutoCAD weighs the mask against the SORTENTS system variable.
        /// </summary>
        public ObjectIdCollection GetFullDrawOrder(byte honorSortentsMask) => new ObjectIdCollection(Order().ToArray());
    }

    public partial class DBVisualStyle : DBObject
    {
        public bool InternalUseOnly { get; internal set; }
    }
}
