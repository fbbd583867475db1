using System;

namespace Beldavia.Reflection
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
	public sealed class PropertySetFieldAttribute : Attribute
	{
		/// <summary>
		/// The FieldName on which to set a property to.
		/// </summary>
		private string _fieldName;

		public string FieldName
		{
			get
			{	return this._fieldName; }
		}

		public PropertySetFieldAttribute(string fieldName)
		{
			if(fieldName == null) throw new ArgumentNullException("fieldName");
			this._fieldName = fieldName;
		}
	}
}
