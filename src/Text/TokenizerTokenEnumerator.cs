/*
 * Walks a TokenizerTokenList forward or backward, optionally keeping only tokens whose
 * GroupingToken equals a filter. The object is its own enumerator, so it is consumed by one pass
 * until Reset.
 */
using System;
using System.Collections;

namespace Beldavia.Text
{
	public class TokenizerTokenEnumerator : IEnumerator, IEnumerable
	{
		private TokenizerTokenList ParentList = null;

		private GroupToken GroupingToken = null;

		private bool Backwards = false;

		public TokenizerTokenEnumerator(TokenizerTokenList parentList, GroupToken groupingToken) : this(parentList, groupingToken, false)
		{}

		public TokenizerTokenEnumerator(TokenizerTokenList parentList, GroupToken groupingToken, bool backwards)
		{
			if (parentList == null)
				throw new ArgumentNullException("parentList");

			ParentList = parentList;
			GroupingToken = groupingToken;
			Backwards = backwards;
			Reset();
		}

		int Pos = -1;

		#region IEnumerator Members

		public void Reset()
		{
			// Starts one step outside the list, at -1 going forward or Count going backward, so
			// the first MoveNext lands on the first element in that direction.
			Pos = Backwards ? ParentList.Count : -1;
		}

		public object Current
		{
			get
			{
				if(Pos < 0 || Pos >= ParentList.Count)
					throw new IndexOutOfRangeException("Pos " + Pos + " is out of range");

				return ParentList[Pos];
			}
		}

		public bool MoveNext()
		{
			Pos += Backwards ? -1 : 1;
			// Skips tokens whose GroupingToken is null or different from the filter. The null test
			// comes first, so Equals is never called on a null token.
			while (GroupingToken != null && Pos >= 0 && Pos < ParentList.Count && 
				((((TokenizerToken)Current).GroupingToken == null && GroupingToken != null) || !((TokenizerToken)Current).GroupingToken.Equals(GroupingToken)))
					Pos += Backwards ? -1 : 1;
		
			// False once Pos leaves either end of the list.
			return Pos >= 0 && Pos < ParentList.Count;
		}

		#endregion
		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return this;
		}

		#endregion
	}
}
