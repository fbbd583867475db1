/*
 * Three outcomes named by this enum; Default is the zero value.
 */
namespace Beldavia.Windows.Forms
{
	public enum TimeoutResult
	{
		Default = 0,
		Cancel = 1,
		Timeout = 2
	}
}
