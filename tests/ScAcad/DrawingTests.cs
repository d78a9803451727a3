/*
 * Runs the braraVia.AutoCAD and StadtCAD helpers against a throwaway Drawing in each test. The
 * areas covered are symbol and ordinary blocks, layers, moving and erasing entities, finding
 * documents and transactions, extended entity data, extension dictionaries with xrecords, cleanup
 * settings and visual style names. Each test opens a Drawing in a using block, which makes its
 * database the current one for static helpers such as Docs, Layer, Objects and Blocks. A nested
 * Drawing is current until it is disposed, and then the outer one is current again. Open casts an
 * object read within the caller's transaction, and SetXData writes a result buffer in its own
 * committed transaction.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using braraVia.AutoCAD;
using braraVia.StadtCAD;
using Xunit;

namespace Tests.ScAcad
{
    public class DrawingTests
    {
        /// <summary>
        /// The object is opened read-only in the given transaction and then cast, so a wrong T
        /// throws InvalidCastException instead of returning null, and the test fails at that point.
        /// </summary>
        private static T Open<T>(Transaction oTr, ObjectId nId) where T : DBObject
        {
            return (T)oTr.GetObject(nId, OpenMode.ForRead);
        }

        /// <summary>
        /// Replaces the object's whole XData in a separate transaction on the current document,
        /// committed before returning; callers register every application named by a 1001 group
        /// with EED.RegApp first.
        /// </summary>
        private static void SetXData(ObjectId nId, params TypedValue[] arrValues)
        {
            using (Transaction oTr = Docs.NewTransaction)
            {
                oTr.GetObject(nId, OpenMode.ForWrite).XData = new ResultBuffer(arrValues);
                oTr.Commit();
            }
        }

        /// <summary>
        /// Each symbol is requested twice, once for the current drawing and once for dwg.Db, and
        /// both give the same ids, so a second request returns the existing block definition
        /// instead of adding one. The arrIds positions follow lstSymbols: [3] is the square, [4]
        /// the triangle and [5] the open arrow.
        /// </summary>
        [Fact]
        public void SymbolsAreMadeOnceAsByBlockDefinitions()
        {
            using (var dwg = new Drawing())
            {
                var lstSymbols = new[] { Symbols.SymbolType.ErrorCross, Symbols.SymbolType.ErrorDouble, Symbols.SymbolType.Flag, Symbols.SymbolType.Square,
                    Symbols.SymbolType.Triangle, Symbols.SymbolType.ArrowOpen, Symbols.SymbolType.Cross };
                // The expected block names follow the order of lstSymbols; the enum values Square
                // and Triangle map to the names with Filled in them.
                var lstNames = new[] { "ScErrorCross", "ScErrorDouble", "ScFlag", "ScFilledSquare", "ScFilledTriangle", "ScArrowOpen", "ScCross" };
                ObjectId[] arrIds = lstSymbols.Select(nType => Symbols.GetOrCreateSymbol(nType)).ToArray();
                Assert.Equal(arrIds, lstSymbols.Select(nType => Symbols.GetOrCreateSymbol(nType, dwg.Db)));
                // ArrowFilled is kept out of arrIds so the index positions stay as listed, and it
                // is checked on its own at the end.
                ObjectId nFilled = Symbols.GetOrCreateSymbol(Symbols.SymbolType.ArrowFilled);

                // A reference at (10,10) to the open arrow, so that its extents can be measured in
                // model space around a known tip.
                ObjectId nArrow = dwg.Add(new BlockReference(new Point3d(10, 10, 0), arrIds[5]));
                using (Transaction oTr = Docs.NewTransaction)
                {
                    Assert.Equal(lstNames, arrIds.Select(nId => Open<BlockTableRecord>(oTr, nId).Name));
                    // the square: its outline (1 x 1) and a solid hatch drawn below it, both by block
                    BlockTableRecord oSquare = Open<BlockTableRecord>(oTr, arrIds[3]);
                    // The block's entities in enumeration order: index 0 is the outline polyline
                    // and index 1 the hatch.
                    Entity[] arrParts = oSquare.Cast<ObjectId>().Select(nId => Open<Entity>(oTr, nId)).ToArray();
                    Assert.Equal(1, ((Polyline)arrParts[0]).Area, 9);
                    Assert.Equal("Solid", ((Hatch)arrParts[1]).PatternName);
                    // The hatch comes first in the block's draw order, so it is drawn under its
                    // outline.
                    Assert.Equal(arrParts[1].ObjectId, Open<DrawOrderTable>(oTr, oSquare.DrawOrderTableId).GetFullDrawOrder(0)[0]);
                    // Every part has colour index 0 (ByBlock), layer 0 and the ByBlock linetype,
                    // so each reference shows the colour and linetype of wherever it is inserted.
                    Assert.All(arrParts, oPart => Assert.Equal(new object[] { 0, dwg.Db.LayerZero, SymbolUtilityServices.GetLinetypeByBlockId(dwg.Db) },
                        new object[] { oPart.ColorIndex, oPart.LayerId, oPart.LinetypeId }));
                    // the triangle has its corners on the unit circle: area 3/4 * sqrt(3)
                    Polyline oTriangle = Open<Polyline>(oTr, Open<BlockTableRecord>(oTr, arrIds[4]).Cast<ObjectId>().First());
                    // Corners on the unit circle give a side of sqrt 3 and a height of 1.5, so the
                    // area is sqrt 3 * 1.5 / 2 = 0.75 sqrt 3 ≈ 1.299.
                    Assert.Equal(0.75 * Math.Sqrt(3), oTriangle.Area, 9);
                    // the open arrow: two lines of length 2 at 180 +- 15 degrees from its tip
                    Extents3d oExt = Open<Entity>(oTr, nArrow).GeometricExtents;
                    // PI/12 is 15 degrees, so the arms leave the tip at 165 and 195 degrees. The
                    // lower arm ends at (10 - 2 cos 15°, 10 - 2 sin 15°) ≈ (8.068, 9.482), which
                    // is the minimum corner.
                    Assert.Equal(new Point3d(10 - 2 * Math.Cos(Math.PI / 12), 10 - 2 * Math.Sin(Math.PI / 12), 0), oExt.MinPoint);
                    // The upper arm's end sets the top at 10 + 2 sin 15° ≈ 10.518, and the tip
                    // sets the right edge at x 10.
                    Assert.Equal(new Point3d(10, 10 + 2 * Math.Sin(Math.PI / 12), 0), oExt.MaxPoint);
                    // the filled arrow: the open arrow's tip and ends closed (1/2 * 2 * 2 * sin 30 degrees) and filled
                    arrParts = Open<BlockTableRecord>(oTr, nFilled).Cast<ObjectId>().Select(nId => Open<Entity>(oTr, nId)).ToArray();
                    // The filled area is rounded to 9 places so it compares exactly with 1.0
                    // inside an object array, where Assert.Equal takes no precision argument.
                    Assert.Equal(new object[] { "ScArrowFilled", 1.0, "Solid" }, new object[] { Open<BlockTableRecord>(oTr, nFilled).Name, Math.Round(((Polyline)arrParts[0]).Area, 9), ((Hatch)arrParts[1]).PatternName });
                    oTr.Commit();
                }
            }
        }

        /// <summary>
        /// Layer.Init creates a layer or finds one regardless of case, makes it current and clears
        /// locked, frozen and off. DrawnOnLayer with a name moves an entity onto an existing layer,
        /// and without a name it reports the entity's layer.
        /// </summary>
        [Fact]
        public void LayersAreMadeUsableAndCurrentAndEntitiesMovedOnThem()
        {
            using (var dwg = new Drawing())
            {
                ObjectId nLine = dwg.Add(new Line(Point3d.Origin, new Point3d(10, 0, 0)));
                // Init returns the new layer's id and makes it the current layer, as the assertion
                // after it checks.
                ObjectId nWalls = Layer.Init("Walls");
                Assert.Equal(nWalls, dwg.Db.Clayer);
                using (Transaction oTr = Docs.NewTransaction)
                {
                    var oWalls = (LayerTableRecord)oTr.GetObject(nWalls, OpenMode.ForWrite);
                    // Walls is locked, frozen and turned off and layer 0 is locked, so every later
                    // step has to get past these states. A layer whose name contains a vertical
                    // bar is also added, and ListOf leaves it out.
                    oWalls.IsLocked = oWalls.IsFrozen = oWalls.IsOff = true;
                    ((LayerTableRecord)oTr.GetObject(dwg.Db.LayerZero, OpenMode.ForWrite)).IsLocked = true;
                    ((LayerTable)oTr.GetObject(dwg.Db.LayerTableId, OpenMode.ForWrite)).Add(new LayerTableRecord { Name = "Plan|Walls" });
                    // Layer 0 is made current again so that Init("WALLS") later has to make Walls
                    // current on its own.
                    dwg.Db.Clayer = dwg.Db.LayerZero;
                    oTr.Commit();
                }
                // Only layer 0 and Walls are listed, in table order; the barred name is skipped.
                using (Transaction oTr = Docs.NewTransaction)
                    Assert.Equal(new[] { dwg.Db.LayerZero, nWalls }, Layer.ListOf(dwg.Db, oTr));

                // moved from the locked layer 0, which stays locked
                Assert.Equal("0", Layer.DrawnOnLayer(nLine));
                // There is no layer named Roof, so null comes back and the line stays on layer 0.
                Assert.Null(Layer.DrawnOnLayer(nLine, "Roof"));
                // The name matches Walls regardless of case; the call returns the name as it was
                // passed, while the plain read after it gives the layer's own spelling.
                Assert.Equal("walls", Layer.DrawnOnLayer(nLine, "walls"));
                Assert.Equal("Walls", Layer.DrawnOnLayer(nLine));
                Assert.True(Objects.Visible(nLine, false) && !Objects.Visible(nLine));
                // UnLock returns true only when it actually unlocked the layer, so the second call
                // on the already unlocked layer 0 returns false. The first true shows that layer 0
                // was still locked after the move.
                Assert.True(Layer.UnLock(dwg.Db.LayerZero));
                Assert.False(Layer.UnLock(dwg.Db.LayerZero));

                // The other spelling returns the existing id instead of adding a layer, and it
                // also clears lock, freeze and off, as the next transaction checks.
                Assert.Equal(nWalls, Layer.Init("WALLS"));
                Assert.Equal(nWalls, dwg.Db.Clayer);
                using (Transaction oTr = Docs.NewTransaction)
                {
                    var oWalls = Open<LayerTableRecord>(oTr, nWalls);
                    Assert.False(oWalls.IsLocked || oWalls.IsFrozen || oWalls.IsOff);
                    oWalls.UpgradeOpen();
                    oWalls.IsFrozen = true;
                    // Init without a name acts on the current layer, Walls, and thaws it; the
                    // change shows on the record already open in this transaction.
                    Layer.Init();
                    Assert.False(oWalls.IsFrozen);
                    oTr.Commit();
                }
            }
        }

        /// <summary>
        /// Covers layout lookup, bounding boxes, moving and rotating by id, by array or by
        /// collection, intersections with and without a projection plane, owner chains, visibility,
        /// transparency and erasing on a locked layer.
        /// </summary>
        [Fact]
        public void ObjectsAreMeasuredMovedRotatedHiddenAndErased()
        {
            using (var dwg = new Drawing())
            {
                // Pline takes the closed flag and then x, y, bulge triples; here the triples make
                // a closed 10 x 10 square with straight sides.
                ObjectId nSquare = dwg.Add(Drawing.Pline(true, 0, 0, 0, 10, 0, 0, 10, 10, 0, 0, 10, 0));
                ObjectId nLine = dwg.Add(new Line(new Point3d(20, 0, 0), new Point3d(30, 0, 0)));
                Assert.Equal("Model", Objects.DrawnOnLayout(nLine));
                using (Transaction oTr = Docs.NewTransaction)
                {
                    var oText = new DBText();
                    // The PaperSpace block belongs to the first paper layout, so the text reports
                    // Layout1.
                    Blocks.GetOrCreate(BlockTableRecord.PaperSpace, oTr).AppendEntity(oText);
                    oTr.AddNewlyCreatedDBObject(oText, true);
                    // This transaction is never committed, so disposing it undoes the text, and
                    // the text adds nothing to the later extents.
                    Assert.Equal("Layout1", Objects.DrawnOnLayout(oTr, oText));
                }
                // The square reaches (10,10) and the line reaches (30,0), so the combined maximum
                // corner is (30,10).
                Extents3d oExt = Objects.GetBoundingBox(new[] { nSquare, nLine });
                Assert.Equal(new Point3d(30, 10, 0), oExt.MaxPoint);

                // (20,0)-(30,0) moved up by 5, turned a quarter round its start, moved to (5,-5)-(5,5) across the square's bottom
                Objects.Move(nLine, new Point3d(20, 0, 0), new Point3d(20, 5, 0));
                // A quarter turn counterclockwise about (20,5) takes the far end (30,5) to
                // (20,15), so the line becomes vertical.
                Objects.Rotate(new[] { nLine }, new Point3d(20, 5, 0), Math.PI / 2);
                oExt = Objects.GetBoundingBox(nLine, null);
                Assert.Equal(new[] { new Point3d(20, 5, 0), new Point3d(20, 15, 0) }, new[] { oExt.MinPoint, oExt.MaxPoint });
                // The shift is (5,-5) - (20,5) = (-15,-10), which turns (20,5)-(20,15) into
                // (5,-5)-(5,5), crossing the square's bottom side at (5,0).
                Objects.Move(new ObjectIdCollection(new[] { nLine }), new Point3d(20, 5, 0), new Point3d(5, -5, 0));

                // Another drawing is made current, yet StartTransaction(nLine) starts in the
                // database that owns the line, as the TopTransaction check shows.
                using (var other = new Drawing("Other.dwg"))
                using (Transaction oTr = Objects.StartTransaction(nLine))
                {
                    Assert.Same(oTr, dwg.Db.TransactionManager.TopTransaction);
                    Entity oSquare = Open<Entity>(oTr, nSquare), oLine = Open<Entity>(oTr, nLine);
                    Assert.Equal(new[] { new Point3d(5, 0, 0) }, Objects.IntersectWith(oLine, oSquare, Intersect.OnBothOperands));
                    // Lifted 3 units in z, the line no longer meets the square in 3D, so the next
                    // call finds no points.
                    Objects.Move(oLine, Point3d.Origin, new Point3d(0, 0, 3));
                    var lstPoints = new Point3dCollection();
                    Assert.Equal(0, Objects.IntersectWith(oLine, oSquare, Intersect.OnBothOperands, lstPoints));
                    // When both curves are projected onto the XY plane, the single crossing is
                    // found again.
                    Assert.Equal(1, Objects.IntersectWith(oLine, oSquare, Intersect.OnBothOperands, new Plane(Point3d.Origin, Vector3d.ZAxis), lstPoints));
                    // The line's owner is model space, and model space's owner is the block table.
                    Assert.Equal(dwg.Db.BlockTableId, Objects.Owner(Objects.Owner(oLine, oTr), oTr).ObjectId);
                    oTr.Commit();
                }
                Assert.Equal(dwg.Db.BlockTableId, Objects.Owner(Objects.Owner(nLine)));

                Assert.True(Objects.Visible(nLine, false));
                Assert.False(Objects.Visible(nLine));
                // Transparency percentages 0, 50 and 100 give alpha values 255, 127 and 0, so
                // alpha falls as transparency rises; at 50 percent the exact value 127.5 comes out
                // as 127.
                Assert.Equal(new byte[] { 255, 127, 0 }, new[] { 0, 50, 100 }.Select(n => Objects.TransparencyFromPercentage(n).Alpha));

                // an entity on a locked layer is erased all the same and its layer locked again
                using (Transaction oTr = Docs.NewTransaction)
                {
                    ((LayerTableRecord)oTr.GetObject(dwg.Db.LayerZero, OpenMode.ForWrite)).IsLocked = true;
                    oTr.Commit();
                }
                // Erase succeeds even though layer 0 is locked. The true result from UnLock
                // afterwards shows the layer was locked again.
                Assert.True(Objects.Erase(nLine));
                Assert.True(Objects.Erased(nLine));
                Assert.True(Layer.UnLock(dwg.Db.LayerZero));
            }
        }

        /// <summary>
        /// Blocks.GetOrCreate finds definitions regardless of case. An anonymous block whose XData
        /// points back at Door by handle counts as Door for effective names and for GetReferences,
        /// while the Window reference and the plain line do not.
        /// </summary>
        [Fact]
        public void BlocksAreMadeOnceAndTheirReferencesFoundAlsoWhenDynamic()
        {
            using (var dwg = new Drawing())
            {
                ObjectId nDoor = Blocks.GetOrCreate("Door");
                Assert.Equal(nDoor, Blocks.GetOrCreate("DOOR"));
                ObjectId nWindow, nAnonymous;
                using (Transaction oTr = Docs.NewTransaction)
                {
                    BlockTableRecord oDoor = Blocks.GetOrCreate("Door", oTr);
                    foreach (Entity oEnt in new Entity[] { new Line(Point3d.Origin, new Point3d(1, 0, 0)), new Circle(Point3d.Origin, Vector3d.ZAxis, 1) })
                    {
                        oDoor.AppendEntity(oEnt);
                        oTr.AddNewlyCreatedDBObject(oEnt, true);
                    }
                    // Count gives the number of entities in the definition: the line and the
                    // circle.
                    Assert.Equal(2, Blocks.Count(oDoor));
                    nWindow = Blocks.GetOrCreate("Window", oTr).ObjectId;
                    // An anonymous-style name made directly, so that it can act as the copy of a
                    // dynamic block.
                    nAnonymous = Blocks.GetOrCreate("*U1", oTr).ObjectId;
                    oTr.Commit();
                }
                // an anonymous block made from the dynamic block Door names it by handle
                EED.RegApp("AcDbBlockRepBTag");
                // Group 1005 holds Door's handle; GetEffectiveBlockName follows it from the
                // anonymous block back to Door.
                SetXData(nAnonymous, new TypedValue(1001, "AcDbBlockRepBTag"), new TypedValue(1070, 1), new TypedValue(1005, nDoor.Handle.ToString()));
                ObjectId nRef = dwg.Add(new BlockReference(Point3d.Origin, nDoor));
                ObjectId nDynamic = dwg.Add(new BlockReference(new Point3d(5, 0, 0), nAnonymous));
                // A reference to another block plus a plain line, both of which GetReferences has
                // to leave out.
                dwg.Add(new BlockReference(Point3d.Origin, nWindow));
                dwg.Add(new Line(Point3d.Origin, new Point3d(1, 1, 0)));

                using (Transaction oTr = Docs.NewTransaction)
                {
                    Assert.Equal(new[] { "Door", "Door" }, new[] { nRef, nDynamic }.Select(nId => Blocks.GetEffectiveBlockName(Open<BlockReference>(oTr, nId))));
                    // The id overload and the BlockReference overload both resolve to Door's
                    // definition, including for the anonymous reference.
                    Assert.Equal(new[] { nDoor, nDoor }, new[] { Blocks.GetEffectiveBlockTableRecord(nDynamic), Blocks.GetEffectiveBlockTableRecord(Open<BlockReference>(oTr, nRef)) });
                    oTr.Commit();
                }
                // The ids come back in the order they were added: the plain reference first, then
                // the dynamic one.
                Assert.Equal(new[] { nRef, nDynamic }, Blocks.GetReferences(null, "Door", true, null));
                // A name with no definition gives an empty sequence, not null.
                Assert.Empty(Blocks.GetReferences(null, "Gate", true, null));
            }
        }

        /// <summary>
        /// Docs follows the current document: a second Drawing is current until disposed, and then
        /// the first is current again. Docs.Get finds the owning document from an id or an object,
        /// and the transaction properties reflect the current document's top transaction.
        /// </summary>
        [Fact]
        public void DocsNameTheCurrentDrawingItsFolderAndTransactions()
        {
            using (var first = new Drawing("Alt.dwg"))
            {
                // IsLast is true while Alt.dwg is the only open drawing and false once a second
                // one is open.
                Assert.True(Docs.IsLast);
                ObjectId nLine = first.Add(new Line(Point3d.Origin, new Point3d(1, 0, 0)));
                using (var dwg = new Drawing("Plan.dwg"))
                {
                    Assert.Equal(new object[] { dwg.Doc, dwg.Db, dwg.Doc.Editor, dwg.Db.TransactionManager, false },
                        new object[] { Docs.CurrentDoc, Docs.CurrentDb, Docs.CurrentEd, Docs.CurrentTM, Docs.IsLast });
                    // The paths are compared after Dbk.Unix, with '/' separators; CurrentDocDir
                    // ends in a separator.
                    Assert.Equal(dwg.Folder + "/", Dbk.Unix(Docs.CurrentDocDir));
                    Assert.Equal(dwg.Folder + "/Plan.dwg", Dbk.Unix(Docs.CurrentFile));
                    // FullName places a bare file name in the current drawing's folder; this test
                    // never writes Teil.dwg.
                    Assert.Equal(dwg.Folder + "/Teil.dwg", Dbk.Unix(Docs.FullName("Teil.dwg")));
                    // The owning document of an id is found even while another document is
                    // current.
                    Assert.Same(first.Doc, Docs.Get(nLine));
                    Assert.Null(Docs.Get(ObjectId.Null));
                    Assert.Null(Docs.TopTransaction);
                    using (Transaction oTr = Docs.NewTransaction)
                    {
                        Assert.True(Docs.TransactionStarted);
                        Assert.Same(oTr, Docs.TopTransaction);
                        // NewTransactionIn starts a transaction in the given document's database
                        // rather than the current one, so nLine from Alt.dwg can be opened through
                        // it.
                        using (Transaction oIn = Docs.NewTransactionIn(first.Doc))
                            Assert.Same(first.Doc, Docs.Get(oIn.GetObject(nLine, OpenMode.ForRead)));
                    }
                    // Once the using block has disposed the transaction, none is left open.
                    Assert.False(Docs.TransactionStarted);
                }
                // Disposing Plan.dwg makes Alt.dwg current again.
                Assert.Same(first.Doc, Docs.CurrentDoc);
            }
        }

        /// <summary>
        /// XData is read and removed per application: FirstGC1000 gives the first 1000 string of an
        /// application's group, Delete removes one application's group, and DeleteAllOfSc strips
        /// StadtCAD_NT but keeps the Other group.
        /// </summary>
        [Fact]
        public void ExtendedEntityDataOfStadtCadIsReadAndRemoved()
        {
            using (var dwg = new Drawing())
            {
                ObjectId nLine = dwg.Add(new Line(Point3d.Origin, new Point3d(1, 0, 0)));
                EED.RegApp("StadtCAD_NT");
                // RegApp is called both without and with a document, and all three applications
                // are accepted by SetXData afterwards.
                EED.RegApp(dwg.Doc, "UEBERL");
                EED.RegApp(dwg.Doc, "Other");
                // Each group starts with its 1001 application name. StadtCAD_NT holds a 1070
                // integer and then the strings A1 and B2, UEBERL holds one string, and Other holds
                // only an integer.
                SetXData(nLine, new TypedValue(1001, "StadtCAD_NT"), new TypedValue(1070, 3), new TypedValue(1000, "A1"), new TypedValue(1000, "B2"),
                    new TypedValue(1001, "UEBERL"), new TypedValue(1000, "x"), new TypedValue(1001, "Other"), new TypedValue(1070, 1));
                using (Transaction oTr = Docs.NewTransaction)
                {
                    Entity oLine = Open<Entity>(oTr, nLine);
                    // StadtCAD_NT gives A1, skipping the 1070 value before it. Other has no
                    // string, and StadtCAD_OP is not on the line, so both give null.
                    Assert.Equal(new[] { "A1", null, null }, new[] { "StadtCAD_NT", "Other", "StadtCAD_OP" }.Select(strApp => EED.FirstGC1000(oLine, strApp)));
                    Assert.True(EED.Has(oLine, "UEBERL"));
                    // Removing UEBERL leaves the StadtCAD_NT group that came before it.
                    Assert.True(EED.Delete(oLine, "UEBERL") && !EED.Has(oLine, "UEBERL") && EED.Has(oLine, "StadtCAD_NT"));
                    Assert.True(EED.DeleteAllOfSc(oLine));
                    // UEBERL was already removed by Delete, so this check shows that DeleteAllOfSc
                    // took StadtCAD_NT and left Other.
                    Assert.Equal(new[] { false, false, true }, new[] { "StadtCAD_NT", "UEBERL", "Other" }.Select(strApp => EED.Has(oLine, strApp)));
                    oTr.Commit();
                }
            }
        }

        /// <summary>
        /// Extension dictionaries, sub-dictionaries and xrecords are made once, with keys matched
        /// regardless of case, and xrecords keep the type of their first value. A key that holds
        /// the other kind of object gives null or the default, and the key is left as it was.
        /// </summary>
        [Fact]
        public void DictionariesAndXrecordsAreMadeOnceAndHoldTypedValues()
        {
            using (var dwg = new Drawing())
            {
                ObjectId nLine = dwg.Add(new Line(Point3d.Origin, new Point3d(1, 0, 0)));
                using (Transaction oTr = Docs.NewTransaction)
                {
                    // The line is opened for write because adding an extension dictionary requires
                    // it.
                    DBObject oLine = oTr.GetObject(nLine, OpenMode.ForWrite);
                    ObjectId nExt = ExtDic.GetOrCreateExtensionDictionary(oLine);
                    Assert.Equal(nExt, ExtDic.GetOrCreateExtensionDictionary(oLine));
                    DBDictionary oExt = Open<DBDictionary>(oTr, nExt);
                    DBDictionary oSub = ExtDic.GetOrCreateDictionary(oTr, oExt, "Sub");
                    // Lookup ignores case, so SUB finds Sub.
                    Assert.Equal(oSub.ObjectId, ExtDic.GetOrCreateDictionary(oTr, oExt, "SUB").ObjectId);
                    // GetName gives the key under which the dictionary is stored, in its original
                    // spelling.
                    Assert.Equal("Sub", ExtDic.GetName(ExtDic.GetDictionary(oTr, oExt, "Sub")));
                    Assert.Null(ExtDic.GetDictionary(oTr, oExt, "Missing"));

                    // SetFirstValue creates the xrecord under the given key when it is missing;
                    // the overload in the third call writes into an xrecord taken from
                    // GetOrCreateXrecord.
                    ExtDic.SetFirstValue(oTr, oSub, "Width", 2.5);
                    ExtDic.SetFirstValue(oTr, oSub, "Count", (short)3);
                    ExtDic.SetFirstValue(ExtDic.GetOrCreateXrecord(oTr, oSub, "Where"), new Point3d(1, 2, 3));
                    Assert.Equal("Width", ExtDic.GetName(ExtDic.GetXrecord(oTr, oSub, "Width")));
                    Assert.Null(ExtDic.GetXrecord(oTr, oSub, "Missing"));
                    // Values come back with their own types, so the short stays short and the
                    // point stays a Point3d. There is no Name key, so the default Neu is returned.
                    Assert.Equal(new object[] { 2.5, (short)3, new Point3d(1, 2, 3), "Neu" }, new object[] { ExtDic.GetFirstValue(oTr, oSub, "Width", 0.0),
                        ExtDic.GetFirstValue(oTr, oSub, "Count"), ExtDic.GetFirstValue(ExtDic.GetXrecord(oTr, oSub, "Where")), ExtDic.GetFirstValue(oTr, oSub, "Name", "Neu") });
                    // a value of another type than the default's is replaced by the default
                    Assert.Equal(1, ExtDic.GetFirstValue(oTr, oSub, "Width", 1));
                    // Reading Width with an int default has replaced the stored 2.5, so the plain
                    // read of that xrecord now gives 1.
                    Assert.Equal(1, ExtDic.GetFirstValue(ExtDic.GetXrecord(oTr, oSub, "Width")));
                    // a key holding the other kind of object gives none
                    Assert.Null(ExtDic.GetOrCreateXrecord(oTr, oExt, "Sub"));
                    // Width holds an xrecord, so no dictionary of that name is made or returned,
                    // just as Sub gave no xrecord.
                    Assert.Null(ExtDic.GetOrCreateDictionary(oTr, oSub, "Width"));
                    // and its first value is the default, setting one leaves the key as it was
                    Assert.Equal(2.5, ExtDic.GetFirstValue(oTr, oExt, "Sub", 2.5));
                    ExtDic.SetFirstValue(oTr, oExt, "Sub", 1.0);
                    // Sub is still the same dictionary after the refused SetFirstValue.
                    Assert.Equal(oSub.ObjectId, ExtDic.GetDictionary(oTr, oExt, "Sub").ObjectId);
                    oTr.Commit();
                }
            }
        }

        /// <summary>
        /// CleanupSettings.FromDwg reads the settings saved in the current drawing and falls back
        /// to Standard when none are saved. Save writes into the current drawing only, so another
        /// drawing still reads Standard.
        /// </summary>
        [Fact]
        public void CleanupSettingsAreStandardUntilSavedInTheDrawing()
        {
            using (var dwg = new Drawing())
            {
                CleanupSettings oSettings = CleanupSettings.FromDwg;
                Assert.Equal(CleanupSettings.Standard, oSettings);
                Assert.Equal(new object[] { 5.0, 0.01, true, false }, new object[] { oSettings.AngleOfArcSegments, oSettings.ToleranceDoubled, oSettings.CleanUpPolylines, oSettings.CreateNewPolylines });

                // A negative angle is read back from the drawing as its absolute value: -10
                // becomes 10.
                oSettings.AngleOfArcSegments = -10;
                oSettings.ToleranceDoubled = 0.5;
                oSettings.CreateNewPolylines = true;
                oSettings.ShowFinalResult = false;
                oSettings.Save();
                // The settings compare equal after a round trip through the drawing.
                Assert.Equal(oSettings, CleanupSettings.FromDwg);
                Assert.Equal(10, CleanupSettings.FromDwg.AngleOfArcSegments);
                // While another drawing is current, FromDwg reads that drawing, finds nothing
                // saved there and gives Standard.
                using (new Drawing("Other.dwg"))
                    Assert.Equal(CleanupSettings.Standard, CleanupSettings.FromDwg);
            }
        }

        /// <summary>
        /// ListNames returns sorted names without the internal styles. Passing true as the second
        /// argument keeps internal ones such as Basic, and the third argument switches to the
        /// German names.
        /// </summary>
        [Fact]
        public void VisualStylesAreListedSortedWithoutInternalOnesInEitherLanguage()
        {
            using (var dwg = new Drawing())
            {
                // 2dWireframe sorts first because digits come before letters. "Shaded with edges"
                // comes before "Shades of Gray" because the sixth letters are 'd' and 's'.
                Assert.Equal(new[] { "2dWireframe", "Conceptual", "Hidden", "Realistic", "Shaded", "Shaded with edges", "Shades of Gray", "Sketchy", "Wireframe", "X-Ray" },
                    VisualStyles.ListNames());
                Assert.Contains("Basic", VisualStyles.ListNames(dwg.Db, true));
                Assert.Equal(new[] { "2D-Drahtkörper", "Drahtkörper", "Graustufen" }, VisualStyles.ListNames(null, false, true).Take(3));
            }
        }
    }
}
