// Stand-in for AutoCAD (not Autodesk code): curves that evaluate for real: parameters, distances, closest points, area, offsets; lines, arcs, circles, ellipses, splines, polylines (light, 2d, 3d) and vertices.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum Poly2dType
    {
        SimplePoly = 0, FitCurvePoly = 1, QuadSplinePoly = 2, CubicSplinePoly = 3
    }

    public enum Vertex2dType
    {
        SimpleVertex = 0, SplineControlVertex = 1, SplineFitVertex = 2, CurveFitVertex = 3
    }

    public enum Poly3dType
    {
        SimplePoly = 0, QuadSplinePoly = 1, CubicSplinePoly = 2
    }

    public enum Vertex3dType
    {
        SimpleVertex = 0, ControlVertex = 1, FitVertex = 2
    }

    // a curve is computed on its pieces (lines and arcs in parameter order); ellipses and splines on fine pieces, their points exact
    public abstract partial class Curve : Entity
    {
        internal abstract List<Pc> Pieces();
        internal override List<Pc> Geo() => Pieces();
        internal override bool IsClosed => false;
        internal virtual bool IsSmooth => false;
        internal virtual Point3d Eval(double value)
        {
            Pc oPc = PieceAt(value, out double t);
            return oPc.At(t);
        }
        private Pc PieceAt(double value, out double t)
        {
            List<Pc> lstPieces = Pieces();
            double nTol = 1e-9 * Math.Max(1, Math.Abs(EndParam));
            if (lstPieces.Count == 0 || value < lstPieces[0].P0 - nTol || value > lstPieces[lstPieces.Count - 1].P1 + nTol) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            int i = lstPieces.FindIndex(oPc => value <= oPc.P1);
            Pc oPiece = lstPieces[i < 0 ? lstPieces.Count - 1 : i];
            t = oPiece.T(value);
            return oPiece;
        }
        public bool Closed => IsClosed;
        public double StartParam => Pieces().Select(oPc => oPc.P0).FirstOrDefault();
        public double EndParam => Pieces().Select(oPc => oPc.P1).LastOrDefault();
        public Point3d StartPoint => Eval(StartParam);
        public Point3d EndPoint => Eval(EndParam);
        // shoelace over the chords plus the arcs' segments, as if closed
        public virtual double Area
        {
            get
            {
                List<Pc> lstPieces = Pieces();
                double nSum = 0;
                foreach (Pc oPc in lstPieces)
                {
                    nSum += oPc.A.X * oPc.B.Y - oPc.B.X * oPc.A.Y;
                    if (oPc.IsArc) nSum += Math.Sign(oPc.Sw) * oPc.R * oPc.R * (Math.Abs(oPc.Sw) - Math.Sin(Math.Abs(oPc.Sw)));
                }
                if (lstPieces.Count > 0) nSum += lstPieces.Last().B.X * lstPieces[0].A.Y - lstPieces[0].A.X * lstPieces.Last().B.Y;
                return Math.Abs(nSum / 2);
            }
        }
        public Point3d GetPointAtParameter(double value) => Eval(value);
        public double GetDistanceAtParameter(double value)
        {
            PieceAt(value, out double t);
            double nDist = 0;
            foreach (Pc oPc in Pieces())
            {
                if (value >= oPc.P1)
                {
                    nDist += oPc.Length;
                }
                else
                {
                    nDist += oPc.Length * Math.Max(0, oPc.T(value));
                    break;
                }
            }
            return nDist;
        }
        public double GetParameterAtDistance(double value)
        {
            List<Pc> lstPieces = Pieces();
            double nLength = lstPieces.Sum(oPc => oPc.Length);
            if (lstPieces.Count == 0 || value < -1e-9 * Math.Max(1, nLength) || value > nLength + 1e-9 * Math.Max(1, nLength)) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            for (int i = 0; ; i++)
            {
                Pc oPc = lstPieces[i];
                if (value <= oPc.Length || i == lstPieces.Count - 1) return oPc.P(oPc.Length > 0 ? Math.Max(0, Math.Min(1, value / oPc.Length)) : 0);
                value -= oPc.Length;
            }
        }
        public Point3d GetPointAtDist(double value) => Eval(GetParameterAtDistance(value));
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend) => Near(givenPoint, extend).Item2;
        // parameter and point nearest to the given point; an open curve may be extended at its ends
        private Tuple<double, Point3d> Near(Point3d point, bool extend)
        {
            List<Pc> lstPieces = Pieces();
            bool isExt = extend && !IsClosed;
            int nBest = -1;
            double tBest = 0, nDist = double.MaxValue;
            for (int i = 0; i < lstPieces.Count; i++)
            {
                double t = lstPieces[i].Near(point, isExt && i == 0, isExt && i == lstPieces.Count - 1), d = lstPieces[i].At(t).DistanceTo(point);
                if (d < nDist)
                {
                    nBest = i;
                    tBest = t;
                    nDist = d;
                }
            }
            if (nBest < 0) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            Pc oPc = lstPieces[nBest];
            if (!IsSmooth) return Tuple.Create(oPc.P(tBest), oPc.At(tBest));
            // on the exact curve: where the way to the point stands square on the curve
            double nStart = StartParam, nEnd = EndParam, nLo = Math.Max(nStart, 2 * oPc.P0 - oPc.P1), nHi = Math.Min(nEnd, 2 * oPc.P1 - oPc.P0);
            Func<double, double> fnSquare = p => (Eval(p) - point).DotProduct(Derivative(p, nStart, nEnd));
            if (fnSquare(nLo) >= 0) nHi = nLo;
            else if (fnSquare(nHi) <= 0) nLo = nHi;
            for (int k = 0; k < 60 && nHi > nLo; k++)
            {
                if (fnSquare((nLo + nHi) / 2) < 0) nLo = (nLo + nHi) / 2;
                else nHi = (nLo + nHi) / 2;
            }
            // a point on the curve (within the global tolerance) is its own closest point; the parameter alone cannot place it finer
            Point3d pt = Eval(nLo);
            return Tuple.Create(nLo, pt.DistanceTo(point) <= Tolerance.Global.EqualPoint ? point : pt);
        }
        // the pieces moved to their right hand side (outwards on a counterclockwise curve), joined where they meet; gives a polyline
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            // Offsetting a spline gives this polyline of its fine straight chords, unlike AutoCAD,
            // which gives a spline.
            List<Pc> lstPieces = Pieces().Where(oPc => oPc.Length > 0).Select(oPc => oPc.Offset(offsetDist)).ToList();
            int n = lstPieces.Count;
            if (n == 0) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            Func<int, Point3d> fnJoin = i => Join(lstPieces[i], lstPieces[(i + 1) % n]);
            var oPline = new Polyline();
            for (int i = 0; i < n; i++)
            {
                Point3d s = i > 0 ? fnJoin(i - 1) : IsClosed ? fnJoin(n - 1) : lstPieces[0].A, e = i < n - 1 || IsClosed ? fnJoin(i) : lstPieces[n - 1].B;
                oPline.AddVertexAt(i, new Point2d(s.X, s.Y), lstPieces[i].BulgeOf(s, e), 0, 0);
            }
            if (!IsClosed) oPline.AddVertexAt(n, new Point2d(lstPieces[n - 1].B.X, lstPieces[n - 1].B.Y), 0, 0, 0);
            oPline.Closed = IsClosed;
            oPline.Elevation = lstPieces[0].A.Z;
            return new DBObjectCollection { oPline };
        }
        private static Point3d Join(Pc a, Pc b)
        {
            if (a.B.DistanceTo(b.A) < 1e-9) return a.B;
            List<Point3d> lstCuts = Pc.Cut(a, b).Select(o => a.At(o.Item1)).OrderBy(p => p.DistanceTo(a.B)).ToList();
            return lstCuts.Count > 0 ? lstCuts[0] : new Point3d((a.B.X + b.A.X) / 2, (a.B.Y + b.A.Y) / 2, a.B.Z);
        }
        // pieces through vertices with bulges, one parameter per vertex
        internal static List<Pc> Chain(List<Tuple<Point3d, double>> lstVertices, bool isClosed)
        {
            int n = lstVertices.Count;
            var lstPieces = new List<Pc>();
            if (n == 1) lstPieces.Add(Pc.Line(lstVertices[0].Item1, lstVertices[0].Item1, 0, 0));
            for (int i = 0; n > 1 && i < (isClosed ? n : n - 1); i++) lstPieces.Add(Pc.Bulge(lstVertices[i].Item1, lstVertices[(i + 1) % n].Item1, lstVertices[i].Item2, i, i + 1));
            return lstPieces;
        }
        // fine pieces between exact points of a smooth curve, their lengths by Simpson's rule
        internal List<Pc> Sample(double p0, double p1, int n)
        {
            Func<double, double> fnSpeed = p => Derivative(p, p0, p1).Length;
            return Enumerable.Range(0, n).Select(k =>
            {
                double a = p0 + (p1 - p0) * k / n, b = p0 + (p1 - p0) * (k + 1) / n;
                Pc oPc = Pc.Line(Eval(a), Eval(b), a, b);
                oPc.L = (b - a) / 6 * (fnSpeed(a) + 4 * fnSpeed((a + b) / 2) + fnSpeed(b));
                return oPc;
            }).ToList();
        }
        private Vector3d Derivative(double p, double p0, double p1)
        {
            double h = 1e-7 * (p1 - p0), a = Math.Max(p0, p - h), b = Math.Min(p1, p + h);
            return (Eval(b) - Eval(a)) / (b - a);
        }
    }

    public partial class Line : Curve
    {
        private Point3d _StartPoint, _EndPoint;
        public Line(Point3d pointer1, Point3d pointer2)
        {
            _StartPoint = pointer1;
            _EndPoint = pointer2;
        }
        public new Point3d StartPoint { get => _StartPoint; set => Set(ref _StartPoint, value); }
        public new Point3d EndPoint { get => _EndPoint; set => Set(ref _EndPoint, value); }
        internal override List<Pc> Pieces() => new List<Pc> { Pc.Line(_StartPoint, _EndPoint, 0, _StartPoint.DistanceTo(_EndPoint)) };
        internal override void Transform(Xf xf)
        {
            _StartPoint = xf.P(_StartPoint);
            _EndPoint = xf.P(_EndPoint);
        }
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            Pc oPc = Pieces()[0].Offset(offsetDist);
            return new DBObjectCollection { new Line(oPc.A, oPc.B) };
        }
    }

    // arcs and circles lie in plan (normal Z); angles count counterclockwise from X
    public partial class Arc : Curve
    {
        private Point3d _Center;
        private double _Radius, _StartAngle, _EndAngle;
        public Arc(Point3d center, double radius, double startAngle, double endAngle)
        {
            _Center = center;
            _Radius = radius;
            _StartAngle = Norm(startAngle);
            _EndAngle = Norm(endAngle);
        }
        private static double Norm(double angle) => angle - 2 * Math.PI * Math.Floor(angle / (2 * Math.PI));
        public Point3d Center { get => _Center; set => Set(ref _Center, value); }
        public double Radius { get => _Radius; set => Set(ref _Radius, value); }
        public double StartAngle { get => _StartAngle; set => Set(ref _StartAngle, Norm(value)); }
        public double EndAngle { get => _EndAngle; set => Set(ref _EndAngle, Norm(value)); }
        internal override List<Pc> Pieces()
        {
            double nSweep = Norm(_EndAngle - _StartAngle);
            if (nSweep == 0) nSweep = 2 * Math.PI;
            return new List<Pc> { Pc.Arc(_Center, _Radius, _StartAngle, nSweep, _StartAngle, _StartAngle + nSweep) };
        }
        internal override void Transform(Xf xf)
        {
            Point3d c = xf.P(_Center), a = xf.P(StartPoint), b = xf.P(EndPoint);
            _Center = c;
            _Radius *= xf.Scale;
            _StartAngle = Norm(Math.Atan2((xf.IsMirror ? b : a).Y - c.Y, (xf.IsMirror ? b : a).X - c.X));
            _EndAngle = Norm(Math.Atan2((xf.IsMirror ? a : b).Y - c.Y, (xf.IsMirror ? a : b).X - c.X));
        }
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            Pc oPc = Pieces()[0].Offset(offsetDist);
            return new DBObjectCollection { new Arc(_Center, oPc.R, _StartAngle, _EndAngle) };
        }
    }

    public partial class Circle : Curve
    {
        private Point3d _Center;
        private double _Radius;
        /// <summary>
        /// The normal is ignored, so the circle always lies in plan, unlike AutoCAD, which places
        /// it in the plane of the given normal.
        /// </summary>
        public Circle(Point3d center, Vector3d normal, double radius)
        {
            _Center = center;
            _Radius = radius;
        }
        public Point3d Center { get => _Center; set => Set(ref _Center, value); }
        public double Radius { get => _Radius; set => Set(ref _Radius, value); }
        internal override bool IsClosed => true;
        internal override List<Pc> Pieces() => new List<Pc> { Pc.Arc(_Center, _Radius, 0, 2 * Math.PI, 0, 2 * Math.PI) };
        internal override void Transform(Xf xf)
        {
            _Center = xf.P(_Center);
            _Radius *= xf.Scale;
        }
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            Pc oPc = Pieces()[0].Offset(offsetDist);
            return new DBObjectCollection { new Circle(_Center, Vector3d.ZAxis, oPc.R) };
        }
    }

    // parameter p gives center + major axis * cos p + minor axis * sin p
    public partial class Ellipse : Curve
    {
        private Point3d _Center;
        private Vector3d _MajorAxis;
        private double _RadiusRatio, _StartParam, _EndParam;
        private List<Pc> _Pieces;
        /// <summary>
        /// The unit normal is ignored and the minor axis is the major one turned a quarter
        /// counterclockwise in plan, unlike AutoCAD, which builds the ellipse in the plane of the
        /// given normal.
        /// </summary>
        public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
        {
            _Center = center;
            _MajorAxis = majorAxis;
            _RadiusRatio = radiusRatio;
            Func<double, double> fnParam = a => Math.Atan2(Math.Sin(a), radiusRatio * Math.Cos(a));
            _StartParam = fnParam(startAngle);
            _EndParam = fnParam(endAngle);
            if (_StartParam < 0) _StartParam += 2 * Math.PI;
            while (_EndParam <= _StartParam + 1e-12) _EndParam += 2 * Math.PI;
        }
        internal override bool IsSmooth => true;
        internal override bool IsClosed => _EndParam - _StartParam >= 2 * Math.PI - 1e-9;
        internal override Point3d Eval(double value) => _Center + _MajorAxis * Math.Cos(value) + new Vector3d(-_MajorAxis.Y, _MajorAxis.X, 0) * (_RadiusRatio * Math.Sin(value));
        internal override List<Pc> Pieces() => _Pieces ?? (_Pieces = Sample(_StartParam, _EndParam, 256));
        public override double Area => IsClosed ? Math.PI * _MajorAxis.Length * _MajorAxis.Length * _RadiusRatio : base.Area;
        internal override void Transform(Xf xf)
        {
            _Center = xf.P(_Center);
            _MajorAxis = xf.V(_MajorAxis);
            if (xf.IsMirror)
            {
                double nStart = -_EndParam, nShift = 2 * Math.PI * Math.Floor(nStart / (2 * Math.PI));
                _EndParam = -_StartParam - nShift;
                _StartParam = nStart - nShift;
            }
            _Pieces = null;
        }
    }

    // a (non rational) B-spline that runs through its fit points: chord length parameters 0 .. 1, averaged knots
    public partial class Spline : Curve
    {
        private Point3d[] _FitPoints, _ControlPoints;
        private double[] _Knots;
        private int _Degree;
        private List<Pc> _Pieces;
        /// <summary>
        /// The fit tolerance is ignored, so the curve always runs exactly through the fit points,
        /// unlike AutoCAD, which with a nonzero tolerance only passes near them.
        /// </summary>
        public Spline(Point3dCollection fitPoints, int order, double fitTolerance)
        {
            _FitPoints = fitPoints.ToArray();
            int n = _FitPoints.Length - 1;
            if (n < 1) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            int p = _Degree = Math.Max(1, Math.Min(order - 1, n));
            var arrU = new double[n + 1];
            for (int k = 1; k <= n; k++) arrU[k] = arrU[k - 1] + _FitPoints[k].DistanceTo(_FitPoints[k - 1]);
            for (int k = 1; k <= n; k++) arrU[k] = arrU[n] > 0 ? arrU[k] / arrU[n] : (double)k / n;
            _Knots = new double[n + p + 2];
            for (int j = n + 1; j < _Knots.Length; j++) _Knots[j] = 1;
            for (int j = 1; j <= n - p; j++) _Knots[j + p] = arrU.Skip(j).Take(p).Average();
            // solve basis(u_k) * control points = fit points (Gauss with pivoting)
            var a = new double[n + 1, n + 4];
            for (int k = 0; k <= n; k++)
            {
                for (int i = 0; i <= n; i++) a[k, i] = Basis(i, p, arrU[k]);
                a[k, n + 1] = _FitPoints[k].X;
                a[k, n + 2] = _FitPoints[k].Y;
                a[k, n + 3] = _FitPoints[k].Z;
            }
            for (int c = 0; c <= n; c++)
            {
                int r = Enumerable.Range(c, n + 1 - c).OrderByDescending(k => Math.Abs(a[k, c])).First();
                for (int k = 0; k < n + 4; k++)
                {
                    double t = a[c, k];
                    a[c, k] = a[r, k];
                    a[r, k] = t;
                }
                for (r = 0; r <= n; r++)
                {
                    double f = r == c ? 0 : a[r, c] / a[c, c];
                    for (int k = c; k < n + 4 && f != 0; k++) a[r, k] -= f * a[c, k];
                }
            }
            _ControlPoints = Enumerable.Range(0, n + 1).Select(k => new Point3d(a[k, n + 1] / a[k, k], a[k, n + 2] / a[k, k], a[k, n + 3] / a[k, k])).ToArray();
        }
        // Cox-de Boor; the last span includes its end
        private double Basis(int i, int p, double u)
        {
            double[] arrK = _Knots;
            if (p == 0) return arrK[i] <= u && (u < arrK[i + 1] || (u == arrK[i + 1] && u == arrK[arrK.Length - 1] && arrK[i] < u)) ? 1 : 0;
            double a = arrK[i + p] > arrK[i] ? (u - arrK[i]) / (arrK[i + p] - arrK[i]) * Basis(i, p - 1, u) : 0;
            return a + (arrK[i + p + 1] > arrK[i + 1] ? (arrK[i + p + 1] - u) / (arrK[i + p + 1] - arrK[i + 1]) * Basis(i + 1, p - 1, u) : 0);
        }
        public int NumFitPoints => _FitPoints.Length;
        public int NumControlPoints => _ControlPoints.Length;
        internal override bool IsSmooth => true;
        internal override bool IsClosed => _FitPoints[0].DistanceTo(_FitPoints[_FitPoints.Length - 1]) < 1e-10;
        internal override Point3d Eval(double value)
        {
            double u = Math.Max(0, Math.Min(1, value)), x = 0, y = 0, z = 0;
            for (int i = 0; i < _ControlPoints.Length; i++)
            {
                double b = Basis(i, _Degree, u);
                x += b * _ControlPoints[i].X;
                y += b * _ControlPoints[i].Y;
                z += b * _ControlPoints[i].Z;
            }
            return new Point3d(x, y, z);
        }
        internal override List<Pc> Pieces() => _Pieces ?? (_Pieces = Sample(0, 1, Math.Min(4096, 32 * (_ControlPoints.Length - _Degree + 1))));
        internal override void Transform(Xf xf)
        {
            _FitPoints = _FitPoints.Select(xf.P).ToArray();
            _ControlPoints = _ControlPoints.Select(xf.P).ToArray();
            _Pieces = null;
        }
    }

    public partial class Polyline : Curve
    {
        private struct Vertex
        {
            public Point2d Point;
            public double Bulge, StartWidth, EndWidth;
        }
        private List<Vertex> _Vertices = new List<Vertex>();
        private bool _Closed;
        private double _Elevation;
        private Vertex At(int index) => index >= 0 && index < _Vertices.Count ? _Vertices[index] : throw new Runtime.Exception(ErrorStatus.InvalidIndex);
        public int NumberOfVertices => _Vertices.Count;
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            AssertWriteEnabled();
            _Vertices.Insert(Math.Max(0, Math.Min(index, _Vertices.Count)), new Vertex { Point = pt, Bulge = bulge, StartWidth = startWidth, EndWidth = endWidth });
        }
        public Point3d GetPoint3dAt(int value) => new Point3d(At(value).Point.X, At(value).Point.Y, _Elevation);
        public double GetBulgeAt(int index) => At(index).Bulge;
        public new bool Closed { get => _Closed; set => Set(ref _Closed, value); }
        public double Elevation { get => _Elevation; set => Set(ref _Elevation, value); }
        // the width of all segments if they have one; 0 otherwise
        public double ConstantWidth
        {
            get => _Vertices.Count > 0 && _Vertices.All(v => v.StartWidth == _Vertices[0].StartWidth && v.EndWidth == _Vertices[0].StartWidth) ? _Vertices[0].StartWidth : 0;
            set
            {
                AssertWriteEnabled();
                _Vertices = _Vertices.Select(v => new Vertex { Point = v.Point, Bulge = v.Bulge, StartWidth = value, EndWidth = value }).ToList();
            }
        }
        internal override bool IsClosed => _Closed;
        internal override List<Pc> Pieces() => Chain(Enumerable.Range(0, _Vertices.Count).Select(i => Tuple.Create(GetPoint3dAt(i), _Vertices[i].Bulge)).ToList(), _Closed);
        internal override void Transform(Xf xf)
        {
            double nElevation = _Elevation;
            _Vertices = _Vertices.Select(v =>
            {
                Point3d pt = xf.P(new Point3d(v.Point.X, v.Point.Y, nElevation));
                return new Vertex { Point = new Point2d(pt.X, pt.Y), Bulge = xf.IsMirror ? -v.Bulge : v.Bulge, StartWidth = v.StartWidth, EndWidth = v.EndWidth };
            }).ToList();
            _Elevation = xf.P(new Point3d(0, 0, nElevation)).Z;
        }
    }

    // vertices are objects of their own: the polyline hands out their ids (or the vertices themselves while it is not in a database)
    public partial class Polyline2d : Curve, IEnumerable
    {
        private List<Vertex2d> _Vertices = new List<Vertex2d>();
        private bool _Closed;
        private double _Elevation;
        private Poly2dType _PolyType;
        public Poly2dType PolyType { get => _PolyType; set => Set(ref _PolyType, value); }
        public double Elevation { get => _Elevation; set => Set(ref _Elevation, value); }
        public new bool Closed { get => _Closed; set => Set(ref _Closed, value); }
        internal override bool IsClosed => _Closed;
        public ObjectId AppendVertex(Vertex2d vertexToAppend)
        {
            AssertWriteEnabled();
            _Vertices.Add(vertexToAppend);
            return Database == null ? ObjectId.Null : Database.Add(vertexToAppend, ObjectId);
        }
        internal override void OnAdded()
        {
            base.OnAdded();
            _Vertices.Where(v => v.Database == null).ToList().ForEach(v => Database.Add(v, ObjectId));
        }
        // the vertices become the frame (control points) of a uniform quadratic or cubic B-spline, an open one clamped to its end points;
        // its points, splineSegs per span, follow the frame as fit vertices
        public void SplineFit(Poly2dType splineType, int splineSegs)
        {
            AssertWriteEnabled();
            List<Vertex2d> lstFrame = _Vertices.Where(v => !v.IsErased).ToList();
            int p = splineType == Poly2dType.QuadSplinePoly ? 2 : 3;
            if (lstFrame.Count <= p || splineSegs < 1) throw new Runtime.Exception(ErrorStatus.InvalidInput);
            // a closed frame goes on with its first p points
            List<Point3d> lstCtrl = lstFrame.Concat(_Closed ? lstFrame.Take(p) : Enumerable.Empty<Vertex2d>()).Select(v => v.Position).ToList();
            int m = lstCtrl.Count;
            double[] arrKnots = Enumerable.Range(0, m + p + 1).Select(j => _Closed ? j : Math.Max(0, Math.Min(j - p, m - p))).Select(j => (double)j).ToArray();
            lstFrame.ForEach(v => v.VertexType = Vertex2dType.SplineControlVertex);
            for (int k = 0; k <= (m - p) * splineSegs - (_Closed ? 1 : 0); k++)
            {
                // de Boor in the span s that holds u
                double u = arrKnots[p] + (double)k / splineSegs;
                int s = p;
                while (s < m - 1 && u >= arrKnots[s + 1]) s++;
                Point3d[] arrD = lstCtrl.Skip(s - p).Take(p + 1).ToArray();
                for (int r = 1; r <= p; r++)
                    for (int j = p; j >= r; j--)
                        arrD[j] = arrD[j - 1] + (arrD[j] - arrD[j - 1]) * ((u - arrKnots[j + s - p]) / (arrKnots[j + 1 + s - r] - arrKnots[j + s - p]));
                var oFit = new Vertex2d(arrD[p], 0, 0, 0, 0) { VertexType = Vertex2dType.SplineFitVertex };
                _Vertices.Add(oFit);
                if (Database != null) Database.Add(oFit, ObjectId);
            }
            _PolyType = splineType;
        }
        public IEnumerator GetEnumerator() => _Vertices.Where(v => !v.IsErased).Select(v => v.Database == null ? (object)v : v.ObjectId).GetEnumerator();
        // the curve runs through the vertices that are not spline frame points
        internal override List<Pc> Pieces() => Chain(_Vertices.Where(v => !v.IsErased && v.VertexType != Vertex2dType.SplineControlVertex)
            .Select(v => Tuple.Create(new Point3d(v.Position.X, v.Position.Y, _Elevation), v.Bulge)).ToList(), _Closed);
        internal override void Transform(Xf xf)
        {
            foreach (Vertex2d v in _Vertices)
            {
                v.Touch();
                Point3d pt = xf.P(new Point3d(v._Position.X, v._Position.Y, _Elevation));
                v._Position = new Point3d(pt.X, pt.Y, v._Position.Z);
                if (xf.IsMirror) v._Bulge = -v._Bulge;
            }
            _Elevation = xf.P(new Point3d(0, 0, _Elevation)).Z;
        }
    }

    public partial class Vertex2d : Entity
    {
        internal Point3d _Position;
        internal double _Bulge;
        /// <summary>
        /// Start width, end width and tangent are dropped in this stub, unlike AutoCAD, whose
        /// vertex keeps them.
        /// </summary>
        public Vertex2d(Point3d position, double bulge, double startWidth, double endWidth, double tangent)
        {
            _Position = position;
            _Bulge = bulge;
        }
        public Point3d Position { get => _Position; set => Set(ref _Position, value); }
        public double Bulge { get => _Bulge; set => Set(ref _Bulge, value); }
        public Vertex2dType VertexType { get; internal set; }
    }

    public partial class Polyline3d : Curve, IEnumerable
    {
        private List<PolylineVertex3d> _Vertices = new List<PolylineVertex3d>();
        private bool _Closed;
        private Poly3dType _PolyType;
        public Poly3dType PolyType { get => _PolyType; set => Set(ref _PolyType, value); }
        public new bool Closed { get => _Closed; set => Set(ref _Closed, value); }
        internal override bool IsClosed => _Closed;
        public ObjectId AppendVertex(PolylineVertex3d vertexToAppend)
        {
            AssertWriteEnabled();
            _Vertices.Add(vertexToAppend);
            return Database == null ? ObjectId.Null : Database.Add(vertexToAppend, ObjectId);
        }
        internal override void OnAdded()
        {
            base.OnAdded();
            _Vertices.Where(v => v.Database == null).ToList().ForEach(v => Database.Add(v, ObjectId));
        }
        public IEnumerator GetEnumerator() => _Vertices.Where(v => !v.IsErased).Select(v => v.Database == null ? (object)v : v.ObjectId).GetEnumerator();
        internal override List<Pc> Pieces() => Chain(_Vertices.Where(v => !v.IsErased && v.VertexType != Vertex3dType.ControlVertex).Select(v => Tuple.Create(v.Position, 0.0)).ToList(), _Closed);
        internal override void Transform(Xf xf)
        {
            foreach (PolylineVertex3d v in _Vertices)
            {
                v.Touch();
                v._Position = xf.P(v._Position);
            }
        }
    }

    public partial class PolylineVertex3d : Entity
    {
        internal Point3d _Position;
        public PolylineVertex3d(Point3d point)
        {
            _Position = point;
        }
        public Point3d Position { get => _Position; set => Set(ref _Position, value); }
        public Vertex3dType VertexType { get; internal set; }
    }
}
