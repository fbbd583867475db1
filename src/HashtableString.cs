using System;
using System.Collections;

namespace Beldavia
{
	/// <summary>
	/// A table of strings by string key; a missing key reads as null, or as the default given.
	/// </summary>
	public class HashtableString : Hashtable
	{
		public string this[string key]
		{
			get { return (string)base[key]; }
			set { base[key] = value; }
		}

		public string this[string key, string defaultValue]
		{
			get
			{
				string value = this[key];
				return value == null ? defaultValue : value;
			}
		}
	}
}
