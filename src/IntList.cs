/*
 * Typed list of integers built on CollectionBase. Values are boxed into the base List, and the
 * overridden On* hooks reject anything that is not an int, even when it is added through the
 * untyped IList interface. Lookup is a linear scan, and ToString(separator) joins the values in
 * order.
 */
using System;
using System.Collections;

namespace Beldavia
{
    public class IntList : CollectionBase
    {
        public IntList()
        {
        }

        /// <summary>
        /// Copies items from startIndex up to but not including stopIndex, stopping early at the
        /// end of the source; for a five-item list, startIndex 1 and stopIndex 3 copy the items at
        /// 1 and 2, and a null source gives an empty list.
        /// </summary>
        public IntList(IntList list, int startIndex, int stopIndex)
        {
            if (list != null && list.Count > startIndex - 1)
            {
                for (int index = startIndex; index < stopIndex && index < list.Count; index++)
                {
                    Add(list[index]);
                }
            }
        }

        public int this[int i]
        {
            get { return (int)List[i]; }
            set { List[i] = value; }
        }

        public int Add(int value)
        {
            return List.Add(value);
        }

        public void Remove(int value)
        {
            List.Remove(value);
        }

        /// <summary>
        /// Returns the index of the first match, scanning from the start, or -1 if there is none;
        /// Contains relies on that -1.
        /// </summary>
        public int GetIndex(int value)
        {
            for (int index = 0; index < Count; index++)
            {
                if (this[index] == value)
                {
                    return index;
                }
            }
            return -1;
        }

        public void Insert(int index, int value)
        {
            List.Insert(index, value);
        }

        public bool Contains(int value)
        {
            return GetIndex(value) > -1;
        }

        /// <summary>
        /// Puts the separator only between items, so [1, 2, 3] with ", " gives "1, 2, 3" and an
        /// empty list gives "".
        /// </summary>
        public string ToString(string separator)
        {
            string result = "";
            for (int index = 0; index < Count; index++)
            {
                result += this[index];
                if (index + 1 < Count)
                {
                    result += separator;
                }
            }
            return result;
        }

        /// <summary>
        /// These hooks run on every insert, remove or set, including calls made through the untyped
        /// IList interface, so non-int values are rejected before they are stored.
        /// </summary>
        protected override void OnInsert(int index, object value)
        {
            if (!(value is int))
            {
                throw new ArgumentException("value must be of type int.", "value");
            }
        }

        protected override void OnRemove(int index, object value)
        {
            if (!(value is int))
            {
                throw new ArgumentException("value must be of type int.", "value");
            }
        }

        protected override void OnSet(int index, object oldValue, object newValue)
        {
            if (!(newValue is int))
            {
                throw new ArgumentException("newValue must be of type int.", "newValue");
            }
        }

        protected override void OnValidate(object value)
        {
            if (!(value is int))
            {
                throw new ArgumentException("value must be of type int.");
            }
        }
    }
}
