/*
 * Enumerates a TokenizerGroupTokenList, yielding only entries whose GroupingToken equals the
 * filter, or every entry when the filter is null. GetEnumerator returns the instance itself, so
 * one pass uses it up until Reset.
 */
using System;
using System.Collections;

namespace Beldavia.Text
{
	public class GroupTokenEnumerator : IEnumerator, IEnumerable
	{
		public GroupTokenEnumerator(TokenizerGroupTokenList list, GroupToken groupingToken)
		{
			if (list == null)
				throw new ArgumentNullException("list");
			
			_list = list;
			_groupingToken = groupingToken;
		}

		public IEnumerator GetEnumerator()
		{
			return this;
		}

		public void Reset()
		{
			_pos = -1;
		}

		public object Current
		{
			get
			{
				if ( _pos < 0 || _pos >= _list.Count )
					throw new ArgumentOutOfRangeException("Position is out of bounds");

				return _list[_pos];
			}
		}

		public bool MoveNext()
		{
			do
			{
				// Advances at least once and then skips entries that do not match. Equals is
				// called on the filter, so entries with a null GroupingToken simply fail to match.
				_pos++;
			}while( _pos < _list.Count && (_groupingToken != null && !_groupingToken.Equals(((TokenizerGroupToken)Current).GroupingToken) ) );

			return (_pos < _list.Count);
		}

		private TokenizerGroupTokenList _list;
		private GroupToken _groupingToken;
		private int _pos = -1;
	}
}
