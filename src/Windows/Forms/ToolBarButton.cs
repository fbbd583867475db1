using System;
using System.Drawing;
using System.Windows.Forms;

namespace Beldavia.Windows.Forms
{
	public delegate void ToolBarButtonClickEventHandler(object sender, ToolBarButtonClickEventArgs e);

	/// <summary>
	/// A button of a Beldavia ToolBar: a hover button that draws its image and reports its
	/// click through the toolbar's ButtonClick.
	/// </summary>
	public class ToolBarButton : HooverButton
	{
		private const int DropDownArrowWidth = 10;

		private ToolBarButtonStyle _style = ToolBarButtonStyle.PushButton;
		private Image _effectiveImage;
		private int _imageIndex = -1;

		public ToolBarButton()
		{
			Size = new Size(23, 22);
		}

		/// <summary>
		/// The toolbar that holds the button, which is its parent.
		/// </summary>
		public ToolBar ToolBar
		{
			get { return Parent as ToolBar; }
		}

		public ToolBarButtonStyle Style
		{
			get { return _style; }
			set
			{
				_style = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The index of the button's image in the ImageList of its toolbar.
		/// </summary>
		public int ImageIndex
		{
			get { return _imageIndex; }
			set
			{
				_imageIndex = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The image the button draws: the one set here, else its image in the toolbar's ImageList.
		/// </summary>
		public Image EffectiveImage
		{
			get
			{
				if (_effectiveImage != null)
					return _effectiveImage;
				ToolBar toolBar = ToolBar;
				if (toolBar != null && toolBar.ImageList != null && ImageIndex >= 0 && ImageIndex < toolBar.ImageList.Images.Count)
					return toolBar.ImageList.Images[ImageIndex];
				return null;
			}
			set
			{
				_effectiveImage = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			int room = Width;
			if (Style == ToolBarButtonStyle.DropDownButton)
			{
				room -= DropDownArrowWidth;
				int x = room + 2;
				int y = Height / 2 - 1;
				e.Graphics.FillPolygon(SystemBrushes.ControlText, new Point[] {
					new Point(x, y), new Point(x + 5, y), new Point(x + 2, y + 3) });
			}

			Image image = EffectiveImage;
			if (image != null)
				e.Graphics.DrawImage(image, (room - image.Width) / 2, (Height - image.Height) / 2, image.Width, image.Height);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			ToolBar toolBar = ToolBar;
			if (toolBar != null)
				toolBar.OnButtonClick(new ToolBarButtonClickEventArgs(this));
		}
	}
}
