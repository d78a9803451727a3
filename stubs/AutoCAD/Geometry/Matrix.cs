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
        /// <summary>
        /// A default Matrix3d reads as the identity in this stub, whereas in AutoCAD a default
        /// Matrix3d holds all zeros and the identity is Matrix3d.Identity.
        /// </summary>
        public double this[int row, int column] => _M == null ? (row == column ? 1 : 0) : _M[row * 4 + column];
        public static Matrix3d Displacement(Vector3d v) => Affine(Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, v);
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d k = axis.GetNormal(), c = center - Point3d.Origin;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            Func<Vector3d, Vector3d> rot = v => v * cos + k.CrossProduct(v) * sin + k * (k.DotProduct(v) * (1 - cos));
            return Affine(rot(Vector3d.XAxis), rot(Vector3d.YAxis), rot(Vector3d.ZAxis), c - rot(c));
        }
        private static Matrix3d Affine(Vector3d x, Vector3d y, Vector3d z, Vector3d t) => new Matrix3d
        {
            _M = new[] { x.X, y.X, z.X, t.X, x.Y, y.Y, z.Y, t.Y, x.Z, y.Z, z.Z, t.Z, 0, 0, 0, 1.0 }
        };
    }

    public class Plane
    {
        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin;
            Normal = normal.GetNormal();
            U = Normal.GetPerpendicularVector();
            V = Normal.CrossProduct(U);
        }
        internal Point3d PointOnPlane { get; }
        public Vector3d Normal { get; }
        // In-plane axes (AutoCAD's arbitrary axis rule), used for angles and 2d coordinates on the plane.
        internal Vector3d U { get; }
        internal Vector3d V { get; }
    }

    public class Point2dCollection : List<Point2d>
    {
        public Point2dCollection()
        {
        }
        public Point2dCollection(Point2d[] values) : base(values)
        {
        }
    }

    public class Point3dCollection : List<Point3d>
    {
        public Point3dCollection()
        {
        }
        public Point3dCollection(Point3d[] values) : base(values)
        {
        }
    }

    public class IntegerCollection : List<int>
    {
    }
}
