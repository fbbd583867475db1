/*
 * A flat, button-like control drawn entirely in OnPaint from three flags: whether the mouse is
 * over it, whether a mouse button is held, and the Pushed toggle. The mouse handlers wired in the
 * constructor only update the first two flags and invalidate. Each state change therefore triggers
 * a repaint that chooses a background fill, a border, and centred, truncated text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Beldavia.Drawing;

namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// Summary description for HooverButton.
	/// </summary>
	public class HooverButton : Control
	{
		protected internal static readonly Color HighLightBorderColor = 
			Color.FromArgb(10, 36, 106);
		protected internal static readonly Color MouseDownBackgroundColor =  
			Color.FromArgb(133, 146, 181);
		protected internal static readonly Color HighLightBackgroundColor = 
			Color.FromArgb(182, 189, 210);
		protected internal static readonly Color PushedBackgroundColor = 
			Color.FromArgb(212, 213, 216);

		protected internal static readonly Pen HighLightBorderPen = 
			new Pen(HighLightBorderColor, 1);
		protected internal static readonly Brush HighLightBackgroundBrush = 
			new SolidBrush(HighLightBackgroundColor);
		protected internal static readonly Brush MouseDownBackgroundBrush = 
			new SolidBrush(MouseDownBackgroundColor);
		protected internal static readonly Brush PushedBackgroundBrush = 
			new SolidBrush(PushedBackgroundColor);

		private bool _pushed = false;

		/// <summary>
		/// Will be true when the mouse it hoovering of the control
		/// </summary>
		protected bool IsHoovering = false;

		/// <summary>
		/// Will be true when a mouse button is pressed.
		/// </summary>
		protected bool IsMouseDown = false;


		[DefaultValue(false)]
		public bool Pushed 
		{
			get 
			{
				return _pushed;
			}
			set 
			{
				if (_pushed != value)
				{
					_pushed = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of HooverButton
		/// </summary>
		public HooverButton()
		{
			InitializeComponent();
		}

		protected override void OnPaint(PaintEventArgs e)
		{

			// The darkest fill is used when the pointer is over the control and a button is held
			// or the control is pushed; Pushed with the mouse away gives the lighter pushed fill
			// instead.
			if (IsHoovering && (IsMouseDown==true || Pushed==true))
			{
				// The fill is inset one pixel on each side so the border drawn below surrounds it;
				// for a 20-pixel-wide control it covers x 1 to 18.
				e.Graphics.FillRectangle(MouseDownBackgroundBrush, 
					1, 1, Width-2, Height-2);
			}
			else 
			{
				if (Pushed) 
				{
					e.Graphics.FillRectangle(PushedBackgroundBrush, 
						1, 1, Width-2, Height-2);
				} 
				else if (IsHoovering || IsMouseDown) 
				{
					e.Graphics.FillRectangle(HighLightBackgroundBrush, 
						1, 1, Width-2, Height-2);
				}
			}
			if (IsHoovering || IsMouseDown || Pushed) 
			{
				// A one-pixel pen draws the right and bottom edges at x+width and y+height, so
				// Width-1 keeps them inside; a 20-wide control gets edges at x 0 and 19.
				e.Graphics.DrawRectangle(HighLightBorderPen, 
					0, 0, Width-1, Height-1);
			}
			if (Text!=null && Text.Length > 0) 
			{
				Brush textBrush = new SolidBrush(ForeColor);
				// Text is cut to fit Width-6 with an ellipsis, leaving about three pixels on each
				// side, then centred by its measured size; width 80 with a measured width of 50
				// gives x 15.
				string subStr = FontUtil.CreateFittingTextString(Text, Font, 
					e.Graphics, Width-6, "...");
				SizeF size = e.Graphics.MeasureString(subStr, Font);
				float x = (Width - size.Width) / 2f;
				float y = (Height - size.Height) / 2f;

				e.Graphics.DrawString(subStr, Font, textBrush, x, y);
				textBrush.Dispose();
			}
		}

		private void InitializeComponent()
		{
			this.MouseUp += new MouseEventHandler(this.HooverButton_MouseUp);
			this.MouseLeave += new EventHandler(this.HooverButton_MouseLeave);
			this.MouseDown += new MouseEventHandler(this.HooverButton_MouseDown);
			this.MouseEnter += new EventHandler(this.HooverButton_MouseEnter);
		}

		private void HooverButton_MouseDown(object sender, 
			MouseEventArgs e)
		{
			// Pressing and releasing only change the highlight; Pushed changes only through its
			// property setter.
			IsMouseDown = true;
			Invalidate();
		}

		private void HooverButton_MouseEnter(object sender, System.EventArgs e)
		{
			IsHoovering = true;
			Invalidate();
		}

		private void HooverButton_MouseLeave(object sender, System.EventArgs e)
		{
			// Leaving does not clear IsMouseDown, so a held button keeps the highlight fill and
			// border until MouseUp.
			IsHoovering = false;
			Invalidate();
		}

		private void HooverButton_MouseUp(object sender, 
			MouseEventArgs e)
		{
			IsMouseDown = false;
			Invalidate();
		}
	}
}
