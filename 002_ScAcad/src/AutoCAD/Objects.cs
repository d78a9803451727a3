/*
 * Static helpers for AutoCAD database objects: find the layout an entity is drawn on, read an
 * entity's raw data through native calls, erase, move, rotate, intersect, measure extents, set
 * transparency values and toggle visibility. The Move, Rotate and Owner overloads that take ids
 * resolve a transaction in a fixed order. They use the one passed in, else the running top
 * transaction, else one they open, commit and dispose themselves. Entity-based overloads work on
 * an entity the caller already holds open in a transaction. Erase and the visibility setter unlock
 * the entity's layer through Layer.UnLock and relock it afterwards. IntersectWith calls go through
 * reflection to MethodInfo fields cached when the class initializes, with the overload chosen by
 * pointer size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using braraVia.Common;

namespace braraVia.AutoCAD
{
    public static class Objects
    {
        #region Functions

        /// <summary>
        /// Two pointer-sized fields in sequential layout, which the native name-lookup call fills
        /// in place and acdbEntGet reads back. Because the fields are IntPtr, the struct is 8 bytes
        /// in a 32-bit process and 16 bytes in a 64-bit one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct ads_name
        {
            private IntPtr a;
            private IntPtr b;
        }

        /// <summary>
        /// Both imports bind the same native function under different entry-point strings; EntGet
        /// picks this one or the next according to OS.Is64Bit, and the int status they return is
        /// not read.
        /// </summary>
        [DllImport("acdb18.dll", EntryPoint = "?acdbGetAdsName@@YA?AW4ErrorStatus@Acad@@AAY01JVAcDbObjectId@@@Z", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        extern static int acdbGetAdsNamex86(ref ads_name name, ObjectId objId);

        [DllImport("acdb18.dll", EntryPoint = "?acdbGetAdsName@@YA?AW4ErrorStatus@Acad@@AEAY01_JVAcDbObjectId@@@Z", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        extern static int acdbGetAdsNamex64(ref ads_name name, ObjectId objId);

        /// <summary>
        /// Imported from the host executable; it returns a pointer to a native result-buffer chain
        /// describing the named entity, which EntGet wraps in a managed ResultBuffer.
        /// </summary>
        [DllImport("acad.exe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity()]
        extern static IntPtr acdbEntGet(ref ads_name ename);

        /// <summary>
        /// Both fields are filled once at type initialization. Type.GetMethod yields null when no
        /// public instance overload matches the requested signature.
        /// </summary>
        static MethodInfo intersectWithMethod1 = intersectWith1();
        static MethodInfo intersectWithMethod2 = intersectWith2();

        /// <summary>
        /// Signature: Entity, Intersect and Point3dCollection, then two trailing integers whose
        /// width follows pointer size, long when IntPtr.Size &gt; 4 and int otherwise;
        /// IntersectWith must box its zero arguments with the same widths.
        /// </summary>
        static MethodInfo intersectWith1()
        {
            Type[] types = null;
            if (IntPtr.Size > 4) types = new[] {typeof (Entity), typeof (Intersect), typeof (Point3dCollection), typeof (long), typeof (long) };
            else types = new[] { typeof(Entity), typeof(Intersect), typeof(Point3dCollection), typeof(int), typeof(int) };
            return typeof(Entity).GetMethod("IntersectWith", BindingFlags.Instance | BindingFlags.Public, null, types, null);
        }

        /// <summary>
        /// Same signature as intersectWith1 with a Plane inserted before the point collection; used
        /// by the plane overload of IntersectWith.
        /// </summary>
        static MethodInfo intersectWith2()
        {
            Type[] types = null;
            if (IntPtr.Size > 4) types = new[] { typeof(Entity), typeof(Intersect), typeof(Plane), typeof(Point3dCollection), typeof(long), typeof(long) };
            else types = new[] { typeof(Entity), typeof(Intersect), typeof(Plane), typeof(Point3dCollection), typeof(int), typeof(int) };
            return typeof(Entity).GetMethod("IntersectWith", BindingFlags.Instance | BindingFlags.Public, null, types, null);
        }

        #region [ Drawn On Layout ]
        ///// <summary>Provides the drawn on layout.</summary>
        ///// <param name="oObj">The object</param>
        public static string DrawnOnLayout(ObjectId oObj)
        {
            string sLay = "Model";
            // This wrapper only supplies a fresh Docs.NewTransaction for the read-only lookup done
            // by the other overload, then commits it.
            using (Transaction oTrans = Docs.NewTransaction)
            {
                Entity oEnt = oTrans.GetObject(oObj, OpenMode.ForRead) as Entity;
                sLay = DrawnOnLayout(oTrans, oEnt);
                oTrans.Commit();
                oTrans.Dispose();
            }
            return sLay;
        }

        /// <summary>Provides the drawn on layout.</summary>
        /// <param name="_tr">The _tr.</param>
        /// <param name="oEnt">The oEnt.</param>
        public static string DrawnOnLayout(Transaction _tr, Entity oEnt)
        {
            string sLay = "Model";
            // An entity's owner is normally a block table record; for model and paper space
            // records, LayoutId leads to the Layout whose name is returned.
            BlockTableRecord oBlkRec = _tr.GetObject(oEnt.OwnerId, OpenMode.ForRead) as BlockTableRecord;
            // When the owner is not a BlockTableRecord, or no Layout is reached, the default
            // "Model" is returned unchanged.
            if (oBlkRec != null)
            {
                Layout oLayout = _tr.GetObject(oBlkRec.LayoutId, OpenMode.ForRead) as Layout;
                if (oLayout != null)
                {
                    sLay = oLayout.LayoutName;
                    oLayout.Dispose();
                }
                oBlkRec.Dispose();
            }
            return sLay;
        }
        #endregion

        /// <summary>Entity Get By Object</summary>
        /// <param name="oObj">The Entity to get info for.</param>
        /// <returns>The ResultBuffer from Entity.</returns>
        public static ResultBuffer EntGet(DBObject oObj)
        {
            return EntGet(oObj.ObjectId);
        }
        /// <summary>Entity Get By ObjectId</summary>
        /// <param name="nObj">The ObjectId of Entity to get info for.</param>
        /// <returns>The ResultBuffer from Entity.</returns>
        public static ResultBuffer EntGet(ObjectId nObj)
        {
            // The empty buffer is bound to the native chain afterwards; the true flag hands
            // ownership to rb, so disposing rb releases the native memory.
            ResultBuffer rb = new ResultBuffer();
            ads_name ename = new ads_name();
            // The ads_name is filled by reference, so the import must match process bitness for
            // the struct layout to line up.
            if (OS.Is64Bit)
                acdbGetAdsNamex64(ref ename, nObj);
            else acdbGetAdsNamex86(ref ename, nObj);
            Interop.AttachUnmanagedObject(rb, acdbEntGet(ref ename), true);
            return rb;
        }

        public static bool Erase(ObjectId oObj)
        {
            bool bOk = false;
            // StartTransaction(oObj) opens the transaction in the id's own database, not
            // necessarily the active document.
            using (Transaction oTrans = Objects.StartTransaction(oObj))
            {
                bOk = Erase(oTrans, oObj);
                oTrans.Commit();
                oTrans.Dispose();
            }
            return bOk;
        }
        /// <summary>Erases the specified object.</summary>
        /// <param name="oObj">The object id.</param>
        public static bool Erase(Transaction _tr, ObjectId oObj)
        {
            // Objects that are not entities yield null from the cast and are reported as not
            // erased.
            Entity oEnt = _tr.GetObject(oObj, OpenMode.ForRead) as Entity;
            if (oEnt != null)
            {
                bool bFlag = Erase(_tr, oEnt);
                oEnt.Dispose();
                return bFlag;
            }
            return false;
        }
        public static bool Erase(Transaction _tr, Entity oEnt)
        {
            bool bFlag = false;
            // The layer id is captured first because the finally block needs it to relock the
            // layer after the entity has been erased.
            ObjectId oIdL = oEnt.LayerId;
            bool bUnlocked = Layer.UnLock(oIdL, _tr);
            // Records whether the caller had the entity open for read, so the finally block can
            // return it to read mode and leave the caller's open state as it found it.
            bool bClosed = !oEnt.IsWriteEnabled;
            try
            {
                if(bClosed) oEnt.UpgradeOpen();
                // Any exception from UpgradeOpen or Erase is caught without rethrowing, leaving
                // bFlag false as the only signal of failure.
                oEnt.Erase();
                bFlag = true;
            }catch{}
            finally
            {
                if (bClosed && oEnt.IsWriteEnabled) oEnt.DowngradeOpen();
                //--- return "LOCK" status to opened layer
                if (bUnlocked)
                {
                    // The layer is relocked only when Layer.UnLock reported true; the write open
                    // goes through the same transaction, so the relock commits or aborts with the
                    // erase.
                    LayerTableRecord oLay = (LayerTableRecord)_tr.GetObject(oIdL, OpenMode.ForWrite);
                    oLay.IsLocked = true;
                    oLay.Dispose();
                }
            }
            return bFlag;
        }
        /// <summary>
        /// Determines if Objekt is erased or effectively erased.
        /// </summary>
        /// <param name="oId">The object id</param>
        /// <returns>
        ///   <c>true</c> if objekt is erased or effectively erased; otherwise, <c>false</c>.
        /// </returns>
        public static bool Erased(ObjectId oId)
        {
            // True when either flag is set; the non-short-circuit operator evaluates both
            // properties every time.
            return oId.IsErased | oId.IsEffectivelyErased;
        }
        public static Extents3d GetBoundingBox(ObjectId oObj, Transaction _tr)
        {
            Extents3d oExt;
            // With no transaction, the method opens one and recurses once into the else branch
            // with it.
            if (_tr == null)
            {
                using (Transaction oTrans = Docs.NewTransaction)
                {
                    oExt = GetBoundingBox(oObj, oTrans);
                    oTrans.Commit();
                    oTrans.Dispose();
                }
            }
            else
            {
                // The extents come straight from GeometricExtents of the entity opened for read in
                // the given transaction.
                Entity oEnt = _tr.GetObject(oObj, OpenMode.ForRead) as Entity;
                oExt = oEnt.GeometricExtents;
                oEnt.Dispose();
            }
            return oExt;
        }
        public static Extents3d GetBoundingBox(ObjectId[] arrObjects, Transaction _tr = null)
        {
            Extents3d oRet;
            if (_tr == null)
            {
                using (Transaction oTrans = Docs.NewTransaction)
                {
                    oRet = GetBoundingBox(arrObjects, oTrans);
                    oTrans.Commit();
                    oTrans.Dispose();
                }
            }
            else
            {
                List<Extents3d> oExtents = new List<Extents3d>();
                // Each id is measured inside the same transaction, so all reads share one
                // consistent view of the database.
                foreach (ObjectId oObj in arrObjects) oExtents.Add(GetBoundingBox(oObj, _tr));
                // The union box takes the component-wise minimum of all min points and maximum of
                // all max points. Boxes (0,0,0)-(2,1,0) and (1,-1,0)-(3,0.5,0) give
                // (0,-1,0)-(3,1,0). An empty array makes Enumerable.Min throw
                // InvalidOperationException.
                Point3d ptMin = new Point3d(oExtents.Min(oExt => oExt.MinPoint.X), oExtents.Min(oExt => oExt.MinPoint.Y), oExtents.Min(oExt => oExt.MinPoint.Z));
                Point3d ptMax = new Point3d(oExtents.Max(oExt => oExt.MaxPoint.X), oExtents.Max(oExt => oExt.MaxPoint.Y), oExtents.Max(oExt => oExt.MaxPoint.Z));
                oRet = new Extents3d(ptMin, ptMax);
            }
            return oRet;
        }

        /// <summary>
        /// Returns a new collection holding only the intersection points found between entity and
        /// other.
        /// </summary>
        public static Point3dCollection IntersectWith(Entity entity, Entity other, Intersect intersectType)
        {
            Point3dCollection points = new Point3dCollection();
            // The zero literals are boxed as long or int to match the parameter widths chosen in
            // intersectWith1.
            object[] objs = null;
            if (IntPtr.Size > 4) //64 bit
                objs = new object[] { other, intersectType, points, 0L, 0L };
            else //32 bit
                objs = new object[] { other, intersectType, points, 0, 0 };
            intersectWithMethod1.Invoke(entity, objs);
            return points;
        }
        /// <summary>
        /// Points are appended to the caller's collection, and the return value counts only the new
        /// ones. Starting with 2 points and finding 3 intersections leaves Count at 5 and returns
        /// 3.
        /// </summary>
        public static int IntersectWith(Entity entity, Entity other, Intersect intersectType, Point3dCollection points)
        {
            int pf = points.Count;
            object[] objs = null;
            if (IntPtr.Size > 4) //64 bit
                objs = new object[] { other, intersectType, points, 0L, 0L };
            else //32 bit
                objs = new object[] { other, intersectType, points, 0, 0 };
            intersectWithMethod1.Invoke(entity, objs);
            return points.Count - pf;
        }
        /// <summary>
        /// Same counting as the previous overload, but it calls the plane signature cached in
        /// intersectWithMethod2, passing the plane ahead of the collection.
        /// </summary>
        public static int IntersectWith(Entity entity, Entity other, Intersect intersectType, Plane plane, Point3dCollection points)
        {
            int pf = points.Count;
            object[] objs = null;
            if (IntPtr.Size > 4) //64 bit
                objs = new object[] { other, intersectType, plane, points, 0L, 0L };
            else //32 bit
                objs = new object[] { other, intersectType, plane, points, 0, 0 };
            intersectWithMethod2.Invoke(entity, objs);
            return points.Count - pf;
        }
        public static void Move(Entity oEnt, Point3d ptFrom, Point3d ptTo)
        {
            // The displacement is the vector from ptFrom to ptTo. Moving from (1,1,0) to (4,5,0)
            // shifts the entity by (3,4,0).
            Matrix3d matrix = Matrix3d.Displacement(ptFrom.GetVectorTo(ptTo));
            try
            {
                // The entity is upgraded to write if needed and is not downgraded afterwards.
                // Runtime exceptions from TransformBy are caught, and their message is only stored
                // in a local.
                if (!oEnt.IsWriteEnabled) oEnt.UpgradeOpen();
                oEnt.TransformBy(matrix);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                string sEx = ex.Message;
            }
        }
        public static void Move(ObjectId oObject, Point3d ptFrom, Point3d ptTo, Transaction oTrans = null)
        {
            // The transaction is chosen in order: the argument, then Docs.TopTransaction when
            // Docs.TransactionStarted, otherwise a new transaction committed here.
            if (oTrans != null)
            {
                Matrix3d matrix = Matrix3d.Displacement(ptFrom.GetVectorTo(ptTo));
                // GetObject and the Entity cast sit outside the try, so a bad id or a non-entity
                // raises an exception to the caller instead of being swallowed.
                Entity oEnt = (Entity)oTrans.GetObject(oObject, OpenMode.ForWrite);
                try
                {
                    oEnt.TransformBy(matrix);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    string sEx = ex.Message;
                }
            }
            else if (Docs.TransactionStarted)
                Move(oObject, ptFrom, ptTo, Docs.TopTransaction);
            else using (Transaction oTrans1 = Docs.NewTransaction)
                {
                    Move(oObject, ptFrom, ptTo, oTrans1);
                    oTrans1.Commit();
                    oTrans1.Dispose();
                }
        }
        public static void Move(ObjectIdCollection oObjects, Point3d ptFrom, Point3d ptTo, Transaction oTrans = null)
        {
            if (oTrans != null)
            {
                // One displacement matrix serves every id. A runtime exception on one entity is
                // swallowed, and the loop goes on with the rest.
                Matrix3d matrix = Matrix3d.Displacement(ptFrom.GetVectorTo(ptTo));
                foreach (ObjectId oObject in oObjects)
                {
                    Entity oEnt = (Entity)oTrans.GetObject(oObject, OpenMode.ForWrite);
                    try
                    {
                        oEnt.TransformBy(matrix);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        string sEx = ex.Message;
                    }
                }
            }
            else if (Docs.TransactionStarted)
                Move(oObjects, ptFrom, ptTo, Docs.TopTransaction);
            else using (Transaction oTrans1 = Docs.NewTransaction)
                {
                    Move(oObjects, ptFrom, ptTo, oTrans1);
                    oTrans1.Commit();
                    oTrans1.Dispose();
                }
        }

        public static void Move(ObjectId[] oObjects, Point3d ptFrom, Point3d ptTo, Transaction oTrans = null)
        {
            if (oTrans != null)
            {
                // Same steps as the ObjectIdCollection overload, for an array of ids.
                Matrix3d matrix = Matrix3d.Displacement(ptFrom.GetVectorTo(ptTo));
                foreach (ObjectId oObject in oObjects)
                {
                    Entity oEnt = (Entity)oTrans.GetObject(oObject, OpenMode.ForWrite);
                    try
                    {
                        oEnt.TransformBy(matrix);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        string sEx = ex.Message;
                    }
                }
            }
            else if (Docs.TransactionStarted)
                Move(oObjects, ptFrom, ptTo, Docs.TopTransaction);
            else using (Transaction oTrans1 = Docs.NewTransaction)
                {
                    Move(oObjects, ptFrom, ptTo, oTrans1);
                    oTrans1.Commit();
                    oTrans1.Dispose();
                }
        }
        public static DBObject Owner(DBObject oObj, Transaction _tr)
        {
            // The owner is returned opened for read in the caller's transaction, which therefore
            // governs its lifetime. Null is returned if either argument is null.
            if (oObj != null && _tr != null) return _tr.GetObject(oObj.OwnerId, OpenMode.ForRead);
            return null;
        }
        public static ObjectId Owner(ObjectId nObj, Transaction _tr = null)
        {
            if (_tr != null)
            { 
                // Only the owner's id is kept; the object itself is disposed before returning.
                DBObject oObj = _tr.GetObject(nObj, OpenMode.ForRead);
                ObjectId nOwner = oObj.OwnerId;
                oObj.Dispose();
                return nOwner;
            }
            else if (Docs.TransactionStarted)
                return Owner(nObj, Docs.TopTransaction);
            else
            {
                ObjectId nOwner = ObjectId.Null;
                // NewTransactionIn(nObj.Database) reads the id in its own database, so ids from a
                // database other than the active one are also resolved.
                using (Transaction oTrans = Docs.NewTransactionIn(nObj.Database))
                {
                    nOwner = Owner(nObj, oTrans);
                    oTrans.Commit();
                    oTrans.Dispose();
                }
                return nOwner;
            }
        }
        public static void Rotate(Entity oEnt, Point3d ptBase, double nAngle)
        {
            // Matrix3d.Rotation takes the angle in radians, turning about the Angle.WCS.Normal
            // axis through ptBase. As in Move, the entity is upgraded if needed and runtime
            // exceptions from TransformBy are swallowed.
            Matrix3d matrix = Matrix3d.Rotation(nAngle, Angle.WCS.Normal, ptBase);
            try
            {
                if (!oEnt.IsWriteEnabled) oEnt.UpgradeOpen();
                oEnt.TransformBy(matrix);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                string sEx = ex.Message;
            }
        }
        public static void Rotate(ObjectId oObject, Point3d ptBase, double nAngle, Transaction oTrans = null)
        {
            // The transaction resolves the same way as in Move: argument, then the running top
            // transaction, then one opened and committed here.
            if (oTrans != null)
            {
                Matrix3d matrix = Matrix3d.Rotation(nAngle, Angle.WCS.Normal, ptBase);
                Entity oEnt = (Entity)oTrans.GetObject(oObject, OpenMode.ForWrite);
                try
                {
                    oEnt.TransformBy(matrix);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    string sEx = ex.Message;
                }
            }
            else if (Docs.TransactionStarted)
                Rotate(oObject, ptBase, nAngle, Docs.TopTransaction);
            else using (Transaction oTrans1 = Docs.NewTransaction)
                {
                    Rotate(oObject, ptBase, nAngle, oTrans1);
                    oTrans1.Commit();
                    oTrans1.Dispose();
                }
        }
        public static void Rotate(ObjectIdCollection oObjects, Point3d ptBase, double nAngle, Transaction oTrans = null)
        {
            if (oTrans != null)
            {
                // A single rotation matrix is applied to every id. Unlike the single-id overload,
                // the fallback test reads Docs.CurrentTM.TopTransaction directly rather than
                // Docs.TransactionStarted.
                Matrix3d matrix = Matrix3d.Rotation(nAngle, Angle.WCS.Normal, ptBase);
                foreach (ObjectId oObject in oObjects)
                {
                    Entity oEnt = (Entity)oTrans.GetObject(oObject, OpenMode.ForWrite);
                    try
                    {
                        oEnt.TransformBy(matrix);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        string sEx = ex.Message;
                    }
                }
            }
            else if (Docs.CurrentTM.TopTransaction != null)
                Rotate(oObjects, ptBase, nAngle, Docs.CurrentTM.TopTransaction);
            else using (Transaction oTrans1 = Docs.NewTransaction)
                {
                    Rotate(oObjects, ptBase, nAngle, oTrans1);
                    oTrans1.Commit();
                    oTrans1.Dispose();
                }
        }
        public static void Rotate(ObjectId[]  oObjects, Point3d ptBase, double nAngle, Transaction oTrans = null)
        {
            if (oTrans != null)
            {
                // Same steps as the ObjectIdCollection overload, for an array of ids.
                Matrix3d matrix = Matrix3d.Rotation(nAngle, Angle.WCS.Normal, ptBase);
                foreach (ObjectId oObject in oObjects)
                {
                    Entity oEnt = (Entity)oTrans.GetObject(oObject, OpenMode.ForWrite);
                    try
                    {
                        oEnt.TransformBy(matrix);
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        string sEx = ex.Message;
                    }
                }
            }
            else if (Docs.CurrentTM.TopTransaction != null)
                Rotate(oObjects, ptBase, nAngle, Docs.CurrentTM.TopTransaction);
            else using (Transaction oTrans1 = Docs.NewTransaction)
                {
                    Rotate(oObjects, ptBase, nAngle, oTrans1);
                    oTrans1.Commit();
                    oTrans1.Dispose();
                }
        }

        /// <summary>
        /// Accepts null, a boxed ObjectId or a DBObject. Any other type fails the DBObject cast
        /// with InvalidCastException. A null argument, or one whose Database is null, starts the
        /// transaction on HostApplicationServices.WorkingDatabase. The caller owns the returned
        /// transaction and must commit and dispose it.
        /// </summary>
        public static Transaction StartTransaction(object oObj = null)
        {
            Database oDb;
            if (oObj == null)
                oDb = null;
            else if (oObj is ObjectId) oDb = ((ObjectId)oObj).Database;
            else oDb = ((DBObject)oObj).Database;
            if (oDb == null)
                return HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction();
            else
                return oDb.TransactionManager.StartTransaction();
        }
        public static Transparency TransparencyFromPercentage(int nVal)
        {
            byte nRetVal;
            // The product 255*(100-nVal) is computed in int before the division by 100.0. 0% gives
            // 255, 100% gives 0, and 50% gives 127.5, truncated to 127. Values outside 0..100 fall
            // outside the byte range, so 101 gives -2 and -1 gives 257, and Convert.ToByte throws
            // OverflowException.
            nRetVal = System.Convert.ToByte(Math.Truncate(255 * (100-nVal) / 100.0));
            return new Transparency(nRetVal);
        }

        /// <summary>Provides the visibility of a object.</summary>
        /// <param name="oObj">The object</param>
        public static bool Visible(ObjectId oObj)
        {
            bool bRet = true;
            // Reads the flag in its own transaction, so it does not join any transaction already
            // running.
            using (Transaction oTrans = Docs.NewTransaction)
            {
                Entity oEnt = oTrans.GetObject(oObj, OpenMode.ForRead) as Entity;
                bRet = oEnt.Visible;
                oTrans.Commit();
                oTrans.Dispose();
            }
            return bRet;
        }

        /// <summary>Sets the visibility of a object.</summary>
        /// <param name="oObj">The object</param>
        /// <param name="isVis">The is vis.</param>
        public static bool Visible(ObjectId oObj, bool isVis = true)
        {
            using (Transaction oTrans = Docs.NewTransaction)
            {
                Entity oEnt = oTrans.GetObject(oObj, OpenMode.ForRead) as Entity;
                // Nothing is written when the entity already has the requested state. Otherwise
                // the layer is unlocked, the entity upgraded and changed, and the layer relocked
                // only if Layer.UnLock reported true. The method returns true in every case where
                // it completes.
                if (oEnt.Visible != isVis)
                {
                    bool bUnlocked = Layer.UnLock(oEnt.LayerId, oTrans);
                    oEnt.UpgradeOpen();
                    oEnt.Visible = isVis;
                    if (bUnlocked) ((LayerTableRecord)oTrans.GetObject(oEnt.LayerId, OpenMode.ForWrite)).IsLocked = true;
                    oEnt.Dispose();
                }
                oTrans.Commit();
                oTrans.Dispose();
            }
            return true;
        }

        #endregion
    }
}
