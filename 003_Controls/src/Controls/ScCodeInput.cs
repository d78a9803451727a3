/*
 * Keeps the box limited to digits: Text assignments, text changes and leaving the control all run
 * the current text through AssignText, which drops every non-numeric character, stores the rest in
 * _Value and writes it back; KeyDown also blocks most non-digit keys beforehand.
 */
using braraVia.StadtCAD;

using System;
using System.Windows.Forms;

namespace braraVia.Controls
{
    /// <summary>
    /// Gibt Werte in die vorhandene Codenummer im Projekt ein ...
    /// </summary>
    public class ScCodeInput : TextBox
    {
        private string _Value = "";

        //----------------------------------------------------------------
        // Public Properties
        //----------------------------------------------------------------

        public override string Text { get { return base.Text; } set { AssignText(value); } }

        /// <summary>
        /// Null leaves Text and _Value untouched; "A-12b3" becomes "123", and a string with no
        /// digits becomes empty.
        /// </summary>
        private void AssignText(string strVal)
        {
            if (strVal == null)
                return;

            if (strVal == "")
                _Value = "";
            else
            {
                // Aus Text alle numerischen Zeichen extrahieren ...
                string numStr = "";
                char[] arrChars = strVal.ToCharArray();

                foreach (char chr in arrChars)
                {
                    if (Char.IsNumber(chr))
                        numStr += chr;
                }
                _Value = numStr;
            }

            // Writing base.Text can raise TextChanged, which reruns this on already filtered text
            // and yields the same string.
            base.Text = _Value;
        }

        public string Value { get { return _Value; } set { _Value = value; base.Text = value; } }

        //----------------------------------------------------------------
        // Konstruktor / Destruktor
        //----------------------------------------------------------------

        public ScCodeInput()
        {
            KeyDown += new KeyEventHandler(OnKeyDown);
            Leave += new EventHandler(OnKillFocus);
            TextChanged += new EventHandler(OnTextChanged);
        }

        //----------------------------------------------------------------
        // Events
        //----------------------------------------------------------------

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys below Keys.Help, such as Back, Delete, Tab and the arrows, still pass so
            // editing works; the letter A (65) is suppressed.
            if (e.KeyValue < '0' || e.KeyValue > '9')
                if (e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9)
                    if (e.KeyCode >= Keys.Help)
                        e.SuppressKeyPress = true;
        }

        private void OnKillFocus(object sender, EventArgs e)
        {
            AssignText(base.Text);
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            AssignText(base.Text);
        }
    }
}
