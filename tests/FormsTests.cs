/*
 * Drives the library's WinForms controls on real, shown forms. Each test builds its controls and
 * shows them through Show, so that layout and painting have run, then acts through Click, which
 * goes through the protected OnClick the way a mouse click does. It then checks positions, drawn
 * pixels, raised events and bound values. Find searches a control tree depth first for the first
 * control of a type, to reach pop-ups and nested parts. Modal dialogs opened by the code under
 * test are answered by a DialogPresser created just before the action that opens them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Beldavia.ComponentModel;
using Beldavia.Resources;
using Beldavia.Windows.Forms;
using Beldavia.Windows.Forms.Design;
using Xunit;
using ToolBar = Beldavia.Windows.Forms.ToolBar;
using ToolBarButton = Beldavia.Windows.Forms.ToolBarButton;
using ToolBarButtonClickEventArgs = Beldavia.Windows.Forms.ToolBarButtonClickEventArgs;

namespace Beldavia.Tests
{
	public class FormsTests
	{
		/// <summary>Clicks a control through its own click path, as a mouse click does.</summary>
		private static void Click(Control control)
		{
			// OnClick is protected, so it is found with NonPublic instance binding flags and
			// invoked with empty event data.
			typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
		}

		private static Form Show(params Control[] controls)
		{
			Form form = new Form();
			form.ClientSize = new Size(400, 300);
			form.Controls.AddRange(controls);
			// Refresh and DoEvents let the pending layout and paint messages run before the caller
			// starts asserting on sizes and positions.
			form.Show();
			form.Refresh();
			Application.DoEvents();
			return form;
		}

		/// <summary>
		/// Searches depth first: each child is tested before its own children, so the first match
		/// in that order wins. It returns null when no control of the type exists.
		/// </summary>
		private static T Find<T>(Control parent) where T : Control
		{
			foreach (Control control in parent.Controls)
			{
				if (control is T)
					return (T)control;
				T inner = Find<T>(control);
				if (inner != null)
					return inner;
			}
			return null;
		}

		[Fact]
		public void ToolBarLaysOutItsButtonsAndReportsClicks()
		{
			ToolBar toolBar = new ToolBar();
			toolBar.ImageList = new ImageList();
			toolBar.ImageList.Images.Add(new Bitmap(16, 16));
			ToolBarButton first = new ToolBarButton();
			ToolBarButton second = new ToolBarButton();
			second.ImageIndex = 0;
			toolBar.Buttons.Add(first);
			toolBar.Buttons.Add(second);
			ToolBarButton clicked = null;
			toolBar.ButtonClick += delegate(object sender, ToolBarButtonClickEventArgs e) { clicked = e.Button; };

			using (Form form = Show(toolBar))
			{
				// The buttons are laid out left to right from (1, 2), each placed directly after
				// the width of the one before it.
				Assert.Equal(new Point(1, 2), first.Location);
				Assert.Equal(new Point(1 + first.Width, 2), second.Location);
				Assert.Same(toolBar, second.ToolBar);
				Assert.Equal(new Size(16, 16), second.EffectiveImage.Size);
				// The first button has no ImageIndex, so it has no image, while the second takes
				// image 0 from the toolbar's ImageList.
				Assert.Null(first.EffectiveImage);
				// The toolbar's height is only bounded from below, since it depends on the system
				// border size.
				Assert.True(toolBar.Height >= 22 + SystemInformation.BorderSize.Height + 4);

				Click(second);
				Assert.Same(second, clicked);

				Assert.True(toolBar.ShowToolTips);
				toolBar.ShowToolTips = false;
				Assert.False(toolBar.ShowToolTips);
			}
		}

		[Fact]
		public void HooverButtonFitsItsCaptionAndRepaintsWhenPushed()
		{
			HooverButton button = new HooverButton();
			button.Size = new Size(60, 22);
			button.Text = "A caption far too long for this button";
			button.BackColor = Color.White;
			button.ForeColor = Color.Black;
			using (Form form = Show(button))
			using (Bitmap bitmap = new Bitmap(button.Width, button.Height))
			{
				// Dark pixels on the white background are taken as caption text; none of them may
				// fall within 2 pixels of the left or right edge, so the long caption has to be
				// fitted inside the button.
				button.DrawToBitmap(bitmap, new Rectangle(0, 0, button.Width, button.Height));
				bool text = false, overflow = false;
				for (int x = 0; x < bitmap.Width; x++)
					for (int y = 0; y < bitmap.Height; y++)
						if (bitmap.GetPixel(x, y).R < 128)
						{
							text = true;
							overflow |= x < 2 || x >= bitmap.Width - 2;
						}
				Assert.True(text);
				Assert.False(overflow);

				bool invalidated = false;
				button.Invalidated += delegate { invalidated = true; };
				// Setting Pushed must raise Invalidated so that the button is painted again in its
				// new state.
				button.Pushed = true;
				Assert.True(invalidated);
			}
		}

		/// <summary>
		/// Implementing IOuterContainer is all that is needed to make this panel the place where
		/// the colour well opens, as the second half of the colour picker test shows.
		/// </summary>
		private class Host : Panel, IOuterContainer
		{
		}

		[Fact]
		public void ColorPickerOpensItsWellAndReportsThePickedColour()
		{
			Color[] colors = { Color.Red, Color.Green, Color.Blue };
			ToolBar toolBar = new ToolBar();
			ColorPickerToolbarButton picker = new ColorPickerToolbarButton();
			picker.AvailableColors = colors;
			toolBar.Buttons.Add(picker);
			ToolBarButton clicked = null;
			toolBar.ButtonClick += delegate(object sender, ToolBarButtonClickEventArgs e) { clicked = e.Button; };

			using (Form form = Show(toolBar))
			{
				Click(picker);
				// Clicking the picker adds the well to the form and places it at the picker's
				// lower-left corner, one pixel above its bottom edge, in screen coordinates.
				ColorPickerWell well = Find<ColorPickerWell>(form);
				Assert.Same(form, well.Parent);
				Assert.Equal(picker.PointToScreen(new Point(0, picker.Height - 1)), form.PointToScreen(well.Location));
				Assert.True(picker.Pushed);

				List<ColorPickerWellBucket> buckets = new List<ColorPickerWellBucket>();
				// The buckets sit together in a single container, so the bucket found first leads
				// to all of its siblings.
				foreach (Control control in Find<ColorPickerWellBucket>(well).Parent.Controls)
					buckets.Add((ColorPickerWellBucket)control);
				Assert.Equal(3, buckets.Count);
				// Clicking the second bucket selects Green, removes the well from the form and
				// raises the toolbar's ButtonClick for the picker.
				Click(buckets[1]);
				Assert.Equal(Color.Green, picker.SelectedColor);
				Assert.Null(well.Parent);
				Assert.Same(picker, clicked);

				// Clicking the picker toggles the well: one click shows it again and the next one
				// removes it.
				Click(picker);
				Assert.Same(form, well.Parent);
				Click(picker);
				Assert.Null(well.Parent);

				Click(picker);
				// The HooverButton inside the well clears the choice, leaving Color.Empty.
				Click(Find<HooverButton>(well));
				Assert.Equal(Color.Empty, picker.SelectedColor);

				// A new colour list takes effect the next time the well opens, here with a single
				// bucket; the last click closes it again.
				picker.AvailableColors = new[] { Color.Black };
				Click(picker);
				Assert.Single(Find<ColorPickerWellBucket>(well).Parent.Controls);
				Click(picker);
			}

			Host host = new Host();
			host.Size = new Size(300, 200);
			ToolBar hosted = new ToolBar();
			ColorPickerToolbarButton inHost = new ColorPickerToolbarButton();
			hosted.Buttons.Add(inHost);
			host.Controls.Add(hosted);
			using (Form form = Show(host))
			{
				Click(inHost);
				// Inside an IOuterContainer, the well opens in that container and not in the form.
				Assert.Same(host, Find<ColorPickerWell>(host).Parent);
				Click(inHost);
			}
		}
	
		[Fact]
		public void ColorPickerWellShowsItsColoursAndReportsTheSelection()
		{
			ColorPickerWell well = new ColorPickerWell();
			// With 8 columns, the 40 default colours make 5 rows, so bucket 9 is the second colour
			// of the second row.
			well.NoOfCols = 8;
			well.Visible = true;
			Color selected = Color.Empty;
			well.ColorSelected += delegate { selected = well.SelectedColor; };
			using (Form form = Show(well))
			{
				Control buckets = Find<ColorPickerWellBucket>(well).Parent;
				// One bucket is created for each default colour, and the ColorSelected handler
				// reads the choice back from SelectedColor.
				Assert.Equal(ColorPickerWell.DefaultColors.Length, buckets.Controls.Count);
				Assert.Equal(40, buckets.Controls.Count);
				Click(buckets.Controls[9]);
				Assert.Equal(ColorPickerWell.DefaultColors[9], selected);
				Assert.Equal("automatic", well.AutomaticButtonText);
			}
		}

		[Fact]
		public void FallbackResourceManagerFallsBackForMissingStrings()
		{
			FallbackResourceManager resources = new FallbackResourceManager(typeof(ColorPickerWell));
			// A key found in the resources gives its stored text, and a missing key gives the
			// fallback passed in.
			Assert.Equal("automatic", resources.GetString("automaticColorLabel", "x"));
			Assert.Equal("x", resources.GetString("noSuchString", "x"));
		}

		/// <summary>
		/// EnumDefaultNullValue names the member that SelectedEnum returns when nothing is
		/// selected.
		/// </summary>
		[EnumDefaultNullValue("None")]
		public enum Fruit
		{
			None,
			[Description("Green apple")]
			Apple,
			Pear,
			/// <summary>
			/// Browsable(false) keeps Hidden out of the list that SetItems builds from the enum
			/// type.
			/// </summary>
			[Browsable(false)]
			Hidden
		}

		public enum Plain
		{
			One,
			Two
		}

		[Fact]
		public void EnumComboBoxListsBrowsableValuesByDisplayName()
		{
			EnumComboBox combo = new EnumComboBox();
			using (Form form = Show(combo))
			{
				combo.SetItems(typeof(Fruit));
				// None, Apple and Pear are listed, and Hidden is left out; Apple shows its
				// Description text in place of its name.
				Assert.Equal(3, combo.Items.Count);
				Assert.Equal("Green apple", combo.GetItemText(combo.Items[1]));
				combo.SelectedEnum = Fruit.Pear;
				Assert.Equal(Fruit.Pear, combo.SelectedEnum);
				combo.SelectedIndex = -1;
				Assert.Equal(Fruit.None, combo.SelectedEnum);

				// An explicit array of values is listed as given, so Hidden is included and shows
				// its plain name because it has no Description.
				combo.SetItems(new[] { Fruit.Pear, Fruit.Hidden });
				Assert.Equal(2, combo.Items.Count);
				Assert.Equal("Hidden", combo.GetItemText(combo.Items[1]));

				EnumComboBox plain = new EnumComboBox();
				form.Controls.Add(plain);
				plain.SetItems(typeof(Plain));
				plain.SelectedIndex = -1;
				// Plain has no EnumDefaultNullValue, so reading SelectedEnum with nothing selected
				// throws.
				Assert.Throws<ArgumentNullException>(() => plain.SelectedEnum);
			}
		}

		public class Address
		{
			public string City { get; set; }
		}

		public class Customer
		{
			public int Id { get; set; }
			public Address Address { get; set; }
		}

		[Fact]
		public void BoundNullableComboBoxOffersTheNullItemFirst()
		{
			DataTable table = new DataTable();
			table.Columns.Add("id", typeof(int));
			table.Columns.Add("name", typeof(string));
			table.Rows.Add(1, "one");
			table.Rows.Add(2, "two");

			BoundNullableComboBox combo = new BoundNullableComboBox();
			// ValueMember is set both before and after DataSource, so the combo has to keep it
			// across the binding.
			combo.ValueMember = "id";
			CurrencyManager rows;
			using (Form form = Show(combo))
			{
				combo.DataSource = table;
				combo.DisplayMember = "name";
				combo.ValueMember = "id";
				// Two rows give three items: an empty item first, shown as an empty string,
				// followed by the rows.
				Assert.Equal(3, combo.Items.Count);
				Assert.Equal("", combo.GetItemText(combo.Items[0]));
				Assert.Equal("two", combo.GetItemText(combo.Items[2]));
				combo.SelectedValue = 2;
				Assert.Equal(2, combo.SelectedValue);
				combo.SelectedIndex = 0;
				// Choosing the empty item gives DBNull.Value as the selected value.
				Assert.Equal(DBNull.Value, combo.SelectedValue);
				// Moving the form's CurrencyManager for the table to row position 1 changes the
				// combo's selection to that row, whose id is 2.
				rows = (CurrencyManager)form.BindingContext[table];
				rows.Position = 1;
				Assert.Equal(2, combo.SelectedValue);

				BoundNullableComboBox customers = new BoundNullableComboBox();
				form.Controls.Add(customers);
				customers.DataSource = new List<Customer> {
					new Customer { Id = 7, Address = new Address { City = "Oslo" } },
					new Customer { Id = 8, Address = new Address { City = "Rome" } } };
				// DisplayMember may be a dotted path into nested properties, and it is kept as
				// written.
				customers.DisplayMember = "Address.City";
				customers.ValueMember = "Id";
				Assert.Equal("Address.City", customers.DisplayMember);
				Assert.Equal("Rome", customers.GetItemText(customers.Items[2]));
				customers.SelectedValue = 8;
				Assert.Equal(8, customers.SelectedValue);

				BindingList<object> mixed = new BindingList<object> { new Customer { Id = 1 } };
				BoundNullableComboBox mixedCombo = new BoundNullableComboBox();
				form.Controls.Add(mixedCombo);
				mixedCombo.DataSource = mixed;
				// Once the combo is bound to a list of Customer items, adding an item of another
				// type throws ArrayTypeMismatchException.
				Assert.Throws<ArrayTypeMismatchException>(() => mixed.Add(new Address()));

			}
			// A disposed combo leaves the process-wide cache of list managers.
			Type managers = typeof(BoundNullableComboBox).GetNestedType("NullableCurrencyManager", BindingFlags.NonPublic);
			// The private static _cache Hashtable of the nested NullableCurrencyManager type is
			// read by reflection and looked up with the CurrencyManager taken while the form was
			// still open.
			Assert.False(((System.Collections.Hashtable)managers.GetField("_cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).ContainsKey(rows));
		}

		[Fact]
		public void FolderTreeViewBrowsesAndRenamesFolders()
		{
			string root = Path.Combine(Path.GetTempPath(), "beldavia-tree-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "a", "inner"));
			Directory.CreateDirectory(Path.Combine(root, "b"));
			try
			{
				FolderTreeView tree = new FolderTreeView();
				tree.Size = new Size(300, 250);
				using (Form form = Show(tree))
				{
					tree.DirectoryInfo = new DirectoryInfo(root);
					TreeNode top = tree.Nodes[0];
					tree.SelectedNode = top;
					// The child nodes come in file-system order, so the node for "a" is picked by
					// its text rather than by its position.
					TreeNode a = top.Nodes[0].Text == "a" ? top.Nodes[0] : top.Nodes[1];
					Assert.Equal(new[] { "a", "b" }, new[] { a.Text, (a == top.Nodes[0] ? top.Nodes[1] : top.Nodes[0]).Text });
					tree.SelectedNode = a;
					Assert.Equal(Path.Combine(root, "a"), tree.SelectedDirectory.FullName);
					Assert.Equal("inner", a.Nodes[0].Text);

					// The first context-menu entry renames the selected folder; the presser types
					// the new name into the dialog's text box and presses its button.
					MenuItem rename = tree.ContextMenu.MenuItems[0];
					using (DialogPresser presser = new DialogPresser("OK"))
					{
						presser.TypeText = "renamed";
						rename.PerformClick();
					}
					Assert.True(Directory.Exists(Path.Combine(root, "renamed")));
					Assert.Equal("renamed", a.Text);
					// The rename reaches the child nodes as well, so their DirectoryInfo points
					// into the renamed folder.
					Assert.Equal(Path.Combine(root, "renamed", "inner"), ((FolderTreeNode)a.Nodes[0]).DirectoryInfo.FullName);

					// An invalid name brings a second dialog after the first, and both are
					// answered with OK; the folder keeps its previous name.
					using (DialogPresser presser = new DialogPresser("OK", "OK"))
					{
						presser.TypeText = "bad:name";
						rename.PerformClick();
					}
					Assert.True(Directory.Exists(Path.Combine(root, "renamed")));

					// Cancel leaves the folder unchanged and creates no folder with the typed
					// name.
					using (DialogPresser presser = new DialogPresser("Cancel"))
					{
						presser.TypeText = "other";
						rename.PerformClick();
					}
					Assert.True(Directory.Exists(Path.Combine(root, "renamed")));
					Assert.False(Directory.Exists(Path.Combine(root, "other")));
				}
			}
			finally
			{
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void OkCancelApplyControlShowsAndReportsItsButtons()
		{
			OkCancelApplyControl strip = new OkCancelApplyControl();
			List<OkCancelApplyButtons> clicked = new List<OkCancelApplyButtons>();
			strip.ButtonClicked += delegate(object sender, OkCancelApplyButtonEventArgs e) { clicked.Add(e.Button); };
			using (Form form = Show(strip))
			{
				Button ok = null, cancel = null, apply = null;
				foreach (Control control in strip.Controls)
				{
					// The buttons are found by their captions, so these captions must stay as they
					// are.
					if (control.Text == "Ok") ok = (Button)control;
					if (control.Text == "Cancel") cancel = (Button)control;
					if (control.Text == "Apply") apply = (Button)control;
				}
				int width = strip.Width;
				// Dropping Apply hides that button and narrows the strip so that Cancel's right
				// edge meets the strip's right edge.
				strip.Buttons = OkCancelApplyButtons.Ok | OkCancelApplyButtons.Cancel;
				Assert.False(apply.Visible);
				Assert.True(strip.Width < width);
				Assert.Equal(cancel.Right, strip.Width);

				// IsValid controls whether Ok is enabled, and IsChanged controls whether Apply is
				// enabled.
				strip.IsValid = false;
				Assert.False(ok.Enabled);
				strip.IsValid = true;
				strip.IsChanged = false;
				Assert.False(apply.Enabled);
				strip.IsChanged = true;
				Assert.True(apply.Enabled);

				ok.PerformClick();
				Assert.Equal(new[] { OkCancelApplyButtons.Ok }, clicked.ToArray());
			}
		}

		public class Settings
		{
			public string Name { get; set; }
			public override string ToString() { return "My settings"; }
		}

		/// <summary>
		/// Stands in for the design-time editor service: GetService returns this object only when
		/// IWindowsFormsEditorService is requested, and ShowDialog records that it was used before
		/// showing the dialog modally.
		/// </summary>
		private class EditorService : IWindowsFormsEditorService, IServiceProvider
		{
			public bool Shown;
			public object GetService(Type serviceType) { return serviceType == typeof(IWindowsFormsEditorService) ? this : null; }
			public void CloseDropDown() { }
			public void DropDownControl(Control control) { }
			public DialogResult ShowDialog(Form dialog)
			{
				Shown = true;
				return dialog.ShowDialog();
			}
		}

		[Fact]
		public void PropertyGridEditorEditsTheValueInAGrid()
		{
			Settings settings = new Settings { Name = "old" };
			EditorService service = new EditorService();
			object result;
			using (DialogPresser presser = new DialogPresser("Ok"))
			{
				// Runs inside the modal grid dialog: it climbs to the root grid item, then goes
				// through each category to the Name property and sets it through its descriptor.
				presser.BeforePress = delegate(Form form)
				{
					PropertyGrid grid = Find<PropertyGrid>(form);
					GridItem item = grid.SelectedGridItem;
					while (item.Parent != null)
						item = item.Parent;
					foreach (GridItem category in item.GridItems)
						foreach (GridItem property in category.GridItems)
							if (property.Label == "Name")
								property.PropertyDescriptor.SetValue(grid.SelectedObject, "new");
				};
				// The dialog's caption is the edited object's ToString text.
				result = new PropertyGridEditor().EditValue(null, service, settings);
				Assert.Equal("My settings", presser.Caption);
			}
			Assert.True(service.Shown);
			// The editor returns the same instance it was given, changed in place.
			Assert.Same(settings, result);
			Assert.Equal("new", settings.Name);
		}
	}
}
