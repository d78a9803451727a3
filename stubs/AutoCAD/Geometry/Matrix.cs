// Stand-in for AutoCAD (not Autodesk code): Matrix3d (4x4 affine transforms), Plane and the point/integer collections.
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Matrix3d
    {
        private double[] _M;
        public Matrix3d(double[] data)
        {
            _M = (double[])data.Clone();
        }
        public double this[int row, int column] => _M == null ? (row == column ? 1 : 0) : _M[row * 4 + column];
        public static Matrix3d Identity => new Matrix3d();
        public static Matrix3d Displacement(Vector3d v) => Affine(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, v);
        public static Matrix3d Scaling(double scale, Point3d center) =>
            Affine(Vector3d.XAxis * scale, Vector3d.YAxis * scale, Vector3d.ZAxis * scale, (center - Point3d.Origin) * (1 - scale));
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis.GetNormal(), c = center - Point3d.Origin;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            Func<Vector3d, Vector3d> rot = v => v * cos + k.CrossProduct(v) * sin + k * (k.DotProduct(v) * (1 - cos));
            return Affine(rot(Vector3d.XAxis), rot(Vector3d.YAxis), rot(Vector3d.ZAxis), c - rot(c));
        }
        public static Matrix3d Mirroring(Plane plane)
        {
            Vector3d n = plane.Normal;
            Func<Vector3d, Vector3d> mir = v => v - n * (2 * n.DotProduct(v));
            return Affine(mir(Vector3d.XAxis), mir(Vector3d.YAxis), mir(Vector3d.ZAxis), n * (2 * n.DotProduct(plane.PointOnPlane - Point3d.Origin)));
        }
        public static Matrix3d PlaneToWorld(Plane plane) => Affine(plane.U, plane.V, plane.Normal, plane.PointOnPlane - Point3d.Origin);
        public static Matrix3d PlaneToWorld(Vector3d normal) => PlaneToWorld(new Plane(Point3d.Origin, normal));
        public static Matrix3d WorldToPlane(Plane plane) => PlaneToWorld(plane).Inverse();
        public static Matrix3d WorldToPlane(Vector3d normal) => PlaneToWorld(normal).Inverse();
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var m = new double[16];
            for (int i = 0; i < 16; i++)
            {
                for (int k = 0; k < 4; k++)
                {
                    m[i] += a[i / 4, k] * b[k, i % 4];
                }
            }
            return new Matrix3d { _M = m };
        }
        public Matrix3d Inverse()
        {
            // Gauss-Jordan elimination with partial pivoting on [A | I].
            var a = new double[4, 8];
            for (int r = 0; r < 4; r++)
            {
                for (int c = 0; c < 4; c++)
                {
                    a[r, c] = this[r, c];
                }
                a[r, r + 4] = 1;
            }
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                {
                    if (Math.Abs(a[r, c]) > Math.Abs(a[p, c]))
                    {
                        p = r;
                    }
                }
                if (a[p, c] == 0)
                {
                    throw new InvalidOperationException("Matrix3d is singular");
                }
                for (int k = 0; k < 8; k++)
                {
                    double t = a[c, k];
                    a[c, k] = a[p, k];
                    a[p, k] = t;
                }
                double d = a[c, c];
                for (int k = 0; k < 8; k++)
                {
                    a[c, k] /= d;
                }
                for (int r = 0; r < 4; r++)
                {
                    double f = a[r, c];
                    if (r != c && f != 0)
                    {
                        for (int k = 0; k < 8; k++)
                        {
                            a[r, k] -= f * a[c, k];
                        }
                    }
                }
            }
            var m = new double[16];
            for (int i = 0; i < 16; i++)
            {
                m[i] = a[i / 4, i % 4 + 4];
            }
            return new Matrix3d { _M = m };
        }
        private static Matrix3d Affine(Vector3d x, Vector3d y, Vector3d z, Vector3d t) => new Matrix3d
        {
            _M = new[] { x.X, y.X, z.X, t.X, x.Y, y.Y, z.Y, t.Y, x.Z, y.Z, z.Z, t.Z, 0, 0, 0, 1.0 }
        };
    }

    public class Plane
    {
        public Plane() : this(Point3d.Origin, Vector3d.ZAxis)
        {
        }
        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin;
            Normal = normal.GetNormal();
            U = Normal.GetPerpendicularVector();
            V = Normal.CrossProduct(U);
        }
        public Point3d PointOnPlane { get; }
        public Vector3d Normal { get; }
        // In-plane axes (AutoCAD's arbitrary axis rule), used for angles and 2d coordinates on the plane.
        internal Vector3d U { get; }
        internal Vector3d V { get; }
    }

    public class Point2dCollection : List<Point2d>
    {
    }

    public class Point3dCollection : List<Point3d>
    {
    }

    public class IntegerCollection : List<int>
    {
    }
}
