/*
 * Selects the properties of a type that take part in XML serialization and wraps each with its
 * name and reflection accessors. ParseType runs each public instance property through
 * ParseProperty's filters. It collects the properties that pass in a dictionary keyed by property
 * name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace Beldavia.Xml.Serialization{
	public class XmlSerializerPropertyInfo{
		private PropertyInfo _propertyInfo;
		private string _name;

		public PropertyInfo PropertyInfo{
			get{
				return _propertyInfo;
			}
		}

		public string Name{
			get{
				return _name;
			}
		}

		public XmlSerializerPropertyInfo(PropertyInfo property){
			_propertyInfo = property;
			_name = property.Name;
		}

		/// <summary>
		/// A property is kept only if it can be both read and written, takes no index parameters
		/// and has no XmlIgnoreAttribute declared on it, searched without inheritance.
		/// </summary>
		public static XmlSerializerPropertyInfo ParseProperty(PropertyInfo property){
			if (property == null)
				return null;
			if (!property.CanRead)
				return null;
			if (!property.CanWrite)
				return null;
			
			// Parameters not supported..
			ParameterInfo[] parameters = property.GetIndexParameters();
			if (parameters!=null && parameters.Length>0)
				return null;

			// Having a XmlIgnoreAttribute attribute for the property shouldn't be included..
			object[] attrs = property.GetCustomAttributes(typeof(XmlIgnoreAttribute),false);
			if (attrs!=null && attrs.Length>0)
				return null;


			return new XmlSerializerPropertyInfo(property);
		}

		public static Dictionary<string, XmlSerializerPropertyInfo> ParseType(Type type){
			PropertyInfo[] properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
			Dictionary<string, XmlSerializerPropertyInfo> info = new Dictionary<string, XmlSerializerPropertyInfo>();
			foreach (PropertyInfo property in properties){
				XmlSerializerPropertyInfo xmlInfo = ParseProperty(property);
				if (xmlInfo!=null)
					info.Add(xmlInfo.Name, xmlInfo);
			}

			return info;
		}

		public object GetValue(object obj){
			// Passes no index arguments; ParseProperty admits only non-indexed properties.
			return PropertyInfo.GetValue(obj,null);
		}

		public void SetValue(object obj, object value){
			PropertyInfo.SetValue(obj,value,null);
		}
	}
}
