using System;

namespace Beldavia.Reflection
{
	/// <summary>
	/// Thrown when a type does not offer the member that reflection looks for.
	/// </summary>
	public class TypeReflectionException : ApplicationException
	{
		public TypeReflectionException(Type type, string format, params object[] args)
			: base(string.Format(format, args))
		{
		}
	}
}
