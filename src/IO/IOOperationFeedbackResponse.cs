/*
 * Responses available as feedback during an IO operation, including retry and abort.
 */
namespace Beldavia.IO{
	public enum IOOperationFeedbackResponse{
		Yes,
		Retry,
		Abort,
		All,
		No,
		None
	}
}
