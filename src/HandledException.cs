using System;

namespace Beldavia
{
	/// <summary>
	/// Base exception class to represent an exception that has been handled by an <see cref="ExceptionHandler"/>.
	/// </summary>
	public class HandledException : ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HandledException"/>
		/// class using the specified inner exception.
		/// </summary>
		/// <param name="innerException">The actual exception thrown and handled by the
		/// exception handler.</param>
		public HandledException(Exception innerException)
			: base(null, innerException) { }
	}
}
