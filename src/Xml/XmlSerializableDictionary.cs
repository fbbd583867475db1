/*
 * String-keyed dictionary stored as a list of XMLSerializableDictionaryItem, so XmlSerializer can
 * write it as a collection. Every lookup is a linear scan through GetItem. The string indexer adds
 * a new entry or updates an existing one in place. OnInsert rejects non-items and keys that
 * already exist under the current case rule, which keeps keys unique.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace Beldavia.Xml
{
	/// <summary>
	/// A xml serializable class that can be used for serializing Dictionary classes (which do not support serialization by .NET)
	/// </summary>
	public class XMLSerializableDictionary : CollectionBase
	{
		/// <summary>
		/// Get returns null for a missing key. Set updates an existing item's Value, or appends a
		/// new item, which passes through OnInsert.
		/// </summary>
		[XmlIgnore]
		public string this[string key]
		{
			get
			{
				XMLSerializableDictionaryItem item = GetItem( key );

				if( item == null )
				{
					return null;
				}

				return item.Value;
			}
			set
			{
				XMLSerializableDictionaryItem item = GetItem( key );

				if( item == null )
				{
					item = new XMLSerializableDictionaryItem( key, value );
					this.List.Add( item );
				}
				else
				{
					item.Value = value;
				}
			}
		}

		public XMLSerializableDictionaryItem this[int index]
		{
			get { return (XMLSerializableDictionaryItem) this.List[ index ]; }
			set { this.List[ index ] = value; }
		}

		[XmlAttribute("ignoreCaseForKeys")]
		public bool IgnoreCaseForKeys
		{
			get{ return _ignoreCaseForKeys; }
			set{ _ignoreCaseForKeys = value; }
		}
		/// <summary>
		/// True by default, so a dictionary made by the parameterless constructor, including one
		/// created by XmlSerializer, ignores case until told otherwise.
		/// </summary>
		private bool _ignoreCaseForKeys = true;

		public XMLSerializableDictionary () {}
		public XMLSerializableDictionary (bool ignoreCaseForKeys)
		{
			_ignoreCaseForKeys = ignoreCaseForKeys;
		}

		/// <summary>
		/// When case is ignored, the lookup key is lowered and compared with EqualsIgnoreCase, so
		/// "COLOR" finds a stored "Color". Otherwise == needs an exact match.
		/// </summary>
		private XMLSerializableDictionaryItem GetItem( string key )
		{
			key = GetInternalKey( key );

			foreach( XMLSerializableDictionaryItem item in this )
			{
				if( IgnoreCaseForKeys ? StringUtil.EqualsIgnoreCase( item.Key, key ) : item.Key == key )
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Goes through the indexer, so an existing key is overwritten instead of throwing, unlike
		/// Add(item), which fails in OnInsert.
		/// </summary>
		public void Add( string key, string value )
		{
			this[ key ] = value;
		}

		public int Add( XMLSerializableDictionaryItem item )
		{
			return this.List.Add( item );
		}

		public void Remove( XMLSerializableDictionaryItem item )
		{
			this.List.Remove( item );
		}

		public bool Contains( string key )
		{
			XMLSerializableDictionaryItem item = GetItem( key );
			return item != null;
		}

		/// <summary>
		/// Uses ToLower with the current culture; with IgnoreCaseForKeys set, a null key throws
		/// NullReferenceException here.
		/// </summary>
		private string GetInternalKey( string key )
		{
			if( IgnoreCaseForKeys )
			{
				return key.ToLower();
			}
			else
			{
				return key;
			}
		}

		/// <summary>
		/// CollectionBase calls this before storing through List.Add or Insert. Because Contains
		/// follows the case rule, "a" and "A" count as duplicates when case is ignored.
		/// </summary>
		protected override void OnInsert(int index, Object value)
		{
			XMLSerializableDictionaryItem item = value as XMLSerializableDictionaryItem;

			if ( item == null )
			{
				throw new ArgumentException( "Can't add objects other than XMLSerializableDictionaryItem in this collection" );
			}

			if ( Contains( item.Key ) )
			{
				throw new ArgumentException( "This item already exists in the collection" );
			}

			base.OnInsert( index, value );
		}
	}
}
