/*
 * Dialog that shows one object in a full-size PropertyGrid, with the buttons in a panel docked at
 * the bottom. Setting Value loads the object into the grid and uses its ToString as the title. Ok
 * hides the form, and the edited object stays readable through Value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Beldavia.Windows.Forms.Design
{
	public class PropertyGridEditorForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PropertyGrid propertyGrid1;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Button bu_ok;
		private System.Windows.Forms.Button bu_cancel;

		public object Value
		{
			get{ return propertyGrid1.SelectedObject; }
			set
			{ 
				propertyGrid1.SelectedObject = value; 
				this.Text = (value != null) ? value.ToString() : "[No value loaded]";
			}
		}

		public PropertyGridEditorForm() { InitializeComponent(); }

		private void InitializeComponent()
		{
			this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
			this.panel1 = new System.Windows.Forms.Panel();
			this.bu_cancel = new System.Windows.Forms.Button();
			this.bu_ok = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// propertyGrid1
			// 
			this.propertyGrid1.CommandsVisibleIfAvailable = true;
			this.propertyGrid1.Dock = DockStyle.Fill;
			this.propertyGrid1.LargeButtons = false;
			this.propertyGrid1.LineColor = SystemColors.ScrollBar;
			this.propertyGrid1.Location = new Point(0, 0);
			this.propertyGrid1.Name = "propertyGrid1";
			this.propertyGrid1.Size = new Size(292, 241);
			this.propertyGrid1.TabIndex = 0;
			this.propertyGrid1.Text = "propertyGrid1";
			this.propertyGrid1.ViewBackColor = SystemColors.Window;
			this.propertyGrid1.ViewForeColor = SystemColors.WindowText;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.bu_cancel);
			this.panel1.Controls.Add(this.bu_ok);
			this.panel1.Dock = DockStyle.Bottom;
			this.panel1.Location = new Point(0, 241);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(292, 32);
			this.panel1.TabIndex = 1;
			// 
			// bu_cancel
			// 
			this.bu_cancel.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.bu_cancel.DialogResult = DialogResult.Cancel;
			this.bu_cancel.Location = new Point(210, 5);
			this.bu_cancel.Name = "bu_cancel";
			this.bu_cancel.TabIndex = 1;
			this.bu_cancel.Text = "Cancel";
			this.bu_cancel.Visible = false;

			// 
			// bu_ok
			// 
			this.bu_ok.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.bu_ok.Location = new Point(129, 5);
			this.bu_ok.Name = "bu_ok";
			this.bu_ok.TabIndex = 0;
			this.bu_ok.Text = "Ok";
			this.bu_ok.Click += new EventHandler(bu_ok_Click);
			// 
			// PropertyGridEditorForm
			// 
			this.AcceptButton = this.bu_ok;
			this.AutoScaleBaseSize = new Size(5, 13);
			this.CancelButton = this.bu_cancel;
			this.ClientSize = new Size(292, 273);
			this.ControlBox = false;
			this.Controls.Add(this.propertyGrid1);
			this.Controls.Add(this.panel1);
			this.Name = "PropertyGridEditorForm";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "PropertyGridEditorForm";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Only hides the form; no DialogResult is assigned.
		/// </summary>
		private void bu_ok_Click(object sender, EventArgs e)
		{
			this.Hide();
		}
	}
}
