// Stand-in for AutoCAD (not Autodesk code): the status line progress meter; it keeps its message, limit and position.
namespace Autodesk.AutoCAD.Runtime
{
    public class ProgressMeter : System.IDisposable
    {
        public static ProgressMeter Current { get; private set; }
        public string Message { get; private set; }
        public int Limit { get; private set; }
        public int Position { get; private set; }
        public bool IsDisposed { get; private set; }
        public void SetLimit(int max) => Limit = max;
        public void Start() => Start("");
        /// <summary>
        /// Nothing is shown on the status line in this stub, unlike AutoCAD, which displays the
        /// meter there.
        /// </summary>
        public void Start(string displayString)
        {
            Message = displayString;
            Position = 0;
            Current = this;
        }
        public void MeterProgress()
        {
            if (Position < Limit) Position++;
        }
        public void Stop()
        {
            if (Current == this) Current = null;
        }
        public void Dispose()
        {
            Stop();
            IsDisposed = true;
        }
    }
}
