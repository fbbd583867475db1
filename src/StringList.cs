/*
 * Typed list of strings built on CollectionBase. The overrides throw ArgumentException for any
 * non-string, and null fails the "is String" test too, so nulls cannot be stored.
 */
using System;
using System.Collections;
using System.Text;

namespace Beldavia
{
	public class StringList : CollectionBase
	{
		public string this[int i] 
		{ 
			get { return(string)List[i]; } 
			set { List[i] = value; } 
		}

		public StringList () {}

		public int Add (string str) { return List.Add(str); }
		public void Remove (String str) { List.Remove(str); }

		/// <summary>
		/// Linear scan using string ==, which compares contents; returns the first matching index
		/// or -1.
		/// </summary>
		public int GetIndex(string str)
		{
			for (int i = 0 ;i < this.Count ;i++)
			{
				if (this[i] == str)
					return i;
			}
			return -1;
		}

		public void Insert (int index, string str) { List.Insert(index, str); }

		/// <summary>
		/// The separator goes only between items, so an empty list gives "" and one item gives just
		/// that item.
		/// </summary>
		public string ToString(string separator)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0 ;i<this.Count ;i++)
			{
				sb.Append(this[i]);
				if (i+1 < this.Count)
				{
					sb.Append(separator);
				}
			}
			return sb.ToString();
		}

		

		//Methods overrided from CollectionBase

		protected override void OnInsert (int index, Object value) 
		{
			if (!(value is String))
				throw new ArgumentException ("value must be of type String.","value");
		}
	
		protected override void OnRemove (int index, Object value)
		{
			if (!(value is String))
				throw new ArgumentException ("value must be of type String.","value");
		}

		protected override void OnSet (int index, Object oldValue, Object newValue)
		{
			if (!(newValue is String))
				throw new ArgumentException ("newValue must be of type String.","newValue");
		}

		protected override void OnValidate (Object value)
		{
			if (!(value is string))
				throw new ArgumentException ("value must be of type String.");
		}
		
	}
}
