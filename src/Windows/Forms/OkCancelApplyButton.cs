/*
 * A click delegate and bit flags for buttons that can be combined, such as Ok | Cancel = 3.
 */
using System;

namespace Beldavia.Windows.Forms
{
	public delegate void OkCancelApplyButtonEventHandler(object sender, OkCancelApplyButtonEventArgs e);

	[Flags()]
		public enum OkCancelApplyButtons
	{
		Ok = 1 << 0,
		Cancel = 1 << 1,
		Apply = 1 << 2,
	}
}
