using System;

namespace Beldavia.Reflection
{

	/// <summary>
	/// Declares a default value for a property. When a
	/// writable propery is applied via SetDefaultProperty
	/// this attribute will be ignored. It only takes
	/// effect when applied via SetDefaultProperty.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
	public sealed class DefaultPropertySetAttribute : Attribute
	{

		private bool _value;

		/// <summary>
		/// The value. When true the defaultValue of an
		/// associated DefaultValueAttribute is applied
		/// when the class of the property this attribute
		/// is applied to is initialized.
		/// </summary>
		public bool Value
		{
			get 
			{
				return _value;
			}
		}


		/// <summary>
		/// Initializes a new instance of the class
		/// DefaultPropertySetAttribute.
		/// </summary>
		public DefaultPropertySetAttribute() : this(true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the class
		/// DefaultPropertySetAttribute.
		/// </summary>
		public DefaultPropertySetAttribute(bool value)
		{
			_value = value;
		}
	}
}
