/*
 * Shows a panel of clickable color buckets, optionally topped by an automatic button that stands
 * for Color.Empty, and tracks which one is chosen. Property setters and the first paint call
 * DoLayout, which rebuilds the buckets inside pa_well and sizes the whole control. _selectedButton
 * is the single button drawn pushed. UpdateSelectedColor matches it to SelectedColor, while a
 * click works the other way: it sets SelectedColor from the clicked button and then raises
 * ColorSelected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Beldavia.Resources;

namespace Beldavia.Windows.Forms
{
	public class ColorPickerWell : Panel
	{
		/// <summary>
		/// Used when AvailableColors is unset at runtime; its 40 entries fill five rows at the
		/// default eight columns.
		/// </summary>
		public static readonly Color[ ] DefaultColors = new Color[]{
			Color.FromArgb(0, 0, 0),
			Color.FromArgb(153, 51, 0),
			Color.FromArgb(51, 51, 0),
			Color.FromArgb(0, 51, 0),
			Color.FromArgb(0, 51, 102),
			Color.FromArgb(0, 0, 128),
			Color.FromArgb(51, 51, 153),
			Color.FromArgb(51, 51, 51),
			Color.FromArgb(128, 0, 0),
			Color.FromArgb(255, 102, 0),
			Color.FromArgb(128, 128, 0),
			Color.FromArgb(0, 128, 0),
			Color.FromArgb(0, 128, 128),
			Color.FromArgb(0, 0, 255),
			Color.FromArgb(102, 102, 153),
			Color.FromArgb(128, 128, 128),
			Color.FromArgb(255, 0, 0),
			Color.FromArgb(255, 153, 0),
			Color.FromArgb(153, 204, 0),
			Color.FromArgb(51, 153, 102),
			Color.FromArgb(51, 204, 204),
			Color.FromArgb(51, 102, 255),
			Color.FromArgb(128, 0, 128),
			Color.FromArgb(150, 150, 150),
			Color.FromArgb(205, 0, 205),
			Color.FromArgb(255, 204, 0),
			Color.FromArgb(255, 255, 0),
			Color.FromArgb(0, 255, 0),
			Color.FromArgb(0, 255, 255),
			Color.FromArgb(0, 204, 255),
			Color.FromArgb(153, 51, 102),
			Color.FromArgb(192, 192, 192),
			Color.FromArgb(255, 153, 204),
			Color.FromArgb(255, 204, 153),
			Color.FromArgb(255, 255, 153),
			Color.FromArgb(204, 255, 204),
			Color.FromArgb(204, 255, 255),
			Color.FromArgb(153, 204, 255),
			Color.FromArgb(204, 153, 255),
			Color.FromArgb(255, 255, 255)
		};


		protected internal static readonly Color ColorPickBorderColor = Color.FromArgb(128,128,128);
		protected internal static readonly Pen ColorPickBorderPen = new Pen( ColorPickBorderColor, 1 );

		private const int MarginWidth = 3;
		private const int BorderWidth = 1;
		
		
		/// <summary>
		/// Sets both the well width and the point where DoLayout wraps to a new row.
		/// </summary>
		private int _noOfCols = 8;
		private Color[ ] _availableColors;

		private Color _selectedColor = Color.Empty;
		/// <summary>
		/// Holds either a bucket inside pa_well or hb_automaticColor.
		/// </summary>
		private HooverButton _selectedButton;
		
		private const int LabelHeight = 23;

		private bool _showAutoAutomaticSelector = true;

		private Panel pa_well;
		private HooverButton hb_automaticColor;

		private bool _needsRelayout = true;


		public string AutomaticButtonText
		{
			get {return hb_automaticColor.Text;}
			set {hb_automaticColor.Text = value;}
		}

		

		[DefaultValue( null )]
		public Color[ ] AvailableColors
		{
			get
			{
				// Outside design mode an unset list falls back to DefaultColors; in design mode
				// null is returned as is.
				if ( ! DesignMode && _availableColors == null )
				{
					return DefaultColors;
				}
				return _availableColors;
			}
			set
			{
				_availableColors = value;
				DoLayout();
			}
		}

		[DefaultValue( 8 )]
		public int NoOfCols
		{
			get {return _noOfCols;}
			set
			{
				_noOfCols = value;
				DoLayout();
			}
		}


		[DefaultValue( typeof ( Color ), "Empty" )]
		public Color SelectedColor
		{
			get { return _selectedColor; }
			set
			{
				// Only a real change moves the pushed button, and no ColorSelected event is raised
				// here.
				if ( value != _selectedColor )
				{
					_selectedColor = value;
					
					UpdateSelectedColor();
				}
			}
		}

		[DefaultValue( true )]
		public bool ShowAutomaticSelector
		{
			get {return _showAutoAutomaticSelector;}
			set
			{
				_showAutoAutomaticSelector = value;
				DoLayout();
			}
		}


		/// <summary>
		/// Adds DefaultValue(false) to match the constructor, which starts the well hidden; get and
		/// set go straight to the base.
		/// </summary>
		[DefaultValue(false)]
		new public bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
			}
		}




		public ColorPickerWell()
		{
			Visible = false;
			
			InitializeComponent();
			hb_automaticColor.Visible = ShowAutomaticSelector;
			
			_needsRelayout = true;
			// The resource lookup replaces the "Automatic" text set in InitializeComponent, and it
			// falls back to "automatic" when the resource is missing.
			FallbackResourceManager resManager = new FallbackResourceManager(GetType());
			hb_automaticColor.Text = resManager.GetString("automaticColorLabel", "automatic");
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Covers a control whose properties were never set, so the first paint still builds
			// the buckets.
			if ( _needsRelayout )
			{
				DoLayout();
			}
			// Subtracting one keeps the right and bottom edges inside the client area.
			e.Graphics.DrawRectangle( HooverButton.HighLightBorderPen, 0, 0, Width-1, Height-1);
			base.OnPaint( e );
		}

		private void DoLayout()
		{
			SuspendLayout();
			Controls.Clear();

			
			
			// Width of well in # of selectors
			int selectorsPerRow = Math.Min( NoOfCols, AvailableColors == null ? 0 : AvailableColors.Length );
			if ( ShowAutomaticSelector )
			{
				// With the automatic button, the well is always NoOfCols wide. For example, 3
				// colors at 8 columns give 3 selectors per row without it and 8 with it; 40 colors
				// at 8 columns give 5 rows.
				selectorsPerRow = Math.Max( selectorsPerRow, NoOfCols );
			}

			// Height of actual well in # of selectors
			int rows = AvailableColors == null ? 0 : 
				(int) System.Math.Ceiling( AvailableColors.Length / (selectorsPerRow*1.0 ) );


			// Actual well dimension in pixels
			Size wellSize = new Size(selectorsPerRow * ColorPickerWellBucket.DefaultWidth, 
			                         rows * ColorPickerWellBucket.DefaultWidth );

			pa_well.Size = wellSize;
			// The old buckets are released; the selection is found again among the new ones.
			if ( _selectedButton is ColorPickerWellBucket )
				_selectedButton = null;
			// Disposing a child removes it from pa_well, so index 0 holds a new control on each
			// pass until the well is empty.
			while ( pa_well.Controls.Count > 0 )
				pa_well.Controls[0].Dispose();
			
			// Set margin
			int m = 4;

			int x = 0;
			int y = 0;
			for ( int i = 0; AvailableColors != null && i < AvailableColors.Length; ++i )
			{
				ColorPickerWellBucket b = new ColorPickerWellBucket();
				b.Color = AvailableColors[i];
				b.Location = new Point( x, y );
				b.Click +=new EventHandler(button_Click);
				pa_well.Controls.Add( b );

				x+=ColorPickerWellBucket.DefaultWidth;
				// Wraps after every NoOfCols buckets: at 8 columns, bucket i=7 ends the row and
				// i=8 starts at x=0, one bucket width lower.
				if ( ((i+1) % NoOfCols) == 0 )
				{
					x = 0;
					y += ColorPickerWellBucket.DefaultWidth;
				}
			}
			
			// The margin m is added on each side of the well.
			int outerWidth = pa_well.Width+m*2;
			int outerHeight = pa_well.Height+m*2;

			// The automatic selector is placed above the well
			if ( ShowAutomaticSelector )
			{
				hb_automaticColor.Size = new Size(pa_well.Width, LabelHeight);
				hb_automaticColor.Location = new Point( m, m );
				// Removing the handler before adding it keeps repeated layouts from attaching
				// button_Click more than once.
				hb_automaticColor.Click -=new EventHandler(button_Click);
				hb_automaticColor.Click +=new EventHandler(button_Click);
				pa_well.Location = new Point( m, m+hb_automaticColor.Height );
				Controls.Add( hb_automaticColor );
				outerHeight += hb_automaticColor.Height;
			}
			else
			{
				pa_well.Location = new Point( m, m );
				Size = pa_well.Size;
			}

			Controls.Add( pa_well );

			Size = new Size( outerWidth, outerHeight );

			// Pushes the selection again among the newly created buckets.
			UpdateSelectedColor();
			ResumeLayout();
			_needsRelayout = false;
		}

			
		private void InitializeComponent()
		{
			this.hb_automaticColor = new HooverButton();
			this.pa_well = new System.Windows.Forms.Panel();
			// 
			// hb_automaticColor
			// 
			this.hb_automaticColor.Location = new System.Drawing.Point(17, 17);
			this.hb_automaticColor.Name = "hb_automaticColor";
			this.hb_automaticColor.TabIndex = 0;
			this.hb_automaticColor.Text = "Automatic";
			// 
			// pa_well
			// 
			this.pa_well.Location = new System.Drawing.Point(163, 17);
			this.pa_well.Name = "pa_well";
			this.pa_well.TabIndex = 0;
			// 
			// ColorPickerWell
			// 
			this.Size = new System.Drawing.Size(292, 273);
		}

		/// <summary>
		/// If the pushed button already matches SelectedColor, it returns early. Otherwise it
		/// releases that button and searches again: Empty selects the automatic button, and any
		/// other color selects the last bucket with an equal color. If no bucket matches, nothing
		/// stays pushed.
		/// </summary>
		private void UpdateSelectedColor()
		{
			if ( _selectedButton != null )
			{
				if ( _selectedButton is ColorPickerWellBucket
					&& ((ColorPickerWellBucket)_selectedButton).Color == SelectedColor )
				{
					return;
				}
				else if ( ! (_selectedButton is ColorPickerWellBucket)
					&& SelectedColor == Color.Empty )
				{
					return;
				}
				_selectedButton.Pushed = false;
				_selectedButton = null;
			}

			if ( SelectedColor == Color.Empty )
			{
				_selectedButton = hb_automaticColor;
			}
			else
			{
				// The cast holds because pa_well only ever receives buckets; the automatic button
				// is added to the outer Controls.
				foreach ( ColorPickerWellBucket b in pa_well.Controls )
				{
					if ( SelectedColor == b.Color )
					{
						_selectedButton = b;
					}
				}
			}
			if ( _selectedButton != null )
			{
				_selectedButton.Pushed = true;
			}
		}

		private EventHandler _colorSelected;

		public event EventHandler ColorSelected
		{
			// Synchronized accessors serialize concurrent subscribe and unsubscribe calls on this
			// instance.
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { _colorSelected = (EventHandler)Delegate.Combine( _colorSelected, value ); }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { _colorSelected = (EventHandler)Delegate.Remove( _colorSelected, value ); }
		}

		public void OnColorSelected( EventArgs e )
		{
			if ( _colorSelected != null )
				_colorSelected( this, e );
		}


		/// <summary>
		/// The setter's UpdateSelectedColor finds the clicked button already matching and returns.
		/// ColorSelected is raised even when the color did not change.
		/// </summary>
		private void button_Click( object sender, EventArgs e )
		{

		
			if ( _selectedButton != null )
			{
				_selectedButton.Pushed = false;
			}
			_selectedButton = sender as HooverButton;
			if ( _selectedButton != null )
			{
				_selectedButton.Pushed = true;
				
				if ( _selectedButton is ColorPickerWellBucket )
				{
					SelectedColor = ((ColorPickerWellBucket)_selectedButton).Color;
				}
				else
				{
					SelectedColor = Color.Empty;
				}
				OnColorSelected( e );
			}
		}

	} // ColorPickerWell
} // Beldavia.Windows.Forms
