/*
 * Keeps an optional flag beside each entry of an ordered dictionary, in a separate Dictionary
 * keyed the same way. The base class stores the values; this class adds a flag table that is
 * written by Add with a flag, SetFlag and Set. GetFlag returns DefaultFlagValue for any key that
 * has no flag entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Beldavia.Collections.Generic
{
	public class OrderedFlagDictionary<TKey, TValue, TFlag> : OrderedDictionary<TKey, TValue>
	{
		/// <summary>
		/// Holds only the keys that were given a flag, so a key can have a value here and no flag.
		/// </summary>
		private Dictionary<TKey, TFlag> _flags;
		private TFlag _defaultFlagValue;

		public TFlag DefaultFlagValue
		{
			get { return _defaultFlagValue; }
			set { _defaultFlagValue = value; }
		}

		public OrderedFlagDictionary() : this(16) {}
		public OrderedFlagDictionary(Int32 capacity) : base(capacity)
		{
			Initialize(capacity);
		}

		public OrderedFlagDictionary(IDictionary dictionary) : base(dictionary)
		{
			Int32 capacity = 16;
			if (dictionary != null && dictionary.Count == 0)
				capacity = dictionary.Count;
			Initialize(capacity);
		}

		private void Initialize(Int32 capacity)
		{
			_flags = new Dictionary<TKey, TFlag>(capacity);
		}

		public void Add(TKey key, TValue value, TFlag flag)
		{
			Add(key, value);
			_flags.Add(key, flag);
		}

		public TFlag GetFlag(TKey key)
		{
			if (!_flags.ContainsKey(key))
				return DefaultFlagValue;
			else
				return _flags[key];
		}

		/// <summary>
		/// Adds or overwrites the flag, so calling it on a key that already has a flag never
		/// throws.
		/// </summary>
		public void SetFlag(TKey key, TFlag flag)
		{
			if (!_flags.ContainsKey(key))
				_flags.Add(key, flag);
			else
				_flags[key] = flag;
		}

		/// <summary>
		/// Stores the value before the flag; because SetFlag adds or replaces, an existing flag is
		/// overwritten.
		/// </summary>
		public void Set(TKey key, TValue value, TFlag flag)
		{
			Set(key, value);
			SetFlag(key, flag);
		}
	}
}
