using System;
using System.Collections;

namespace Beldavia.Text
{
	/// <summary>
	/// A list of TokenizerTokens, ordered by TokenizerTokenComparer when sorted.
	/// </summary>
	public class TokenizerTokenList : CollectionBase
	{
		private bool _sorted;

		public TokenizerTokenList() : this(false)
		{
		}

		/// <param name="sorted">When true, Add inserts each token at its place in the order
		/// that TokenizerTokenComparer.Instance defines.</param>
		public TokenizerTokenList(bool sorted)
		{
			_sorted = sorted;
		}

		public TokenizerToken this[int index]
		{
			get { return (TokenizerToken)List[index]; }
		}

		public int Add(TokenizerToken token)
		{
			if (!_sorted)
				return List.Add(token);

			int index = Count;
			while (index > 0 && TokenizerTokenComparer.Instance.Compare(this[index - 1], token) > 0)
				index--;
			List.Insert(index, token);
			return index;
		}

		public void AddRange(TokenizerTokenList tokens)
		{
			foreach (TokenizerToken token in tokens)
				Add(token);
		}

		public void Sort()
		{
			InnerList.Sort(TokenizerTokenComparer.Instance);
		}

		/// <summary>
		/// Gets the token whose span covers the position, or null.
		/// </summary>
		public TokenizerToken GetTokenAt(int position)
		{
			foreach (TokenizerToken token in this)
			{
				if (token.Index <= position && position < token.EndIndex)
					return token;
			}
			return null;
		}

		public virtual object Clone(GroupTokenList groupTokens)
		{
			TokenizerTokenList tokens = new TokenizerTokenList(_sorted);
			foreach (TokenizerToken token in this)
				tokens.Add(token.Clone(groupTokens));
			return tokens;
		}
	}
}
