/*
 * Two button kinds; Text is zero, so it is the default value.
 */
namespace Beldavia.Windows.Forms
{
	public enum ColorPickerToolbarButtonTypes
	{
		Text = 0,
		Background = 1
	}
}
