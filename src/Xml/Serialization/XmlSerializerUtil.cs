using System;
using System.Xml;
using System.Xml.Serialization;

namespace Beldavia.Xml.Serialization
{
	/// <summary>
	/// Reads and writes an item of any type as the child element of a wrapper element, through
	/// XmlSerializer.
	/// </summary>
	public static class XmlSerializerUtil
	{
		/// <summary>
		/// Reads the item from the child element of the wrapper element the reader stands on, and
		/// leaves the reader past the wrapper's end tag.
		/// </summary>
		public static object DeserializeObject(Type type, XmlReader reader)
		{
			XmlSerializer serializer = new XmlSerializer(type);
			reader.ReadStartElement();
			reader.MoveToContent();
			object item = serializer.Deserialize(reader);
			reader.MoveToContent();
			reader.ReadEndElement();
			return item;
		}

		/// <summary>
		/// Writes the item as a child element of the open wrapper element.
		/// </summary>
		public static void SerializeObject(XmlWriter writer, object item)
		{
			XmlSerializer serializer = new XmlSerializer(item.GetType());
			XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
			namespaces.Add("", "");
			serializer.Serialize(writer, item, namespaces);
		}
	}
}
