/*
 * A recently used list of strings that ignores case when matching, treats null and empty strings
 * as invalid, and never stores them.
 */
using System;
using System.Collections.Generic;
using Beldavia.Collections.Generic;

namespace Beldavia.Collections.Specialized
{
	public class LastUsedStringList : LastUsedList<string>
	{
		protected override bool IsItemValid(string item)
		{
			return item != null && item.Length != 0;
		}

		public LastUsedStringList()
		{
			Comparer = StringComparer.InvariantCultureIgnoreCase;
		}
	}
}
