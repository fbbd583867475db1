using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Beldavia.Reflection;

namespace Beldavia.ComponentModel
{
	/// <summary>
	/// Describes an enum value for a list control: its DisplayName (the field's Description, else
	/// its name) and whether it is Browsable. Descriptors of equal values are equal.
	/// </summary>
	public class EnumDescriptor
	{
		private Enum _enum;
		private string _displayName;
		private bool _browsable = true;

		private EnumDescriptor(Enum value)
		{
			_enum = value;
			_displayName = value.ToString();

			FieldInfo field = value.GetType().GetField(value.ToString());
			if (field != null)
			{
				DescriptionAttribute description = ReflectionUtil.GetAttribute<DescriptionAttribute>(field);
				if (description != null)
					_displayName = description.Description;
				BrowsableAttribute browsable = ReflectionUtil.GetAttribute<BrowsableAttribute>(field);
				if (browsable != null)
					_browsable = browsable.Browsable;
			}
		}

		public Enum Enum
		{
			get { return _enum; }
		}

		public string DisplayName
		{
			get { return _displayName; }
		}

		public bool Browsable
		{
			get { return _browsable; }
		}

		public static EnumDescriptor Parse(Enum value)
		{
			return value == null ? null : new EnumDescriptor(value);
		}

		/// <summary>
		/// Describes every value of the enum type.
		/// </summary>
		public static List<EnumDescriptor> Parse(Type enumType)
		{
			return Parse(Enum.GetValues(enumType));
		}

		public static List<EnumDescriptor> Parse(Array enums)
		{
			List<EnumDescriptor> list = new List<EnumDescriptor>();
			foreach (Enum value in enums)
				list.Add(Parse(value));
			return list;
		}

		public override bool Equals(object obj)
		{
			EnumDescriptor other = obj as EnumDescriptor;
			return other != null && _enum.Equals(other._enum);
		}

		public override int GetHashCode()
		{
			return _enum.GetHashCode();
		}
	}
}
