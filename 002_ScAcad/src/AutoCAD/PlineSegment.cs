using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;

namespace braraVia.AutoCAD
{
    /// <summary>AutoCAD wrapper class for a curve circle or line.</summary>
    public class PlineSegment
    {
        /// <summary>
        /// The setters and Move, Flatten and Reverse reset _Line3d and _Arc3d to match _Start, _End
        /// and _Bulge. For a straight segment the arc only passes through the chord midpoint.
        /// </summary>
        private CircularArc3d _Arc3d;
        private LineSegment3d _Line3d;
        private Point3d _Start;
        private Point3d _End;
        private Double _Bulge;
        private Int32 _Id;

        #region private

        /// <summary>Gets the bulge middle point.</summary>
        private static Point3d _Mid(Point3d _Start, Point3d _End, Double _Bulge)
        {
            // The bulge point sits at the chord midpoint, offset across the chord by |bulge| times
            // half the chord. From (0,0) to (10,0) with bulge 1, the offset is 5 and the point is
            // (5,-5).
            Point3d _Mid = Points.Mid(_Start, _End);
            Double _CurrentAngle = _Start.GetVectorTo(_End).AngleOnPlane(Angle.WCS);
            // A positive bulge turns counter-clockwise, so its arc lies right of start to end. A
            // negative bulge lies left.
            Double _Dir = _CurrentAngle + (_Bulge < 0 ? Math.PI / 2 : -Math.PI / 2);
            Double _Dist = _Start.DistanceTo(_End);
            Double _R = Math.Abs(_Bulge) * (_Dist / 2);
            return Points.Polar(_Mid, _Dir, _R);
        }
        /// <summary>Initialize the curves.</summary>
        private void InitializeCurves()
        {
            _Line3d = new LineSegment3d(this._Start, this._End);
            _Arc3d = new CircularArc3d(this._Start, _Bulge == 0 ? Points.Mid(this._Start, this._End) :
                _Mid(this._Start, this._End, this._Bulge), this._End);
        }
        /// <summary>Updates the curves.</summary>
        private void UpdateCurves()
        {
            _Line3d.Set(this._Start, this._End);
            // With bulge 0, _Mid returns the chord midpoint, so lines need no separate case here.
            _Arc3d.Set(this._Start, _Mid(this._Start, this._End, this._Bulge), this._End);
        }

        #endregion
        #region public

        #region constructors

        /// <summary>Constructs this from a given 3D polyline and a known segment index.</summary>
        public PlineSegment(Curve oPline, Int32 nIndex)
        {
            _Bulge = 0;
            _Id = nIndex;
            // Old-style 2D polylines are walked vertex by vertex. All other curves are read by
            // parameter, where vertex n sits at parameter n.
            Polyline2d _2dPol = oPline as Polyline2d;
            if (_2dPol != null && (_2dPol.PolyType == Poly2dType.SimplePoly || _2dPol.PolyType == Poly2dType.FitCurvePoly))
            {
                // If nIndex is beyond the counted vertices, start, end and bulge keep their
                // defaults: the origin and 0.
                Int32 _Index = 0;
                Point3d _First = new Point3d();
                // Vertices may come as ObjectIds or as objects. Opening through an ObjectId needs
                // an active transaction.
                foreach (Object _Vertex in _2dPol)
                {
                    Vertex2d _Vert;
                    if (_Vertex is ObjectId)
                        _Vert = (Vertex2d)(((ObjectId)_Vertex).GetObject(OpenMode.ForRead));
                    else
                        _Vert = (Vertex2d)_Vertex;
                    // Vertices of other types are skipped and do not advance the index, so nIndex
                    // counts only simple and curve-fit vertices.
                    if (_Vert.VertexType == Vertex2dType.SimpleVertex || _Vert.VertexType == Vertex2dType.CurveFitVertex)
                    {
                        if (_Index == 0)
                            _First = _Vert.Position;
                        if (_Index == nIndex)
                        {
                            _Start = _Vert.Position;
                            _Bulge = _Vert.Bulge;
                            // without a later vertex: a closed polyline ends at its first vertex, an open one where it starts
                            _End = _2dPol.Closed ? _First : _Start;
                        }
                        else
                            if (_Index > nIndex)
                            {
                                _End = _Vert.Position;
                                break;
                            }
                        _Index++;
                    }
                }
            }
            else
            {
                // Convert.ToInt32 rounds, so a fractional end parameter such as 2.5 becomes 2. For
                // an open curve, nIndex equal to it yields a zero-length segment at the last
                // vertex.
                Int32 _Count = System.Convert.ToInt32(oPline.EndParam);
                if (nIndex < _Count)
                {
                    _Start = oPline.GetPointAtParameter(nIndex);
                    _End = oPline.GetPointAtParameter(nIndex + 1);
                }
                else
                    if (nIndex == _Count)
                    {
                        _Start = oPline.GetPointAtParameter(nIndex);
                        _End = oPline.Closed ? oPline.StartPoint : _Start;
                    }
                    else
                    {
                        // An index beyond the end parameter gives a zero-length segment at the
                        // origin.
                        _Start = new Point3d(0, 0, 0);
                        _End = _Start;
                    }
                // Only lightweight polylines supply a bulge here. Every other curve gives straight
                // segments.
                if (oPline is Polyline)
                    _Bulge = ((Polyline)oPline).GetBulgeAt(nIndex);
            }
            // we need to save the points and bulge in case they are changed
            this._Line3d = new LineSegment3d(this._Start, this._End);
            this._Arc3d = new CircularArc3d(this._Start, _Bulge == 0 ? Points.Mid(this._Start, this._End) :
                _Mid(this._Start, this._End, this._Bulge), this._End);
        }
        /// <summary>Constructs this from a given 3D polyline segment and a known index.</summary>
        public PlineSegment(Curve3d oCurveSeg, Int32 nIndex)
        {
            // The given arc object itself is kept, not a copy. Anything that is not an arc must be
            // a LineSegment3d, or the cast throws.
            if (oCurveSeg is CircularArc3d)
            {
                _Arc3d = (CircularArc3d)oCurveSeg;
                _Start = _Arc3d.StartPoint;
                _End = _Arc3d.EndPoint;
                _Line3d = new LineSegment3d(_Start, _End);
                _Bulge = ArcBulge.GetBulge(_Arc3d);
            }
            else
            {
                _Line3d = (LineSegment3d)oCurveSeg;
                _Start = _Line3d.StartPoint;
                _End = _Line3d.EndPoint;
                _Bulge = 0;
                _Arc3d = new CircularArc3d(_Start, Points.Mid(_Start, _End), _End);
            }
            _Id = nIndex;
        }
        /// <summary>Constructs this from a given 3D polyline segment.</summary>
        public PlineSegment(PlineSegment oSeg)
        {
            _Id = oSeg.Id;
            _Start = oSeg.Start;
            _End = oSeg.End;
            _Bulge = oSeg.Bulge;
            // The curves are cloned, so moving or reshaping the copy leaves the source untouched.
            _Line3d = oSeg.Line3d.Clone() as LineSegment3d;
            _Arc3d = oSeg.Arc3d.Clone() as CircularArc3d;
        }
        /// <summary>Constructs this polyline segment from two given points and bulge factor.</summary>
        public PlineSegment(Point3d pStart, Point3d pEnd, PlineSegment oSeg, Int32 nIndex = 0)
        {
            _Id = nIndex;
            _Start = pStart;
            _End = pEnd;
            _Line3d = new LineSegment3d(_Start, _End);
            _Bulge = 0;
            // For an arc source, the bulge is re-derived from the source arc for the new end
            // points.
            if (oSeg.IsArc)
            {
                _Bulge = ArcBulge.GetBulge(pStart, pEnd, oSeg.Arc3d);
                _Arc3d = new CircularArc3d(pStart, _Mid(pStart, pEnd, _Bulge), pEnd);
            }
            else
                _Arc3d = new CircularArc3d(_Start, Points.Mid(_Start, _End), _End);
        }
        /// <summary>Constructs this polyline segment from two given points and bulge factor.</summary>
        public PlineSegment(Point3d pStart, Point3d pEnd, Double nBulge = 0, Int32 nIndex = 0)
        {
            this._Start = pStart;
            this._End = pEnd;
            this._Bulge = nBulge;
            this._Id = nIndex;
            this._Line3d = new LineSegment3d(this._Start, this._End);
            this._Arc3d = new CircularArc3d(this._Start, _Bulge == 0 ? Points.Mid(this._Start, this._End) :
                _Mid(this._Start, this._End, this._Bulge), this._End);
        }
        /// <summary>Constructs a new polyline segment from given 2D points.</summary>
        public PlineSegment(Point2d pStart, Point2d pEnd, Double nBulge = 0, Int32 nIndex = 0)
        {
            // Z is set to 0 for both points.
            _Start = new Point3d(pStart.X, pStart.Y, 0);
            _End = new Point3d(pEnd.X, pEnd.Y, 0);
            _Bulge = nBulge;
            _Id = nIndex;
            _Line3d = new LineSegment3d(_Start, _End);
            _Arc3d = new CircularArc3d(_Start, _Bulge == 0 ? Points.Mid(_Start, _End) : _Mid(_Start, _End, _Bulge), _End);
        }

        #endregion

        #region properties

        /// <summary>Gets the angle (next/positive direction) to end.</summary>
        public Double AngleToEnd { get { return IsZeroLength ? 0 : _Start.GetVectorTo(_End).AngleOnPlane(Angle.WCS); } }

        /// <summary>Gets the angle (next/positive direction) to bulge/mid.</summary>
        public Double AngleToMid { get { return AngleToEnd + (ArcIsClockwise ? Math.PI / 2 : -Math.PI / 2); } }

        /// <summary>The arc angle.</summary>
        public Double ArcAngle { get { return IsArc ? 4 * Math.Atan(_Bulge) : 0; } }

        /// <summary>Gets is the arc is clockwise.</summary>
        public Boolean ArcIsClockwise { get { return _Bulge < 0; } }

        /// <summary>Gets the two dimensional circular arc of this.</summary>
        public CircularArc2d Arc2d
        {
            get
            {
                if (!IsArc)
                    return null;
                return new CircularArc2d(Points.To2d(_Start), Points.To2d(_End), _Bulge, false);
            }
        }

        /// <summary>Gets the three dimensional circular arc of this.</summary>
        public CircularArc3d Arc3d { get { return _Arc3d; } }

        /// <summary>The area of a circular section beginning at the center.</summary>
        public Double Area
        {
            // A_(section) = R² * (φ - sin φ) / 2, where φ is the arc angle in radians
            get
            {
                // This is the area between chord and arc. Bulge 1 on chord 10 gives radius 5 and φ
                // = π, so 25·π/2 ≈ 39.27, half the circle. A negative bulge gives a negative φ and
                // so a negative area.
                if (IsArc)
                {
                    Double _R = Radius, _Fhi = ArcAngle;
                    return _R * _R * (_Fhi - Math.Sin(_Fhi)) / 2;
                }
                return 0;
            }
        }
        /// <summary>Gets or sets the bulge factor.</summary>
        public Double Bulge
        {
            get { return _Bulge; }
            set
            {
                // The end points stay the same, so only the arc is reset. Bulge 0 puts its mid
                // point on the chord.
                _Bulge = value;
                _Arc3d.Set(_Start, _Mid(_Start, _End, value), _End);
            }
        }
        /// <summary>Gets the segment's center.</summary>
        public Point3d Center
        {
            get
            {
                Double cl = ChordLength;
                // Bulge 1 is a half circle, whose center is the chord midpoint. Otherwise i = R −
                // b is the distance from the chord midpoint to the center. Chord 10 with bulge 0.5
                // gives b = 2.5, R = 6.25 and i = 3.75, away from the arc. A bulge above 1 makes i
                // negative, moving the center to the arc's side.
                if (IsArc && _Bulge != 1 && cl > 0)
                {
                    // b: height of the arc over the chord
                    double b = Math.Abs(_Bulge) * (cl / 2);
                    // i = c²/8b + b/2 - b
                    double i = cl * cl / (8 * b) + b / 2 - b;
                    return Points.Polar(this.ChordMid, this.AngleToMid, -i);
                }
                return ChordMid;
            }
        }
        /// <summary>Length of chord.</summary>
        public Double ChordLength { get { return _Start.DistanceTo(_End); } }
        /// <summary>Gets the mid point of the chord.</summary>
        public Point3d ChordMid { get { return Points.Mid(_Start, _End); } }

        /// <summary>Gets the curve of the segment.</summary>
        public Curve2d Curve2d { get { return IsArc ? (Curve2d)Arc2d : Line2d; } }
        /// <summary>Gets the curve of the segment.</summary>
        public Curve3d Curve3d { get { return IsArc ? (Curve3d)Arc3d : (Curve3d)Line3d; } }

        /// <summary>The elevation or third ordinate.</summary>
        public Double Elevation
        {
            get { return _Start.Z; }
            // Setting an elevation moves both end points to that Z.
            set { Flatten(value); }
        }
        /// <summary>Gets or sets the end point.</summary>
        public Point3d End
        {
            get { return _End; }
            set
            {
                _End = value;
                _Line3d.Set(_Start, value);
                // For an arc, the bulge is re-derived from the current arc for the new end point
                // before the arc is reset.
                if (IsArc)
                    _Bulge = ArcBulge.GetBulge(_Start, value, _Arc3d);
                _Arc3d.Set(this._Start, _Mid(this._Start, value, this._Bulge), value);
            }
        }
        /// <summary>Gets the 2 dimensional end point.</summary>
        public Point2d End2d { get { return Points.To2d(_End); } }
        /// <summary>The extents or the top left and bottom right corners.</summary>
        public Extents3d Extents
        {
            get
            {
                BoundBlock3d bBlock = Curve3d.BoundBlock;
                return new Extents3d(bBlock.GetMinimumPoint(), bBlock.GetMaximumPoint());
            }
        }
        
        /// <summary>Gets the closest point on this.</summary>
        public PointOnCurve3d GetClosestPointTo(Point3d ptPoint) { return Curve3d.GetClosestPointTo(ptPoint); }
        /// <summary>Gets the closest point on this, aligned with the current world normal.</summary>
        public PointOnCurve3d GetClosestPointToProjection(Point3d ptPoint)
        {
            return GetClosestPointToProjection(ptPoint, Angle.WCS.Normal);
        }
        /// <summary>Gets the closest point, projected on a plane with the given normal.</summary>
        public PointOnCurve3d GetClosestPointToProjection(Point3d ptPoint, Vector3d projectDirection)
        {
            return Curve3d.GetProjectedClosestPointTo(ptPoint, projectDirection);
        }
        /// <summary>The height of this.</summary>
        public Double Height
        {
            get
            {
                Double cl = ChordLength;
                // This is the sagitta, |bulge| × chord/2. Chord 10 with bulge 0.5 gives 2.5.
                if (IsArc && cl > 0)
                    return Math.Abs(_Bulge) * (cl / 2);
                else
                    return 0;
            }
        }
        /// <summary>The segments index.</summary>
        public Int32 Id { get { return _Id; } }
        /// <summary>Verifies if this segment is an arc or a line.</summary>
        public Boolean IsArc { get { return _Bulge != 0; } }
        /// <summary>Returns true if this is a point.</summary>
        public Boolean IsZeroLength { get { return ChordLength == 0; } }

        /// <summary>Gets the line segment of this object.</summary>
        public LineSegment2d Line2d { get { return new LineSegment2d(Points.To2d(_Start), Points.To2d(_End)); } }
        /// <summary>Gets the line segment of this object.</summary>
        public LineSegment3d Line3d { get { return _Line3d; } }
        /// <summary>The length of the curve.</summary>
        public Double Length
        {
            // http://www.vitutor.com/geometry/curve/l_circle.html

            get
            {
                Double cl = ChordLength;
                if (IsArc && cl > 0)
                {
                    // alpha is half the included angle and C the signed radius. For a negative
                    // bulge both change sign, so L stays positive. Bulge 1 on chord 10 gives π · 5
                    // ≈ 15.71.
                    Double alpha = Math.Atan(_Bulge) * 2;
                    Double arc = alpha * 2;
                    Double C = cl / 2 / Math.Sin(alpha);
                    Double L = arc * C;
                    return L;
                }
                else
                    return cl;
            }
        }
        /// <summary>Gets the mid points on the segments curve.</summary>
        public Point3d Mid { get { return IsArc ? _Mid(_Start, _End, _Bulge) : ChordMid; } }
        /// <summary>The radius of an arc.</summary>
        public Double Radius
        {
            get
            {
                Double cl = ChordLength;
                if (IsArc && cl > 0)
                {
                    Double alpha = Math.Atan(_Bulge) * 2;
                    // A negative bulge makes sin(alpha) negative, hence the absolute value.
                    return Math.Abs(cl / 2 / Math.Sin(alpha));
                }
                else
                    return 0;
            }
        }
        /// <summary>Gets or sets the start point.</summary>
        public Point3d Start
        {
            get { return _Start; }
            set
            {
                _Start = value;
                _Line3d.Set(value, _End);
                // For an arc, the bulge is re-derived from the current arc for the new start point
                // before the arc is reset.
                if (IsArc)
                    _Bulge = ArcBulge.GetBulge(value, _End, _Arc3d);
                _Arc3d.Set(value, _Mid(value, this._End, this._Bulge), this._End);
            }
        }
        /// <summary>Gets the 2 dimensional start point.</summary>
        public Point2d Start2d { get { return Points.To2d(_Start); } }

        /// <summary>Clones this.</summary>
        public PlineSegment Clone()
        {
            PlineSegment _Seg = new PlineSegment(this);
            return _Seg;
        }
        public override Boolean Equals(Object obj)
        {
            Boolean _Eq = false;
            // Direction matters here: a reversed copy is not Equal, while IsEqualTo accepts it.
            if (obj is PlineSegment)
            {
                PlineSegment _Seg = (PlineSegment)obj;
                _Eq =
                    this.Start.Equals(_Seg.Start) &&
                    this.End.Equals(_Seg.End) &&
                    this.Bulge.Equals(_Seg.Bulge);
            }
            return _Eq;
        }
        /// <summary>Flattens the arc or line. The new height is 0 or passed in.</summary>
        public void Flatten(Double nNewHeight = 0)
        {
            _Start = _Start.Add(new Vector3d(0, 0, nNewHeight - _Start.Z));
            _End = _End.Add(new Vector3d(0, 0, nNewHeight - _End.Z));
            UpdateCurves();
        }
        public override int GetHashCode() { return _Start.GetHashCode() ^ _End.GetHashCode() ^ _Bulge.GetHashCode(); }
        /// <summary>Gets line segments that approximate this arc for a given step angle in radians.</summary>
        public List<PlineSegment> GetSegments(Double nAngDif)
        {
            // A zero-length segment gives an empty list.
            List<PlineSegment> _Segs = new List<PlineSegment>();
            if (!IsZeroLength)
            {
                if (IsArc)
                {
                    // Points = round(arc angle / step) + 1. A half circle (π) with a step of π/8
                    // gives 9 points and 8 chords. A step of 0 makes the ratio infinite, and
                    // Convert.ToInt32 throws.
                    Int32 nPointsNeeded = Math.Abs(System.Convert.ToInt32(Math.Round(ArcAngle / nAngDif, 0))) + 1;
                    PointOnCurve3d[] aPts;
                    // Fewer than three sample points, meaning a single chord, fall back to the
                    // plain start-to-end segment.
                    if (nPointsNeeded >= 2 && (aPts = Arc3d.GetSamplePoints(nPointsNeeded)) != null && aPts.Length > 2)
                    {
                        for (Int32 i = 0; i < aPts.Length - 1; i++)
                            _Segs.Add(new PlineSegment(aPts[i].Point, aPts[i + 1].Point));
                    }
                    else
                        _Segs.Add(new PlineSegment(_Start, _End));
                }
                else
                    _Segs.Add(new PlineSegment(_Start, _End));
            }
            return _Segs;
        }
        /// <summary>Gets the intersection on this.</summary>
        public Point3d[] IntersectWith(LineSegment3d oSeg)
        {
            // Library exceptions are caught and turned into null, so callers must handle null.
            try
            {
                if (IsArc)
                    return Arc3d.IntersectWith(oSeg);
                return Line3d.IntersectWith(oSeg);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                String sMsg = ex.Message;
            }
            return null;
        }
        /// <summary>Gets the intersection on this.</summary>
        public Point3d[] IntersectWith(PlineSegment oSeg)
        {
            try
            {
                if (IsArc)
                {
                    if (oSeg.IsArc)
                        return Arc3d.IntersectWith(oSeg.Arc3d);
                    else
                        return Arc3d.IntersectWith(oSeg.Line3d);
                }
                else
                if (oSeg.IsArc)
                    return oSeg.Arc3d.IntersectWith(Line3d);
                else
                    return Line3d.IntersectWith(oSeg.Line3d);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                String sMsg = ex.Message;
            }
            return null;
        }
        /// <summary>Verifies if this is identical to a given segment.</summary>
        /// <remarks>This takes the start and end points but not the height into account.</remarks>
        public Boolean IsEqualTo(PlineSegment oSeg)
        {
            // The reversed form also matches, where start and end swap and the bulge changes sign.
            return
                this.Start.Equals(oSeg.Start) && this.End.Equals(oSeg.End) && this.Bulge.Equals(oSeg.Bulge) ||
                this.Start.Equals(oSeg.End) && this.End.Equals(oSeg.Start) && this.Bulge.Equals(-oSeg.Bulge);
        }
        /// <summary>Verifies if this segment intersects with a given one.</summary>
        public Boolean IsIntersecting(PlineSegment oSeg)
        {
            Point3d[] _Pts = IntersectWith(oSeg);
            return _Pts != null && _Pts.Length > 0;
        }
        /// <summary>Verifies if a given point is on this.</summary>
        public Boolean IsOn(Point2d ptPoint)
        {
            if (ptPoint.IsEqualTo(this.Start2d) || ptPoint.IsEqualTo(this.End2d))
                // must prove intersection on end points
                return true;
            if (IsArc)
                return Arc2d.IsOn(ptPoint);
            else
                return Line2d.IsOn(ptPoint);
        }
        /// <summary>Verifies if this is on a given point.</summary>
        public Boolean IsOn(Point3d ptPoint)
        {
            if (ptPoint.IsEqualTo(_Start) || ptPoint.IsEqualTo(_End))
                return true;
            // An arc is tested with its own tolerance of 1e-7, a line with the default tolerance.
            if (IsArc)
                return Arc3d.IsOn(ptPoint, new Tolerance(1e-07, 1e-07));
            else
                return Line3d.IsOn(ptPoint);
        }
        /// <summary>Checks if this segment can intersect with a tangent at a given Y.</summary>
        public Boolean MeetsOrdinate(Double nY)
        {
            // A half-open test for a horizontal ray at nY: the lower end counts and the upper end
            // does not. For (0,0)-(0,5) and (0,5)-(0,10) at nY = 5, only the second matches, so a
            // shared vertex is counted once. Horizontal segments never match.
            return
                _Start.Y > nY && nY >= _End.Y ||
                _Start.Y <= nY && nY < _End.Y;
        }
        /// <summary>Moves this by a given vector.</summary>
        public void Move(Vector3d oVector)
        {
            _Start = _Start.Add(oVector);
            _End = _End.Add(oVector);
            UpdateCurves();
        }
        /// <summary>Reverses this segment, swaps start and end points.</summary>
        public void Reverse()
        {
            Point3d pTemp = _Start;
            _Start = _End;
            _End = pTemp;
            // Flipping the sign keeps the same arc when it is traced from the other end.
            _Bulge *= -1;
            UpdateCurves();
        }
        internal void SetIndex(Int32 NewId) { _Id = NewId; }
        /// <summary>Sets new points.</summary>
        public void SetPoints(Point3d pStart, Point3d pEnd)
        {
            // Unlike the Start and End setters, the bulge is kept as it is, so the arc scales with
            // the new chord.
            _Start = pStart;
            _End = pEnd;
            _Line3d.Set(pStart, pEnd);
            _Arc3d.Set(pStart, _Mid(pStart, pEnd, _Bulge), pEnd);
        }
        /// <summary>ToString override.</summary>
        public override String ToString()
        {
            return "PlineSegment, Length=" + Length.ToString("0.00") + "; " + (IsArc ?
                "IsArc: B(" + Bulge.ToString("0.00") + ") R(" + Radius.ToString("0.00") + ")" :
                "linear");
        }

        #endregion

        #endregion
    }
}
