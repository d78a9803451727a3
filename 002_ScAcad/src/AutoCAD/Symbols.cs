/*
 * Builds a small set of named block definitions for use as marker symbols and returns their
 * ObjectIds, creating each block only when it is first asked for in a given Database.
 * GetOrCreateSymbol maps a SymbolType to one of the per-shape GetOrCreate methods. Each of those
 * opens the block table for write in its own transaction, returns the existing record when the
 * name is already present, and otherwise draws its geometry around the origin and commits. Shared
 * helpers append entities to the new record, either forcing layer 0 with ByBlock linetype,
 * lineweight, colour and transparency, or keeping the properties the caller set. CreateSolid fills
 * a closed polyline with a solid hatch placed beneath its boundary.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

#pragma warning disable CA1416 // Validate platform compatibility

namespace braraVia.AutoCAD
	{
	public static class Symbols
		{
		/// <summary>
		/// Values are distinct powers of two, but GetOrCreateSymbol matches them one at a time. A
		/// combined value such as Square | Triangle (3) therefore falls to the default branch and
		/// yields ObjectId.Null, as does None.
		/// </summary>
		public enum SymbolType
			{
			None = 0,
			Square = 1,
			Triangle = 2,
			Flag = 4,
			ArrowOpen = 8,
			ArrowFilled = 16,
			ErrorCross = 32,
			ErrorDouble = 64,
			Cross = 128
			}

		/// <summary>
		/// Appends one new entity to the record and registers it with the transaction. With
		/// doSetByBlock false the entity keeps the layer, linetype, lineweight, colour and
		/// transparency the caller set beforehand; otherwise SetByBlock overwrites them first.
		/// </summary>
		private static void AddToBlock( Transaction _tr, BlockTableRecord _btr, Database _db, Entity oEnt, bool doSetByBlock = true )
			{
			if( doSetByBlock ) SetByBlock( _db, oEnt );
			_btr.AppendEntity( oEnt );
			_tr.AddNewlyCreatedDBObject( oEnt, true );
			}

		/// <summary>
		/// Batch form that always forces layer 0 and ByBlock properties. The ByBlock linetype id
		/// and the transparency value are fetched once and shared by every entity in the sequence.
		/// An empty sequence appends nothing.
		/// </summary>
		private static void AddToBlock( Transaction _tr, BlockTableRecord _btr, Database _db, IEnumerable<Entity> lstEnt )
			{
			ObjectId oLayer = _db.LayerZero;
			ObjectId oByBlock = SymbolUtilityServices.GetLinetypeByBlockId( _db );
			LineWeight lwByBlock = LineWeight.ByBlock;
			Autodesk.AutoCAD.Colors.Transparency oTransparency = new( Autodesk.AutoCAD.Colors.TransparencyMethod.ByBlock );

			foreach( var oEnt in lstEnt )
				{
				oEnt.LayerId = oLayer;
				oEnt.LinetypeId = oByBlock;
				oEnt.LineWeight = lwByBlock;
				oEnt.ColorIndex = 0;
				oEnt.Transparency = oTransparency;
				_btr.AppendEntity( oEnt );
				_tr.AddNewlyCreatedDBObject( oEnt, true );
				}
			}

		/// <summary>
		/// Fills the single outermost loop given by lstBound with a predefined Solid hatch inside
		/// _btr and returns that hatch, already added to the transaction. The hatch is appended to
		/// the record before the loop is added, so the boundary ObjectIds must belong to entities
		/// already in the same record. lstBound must hold at least one id, because its first
		/// element is used for the draw order.
		/// </summary>
		private static Hatch CreateSolid( Transaction _tr, BlockTableRecord _btr, Database _db, ObjectIdCollection lstBound )
			{
			Hatch oHatch = new();
			_btr.AppendEntity( oHatch );
			_tr.AddNewlyCreatedDBObject( oHatch, true );
			// SetDatabaseDefaults runs before SetByBlock, so the ByBlock properties applied
			// afterwards are the ones that remain on the hatch.
			oHatch.SetDatabaseDefaults();
			oHatch.SetHatchPattern( HatchPatternType.PreDefined, "Solid" );
			oHatch.AppendLoop( HatchLoopTypes.Outermost, lstBound );

			SetByBlock( _db, oHatch );

			// Moving the hatch below the first boundary keeps the outline drawn on top of the fill
			// instead of being covered by it.
			var oDrawOrder = _tr.GetObject( _btr.DrawOrderTableId, OpenMode.ForWrite ) as DrawOrderTable;
			oDrawOrder.MoveBelow( new( new ObjectId[] { oHatch.ObjectId } ), lstBound[ 0 ] );

			return oHatch;
			}

		/// <summary>
		/// Puts an entity on layer 0 and sets linetype, lineweight, colour and transparency to
		/// ByBlock, so the block reference that inserts the symbol decides how it looks.
		/// </summary>
		private static void SetByBlock( Database _db, Entity oEnt )
			{
			oEnt.LayerId = _db.LayerZero;

			oEnt.LinetypeId = SymbolUtilityServices.GetLinetypeByBlockId( _db );
			oEnt.LineWeight = LineWeight.ByBlock;

			oEnt.ColorIndex = 0; // ByBlock -----------------------------------
			oEnt.Transparency = new Autodesk.AutoCAD.Colors.Transparency( Autodesk.AutoCAD.Colors.TransparencyMethod.ByBlock );
			}

		/// <summary>
		/// Applies the same settings as the single-entity overload to every entity in the sequence,
		/// without appending anything to a record.
		/// </summary>
		private static void SetByBlock( Database _db, IEnumerable<Entity> lstEnt )
			{
			var oLayer = _db.LayerZero;
			var oByBlock = SymbolUtilityServices.GetLinetypeByBlockId( _db );
			var lwByBlock = LineWeight.ByBlock;
			var oTransparency = new Autodesk.AutoCAD.Colors.Transparency( Autodesk.AutoCAD.Colors.TransparencyMethod.ByBlock );

			foreach( var oEnt in lstEnt )
				{
				oEnt.LayerId = oLayer;
				oEnt.LinetypeId = oByBlock;
				oEnt.LineWeight = lwByBlock;
				oEnt.ColorIndex = 0;
				oEnt.Transparency = oTransparency;
				}
			}

		/// <summary>
		/// Dispatches on nSymbol to the matching GetOrCreate method, each of which runs its own
		/// transaction. A null _db is resolved to Docs.CurrentDb here, and the resolved database is
		/// passed on to the callee.
		/// </summary>
		public static ObjectId GetOrCreateSymbol( SymbolType nSymbol, Database _db = null )
			{
			// Stays ObjectId.Null for None and for any value that no case matches.
			ObjectId oBtr = ObjectId.Null;

			if( _db == null ) _db = Docs.CurrentDb;

			switch( nSymbol )
				{
				case SymbolType.ErrorCross: { oBtr = GetOrCreateErrorCross( _db ); break; }
				case SymbolType.ErrorDouble: { oBtr = GetOrCreateErrorDouble( _db ); break; }
				case SymbolType.Flag: { oBtr = GetOrCreateFlag( _db ); break; }
				case SymbolType.Square: { oBtr = GetOrCreateSquare( _db ); break; }
				case SymbolType.Triangle: { oBtr = GetOrCreateTriangle( _db ); break; }
				case SymbolType.ArrowOpen: { oBtr = GetOrCreateArrowOpen( _db ); break; }
				case SymbolType.ArrowFilled: { oBtr = GetOrCreateArrowFilled( _db ); break; }
				case SymbolType.Cross: { oBtr = GetOrCreateCross( _db ); break; }

				default: break;
				}

			return oBtr;
			}

		/// <summary>
		/// Returns the id of block ScErrorCross, building it on first use. The block holds a small
		/// diagonal cross at the origin, a closed outline with rounded corners above it, and a
		/// filled dot and a filled wedge inside that outline. Unlike the simple shapes, these
		/// entities get colour index 250, lineweight 0.00 mm and opaque transparency, while staying
		/// on layer 0 with the ByBlock linetype.
		/// </summary>
		public static ObjectId GetOrCreateErrorCross( Database _db = null )
			{
			if( _db == null ) _db = Docs.CurrentDb;

			ObjectId oBtr;
			using( var oTr = _db.TransactionManager.StartTransaction() )
				{
				// Opening the table for write up front lets the same open table serve both the
				// lookup and a possible Add. An existing block is returned as it is, without
				// checking its contents.
				BlockTable? oBT = oTr.GetObject( _db.BlockTableId, OpenMode.ForWrite ) as BlockTable;
				if( oBT.Has( "ScErrorCross" ) )
					oBtr = oBT[ "ScErrorCross" ];
				else
					{
					BlockTableRecord oBTR = new();
					oBTR.Name = "ScErrorCross";
					Point3d pOriginC1 = new Point3d( 0.0, 0.0, 0.0 );
					oBTR.Origin = pOriginC1;
					// Add returns the new record's id, which is the value the method returns once
					// the transaction commits.
					oBtr = oBT.Add( oBTR );
					oTr.AddNewlyCreatedDBObject( oBTR, true );

					var nColor = 250;

					ObjectId oLayer = _db.LayerZero;
					ObjectId oLinetype = SymbolUtilityServices.GetLinetypeByBlockId( _db );
					LineWeight nLineWeight = LineWeight.LineWeight000;

					// Alpha 255 makes the entities fully opaque instead of following the block
					// reference.
					Autodesk.AutoCAD.Colors.Transparency oTransparency = new( 255 );

					// The two diagonals span 0.2 by 0.2 and cross at the insertion point: one runs
					// from (-0.1,-0.1) to (0.1,0.1), the other from (-0.1,0.1) to (0.1,-0.1).
					Line oLine = new Line( new Point3d( -0.1, -0.1, 0 ), new Point3d( 0.1, 0.1, 0 ) );
					oLine.LayerId = oLayer;
					oLine.LinetypeId = oLinetype;
					oLine.LineWeight = nLineWeight;
					oLine.ColorIndex = nColor;
					oLine.Transparency = oTransparency;
					// Passing false keeps the explicit properties just set; true would let
					// SetByBlock reset them to ByBlock.
					AddToBlock( oTr, oBTR, _db, oLine, false );

					Line oLine2 = new Line( new Point3d( -0.1, +0.1, 0 ), new Point3d( 0.1, -0.1, 0 ) );
					oLine2.LayerId = oLayer;
					oLine2.LinetypeId = oLinetype;
					oLine2.LineWeight = nLineWeight;
					oLine2.ColorIndex = nColor;
					oLine2.Transparency = oTransparency;
					AddToBlock( oTr, oBTR, _db, oLine2, false );

					// Bulge 0.57735 is tan 30 degrees, so each bulged segment is a 120 degree arc.
					// The three short arcs, for example from (0.35,0.3) to (0.391506,0.328109),
					// round the corners. The straight segments between them form the sides, and
					// the last side closes back from (-0.35,0.3) to (0.35,0.3).
					Polyline oPol = new Polyline();
					oPol.AddVertexAt( 0, new Point2d( 0.35, 0.3 ), 0.57735, 0.0, 0.0 );
					oPol.AddVertexAt( 1, new Point2d( 0.391506, 0.328109 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 2, new Point2d( 0.0415064, 1.078109 ), 0.57735, 0.0, 0.0 );
					oPol.AddVertexAt( 3, new Point2d( -0.0415064, 1.078109 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 4, new Point2d( -0.391506, 0.328109 ), 0.57735, 0.0, 0.0 );
					oPol.AddVertexAt( 5, new Point2d( -0.35, 0.3 ), 0.0, 0.0, 0.0 );
					oPol.Closed = true;
					oPol.ConstantWidth = 0.02;
					oPol.LayerId = oLayer;
					oPol.LinetypeId = oLinetype;
					oPol.LineWeight = nLineWeight;
					oPol.ColorIndex = nColor;
					oPol.Transparency = oTransparency;
					AddToBlock( oTr, oBTR, _db, oPol, false );

					// This first solid keeps the ByBlock properties that CreateSolid gave it,
					// whereas the two later solids have the explicit properties set on them
					// afterwards.
					CreateSolid( oTr, oBTR, _db, new ObjectIdCollection( new ObjectId[] { oPol.ObjectId } ) );

					oPol = new Polyline();
					// Two vertices with bulge 1 each give two half circles, so the closed polyline
					// is a full circle of radius 0.0475 centred at (0,0.4).
					oPol.AddVertexAt( 0, new Point2d( 0.0475, 0.4 ), 1, 0, 0 );
					oPol.AddVertexAt( 1, new Point2d( -0.0475, 0.4 ), 1, 0, 0 );
					oPol.Closed = true;
					oPol.ConstantWidth = 0.02;
					oPol.LayerId = oLayer;
					oPol.LinetypeId = oLinetype;
					oPol.LineWeight = nLineWeight;
					oPol.ColorIndex = nColor;
					oPol.Transparency = oTransparency;
					AddToBlock( oTr, oBTR, _db, oPol, false );

					// CreateSolid applies ByBlock, so the explicit properties are set again on the
					// returned hatch to match its boundary.
					var oTmp = CreateSolid( oTr, oBTR, _db, new ObjectIdCollection( new ObjectId[] { oPol.ObjectId } ) );
					oTmp.LayerId = oLayer;
					oTmp.LinetypeId = oLinetype;
					oTmp.LineWeight = nLineWeight;
					oTmp.ColorIndex = nColor;
					oTmp.Transparency = oTransparency;

					oPol = new Polyline();
					// Two straight segments run down to (0,0.5) and back up. The bulge 1 on the
					// last vertex closes the shape with a half circle of radius 0.05 from
					// (0.05,0.8) to (-0.05,0.8); being counterclockwise, it bulges upward above y
					// = 0.8.
					oPol.AddVertexAt( 0, new Point2d( -0.05, 0.8 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 1, new Point2d( 0.0, 0.5 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 2, new Point2d( 0.05, 0.8 ), 1, 0, 0 );
					oPol.Closed = true;
					oPol.ConstantWidth = 0.02;
					oPol.LayerId = oLayer;
					oPol.LinetypeId = oLinetype;
					oPol.LineWeight = nLineWeight;
					oPol.ColorIndex = nColor;
					oPol.Transparency = oTransparency;
					AddToBlock( oTr, oBTR, _db, oPol, false );

					oTmp = CreateSolid( oTr, oBTR, _db, new ObjectIdCollection( new ObjectId[] { oPol.ObjectId } ) );
					oTmp.LayerId = oLayer;
					oTmp.LinetypeId = oLinetype;
					oTmp.LineWeight = nLineWeight;
					oTmp.ColorIndex = nColor;
					oTmp.Transparency = oTransparency;

					oTmp.Dispose();
					oPol.Dispose();
					oBTR.Dispose();
					}
				oBT.Dispose();
				oTr.Commit();
				}

			return oBtr;
			}

		/// <summary>
		/// Builds block ScErrorDouble from the same entities, coordinates and properties as
		/// GetOrCreateErrorCross; only the block name differs. A change made to one shape's
		/// geometry is not picked up by the other.
		/// </summary>
		public static ObjectId GetOrCreateErrorDouble( Database _db = null )
			{
			if( _db == null ) _db = Docs.CurrentDb;

			ObjectId oBtr;
			using( var oTr = _db.TransactionManager.StartTransaction() )
				{
				BlockTable? oBT = oTr.GetObject( _db.BlockTableId, OpenMode.ForWrite ) as BlockTable;
				if( oBT.Has( "ScErrorDouble" ) )
					oBtr = oBT[ "ScErrorDouble" ];
				else
					{
					BlockTableRecord oBTR = new();
					oBTR.Name = "ScErrorDouble";
					Point3d pOriginC1 = new Point3d( 0.0, 0.0, 0.0 );
					oBTR.Origin = pOriginC1;
					oBtr = oBT.Add( oBTR );
					oTr.AddNewlyCreatedDBObject( oBTR, true );

					var nColor = 250;

					ObjectId oLayer = _db.LayerZero;
					ObjectId oLinetype = SymbolUtilityServices.GetLinetypeByBlockId( _db );
					LineWeight nLineWeight = LineWeight.LineWeight000;

					Autodesk.AutoCAD.Colors.Transparency oTransparency = new( 255 );

					Line oLine = new Line( new Point3d( -0.1, -0.1, 0 ), new Point3d( 0.1, 0.1, 0 ) );
					oLine.LayerId = oLayer;
					oLine.LinetypeId = oLinetype;
					oLine.LineWeight = nLineWeight;
					oLine.ColorIndex = nColor;
					oLine.Transparency = oTransparency;
					AddToBlock( oTr, oBTR, _db, oLine, false );

					Line oLine2 = new Line( new Point3d( -0.1, +0.1, 0 ), new Point3d( 0.1, -0.1, 0 ) );
					oLine2.LayerId = oLayer;
					oLine2.LinetypeId = oLinetype;
					oLine2.LineWeight = nLineWeight;
					oLine2.ColorIndex = nColor;
					oLine2.Transparency = oTransparency;
					AddToBlock( oTr, oBTR, _db, oLine2, false );

					Polyline oPol = new Polyline();
					oPol.AddVertexAt( 0, new Point2d( 0.35, 0.3 ), 0.57735, 0.0, 0.0 );
					oPol.AddVertexAt( 1, new Point2d( 0.391506, 0.328109 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 2, new Point2d( 0.0415064, 1.078109 ), 0.57735, 0.0, 0.0 );
					oPol.AddVertexAt( 3, new Point2d( -0.0415064, 1.078109 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 4, new Point2d( -0.391506, 0.328109 ), 0.57735, 0.0, 0.0 );
					oPol.AddVertexAt( 5, new Point2d( -0.35, 0.3 ), 0.0, 0.0, 0.0 );
					oPol.Closed = true;
					oPol.ConstantWidth = 0.02;
					oPol.LayerId = oLayer;
					oPol.LinetypeId = oLinetype;
					oPol.LineWeight = nLineWeight;
					oPol.ColorIndex = nColor;
					oPol.Transparency = oTransparency;
					AddToBlock( oTr, oBTR, _db, oPol, false );

					CreateSolid( oTr, oBTR, _db, new ObjectIdCollection( new ObjectId[] { oPol.ObjectId } ) );

					oPol = new Polyline();
					oPol.AddVertexAt( 0, new Point2d( 0.0475, 0.4 ), 1, 0, 0 );
					oPol.AddVertexAt( 1, new Point2d( -0.0475, 0.4 ), 1, 0, 0 );
					oPol.Closed = true;
					oPol.ConstantWidth = 0.02;
					oPol.LayerId = oLayer;
					oPol.LinetypeId = oLinetype;
					oPol.LineWeight = nLineWeight;
					oPol.ColorIndex = nColor;
					oPol.Transparency = oTransparency;
					AddToBlock( oTr, oBTR, _db, oPol, false );

					var oTmp = CreateSolid( oTr, oBTR, _db, new ObjectIdCollection( new ObjectId[] { oPol.ObjectId } ) );
					oTmp.LayerId = oLayer;
					oTmp.LinetypeId = oLinetype;
					oTmp.LineWeight = nLineWeight;
					oTmp.ColorIndex = nColor;
					oTmp.Transparency = oTransparency;

					oPol = new Polyline();
					oPol.AddVertexAt( 0, new Point2d( -0.05, 0.8 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 1, new Point2d( 0.0, 0.5 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 2, new Point2d( 0.05, 0.8 ), 1, 0, 0 );
					oPol.Closed = true;
					oPol.ConstantWidth = 0.02;
					oPol.LayerId = oLayer;
					oPol.LinetypeId = oLinetype;
					oPol.LineWeight = nLineWeight;
					oPol.ColorIndex = nColor;
					oPol.Transparency = oTransparency;
					AddToBlock( oTr, oBTR, _db, oPol, false );

					oTmp = CreateSolid( oTr, oBTR, _db, new ObjectIdCollection( new ObjectId[] { oPol.ObjectId } ) );
					oTmp.LayerId = oLayer;
					oTmp.LinetypeId = oLinetype;
					oTmp.LineWeight = nLineWeight;
					oTmp.ColorIndex = nColor;
					oTmp.Transparency = oTransparency;

					oTmp.Dispose();
					oPol.Dispose();
					oBTR.Dispose();
					}
				oBT.Dispose();
				oTr.Commit();
				}

			return oBtr;
			}

		/// <summary>
		/// Block ScArrowOpen is two lines that share the origin as one endpoint. Their other ends
		/// come from Points.Polar applied to the origin with the length 2.0 and the angles 180
		/// minus 15 and 180 plus 15 degrees, converted by Angle.Grd2Rad.
		/// </summary>
		public static ObjectId GetOrCreateArrowOpen( Database _db = null )
			{
			if( _db == null ) _db = Docs.CurrentDb;

			ObjectId oBtr;
			using( var oTr = _db.TransactionManager.StartTransaction() )
				{
				BlockTable? oBT = oTr.GetObject( _db.BlockTableId, OpenMode.ForWrite ) as BlockTable;
				if( oBT.Has( "ScArrowOpen" ) )
					oBtr = oBT[ "ScArrowOpen" ];
				else
					{
					BlockTableRecord oBTR = new();
					oBTR.Name = "ScArrowOpen";
					Point3d pOriginC1 = new Point3d( 0.0, 0.0, 0.0 );
					var p2 = Points.Polar( pOriginC1, Angle.Grd2Rad( 180.0 - 15.0 ), 2.0 );
					var p3 = Points.Polar( pOriginC1, Angle.Grd2Rad( 180.0 + 15.0 ), 2.0 );
					oBTR.Origin = pOriginC1;
					oBtr = oBT.Add( oBTR );
					oTr.AddNewlyCreatedDBObject( oBTR, true );

					Line oLine = new Line( pOriginC1, p2 );
					Line oLine2 = new Line( pOriginC1, p3 );
					// The batch AddToBlock forces layer 0 and ByBlock properties on both lines.
					AddToBlock( oTr, oBTR, _db, new[] { oLine, oLine2 } );

					oLine.Dispose();
					oLine2.Dispose();
					oBTR.Dispose();
					}
				oBT.Dispose();
				oTr.Commit();
				}

			return oBtr;
			}

		/// <summary>
		/// Uses the same angles and length as ScArrowOpen, starting from Point2d.Origin, but as one
		/// closed three-vertex polyline. Because the outline is closed, CreateSolid can fill it.
		/// </summary>
		public static ObjectId GetOrCreateArrowFilled( Database _db = null )
			{
			if( _db == null ) _db = Docs.CurrentDb;

			ObjectId oBtr;
			using( var oTr = _db.TransactionManager.StartTransaction() )
				{
				BlockTable? oBT = oTr.GetObject( _db.BlockTableId, OpenMode.ForWrite ) as BlockTable;
				if( oBT.Has( "ScArrowFilled" ) )
					oBtr = oBT[ "ScArrowFilled" ];
				else
					{
					BlockTableRecord oBTR = new();
					oBTR.Name = "ScArrowFilled";
					oBTR.Origin = new Point3d( 0.0, 0.0, 0.0 );
					oBtr = oBT.Add( oBTR );
					oTr.AddNewlyCreatedDBObject( oBTR, true );

					Polyline oPol = new Polyline();
					oPol.AddVertexAt( 0, Point2d.Origin, 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 1, Points.Polar( Point2d.Origin, Angle.Grd2Rad( 180.0 - 15.0 ), 2.0 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 2, Points.Polar( Point2d.Origin, Angle.Grd2Rad( 180.0 + 15.0 ), 2.0 ), 0.0, 0.0, 0.0 );
					oPol.Closed = true;
					// The boundary must be appended before CreateSolid is called, since the loop
					// is given by its ObjectId within this record.
					AddToBlock( oTr, oBTR, _db, oPol );
					var oH = CreateSolid( oTr, oBTR, _db, new ObjectIdCollection( new ObjectId[] { oPol.ObjectId } ) );
					oH.Dispose();
					oPol.Dispose();
					oBTR.Dispose();
					}
				oBT.Dispose();
				oTr.Commit();
				}

			return oBtr;
			}

		/// <summary>
		/// Block ScCross has two ByBlock diagonals across a 1 by 1 square centred on the insertion
		/// point. One runs from (-0.5,-0.5) to (0.5,0.5), the other from (-0.5,0.5) to (0.5,-0.5).
		/// </summary>
		public static ObjectId GetOrCreateCross( Database _db = null )
			{
			if( _db == null ) _db = Docs.CurrentDb;

			ObjectId oBtr;
			using( var oTr = _db.TransactionManager.StartTransaction() )
				{
				BlockTable? oBT = oTr.GetObject( _db.BlockTableId, OpenMode.ForWrite ) as BlockTable;
				if( oBT.Has( "ScCross" ) )
					oBtr = oBT[ "ScCross" ];
				else
					{
					BlockTableRecord oBTR = new();
					oBTR.Name = "ScCross";
					oBTR.Origin = new Point3d( 0.0, 0.0, 0.0 );
					oBtr = oBT.Add( oBTR );
					oTr.AddNewlyCreatedDBObject( oBTR, true );

					Line oLine = new Line( new Point3d( -0.5, -0.5, 0.0 ), new Point3d( 0.5, +0.5, 0.0 ) );
					Line oLine2 = new Line( new Point3d( -0.5, +0.5, 0.0 ), new Point3d( 0.5, -0.5, 0.0 ) );
					AddToBlock( oTr, oBTR, _db, new[] { oLine, oLine2 } );

					oLine.Dispose();
					oLine2.Dispose();
					oBTR.Dispose();
					}
				oBT.Dispose();
				oTr.Commit();
				}

			return oBtr;
			}

		/// <summary>
		/// Block ScFlag draws a pole from the origin to pEnd, one line from pEnd to pEnd2, a third
		/// line ending at pEnd2, a small cross of two lines at the origin, and an ellipse centred
		/// on the origin. All six entities go through the batch AddToBlock, so they are ByBlock on
		/// layer 0.
		/// </summary>
		public static ObjectId GetOrCreateFlag( Database _db = null )
			{
			if( _db == null ) _db = Docs.CurrentDb;

			ObjectId oBtr; // Bandera con Aspas 0.1 ----------------------------------------------
			using( var oTr = _db.TransactionManager.StartTransaction() )
				{
				BlockTable? oBT = oTr.GetObject( _db.BlockTableId, OpenMode.ForWrite ) as BlockTable;
				if( oBT.Has( "ScFlag" ) )
					oBtr = oBT[ "ScFlag" ];
				else
					{
					BlockTableRecord oBTR = new();
					oBTR.Name = "ScFlag";
					Point3d pOriginC1 = new( 0, 0, 0 );
					// pEnd is derived from the origin with angle 90 and length 1.0, and pEnd2 from
					// pEnd with angle 330 and length 0.4. In each case the angle is converted by
					// Angle.Grd2Rad before being passed to Points.Polar.
					Point3d pEnd = Points.Polar( pOriginC1, Angle.Grd2Rad( 90 ), 1.0 );
					Point3d pEnd2 = Points.Polar( pEnd, Angle.Grd2Rad( 360 - 30 ), 0.4 );
					oBTR.Origin = pOriginC1;
					oBtr = oBT.Add( oBTR );
					oTr.AddNewlyCreatedDBObject( oBTR, true );

					Line oLine = new Line( pOriginC1, pEnd );
					Line oLine2 = new Line( pEnd, pEnd2 );
					Line oLine3 = new Line( Points.Polar( pEnd2, Angle.Grd2Rad( 210 ), 0.4 ), pEnd2 );
					// Each cross line joins two points taken at length 0.1 from the origin, with
					// angles 180 degrees apart: 210 paired with 30, and 150 paired with 330.
					Line oLine4 = new Line( Points.Polar( pOriginC1, Angle.Grd2Rad( 210 ), 0.1 ), Points.Polar( pOriginC1, Angle.Grd2Rad( 30 ), 0.1 ) );
					Line oLine5 = new Line( Points.Polar( pOriginC1, Angle.Grd2Rad( 150 ), 0.1 ), Points.Polar( pOriginC1, Angle.Grd2Rad( 360 - 30 ), 0.1 ) );
					// The major axis vector (0.111,0,0) gives a major radius of 0.111 along X. The
					// ratio 0.7207207... gives a minor radius of 0.111 × 0.7207207 ≈ 0.08. Start 0
					// and end 2π make a full ellipse.
					Ellipse oEll = new( pOriginC1, Angle.WCS.Normal, new Vector3d( 0.111, 0, 0 ), 0.7207207207207207, 0, 2.0 * Math.PI );

					AddToBlock( oTr, oBTR, _db, new Entity[] { oLine, oLine2, oLine3, oLine4, oLine5, oEll } );

					oLine.Dispose();
					oLine2.Dispose();
					oLine3.Dispose();
					oLine4.Dispose();
					oLine5.Dispose();
					oEll.Dispose();
					oBTR.Dispose();
					}
				oBT.Dispose();
				oTr.Commit();
				}

			return oBtr;
			}

		/// <summary>
		/// Block ScFilledSquare, looked up under that name for SymbolType.Square, is a closed 1 by
		/// 1 polyline centred on the insertion point with corners at ±0.5, filled by CreateSolid.
		/// Both the boundary and the hatch are ByBlock on layer 0.
		/// </summary>
		public static ObjectId GetOrCreateSquare( Database _db = null )
			{
			if( _db == null ) _db = Docs.CurrentDb;

			ObjectId oBtr;
			using( var oTr = _db.TransactionManager.StartTransaction() )
				{
				BlockTable? oBT = oTr.GetObject( _db.BlockTableId, OpenMode.ForWrite ) as BlockTable;
				if( oBT.Has( "ScFilledSquare" ) )
					oBtr = oBT[ "ScFilledSquare" ];
				else
					{
					BlockTableRecord oBTR = new();
					oBTR.Name = "ScFilledSquare";
					oBTR.Origin = new Point3d( 0.0, 0.0, 0.0 );
					oBtr = oBT.Add( oBTR );
					oTr.AddNewlyCreatedDBObject( oBTR, true );

					Polyline oPol = new Polyline();
					oPol.AddVertexAt( 0, new Point2d( -0.5, -0.5 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 1, new Point2d( -0.5, 0.5 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 2, new Point2d( 0.5, 0.5 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 3, new Point2d( 0.5, -0.5 ), 0.0, 0.0, 0.0 );
					oPol.Closed = true;
					AddToBlock( oTr, oBTR, _db, oPol );
					var oH = CreateSolid( oTr, oBTR, _db, new ObjectIdCollection( new ObjectId[] { oPol.ObjectId } ) );
					oH.Dispose();
					oPol.Dispose();
					oBTR.Dispose();
					}
				oBT.Dispose();
				oTr.Commit();
				}

			return oBtr;
			}

		/// <summary>
		/// Block ScFilledTriangle has three vertices computed by Points.Polar from Point2d.Origin
		/// at 90, 210 and 330 degrees with length 1.0. The polyline is closed and then filled by
		/// CreateSolid.
		/// </summary>
		public static ObjectId GetOrCreateTriangle( Database _db = null )
			{
			if( _db == null ) _db = Docs.CurrentDb;

			ObjectId oBtr;
			using( var oTr = _db.TransactionManager.StartTransaction() )
				{
				BlockTable? oBT = oTr.GetObject( _db.BlockTableId, OpenMode.ForWrite ) as BlockTable;
				if( oBT.Has( "ScFilledTriangle" ) )
					oBtr = oBT[ "ScFilledTriangle" ];
				else
					{
					BlockTableRecord oBTR = new();
					oBTR.Name = "ScFilledTriangle";
					oBTR.Origin = new Point3d( 0.0, 0.0, 0.0 );
					oBtr = oBT.Add( oBTR );
					oTr.AddNewlyCreatedDBObject( oBTR, true );

					Polyline oPol = new Polyline();
					// Every vertex is inserted at index 0, which pushes the earlier ones back, so
					// the final order is the 330, 210, 90 degree points. For a closed triangle
					// this order affects only the winding direction.
					oPol.AddVertexAt( 0, Points.Polar( Point2d.Origin, Angle.Grd2Rad( 90 ), 1.0 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 0, Points.Polar( Point2d.Origin, Angle.Grd2Rad( 210 ), 1.0 ), 0.0, 0.0, 0.0 );
					oPol.AddVertexAt( 0, Points.Polar( Point2d.Origin, Angle.Grd2Rad( 330 ), 1.0 ), 0.0, 0.0, 0.0 );
					oPol.Closed = true;
					AddToBlock( oTr, oBTR, _db, oPol );
					var oH = CreateSolid( oTr, oBTR, _db, new ObjectIdCollection( new ObjectId[] { oPol.ObjectId } ) );
					oH.Dispose();
					oPol.Dispose();
					oBTR.Dispose();
					}
				oBT.Dispose();
				oTr.Commit();
				}

			return oBtr;
			}
		}
	}
