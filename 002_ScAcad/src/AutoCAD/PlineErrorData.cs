/*
 * Holds the result of checking a curve for repeated vertices and self-intersections, either
 * computed by PlineSegmentCollection from a curve or supplied as two point lists. The counts and
 * HasErrors are derived from those lists, and a null list counts as empty.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
  public struct PlineErrorData
  {
    private Point3dCollection _Doubled;
    private Point3dCollection _Intersect;

    public int DoubledPoints
    {
      get
      {
        if (this._Doubled != null)
          return this._Doubled.Count;
        return 0;
      }
    }

    public int IntersectionPoints
    {
      get
      {
        if (this._Intersect != null)
          return this._Intersect.Count;
        return 0;
      }
    }

    public Point3dCollection ListOfDoubledPoints
    {
      get
      {
        return this._Doubled;
      }
    }

    /// <summary>
    /// Keeps the first occurrence of each point, so [A, B, A] gives [A, B]. Unlike
    /// ListOfDoubledPoints, this never returns null.
    /// </summary>
    public Point3dCollection ListOfDistinctedDoubledPoints
    {
      get
      {
        if (this._Doubled != null && this._Doubled.Count > 0)
        {
          Point3dCollection point3dCollection = new Point3dCollection();
          foreach (Point3d point3d in this._Doubled)
          {
            if (!point3dCollection.Contains(point3d))
              point3dCollection.Add(point3d);
          }
          return point3dCollection;
        }
        return new Point3dCollection();
      }
    }

    public Point3dCollection ListOfSelfIntersectionPoints
    {
      get
      {
        return this._Intersect;
      }
    }

    public bool HasErrors
    {
      get
      {
        return this.NumberOfErrors > 0;
      }
    }

    public int NumberOfErrors
    {
      get
      {
        // Duplicates are counted one by one: 2 doubled points plus 1 intersection give 3.
        return this.DoubledPoints + this.IntersectionPoints;
      }
    }

    public PlineErrorData(Curve oCurve)
    {
      PlineSegmentCollection segmentCollection = new PlineSegmentCollection(oCurve);
      this._Doubled = segmentCollection.DoubledPoints;
      this._Intersect = segmentCollection.SelfIntersects;
    }

    public PlineErrorData(Point3dCollection lstDoubled, Point3dCollection lstSelfIntersect)
    {
      // The collections are stored by reference, so later changes by the caller show through.
      this._Doubled = lstDoubled;
      this._Intersect = lstSelfIntersect;
    }
  }
}
