/*
 * Shows a Windows Forms context menu of command keywords at the cursor inside AutoCAD, and sends
 * the clicked keyword to the current document's command line. A single shared instance is managed
 * by ShowCurrent and CloseCurrent, which refill or dispose it. While an instance lives, a native
 * window-message filter registered through acad.exe closes the menu on mouse clicks outside it or
 * on Escape. Icons come from a static table keyed by upper-case keyword.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using braraVia.Properties;

namespace braraVia.AutoCAD {
	public class KeywordContextMenu {

		private ContextMenuStrip _ContextMenu;

		#region Contructor

		/// <summary>
		/// The constructor fills the items and registers the message filter at once, so each
		/// instance must be disposed to unregister it again.
		/// </summary>
		public KeywordContextMenu(IEnumerable<string> lstStrings) {
			this._ContextMenu = new ContextMenuStrip();
			this.Add(lstStrings);

			// The delegate is kept in a field so it stays reachable for the garbage collector
			// while native code holds a pointer to it. Dispose passes this same instance to remove
			// the filter.
			this.evtCallBackFunc = new WindowHookProc(this.WindowsHook);
			if (Common.OS.Is64Bit) acedRegisterFilterWinMsgx64(evtCallBackFunc);
			else acedRegisterFilterWinMsgx86(evtCallBackFunc);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The keyword is read from Tag rather than Text. It is sent with character code 20 before
		/// it and a carriage return (13) after it, and the carriage return ends the input as Enter
		/// would.
		/// </summary>
		private static void OnMenuItemClick(object sender, EventArgs e) {
			ToolStripMenuItem nSender = (ToolStripMenuItem)sender;
			string strKeyword = nSender.Tag.ToString();
			Docs.CurrentDoc.SendStringToExecute(((char)20).ToString() + "" + strKeyword + (char)13, false, false, false);
		}

		private void Add(IEnumerable<string> lstStrings) {
			foreach (string strKeyword in lstStrings) {
				// An empty string or "-" becomes a separator instead of a menu item.
				if (strKeyword == "" || strKeyword == "-") this._ContextMenu.Items.Add(new ToolStripSeparator());
				else {
					ToolStripMenuItem oMenuItem = new ToolStripMenuItem(strKeyword, GetIcon(strKeyword), new EventHandler(KeywordContextMenu.OnMenuItemClick));
					oMenuItem.Tag = strKeyword;
					this._ContextMenu.Items.Add(oMenuItem);
				}				
			}
		}
		#endregion

		#region Public Methods

		public void Close() {
			if (this._ContextMenu.Visible) this._ContextMenu.Close();
		}

		public void Dispose() {
			if (this._ContextMenu.Visible) this._ContextMenu.Close();
			this._ContextMenu.Dispose();

			// Unregisters with the same delegate instance that the constructor registered, then
			// drops the reference.
			if (Common.OS.Is64Bit) acedRemoveFilterWinMsgx64(evtCallBackFunc);
			else acedRemoveFilterWinMsgx86(evtCallBackFunc);
			this.evtCallBackFunc = null;
		}

		public void Show() {
			// An empty item list shows nothing. Otherwise the menu opens at the current screen
			// cursor position.
			if (this._ContextMenu.Items.Count > 0) this._ContextMenu.Show(System.Windows.Forms.Cursor.Position);
		}
		#endregion

		#region Public Static Properties

		public static bool IsCurrentVisible { get { return (KeywordContextMenu._Current != null && KeywordContextMenu._Current._ContextMenu.Visible); } }
		#endregion

		#region Public Static Methods

		/// <summary>
		/// The first call creates the shared instance. Later calls clear and refill its items,
		/// reusing the filter that is already registered.
		/// </summary>
		public static void ShowCurrent(IEnumerable<string> lstItems) {
			if (KeywordContextMenu._Current == null) KeywordContextMenu._Current = new KeywordContextMenu(lstItems);
			else {
				KeywordContextMenu._Current._ContextMenu.Items.Clear();
				KeywordContextMenu._Current.Add(lstItems);
			}
			KeywordContextMenu._Current.Show();
		}
		public static void CloseCurrent() {
			if (KeywordContextMenu._Current != null) {
				// Disposing also unregisters the filter, so the next ShowCurrent builds and
				// registers a fresh instance.
				KeywordContextMenu._Current.Dispose();
				KeywordContextMenu._Current = null;
			}
		}
		#endregion

		#region Static Members & Methods for .NET AutoCAD Window Message Hook

		private static KeywordContextMenu _Current = null;
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int WindowHookProc(ref Message msgWinForm);
		private WindowHookProc evtCallBackFunc = null;
		
		[DllImport("acad.exe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "?acedRegisterFilterWinMsg@@YAHQ6AHPAUtagMSG@@@Z@Z")]
		static extern Int32 acedRegisterFilterWinMsgx86(WindowHookProc evtCallBackFunc);
		[DllImport("acad.exe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "?acedRegisterFilterWinMsg@@YAHQ6AHPEAUtagMSG@@@Z@Z")]
		static extern Int32 acedRegisterFilterWinMsgx64(WindowHookProc evtCallBackFunc);
		[DllImport("acad.exe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "?acedRemoveFilterWinMsg@@YAHQ6AHPAUtagMSG@@@Z@Z")]
		static extern Int32 acedRemoveFilterWinMsgx86(WindowHookProc evtCallBackFunc);
		[DllImport("acad.exe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "?acedRemoveFilterWinMsg@@YAHQ6AHPEAUtagMSG@@@Z@Z")]
		static extern Int32 acedRemoveFilterWinMsgx64(WindowHookProc evtCallBackFunc);
		
		/// <summary>
		/// AutoCAD calls this for window messages while the filter is registered. It returns 0 on
		/// every path and only closes the menu as a side effect.
		/// </summary>
		private int WindowsHook(ref Message msgWinForm) {
			if (msgWinForm.Msg == 0x201 || msgWinForm.Msg == 0x204) {
				// WM_LBUTTONDOWN or WM_RBUTTONDOWN
				if (this._ContextMenu.Visible) {
					Point oCursor = System.Windows.Forms.Cursor.Position;
					// Bounds are inclusive: with Left 100 and Width 150, X from 100 to 250 counts
					// as inside, and a click there leaves the menu open.
					if (this._ContextMenu.Left <= oCursor.X && oCursor.X <= this._ContextMenu.Left + this._ContextMenu.Width
						&& this._ContextMenu.Top <= oCursor.Y && oCursor.Y <= this._ContextMenu.Top + this._ContextMenu.Height) {
						return 0;
					} else this._ContextMenu.Close();
				}
			}	else if (msgWinForm.Msg == 0x100) {
				// WM_KEYDOWN
				if (msgWinForm.WParam.ToInt32() == (int)System.Windows.Forms.Keys.Escape) {
					this._ContextMenu.Close();
				}
			}
			return 0;
		}
		#endregion

		#region Static Members for Icons

		private static Hashtable _Icons = KeywordContextMenu.GetIcons();

		private static Hashtable GetIcons() {
			return new Hashtable {
				{ "AUSGANGSPUNKT", Resources.icoSurveyTool },
				{ "BEZUGSPUNKT", Resources.icoSurveyPoint },
				{ "POLAR", Resources.icoPointPolar },
				{ "VORWÄRTS", Resources.icoPointForward },
				{ "RÜCKWÄRTS", Resources.icoPointBackward },
				{ "ABSTAND", Resources.icoDist },
				{ "PUNKT", Resources.icoDot },
				{ "REGENERIEREN", Resources.icoRegen },
				{ "NEUZEICHNEN", Resources.icoRedraw },
				{ "ZURÜCK", Resources.icoUndo },
				{ "EIGENSCHAFTEN", Resources.icoSettings },
				{ "WARTEN", Resources.icoTime },
				{ "SCHLIEßEN", Resources.icoPlineClose },
				{ "BOGEN", Resources.icoArc },
				{ "VERFOLGEN", Resources.icoPlineFollower },
				{ "ZENTRUM", Resources.icoCenter },
				{ "WECHSELN", Resources.icoReverseSegment },
				{ "TANGENTIAL", Resources.icoArcTangential },
				{ "ABRUNDEN", Resources.icoArcFillet },
				{ "FESTPUNKT", Resources.icoArc3P },
				{ "RADIUS", Resources.icoArcRadius },
				{ "BOGENENDE", Resources.icoArcBulge },
				{ "GERADE", Resources.icoArcLine }
			};
		}

		private static Image GetIcon(string strKey) {
			// The lookup upper-cases the keyword, so "Polar" matches POLAR. Keywords not in the
			// table get no image.
			if (_Icons.ContainsKey(strKey.ToUpper())) return Common.Convert.RessourceImage(_Icons[strKey.ToUpper()] as Icon);
			else return null;
		}
		#endregion

	}
}
