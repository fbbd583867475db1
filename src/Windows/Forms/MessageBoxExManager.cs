namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// Creates the message boxes with custom buttons.
	/// </summary>
	public static class MessageBoxExManager
	{
		/// <summary>
		/// Creates a message box with no buttons yet.
		/// </summary>
		/// <param name="name">The name the caller knows the box by; may be null.</param>
		public static MessageBoxEx CreateMessageBox(string name)
		{
			return new MessageBoxEx();
		}
	}
}
