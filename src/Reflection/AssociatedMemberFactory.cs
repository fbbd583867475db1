using System;
using System.Reflection;

namespace Beldavia.Reflection
{
	/// <summary>
	/// Creates the IAssociatedMemberInfo for a field or property of a type.
	/// </summary>
	public static class AssociatedMemberFactory
	{
		/// <summary>
		/// Finds the instance field or property of that name, public or not, and wraps it.
		/// </summary>
		public static IAssociatedMemberInfo CreateAssociatedMemberInfo(Type type, string memberName)
		{
			if (type == null)
				throw new ArgumentNullException("type");
			if (memberName == null)
				throw new ArgumentNullException("memberName");

			MemberInfo[] mi = type.GetMember(memberName, MemberTypes.Field | MemberTypes.Property,
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

			if (mi.Length == 0)
				throw new ArgumentException("No field/property with the name " + memberName + " exists in the type " + type.FullName);
			if (mi.Length > 1)
				throw new ArgumentException("Multiple fields/properties with the name " + memberName + " exists in the type " + type.FullName);

			if (mi[0] is FieldInfo)
				return new AssociatedFieldMemberInfo((FieldInfo)mi[0]);
			return new AssociatedPropertyMemberInfo((PropertyInfo)mi[0]);
		}
	}
}
