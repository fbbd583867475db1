using System.Windows.Forms;

namespace Beldavia.Windows.Forms
{
	/// <summary>
	/// This class contains a variety of helpful message box methods based on
	/// the static <see cref="MessageBox.Show(string)" /> method.
	/// </summary>
	/// <remarks>
	/// The different types of messages boxes display commonly used types of messages.
	/// By encapsulating the message box functionality into these well-named methods, it
	/// becomes easier to remember how to use and differentiate the different types of
	/// message boxes. Initially the message box methods were not found to be necessary
	/// because the methods can easily be invoked using the underlying <see cref="MessageBox.Show(string)" />
	/// methods, but as time went on they proved to be a handy time saver. More recently,
	/// we also decided that the <see cref="MessageBoxUtil.ShowErrorMessage(string)">Show Error Message</see>
	/// method could be enhanced to automatically include the product name and version.
	/// </remarks>
	public class MessageBoxUtil
	{
		/// <summary>
		/// Private constructor to enforce static methods.
		/// </summary>
		private MessageBoxUtil() { }

		/// <summary>
		/// Shows an error message to the user.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <returns>One of the <see cref="DialogResult"/> values.</returns>
		public static DialogResult ShowErrorMessage(string message)
		{
			return ShowErrorMessage((IWin32Window)null, message);
		}

		/// <summary>
		/// Shows an error message to the user with a caption.
		/// </summary>
		/// <param name="caption">The caption</param>
		/// <param name="message">The message.</param>
		/// <returns>One of the <see cref="DialogResult"/> values.</returns>
		public static DialogResult ShowErrorMessage(string caption, string message)
		{
			return ShowErrorMessage(null, caption, message);
		}

		/// <summary>
		/// Shows an error message to the user with an owner.
		/// </summary>
		/// <param name="owner">The owner of the message.</param>
		/// <param name="message">The message.</param>
		/// <returns>One of the <see cref="DialogResult"/> values.</returns>
		public static DialogResult ShowErrorMessage(IWin32Window owner, string message)
		{
			return ShowErrorMessage(owner,
				string.Concat(Application.ProductName, " ", Application.ProductVersion), message);
		}

		/// <summary>
		/// Shows an error message to the user with an owner and caption.
		/// </summary>
		/// <param name="owner">The owner of the message.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="message">The message.</param>
		/// <returns>One of the <see cref="DialogResult"/> values.</returns>
		public static DialogResult ShowErrorMessage(IWin32Window owner, string caption, string message)
		{
			return MessageBox.Show(owner, message, caption,
				MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}
}
