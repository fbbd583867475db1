/*
 * Builds one window holding a toolbar, a priority combo box, a city combo box, a folder tree and
 * an OK/Cancel/Apply strip. Main creates each control and wires the toolbar and strip events to
 * delegates that write into one shared status label docked at the bottom. It then adds every
 * control to the form and starts the message loop with Application.Run, which returns only when
 * the form is closed.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Beldavia.Windows.Forms;
using ToolBar = Beldavia.Windows.Forms.ToolBar;
using ToolBarButton = Beldavia.Windows.Forms.ToolBarButton;
using ToolBarButtonClickEventArgs = Beldavia.Windows.Forms.ToolBarButtonClickEventArgs;

namespace Beldavia.Example
{
	public enum Priority
	{
		Low,
		Normal,
		High
	}

	/// <summary>
	/// One form built from the library's controls: a toolbar with a colour picker, an enum combo
	/// box, a nullable combo box, a folder tree and an OK/Cancel/Apply strip.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Windows Forms needs the UI thread to run in a single-threaded apartment, which is what
		/// this attribute sets for Main.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			Application.EnableVisualStyles();

			Form form = new Form();
			form.Text = "Beldavia example";
			form.ClientSize = new Size(520, 420);

			Label status = new Label();
			status.Dock = DockStyle.Bottom;
			status.Text = "Ready";

			ToolBar toolBar = new ToolBar();
			ToolBarButton button = new ToolBarButton();
			button.Text = "New";
			button.Width = 40;
			ColorPickerToolbarButton picker = new ColorPickerToolbarButton();
			toolBar.Buttons.Add(button);
			toolBar.Buttons.Add(picker);
			toolBar.ButtonClick += delegate(object sender, ToolBarButtonClickEventArgs e)
			{
				// The colour picker is itself a button of the toolbar, so its clicks arrive
				// through the same ButtonClick event. Comparing e.Button with picker tells the two
				// apart.
				status.Text = e.Button == picker ? "Colour picked: " + picker.SelectedColor.Name : "Button pressed: " + e.Button.Text;
			};

			EnumComboBox priority = new EnumComboBox();
			priority.SetBounds(12, 40, 150, 21);
			priority.SetItems(typeof(Priority));

			DataTable cities = new DataTable();
			cities.Columns.Add("id", typeof(int));
			cities.Columns.Add("name", typeof(string));
			cities.Rows.Add(1, "Oslo");
			cities.Rows.Add(2, "Rome");
			BoundNullableComboBox city = new BoundNullableComboBox();
			city.SetBounds(180, 40, 150, 21);
			city.DataSource = cities;
			city.DisplayMember = "name";
			city.ValueMember = "id";

			FolderTreeView folders = new FolderTreeView();
			folders.SetBounds(12, 72, 318, 260);
			// The first command-line argument, when one is given, is the folder the tree shows.
			// With no arguments, the tree shows the process's current directory.
			folders.DirectoryInfo = new DirectoryInfo(args.Length > 0 ? args[0] : Environment.CurrentDirectory);

			OkCancelApplyControl buttons = new OkCancelApplyControl();
			buttons.Location = new Point(12, 345);
			buttons.IsChanged = true;
			buttons.ButtonClicked += delegate(object sender, OkCancelApplyButtonEventArgs e)
			{
				status.Text = "Strip button: " + e.Button;
			};

			// Only the toolbar and the status label are docked. The other controls keep the bounds
			// set above.
			form.Controls.AddRange(new Control[] { priority, city, folders, buttons, toolBar, status });
			Application.Run(form);
		}
	}
}
