// Stand-in for AutoCAD (not Autodesk code): transparency of entities (by layer, by block or by alpha value).
namespace Autodesk.AutoCAD.Colors
{
    public enum TransparencyMethod
    {
        ByLayer = 0, ByBlock = 1, ByAlpha = 2
    }

    public partial struct Transparency
    {
        public Transparency(byte alpha)
        {
            Alpha = alpha;
            TransparencyMethod = TransparencyMethod.ByAlpha;
        }
        public Transparency(TransparencyMethod transparencyMethod)
        {
            Alpha = 255;
            TransparencyMethod = transparencyMethod;
        }
        public byte Alpha { get; }
        public TransparencyMethod TransparencyMethod { get; }
    }
}
