/*
 * Holds GroupToken objects in a CollectionBase and raises CollectionChanged after every insert,
 * remove, replace and clear. Every Add overload builds a GroupToken and ends in List.Add, so the
 * type checks and the change event apply whichever overload is used. Lookups scan in order and
 * return the first match. Clone builds a new list that reuses tokens already present in a pool
 * list.
 */
using System;
using System.Collections;

namespace Beldavia.Text
{
	/// <summary>
	/// A list of GroupTokens.
	/// </summary>
	public class GroupTokenList : CollectionBase
	{
		/// <summary>
		/// Raised once per changed item, so an AddRange of three tokens fires it three times, while
		/// Clear fires it once.
		/// </summary>
		public event EventHandler CollectionChanged;

		public GroupToken this[int i]
		{
			get { return (GroupToken) List[i]; }
			set { List[i] = value; }
		}

		private static GroupTokenList _defaultGroupTokens = null;
		public static GroupTokenList DefaultGroupTokens
		{
			get
			{
				// Built on first access, and the same instance is returned afterwards, so tokens
				// added to it are seen by every later caller.
				if(_defaultGroupTokens == null)
				{
					_defaultGroupTokens = new GroupTokenList();

					_defaultGroupTokens.Add(new GroupToken("(",")"));
					_defaultGroupTokens.Add(new GroupToken("{","}"));
					_defaultGroupTokens.Add(new GroupToken("[","]"));
				}
				return _defaultGroupTokens;
			}
		}

		public GroupTokenList()
		{
		}

		public int Add(GroupToken groupToken)
		{
			return List.Add(groupToken);
		}

		public int Add(string groupingExpression, bool canContainOtherGroups)
		{
			return Add(groupingExpression, canContainOtherGroups, System.Text.RegularExpressions.RegexOptions.None);
		}

		public int Add(string groupingExpression, bool canContainOtherGroups, System.Text.RegularExpressions.RegexOptions regexOptions)
		{
			return Add(groupingExpression, canContainOtherGroups, regexOptions, null);
		}

		public int Add(string groupingExpression, bool canContainOtherGroups, 
			System.Text.RegularExpressions.RegexOptions regexOptions, string startTokenName)
		{
			GroupToken gt = new GroupToken(groupingExpression, canContainOtherGroups, regexOptions, startTokenName);
			return Add(gt);
		}

		public int Add(string startToken, string endToken)
		{
			GroupToken gt = new GroupToken(startToken, endToken);
			return Add(gt);
		}

		public int Add(string startToken, string endToken, bool canContainOtherGroups)
		{
			GroupToken gt = new GroupToken(startToken, endToken, canContainOtherGroups);
			return Add(gt);
		}

		public int Add(string startToken, string endToken, bool canContainOtherGroups, string startTokenExpression, string endTokenExpression)
		{
			GroupToken gt = new GroupToken(startToken, endToken, canContainOtherGroups, startTokenExpression, endTokenExpression);
			return Add(gt);
		}

		public void AddRange(GroupTokenList tokens)
		{
			foreach(GroupToken gt in tokens)
			{
				Add(gt);
			}
		}

		public void Remove(GroupToken groupToken)
		{
			List.Remove(groupToken);
		}

		/// <summary>
		/// Matches by Equals rather than by reference, and returns -1 when nothing is equal.
		/// </summary>
		public int GetIndex(GroupToken groupToken)
		{
			for(int i = 0; i < Count; i++)
			{
				if(this[i].Equals(groupToken))
					return i;
			}
			return -1;
		}

		public void Insert(int index, GroupToken groupToken)
		{
			List.Insert(index, groupToken);
		}

		public GroupToken GetEqualGroupToken(GroupToken groupToken)
		{
			foreach(GroupToken token in this)
			{
				if(groupToken.Equals(token))
					return token;
			}
			return null;
		}

		public GroupToken GetTokenByStartToken(string startToken)
		{
			foreach(GroupToken token in this)
			{
				// Uses ordinal string equality, so "(" matches only an identical start token.
				if(startToken == token.StartToken)
					return token;
			}
			return null;
		}

		public GroupToken GetTokenByEndToken(string endToken)
		{
			foreach(GroupToken token in this)
			{
				if(endToken == token.EndToken)
					return token;
			}
			return null;
		}

		public GroupTokenList Clone(GroupTokenList groupTokens)
		{
			// groupTokens acts as a pool: an equal token already in it is reused, otherwise the
			// token is cloned with the pool passed along. Subscribers to CollectionChanged are not
			// carried over to the new list.
			if(groupTokens == null)
				groupTokens = new GroupTokenList();

			GroupTokenList clone = new GroupTokenList();
			foreach(GroupToken token in this)
			{
				GroupToken cloneToken = groupTokens.GetEqualGroupToken(token);
				if(cloneToken == null)
				{
					cloneToken = token.Clone(groupTokens) as GroupToken;
				}
				clone.Add(cloneToken);
			}
			return clone;
		}

		protected override void OnInsert(int index, object value)
		{
			// Rejects anything that is not a GroupToken, null included, with ArgumentException
			// before the inner list changes.
			if(!(value is GroupToken))
				throw new ArgumentException("value must be of type GroupToken.", "value"); 
		}

		protected override void OnRemove(int index, object value)
		{
			if(!(value is GroupToken))
				throw new ArgumentException("value must be of type GroupToken.", "value"); 
		}

		protected override void OnSet(int index, object oldValue, object newValue)
		{
			if(!(newValue is GroupToken))
				throw new ArgumentException("newValue must be of type GroupToken.", "newValue"); 
		}

		protected override void OnValidate(object value)
		{
			if(!(value is GroupToken))
				throw new ArgumentException("value must be of type GroupToken."); 
		}

		protected override void OnClearComplete()
		{
			// Each Complete override runs after the inner list has changed, so handlers see the
			// new contents.
			base.OnClearComplete ();
			OnCollectionChanged(EventArgs.Empty);
		}

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete (index, value);
			OnCollectionChanged(EventArgs.Empty);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete (index, value);
			OnCollectionChanged(EventArgs.Empty);
		}

		protected override void OnSetComplete(int index, object oldValue, object newValue)
		{
			base.OnSetComplete (index, oldValue, newValue);
			OnCollectionChanged(EventArgs.Empty);
		}

		protected virtual void OnCollectionChanged(EventArgs e)
		{
			if (CollectionChanged != null)
				CollectionChanged(this, e);
		}
	}
}
