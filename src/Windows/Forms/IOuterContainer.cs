namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// Marks a host control inside which pop-up parts, such as the colour well of a
	/// ColorPickerToolbarButton, open instead of inside the Form.
	/// </summary>
	public interface IOuterContainer
	{
	}
}
