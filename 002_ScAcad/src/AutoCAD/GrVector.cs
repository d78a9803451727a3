using System;
using System.Runtime.InteropServices;
using System.Security;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;

namespace braraVia.AutoCAD
{
    /// <summary>
    /// A temporary vector drawn with acedGrDraw. Nothing is added to the drawing database.
    /// </summary>
    public class GrVector
    {
        // Field variable declarations.
        private int _Color;
        private bool _Highlight;
        private Autodesk.AutoCAD.Geometry.Point3d _Start;
        private Autodesk.AutoCAD.Geometry.Point3d _End;

        #region C API declarations

        // Since arrays are reference types, we don't
        // use out or ref for the array parameters.
        [DllImport("acad.exe",
                 EntryPoint = "acedGrDraw",
                 CharSet = CharSet.Ansi,
                 CallingConvention = CallingConvention.Cdecl)]
        [SuppressUnmanagedCodeSecurity()]
        static extern int acedGrDraw(
            // Actual args are of type double: 
            // dStart[0], dStart[1], dStart[2]
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)]
            double[] ptStart,
            // Actual args are of type double: 
            // dEnd[0], dEnd[1], dEnd[2]
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 3)]
            double[] ptEnd,
            // Actual arg is of type int
            int nColor,
            // Actual arg is of type int
            int nHighlight);

        #endregion

        public int Color
        {
            get { return _Color; }
            set
            {
                // Values outside 0..255 are ignored and the previous color is kept. Example: new
                // GrVector(300, …) keeps 0.
                if (value >= 0 && value <= 255) _Color = value;
            }
        }
        public bool Highlight
        {
            get { return _Highlight; }
            set { _Highlight = value; }
        }
        public Autodesk.AutoCAD.Geometry.Point3d Start
        {
            get { return (_Start); }
            set { _Start = value; }
        }
        public Autodesk.AutoCAD.Geometry.Point3d End
        {
            get { return (_End); }
            set { _End = value; }
        }

        /* Default constructor */
        private GrVector() { }

        /* Change color between +/- to show Vector
         * changing direction temporarily.
        */
        public void Invert()
        {
            // Bypasses the Color setter, so the color may become negative. Example: 7 becomes -7,
            // and a second call gives 7 again.
            _Color *= -1;
        }

        public GrVector(int nColor, Autodesk.AutoCAD.Geometry.Point3d pStart, Autodesk.AutoCAD.Geometry.Point3d pEnd, Boolean doHighlight = true)
        {
            this.Color = nColor;
            _Highlight = doHighlight;
            _Start = pStart;
            _End = pEnd;

        }
        public void Draw()
        {
            // The native function takes int flags, so Highlight is passed as 1 or 0.
            acedGrDraw(_Start.ToArray(), _End.ToArray(), _Color, _Highlight ? 1 : 0);
        }

        /* Assignment version.
        // Draws the vector using current fields.
        // Allows start and end to be saved and assigned once
        //  per command.
        //  Should be used for updates within command methods only
        //  (when [Command("MyCommand")] is a current attribute)
        //  Default for Highlight is true
        */

        public void Draw(int nColor, bool doHighlight = true)
        {
            Color = nColor;
            _Highlight = doHighlight;
            acedGrDraw(_Start.ToArray(), _End.ToArray(), _Color, _Highlight ? 1 : 0);
        }
    }
}
