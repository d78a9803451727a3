/*
 * Keeps a static registry of curves whose errors are shown as transient markers. For each curve,
 * PlineErrorData finds doubled points and self-intersections, and TransientMarkers draws one
 * symbol type for each. Each registered curve's Modified event rebuilds its markers, so they
 * follow edits. Each document holding markers is tracked once and gets a BeginDocumentClose
 * handler that clears its markers; Purge and RemoveAll unhook that handler when the document has
 * none left. Callers use Add, Remove and RemoveAll, and the nested PlineErrorMarker removes itself
 * from _Polylines when removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD {

	public static class PlineErrorMarkerCollection {

		/// <summary>
		/// Documents that currently have the close handler attached; each appears once.
		/// </summary>
		private static List<Autodesk.AutoCAD.ApplicationServices.Document> _Documents = new List<Autodesk.AutoCAD.ApplicationServices.Document>();
		private static List<PlineErrorMarker> _Polylines = new List<PlineErrorMarker>();
		/// <summary>
		/// Color values and symbol size passed to TransientMarkers for all markers.
		/// </summary>
		private static int _ColorCrosses = 20;
		private static int _ColorDoubles = 51;
		private static double _Size = 20d;

		/// <summary>
		/// Holds one curve's id, its last analysis and the ids of its transient markers, which are
		/// needed to remove those markers later.
		/// </summary>
		class PlineErrorMarker {

			private ObjectId _Polyline = ObjectId.Null;
			private List<long> _Markers = new List<long>();
			private PlineErrorData _Data;
			private IntegerCollection _VPorts = null;

			public PlineErrorMarker(Curve oPoly) {
				Database oDbs = oPoly.Database;
				ObjectId nDoubles = Symbols.GetOrCreateErrorDouble(oDbs);
				ObjectId nCrosses = Symbols.GetOrCreateErrorCross(oDbs);
				this.Init(oPoly, nCrosses, nDoubles);
			}

			public PlineErrorMarker(Curve oPoly, ObjectId nCrosses, ObjectId nDoubles) {
				this.Init(oPoly, nCrosses, nDoubles);
			}


			#region Private Methods

			/// <summary>
			/// The curve's handle, as a hex string, is passed with each marker group.
			/// ListOfDoubledPoints decides whether doubled-point markers are drawn, and the markers
			/// themselves are placed at ListOfDistinctedDoubledPoints.
			/// </summary>
			private void CreateMarkers(ObjectId nCrosses, ObjectId nDoubles) {
				string strHandle = this._Polyline.Handle.Value.ToString("X");
				if (this._Data.ListOfDoubledPoints != null && this._Data.ListOfDoubledPoints.Count > 0) this._Markers.AddRange(TransientMarkers.Add(this._Data.ListOfDistinctedDoubledPoints, nDoubles, PlineErrorMarkerCollection._Size, 0d, PlineErrorMarkerCollection._ColorDoubles, true, strHandle, this._VPorts));
				if (this._Data.ListOfSelfIntersectionPoints != null && this._Data.ListOfSelfIntersectionPoints.Count > 0) this._Markers.AddRange(TransientMarkers.Add(this._Data.ListOfSelfIntersectionPoints, nCrosses, PlineErrorMarkerCollection._Size, 0d, PlineErrorMarkerCollection._ColorCrosses, true, strHandle, this._VPorts));
			}

			private void Init(Curve oPoly, ObjectId nCrosses, ObjectId nDoubles) {
				this._Polyline = oPoly.ObjectId;
				this._Data = new PlineErrorData(oPoly);
				// Viewport numbers are captured here and again on each rebuild, so markers go to
				// the viewports present at that moment.
				this._VPorts = View.GetViewportNumbers();

				this.CreateMarkers(nCrosses, nDoubles);

				// Only Remove(Curve) removes this subscription. Remove() leaves it attached, but
				// the guard in OnModified makes it do nothing.
				oPoly.Modified += new EventHandler(this.OnModified);
			}

			private void OnModified(object sender, EventArgs e) {
				// Once Remove() has set the id to Null, later modifications are ignored.
				if (this._Polyline != ObjectId.Null) this.Update(sender as Curve);
			}

			#endregion

			#region Public Properties

			public PlineErrorData Data { get { return this._Data; } }

			/// <summary>
			/// Resolved from the object id on each access rather than stored.
			/// </summary>
			public Autodesk.AutoCAD.ApplicationServices.Document Document { get { return Docs.Get(this._Polyline); } }

			public List<long> Markers { get { return this._Markers; } }

			public ObjectId Polyline { get { return this._Polyline; } }

			#endregion

			#region Public Methods

			public PlineErrorData Update() {
				Database oDbs = this._Polyline.Database;
				return this.Update(Symbols.GetOrCreateErrorCross(oDbs), Symbols.GetOrCreateErrorDouble(oDbs));
			}

			/// <summary>
			/// Opens the curve read-only in its own transaction, for callers that hold only the id.
			/// With a Null id it returns the last data without rebuilding.
			/// </summary>
			public PlineErrorData Update(ObjectId nCrosses, ObjectId nDoubles) {
				if (this._Polyline != ObjectId.Null) {
					using (Transaction tr = Docs.NewTransactionIn(this._Polyline.Database)) {
						Curve oPoly = tr.GetObject(this._Polyline, OpenMode.ForRead) as Curve;
						this._Data = this.Update(oPoly, nCrosses, nDoubles);
						tr.Commit();
					}
				}
				return this._Data;
			}

			void Update(Curve oPoly) {
				Database oDbs = this._Polyline.Database;
				this.Update(oPoly, Symbols.GetOrCreateErrorCross(oDbs), Symbols.GetOrCreateErrorDouble(oDbs));
			}

			PlineErrorData Update(Curve oPoly, ObjectId nCrosses, ObjectId nDoubles) {
				// Old markers are removed before new ones are drawn, so a rebuild leaves no stale
				// symbols. CreateMarkers then refills the list.
				if (this._Markers.Count > 0) TransientMarkers.Remove(this.Document, this._Markers, true);
				this._Markers.Clear();

				this._Data = new PlineErrorData(oPoly);
				this._VPorts = View.GetViewportNumbers();

				this.CreateMarkers(nCrosses, nDoubles);
				TransientMarkers.SetAutoScale(this.Document, true);

				return this._Data;
			}

			/// <summary>
			/// Used when the curve is not at hand. It clears the markers and the id and leaves the
			/// registry, but cannot detach the Modified handler.
			/// </summary>
			public void Remove() {
				if (this._Markers.Count > 0) TransientMarkers.Remove(this.Document, this._Markers, true);
				this._Markers.Clear();
				this._Markers = null;
				this._VPorts = null;
				this._Polyline = ObjectId.Null;

				// This removes the entry from _Polylines, so callers looping over that list must
				// loop over a copy, as RemoveAll does.
				PlineErrorMarkerCollection._Polylines.Remove(this);
			}

			public void Remove(Curve oPoly) {
				// Markers are removed only if TransientMarkers still reports markers for the
				// document.
				if (this._Markers.Count > 0 && TransientMarkers.HasMarkers(this.Document)) TransientMarkers.Remove(this.Document, this._Markers, true);
				this._Markers.Clear();
				this._Markers = null;
				this._VPorts = null;
				// A new delegate with the same target and method compares equal, so this detaches
				// the handler added in Init.
				oPoly.Modified -= new EventHandler(this.OnModified);
				this._Polyline = ObjectId.Null;

				PlineErrorMarkerCollection._Polylines.Remove(this);
			}

			#endregion
		}

		private static void OnClose(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentBeginCloseEventArgs e) {
			if (sender != null) {
				Autodesk.AutoCAD.ApplicationServices.Document oDoc = sender as Autodesk.AutoCAD.ApplicationServices.Document;
				// On close, markers are dropped without opening curves (doRemoveEvents false), and
				// RemoveAll then detaches this close handler.
				PlineErrorMarkerCollection.RemoveAll(oDoc, false);
			}
		}

		#region Private Methods

		/// <summary>
		/// Registers a new marker and attaches the close handler to its document only the first
		/// time that document is seen.
		/// </summary>
		static void Init(PlineErrorMarker oMarker) {
			_Polylines.Add(oMarker);

			Autodesk.AutoCAD.ApplicationServices.Document oDoc = Docs.Get(oMarker.Polyline);
			if (oMarker.Markers.Count > 0) TransientMarkers.SetAutoScale(oDoc, true);
			if (!_Documents.Contains(oDoc)) {
				_Documents.Add(oDoc);
				oDoc.BeginDocumentClose+=new Autodesk.AutoCAD.ApplicationServices.DocumentBeginCloseEventHandler(OnClose);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a curve, or rebuilds its markers if it is already registered, and returns the
		/// current analysis either way. A duplicate add never creates a second entry.
		/// </summary>
		public static PlineErrorData Add(Curve oPoly) {
			PlineErrorMarker oMarker;

			if (!PlineErrorMarkerCollection.Has(oPoly)) {
				oMarker = new PlineErrorMarker(oPoly);
				PlineErrorMarkerCollection.Init(oMarker);
				return oMarker.Data;
			} else {
				oMarker = PlineErrorMarkerCollection.Get(oPoly);
				oMarker.Update();
				return oMarker.Data;
			}
		}

		public static PlineErrorData Add(Curve oPoly, ObjectId nCrosses, ObjectId nDoubles) {
			PlineErrorMarker oMarker;

			if (!PlineErrorMarkerCollection.Has(oPoly)) {
				oMarker = new PlineErrorMarker(oPoly, nCrosses, nDoubles);
				PlineErrorMarkerCollection.Init(oMarker);
				return oMarker.Data;
			} else {
				oMarker = PlineErrorMarkerCollection.Get(oPoly);
				oMarker.Update(nCrosses, nDoubles);
				return oMarker.Data;
			}
		}

		/// <summary>
		/// Lazily evaluated filter over _Polylines; turn it into a list before removing entries.
		/// </summary>
		static IEnumerable<PlineErrorMarker> Get(Autodesk.AutoCAD.ApplicationServices.Document oDoc) {
			return _Polylines.Where<PlineErrorMarker>((oItem) => oItem.Document == oDoc);
		}

		static PlineErrorMarker Get(Curve oPoly) {
			ObjectId nPoly = oPoly.ObjectId;
			// Returns null when the curve is not registered.
			return (_Polylines.Count == 0) ? null : _Polylines.Where<PlineErrorMarker>((oItem) => oItem.Polyline == nPoly).FirstOrDefault<PlineErrorMarker>();
		}

		public static bool Has(Autodesk.AutoCAD.ApplicationServices.Document oDoc) {
			return _Polylines.Exists((oItem) => oItem.Document == oDoc);
		}

		public static bool Has(Curve oPoly) {
			ObjectId nPoly = oPoly.ObjectId;
			return _Polylines.Exists((oItem) => oItem.Polyline == nPoly);
		}

		/// <summary>
		/// Detaches the close handler once a document has no registered curves left.
		/// </summary>
		public static void Purge(Autodesk.AutoCAD.ApplicationServices.Document oDoc) {
			if (!Has(oDoc)) {
				oDoc.BeginDocumentClose-=new Autodesk.AutoCAD.ApplicationServices.DocumentBeginCloseEventHandler(OnClose);
				_Documents.Remove(oDoc);
			}
		}

		public static void Remove(Curve oPoly) {
			if (Has(oPoly)) PlineErrorMarkerCollection.Get(oPoly).Remove(oPoly);
			// Purge runs even when the curve was not registered, so an unused close handler is
			// still detached.
			PlineErrorMarkerCollection.Purge(Docs.Get(oPoly));
		}

		/// <summary>
		/// With doRemoveEvents true, each curve is opened in one shared transaction so its Modified
		/// handler can be detached. With false, only markers and registry entries are dropped. In
		/// both cases the document's close handler is detached at the end.
		/// </summary>
		public static void RemoveAll(Autodesk.AutoCAD.ApplicationServices.Document oDoc, bool doRemoveEvents) {
			if (Has(oDoc)) {
				if (doRemoveEvents) {
					using (Transaction tr = Docs.NewTransactionIn(oDoc)) {
						List<PlineErrorMarker> lstAll = PlineErrorMarkerCollection.Get(oDoc).ToList<PlineErrorMarker>();
						Autodesk.AutoCAD.Runtime.ProgressMeter oProgressor = new Autodesk.AutoCAD.Runtime.ProgressMeter();
						oProgressor.SetLimit(lstAll.Count);
						oProgressor.Start("Ich entferne die Fehlermarkierungen aus der Zeichnung...");

						foreach (PlineErrorMarker nMarker in lstAll) {
							oProgressor.MeterProgress();
							Curve oPoly  = tr.GetObject(nMarker.Polyline, OpenMode.ForRead) as Curve;
							nMarker.Remove(oPoly);
							oPoly.Dispose();
						}

						lstAll.Clear();
						lstAll = null;

						oProgressor.Stop();
						oProgressor.Dispose();
						tr.Commit();
					}
				} else {
					List<PlineErrorMarker> lstAll = PlineErrorMarkerCollection.Get(oDoc).ToList<PlineErrorMarker>();
					Autodesk.AutoCAD.Runtime.ProgressMeter oProgressor = new Autodesk.AutoCAD.Runtime.ProgressMeter();
					oProgressor.SetLimit(lstAll.Count);
					oProgressor.Start("Ich entferne die Fehlermarkierungen aus der Zeichnung...");

					foreach (PlineErrorMarker nMarker in lstAll) {
						oProgressor.MeterProgress();
						nMarker.Remove();
					}

					lstAll.Clear();
					lstAll = null;

					oProgressor.Stop();
					oProgressor.Dispose();
				}				
			}

			if (_Documents.Contains(oDoc)) {
				oDoc.BeginDocumentClose -= new Autodesk.AutoCAD.ApplicationServices.DocumentBeginCloseEventHandler(OnClose);
				_Documents.Remove(oDoc);
			}
		}

		/// <summary>
		/// Clears every marker and detaches the close handler from every tracked document. The
		/// Modified handlers stay attached but do nothing.
		/// </summary>
		public static void RemoveAll() {
			foreach (PlineErrorMarker oMarker in _Polylines.ToList<PlineErrorMarker>()) oMarker.Remove();
			_Polylines.Clear();

			foreach (Autodesk.AutoCAD.ApplicationServices.Document oDoc in _Documents.ToList<Autodesk.AutoCAD.ApplicationServices.Document>()) oDoc.BeginDocumentClose -= new Autodesk.AutoCAD.ApplicationServices.DocumentBeginCloseEventHandler(OnClose);
			_Documents.Clear();
		}		

		#endregion
	}
}
