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

		/// <summary>
		/// A dialog without control box gets its caption with its text; the designed client size is kept, as Windows does (Mono shrank it).
		/// </summary>
		public override string Text
		{
			get { return base.Text; }
			set
			{
				// Setting the caption can change the window frame and with it the client area, so
				// the client size is saved and restored around it to keep the designed layout
				// size.
				System.Drawing.Size oClient = ClientSize;
				base.Text = value;
				ClientSize = oClient;
			}
		}
	}
}
