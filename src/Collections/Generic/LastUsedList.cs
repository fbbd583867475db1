/*
 * Keeps the most recently used items at the front, up to MaxNrOfItems. An equal item, or the first
 * invalid entry, is moved out of its slot, and the entries before it shift down by one. Otherwise,
 * when the list is full, the last entry is dropped. Equality uses Comparer when it is set, else
 * Equals.
 */
using System;
using System.Collections.Generic;

namespace Beldavia.Collections.Generic
{
	public class LastUsedList<T> : List<T> where T : class
	{
		private int _maxNrOfItems = 5;
		public int MaxNrOfItems
		{
			get { return _maxNrOfItems; }
			set { _maxNrOfItems = value; }
		}

		private IComparer<T> _comparer;
		public IComparer<T> Comparer
		{
			get { return _comparer; }
			set { _comparer = value; }
		}

		public LastUsedList()
		{
			Capacity = MaxNrOfItems;
		}

		protected virtual bool IsItemValid(T item)
		{
			return true;
		}

		private bool AreEqual(T x, T y)
		{
			if (x == null && y == null)
				return true;
			else if (x == null || y == null)
				return false;

			if (Comparer != null)
				return Comparer.Compare(x, y) == 0;
			else
				return x.Equals(y);
		}

		public void SetLastUsedItem(T item)
		{
			if (item == null || !IsItemValid(item))
				return;

			int index = -1;
			for (int n = 0; n < Count; ++n)
				if (!IsItemValid(this[n]) || AreEqual(this[n], item))
				{
					index = n;
					break;
				}

			if (index == -1)
				index = Count - (Count < MaxNrOfItems ? 0 : 1);

			for (int n = index - 1; n >= 0; --n)
				SetItem(n + 1, this[n]);

			SetItem(0, item);
		}

		private void SetItem(int index, T item)
		{
			if (index >= MaxNrOfItems || index < 0)
				throw new ArgumentOutOfRangeException("index", index, "must be between 0 and " + (MaxNrOfItems - 1));
			// The list only ever grows by one here, when index equals Count; the null added is
			// overwritten at once.
			while (index >= Count)
				Add(null);
			this[index] = item;
		}
	}
}
