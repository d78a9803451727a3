// Stand-in for AutoCAD (not Autodesk code): prompt options and results, selection sets and filters, editor event arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        /// <summary>
        /// This stub has only four statuses, whereas AutoCAD's PromptStatus also has Keyword, Other
        /// and Modeless, so code comparing against those cannot be exercised here.
        /// </summary>
        None = 5000, OK = 5100, Error = -5001, Cancel = -5002
    }
    public class PromptPointOptions
    {
        public PromptPointOptions(string message) => Message = message;
        public string Message { get; set; }
        public bool AllowNone { get; set; }
    }
    public class PromptSelectionOptions
    {
        public bool AllowDuplicates { get; set; }
        public bool AllowSubSelections { get; set; }
        public string MessageForAdding { get; set; }
        public string MessageForRemoval { get; set; }
    }
    public class PromptPointResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value)
        {
            Status = status;
            Value = value;
        }
        public PromptStatus Status { get; }
        public Point3d Value { get; }
    }
    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }
    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) => ObjectId = id;
        public ObjectId ObjectId { get; }
    }
    public class SelectionSet
    {
        private readonly ObjectId[] _Ids;
        internal SelectionSet(IEnumerable<ObjectId> ids) => _Ids = ids.ToArray();
        public int Count => _Ids.Length;
        public SelectedObject this[int index] => new SelectedObject(_Ids[index]);
        public ObjectId[] GetObjectIds() => (ObjectId[])_Ids.Clone();
    }
    public sealed class SelectionFilter
    {
        private readonly TypedValue[] _Values;
        public SelectionFilter(TypedValue[] value) => _Values = value;
        public TypedValue[] GetFilter() => _Values;
    }
    public delegate void SelectionAddedEventHandler(object sender, SelectionAddedEventArgs e);
    public class SelectionAddedEventArgs : EventArgs
    {
        private readonly List<int> _Removed = new List<int>();
        internal SelectionAddedEventArgs(SelectionSet added) => AddedObjects = added;
        public SelectionSet AddedObjects { get; }
        public void Remove(int index) => _Removed.Add(index);
        internal IEnumerable<ObjectId> Kept => AddedObjects.GetObjectIds().Where((nId, i) => !_Removed.Contains(i));
    }
    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);
    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context) => Context = context;
        public InputPointContext Context { get; }
        public void AppendToolTipText(string value)
        {
            // no cursor here to show a tool tip at
        }
    }
    public class InputPointContext
    {
        /// <summary>
        /// The computed point is the raw point and PointComputed is fixed at true in this stub; in
        /// AutoCAD the computed point includes object snaps and other input adjustments, so it can
        /// differ from the raw point.
        /// </summary>
        internal InputPointContext(Point3d pt) => RawPoint = ComputedPoint = pt;
        public bool PointComputed => true;
        public Point3d ComputedPoint { get; }
        public Point3d RawPoint { get; }
    }
}
