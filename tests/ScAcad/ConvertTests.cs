/*
 * Builds by hand the TypedValue sequences that AutoCAD passes between LISP and .NET, then checks
 * the Convert helpers both ways. They cover handle strings to ObjectIds of live objects, .NET
 * values to LISP lists and back to typed arrays, and association lists to DataRecord, DataRecords
 * and Hashtable and back. T makes one value, Pair one dotted pair, and List wraps items in list
 * markers, so nested calls build nested lists. The alias picks the AutoCAD Convert over the one in
 * braraVia.Common.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.Common;
using Xunit;
using Convert = braraVia.AutoCAD.Convert;

namespace Tests.ScAcad
{
    public class ConvertTests
    {
        /// <summary>
        /// The LispDataType is cast to its int type code, and markers such as ListBegin keep the
        /// null value.
        /// </summary>
        private static TypedValue T(LispDataType nType, object oValue = null)
        {
            return new TypedValue((int)nType, oValue);
        }

        private static readonly TypedValue LB = T(LispDataType.ListBegin), LE = T(LispDataType.ListEnd), Dot = T(LispDataType.DottedPair);

        // a dotted pair as AutoCAD hands it from LISP: (key value .)
        private static TypedValue[] Pair(string strKey, TypedValue oValue)
        {
            // No ListEnd follows here: the DottedPair marker closes the pair.
            return new[] { LB, T(LispDataType.Text, strKey), oValue, Dot };
        }

        private static TypedValue[] List(params TypedValue[][] arrItems)
        {
            return new[] { LB }.Concat(arrItems.SelectMany(a => a)).Concat(new[] { LE }).ToArray();
        }

        [Fact]
        public void HandlesBecomeObjectIdsOfLiveObjects()
        {
            using (var dwg = new Drawing())
            {
                ObjectId oA = dwg.Add(new Line(Point3d.Origin, new Point3d(1, 0, 0))), oB = dwg.Add(new Line(Point3d.Origin, new Point3d(0, 1, 0)));
                // This line is erased before conversion, so its handle no longer names a live
                // object.
                ObjectId oGone = dwg.Add(new Line(Point3d.Origin, new Point3d(1, 1, 0)));
                using (Transaction oTr = dwg.Db.TransactionManager.StartTransaction())
                {
                    oTr.GetObject(oGone, OpenMode.ForWrite).Erase();
                    oTr.Commit();
                }

                Assert.Equal(oB, Convert.HandleToObjectId(oB.Handle.ToString()));
                Assert.Equal(ObjectId.Null, Convert.HandleToObjectId(dwg.Db, oGone.Handle.ToString()));
                // Spaces are skipped, and the erased handle and the unknown FFFFF are dropped,
                // leaving oA and oB in order.
                ObjectIdCollection oIds = Convert.HandleListToObjectIdCollection($" {oA.Handle}  {oGone.Handle} FFFFF {oB.Handle} ");
                Assert.Equal(new[] { oA, oB }, oIds);
            }
        }

        [Fact]
        public void ValuesBecomeLispListsAndListsBecomeArrays()
        {
            var pt = new Point3d(1, 2, 3);
            // Each value maps to its LISP type: int to Int32, true to T_atom and null to Nil. The
            // DateTime becomes Text holding its ToString form, and ListBegin and ListEnd wrap the
            // whole.
            ResultBuffer rb = Convert.GetList(new object[] { "a", 7, 2.5, true, null, pt, new System.DateTime(2024, 5, 17) });
            Assert.Equal(new[] { LB, T(LispDataType.Text, "a"), T(LispDataType.Int32, 7), T(LispDataType.Double, 2.5), T(LispDataType.T_atom),
                T(LispDataType.Nil), T(LispDataType.Point3d, pt), T(LispDataType.Text, new System.DateTime(2024, 5, 17).ToString()), LE }, rb.AsArray());
            // An empty input gives null, not an empty list.
            Assert.Null(Convert.GetList(new object[0]));
            // Count includes both list markers, seven values plus two. Nth counts them too, so
            // index 1 is "a", and index 2 yields 7 only when asked for Int32.
            Assert.Equal(9, Convert.Count(rb));
            Assert.True(Convert.ContainsList(rb));
            Assert.Equal("a", Convert.Nth(rb, 1));
            Assert.Null(Convert.Nth(rb, 2));
            Assert.Equal(7, Convert.Nth(rb, 2, LispDataType.Int32));

            Assert.Equal(new[] { "x", "y" }, Convert.GetArrayOfStrings(Convert.GetList(new[] { "x", "y" })));
            // The Int16 3 is widened to 3.0, and points need no list markers.
            Assert.Equal(new[] { 3.0, 2.5 }, Convert.GetArrayOfDoubles(new[] { LB, T(LispDataType.Int16, (short)3), T(LispDataType.Double, 2.5), LE }));
            Assert.Equal(new[] { pt }, Convert.GetArrayOfPoints(new[] { T(LispDataType.Point3d, pt) }));
            // the array after a leading argument, no list
            Assert.Equal(new[] { 1, 2, 3.5 }, Convert.GetArrayOfDoubles(new[] { T(LispDataType.Text, "MODE"), T(LispDataType.Double, 1.0), T(LispDataType.Double, 2.0), T(LispDataType.Double, 3.5) }, 1));
            // anything of another type spoils the array
            Assert.Null(Convert.GetArrayOfStrings(rb));
            Assert.Null(Convert.GetArrayOfDoubles(rb));
            Assert.Null(Convert.GetArrayOfPoints(rb));
            Assert.Null(Convert.GetArrayOfObjectIds(rb));

            TypedValue[] arrTwo = List(new[] { T(LispDataType.Text, "a") }, new[] { LB, T(LispDataType.Text, "b"), LE });
            // arrTwo runs LB, "a", LB, "b", LE, LE, and searching from index 1 is expected to find
            // the nested ListBegin at index 2.
            Assert.Equal(2, Convert.StartOfList(arrTwo, 1));
            Assert.False(Convert.ContainsList(new[] { T(LispDataType.Text, "a") }));
        }

        [Fact]
        public void AssociationListsBecomeRecordsAndBack()
        {
            TypedValue[] arrRecord = List(Pair("NAME", T(LispDataType.Text, "Hafen")), Pair("NR", T(LispDataType.Int16, (short)7)),
                Pair("NEU", T(LispDataType.T_atom)), Pair("ALT", T(LispDataType.Nil)), Pair("X", T(LispDataType.Double, 2.5)));
            DataRecord oRecord = Convert.GetRecord(arrRecord);
            // Values keep pair order: the Int16 becomes int 7, T becomes true and nil becomes
            // false.
            Assert.Equal(new object[] { "Hafen", 7, true, false, 2.5 }, oRecord.Values);
            Assert.Equal(new[] { "NAME", "NR", "NEU", "ALT", "X" }, oRecord.Keys);
            Hashtable oTable = Convert.GetAssociatedList(new ResultBuffer(arrRecord));
            Assert.Equal(7, oTable["NR"]);
            Assert.Equal(false, oTable["ALT"]);

            // This is a list of two association lists. The second list's FREI pair is nil and
            // reads back as null.
            TypedValue[] arrRecords = List(List(Pair("NAME", T(LispDataType.Text, "Hafen")), Pair("NR", T(LispDataType.Int16, (short)7))),
                List(Pair("NAME", T(LispDataType.Text, "Altstadt")), Pair("FREI", T(LispDataType.Nil))));
            DataRecords lstRecords = Convert.GetRecords(arrRecords);
            Assert.Equal(2, lstRecords.Count);
            Assert.Equal(7, lstRecords[0]["NR"]);
            Assert.Equal("Altstadt", lstRecords[1]["NAME"]);
            Assert.Null(lstRecords[1]["FREI"]);
            List<Hashtable> lstTables = Convert.GetAssociatedLists(new ResultBuffer(arrRecords));
            Assert.Equal("Altstadt", lstTables[1]["NAME"]);

            // a plain list is no association list
            TypedValue[] arrPlain = List(new[] { T(LispDataType.Text, "a"), T(LispDataType.Text, "b") });
            Assert.Null(Convert.GetRecord(arrPlain));
            Assert.Null(Convert.GetAssociatedList(arrPlain));
            Assert.Null(Convert.GetRecords(List(arrPlain)));
            Assert.Null(Convert.GetAssociatedLists(List(arrPlain)));

            // to LISP: ((key . value) ...), each pair written as AutoCAD hands it, and read back alike
            TypedValue[] arrWritten = Convert.GetRecord(new DataRecord { { "NAME", "Hafen" }, { "NR", 7 } }).AsArray();
            // Written ints use Int32, and each pair takes the form the reader accepts, so the
            // result reads back unchanged.
            Assert.Equal(List(Pair("NAME", T(LispDataType.Text, "Hafen")), Pair("NR", T(LispDataType.Int32, 7))), arrWritten);
            Assert.Equal(new object[] { "Hafen", 7 }, Convert.GetRecord(arrWritten).Values);
            Assert.Equal(7, Convert.GetAssociatedList(arrWritten)["NR"]);
            // GetRecords wraps the written records in one more list.
            Assert.Equal(List(arrWritten), Convert.GetRecords(new DataRecords { new DataRecord { { "NAME", "Hafen" }, { "NR", 7 } } }).AsArray());
            Assert.Equal("Hafen", Convert.GetRecords(List(arrWritten))[0]["NAME"]);
            Assert.Equal(List(Pair("NR", T(LispDataType.Int32, 7))), Convert.GetRecordset(new Hashtable { { "NR", 7 } }).AsArray());
            Assert.Equal(7, Convert.GetAssociatedLists(Convert.GetRecordsets(new List<Hashtable> { new Hashtable { { "NR", 7 } } }).AsArray())[0]["NR"]);
            // as text, a value of nil stays nil
            var rbText = new ResultBuffer();
            // Values are written as text, so 7 becomes "7", but a null value stays Nil instead of
            // becoming text.
            Convert.AddRecordStringValues(rbText, new DataRecord { { "NR", 7 }, { "FREI", null } });
            Assert.Equal(List(Pair("NR", T(LispDataType.Text, "7")), Pair("FREI", T(LispDataType.Nil))), rbText.AsArray());
            // A record without fields yields null.
            Assert.Null(Convert.GetRecord(new DataRecord()));
        }
    }
}
