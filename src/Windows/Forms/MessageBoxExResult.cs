/*
 * Names the possible outcomes of a message box as string constants, including Timeout, so results
 * can be compared as plain text.
 */

namespace Beldavia.Windows.Forms
{	
	public class MessageBoxExResult
	{
		public const string None = "None";
		public const string Ok = "Ok";
		public const string Cancel = "Cancel";
		public const string Yes = "Yes";
		public const string No = "No";
		public const string Abort = "Abort";
		public const string Retry = "Retry";
		public const string Ignore = "Ignore";
		public const string Timeout = "Timeout";
	}

}
