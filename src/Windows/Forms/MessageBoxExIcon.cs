namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// The icon a MessageBoxEx shows beside its text.
	/// </summary>
	public enum MessageBoxExIcon
	{
		None,
		Question
	}
}
