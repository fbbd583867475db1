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
			typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { EventArgs.Empty });
		}

		private static Form Show(params Control[] controls)
		{
			Form form = new Form();
			form.ClientSize = new Size(400, 300);
			form.Controls.AddRange(controls);
			form.Show();
			form.Refresh();
			Application.DoEvents();
			return form;
		}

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
				Assert.Equal(new Point(1, 2), first.Location);
				Assert.Equal(new Point(1 + first.Width, 2), second.Location);
				Assert.Same(toolBar, second.ToolBar);
				Assert.Equal(new Size(16, 16), second.EffectiveImage.Size);
				Assert.Null(first.EffectiveImage);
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
				button.Pushed = true;
				Assert.True(invalidated);
			}
		}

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
				ColorPickerWell well = Find<ColorPickerWell>(form);
				Assert.Same(form, well.Parent);
				Assert.Equal(picker.PointToScreen(new Point(0, picker.Height - 1)), form.PointToScreen(well.Location));
				Assert.True(picker.Pushed);

				List<ColorPickerWellBucket> buckets = new List<ColorPickerWellBucket>();
				foreach (Control control in Find<ColorPickerWellBucket>(well).Parent.Controls)
					buckets.Add((ColorPickerWellBucket)control);
				Assert.Equal(3, buckets.Count);
				Click(buckets[1]);
				Assert.Equal(Color.Green, picker.SelectedColor);
				Assert.Null(well.Parent);
				Assert.Same(picker, clicked);

				Click(picker);
				Assert.Same(form, well.Parent);
				Click(picker);
				Assert.Null(well.Parent);

				Click(picker);
				Click(Find<HooverButton>(well));
				Assert.Equal(Color.Empty, picker.SelectedColor);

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
				Assert.Same(host, Find<ColorPickerWell>(host).Parent);
				Click(inHost);
			}
		}
	}
}
