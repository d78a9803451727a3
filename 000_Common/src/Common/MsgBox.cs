using System;
using System.Windows.Forms;

namespace braraVia.Common
{
	/// <summary>
	/// Message boxes of the product.
	/// </summary>
	public static class MsgBox
	{
		public const string Caption = "StadtCAD";

		/// <summary>
		/// Shows an error message; an empty caption gives the product name.
		/// </summary>
		public static void ShowError(string strText, string strCaption)
		{
			MessageBox.Show(strText, strCaption == null || strCaption == "" ? Caption : strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
