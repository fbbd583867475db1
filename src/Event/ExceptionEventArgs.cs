using System;

namespace Beldavia.Event
{
	/// <summary>
	/// Carries an exception to its handlers; a handler sets Handled when the exception
	/// must not be thrown again.
	/// </summary>
	public class ExceptionEventArgs : EventArgs
	{
		private Exception _exception;
		private bool _handled;

		public ExceptionEventArgs(Exception exception)
		{
			_exception = exception;
		}

		public Exception Exception
		{
			get { return _exception; }
		}

		public bool Handled
		{
			get { return _handled; }
			set { _handled = value; }
		}
	}
}
