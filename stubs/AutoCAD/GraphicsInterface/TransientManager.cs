// Stand-in for AutoCAD (not Autodesk code): transient graphics: the manager keeps what it is handed to draw.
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
            Transients.Add(new Transient(drawable));
            return true;
        }
        public void UpdateTransient(Drawable drawable, IntegerCollection viewportNumbers)
        {
            // the kept drawable is read back as it is now: there is nothing to redraw
        }
        public bool EraseTransient(Drawable drawable, IntegerCollection viewportNumbers) => Transients.Remove(Find(drawable));
        private Transient Find(Drawable drawable) => Transients.Find(oItem => ReferenceEquals(oItem.Drawable, drawable));
        public sealed class Transient
        {
            internal Transient(Drawable drawable)
            {
                Drawable = drawable;
            }
            public Drawable Drawable { get; }
        }
    }
}
