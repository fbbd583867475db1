namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// The standard buttons of a MessageBoxEx; each returns the MessageBoxExResult of its name.
	/// </summary>
	public enum MessageBoxExButtons
	{
		Ok,
		Cancel,
		Yes,
		No,
		Abort,
		Retry
	}
}
