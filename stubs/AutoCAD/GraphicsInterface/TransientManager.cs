// Stand-in for AutoCAD (not Autodesk code): transient graphics: the manager keeps what it is handed to draw, with its viewports.
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract class Drawable : Runtime.RXObject
    {
    }
    public enum TransientDrawingMode
    {
        DirectShortTerm = 0, Main = 3
    }
    public sealed class TransientManager
    {
        public static TransientManager CurrentTransientManager { get; } = new TransientManager();
        public List<Transient> Transients { get; } = new List<Transient>();
        public bool AddTransient(Drawable drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            if (Find(drawable) != null) return false;
            Transients.Add(new Transient(drawable, new List<int>(Numbers(viewportNumbers))));
            return true;
        }
        public void UpdateTransient(Drawable drawable, IntegerCollection viewportNumbers)
        {
            Transient oItem = Find(drawable);
            if (oItem != null) oItem.Updates++;
        }
        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers) => Transients.Remove(Find(drawable));
        private Transient Find(Drawable drawable) => Transients.Find(oItem => ReferenceEquals(oItem.Drawable, drawable));
        private static IEnumerable<int> Numbers(IntegerCollection viewportNumbers)
        {
            foreach (int n in viewportNumbers) yield return n;
        }
        public sealed class Transient
        {
            internal Transient(Drawable drawable, List<int> viewports)
            {
                Drawable = drawable;
                Viewports = viewports;
            }
            public Drawable Drawable { get; }
            public List<int> Viewports { get; }
            public int Updates { get; internal set; }
        }
    }
}
