using System;
using System.Reflection;

namespace Beldavia.Reflection
{
	/// <summary>
	/// Thrown when a member cannot be read, written or described through reflection.
	/// </summary>
	public class MemberReflectionException : ApplicationException
	{
		public MemberReflectionException(MemberInfo member, string message)
			: this(member, message, null)
		{
		}

		public MemberReflectionException(MemberInfo member, string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
