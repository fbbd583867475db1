/*
 * Sends a message alone, with importance, end-of-message flag and argument, or as event args.
 */
namespace Beldavia.Event{
	public interface IMessageBroker{
		void SendMessage(string message);
		void SendMessage(string message, MessageImportance importance);
		void SendMessage(string message, MessageImportance importance, bool endOfMessage, object argument);
		void SendMessage(MessageEventArgs args);
	}
}
