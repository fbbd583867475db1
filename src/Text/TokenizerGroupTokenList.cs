using System;

namespace Beldavia.Text
{
	public class TokenizerGroupTokenList: TokenizerTokenList 
	{
		internal TokenizerGroupToken _parent;

		public TokenizerGroupToken this[int i]
		{
			get 
			{
               return (TokenizerGroupToken)this.List[i];
			}
			set
			{
				this.List[i] = value;
			}
		}

		internal TokenizerGroupTokenList(TokenizerGroupToken parent)
		{
            _parent = parent;
		}

        internal TokenizerGroupTokenList()
            : this(null)
            { }

        /// <summary>
        /// Creates an empty token at the specified index. This is useful if you have a sparsely populated 
        /// array of group tokens and you need to iterate over the group contents regardless of 
        /// what index the return token is in.
        /// </summary>
        /// <param name="index">The index the empty token will be placed at. The specified index
        /// MUST be null (empty)</param>
        /// <param name="groupingToken">The grouping token that defines the positions of the new empty token</param>
        public TokenizerGroupToken CreateEmptyTokenAt(int index, GroupToken groupingToken)
        {
            if (this._parent == null)
            {
                throw new ApplicationException("Can't create an empty token if no parent TokenizerGroupToken exists.");
            }

            // Get the group token at the specified index
            TokenizerToken token = this.GetTokenAt(index);

            if (token != null && token.Index != index)
            {
                throw new ArgumentOutOfRangeException("index", "Can't create an empty token at the supplied index since it is already occupied by a group.");
            }

            // Create and add an empty group token 
            token = new TokenizerGroupToken(this._parent, index, 0, index, 0, groupingToken, this._parent.Source, null);
            base.Add(token);

            return token as TokenizerGroupToken;
        }

		public int Add(TokenizerGroupToken tokenizerGroupToken)
		{
			return base.Add(tokenizerGroupToken);
		}

		public void Remove(TokenizerGroupToken tokenizerGroupToken)
		{
			List.Remove(tokenizerGroupToken);
		}

		public int GetIndex(TokenizerGroupToken tokenizerGroupToken)
		{
			for (int i=0; i < this.Count; i++)
			{
				if (this[i] == tokenizerGroupToken) 
				{ 
					return i;
				}
			}
			return -1;
		}

		public void Insert(int index, TokenizerGroupToken tokenizerGroupToken)
		{
			List.Insert(index, tokenizerGroupToken);
		}

        /// <summary>
        /// Gets the most deeply nested token at the specified index by starting 
        /// to search down from "this" token.
        /// </summary>
        /// <param name="index">The index in the base string we want the token for.</param>
        /// <returns>The token found at that position or null if the token list does not contain the specified index</returns>
        public TokenizerGroupToken GetGroupTokenAt(int index)
        {
            TokenizerGroupToken returnVal = null;
            foreach (TokenizerGroupToken token in this)
            {
                if ((token.Index <= index) &&
                    (token.EndIndex > index))
                {
                    // This token is somewhere along the path to our target index. Move
                    // down if we can, otherwise we are the innermost token.
                    returnVal = token.Groups.GetGroupTokenAt(index);
                    if (returnVal == null)
                    {
                        return token; // We are the deepest inner token!
                    }
                    else
                    {
                        return returnVal;
                    }
                }

            }
            return null; // Target token is not within this token's scope.
        }

		public bool IsInGroup(int index)
		{
			return IsInGroup(index, index + 1);
		}

		public bool IsInGroup(TokenizerToken token)
		{
			return IsInGroup(token.Index, token.EndIndex);
		}

		public bool IsInGroup(int startIndex, int stopIndex)
		{
			foreach (TokenizerGroupToken token in this)
			{
				if ((token.Index <= startIndex && token.EndIndex > startIndex) ||
					(token.Index < stopIndex && token.EndIndex >= stopIndex) ||
					(startIndex <= token.Index && stopIndex > token.Index))
				{
					return true;
				}
			}
			return false;
		}

		public bool IsInGroupContents(int index)
		{
			return IsInGroupContents(index, index);
		}

		public bool IsInGroupContents(TokenizerToken token)
		{
			return IsInGroupContents(token.Index, token.EndIndex);
		}

		/// <summary>
		/// Used to determine if the supplied index is contained within the first level of this collection
		/// </summary>
		/// <param name="startIndex"></param>
		/// <param name="stopIndex"></param>
		/// <returns></returns>
		public bool IsInGroupContents(int startIndex, int stopIndex)
		{
			foreach (TokenizerGroupToken token in this) 
			{
				if ((token.InnerIndex <= startIndex && token.InnerEndIndex > startIndex) ||
					(token.InnerIndex <= stopIndex && token.InnerEndIndex > stopIndex) ||
					(startIndex <= token.InnerIndex && stopIndex > token.InnerIndex))
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Gets the index of a supplied token in the token collection
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public int IndexOf(TokenizerGroupToken token)
        {
            for (int i = 0; i < this.Count; i++)
            {
                if (this[i] == token)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Gets the next sibling token
        /// </summary>
        /// <param name="token">The token for which to find the sibling</param>
        /// <returns>The sibling or null if the token is the last sibling</returns>
        internal TokenizerGroupToken NextSibling(TokenizerGroupToken token)
        {
            int i = this.IndexOf(token);
            if (i == -1)
            {
                throw new ApplicationException("The supported token is not part of this collection");
            }
            else if (i + 1 < this.Count)
            {
                return this[i + 1];
            }
            return null;
        }

        /// <summary>
        /// Gets the previous sibling token
        /// </summary>
        /// <param name="token">The token for which to find the sibling</param>
        /// <returns>The sibling or null if the token is the first sibling</returns>
        internal TokenizerGroupToken PreviousSibling(TokenizerGroupToken token)
        {
            int i = this.IndexOf(token);
            if (i == -1)
            {
                throw new ApplicationException("The supported token is not part of this collection");
            }
            else if (i > 0)
            {
                return this[i - 1];
            }
            return null;
        }

        public override object Clone(GroupTokenList groupTokens)
        {
            return this.Clone(null, groupTokens);
        }

        /// <summary>
        /// Clones both the tokens in this group and the group itself
        /// </summary>
        /// <param name="parent">The parent of the cloned list</param>
        /// <param name="groupTokens">The group tokens</param>
        /// <returns></returns>
        public object Clone(TokenizerGroupToken parent, GroupTokenList groupTokens)
        {
            TokenizerGroupTokenList tokens = new TokenizerGroupTokenList(parent);
            foreach (TokenizerGroupToken token in this)
            {
                tokens.Add(token.Clone(groupTokens));
            }
            return tokens;
        }

		protected override void OnInsert(int index, object value)
		{
			if (value is TokenizerGroupToken == false)
			{
				throw new ArgumentException("value must be of type TokenizerGroupToken.", "value");
			}
		}

		protected override void OnRemove(int index, object value)
		{
			if (value is TokenizerGroupToken == false)
			{
				throw new ArgumentException("value must be of type TokenizerGroupToken.","value");
			}
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if (newValue is TokenizerGroupToken == false)
			{
				throw new ArgumentException("newValue must be of type TokenizerGroupToken.", "newValue");
			}
		}

		protected override void OnValidate(object value)
		{
			if (value is TokenizerGroupToken == false)
			{	
				throw new ArgumentException("value must be of type TokenizerGroupToken.");
			}
		}

		#region OnComplete events

		protected override void OnClear()
		{
			foreach (TokenizerGroupToken token in this) 
			{
				token._parentList = null;
			}
			base.OnClear();
		}

		protected override void OnInsertComplete(int index, object value)
		{
            TokenizerGroupToken token = value as TokenizerGroupToken;
            token._parentList = this;
			base.OnInsertComplete(index, value); 
		}

		protected override void OnRemoveComplete(int index, object value)
		{
            TokenizerGroupToken token = value as TokenizerGroupToken;
			token._parentList = null;
			base.OnRemoveComplete(index, value);
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			TokenizerGroupToken token = oldValue as TokenizerGroupToken;
			token._parentList = null;
			token = newValue as TokenizerGroupToken;
			token._parentList = this;
			base.OnSetComplete(index, oldValue, newValue);
		}

		#endregion
	}
}
