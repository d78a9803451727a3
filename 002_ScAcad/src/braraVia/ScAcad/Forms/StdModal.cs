using System;
using System.Windows.Forms;

namespace braraVia.Forms
{
	/// <summary>
	/// Base of the product's dialogs: help, cancel and accept buttons, hidden until a dialog shows them.
	/// </summary>
	public class StdModal : Form
	{
		protected Button pbHelp = new Button { Name = "pbHelp", Text = "?", Visible = false };
		protected Button pbCancel = new Button { Name = "pbCancel", Text = "Abbrechen", DialogResult = DialogResult.Cancel, Visible = false };
		protected Button pbAccept = new Button { Name = "pbAccept", Text = "OK", DialogResult = DialogResult.OK, Visible = false };

		public StdModal()
		{
			Controls.Add(pbHelp);
			Controls.Add(pbCancel);
			Controls.Add(pbAccept);
			AcceptButton = pbAccept;
			CancelButton = pbCancel;
		}
	}
}
