// Stand-in for AutoCAD (not Autodesk code): runtime basics: error status and exception, LISP data types, wrappers, classes, reserved strings.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    public enum ErrorStatus
    {
        InvalidInput = 3, InvalidIndex = 24, NullObjectId = 16, KeyNotFound = 22, AlreadyInDb = 26,
        InvalidExtents = 30, InvalidSymbolTableName = 32, BadDxfSequence = 52, WasErased = 78, OnLockedLayer = 85, DuplicateRecordName = 93,
        NotOpenForWrite = 45, NoDatabase = 113, RegappIdNotFound = 134, NotTopTransaction = 1007, NoActiveTransactions = 1009
    }

    public partial class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base("e" + errorStatus)
        {
            ErrorStatus = errorStatus;
        }
        public ErrorStatus ErrorStatus { get; }
    }

    public enum LispDataType
    {
        None = 5000, Double = 5001, Point2d = 5002, Int16 = 5003, Angle = 5004, Text = 5005, ObjectId = 5006, SelectionSet = 5007,
        Orientation = 5008, Point3d = 5009, Int32 = 5010, Void = 5014, ListBegin = 5016, ListEnd = 5017, DottedPair = 5018, Nil = 5019,
        DxfCode = 5020, T_atom = 5021
    }

    public abstract partial class DisposableWrapper : IDisposable
    {
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// Always zero in this stub, unlike AutoCAD, where it is the pointer to the wrapped native
        /// object.
        /// </summary>
        public virtual IntPtr UnmanagedObject => IntPtr.Zero;
        public void Dispose()
        {
            if (IsDisposed) return;
            DeleteUnmanagedObject();
            IsDisposed = true;
        }
        /// <summary>
        /// Empty here, so disposing frees nothing, unlike AutoCAD, which deletes the native object
        /// the wrapper owns.
        /// </summary>
        protected virtual void DeleteUnmanagedObject()
        {
        }
        // takes over the native object behind the pointer (a result buffer reads the resbuf chain)
        internal virtual void Attach(IntPtr unmanagedPointer, bool autoDelete)
        {
        }
        public static DisposableWrapper Create(Type type, IntPtr unmanagedPointer, bool autoDelete)
        {
            var oWrapper = (DisposableWrapper)Activator.CreateInstance(type, true);
            oWrapper.Attach(unmanagedPointer, autoDelete);
            return oWrapper;
        }
    }

    public static class Interop
    {
        public static void AttachUnmanagedObject(DisposableWrapper wrapper, IntPtr unmanagedPointer, bool autoDelete) => wrapper.Attach(unmanagedPointer, autoDelete);
    }

    public abstract partial class RXObject : DisposableWrapper
    {
        public RXClass GetRXClass() => RXClass.Of(GetType());
    }

    public partial class RXClass
    {
        private static readonly Dictionary<Type, RXClass> _Classes = new Dictionary<Type, RXClass>();
        // class and DXF names where they are not "AcDb" + type name and the type name in capitals
        private const string Names = "Polyline:AcDbPolyline:LWPOLYLINE Polyline2d:AcDb2dPolyline:POLYLINE Polyline3d:AcDb3dPolyline:POLYLINE "
            + "Vertex2d:AcDb2dVertex:VERTEX PolylineVertex3d:AcDb3dPolylineVertex:VERTEX BlockReference:AcDbBlockReference:INSERT DBText:AcDbText:TEXT "
            + "DBDictionary:AcDbDictionary:DICTIONARY BlockTableRecord:AcDbBlockTableRecord:BLOCK_RECORD LayerTableRecord:AcDbLayerTableRecord:LAYER "
            + "LinetypeTableRecord:AcDbLinetypeTableRecord:LTYPE RegAppTableRecord:AcDbRegAppTableRecord:APPID ViewTableRecord:AcDbViewTableRecord:VIEW "
            + "DBVisualStyle:AcDbVisualStyle:VISUALSTYLE DrawOrderTable:AcDbSortentsTable:SORTENTSTABLE";
        private RXClass(string name, string dxfName)
        {
            Name = name;
            DxfName = dxfName;
        }
        public string Name { get; }
        public string DxfName { get; }
        internal static RXClass Of(Type type)
        {
            lock (_Classes)
            {
                if (!_Classes.TryGetValue(type, out RXClass oClass))
                {
                    // Names come from the .NET type name, unlike AutoCAD, which reads them from
                    // the native object: Line gives AcDbLine and LINE, Polyline gives AcDbPolyline
                    // and LWPOLYLINE.
                    string[] arrName = Array.Find(Names.Split(' '), s => s.StartsWith(type.Name + ":"))?.Split(':') ?? new[] { "", "AcDb" + type.Name, type.Name.ToUpperInvariant() };
                    _Classes[type] = oClass = new RXClass(arrName[1], arrName[2]);
                }
                return oClass;
            }
        }
        public override string ToString() => Name;
    }

    public static class Utilities
    {
        // the visual style names, English and as the German AutoCAD shows them
        private static readonly Dictionary<ReservedStringEnumType, string[]> _Names = new Dictionary<ReservedStringEnumType, string[]>
        {
            { ReservedStringEnumType.VS2DWireframe, new[] { "2dWireframe", "2D-Drahtkörper" } },
            { ReservedStringEnumType.VS3DWireframe, new[] { "Wireframe", "Drahtkörper" } },
            { ReservedStringEnumType.VS3DHidden, new[] { "Hidden", "Verdeckt" } },
            { ReservedStringEnumType.VSRealistic, new[] { "Realistic", "Realistisch" } },
            { ReservedStringEnumType.VSConceptual, new[] { "Conceptual", "Konzeptuell" } },
            { ReservedStringEnumType.VSShaded, new[] { "Shaded", "Schattiert" } },
            { ReservedStringEnumType.VSShadedWithEdges, new[] { "Shaded with edges", "Schattiert mit Kanten" } },
            { ReservedStringEnumType.VSShadesOfGray, new[] { "Shades of Gray", "Graustufen" } },
            { ReservedStringEnumType.VSSketchy, new[] { "Sketchy", "Skizzenhaft" } },
            { ReservedStringEnumType.VSXRay, new[] { "X-Ray", "Röntgen" } }
        };
        /// <summary>
        /// Localized names here are always the German ones, and a type missing from the table
        /// throws KeyNotFoundException, unlike AutoCAD, which uses its own language.
        /// </summary>
        public static string GetReservedString(ReservedStringEnumType reservedType, bool getLocalized) => _Names[reservedType][getLocalized ? 1 : 0];
    }
}
