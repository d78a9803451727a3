// Stand-in for AutoCAD (not Autodesk code): entities (common properties, extents, transforms, intersections), block references, texts, hatches, viewports, and the line/arc pieces the geometry is computed on.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Only BottomLeft is defined in this stub, while AutoCAD's AttachmentPoint also has the other
    /// positions, such as the top and middle ones.
    /// </summary>
    public enum AttachmentPoint
    {
        BottomLeft = 7
    }

    /// <summary>
    /// Only PreDefined is declared here, while AutoCAD's HatchPatternType also has UserDefined and
    /// CustomDefined.
    /// </summary>
    public enum HatchPatternType
    {
        PreDefined = 1
    }

    /// <summary>
    /// Only Outermost is declared here, while AutoCAD's HatchLoopTypes also has flags such as
    /// External and Polyline.
    /// </summary>
    public enum HatchLoopTypes
    {
        Outermost = 16
    }

    public abstract partial class Entity : DBObject
    {
        private ObjectId _LayerId, _LinetypeId;
        private int _ColorIndex = 256;
        private LineWeight _LineWeight = LineWeight.ByLayer;
        private Transparency _Transparency;
        private bool _Visible = true;
        private Database Db => Database ?? HostApplicationServices.WorkingDatabase;
        public string Layer
        {
            get => (_LayerId.Obj as LayerTableRecord)?.Name ?? "";
            set => LayerId = ((SymbolTable)Db.LayerTableId.Obj)[value];
        }
        public ObjectId LayerId { get => _LayerId; set => Set(ref _LayerId, value); }
        public ObjectId LinetypeId { get => _LinetypeId; set => Set(ref _LinetypeId, value); }
        public int ColorIndex { get => _ColorIndex; set => Set(ref _ColorIndex, value); }
        public LineWeight LineWeight { get => _LineWeight; set => Set(ref _LineWeight, value); }
        public Transparency Transparency { get => _Transparency; set => Set(ref _Transparency, value); }
        public bool Visible { get => _Visible; set => Set(ref _Visible, value); }
        // the name of the block that holds this
        public string BlockName => (OwnerId.Obj as BlockTableRecord)?.Name ?? "";
        /// <summary>
        /// In this stub only the layer and the linetype are set from the database, and color,
        /// lineweight and transparency are left as they are. AutoCAD also applies the current
        /// color, lineweight and other defaults.
        /// </summary>
        public void SetDatabaseDefaults()
        {
            AssertWriteEnabled();
            _LayerId = Db.Clayer;
            _LinetypeId = SymbolUtilityServices.GetLinetypeByLayerId(Db);
        }
        // the geometry as line and arc pieces
        internal virtual List<Pc> Geo() => new List<Pc>();
        internal virtual bool IsClosed => true;
        /// <summary>
        /// Extents come only from the line and arc pieces of Geo. An entity without pieces, such as
        /// a DBText here, throws InvalidExtents in this stub, where AutoCAD gives the text's box.
        /// </summary>
        public Extents3d GeometricExtents
        {
            get
            {
                List<Pc> lstPieces = Geo();
                if (lstPieces.Count == 0) throw new Runtime.Exception(ErrorStatus.InvalidExtents);
                var oExt = new Extents3d(lstPieces[0].A, lstPieces[0].A);
                lstPieces.ForEach(oPiece => oPiece.AddTo(ref oExt));
                return oExt;
            }
        }
        public void TransformBy(Matrix3d transform)
        {
            AssertWriteEnabled();
            Transform(new Xf(transform));
        }
        /// <summary>
        /// An entity type that does not override this ignores the transform in this stub, so a
        /// Viewport keeps its place. AutoCAD moves every transformable entity.
        /// </summary>
        internal virtual void Transform(Xf xf)
        {
        }
        /// <summary>
        /// The graphic system markers are ignored in this stub. AutoCAD uses them to pick a
        /// subentity.
        /// </summary>
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, long thisGraphicSystemMarker, long otherGraphicSystemMarker)
            => Intersections(entityPointer, intersectType, points, false);
        // with a projection plane the intersections are found in plan (the plane is taken as the XY plane)
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, long thisGraphicSystemMarker, long otherGraphicSystemMarker)
            => Intersections(entityPointer, intersectType, points, true);
        private void Intersections(Entity other, Intersect type, Point3dCollection points, bool isProjected)
        {
            List<Pc> lstThis = Geo(), lstOther = other.Geo();
            bool isExtThis = (type == Intersect.ExtendThis || type == Intersect.ExtendBoth) && !IsClosed;
            bool isExtOther = (type == Intersect.ExtendArgument || type == Intersect.ExtendBoth) && !other.IsClosed;
            var lstFound = new List<Point3d>();
            for (int i = 0; i < lstThis.Count; i++)
            {
                for (int j = 0; j < lstOther.Count; j++)
                {
                    Pc a = lstThis[i], b = lstOther[j];
                    foreach (var oCut in Pc.Cut(a, b))
                    {
                        if (!a.Has(oCut.Item1, isExtThis && i == 0, isExtThis && i == lstThis.Count - 1) || !b.Has(oCut.Item2, isExtOther && j == 0, isExtOther && j == lstOther.Count - 1)) continue;
                        Point3d pt = a.At(oCut.Item1);
                        if ((isProjected || Math.Abs(pt.Z - b.At(oCut.Item2).Z) < 1e-8) && !lstFound.Any(p => p.DistanceTo(pt) < 1e-9)) lstFound.Add(pt);
                    }
                }
            }
            points.AddRange(lstFound);
        }
    }

    // a transform with its scale, rotation in plan and whether it mirrors
    internal sealed class Xf
    {
        private readonly Matrix3d _M;
        public Xf(Matrix3d m)
        {
            _M = m;
            Vector3d x = Vector3d.XAxis.TransformBy(m), y = Vector3d.YAxis.TransformBy(m), z = Vector3d.ZAxis.TransformBy(m);
            Scale = x.Length;
            Rotation = Math.Atan2(x.Y, x.X);
            IsMirror = x.DotProduct(y.CrossProduct(z)) < 0;
        }
        public double Scale { get; }
        public double Rotation { get; }
        public bool IsMirror { get; }
        public Point3d P(Point3d p) => p.TransformBy(_M);
        public Vector3d V(Vector3d v) => v.TransformBy(_M);
    }

    // a straight or circular piece of a curve; arcs lie in plan, Sw is the signed included angle (counterclockwise positive), L a length known better than the chord's
    internal struct Pc
    {
        public Point3d A, B, C;
        public double R, A0, Sw, P0, P1, L;
        public static Pc Line(Point3d a, Point3d b, double p0, double p1) => new Pc { A = a, B = b, P0 = p0, P1 = p1 };
        public static Pc Arc(Point3d c, double r, double a0, double sw, double p0, double p1)
        {
            var oPc = new Pc { C = c, R = r, A0 = a0, Sw = sw, P0 = p0, P1 = p1 };
            oPc.A = oPc.Pt(0);
            oPc.B = oPc.Pt(1);
            return oPc;
        }
        // from the ends and the bulge (tangent of a quarter of the included angle)
        public static Pc Bulge(Point3d a, Point3d b, double bulge, double p0, double p1)
        {
            if (bulge == 0 || a.DistanceTo(b) == 0) return Line(a, b, p0, p1);
            double dx = b.X - a.X, dy = b.Y - a.Y, f = (1 - bulge * bulge) / (4 * bulge);
            var c = new Point3d(a.X + dx / 2 - dy * f, a.Y + dy / 2 + dx * f, a.Z);
            Pc oPc = Arc(c, Math.Sqrt((a.X - c.X) * (a.X - c.X) + (a.Y - c.Y) * (a.Y - c.Y)), Math.Atan2(a.Y - c.Y, a.X - c.X), 4 * Math.Atan(bulge), p0, p1);
            oPc.A = a;
            oPc.B = b;
            return oPc;
        }
        public bool IsArc => Sw != 0;
        public double Length => L > 0 ? L : IsArc ? R * Math.Abs(Sw) : A.DistanceTo(B);
        public Point3d At(double t) => t == 0 ? A : t == 1 ? B : Pt(t);
        private Point3d Pt(double t) => IsArc ? new Point3d(C.X + R * Math.Cos(A0 + Sw * t), C.Y + R * Math.Sin(A0 + Sw * t), C.Z) : A + (B - A) * t;
        public double T(double p) => P1 > P0 ? (p - P0) / (P1 - P0) : 0;
        public double P(double t) => P0 + t * (P1 - P0);
        // where a point (projected on the circle) lies, counted from the start in the arc's direction: 0 .. 2 pi / |Sw|
        public double ArcT(Point3d p)
        {
            double nRel = (Math.Atan2(p.Y - C.Y, p.X - C.X) - A0) * Math.Sign(Sw);
            return (nRel - 2 * Math.PI * Math.Floor(nRel / (2 * Math.PI))) / Math.Abs(Sw);
        }
        // whether t is on the piece; ends may be extended (a line straight on, an arc to its full circle)
        public bool Has(double t, bool isExtStart, bool isExtEnd)
        {
            if (IsArc) return isExtStart || isExtEnd || t <= 1 + 1e-9 || t >= 2 * Math.PI / Math.Abs(Sw) - 1e-9;
            return (isExtStart || t >= -1e-9) && (isExtEnd || t <= 1 + 1e-9);
        }
        public double Near(Point3d p, bool isExtStart, bool isExtEnd)
        {
            if (!IsArc)
            {
                Vector3d d = B - A;
                double t = d.Length > 0 ? (p - A).DotProduct(d) / d.DotProduct(d) : 0;
                return isExtEnd ? (isExtStart ? t : Math.Max(t, 0)) : isExtStart ? Math.Min(t, 1) : Math.Max(0, Math.Min(t, 1));
            }
            double nT = p.X == C.X && p.Y == C.Y ? 0 : ArcT(p);
            return nT <= 1 || isExtStart || isExtEnd ? nT : p.DistanceTo(A) <= p.DistanceTo(B) ? 0 : 1;
        }
        public Pc Transform(Xf xf)
        {
            if (!IsArc) return Line(xf.P(A), xf.P(B), P0, P1);
            Point3d c = xf.P(C), a = xf.P(A);
            Pc oPc = Arc(c, R * xf.Scale, Math.Atan2(a.Y - c.Y, a.X - c.X), xf.IsMirror ? -Sw : Sw, P0, P1);
            oPc.A = a;
            oPc.B = xf.P(B);
            return oPc;
        }
        public void AddTo(ref Extents3d ext)
        {
            ext.AddPoint(A);
            ext.AddPoint(B);
            for (int k = 0; k < 4 && IsArc; k++)
            {
                var pt = new Point3d(C.X + R * Math.Cos(k * Math.PI / 2), C.Y + R * Math.Sin(k * Math.PI / 2), C.Z);
                if (ArcT(pt) <= 1) ext.AddPoint(pt);
            }
        }
        // the piece beside this at the given distance, on the right hand side of its direction
        public Pc Offset(double d)
        {
            if (IsArc)
            {
                if (R + d * Math.Sign(Sw) <= 0) throw new Runtime.Exception(ErrorStatus.InvalidInput);
                return Arc(C, R + d * Math.Sign(Sw), A0, Sw, P0, P1);
            }
            Vector3d n = new Vector3d(B.Y - A.Y, A.X - B.X, 0).GetNormal() * d;
            return Line(A + n, B + n, P0, P1);
        }
        // the bulge of this arc's part from s to e
        public double BulgeOf(Point3d s, Point3d e)
        {
            if (!IsArc) return 0;
            double nSweep = (ArcT(e) - ArcT(s)) * Math.Abs(Sw);
            nSweep -= 2 * Math.PI * Math.Floor(nSweep / (2 * Math.PI));
            return Math.Tan(nSweep / 4) * Math.Sign(Sw);
        }
        // parameter pairs (on a, on b) where the pieces, taken as full lines and circles, meet in plan
        public static IEnumerable<Tuple<double, double>> Cut(Pc a, Pc b)
        {
            if (a.IsArc && !b.IsArc) return Cut(b, a).Select(o => Tuple.Create(o.Item2, o.Item1));
            var lstCuts = new List<Tuple<double, double>>();
            if (!a.IsArc && !b.IsArc)
            {
                double d1x = a.B.X - a.A.X, d1y = a.B.Y - a.A.Y, d2x = b.B.X - b.A.X, d2y = b.B.Y - b.A.Y, wx = b.A.X - a.A.X, wy = b.A.Y - a.A.Y;
                double nDen = d1x * d2y - d1y * d2x;
                if (Math.Abs(nDen) > 1e-12 * Math.Sqrt((d1x * d1x + d1y * d1y) * (d2x * d2x + d2y * d2y))) lstCuts.Add(Tuple.Create((wx * d2y - wy * d2x) / nDen, (wx * d1y - wy * d1x) / nDen));
            }
            else if (!a.IsArc)
            {
                double dx = a.B.X - a.A.X, dy = a.B.Y - a.A.Y, fx = a.A.X - b.C.X, fy = a.A.Y - b.C.Y;
                double qa = dx * dx + dy * dy, qb = 2 * (fx * dx + fy * dy), qc = fx * fx + fy * fy - b.R * b.R, nDisc = qb * qb - 4 * qa * qc;
                if (qa > 0 && nDisc >= -1e-12 * qb * qb)
                {
                    foreach (double t in new[] { (-qb - Math.Sqrt(Math.Max(0, nDisc))) / (2 * qa), (-qb + Math.Sqrt(Math.Max(0, nDisc))) / (2 * qa) }.Distinct()) lstCuts.Add(Tuple.Create(t, b.ArcT(a.At(t))));
                }
            }
            else
            {
                double dx = b.C.X - a.C.X, dy = b.C.Y - a.C.Y, d = Math.Sqrt(dx * dx + dy * dy), nTol = 1e-10 * (a.R + b.R);
                if (d > 0 && d <= a.R + b.R + nTol && d >= Math.Abs(a.R - b.R) - nTol)
                {
                    double l = (a.R * a.R - b.R * b.R + d * d) / (2 * d), h = Math.Sqrt(Math.Max(0, a.R * a.R - l * l));
                    foreach (double s in new[] { -1.0, 1.0 }.Take(h > 0 ? 2 : 1))
                    {
                        var pt = new Point3d(a.C.X + (l * dx - s * h * dy) / d, a.C.Y + (l * dy + s * h * dx) / d, a.C.Z);
                        lstCuts.Add(Tuple.Create(a.ArcT(pt), b.ArcT(pt)));
                    }
                }
            }
            return lstCuts;
        }
    }

    public partial class BlockReference : Entity
    {
        private Point3d _Position;
        private ObjectId _BlockTableRecord;
        private double _Rotation;
        private Scale3d _ScaleFactors = new Scale3d(1);
        public BlockReference(Point3d position, ObjectId blockTableRecord)
        {
            _Position = position;
            _BlockTableRecord = blockTableRecord;
        }
        public Point3d Position { get => _Position; set => Set(ref _Position, value); }
        public double Rotation { get => _Rotation; set => Set(ref _Rotation, value); }
        public Scale3d ScaleFactors { get => _ScaleFactors; set => Set(ref _ScaleFactors, value); }
        public ObjectId BlockTableRecord => _BlockTableRecord;
        public string Name => (_BlockTableRecord.Obj as BlockTableRecord)?.Name;
        // an anonymous block made from a dynamic block names its source by handle in its XData "AcDbBlockRepBTag"
        public ObjectId DynamicBlockTableRecord
        {
            get
            {
                object oHandle = _BlockTableRecord.Obj?.GetXDataForApplication("AcDbBlockRepBTag")?.AsArray().FirstOrDefault(v => v.TypeCode == 1005).Value;
                return oHandle != null && _BlockTableRecord.Database.TryGetObjectId(new Handle(System.Convert.ToInt64(oHandle.ToString(), 16)), out ObjectId id) ? id : _BlockTableRecord;
            }
        }
        public bool IsDynamicBlock => DynamicBlockTableRecord != _BlockTableRecord;
        // the block's geometry, scaled, rotated and moved from the block's origin to the position
        internal override List<Pc> Geo()
        {
            var oBlock = (BlockTableRecord)_BlockTableRecord.Obj;
            double c = Math.Cos(_Rotation), s = Math.Sin(_Rotation), x = _ScaleFactors.X, y = _ScaleFactors.Y, z = _ScaleFactors.Z;
            Vector3d o = Point3d.Origin - oBlock.Origin;
            var oXf = new Xf(new Matrix3d(new[] { c * x, -s * y, 0, _Position.X + c * x * o.X - s * y * o.Y, s * x, c * y, 0, _Position.Y + s * x * o.X + c * y * o.Y, 0, 0, z, _Position.Z + z * o.Z, 0, 0, 0, 1 }));
            return oBlock.Entities.SelectMany(id => ((Entity)id.Obj).Geo()).Select(oPc => oPc.Transform(oXf)).ToList();
        }
        internal override void Transform(Xf xf)
        {
            _Position = xf.P(_Position);
            _Rotation += xf.Rotation;
            _ScaleFactors = new Scale3d(_ScaleFactors.X * xf.Scale, _ScaleFactors.Y * xf.Scale * (xf.IsMirror ? -1 : 1), _ScaleFactors.Z * xf.Scale);
        }
    }

    public partial class DBText : Entity
    {
        private string _TextString = "";
        private double _Height, _Rotation;
        private Point3d _Position, _AlignmentPoint;
        private AttachmentPoint _Justify;
        public string TextString { get => _TextString; set => Set(ref _TextString, value); }
        public double Height { get => _Height; set => Set(ref _Height, value); }
        public double Rotation { get => _Rotation; set => Set(ref _Rotation, value); }
        public Point3d Position { get => _Position; set => Set(ref _Position, value); }
        public Point3d AlignmentPoint { get => _AlignmentPoint; set => Set(ref _AlignmentPoint, value); }
        public AttachmentPoint Justify { get => _Justify; set => Set(ref _Justify, value); }
        internal override void Transform(Xf xf)
        {
            _Position = xf.P(_Position);
            _AlignmentPoint = xf.P(_AlignmentPoint);
            _Height *= xf.Scale;
            _Rotation += xf.Rotation;
        }
    }

    // a hatch keeps a copy of its boundaries' geometry
    public partial class Hatch : Entity
    {
        private List<Pc> _Loops = new List<Pc>();
        private bool _Associative;
        private string _PatternName = "";
        public bool Associative { get => _Associative; set => Set(ref _Associative, value); }
        public string PatternName => _PatternName;
        /// <summary>
        /// The pattern type argument is ignored in this stub, and only the name is kept. AutoCAD
        /// also stores the type.
        /// </summary>
        public void SetHatchPattern(HatchPatternType patType, string patName)
        {
            AssertWriteEnabled();
            _PatternName = patName;
        }
        /// <summary>
        /// The loop type is ignored, and every loop's pieces go into one shared list, copied at the
        /// time of the call. AutoCAD keeps each loop apart with its type.
        /// </summary>
        public void AppendLoop(HatchLoopTypes loopType, ObjectIdCollection dbObjIds)
        {
            AssertWriteEnabled();
            foreach (ObjectId id in dbObjIds) _Loops.AddRange(((Entity)id.Obj).Geo());
        }
        internal override List<Pc> Geo() => new List<Pc>(_Loops);
        internal override void Transform(Xf xf) => _Loops = _Loops.Select(oPc => oPc.Transform(xf)).ToList();
    }

    public partial class Viewport : Entity
    {
        // 1 and up in the order of the viewports in their layout's block
        public int Number => (OwnerId.Obj as BlockTableRecord)?.Entities.Where(id => id.Obj is Viewport).ToList().IndexOf(ObjectId) + 1 ?? -1;
    }
}
