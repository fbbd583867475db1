/*
 * Provides a bordered panel, docked to the top, that hosts a list of toolbar buttons and sizes
 * itself to fit them. A change to Buttons only sets a flag and invalidates the control. The next
 * OnPaint then runs DoLayout, which rebuilds the child controls, resizes the panel and places the
 * buttons left to right. Buttons raise ButtonClick through OnButtonClick, and ShowToolTips
 * switches the shared ToolTip.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// Custom ToolBar that inherits panel and has a border.
	/// </summary>
	[DefaultEvent("ButtonClick")]
	public class ToolBar : System.Windows.Forms.Panel
	{
		/// <summary>
		/// Gets ToolBarButtonList that represents the buttons in the toolbar.
		/// </summary>
		[Localizable(true), MergableProperty(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ToolBarButtonList Buttons { get { return _buttons; } }

		public System.Windows.Forms.ToolBarAppearance Appearance;
		public bool DropDownArrows;

		private ToolBarButtonList _buttons = new ToolBarButtonList();
		private System.Windows.Forms.ImageList _imageList;

		public System.Windows.Forms.ImageList ImageList
		{
			get { return _imageList; }
			set { _imageList = value; }
		}

		/// <summary>
		/// Passes through to the ToolTip's Active flag, which starts true.
		/// </summary>
		[DefaultValue(true)]
		public bool ShowToolTips { get { return ToolTip.Active; } set { ToolTip.Active = value; } }

		protected internal ToolTip ToolTip { get { return toolTip1; } }


		private ToolTip toolTip1;
		private System.ComponentModel.IContainer components;
		private bool _needsRelayout = true;

		/// <summary>
		/// The sum of button widths plus the border of the current BorderStyle and 2 pixels; e.g.
		/// three 23-pixel buttons with Fixed3D give 69 + Border3DSize.Width + 2. BorderStyle.None
		/// adds no border.
		/// </summary>
		private int PreferredWidth
		{
			get	
			{
				int width = 0;

				foreach (ToolBarButton btn in Buttons)
					width += btn.Width;

				// border size
				switch (this.BorderStyle)
				{
					case BorderStyle.FixedSingle:
						width += SystemInformation.BorderSize.Width;
						break;

					case BorderStyle.Fixed3D:
						width += SystemInformation.Border3DSize.Width;
						break;
				}

				width += 2; // some extra for left and right edges

				return width;
			}
		}

		private int PreferredHeight
		{
			get
			{
				// Example: buttons 20 and 24 pixels high with no border give max(22, 24) + 4 = 28.
				int height = 22; // minimum height no matter what..

				foreach (ToolBarButton btn in Buttons)
					height = Math.Max(height, btn.Height);

				// border height
				switch (this.BorderStyle)
				{
					case BorderStyle.FixedSingle:
						height += SystemInformation.BorderSize.Height;
						break;

					case BorderStyle.Fixed3D:
						height += SystemInformation.Border3DSize.Height;
						break;
				}

				height += 4; // some extra for top and bottom

				return height;
			}
		}
		
		/// <summary>
		/// ToolBar constructor
		/// </summary>
		public ToolBar()
		{
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			// Layout is deferred to painting, so several collection changes cost one rebuild; the
			// flag starts true, so the first paint lays out.
			if (_needsRelayout)
				DoLayout();

			base.OnPaint (e);
		}

		private void DoLayout()
		{
			// Clearing first drops removed buttons and avoids adding a button twice; buttons are
			// then re-added in list order.
			this.Controls.Clear();

			// update my height
			this.Size = new System.Drawing.Size(PreferredWidth, PreferredHeight);

			// now add all buttons to the controls collection of the toolbar.
			int x = 1; // margin
			// Buttons sit 1 pixel from the left and 2 from the top, each placed right after the
			// previous one's width.
			int y = 2;
			foreach (ToolBarButton btn in Buttons)
			{
				btn.Location = new Point(x, y);
				this.Controls.Add(btn);
				x += btn.Width;
			}
			
			// We are up to date now.
			_needsRelayout = false;
		}
			
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			
			this.BorderStyle = BorderStyle.FixedSingle;
			this.Dock = DockStyle.Top;

			this.Buttons.CollectionChanged +=new EventHandler(Buttons_CollectionChanged);
		}

		private void Buttons_CollectionChanged(object sender, EventArgs e)
		{
			// Redraw me.
			_needsRelayout = true;
			// Invalidate forces the repaint that performs the deferred layout.
			this.Invalidate();
		}


		#region ButtonClick event
		/// <summary>
		/// Event that should be fired from children when they are pressed/clicked.
		/// </summary>
		[Category("Behavior")]
		[Description("Occurs when a button in the control is clicked.")]
		public event Beldavia.Windows.Forms.ToolBarButtonClickEventHandler ButtonClick;
		
		/// <summary>
		/// Raises the <see cref="Beldavia.Windows.Forms.ToolBar.ButtonClick"/> event.
		/// </summary>
		/// <param name="e">A <see cref="Beldavia.Windows.Forms.ToolBarButtonClickEventArgs"/> that contains the event data.</param>
		protected internal virtual void OnButtonClick(Beldavia.Windows.Forms.ToolBarButtonClickEventArgs e) 
		{
			// Handlers run directly on the caller's thread; nothing happens when none are
			// attached.
			if (ButtonClick != null) 
				ButtonClick(this, e);
		}
		#endregion

	}
}
