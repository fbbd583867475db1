/*
 * Describes one kind of nested group in text, either by a start token and an end token with a
 * regex pattern for each, or by a single grouping expression. The start and end patterns default
 * to the regex-escaped token text unless they are given. PossibleParentGroups limits which groups
 * this one may sit inside, and those parents are matched by reference. Equals compares
 * configuration, and Clone copies a token into a GroupTokenList, reusing a token already there
 * when the list returns an equal one.
 */
using System;
using System.Text.RegularExpressions;

namespace Beldavia.Text
{
	public class GroupToken
	{
		/// <summary>
		/// The name of the token that starts a nested grouping expression set.
		/// </summary>
		public string StartToken;
		/// <summary>
		/// The name of the token that ends a nested grouping expression set.
		/// </summary>
		public string EndToken;
		/// <summary>
		/// Determines whether this group token can contain other groups.
		/// </summary>
		public bool CanContainOtherGroups;
		/// <summary>
		/// A null value means the pattern is derived from StartToken the first time it is read.
		/// </summary>
		private string _startTokenExpression;
        /// <summary>
        /// Gets or sets the expression that is used to match <see cref="StartToken"/>.
        /// </summary>
        public string StartTokenExpression
        {
            get
            {
                // For example, StartToken "(" yields "\(". The escaped value is then cached, so a
                // later change to StartToken is not reflected until the expression is set back to
                // null.
                if (_startTokenExpression == null && StartToken != null)
                    _startTokenExpression = Regex.Escape(StartToken);
                return _startTokenExpression;
            }
            // Any pattern may be assigned here; assigning null brings back derivation from
            // StartToken.
            set { _startTokenExpression = value; }
        }

		private string _endTokenExpression;
        /// <summary>
        /// Gets or sets the expression that is used to match <see cref="EndToken"/>.
        /// </summary>
        public string EndTokenExpression
        {
            get
            {
                // The end pattern works the same way: for example, EndToken ")" yields "\)". The
                // result is cached on the first read.
                if (_endTokenExpression == null && EndToken != null)
                    _endTokenExpression = Regex.Escape(EndToken);
                return _endTokenExpression;
            }
            set { _endTokenExpression = value; }
        }

		/// <summary>
		/// Set only by the grouping-expression constructors and by Clone; there is no setter.
		/// </summary>
		private string _groupingExpression;
		public string GroupingExpression
		{
		    get
		    {
		        return _groupingExpression;
		    }
		}

        /// <summary>
        /// The regular expression options used with this group token.
        /// </summary>
		public RegexOptions RegexOptions;

		/// <summary>
		/// This object can be used to store any individual type information that is needed
		/// by this program.
		/// </summary>
		public object Tag;

		/// <summary>
		/// The list is created lazily on the first read of PossibleParentGroups. Clone tests this
		/// field rather than the property, so cloning a token without restrictions does not create
		/// an empty list.
		/// </summary>
		private GroupTokenList _possibleParentGroups;
		/// <summary>
        /// If this collection is specified, all possible parent group tokens to this group token needs
        /// to be listed. For example, a 'Corden', may need to be part of 'Brackets' and 'Parantheses' tokens.
		/// </summary>
        /// <remarks>Call <see cref="CanExistInGroupingToken"/> to test whether this group token can exist
        /// in another group token. If this collection is empty, the group token can always
        /// exist.</remarks> 
        public GroupTokenList PossibleParentGroups
        {
            get
            {
                if (_possibleParentGroups == null)
                    _possibleParentGroups = new GroupTokenList();
                return _possibleParentGroups;
            }
        }

        /// <summary>
        /// Used only by Clone, which fills the fields directly and so bypasses the null checks of
        /// the public constructors.
        /// </summary>
        private GroupToken()
		{
        }

        /// <summary>
        /// Initializes a new instance of the GroupToken structure.
        /// </summary>
        public GroupToken(string groupingExpression, bool canContainOtherGroups, RegexOptions regexOptions, string startTokenName)
            : this(groupingExpression, canContainOtherGroups, regexOptions)
        {
            // Only StartToken is set here; EndToken stays null, so EndTokenExpression also stays
            // null unless it is assigned.
            StartToken = startTokenName;
		}

        /// <summary>
        /// Initializes a new instance of the GroupToken structure.
        /// </summary>
        public GroupToken(string groupingExpression, bool canContainOtherGroups, RegexOptions regexOptions)
            : this(groupingExpression, canContainOtherGroups)
		{
            RegexOptions = regexOptions;
        }

        /// <summary>
        /// Initializes a new instance of the GroupToken structure.
        /// </summary>
        public GroupToken(string groupingExpression, bool canContainOtherGroups)
		{
            // These grouping-expression constructors leave StartToken and EndToken null, so the
            // start and end patterns read as null unless they are assigned.
            _groupingExpression = groupingExpression;
            CanContainOtherGroups = canContainOtherGroups;
        }

		/// <summary>
		/// Initializes a new instance of the GroupToken structure.
		/// </summary>
		/// <param name="startToken">The name of the token that starts a nested grouping expression set.</param>
		/// <param name="endToken">The name of the token that ends a nested grouping expression set.</param>
		public GroupToken(string startToken, string endToken)
            : this(startToken, endToken, true)
		{
        }

		/// <summary>
		/// Initializes a new instance of the GroupToken structure.
		/// </summary>
		/// <param name="startToken">The name of the token that starts a nested grouping expression set.</param>
		/// <param name="endToken">The name of the token that ends a nested grouping expression set.</param>
        public GroupToken(string startToken, string endToken, bool canContainOtherGroups)
            : this(startToken, endToken, canContainOtherGroups, null, null)
        {
		}

		/// <summary>
		/// Initializes a new instance of the GroupToken structure.
		/// </summary>
		/// <param name="startToken">The name of the token that starts a nested grouping expression set.</param>
		/// <param name="endToken">The name of the token that ends a nested grouping expression set.</param>
		public GroupToken(string startToken, string endToken, bool canContainOtherGroups, string startTokenExpression, string endTokenExpression, RegexOptions regexOptions)
            : this(startToken, endToken, canContainOtherGroups, startTokenExpression, endTokenExpression)
        {
            RegexOptions = regexOptions;
		}

        /// <summary>
        /// Both token names are required. A null expression here is stored as is and later derived
        /// from the name.
        /// </summary>
        public GroupToken(string startToken, string endToken, bool canContainOtherGroups, string startTokenExpression, string endTokenExpression)
        {
            if (startToken == null)
                throw new ArgumentNullException("startToken");
            if (endToken == null)
                throw new ArgumentNullException("endToken");
            StartToken = startToken;
			EndToken = endToken;
            CanContainOtherGroups = canContainOtherGroups;
            // These are stored in the fields, not through the properties, so any derivation waits
            // until the first read.
            _startTokenExpression = startTokenExpression;
            _endTokenExpression = endTokenExpression;
        }

		/// <summary>
		/// Determines whether the configuration of the specified <see cref="GroupToken"/> is the same
        /// as the configuration of the current <see cref="GroupToken"/>.
		/// </summary>
		/// <param name="token">The <see cref="GroupToken"/> to test. This can be <b>null</b>.</param>
        /// <returns><b>true</b> if <paramref name="token"/> configuration is the same as the current <see cref="GroupToken"/>
        /// configured, otherwise <b>false</b>.
		/// </returns>
        /// <remarks>Two <b>GroupToken</b> objects are considered equal if they are both configured the
        /// same way.
        /// </remarks>
        public bool Equals(GroupToken token)
        {
            // This is an overload, not an override of object.Equals, so code that calls
            // object.Equals still compares references. Tag and PossibleParentGroups are not
            // compared.
            if (token == null)
                return false;
            if (token.StartToken != this.StartToken)
                return false;
            if (token.EndToken != this.EndToken)
                return false;
            if (token.CanContainOtherGroups != this.CanContainOtherGroups)
                return false;
            // The patterns are compared through the properties, so a token with a derived "\("
            // equals one given "\(" explicitly. Reading them may also cache the derived value in
            // both tokens.
            if (token.StartTokenExpression != this.StartTokenExpression)
                return false;
            if (token.EndTokenExpression != this.EndTokenExpression)
                return false;
            // The grouping expression is compared through the field; two nulls count as equal.
            if (token._groupingExpression != this._groupingExpression)
                return false;
            if (token.RegexOptions != this.RegexOptions)
                return false;
            return true;
        }

        /// <summary>
        /// Determines whether a group token can exist is an other group token.
        /// </summary>
        /// <param name="parentGroupToken">The <see cref="GroupToken"/> which is the parent token. This can be <c>null</c>.</param>
        /// <returns><c>true</c> if <see cref="PossibleParentGroups"/> is empty, or <paramref name="parentGroupToken"/>
        /// is contained within <see cref="PossibleParentGroups"/>.</returns>
        public bool CanExistInGroupingToken(GroupToken parentGroupToken)
        {
            // Reading the property creates the empty list if there was none. An empty list accepts
            // any parent, including null.
            if (PossibleParentGroups.Count == 0)
                return true;
            foreach (GroupToken t in PossibleParentGroups)
                if (t == parentGroupToken)
                    return true;
            return false;
        }

        /// <summary>
        /// Creates a deep copy of the current GroupToken.
        /// </summary>
        /// <param name="groupTokens">The list that the current group token should be added to.</param>
        /// <returns>A deep copy of the current GroupToken.</returns>
        public object Clone(GroupTokenList groupTokens)
        {
            // When groupTokens.GetEqualGroupToken returns a token, that token is returned instead
            // of a new copy, so tokens shared among several parents are copied once per list.
            if (groupTokens == null)
                groupTokens = new GroupTokenList();
            GroupToken token = groupTokens.GetEqualGroupToken(this);
            if (token != null)
                return token;
            token = new GroupToken();
            token.StartToken = StartToken;
            token.EndToken = EndToken;
            token.CanContainOtherGroups = CanContainOtherGroups;
            token._startTokenExpression = _startTokenExpression;
            token._endTokenExpression = _endTokenExpression;
            token._groupingExpression = _groupingExpression;
            token.RegexOptions = RegexOptions;
            // Tag is copied as a reference; the object it points to is shared with the original.
            token.Tag = Tag;
            // The copy is added before its parents are cloned into the same list, so that a lookup
            // made during that cloning can return this copy rather than build another.
            groupTokens.Add(token);
            if (_possibleParentGroups != null)
                token._possibleParentGroups = _possibleParentGroups.Clone(groupTokens);
            return token;
        }
    }
}
