/*
 * Three event delegate types, each taking a sender and its own matching event-args type.
 */
namespace Beldavia.Threading
{
	public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);
	public delegate void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs e);
	public delegate void DoWorkEventHandler(object sender, DoWorkEventArgs e);
}
