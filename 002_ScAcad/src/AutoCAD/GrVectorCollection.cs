/*
 * A list of GrVector segments that are drawn as temporary screen vectors, not database entities,
 * through a P/Invoke call to acedGrVecs. Constructors build segments from point lists or polyline
 * segments, and AddCross adds two diagonal strokes sized from the view. Draw packs each vector's
 * colour and its start and end points into a ResultBuffer and passes the buffer's unmanaged
 * pointer to the native call.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace braraVia.AutoCAD
{
    public class GrVectorCollection : List<GrVector>
    {
        /// <summary>
        /// Calls acedGrVecs, exported by acad.exe, with the cdecl convention and a 16-double matrix
        /// argument.
        /// </summary>
        [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, EntryPoint = "acedGrVecs"), SuppressUnmanagedCodeSecurity]
        private static extern int acedGrVecs(IntPtr vlist, [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] double[] matrix);
        /// <summary>
        /// A 4×4 identity matrix.
        /// </summary>
        private static Matrix3d _Matrix = new Matrix3d(new double[] { 1.0, 0, 0, 0, 0, 1.0, 0, 0, 0, 0, 1.0, 0, 0, 0, 0, 1.0 });
        static Matrix3d Matrix
        {
            get
            {
                return GrVectorCollection._Matrix;
            }
        }
        static double CurrentHeight
        {
            get
            {
                // One fiftieth of the current view height, so default sizes scale with zoom.
                return Docs.CurrentEd.GetCurrentView().Height / 50;
            }
        }
        static double GetLength(double nSize)
        {
            // A size of -2 gives 2 × viewHeight/50.
            return System.Math.Abs(CurrentHeight * nSize);
        }
        public GrVectorCollection()
        {
        }
        public GrVectorCollection(int nColor, Point3dCollection oPoints, bool isClosed = false, bool doHighlight = true)
        {
            // n points give n-1 segments; closing adds a segment from the last point back to the
            // first.
            for (int i = 0; i < oPoints.Count - 1; i++) Add(new GrVector(nColor, oPoints[i], oPoints[i + 1], doHighlight));
            if (isClosed) Add(new GrVector(nColor, oPoints[oPoints.Count - 1], oPoints[0], doHighlight));
        }
        public GrVectorCollection(int nColor, PlineSegmentCollection oSegs, bool doHighlight = true)
        {
            for (int i = 0; i < oSegs.Count; i++) Add(new GrVector(nColor, oSegs[i].Start, oSegs[i].End, doHighlight));
        }
        public void AddCross(Point3d ptPoint, int nColor = 1, double nLen = 0.0)
        {
            // Colours outside 1 to 255 fall back to colour 1.
            if (nColor < 1 | nColor > 255) nColor = 1;
            // A length of 0 uses viewHeight/50, a negative length is a multiple of that, and a
            // positive length is in drawing units.
            if (nLen == 0.0) nLen = CurrentHeight;
            else if (nLen < 0.0) nLen = GetLength(nLen * -1);
            // Draws strokes from 225° to 45° and from 135° to 315°, with the start arm shortened
            // to 95%.
            Add(new GrVector(nColor, Points.Polar(ptPoint, 5 * Math.PI / 4, nLen * 0.95), Points.Polar(ptPoint, 1 * Math.PI / 4, nLen), false));
            Add(new GrVector(nColor, Points.Polar(ptPoint, 3 * Math.PI / 4, nLen * 0.95), Points.Polar(ptPoint, 7 * Math.PI / 4, nLen), false));
        }
        public void Draw()
        {
            if (Count > 0)
            {
                ResultBuffer orRb = new ResultBuffer();
                foreach (GrVector oVector in this)
                {
                    // A negated colour asks acedGrVecs to draw that vector highlighted.
                    orRb.Add(new TypedValue((int)LispDataType.Int16, oVector.Highlight ? oVector.Color * -1 : oVector.Color));
                    orRb.Add(Convert.GetTypedValue(oVector.Start));
                    orRb.Add(Convert.GetTypedValue(oVector.End));
                }
                // The buffer is disposed only after the native call has read it.
                GrVectorCollection.acedGrVecs(orRb.UnmanagedObject, null);
                orRb.Dispose();
            }
        }
        public void Draw(int nColor)
        {
            // Colours 0 to 255 recolour every vector, -1 calls Invert on each, and any other value
            // leaves the colours as they are.
            if (nColor >= 0 && nColor < 256) ForEach(oVector => oVector.Color = nColor);
            else if (nColor == -1) ForEach(oVector => oVector.Invert());
            Draw();
        }
    }
}
