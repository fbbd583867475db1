/*
 * Wraps any object for XmlSerializer and records its runtime type. WriteXml stores the
 * assembly-qualified type name in a "type" attribute and hands the item to XmlSerializerUtil.
 * ReadXml resolves that name and deserializes the content as that type. A null item produces an
 * element with no content, which reads back as a null item. Static helpers convert arrays of
 * wrappers and keep null slots as null.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Beldavia.Xml.Serialization
{
	public class XmlObject : IXmlSerializable
	{
		private object _item;

		private Type _itemType;

		public object Item
		{ get { return _item; } }

		public Type ItemType
		{ get { return _itemType; } }

		public XmlObject() : this(null) {}
		public XmlObject(object item)
		{
			_item = item;
			if (_item != null)
				_itemType = _item.GetType();
		}

		/// <summary>
		/// Returns null for a null item and throws XmlException when the item is not assignable to
		/// T, so a type mismatch is never returned as null.
		/// </summary>
		public T GetItem<T>() where T : class
		{
			if (Item == null)
				return null;
			else if (!typeof(T).IsAssignableFrom(Item.GetType()))
				throw new XmlException("The item of the XmlObject is not of the supplied type " + typeof(T).FullName);
			else
				return Item as T;
		}

		#region IXmlSerializable Members

		XmlSchema IXmlSerializable.GetSchema()
		{
			return null;
		}

		void IXmlSerializable.ReadXml(XmlReader reader)
		{
			// An empty element is skipped past, leaving Item and ItemType as they were.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			string type = reader.GetAttribute("type");
			if (type == null)
				throw new XmlException("The XmlObject misses the type attribute");
			// Type.GetType(string) returns null when the name cannot be resolved, and that null is
			// stored as ItemType.
			Type t = Type.GetType(type);
			_itemType = t;
			_item = XmlSerializerUtil.DeserializeObject(t, reader);
		}

		void IXmlSerializable.WriteXml(XmlWriter writer)
		{
			// Writing nothing here leaves the element empty, which ReadXml treats as no item.
			if (_item == null || _itemType == null)
				return;

			writer.WriteAttributeString("type", _itemType.AssemblyQualifiedName);
			XmlSerializerUtil.SerializeObject(writer, _item);
		}

		#endregion

		/// <summary>
		/// Returns an array of the same length, with null where a wrapper is null; returns null for
		/// a null array.
		/// </summary>
		public static Type[] GetTypeArray(XmlObject[] args)
		{
			if (args == null)
				return null;

			Type[] result = new Type[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				XmlObject obj = args[i];
				if (obj != null)
					result[i] = obj.ItemType;
			}

			return result;
		}

		public static object[] ToObjectArray(XmlObject[] args)
		{
			if (args == null)
				return null;

			object[] result = new object[args.Length];
			for (int i = 0; i < args.Length; i++)
			{
				XmlObject obj = args[i];
				if (obj != null)
					result[i] = obj.Item;
			}

			return result;
		}


	}
}
