/*
 * Placed on an enum, at most once, to give the string used in place of null when a value is
 * converted to that enum; the string is fixed at construction.
 */
using System;

namespace Beldavia.ComponentModel
{
	/// <summary>
	/// Use this attribute to assign a custom value to be used when a null string
	/// value is to be converted to an enum value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
	public class EnumDefaultNullValueAttribute : Attribute
	{
		private string _defaultNullValue;
		public string DefaultNullValue
		{
			get { return _defaultNullValue; }
		}

		public EnumDefaultNullValueAttribute(string defaultNullValue)
		{
			_defaultNullValue = defaultNullValue;
		}
	}
}
