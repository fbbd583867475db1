/*
 * Event handler signature receiving a sender and MessageEventArgs.
 */
namespace Beldavia.Event{
	public delegate void MessageEventHandler(object sender, MessageEventArgs e);
}
