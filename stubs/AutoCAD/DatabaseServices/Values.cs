// Stand-in for AutoCAD (not Autodesk code): database value types: enums, handles, object ids, typed values, result buffers (also as ADS resbuf chains), collections, extents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0, ForWrite = 1, ForNotify = 2
    }

    /// <summary>
    /// Only a few of AutoCAD's DxfCode members are declared here, with AutoCAD's numbers; any other
    /// group code can still be given to TypedValue as a plain number.
    /// </summary>
    public enum DxfCode : short
    {
        Start = 0, Text = 1, XCoordinate = 10, Real = 40, Int16 = 70, Int32 = 90, XTextString = 300, SoftPointerId = 330, ExtendedDataRegAppName = 1001
    }

    public enum LineWeight
    {
        ByBlock = -2, ByLayer = -1, LineWeight000 = 0
    }

    public enum Intersect
    {
        OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3
    }

    public enum ReservedStringEnumType
    {
        VS2DWireframe = 21, VS3DWireframe, VS3DHidden, VSRealistic, VSConceptual, VSShaded, VSShadedWithEdges, VSShadesOfGray, VSSketchy, VSXRay
    }

    public partial struct Handle
    {
        public Handle(long value)
        {
            Value = value;
        }
        public long Value { get; }
        public override string ToString() => Value.ToString("X");
    }

    public partial struct ObjectId : IEquatable<ObjectId>
    {
        // all objects of all databases in this process; an id is its object's place in this list plus one
        internal static readonly List<DBObject> _All = new List<DBObject>();
        private readonly long _Id;
        public ObjectId(IntPtr oldId)
        {
            _Id = oldId.ToInt64();
        }
        internal ObjectId(long id)
        {
            _Id = id;
        }
        public static ObjectId Null => new ObjectId();
        public IntPtr OldIdPtr => new IntPtr(_Id);
        internal DBObject Obj
        {
            get
            {
                lock (_All)
                {
                    return _Id > 0 && _Id <= _All.Count ? _All[(int)_Id - 1] : null;
                }
            }
        }
        public bool IsNull => _Id == 0;
        public bool IsValid => Obj != null;
        public bool IsErased => Obj?.IsErased ?? false;
        public bool IsEffectivelyErased => Obj != null && (Obj.IsErased || Obj.OwnerId.IsEffectivelyErased);
        public Database Database => Obj?.Database;
        public Handle Handle => Obj?.Handle ?? new Handle();
        public RXClass ObjectClass => Obj?.GetRXClass();
        public DBObject GetObject(OpenMode mode) => GetObject(mode, false);
        // in the top transaction of the object's database; without one the object is handed out as it is
        public DBObject GetObject(OpenMode mode, bool openErased)
        {
            // AutoCAD's ObjectId.GetObject throws (eNoActiveTransactions) when the database has no
            // open transaction, while this stub falls back to Transaction.Open.
            Transaction oTr = Database?._Stack.LastOrDefault();
            return oTr != null ? oTr.GetObject(this, mode, openErased) : Transaction.Open(this, mode, openErased, false);
        }
        public bool Equals(ObjectId other) => _Id == other._Id;
        public override bool Equals(object obj) => obj is ObjectId && Equals((ObjectId)obj);
        public override int GetHashCode() => _Id.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a._Id == b._Id;
        public static bool operator !=(ObjectId a, ObjectId b) => a._Id != b._Id;
        public override string ToString() => "(" + _Id + ")";
    }

    public partial struct TypedValue
    {
        public TypedValue(int typeCode) : this(typeCode, null)
        {
        }
        public TypedValue(int typeCode, object value)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }
        public short TypeCode { get; }
        public object Value { get; }
        // codes without a value (list marks, nil, t) are equal whatever value they were given
        public override bool Equals(object obj) => obj is TypedValue && ((TypedValue)obj).TypeCode == TypeCode
            && (ResultBuffer.Kind(TypeCode) == 'n' || Equals(((TypedValue)obj).Value, Value));
        public override int GetHashCode() => TypeCode;
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public sealed partial class ResultBuffer : DisposableWrapper, IEnumerable
    {
        private readonly List<TypedValue> _Values = new List<TypedValue>();
        private IntPtr _Native;
        // value kinds of the group codes: real, 3d point, 2d point, short, long (int32), string, entity name, none;
        // the string codes ('s') are the same in isstring() of stubs/acad/acad.c
        private static readonly int[] _Kinds = { -2, -1, 'e', -4, -4, 's', 0, 9, 's', 10, 17, 'p', 18, 59, 'r', 60, 79, 'h', 90, 99, 'l', 100, 109, 's',
            110, 112, 'p', 113, 149, 'r', 170, 179, 'h', 210, 210, 'p', 211, 239, 'r', 270, 299, 'h', 300, 309, 's', 320, 329, 's', 330, 369, 'e',
            370, 389, 'h', 390, 399, 'e', 400, 409, 'h', 410, 419, 's', 420, 429, 'l', 430, 439, 's', 440, 459, 'l', 460, 469, 'r', 470, 479, 's',
            999, 1003, 's', 1005, 1009, 's', 1010, 1013, 'p', 1014, 1059, 'r', 1060, 1070, 'h', 1071, 1071, 'l', 5001, 5001, 'r', 5002, 5002, '2',
            5003, 5003, 'h', 5004, 5004, 'r', 5005, 5005, 's', 5006, 5006, 'e', 5008, 5008, 'r', 5009, 5009, 'p', 5010, 5010, 'l' };
        public ResultBuffer()
        {
        }
        public ResultBuffer(params TypedValue[] values)
        {
            _Values.AddRange(values);
        }
        public void Add(TypedValue value) => _Values.Add(value);
        public TypedValue[] AsArray() => _Values.ToArray();
        public IEnumerator GetEnumerator() => _Values.GetEnumerator();
        internal static char Kind(int code)
        {
            for (int i = 0; i < _Kinds.Length; i += 3)
            {
                if (code >= _Kinds[i] && code <= _Kinds[i + 1]) return (char)_Kinds[i + 2];
            }
            return 'n';
        }
        // the ADS resbuf chain: struct resbuf { resbuf* rbnext; short restype; union { double rreal, rpoint[3]; short rint;
        // char16_t* rstring; intptr_t rlname[2]; int32_t rlong; } resval; }, the value at 2 pointer sizes, entity names as ObjectId.OldIdPtr
        private static int Offset => 2 * IntPtr.Size;
        /// <summary>
        /// Each read frees the chain built by the previous read and builds a fresh one from the
        /// current values, back to front so each node can point to the next, so a pointer from an
        /// earlier read is then freed memory; AutoCAD's ResultBuffer wraps one native chain and
        /// returns that same pointer on every read.
        /// </summary>
        public override IntPtr UnmanagedObject
        {
            get
            {
                DeleteUnmanagedObject();
                IntPtr pNext = IntPtr.Zero;
                for (int i = _Values.Count - 1; i >= 0; i--)
                {
                    IntPtr p = Marshal.AllocHGlobal(Offset + 24), pVal = p + Offset;
                    Marshal.Copy(new byte[Offset + 24], 0, p, Offset + 24);
                    Marshal.WriteIntPtr(p, pNext);
                    Marshal.WriteInt16(p, IntPtr.Size, _Values[i].TypeCode);
                    object oVal = _Values[i].Value;
                    switch (Kind(_Values[i].TypeCode))
                    {
                        case 'r': Marshal.WriteInt64(pVal, BitConverter.DoubleToInt64Bits(System.Convert.ToDouble(oVal))); break;
                        case 'h': Marshal.WriteInt16(pVal, System.Convert.ToInt16(oVal)); break;
                        case 'l': Marshal.WriteInt32(pVal, System.Convert.ToInt32(oVal)); break;
                        case 's': Marshal.WriteIntPtr(pVal, Marshal.StringToHGlobalUni(oVal?.ToString() ?? "")); break;
                        case 'e': Marshal.WriteIntPtr(pVal, oVal is ObjectId ? ((ObjectId)oVal).OldIdPtr : IntPtr.Zero); break;
                        case 'p':
                        case '2':
                            double[] arrXyz = oVal is Point2d ? new[] { ((Point2d)oVal).X, ((Point2d)oVal).Y, 0 } : ((Point3d)oVal).ToArray();
                            for (int k = 0; k < 3; k++) Marshal.WriteInt64(pVal, 8 * k, BitConverter.DoubleToInt64Bits(arrXyz[k]));
                            break;
                    }
                    pNext = p;
                }
                return _Native = pNext;
            }
        }
        protected override void DeleteUnmanagedObject()
        {
            for (IntPtr p = _Native, pNext; p != IntPtr.Zero; p = pNext)
            {
                pNext = Marshal.ReadIntPtr(p);
                if (Kind(Marshal.ReadInt16(p, IntPtr.Size)) == 's') Marshal.FreeHGlobal(Marshal.ReadIntPtr(p, Offset));
                Marshal.FreeHGlobal(p);
            }
            _Native = IntPtr.Zero;
        }
        // reads a resbuf chain handed over by native code (the chain stays with its owner)
        internal override void Attach(IntPtr unmanagedPointer, bool autoDelete)
        {
            // autoDelete is ignored here: the chain is only copied into the values and this
            // wrapper never frees it, whereas an AutoCAD DisposableWrapper attached with
            // autoDelete true deletes the native object when disposed.
            _Values.Clear();
            for (IntPtr p = unmanagedPointer; p != IntPtr.Zero; p = Marshal.ReadIntPtr(p))
            {
                short nCode = Marshal.ReadInt16(p, IntPtr.Size);
                IntPtr pVal = p + Offset;
                Func<int, double> fnReal = k => BitConverter.Int64BitsToDouble(Marshal.ReadInt64(pVal, 8 * k));
                switch (Kind(nCode))
                {
                    case 'r': _Values.Add(new TypedValue(nCode, fnReal(0))); break;
                    case 'h': _Values.Add(new TypedValue(nCode, Marshal.ReadInt16(pVal))); break;
                    case 'l': _Values.Add(new TypedValue(nCode, Marshal.ReadInt32(pVal))); break;
                    case 's': _Values.Add(new TypedValue(nCode, Marshal.PtrToStringUni(Marshal.ReadIntPtr(pVal)))); break;
                    case 'e': _Values.Add(new TypedValue(nCode, new ObjectId(Marshal.ReadIntPtr(pVal)))); break;
                    case 'p': _Values.Add(new TypedValue(nCode, new Point3d(fnReal(0), fnReal(1), fnReal(2)))); break;
                    case '2': _Values.Add(new TypedValue(nCode, new Point2d(fnReal(0), fnReal(1)))); break;
                    default: _Values.Add(new TypedValue(nCode)); break;
                }
            }
        }
    }

    public partial class ObjectIdCollection : Collection<ObjectId>
    {
        public ObjectIdCollection()
        {
        }
        public ObjectIdCollection(ObjectId[] values) : base(values.ToList())
        {
        }
    }

    public partial class DBObjectCollection : Collection<DBObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public partial struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }
        // a value type: a new extents (new Extents3d()) is the origin, and a point widens it
        public void AddPoint(Point3d point)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, point.X), Math.Min(MinPoint.Y, point.Y), Math.Min(MinPoint.Z, point.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, point.X), Math.Max(MaxPoint.Y, point.Y), Math.Max(MaxPoint.Z, point.Z));
        }
        public void AddExtents(Extents3d extents)
        {
            AddPoint(extents.MinPoint);
            AddPoint(extents.MaxPoint);
        }
    }

    public partial struct Extents2d
    {
        public Extents2d(Point2d min, Point2d max)
        {
            MinPoint = min;
            MaxPoint = max;
        }
        public Extents2d(double minX, double minY, double maxX, double maxY) : this(new Point2d(minX, minY), new Point2d(maxX, maxY))
        {
        }
        public Point2d MinPoint { get; }
        public Point2d MaxPoint { get; }
    }
}
