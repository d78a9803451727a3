using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace braraVia.Common
{
	public static class Windows
	{
		/// <summary>
		/// The process of the given name that owns the window, else the first process of that name.
		/// </summary>
		public static Process FindProcess(string strName, IntPtr hWnd)
		{
			Process[] arrProcesses = Process.GetProcessesByName(strName);
			return arrProcesses.FirstOrDefault(p => p.MainWindowHandle == hWnd) ?? arrProcesses.FirstOrDefault();
		}

		public static bool SetFocusToPointer(IntPtr hWnd)
		{
			Control oControl = Control.FromHandle(hWnd);
			return oControl != null && oControl.Focus();
		}
	}
}
