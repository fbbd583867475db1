/*
 * Describes a member found by reflection. It exposes the member's name, type, read and write
 * access, optimization and underlying MemberInfo, and its attributes. It also gets or sets the
 * member's value on an object, optionally with an index.
 */
using System;
using System.Reflection;

namespace Beldavia.Reflection
{
	public interface IAssociatedMemberInfo
	{
		Type AssociatedType
		{
			get;
		}
		
		string Name
		{
			get;
		}

		bool CanWrite
		{
			get;
		}
		
		bool CanRead
		{
			get;
		}

		AssociatedOptimization Optimization
		{
			get;
		}

		MemberInfo MemberInfo
		{
			get;
		}

		object[] GetCustomAttributes(Type attributeType, bool inherit);
		object[] GetCustomAttributes(bool inherit);
		
		object GetValue(object obj);
		/// <summary>
		/// The index array is passed along with the object for members that take an index.
		/// </summary>
		object GetValue(object obj, object[] index);
		
		void SetValue(object obj, object value);
		void SetValue(object obj, object value, object[] index);
	}
}
