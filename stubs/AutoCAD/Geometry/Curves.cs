// Stand-in for AutoCAD (not Autodesk code): geometric curves (LineSegment3d/2d, CircularArc3d/2d) with evaluation, closest points, bounds and intersections.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    public class PointOnCurve3d
    {
        internal PointOnCurve3d(Curve3d curve, double parameter)
        {
            Parameter = parameter;
            Point = curve.EvaluatePoint(parameter);
        }
        public double Parameter { get; }
        public Point3d Point { get; }
    }

    public class BoundBlock3d
    {
        private Point3d _Min, _Max;
        internal BoundBlock3d(Point3d min, Point3d max)
        {
            _Min = min;
            _Max = max;
        }
        public Point3d GetMinimumPoint() => _Min;
        public Point3d GetMaximumPoint() => _Max;
    }

    public abstract class Curve3d : IDisposable
    {
        internal Point3d _StartPoint, _EndPoint;
        internal abstract double StartParam { get; }
        internal abstract double EndParam { get; }
        // Curve length per unit of parameter.
        internal abstract double Speed { get; }
        internal abstract Point3d Evaluate(double parameter);
        // Parameter of the point of this (bounded) curve that is closest to the given point.
        internal abstract double GetParameterOf(Point3d point);
        internal abstract double ProjectedParameter(Point3d point, Vector3d direction);
        // Parameters where a coordinate has an inner extreme (for the bounds).
        internal abstract IEnumerable<double> ExtremeParams();
        // Points that may be intersections with the other curve; checked against both curves afterwards.
        internal abstract IEnumerable<Point3d> Crossings(Curve3d other);
        public Point3d StartPoint => _StartPoint;
        public Point3d EndPoint => _EndPoint;
        // the end parameters give the exact end points
        internal Point3d EvaluatePoint(double parameter) => parameter == StartParam ? _StartPoint : parameter == EndParam ? _EndPoint : Evaluate(parameter);
        public BoundBlock3d BoundBlock
        {
            get
            {
                var pts = ExtremeParams().Concat(new[] { StartParam, EndParam }).Select(EvaluatePoint).ToList();
                return new BoundBlock3d(new Point3d(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)),
                    new Point3d(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)));
            }
        }
        public object Clone() => MemberwiseClone();
        /// <summary>
        /// Dispose does nothing in this stub; in AutoCAD it releases the native geometry object
        /// behind the curve.
        /// </summary>
        public void Dispose()
        {
        }
        public PointOnCurve3d GetClosestPointTo(Point3d point) => new PointOnCurve3d(this, GetParameterOf(point));
        public PointOnCurve3d GetProjectedClosestPointTo(Point3d point, Vector3d projectDirection) =>
            new PointOnCurve3d(this, ProjectedParameter(point, projectDirection.GetNormal()));
        /// <summary>
        /// The tolerance argument is ignored here: the length is the parameter span times a
        /// constant speed, which is exact only because lines and arcs are the only curves in this
        /// stub.
        /// </summary>
        public double GetLength(double fromParameter, double toParameter, double tolerance) => Math.Abs(toParameter - fromParameter) * Speed;
        public PointOnCurve3d[] GetSamplePoints(int numSample) => Enumerable.Range(0, numSample)
            .Select(i => new PointOnCurve3d(this, i == 0 ? StartParam : i == numSample - 1 ? EndParam : StartParam + (EndParam - StartParam) * i / (numSample - 1))).ToArray();
        public bool IsOn(Point3d point) => IsOn(point, Tolerance.Global);
        public bool IsOn(Point3d point, Tolerance tolerance) => Distance(point) <= tolerance.EqualPoint;
        public Point3d[] IntersectWith(Curve3d other)
        {
            var ends = new[] { StartPoint, EndPoint, other.StartPoint, other.EndPoint };
            var found = new List<Point3d>();
            foreach (Point3d c in Crossings(other))
            {
                // tolerance grows with the coordinates' size to allow for rounding
                double eps = Tolerance.Global.EqualPoint + 1e-13 * (Math.Abs(c.X) + Math.Abs(c.Y) + Math.Abs(c.Z));
                Point3d p = c;
                foreach (Point3d e in ends)
                {
                    if (e.DistanceTo(c) <= eps)
                    {
                        p = e;
                        break;
                    }
                }
                if (Distance(p) <= eps && other.Distance(p) <= eps && !found.Any(f => f.DistanceTo(p) <= eps))
                {
                    found.Add(p);
                }
            }
            return found.Count == 0 ? null : found.ToArray();
        }
        internal double Distance(Point3d point) => EvaluatePoint(GetParameterOf(point)).DistanceTo(point);
        internal static double Normalize(double angle)
        {
            angle %= 2 * Math.PI;
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
    }

    public class LineSegment3d : Curve3d
    {
        public LineSegment3d() : this(Point3d.Origin, new Point3d(1, 0, 0))
        {
        }
        public LineSegment3d(Point3d startPoint, Point3d endPoint)
        {
            Set(startPoint, endPoint);
        }
        public void Set(Point3d startPoint, Point3d endPoint)
        {
            _StartPoint = startPoint;
            _EndPoint = endPoint;
        }
        internal override double StartParam => 0;
        internal override double EndParam => 1;
        internal override double Speed => _StartPoint.DistanceTo(_EndPoint);
        internal override Point3d Evaluate(double parameter) => _StartPoint + (_EndPoint - _StartPoint) * parameter;
        internal override double GetParameterOf(Point3d point) => ProjectedParameter(point, new Vector3d());
        internal override double ProjectedParameter(Point3d point, Vector3d direction)
        {
            Vector3d d = _EndPoint - _StartPoint, w = point - _StartPoint;
            d -= direction * direction.DotProduct(d);
            w -= direction * direction.DotProduct(w);
            double dd = d.DotProduct(d);
            return dd == 0 ? 0 : Math.Max(0, Math.Min(1, w.DotProduct(d) / dd));
        }
        internal override IEnumerable<double> ExtremeParams() => new double[0];
        internal override IEnumerable<Point3d> Crossings(Curve3d other)
        {
            if (!(other is LineSegment3d line))
            {
                return other.Crossings(this);
            }
            Vector3d d1 = _EndPoint - _StartPoint, d2 = line._EndPoint - line._StartPoint, n = d1.CrossProduct(d2), w = line._StartPoint - _StartPoint;
            double nn = n.DotProduct(n);
            // parallel or coincident lines (and zero length) give no intersection
            if (nn <= 1e-24 * d1.DotProduct(d1) * d2.DotProduct(d2))
            {
                return new Point3d[0];
            }
            return new[] { _StartPoint + d1 * (w.CrossProduct(d2).DotProduct(n) / nn) };
        }
    }

    public class CircularArc3d : Curve3d
    {
        private Point3d _Center;
        private Vector3d _Normal, _Ref;
        private double _Radius, _StartAngle, _EndAngle;
        public CircularArc3d(Point3d startPoint, Point3d pointOnArc, Point3d endPoint)
        {
            Set(startPoint, pointOnArc, endPoint);
        }
        public void Set(Point3d startPoint, Point3d pointOnArc, Point3d endPoint)
        {
            Vector3d u = pointOnArc - startPoint, v = endPoint - startPoint, w = u.CrossProduct(v);
            double ww = w.DotProduct(w);
            _StartAngle = 0;
            _StartPoint = startPoint;
            _EndPoint = endPoint;
            if (ww <= 1e-24 * u.DotProduct(u) * v.DotProduct(v))
            {
                // collinear points (as for a straight polyline segment): a half circle over the chord
                _Normal = Vector3d.ZAxis;
                _Center = startPoint + v / 2;
                _Radius = v.Length / 2;
                _Ref = _Radius == 0 ? Vector3d.XAxis : (startPoint - _Center) / _Radius;
                _EndAngle = Math.PI;
                return;
            }
            // circumcenter of the three points; the arc runs counter-clockwise around the normal
            _Center = startPoint + (w.CrossProduct(u) * v.DotProduct(v) + v.CrossProduct(w) * u.DotProduct(u)) / (2 * ww);
            _Normal = w / Math.Sqrt(ww);
            _Radius = _Center.DistanceTo(startPoint);
            _Ref = (startPoint - _Center) / _Radius;
            _EndAngle = Vector3d.AngleAround(_Ref, endPoint - _Center, _Normal);
        }
        public Point3d Center => _Center;
        public Vector3d Normal => _Normal;
        public double Radius => _Radius;
        public double StartAngle => _StartAngle;
        public double EndAngle => _EndAngle;
        public Plane GetPlane() => new Plane(_Center, _Normal);
        internal override double StartParam => _StartAngle;
        internal override double EndParam => _EndAngle;
        internal override double Speed => _Radius;
        internal override Point3d Evaluate(double parameter) =>
            _Center + (_Ref * Math.Cos(parameter) + _Normal.CrossProduct(_Ref) * Math.Sin(parameter)) * _Radius;
        internal override double GetParameterOf(Point3d point)
        {
            double rel = Normalize(Vector3d.AngleAround(_Ref, point - _Center, _Normal) - _StartAngle);
            if (rel <= _EndAngle - _StartAngle)
            {
                return _StartAngle + rel;
            }
            return point.DistanceTo(StartPoint) <= point.DistanceTo(EndPoint) ? _StartAngle : _EndAngle;
        }
        internal override double ProjectedParameter(Point3d point, Vector3d direction)
        {
            // the point is moved along the direction into the arc's plane
            double dn = direction.DotProduct(_Normal);
            return GetParameterOf(Math.Abs(dn) < 1e-12 ? point : point - direction * ((point - _Center).DotProduct(_Normal) / dn));
        }
        internal override IEnumerable<double> ExtremeParams()
        {
            Vector3d v = _Normal.CrossProduct(_Ref);
            foreach (double t in new[] { Math.Atan2(v.X, _Ref.X), Math.Atan2(v.Y, _Ref.Y), Math.Atan2(v.Z, _Ref.Z) })
            {
                foreach (double a in new[] { t, t + Math.PI })
                {
                    double rel = Normalize(a - _StartAngle);
                    if (rel <= _EndAngle - _StartAngle)
                    {
                        yield return _StartAngle + rel;
                    }
                }
            }
        }
        internal override IEnumerable<Point3d> Crossings(Curve3d other)
        {
            if (other is LineSegment3d line)
            {
                return LineCircle(line.StartPoint, line.EndPoint - line.StartPoint);
            }
            var arc = (CircularArc3d)other;
            Vector3d dir = _Normal.CrossProduct(arc._Normal);
            if (dir.Length > 1e-12)
            {
                // the planes meet in a line along dir; its point that lies on both planes is built from the normals
                double h1 = _Normal.DotProduct(_Center - Point3d.Origin), h2 = arc._Normal.DotProduct(arc._Center - Point3d.Origin), k = _Normal.DotProduct(arc._Normal);
                return LineCircle(Point3d.Origin + (_Normal * (h1 - h2 * k) + arc._Normal * (h2 - h1 * k)) / (1 - k * k), dir);
            }
            Vector3d d = arc._Center - _Center;
            double dist = d.Length;
            if (dist == 0)
            {
                return new Point3d[0];
            }
            double m = (dist * dist + _Radius * _Radius - arc._Radius * arc._Radius) / (2 * dist);
            Point3d p = _Center + d * (m / dist);
            Vector3d e = _Normal.CrossProduct(d).GetNormal() * Math.Sqrt(Math.Max(0, _Radius * _Radius - m * m));
            return new[] { p + e, p - e };
        }
        // Points where the line a + s*d meets this circle (or pierces its plane).
        private IEnumerable<Point3d> LineCircle(Point3d a, Vector3d d)
        {
            double dn = d.DotProduct(_Normal), dd = d.DotProduct(d);
            Vector3d w = a - _Center;
            if (Math.Abs(dn) > 1e-12 * Math.Sqrt(dd))
            {
                return new[] { a - d * (w.DotProduct(_Normal) / dn) };
            }
            if (dd == 0)
            {
                return new Point3d[0];
            }
            double b = w.DotProduct(d), r = Math.Sqrt(Math.Max(0, b * b - dd * (w.DotProduct(w) - _Radius * _Radius)));
            return new[] { a + d * ((-b + r) / dd), a + d * ((-b - r) / dd) };
        }
    }

    public abstract class Curve2d : IDisposable
    {
        internal Curve3d _Curve;
        public bool IsOn(Point2d point) => _Curve.IsOn(To3d(point));
        public void Dispose()
        {
        }
        internal static Point3d To3d(Point2d point) => new Point3d(point.X, point.Y, 0);
    }

    public class LineSegment2d : Curve2d
    {
        public LineSegment2d() : this(Point2d.Origin, new Point2d(1, 0))
        {
        }
        public LineSegment2d(Point2d startPoint, Point2d endPoint)
        {
            _Curve = new LineSegment3d(To3d(startPoint), To3d(endPoint));
        }
        public void Set(Point2d startPoint, Point2d endPoint) => ((LineSegment3d)_Curve).Set(To3d(startPoint), To3d(endPoint));
        public Point2d[] IntersectWith(LineSegment2d line) => _Curve.IntersectWith(line._Curve)?.Select(p => new Point2d(p.X, p.Y)).ToArray();
    }

    public class CircularArc2d : Curve2d
    {
        // bulge: tan(included angle / 4), or with bulgeFlag the arc's height over the chord; positive runs counter-clockwise
        public CircularArc2d(Point2d startPoint, Point2d endPoint, double bulge, bool bulgeFlag)
        {
            Vector2d c = endPoint - startPoint;
            double len = c.Length, h = bulgeFlag ? bulge : bulge * len / 2;
            Point3d mid = new Point3d((startPoint.X + endPoint.X) / 2 + h * c.Y / len, (startPoint.Y + endPoint.Y) / 2 - h * c.X / len, 0);
            _Curve = new CircularArc3d(To3d(startPoint), len == 0 ? To3d(startPoint) : mid, To3d(endPoint));
        }
    }
}
