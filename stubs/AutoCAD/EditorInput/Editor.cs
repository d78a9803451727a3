// Stand-in for AutoCAD (not Autodesk code): the editor: messages, current view, prompts answered from an input queue, selection by filter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed class Editor
    {
        private const double _Aspect = 16.0 / 9.0;
        private static readonly Queue<object> _Input = new Queue<object>();
        private Point2d _Center = new Point2d(210, 148.5);
        private Point3d _Target = Point3d.Origin;
        private double _Height = 297, _Twist;
        private ObjectId[] _Implied = new ObjectId[0];
        internal Editor(Document oDoc) => Document = oDoc;
        public Document Document { get; }
        public event PointMonitorEventHandler PointMonitor;
        public event SelectionAddedEventHandler SelectionAdded;
        // the user's answers, taken in turn by the prompts: Point3d, ObjectId(s) or a PromptStatus; null or none left cancels
        public static void QueueInput(object answer) => _Input.Enqueue(answer);
        /// <summary>
        /// Messages are written to the console here, while AutoCAD shows them on its command line.
        /// </summary>
        public void WriteMessage(string message) => Console.Write(message);
        // in a layout the viewport that CVPORT names
        public ObjectId ActiveViewportId => Document.Database.TileMode ? ObjectId.Null
            : Document.Database.GetViewports(true).Cast<ObjectId>().FirstOrDefault(id => ((Viewport)id.Obj).Number == Document.Database._Cvport);
        /// <summary>
        /// Width is always the height times the fixed 16:9 aspect, while AutoCAD takes it from the
        /// shape of the drawing window.
        /// </summary>
        public ViewTableRecord GetCurrentView() => new ViewTableRecord { CenterPoint = _Center, Target = _Target, Height = _Height, Width = _Height * _Aspect, ViewTwist = _Twist };
        public void SetCurrentView(ViewTableRecord value)
        {
            double nHeight = Math.Max(value.Height, value.Width / _Aspect);
            if (nHeight > 0) _Height = nHeight;
            _Center = value.CenterPoint;
            _Target = value.Target;
            _Twist = value.ViewTwist;
            Document.OnViewChanged();
        }
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            WriteMessage(options.Message);
            object oAnswer = Next();
            while (!options.AllowNone && oAnswer is PromptStatus && (PromptStatus)oAnswer == PromptStatus.None) oAnswer = Next();
            if (!(oAnswer is Point3d)) return new PromptPointResult(Status(oAnswer), Point3d.Origin);
            Point3d pt = (Point3d)oAnswer;
            // PointMonitor is raised once, for the answered point only, while AutoCAD raises it as
            // the cursor moves.
            PointMonitor?.Invoke(this, new PointMonitorEventArgs(new InputPointContext(pt)));
            return new PromptPointResult(PromptStatus.OK, pt);
        }
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            WriteMessage(options.MessageForAdding);
            object oAnswer = Next();
            IEnumerable<ObjectId> lstPicked = oAnswer is ObjectId ? new[] { (ObjectId)oAnswer } : (oAnswer as IEnumerable)?.Cast<ObjectId>();
            if (lstPicked == null) return new PromptSelectionResult(Status(oAnswer), null);
            List<ObjectId> lstIds = Select(lstPicked, filter, null);
            SelectionAddedEventArgs e = new SelectionAddedEventArgs(new SelectionSet(options.AllowDuplicates ? lstIds : lstIds.Distinct().ToList()));
            SelectionAdded?.Invoke(this, e);
            return Result(e.Kept);
        }
        public PromptSelectionResult SelectAll(SelectionFilter filter) => Result(Select(null, filter, null));
        /// <summary>
        /// Every model space entity is considered, whether or not it is in view, while AutoCAD's
        /// window selection finds only objects visible in the current view.
        /// </summary>
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon, SelectionFilter filter) => Result(Select(null, filter, polygon));
        public void SetImpliedSelection(ObjectId[] selectedObjects) => _Implied = (ObjectId[])selectedObjects.Clone();
        public PromptSelectionResult SelectImplied() => Result(_Implied);
        private static object Next() => _Input.Count > 0 ? _Input.Dequeue() : null;
        private static PromptStatus Status(object oAnswer) => oAnswer is PromptStatus ? (PromptStatus)oAnswer : oAnswer == null ? PromptStatus.Cancel : PromptStatus.Error;
        private static PromptSelectionResult Result(IEnumerable<ObjectId> lstIds)
        {
            SelectionSet oSet = new SelectionSet(lstIds);
            return oSet.Count > 0 ? new PromptSelectionResult(PromptStatus.OK, oSet) : new PromptSelectionResult(PromptStatus.Error, null);
        }
        private List<ObjectId> Select(IEnumerable<ObjectId> lstIds, SelectionFilter filter, Point3dCollection polygon)
        {
            Database oDb = Document.Database;
            List<ObjectId> lstFound = new List<ObjectId>();
            using (Transaction oTr = oDb.TransactionManager.StartTransaction())
            {
                // select-all looks through every layout, a window polygon through model space
                if (lstIds == null)
                {
                    BlockTable oTable = (BlockTable)oTr.GetObject(oDb.BlockTableId, OpenMode.ForRead);
                    lstIds = oTable.Cast<ObjectId>().Select(id => (BlockTableRecord)oTr.GetObject(id, OpenMode.ForRead))
                        .Where(oBlock => polygon == null ? !oBlock.LayoutId.IsNull : oBlock.Name == BlockTableRecord.ModelSpace).SelectMany(oBlock => oBlock.Cast<ObjectId>()).ToList();
                }
                foreach (ObjectId nId in lstIds)
                {
                    Entity oEnt = nId.IsErased ? null : oTr.GetObject(nId, OpenMode.ForRead) as Entity;
                    int i = 0;
                    if (oEnt != null && (filter == null || Group(oEnt, filter.GetFilter(), ref i, "AND")) && (polygon == null || Inside(oEnt, polygon))) lstFound.Add(nId);
                }
                oTr.Commit();
            }
            return lstFound;
        }
        private static bool Group(Entity oEnt, TypedValue[] arrFilter, ref int i, string strOp)
        {
            List<bool> lstTests = new List<bool>();
            while (i < arrFilter.Length)
            {
                TypedValue oValue = arrFilter[i++];
                string strMark = oValue.TypeCode == -4 ? oValue.Value.ToString().Trim().ToUpperInvariant() : "";
                if (strMark.StartsWith("<")) lstTests.Add(Group(oEnt, arrFilter, ref i, strMark.Substring(1)));
                else if (strMark.EndsWith(">")) break;
                else lstTests.Add(Test(oEnt, oValue));
            }
            switch (strOp)
            {
                case "OR": return lstTests.Contains(true);
                case "XOR": return lstTests.Count(isTrue => isTrue) == 1;
                case "NOT": return lstTests.Contains(false);
                default: return !lstTests.Contains(false);
            }
        }
        private static bool Test(Entity oEnt, TypedValue oValue)
        {
            string strValue = oValue.Value.ToString();
            switch (oValue.TypeCode)
            {
                case 0: return WcMatch(oEnt.GetRXClass().DxfName, strValue);
                case 8: return WcMatch(oEnt.Layer, strValue);
                case 67: return (oEnt.BlockName == BlockTableRecord.ModelSpace ? "0" : "1") == strValue;
                case 410: return WcMatch(((oEnt.OwnerId.Obj as BlockTableRecord)?.LayoutId.Obj as Layout)?.LayoutName, strValue);
                case 1001: return oEnt.XData != null && oEnt.XData.AsArray().Any(oData => oData.TypeCode == 1001 && WcMatch(oData.Value.ToString(), strValue));
            }
            // Only group codes 0, 8, 67, 410 and 1001 are tested, and any other throws, while
            // AutoCAD filters on many more, such as colour (62).
            throw new ArgumentException("selection filter group code " + oValue.TypeCode + " is not known here");
        }
        private static bool WcMatch(string strText, string strPatterns)
        {
            foreach (string strPattern in strPatterns.Split(','))
            {
                bool isNot = strPattern.StartsWith("~");
                string strRegex = Regex.Replace(isNot ? strPattern.Substring(1) : strPattern, @"`.|\[~|.", oMatch =>
                {
                    switch (oMatch.Value)
                    {
                        case "*": return ".*";
                        case "?": return ".";
                        case "#": return "[0-9]";
                        case "@": return "[A-Za-z]";
                        case ".": return "[^A-Za-z0-9]";
                        case "[~": return "[^";
                        case "[": case "]": return oMatch.Value;
                    }
                    return Regex.Escape(oMatch.Value.TrimStart('`'));
                });
                if (Regex.IsMatch(strText ?? "", "^" + strRegex + "$", RegexOptions.IgnoreCase) != isNot) return true;
            }
            return false;
        }
        private static bool Inside(Entity oEnt, Point3dCollection polygon)
        {
            List<Point3d> lstPoints = new List<Point3d>();
            Curve oCurve = oEnt as Curve;
            if (oCurve != null)
            {
                double nStart = oCurve.StartParam, nSpan = oCurve.EndParam - oCurve.StartParam;
                int n = oCurve is Polyline || oCurve is Polyline2d || oCurve is Polyline3d ? 8 * (int)Math.Ceiling(nSpan) : 64;
                for (int i = 0; i <= n; i++) lstPoints.Add(oCurve.GetPointAtParameter(nStart + nSpan * i / n));
            }
            else
            {
                Extents3d oExt = oEnt.GeometricExtents;
                Point3d ptMin = oExt.MinPoint, ptMax = oExt.MaxPoint;
                lstPoints.AddRange(new[] { ptMin, new Point3d(ptMax.X, ptMin.Y, 0), ptMax, new Point3d(ptMin.X, ptMax.Y, 0), ptMin });
            }
            for (int i = 0; i < lstPoints.Count; i++)
            {
                if (!InPolygon(lstPoints[i], polygon) || (i > 0 && Crosses(lstPoints[i - 1], lstPoints[i], polygon))) return false;
            }
            return true;
        }
        private static bool InPolygon(Point3d pt, Point3dCollection polygon)
        {
            bool isIn = false;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                Point3d a = polygon[i], b = polygon[j];
                if (Side(a, b, pt) == 0 && Math.Min(a.X, b.X) - 1e-8 <= pt.X && pt.X <= Math.Max(a.X, b.X) + 1e-8 && Math.Min(a.Y, b.Y) - 1e-8 <= pt.Y && pt.Y <= Math.Max(a.Y, b.Y) + 1e-8) return true;
                if ((a.Y > pt.Y) != (b.Y > pt.Y) && pt.X < (b.X - a.X) * (pt.Y - a.Y) / (b.Y - a.Y) + a.X) isIn = !isIn;
            }
            return isIn;
        }
        private static bool Crosses(Point3d p, Point3d q, Point3dCollection polygon)
        {
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                if (Side(p, q, polygon[i]) * Side(p, q, polygon[j]) < 0 && Side(polygon[i], polygon[j], p) * Side(polygon[i], polygon[j], q) < 0) return true;
            }
            return false;
        }
        private static int Side(Point3d a, Point3d b, Point3d c)
        {
            double nCross = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
            return Math.Abs(nCross) < 1e-8 ? 0 : Math.Sign(nCross);
        }
    }
}
