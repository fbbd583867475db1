/*
 * A hover button that paints a square swatch of its Color inside a border drawn with
 * ColorPickerWell's pen. Setting Color disposes the cached solid brush. The next paint then
 * creates a fresh brush from the new colour.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Beldavia.Windows.Forms
{

	public class ColorPickerWellBucket : HooverButton
	{
		public const int DefaultWidth = 18;
		
		public const int DefaultBucketWidth = 12;
		
		private const int PaddingWidth = 3;

		private System.Drawing.Color _color;

		private System.Drawing.Brush _brush;

		public System.Drawing.Color Color
		{
			get
			{
				return _color;
			}
			set
			{
				_color = value;
				if (_brush != null)
					_brush.Dispose();
				_brush = null;
			}
		}

		private System.Drawing.Brush Brush
		{
			get
			{
				if (_brush == null)
					_brush = new System.Drawing.SolidBrush(Color);
				return _brush;
			}
		}

		public ColorPickerWellBucket()
		{
			this.Size = new System.Drawing.Size(DefaultWidth,DefaultWidth);
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			base.OnPaint (e);
			// The border is drawn at (3,3) with width and height 11, and the fill at (4,4) with
			// 10, one pixel inside it.
			e.Graphics.DrawRectangle(Beldavia.Windows.Forms.ColorPickerWell.ColorPickBorderPen,PaddingWidth,PaddingWidth,DefaultBucketWidth-1,DefaultBucketWidth-1);
			e.Graphics.FillRectangle(this.Brush,PaddingWidth+1,PaddingWidth+1,DefaultBucketWidth-2,DefaultBucketWidth-2);
		}
	}
}
