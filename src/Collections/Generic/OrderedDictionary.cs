using System;
using System.Collections;
using System.Collections.Generic;

namespace Beldavia.Collections.Generic
{
	/// <summary>
	/// A dictionary that gives its keys back in the order they were added.
	/// </summary>
	public class OrderedDictionary<TKey, TValue>
	{
		private Dictionary<TKey, TValue> _values;
		private List<TKey> _keys;

		public OrderedDictionary(Int32 capacity)
		{
			_values = new Dictionary<TKey, TValue>(capacity);
			_keys = new List<TKey>(capacity);
		}

		/// <summary>
		/// Takes over the entries of the dictionary.
		/// </summary>
		public OrderedDictionary(IDictionary dictionary) : this(dictionary == null ? 16 : dictionary.Count)
		{
			if (dictionary != null)
			{
				foreach (DictionaryEntry entry in dictionary)
					Add((TKey)entry.Key, (TValue)entry.Value);
			}
		}

		public TValue this[TKey key]
		{
			get { return _values[key]; }
		}

		/// <summary>
		/// The keys in the order they were added.
		/// </summary>
		public IList<TKey> Keys
		{
			get { return _keys.AsReadOnly(); }
		}

		public void Add(TKey key, TValue value)
		{
			_values.Add(key, value);
			_keys.Add(key);
		}

		/// <summary>
		/// Adds the key, or replaces its value when it is there already.
		/// </summary>
		public void Set(TKey key, TValue value)
		{
			if (_values.ContainsKey(key))
				_values[key] = value;
			else
				Add(key, value);
		}

		public bool ContainsKey(TKey key)
		{
			return _values.ContainsKey(key);
		}
	}
}
