/*
 * Tests two forms shown over the drawing: KeywordContextMenu, a shared context menu of command
 * keywords, and ScPlineFollowMethod, a small window whose buttons set OSMODE and which remembers
 * its place and check box. The constructor and Dispose both clear the DrawLeadPolygon registry
 * subkey, and Dispose also closes any open menu and restores OSMODE, so one test cannot leave
 * state for the next. Private fields of KeywordContextMenu are read by reflection to reach the
 * menu itself.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using braraVia.AutoCAD;
using braraVia.Common;
using braraVia.Forms;
using Microsoft.Win32;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Tests.ScAcad
{
    public class FormsTests : IDisposable
    {
        private const string SubKey = ScProduct.ScRegistryKey + @"\DrawLeadPolygon";
        /// <summary>
        /// OSMODE as it was when the test class was constructed; Dispose puts it back.
        /// </summary>
        private readonly object _Osmode = AcApp.GetSystemVariable("OSMODE");

        public FormsTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(SubKey, false);
        }

        public void Dispose()
        {
            KeywordContextMenu.CloseCurrent();
            AcApp.SetSystemVariable("OSMODE", _Osmode);
            Registry.CurrentUser.DeleteSubKeyTree(SubKey, false);
        }

        // AutoCAD hands each window message to the registered filters (the C stand-in keeps them)
        [DllImport("libacad.so")]
        private static extern int acadstub_filter_message(ref Message msg);

        private static T Field<T>(Type type, object obj, string strName)
        {
            // Reads a non-public field, a static one when obj is null. An unknown name makes
            // GetField return null, and the call then throws NullReferenceException.
            return (T)type.GetField(strName, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(obj);
        }

        private static ContextMenuStrip CurrentMenu()
        {
            // _Current holds the shared menu object, and _ContextMenu is the strip inside it.
            object oCurrent = Field<object>(typeof(KeywordContextMenu), null, "_Current");
            return Field<ContextMenuStrip>(typeof(KeywordContextMenu), oCurrent, "_ContextMenu");
        }

        [Fact]
        public void KeywordMenuShowsTheKeywordsAtTheCursorAndSendsTheClickedOne()
        {
            using (var dwg = new Drawing())
            {
                Cursor.Position = new Point(300, 200);
                // Both "-" and "" become separators, and the menu opens at the cursor position.
                KeywordContextMenu.ShowCurrent(new[] { "Bogen", "-", "Zurück", "", "Weiter" });
                ContextMenuStrip menu = CurrentMenu();
                Application.DoEvents();
                Assert.True(KeywordContextMenu.IsCurrentVisible);
                Assert.Equal(new Point(300, 200), menu.Location);
                Assert.Equal(new[] { "Bogen", "", "Zurück", "", "Weiter" }, menu.Items.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "" : i.Text));
                Assert.NotNull(menu.Items[2].Image);
                Assert.Null(menu.Items[4].Image);

                menu.Items[2].PerformClick();
                // The click sends a single string to the document, ending in the keyword and a
                // carriage return.
                Assert.Equal(new[] { "\u0014Zurück\r" }, dwg.Doc.SentStrings);

                // Escape reaches the menu through the registered message filter and closes it
                KeywordContextMenu.ShowCurrent(new[] { "Radius" });
                // A second ShowCurrent reuses the same strip and replaces its items with the new
                // keywords.
                Assert.Same(menu, CurrentMenu());
                Assert.Equal("Radius", menu.Items.Cast<ToolStripItem>().Single().Text);
                Assert.True(KeywordContextMenu.IsCurrentVisible);
                // A key-down message for Escape with no window handle.
                Message msg = Message.Create(IntPtr.Zero, 0x100, (IntPtr)Keys.Escape, IntPtr.Zero);
                // The filter call returns 1 when one of the registered filters took the message;
                // here the menu takes it and closes.
                Assert.Equal(1, acadstub_filter_message(ref msg));
                Assert.False(KeywordContextMenu.IsCurrentVisible);

                KeywordContextMenu.CloseCurrent();
                // CloseCurrent disposes the strip, and after that no filter handles Escape, so the
                // call returns 0.
                Assert.True(menu.IsDisposed);
                Assert.Equal(0, acadstub_filter_message(ref msg));
            }
        }

        /// <summary>
        /// The window opens at (100,100) the first time, and each OSMODE button sets the system
        /// variable. pbPoints and pbArbitrary switch GetRealPoint and which of the two buttons is
        /// marked with an image. The moved location and the dynamic check box are both remembered
        /// across showings, the check box in the registry.
        /// </summary>
        [Fact]
        public void PointPickWindowSetsOsmodeAndKeepsItsPlace()
        {
            Cursor.Position = new Point(700, 600);    // away from the window: no mouse-over
            Func<ScPlineFollowMethod> show = () =>
            {
                ScPlineFollowMethod frm = ScPlineFollowMethod.ShowCursorMenu(false, 4);
                Application.DoEvents();
                return frm;
            };
            ScPlineFollowMethod form = show();
            Func<string, Control> control = strName => form.Controls[strName];
            Action<string, int> click = (strName, nOsmode) =>
            {
                ((Button)control(strName)).PerformClick();
                Assert.Equal(nOsmode, System.Convert.ToInt32(AcApp.GetSystemVariable("OSMODE")));
            };
            Assert.Equal(new Point(100, 100), form.Location);
            click("pbOsmEnd", 1);
            click("pbOsmInt", 32);
            Func<string, bool> marked = strName => ((Button)control(strName)).Image != null;
            // Choosing real points sets OSMODE to 0, and choosing arbitrary points brings back the
            // 32 that was set before.
            click("pbPoints", 0);
            Assert.True(form.GetRealPoint && marked("pbPoints") && !marked("pbArbitrary"));
            click("pbArbitrary", 32);
            Assert.True(!form.GetRealPoint && !marked("pbPoints") && marked("pbArbitrary"));
            click("pbOsmNone", 0);
            // The form is moved before Close, so closing stores the new place for the next
            // showing.
            form.Location = new Point(300, 200);
            form.Close();

            form = show();
            Assert.Equal(new Point(300, 200), form.Location);
            Assert.False(((CheckBox)control("chbDynamic")).Checked);
            ((CheckBox)control("chbDynamic")).Checked = true;
            form.Close();
            // Closing stores the check box state in the registry subkey as 1.
            Assert.Equal(1, ScProduct.ScSubKeyValueGet("DrawLeadPolygon", "PlineFollowDynamicDialog"));

            form = show();
            Assert.True(((CheckBox)control("chbDynamic")).Checked);
            form.Close();
            // Close also disposes the form.
            Assert.True(form.IsDisposed);
        }
    }
}
