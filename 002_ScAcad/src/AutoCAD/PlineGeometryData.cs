/*
 * Takes a snapshot of a curve's id, area, total length, segments and vertices, and uses it to
 * compare two outlines: containment, equal size to 4 decimals, and the same vertex set. Null gives
 * zero measures and empty collections.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Linq;

namespace braraVia.AutoCAD
{
    public struct PlineGeometryData
    {
        private ObjectId _ObjectId;
        private double _Area;
        private double _Length;
        private PlineSegmentCollection _Segments;
        private Point3dCollection _Points;
        public static PlineGeometryData Null
        {
            get
            {
                return new PlineGeometryData() { _Area = 0.0, _Length = 0.0, _ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId.Null, _Points = new Point3dCollection(), _Segments = new PlineSegmentCollection() };
            }
        }
        public ObjectId ObjectId { get { return _ObjectId; } }
        public double Area { get { return _Area; } }
        public double Length { get { return _Length; } }
        public PlineSegmentCollection Segments { get { return _Segments; } }
        public Point3dCollection Points { get { return _Points; } }
        public PlineGeometryData(Curve oCurve)
        {
            _ObjectId = oCurve.ObjectId;
            _Area = oCurve.Area;
            // Total length is the distance measured at the end parameter.
            _Length = oCurve.GetDistanceAtParameter(oCurve.EndParam);
            _Segments = new PlineSegmentCollection(oCurve);
            _Points = _Segments.GetVertices(-0.5);
        }
        public bool Contains(PlineGeometryData oOther)
        {
            // An outline with a smaller area cannot contain one with a larger area.
            if (Area < oOther.Area) return false;
            // Exactly equal area and length are treated as the same shape, so only vertex
            // membership is checked, iterating over the smaller vertex list.
            if (Area == oOther.Area && Length == oOther.Length)
            {
                if (this.Points.Count < oOther.Points.Count)
                {
                    foreach (Point3d pt in this.Points)
                        if (!oOther.Points.Contains(pt)) return false;
                }
                else
                {
                    foreach (Point3d pt in oOther.Points)
                        if (!this.Points.Contains(pt)) return false;
                }
                return true;
            }
            // Otherwise, each of the other outline's vertices must pass Segments.Contains for this
            // outline.
            foreach (Point3d ptPoint in oOther.Points)
                if (!Segments.Contains(ptPoint)) return false;
            return true;
        }
        public bool SameSizeAs(PlineGeometryData oOther)
        {
            int nDec = 4;
            // Values like 10.00004 and 10.00001 both round to 10.0000 and so compare equal.
            return Math.Round(Area, nDec) == Math.Round(oOther.Area, nDec) && Math.Round(Length, nDec) == Math.Round(oOther.Length, nDec);
        }
        public bool SameGeometryAs(PlineGeometryData oOther)
        {
            // Sizes must match and vertex counts must be equal; then every vertex of the other
            // outline must appear in this one.
            if (!SameSizeAs(oOther) || this.Points.Count != oOther.Points.Count) return false;
            foreach (Point3d pt in oOther.Points)
                if (!this.Points.Contains(pt)) return false;
            return true;
        }
    }
}
