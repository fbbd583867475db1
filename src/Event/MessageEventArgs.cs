/*
 * Carries a message text for events, together with a numeric level, an end-of-message flag and an
 * optional argument. Every constructor chains down to the four-argument one, filling in level 0,
 * endOfMessage true and argument null as defaults. MessageImportance overloads cast the enum to
 * int, and the helper methods compare Level with such a value.
 */
using System;

namespace Beldavia.Event
{
	public class MessageEventArgs : EventArgs
	{
		#region fields
		private string _message;
		private int _level;
		/// <summary>
		/// Every constructor assigns this again through the four-argument constructor.
		/// </summary>
		private bool _endOfMessage = true;
		private object _argument;
		#endregion

		#region properties
		public string Message
		{
			get	{ return _message; }
			set	{ _message = value; }
		}
		/// <summary>
		/// Level accoding to the System.Diagnostics.TraceLevel
		/// </summary>
		public int Level
		{
			get	{ return _level; }
			set	{ _level = value; }
		}

		public bool EndOfMessage
		{
			get { return _endOfMessage; }
			set { _endOfMessage = value; }
		}

		public object Argument
		{
			get { return _argument; }
			set { _argument = value; }
		}
		#endregion

		#region constructors

		public MessageEventArgs(string message) : this(message, 0)
		{}
		
		public MessageEventArgs(string message, int level) : this(message, level, true)
		{}

		public MessageEventArgs(string message, MessageImportance level) : this(message, (int)level)
		{}

		public MessageEventArgs(string message, bool endOfMessage) : this(message, 0, endOfMessage)
		{}
		
		public MessageEventArgs(string message, MessageImportance level, bool endOfMessage) : this(message, (int)level, endOfMessage)
		{}

		public MessageEventArgs(string message, int level, bool endOfMessage) : this(message, level, endOfMessage, null)
		{}
		
		public MessageEventArgs(string message, MessageImportance level, bool endOfMessage, object argument) : this(message, (int)level, endOfMessage, argument)
		{}

		public MessageEventArgs(string message, int level, bool endOfMessage, object argument)
		{
			_message = message;
			_level = level;
			_endOfMessage = endOfMessage;
			_argument = argument;
		}

		#endregion

		#region helper methods

		/// <summary>
		/// Exact match only, whereas IsOfImportance is a threshold test.
		/// </summary>
		public bool EqualsImportance(MessageImportance level)
		{
			return (int)level == Level;
		}

		/// <summary>
		/// True when Level is at or above the int value of level; Level 3 passes for an importance
		/// whose value is 2.
		/// </summary>
		public bool IsOfImportance(MessageImportance level)
		{
			return Level >= (int)level;
		}

		public override string ToString()
		{
			// Index 0 is the newline, so each field goes on its own line, and a null Argument
			// prints as empty.
			return string.Format("Message: {1}{0}Level: {2}{0}EndOfMessage: {3}{0}Argument: {4}", Environment.NewLine, Message, Level, EndOfMessage, Argument);
		}

		#endregion
	}
}
