/*
 * Holds one string key and its value. The parameterless constructor and the public setters let
 * XmlSerializer create and fill an item.
 */
using System;

namespace Beldavia.Xml
{
	/// <summary>
	/// One key and value of a XMLSerializableDictionary.
	/// </summary>
	public class XMLSerializableDictionaryItem
	{
		private string _key;
		private string _value;

		public XMLSerializableDictionaryItem() {}

		public XMLSerializableDictionaryItem( string key, string value )
		{
			_key = key;
			_value = value;
		}

		public string Key
		{
			get{ return _key; }
			set{ _key = value; }
		}

		public string Value
		{
			get{ return _value; }
			set{ _value = value; }
		}
	}
}
