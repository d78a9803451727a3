// Stand-in for AutoCAD (not Autodesk code): the main window and the status bar with its panes.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Autodesk.AutoCAD.Windows
{
    public enum PaneStyles
    {
        Normal = 1
    }
    public class Pane
    {
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public PaneStyles Style { get; set; }
        public string Text { get; set; }
        public string ToolTipText { get; set; }
    }
    public class PaneCollection : List<Pane>
    {
    }
    public class StatusBar
    {
        public PaneCollection Panes { get; } = new PaneCollection();
        public void Update()
        {
            // the panes are read as they are: nothing to repaint
        }
    }
    public class Window
    {
        public IntPtr Handle => Process.GetCurrentProcess().MainWindowHandle;
        public string Text { get; set; } = "AutoCAD";
    }
}
