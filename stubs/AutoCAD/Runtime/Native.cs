// Stand-in for AutoCAD (not Autodesk code): the managed side of the C stand-in for acad.exe/acdb18.dll (stubs/acad, libacad.so):
// reads back the commands and temporary vectors it was handed, and answers its acdbEntGet with an object's DXF data from the drawing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Runtime
{
    public static class Native
    {
        private const string Library = "libacad.so";
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate IntPtr EntGetHandler(long id);
        // held here for as long as the C library may call it
        private static readonly EntGetHandler _EntGet = EntGet;
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr acadstub_command(int i);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern int acadstub_vectors(double[] values, int max);
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl)]
        private static extern void acadstub_set_entget(EntGetHandler entget);
        // the first drawing registers the callback, so that acdbEntGet can answer from then on
        internal static void Register() => acadstub_set_entget(_EntGet);

        // what reached the command line, in order: "POST command", "EXPR expression", "CMD name", "DIALOG 1" / "DIALOG 0"
        public static List<string> Commands
        {
            get
            {
                var lstCommands = new List<string>();
                for (IntPtr p; (p = acadstub_command(lstCommands.Count)) != IntPtr.Zero;) lstCommands.Add(Marshal.PtrToStringUni(p));
                return lstCommands;
            }
        }

        // the temporary vectors drawn since the screen was last redrawn
        public static List<DrawnVector> Vectors
        {
            get
            {
                int n = acadstub_vectors(null, 0);
                double[] arrValues = new double[8 * n];
                acadstub_vectors(arrValues, n);
                var lstVectors = new List<DrawnVector>();
                for (int i = 0; i < 8 * n; i += 8)
                {
                    lstVectors.Add(new DrawnVector(new Point3d(arrValues[i], arrValues[i + 1], arrValues[i + 2]), new Point3d(arrValues[i + 3], arrValues[i + 4], arrValues[i + 5]),
                        (int)arrValues[i + 6], arrValues[i + 7] != 0));
                }
                return lstVectors;
            }
        }

        public sealed class DrawnVector
        {
            internal DrawnVector(Point3d from, Point3d to, int color, bool isHighlighted)
            {
                From = from;
                To = to;
                Color = color;
                IsHighlighted = isHighlighted;
            }
            public Point3d From { get; }
            public Point3d To { get; }
            public int Color { get; }
            public bool IsHighlighted { get; }
        }

        // entget's list: entity name, type, handle, owner, layer and the defining points of the simple entities (angles in radians, as the ADS gives them)
        private static IntPtr EntGet(long id)
        {
            DBObject oObj = new ObjectId(id).Obj;
            if (oObj == null || oObj.IsErased) return IntPtr.Zero;
            var rb = new ResultBuffer(new TypedValue(-1, oObj.ObjectId), new TypedValue(0, oObj.GetRXClass().DxfName), new TypedValue(5, oObj.Handle.ToString()),
                new TypedValue(330, oObj.OwnerId));
            if (oObj is Entity) rb.Add(new TypedValue(8, ((Entity)oObj).Layer));
            switch (oObj)
            {
                case Line oLine:
                    rb.Add(new TypedValue(10, oLine.StartPoint));
                    rb.Add(new TypedValue(11, oLine.EndPoint));
                    break;
                case Circle oCircle:
                    rb.Add(new TypedValue(10, oCircle.Center));
                    rb.Add(new TypedValue(40, oCircle.Radius));
                    break;
                case Arc oArc:
                    rb.Add(new TypedValue(10, oArc.Center));
                    rb.Add(new TypedValue(40, oArc.Radius));
                    rb.Add(new TypedValue(50, oArc.StartAngle));
                    rb.Add(new TypedValue(51, oArc.EndAngle));
                    break;
                case Polyline oPoly:
                    rb.Add(new TypedValue(90, oPoly.NumberOfVertices));
                    rb.Add(new TypedValue(70, (short)(oPoly.Closed ? 1 : 0)));
                    for (int i = 0; i < oPoly.NumberOfVertices; i++)
                    {
                        rb.Add(new TypedValue(10, oPoly.GetPoint3dAt(i)));
                        rb.Add(new TypedValue(42, oPoly.GetBulgeAt(i)));
                    }
                    break;
                case BlockReference oRef:
                    rb.Add(new TypedValue(2, oRef.Name));
                    rb.Add(new TypedValue(10, oRef.Position));
                    rb.Add(new TypedValue(50, oRef.Rotation));
                    break;
            }
            return rb.UnmanagedObject;
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class Database
    {
        static Database() => Runtime.Native.Register();
    }
}
