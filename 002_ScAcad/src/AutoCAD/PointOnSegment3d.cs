/*
 * Pairs a point found on one polyline segment's geometry with that segment, and turns it into a
 * parameter along the whole polyline.
 */
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD {

	public struct PointOnSegment3d {

		PointOnCurve3d _Curve;
		PlineSegment _Segment;
		/// <summary>
		/// False only for a default-constructed value, since both the constructor and SetData set
		/// it to true.
		/// </summary>
		bool _ContainsResult;

		public PointOnCurve3d Curve {
			get {
				return this._Curve;
			}
		}

		public PlineSegment Segment {
			get {
				return this._Segment;
			}
		}

		public bool ContainsResult {
			get {
				return this._ContainsResult;
			}
		}

		/// <summary>
		/// The result is the segment Id plus the fraction along that segment. An arc uses arc
		/// length: Id 2, length 10 and 4 units in give 2.4. A parameter of exactly 1 gives Id + 1,
		/// and a missing curve gives 0.
		/// </summary>
		public double Parameter {
			get {
				if (this._Curve != null) {
					if (this._Curve.Parameter == 1d) return 1d + this._Segment.Id;
					else {
						double dValue = 0d;
						if (this._Segment.IsArc && this._Segment.Length > 0d) {
							dValue = this._Segment.Curve3d.GetLength(0d, this._Curve.Parameter, 0d);
							dValue /= this._Segment.Length;
						} else dValue = Common.Convert.GetRemainder(this._Curve.Parameter);
						return this._Segment.Id + dValue;
					}
				} else return 0d;
			}
		}

		public PointOnSegment3d(PointOnCurve3d oCurve, PlineSegment oSegment) {
			this._ContainsResult = true;
			this._Curve = oCurve;
			this._Segment = oSegment;
		}

		public void SetData(PointOnCurve3d oCurve, PlineSegment oSegment) {
			this._ContainsResult = true;
			this._Curve = oCurve;
			this._Segment = oSegment;
		}
	}
}
