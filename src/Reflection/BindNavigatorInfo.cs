/*
 * Turns a dotted member path into a chain of PropertyInfo objects once, in the constructor, and
 * then presents the whole chain as one read-only PropertyInfo whose GetValue walks it. Its name is
 * the full path and its type is that of the last property in the chain. The reflection members
 * around it describe a plain property with no accessor methods, no index parameters and no
 * attributes, and SetValue always throws.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Beldavia.Reflection
{
	/// <summary>
	/// A read-only property that follows a binding path such as "Address.City" from an item of
	/// the given type, so a list control reads its display and value members through it.
	/// </summary>
	public class BindNavigatorInfo : PropertyInfo
	{
		private readonly Type _itemType;
		private readonly string _member;
		private readonly PropertyInfo[] _path;

		public BindNavigatorInfo(Type itemType, string member)
		{
			if (itemType == null)
				throw new ArgumentNullException("itemType");
			if (member == null)
				throw new ArgumentNullException("member");

			_itemType = itemType;
			_member = member;

			// Each segment is looked up on the type of the property before it. For example,
			// "Address.City" on an item type finds Address on that type and then City on Address's
			// type. A misspelt segment fails here, not when a value is read. An empty member
			// splits into one empty name, finds no property and throws.
			string[] names = member.Split('.');
			_path = new PropertyInfo[names.Length];
			Type type = itemType;
			for (int i = 0; i < names.Length; i++)
			{
				_path[i] = type.GetProperty(names[i]);
				if (_path[i] == null)
					throw new ArgumentException("The type " + type.FullName + " has no property " + names[i], "member");
				type = _path[i].PropertyType;
			}
		}

		public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
		{
			object value = obj;
			foreach (PropertyInfo property in _path)
			{
				// A null link ends the walk with null instead of an exception. If Address is null,
				// reading "Address.City" gives null, and a null obj gives null at once.
				if (value == null)
					return null;
				value = property.GetValue(value, invokeAttr, binder, index, culture);
			}
			return value;
		}

		public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
		{
			throw new NotSupportedException("A binding path is read-only.");
		}

		public override string Name
		{
			get { return _member; }
		}

		public override Type PropertyType
		{
			// _path always has at least one entry, because Split returns one or more names and the
			// constructor throws if any of them is not found.
			get { return _path[_path.Length - 1].PropertyType; }
		}

		public override Type DeclaringType
		{
			get { return _itemType; }
		}

		public override Type ReflectedType
		{
			get { return _itemType; }
		}

		public override PropertyAttributes Attributes
		{
			get { return PropertyAttributes.None; }
		}

		public override bool CanRead
		{
			get { return true; }
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override MethodInfo[] GetAccessors(bool nonPublic)
		{
			return new MethodInfo[0];
		}

		public override MethodInfo GetGetMethod(bool nonPublic)
		{
			return null;
		}

		public override MethodInfo GetSetMethod(bool nonPublic)
		{
			return null;
		}

		public override ParameterInfo[] GetIndexParameters()
		{
			return new ParameterInfo[0];
		}

		public override object[] GetCustomAttributes(bool inherit)
		{
			return new object[0];
		}

		public override object[] GetCustomAttributes(Type attributeType, bool inherit)
		{
			return new object[0];
		}

		public override bool IsDefined(Type attributeType, bool inherit)
		{
			return false;
		}
	}
}
