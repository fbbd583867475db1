using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace Beldavia.Windows.Forms
{
	public class ColorPickerToolbarButton : ToolBarButton
	{
		// keep track of the 'active' colour Picker, so that we
		// can hide the picker's WELL control if the user opens
		// another picker
		private static ColorPickerToolbarButton ActiveColorPicker;

		private Control ContainingControl
		{
			get
			{
				if (_containingControl==null)
				{
					Control cur=ToolBar; // the toolbar is the button's parent
					while (cur!=null && (!(cur is Form) &&  !(cur is IOuterContainer)))
						cur=cur.Parent;
					_containingControl=cur;
				}
				return _containingControl;
			}
		}

		private ColorPickerWell _well;
		private System.Windows.Forms.ImageList imageList1;
		private System.ComponentModel.IContainer components;
		private Control _containingControl;
		private System.Drawing.Color[] _availableColors;
		ColorPickerToolbarButtonTypes _colorPickerToolbarButtonType;

		//Text to show in the AutomaticButton. blank means the little dropdown arrow
		public string AutomaticButtonText 
		{
			get {return _well.AutomaticButtonText;}
			set { _well.AutomaticButtonText=value;	}
		}
		
		public ColorPickerToolbarButtonTypes ColorPickerToolbarButtonType
		{
			get {return _colorPickerToolbarButtonType;}
			set {_colorPickerToolbarButtonType=value;}
		}

		[DefaultValue(typeof(Color),"Empty")]
		public Color SelectedColor
		{
			get { return _well.SelectedColor; }
			set
			{
				if (value!=this.SelectedColor)
				{
					_well.SelectedColor = value;
					UpdateImage();
				}
			}
		}

		[Browsable(false),ReadOnly(true),EditorBrowsable(EditorBrowsableState.Never)]
		public new ToolBarButtonStyle Style
		{
			get {return base.Style;}
			set {base.Style=value;}
		}

		Image ColorImage
		{
			get
			{
				return imageList1.Images[(int)ColorPickerToolbarButtonType];		
			}
		}

		/// <summary>
		/// The available colours in the picker
		/// </summary>
		[DefaultValue(null)]
		public Color[] AvailableColors
		{
			get	{ return _well==null? _availableColors: _well.AvailableColors;	}
			set
			{
				if (_well!=null) _well.AvailableColors=value;
				_availableColors=value;
			}
		}


		public ColorPickerToolbarButton()
		{
			InitializeComponent();
			_well.AvailableColors=_availableColors; // in case they set the availableColors prior to construction
			UpdateImage();
		}

		private void InitializeComponent()
		{
this.components = new System.ComponentModel.Container();
System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ColorPickerToolbarButton));
this._well = new ColorPickerWell();
this.imageList1 = new System.Windows.Forms.ImageList(this.components);
// 
// _well
// 
this._well.Location = new System.Drawing.Point(200, 17);
this._well.Name = "_well";
this._well.SelectedColor = System.Drawing.Color.Empty;
this._well.Size = new System.Drawing.Size(8, 8);
this._well.TabIndex = 0;
this._well.Visible = true;
this._well.ColorSelected += new System.EventHandler(this._well_ColorSelected);

// 
// imageList1
// 
this.imageList1.ImageSize = new System.Drawing.Size(16, 13);
this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
// 
// ColorPickerToolbarButton
// 
this.Size = new System.Drawing.Size(33, 22);
this.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;

		}

		private void _well_ColorSelected(object sender, EventArgs e)
		{
			RemoveWell();
			UpdateImage();
			base.OnClick(e);
		}

		private void AddWell()
		{
			// clear the well from the previously displayed colorpicker
			if (ActiveColorPicker!=null) ActiveColorPicker.RemoveWell();
			ActiveColorPicker=this;

			if (ContainingControl!=null)
			{
				// select the point just below the button
				Point screenLoc = PointToScreen(new Point(0,this.Height-1));
				// convert it to the toolbar's container
				Point containingLoc = ContainingControl.PointToClient(screenLoc);

				_well.Location=containingLoc;
				// add the well to both the toolbar and display it
				ContainingControl.Controls.Add(_well);
				ContainingControl.Controls.SetChildIndex(_well,0);
				_well.Visible=true;
				this.Pushed=true;
			}
		}

		private void RemoveWell()
		{
			if (_well.Parent!=null)
			{
				_well.Parent.Controls.Remove(_well);
				this.Pushed=false;
			}
		}

		protected override void OnClick(EventArgs e)
		{
			// if the well is already displayed, remove it
			if (_well.Parent!=null)
			{
				RemoveWell();
				return;
			}
			AddWell();
		}

		private void UpdateImage()
		{
			Image ei = new Bitmap(16,17);
			Graphics g = Graphics.FromImage(ei);
			g.DrawImage(ColorImage,0,0);
			Brush b = new SolidBrush(SelectedColor);
			g.FillRectangle(b,0,13,16,4);
			b.Dispose();
			g.Dispose();
			this.EffectiveImage=ei;
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged (e);
			// get rid of potentially old control
			_containingControl=null;
			UpdateImage();
		}
	}
}
