using System;
using System.Drawing;
using System.Windows.Forms;

namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// A small modal dialog that asks for a new name.
	/// </summary>
	public class RenameDialog : Form
	{
		private readonly TextBox _name = new TextBox();

		private RenameDialog(string caption, string prompt, string currentName)
		{
			Text = caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 100);

			Label label = new Label();
			label.Text = prompt;
			label.SetBounds(12, 12, 276, 20);

			_name.Text = currentName;
			_name.SetBounds(12, 36, 276, 20);

			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(132, 66, 75, 23);

			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(213, 66, 75, 23);

			Controls.AddRange(new Control[] { label, _name, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// Shows the dialog with the current name, and returns the name entered, or null when it
		/// was cancelled.
		/// </summary>
		public static string ShowRenameDialog(IWin32Window owner, string caption, string prompt, string currentName)
		{
			using (RenameDialog dialog = new RenameDialog(caption, prompt, currentName))
			{
				return dialog.ShowDialog(owner) == DialogResult.OK ? dialog._name.Text : null;
			}
		}
	}
}
