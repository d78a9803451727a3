/*
 * Reads and changes the current AutoCAD editor view. It tests whether points, extents, entities or
 * object sets lie inside the visible rectangle, pans or zooms so that they do, and zooms straight
 * to objects. Every visibility test builds a 2D rectangle from the current ViewTableRecord and
 * compares only X and Y. The EnsureVisible overloads funnel into the point or Extents3d versions,
 * which check IsVisible first and change the view only when that check fails. Methods that take
 * ObjectIds accept an optional transaction; when none is given they open one from Docs, pass it on
 * and commit it.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace braraVia.AutoCAD
{
    public static class View
    {
        /// <summary>
        /// Native redraw entry point exported by acad.exe; Redraw passes a null name array and mode
        /// 1 straight through.
        /// </summary>
        [DllImport("acad.exe", CallingConvention = CallingConvention.Cdecl, EntryPoint = "acedRedraw")]
        [System.Security.SuppressUnmanagedCodeSecurity]
        extern static private int acedRedraw(long[] name, int mode);

        /// <summary>
        /// Current view height in drawing units, read fresh from the editor on each call.
        /// </summary>
        public static double CurrentSize()
        {
            ViewTableRecord vtr = Docs.CurrentEd.GetCurrentView();
            return vtr.Height;
        }

        /// <summary>
        /// Divides the view height by the scale's magnitude. A zero scale counts as 1 so the
        /// division cannot fail. Example: height 200 with scale -4 gives 50.
        /// </summary>
        public static double CurrentSize(double nScale)
        {
            if (nScale == 0) nScale = 1;
            return CurrentSize() / Math.Abs(nScale);
        }


        /// <summary>
        /// Keeps the view size and moves the target onto the point with the center offset zeroed.
        /// Because GetCurrentViewExtents centers the view at target plus center point, this puts
        /// the point in the middle of the view.
        /// </summary>
        public static void EnsureVisible(Point2d ptPoint)
        {
            if (!IsVisible(ptPoint))
            {
                ViewTableRecord vtr = Docs.CurrentEd.GetCurrentView();
                vtr.Target = ptPoint.To3d();
                vtr.CenterPoint = Point2d.Origin;
                Docs.CurrentEd.SetCurrentView(vtr);
            }
        }

        public static void EnsureVisible(Point3d ptPoint)
        {
            if (!IsVisible(ptPoint))
            {
                ViewTableRecord vtr = Docs.CurrentEd.GetCurrentView();
                vtr.Target = ptPoint;
                vtr.CenterPoint = Point2d.Origin;
                Docs.CurrentEd.SetCurrentView(vtr);
            }
        }

        /// <summary>
        /// A null or empty array leaves the view unchanged; otherwise the points' extents go to the
        /// Extents3d overload.
        /// </summary>
        public static void EnsureVisible(Point3d[] arrPoints)
        {
            if (arrPoints != null && arrPoints.Length > 0)
                EnsureVisible(Points.Extents(arrPoints));
        }

        public static void EnsureVisible(Extents3d oExt)
        {
            if (!IsVisible(oExt))
            {
                Point3d ptMin = oExt.MinPoint;
                Point3d ptMax = oExt.MaxPoint;
                ViewTableRecord vtr = Docs.CurrentEd.GetCurrentView();

                // If the box is taller or wider than the view, panning alone cannot show it, so a
                // fresh record is centered on the box and sized with a 10% margin. Example: a box
                // 100 wide gives a view 110 wide. A zero-size dimension is left at the new
                // record's default.
                if ((ptMax.Y - ptMin.Y) > vtr.Height || (ptMax.X - ptMin.X) > vtr.Width)
                {
                    double nAdj = 1.1;
                    vtr = new ViewTableRecord();
                    vtr.CenterPoint = Points.Center2d(oExt);
                    if ((ptMax.X - ptMin.X) > 0)
                        vtr.Width = (ptMax.X - ptMin.X) * nAdj;
                    if ((ptMax.Y - ptMin.Y) > 0)
                        vtr.Height = (ptMax.Y - ptMin.Y) * nAdj;
                }
                else
                {
                    // The box already fits, so only the target moves to its center and the current
                    // width and height are kept.
                    vtr.Target = Points.Center3d(oExt);
                    vtr.CenterPoint = Point2d.Origin;
                }
                Docs.CurrentEd.SetCurrentView(vtr);
            }
        }

        public static void EnsureVisible(Entity oEnt)
        {
            EnsureVisible(oEnt.GeometricExtents);
        }

        /// <summary>
        /// With no transaction given, opens one, recurses with it and commits it, so the bounding
        /// box is always read inside a transaction.
        /// </summary>
        public static void EnsureVisible(ObjectId[] arrObjects, Transaction oTrans = null)
        {
            if (oTrans != null)
                EnsureVisible(Objects.GetBoundingBox(arrObjects, oTrans));
            else
            {
                using (Transaction oT = Docs.NewTransaction)
                {
                    EnsureVisible(arrObjects, oT);
                    oT.Commit();
                }
            }
        }


        /// <summary>
        /// The view center is the target plus the center point, in X and Y only. Example: target
        /// (10,20), center point (5,0), width 40 and height 30 give the rectangle (-5,5) to
        /// (35,35).
        /// </summary>
        public static Extents2d GetCurrentViewExtents()
        {
            ViewTableRecord vtr = Docs.CurrentEd.GetCurrentView();
            Point3d ptTrg = vtr.Target;
            Point2d ptC = vtr.CenterPoint;
            Point3d ptC3d = new Point3d(ptTrg.X + ptC.X, ptTrg.Y + ptC.Y, 0);

            double W = vtr.Width * 0.5;
            double H = vtr.Height * 0.5;
            return new Extents2d(ptC3d.X - W, ptC3d.Y - H, ptC3d.X + W, ptC3d.Y + H);
        }

        /// <summary>
        /// Model space (TileMode true) yields an empty collection. In a layout, when the active
        /// viewport is number 1, only 1 is returned; otherwise the numbers of all viewports from
        /// GetViewports(false) are listed.
        /// </summary>
        public static IntegerCollection GetViewportNumbers()
        {
            Database oDB = Docs.CurrentDb;
            Editor oEd = Docs.CurrentEd;
            IntegerCollection lstNums = new IntegerCollection();

            if (!oDB.TileMode)
            {
                using (Transaction oT = oDB.TransactionManager.StartTransaction())
                {
                    Viewport oVp = oT.GetObject(oEd.ActiveViewportId, OpenMode.ForRead) as Viewport;
                    if (oVp != null && oVp.Number == 1)
                        lstNums.Add(1);
                    else foreach (ObjectId oId in oDB.GetViewports(false))
                        {
                            oVp = (Viewport)oT.GetObject(oId, OpenMode.ForRead);
                            lstNums.Add(oVp.Number);
                        }
                    oT.Commit();
                }
            }
            return lstNums;
        }


        public static bool IsVisible(Point2d ptPoint)
        {
            Extents2d oExt = GetCurrentViewExtents();
            return IsVisible(ptPoint, oExt);
        }

        public static bool IsVisible(Point3d ptPoint)
        {
            Extents2d oExt = GetCurrentViewExtents();
            return IsVisible(ptPoint, oExt);
        }

        /// <summary>
        /// Bounds are inclusive, so a point exactly on the view edge counts as visible.
        /// </summary>
        public static bool IsVisible(Point2d ptPoint, Extents2d oExt)
        {
            return (ptPoint.X >= oExt.MinPoint.X && ptPoint.X <= oExt.MaxPoint.X &&
                    ptPoint.Y >= oExt.MinPoint.Y && ptPoint.Y <= oExt.MaxPoint.Y);
        }

        /// <summary>
        /// Z is ignored; only the point's X and Y are tested against the 2D rectangle.
        /// </summary>
        public static bool IsVisible(Point3d ptPoint, Extents2d oExt)
        {
            return (ptPoint.X >= oExt.MinPoint.X && ptPoint.X <= oExt.MaxPoint.X &&
            ptPoint.Y >= oExt.MinPoint.Y && ptPoint.Y <= oExt.MaxPoint.Y);
        }

        /// <summary>
        /// Both the view and the box are axis-aligned, so the box lies inside the view in XY
        /// exactly when its min and max corners both do.
        /// </summary>
        public static bool IsVisible(Extents3d oBound)
        {
            Extents2d oExt = GetCurrentViewExtents();
            return (IsVisible(oBound.MinPoint, oExt) && IsVisible(oBound.MaxPoint, oExt));
        }

        public static bool IsVisible(Extents3d oBound, Extents2d oExt)
        {
            return (IsVisible(oBound.MinPoint, oExt) && IsVisible(oBound.MaxPoint, oExt));
        }


        public static bool IsVisible(Entity oObj)
        {
            return IsVisible(oObj, GetCurrentViewExtents());
        }

        public static bool IsVisible(Entity oObj, Extents2d oExt)
        {
            return IsVisible(oObj.GeometricExtents, oExt);
        }

        public static bool IsVisible(DBObjectCollection oColl)
        {
            return IsVisible(oColl, GetCurrentViewExtents());
        }

        /// <summary>
        /// An empty collection counts as visible. The loop stops at the first entity whose extents
        /// fall outside the view.
        /// </summary>
        public static bool IsVisible(DBObjectCollection oColl, Extents2d oExt)
        {
            bool isVisible = true;
            foreach (DBObject oObj in oColl)
            {
                if (!IsVisible(oObj as Entity, oExt))
                {
                    isVisible = false;
                    break;
                }
            }

            return isVisible;
        }

        /// <summary>
        /// Returns false without testing anything only if the nested call does; with an empty array
        /// the inner branch returns true.
        /// </summary>
        public static bool IsVisible(ObjectId[] arrObjects, Transaction oTrans = null)
        {
            bool bAllVisible = false;
            if (oTrans == null)
            {
                using (Transaction oT = Docs.NewTransaction)
                {
                    bAllVisible = IsVisible(arrObjects, oT);
                    oT.Commit();
                }
            }
            else
            {
                bAllVisible = true;
                // The view rectangle is computed once and reused for every entity instead of being
                // queried per object.
                Extents2d oExt = GetCurrentViewExtents();

                foreach (ObjectId oId in arrObjects)
                {
                    // Ids that do not open as an Entity are skipped and do not affect the result.
                    Entity oObj = oTrans.GetObject(oId, OpenMode.ForRead) as Entity;
                    if (oObj != null)
                    {
                        if (!IsVisible(oObj, oExt)) bAllVisible = false;
                        // Each entity is disposed right after its test; the loop exits at the
                        // first entity outside the view.
                        oObj.Dispose();
                        oObj = null;
                    }
                    if (!bAllVisible) break;
                }
            }
            return bAllVisible;
        }


        public static void Redraw() { acedRedraw(null, 1); }

        /// <summary>
        /// Centers a new view on the object's extents and scales the view's width and height by
        /// nScale. Example: a 50-by-20 box with nScale 2 gives a 100-by-40 view. A zero-size
        /// dimension keeps the new record's default.
        /// </summary>
        public static void ZoomToObj(ObjectId oObj, double nScale = 1, bool doSelect = false)
        {
            using (Transaction oT = Docs.NewTransaction)
            {
                Entity oE = oT.GetObject(oObj, OpenMode.ForRead) as Entity;
                Extents3d oBox = oE.GeometricExtents;
                // Only the extents are needed, so the entity is disposed before the view is built.
                oE.Dispose();

                Point2d ptMin = oBox.MinPoint.To2d();
                Point2d ptMax = oBox.MaxPoint.To2d();
                // Optionally makes the object the implied selection, so the next command starts
                // with it already picked.
                if (doSelect)
                {
                    ObjectId[] arr = new ObjectId[1] { oObj };
                    Docs.CurrentEd.SetImpliedSelection(arr);
                }

                ViewTableRecord vtr = new ViewTableRecord();
                vtr.CenterPoint = Points.Center2d(oBox);
                if ((ptMax.X - ptMin.X) > 0)
                    vtr.Width = (ptMax.X - ptMin.X) * nScale;
                if ((ptMax.Y - ptMin.Y) > 0)
                    vtr.Height = (ptMax.Y - ptMin.Y) * nScale;
                Docs.CurrentEd.SetCurrentView(vtr);
                oT.Commit();
            }
        }

        /// <summary>
        /// Does the same as the single-object overload, using the combined bounding box of all the
        /// objects in one transaction.
        /// </summary>
        public static void ZoomToObj(ObjectId[] arrObjs, double nScale = 1, bool doSelect = false)
        {
            using (Transaction oT = Docs.NewTransaction)
            {
                Extents3d oBox = Objects.GetBoundingBox(arrObjs, oT);
                Point2d ptMin = new Point2d(oBox.MinPoint.X, oBox.MinPoint.Y);
                Point2d ptMax = new Point2d(oBox.MaxPoint.X, oBox.MaxPoint.Y);
                if (doSelect)
                    Docs.CurrentEd.SetImpliedSelection(arrObjs);

                ViewTableRecord vtr = new ViewTableRecord();
                vtr.CenterPoint = new Point2d((ptMin.X + ptMax.X) * 0.5, (ptMin.Y + ptMax.Y) * 0.5);
                if ((ptMax.X - ptMin.X) > 0) vtr.Width = (ptMax.X - ptMin.X) * nScale;
                if ((ptMax.Y - ptMin.Y) > 0) vtr.Height = (ptMax.Y - ptMin.Y) * nScale;
                Docs.CurrentEd.SetCurrentView(vtr);

                oT.Commit();
            }
        }

        /// <summary>
        /// A null or empty collection does nothing; otherwise the ids are copied into an array for
        /// the array overload.
        /// </summary>
        public static void ZoomToObj(ObjectIdCollection lstObjs, double nScale = 1, bool doSelect = false)
        {
            if (lstObjs != null && lstObjs.Count > 0)
            {
                ObjectId[] arrObjs = new ObjectId[lstObjs.Count];
                for (int i = 0; i < lstObjs.Count; i++) arrObjs[i] = lstObjs[i];
                ZoomToObj(arrObjs, nScale, doSelect);
            }
        }


    }
}
