#region using

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

#endregion using

namespace Beldavia.Text
{

 
    /// <summary>
    /// Represents a grouping token. Contains the properties and methods to
    /// create a new tokenizer based on this token
    /// </summary>
    public class TokenizerGroupToken : TokenizerToken
    {
        #region Fields (2)

        private bool _treatDelimitersAsRegularExpressions; 

        internal static string[] DefaultDelimiters = new string[] { "," }; 
        internal static RegexOptions DefaultDelimiterOptions = RegexOptions.None; 

        internal static RegexOptions DefaultGroupOptions = RegexOptions.None; 
        internal static bool DefaultIncludeWhitespaceInDelimiters = true; 
        protected TokenizerTokenList m_parsedTokens; 

        protected TokenizerGroupTokenList m_groups; 
        internal TokenizerGroupTokenList _parentList;

        private string _innerValue; 
        private bool _innerValueChanged;
        private string[] _delimiters = DefaultDelimiters;
        private RegexOptions _delimiterOptions = DefaultDelimiterOptions; 
        protected int m_innerIndex = -1; 
        protected int m_innerLength = -1; 
        private bool _includeWhiteSpaceInDelimiters = DefaultIncludeWhitespaceInDelimiters; 
        private string _startToken; 
        private string _endToken; 
        private string _postGroupText; 
        private string _preGroupText;
        #endregion Fields

        #region Properties (18)

        /// <summary>
        /// Gets and sets the array of delimiters to be found. These can be given as any regular
        /// expression according to what is to be seen as a delimiter. By default this is
        /// DefaultDelimiter which equals a plain comma ","
        /// </summary>
        /// <remarks>Changing this property will clear any found tokens so far</remarks>
        public string[] Delimiters
        {
            get { return _delimiters; }
            set
            {
                if (value != _delimiters)
                {
                    _delimiters = value;

                    //Clean what's already found
                    m_parsedTokens = null;
                    m_groups = null;
                }
            }
        }

        /// <summary>
        /// Gets and sets the Regular expression options to be used when finding the delimiters
        /// given in the Delimiters array. By default this is DefaultDelimiterOptions which is 
        /// RegexOptions.None
        /// </summary>
        /// <remarks>Changing this property will clear any found tokens so far</remarks>
        public RegexOptions DelimiterOptions
        {
            get
            {
                return _delimiterOptions;
            }
            set
            {
                if (value != _delimiterOptions)
                {
                    _delimiterOptions = value;

                    //Clean what's already found
                    m_parsedTokens = null;
                    m_groups = null;
                }
            }
        }

        /// <summary>
        /// Gets and sets a value that, if set to true, uses the value in the Delimiters property as
        /// a regular expression so that a user can use: word1|word2 to find two strings as delimiters.
        /// If not set to true (which is default) makes the value in the Delimiters use as a string
        /// and not as a regular expression
        /// </summary>
        /// <remarks>Changing this property will clear any found tokens so far</remarks>
        public bool TreatDelimitersAsRegularExpressions
        {
            get { return _treatDelimitersAsRegularExpressions; }
            set
            {
                if (_treatDelimitersAsRegularExpressions != value)
                {
                    _treatDelimitersAsRegularExpressions = value;

                    //Clean what's already found
                    m_parsedTokens = null;
                    m_groups = null;
                }
            }
        }

        /// <summary>
        /// Gets the count of tokens this instance will return
        /// </summary>
        public int Count
        {
            get { return ParsedTokens.Count + 1; }
        }
        /// <summary>
        /// Gets the InnerValue of the token at the specified tokenindex
        /// </summary>
        /// <param name="index">The index of the token in the token array</param>

        public string this[int index]
        {
            get
            {
                return this[index, false];
            }
        }

        /// <summary>
        /// Gets the InnerValue of the token or optionally the delimiter at the specified tokenindex
        /// </summary>
        /// <param name="index">The index of the token in the token array</param>
        /// <param name="getDelimiter">if set to true returns the delimiter after the token</param>
        public string this[int index, bool getDelimiter]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException("index", "Index " + index + " is out of range (0-" + (Count - 1) + ")");
                }

                if (getDelimiter)
                {
                    //Return null if the last token and we want the delimiter
                    if (index == Count - 1)
                    {
                        return null;
                    }
                    else
                    {
                        return ParsedTokens[index].Value;
                    }
                }
                else
                {
                    int startIndex = InnerIndex;
                    int endIndex = InnerEndIndex;

                    if (index > 0)
                    {
                        startIndex = ParsedTokens[index - 1].EndIndex;
                    }

                    if (index < Count - 1)
                    {
                        endIndex = ParsedTokens[index].Index;
                    }

                    return Source.Substring(startIndex, endIndex - startIndex);
                }
            }
        }

        /// <summary>
        /// Gets the List with the TokenizerTokens this instance tokenized. Will be
        /// replaced when a new match expression is given or new source is tokenized
        /// </summary>
        public TokenizerTokenList ParsedTokens
        {
            get
            {
                if (m_parsedTokens == null)
                {
                    m_parsedTokens = ParseTokens();
                }

                return m_parsedTokens;
            }
        }

        /// <summary>
        /// Gets a copy of the parsed groups within this token
        /// </summary>
        public virtual TokenizerGroupTokenList Groups
        {
            get
            {
                if (m_groups == null)
                {
                    m_groups = new TokenizerGroupTokenList(this);
                    m_groups._parent = this;
                }
                return m_groups;
            }
        }

        /// <summary>
        /// The parent token this TokenizerGrouo belongs to
        /// </summary>
        public TokenizerGroupToken Parent
        {
            get
            {
                if (_parentList == null)
                {
                    return null;
                }
                return _parentList._parent;
            }
        }

        /// <summary>
        /// The grouplist this token is a memeber of
        /// </summary>
        private TokenizerGroupTokenList ParentList
        {
            get { return _parentList; }
        }


        /// <summary>
        /// Gets the index of the first character in the token's inner value (usually between two tokens start and end tokens)
        /// </summary>
        public int InnerIndex
        {
            get { return m_innerIndex; }
        }

        /// <summary>
        /// Gets the length of the token's inner value (usually between two tokens start and end tokens)
        /// </summary>
        public int InnerLength
        {
            get { return m_innerLength; }
        }

        /// <summary>
        /// Gets the last accountable character in the token's inner value (usually between two tokens start and end tokens)
        /// </summary>
        public virtual int InnerEndIndex
        {
            get { return InnerIndex + InnerLength; }
        }

        /// <summary>
        /// Gets and sets the complete value of the token
        /// </summary>
        public override string InnerValue
        {
            get
            {
                if (_innerValue == null)
                {
                    _innerValue = Source.Substring(InnerIndex, InnerLength);
                }
                return _innerValue;
            }

            set
            {
                if (InnerValue != value)
                {
                    _innerValue = value;
                    _innerValueChanged = true; //Have the inner value changed?
                }
            }
        }

        /// <summary>
        /// Gets and sets the value of the token
        /// </summary>
        public override string Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                if (base.Value != value)
                {
                    m_value = value;
                    m_valueChanged = true;
                }
            }
        }

        /// <summary>
        /// Gets the token's inner value along with modifications in the inner groups (if any)
        /// </summary>
        public string ModifiedValue
        {
            get { return GetModifiedValue(); }
        }

        /// <summary>
        /// Gets and sets the start token of this token
        /// </summary>
        public string StartToken
        {
            get
            {
                if (_startToken == null)
                {
                    _startToken = Source.Substring(Index, InnerIndex - Index);
                }
                return _startToken;
            }

            set { _startToken = value; }
        }

        /// <summary>
        /// Gets and sets the end token of this token
        /// </summary>
        public string EndToken
        {
            get
            {
                if (_endToken == null)
                {
                    _endToken = Source.Substring(InnerEndIndex, Length - (InnerEndIndex - Index));
                }
                return _endToken;
            }
            set { _endToken = value; }
        }

        /// <summary>
        /// Gets and sets whether to include spaces (\s) around given delimiters or not
        /// </summary>
        public bool IncludeWhitespaceInDelimiters
        {
            get { return _includeWhiteSpaceInDelimiters; }
            set
            {
                if (value != _includeWhiteSpaceInDelimiters)
                {
                    _includeWhiteSpaceInDelimiters = value;

                    //Clean what's already found
                    m_parsedTokens = null;
                    m_groups = null;
                }
            }
        }

        /// <summary>
        /// Gets the string between the token's end and the end of the next token or parent (usually the next group)
        /// </summary>
        public string PostGroupText
        {
            get
            {
                if (m_source == null)
                {
                    return "";
                }
                if (_postGroupText == null)
                {
                    int endIndex = EndIndex;
                    int newEndIndex = -1;

                    TokenizerGroupToken nextSibling = NextSibling();
                    if (nextSibling == null)
                    {
                        TokenizerGroupToken parent = Parent;
                        if (parent == null)
                        {
                            newEndIndex = Source.Length;
                        }
                        else
                        {
                            newEndIndex = Parent.InnerEndIndex;
                        }
                    }
                    else
                    {
                        newEndIndex = nextSibling.Index;
                    }

                    _postGroupText = Source.Substring(endIndex, newEndIndex - endIndex);
                }
                return _postGroupText;
            }
        }

        /// <summary>
        /// Gets the string between the token's start and the end of the previouse token or parent (usually the previouse group)
        /// </summary>
        public string PreGroupText
        {
            get
            {
                if (m_source == null)
                {
                    return "";
                }
                if (_preGroupText == null)
                {
                    int startIndex = -1;
                    int endIndex = Index;
                    TokenizerGroupToken previousSibling = PreviousSibling();
                    if (previousSibling == null)
                    {
                        TokenizerGroupToken parent = Parent;
                        if (parent == null)
                        {
                            startIndex = 0;
                        }
                        else
                        {
                            startIndex = Parent.InnerIndex;
                        }
                    }
                    else
                    {
                        startIndex = previousSibling.EndIndex;
                    }

                    _preGroupText = Source.Substring(startIndex, endIndex - startIndex);
                }

                return _preGroupText;
            }
        }

        #endregion Properties

        #region Constructors (8)

        /// <summary>
        /// Default constructor for this token. Only used internally
        /// </summary>
        protected TokenizerGroupToken()
            : base()
        {
        }

        /// <summary>
        /// Constructor for the StartToken within the StringTokenizer
        /// </summary>
        /// <param name="parentToken">The parent StringTokenizer</param>
        /// <param name="startToken">The start token from the StringTokenizer</param>
        /// <param name="matchGroups">Any regex match gropus, if used for matching</param>
        protected internal TokenizerGroupToken(TokenizerGroupToken parentToken, TokenizerToken startToken, GroupCollection matchGroups)
            : base(startToken.Index, startToken.Length, startToken.Source, matchGroups)
        {
            GroupingToken = startToken.GroupingToken;
            m_innerIndex = Index + startToken.Length;
            CopySettingsFromGroupToken(parentToken);
        }

        /// <summary>
        /// Constructor for a whole GroupToken (=a grouping token with an end token)
        /// </summary>
        /// <param name="parentToken">The parent StringTokenizer</param>
        /// <param name="startToken">The start token from the StringTokenizer</param>
        /// <param name="endToken">The end token from the StringTokenizer</param>
        protected TokenizerGroupToken(TokenizerGroupToken parentToken, TokenizerToken startToken, TokenizerToken endToken)
            : this(parentToken, startToken.Index, startToken.Length, endToken.Index, endToken.Length, startToken.GroupingToken, startToken.Source, null)
        {
            if (startToken.GroupingToken != endToken.GroupingToken)
            {
                throw new ArgumentException("StartToken and EndToken must have the same GroupingToken to match.");
            }
            if (startToken.Source != endToken.Source)
            {
                throw new ArgumentException("StartToken and EndToken can not be collected from different sources");
            }
        }

        /// <summary>
        /// Constructor for a grouping token from two eventual tokens and a grouping token
        /// </summary>
        /// <param name="parentToken">The parent StringTokenizer</param>
        /// <param name="startTokenIndex">The index of the first character in the start token</param>
        /// <param name="startTokenLength">The length of the start token</param>
        /// <param name="endTokenIndex">The index of the first character in the end token</param>
        /// <param name="endTokenLength">The length of the end token</param>
        /// <param name="groupingToken">The associated grouping token</param>
        /// <param name="source">The source string this token was extracted from</param>
        /// <param name="matchGroups">Any regex match gropus, if used for matching</param>
        protected internal TokenizerGroupToken(
            TokenizerGroupToken parentToken,
            int startTokenIndex, int startTokenLength,
            int endTokenIndex, int endTokenLength,
            GroupToken groupingToken, string source, GroupCollection matchGroups)
            : base(startTokenIndex, endTokenIndex + endTokenLength - startTokenIndex, source, matchGroups)
        {
            if (startTokenLength < 0)
            {
                throw new ArgumentException("startTokenLength cannot be negative");
            }
            m_innerIndex = Index + startTokenLength;

            if (endTokenIndex < m_innerIndex)
            {
                throw new ArgumentException("endTokenIndex cannot be less than the InnerIndex");
            }
            m_innerLength = endTokenIndex - m_innerIndex;

            GroupingToken = groupingToken;
            CopySettingsFromGroupToken(parentToken);
        }

        private void CopySettingsFromGroupToken(TokenizerGroupToken parentToken)
        {
            if (parentToken == null)
            {
                throw new ArgumentNullException("tokenizer");
            }
            if (parentToken.Source != Source)
            {
                throw new ArgumentException("TokenizerGroupToken and StringTokenizer can not be collected from different sources");
            }

            _delimiters = parentToken._delimiters;
            _delimiterOptions = parentToken._delimiterOptions;
            _includeWhiteSpaceInDelimiters = parentToken._includeWhiteSpaceInDelimiters;
        }
        #endregion Constructors

        #region Methods (13)

        /// <summary>
        /// Gets the index of a single token
        /// </summary>
        /// <param name="index">The index of the token to get the index from</param>
        /// <returns>The index of the token</returns>
        public int GetIndexOfDelimiter(int index)
        {
            if (index < 0 || index >= Count - 1)
            {
                throw new ArgumentOutOfRangeException("Index " + index + " is out of range (0-" + (Count - 2) + ")");
            }

            return ParsedTokens[index].Index;
        }

        /// <summary>
        /// Gets the index of a single token
        /// </summary>
        /// <param name="index">The index of the token to get the index from</param>
        /// <returns>The index of the token</returns>
        public int GetIndexOfToken(int index)
        {
            if (index < 0 || index >= Count)
            {
                throw new ArgumentOutOfRangeException("Index " + index + " is out of range (0-" + (Count - 1) + ")");
            }

            if (index == 0)
            {
                return InnerIndex;
            }
            else
            {
                return ParsedTokens[index - 1].EndIndex;
            }
        }

        /// <summary>
        /// Sets the delimiters used in the tokenizer parsing. Will clear any found tokens so far
        /// </summary>
        /// <param name="delimiters">The delimiters</param>
        public void SetDelimiters(params string[] delimiters)
        {
            Delimiters = delimiters;
        }

        private TokenizerTokenList ParseTokens()
        {
            StringBuilder delimiters = new StringBuilder();
            foreach (string delimiter in Delimiters)
            {
                if (delimiters.Length > 0)
                {
                    delimiters.Append("|");
                }

                delimiters.Append("(?:" + (TreatDelimitersAsRegularExpressions ? delimiter : Regex.Escape(delimiter)) + ")");
            }
            if (IncludeWhitespaceInDelimiters)
            {
                delimiters.Insert(0, @"\s*(?:").Append(@")\s*");
            }

            MatchCollection matches = Regex.Matches(Source, delimiters.ToString(), DelimiterOptions);

            TokenizerTokenList foundTokens = ParseMatches(matches, null);

            //Remove any delimiters outside this token's inner value, and any grouped delimiters
            for (int i = 0; i < foundTokens.Count; i++)
            {
                TokenizerToken foundToken = foundTokens[i];
                if (foundToken.Index < InnerIndex || foundToken.EndIndex > InnerEndIndex ||
                    (Groups.Count > 0 && Groups.IsInGroup(foundToken)))
                {
                    foundTokens.RemoveAt(i);
                    i--;
                }
            }

            return foundTokens;
        }

        protected TokenizerTokenList ParseMatches(MatchCollection matches, GroupToken groupingToken)
        {
            TokenizerTokenList foundTokens = new TokenizerTokenList();

            foreach (Match match in matches)
            {
                // Default tokenizer use "Token" as the group name and
                // grouping tokenizer use "0" for start/group expressions and
                // "1" for end token

                TokenizerToken foundToken;
                // Default token
                if (groupingToken == null)
                {
                    Group token = match.Groups["Token"];
                    if ((token == null) || (token.Length == 0))
                    {
                        for (int i = match.Groups.Count - 1; i >= 0; i--)
                        {
                            // If length is zero continue to see if we find a token somewhere
                            if (match.Groups[i].Length <= 0)
                            {
                                continue;
                            }

                            // We found the token..
                            token = match.Groups[i];
                            break;
                        }
                    }

                    if (token == null)
                    {
                        throw new ApplicationException("The match did not find a token, error in group expression");
                    }

                    foundToken = new TokenizerToken(
                        token.Index, token.Length, Source, match.Groups);
                }
                else
                {
                    // Grouping tokenizer
                    // Use the "Token" name if given otherwise sort if
                    // Find the last match and use that (the first is the whole match)

                    Group token = match.Groups["Token"];
                    foundToken = null;
                    if ((token == null) || (token.Length == 0))
                    {
                        if (match.Groups.Count > 3)
                        {
                            throw new ApplicationException("The whole group expression can't contain more than two groups");
                        }
                        else if (match.Groups.Count > 2)
                        {
                            // User has given a start token and an end token
                            foundToken = new TokenizerGroupToken(
                                this,
                                match.Groups[1].Index,
                                match.Groups[1].Length,
                                match.Groups[2].Index,
                                match.Groups[2].Length,
                                groupingToken, Source, match.Groups);
                        }
                        else
                        {
                            // We found the token..
                            token = match.Groups[match.Groups.Count - 1];
                        }
                    }

                    if (foundToken == null)
                    {
                        foundToken = new TokenizerGroupToken(
                                this,
                                token.Index, 0,
                                token.Index + token.Length, 0,
                                groupingToken, Source, match.Groups);
                    }
                }


                foundTokens.Add(foundToken);
            }

            return foundTokens;
        }

        /// <summary>
        /// Gets the index of the first token with the same value - that is not part of a group
        /// </summary>
        /// <param name="value">string value of what we are looking for the first match for</param>
        /// <returns>index of the found token</returns>
        public int IndexOf(string value)
        {
            return IndexOf(value, true);
        }

        /// <summary>
        /// Gets the index of the first token with the same value
        /// </summary>
        /// <param name="value">string value of what we are looking for the first match for</param>
        /// <param name="startIndex">index of where we will start looking from</param>
        /// <returns>index of the found token</returns>
        public int IndexOf(string value, int startIndex)
        {
            return IndexOf(value, startIndex, true);
        }

        /// <summary>
        /// Gets the index of the first token with the same value looking for a specified number of tokens 
        /// </summary>
        /// <param name="value">string value of what we are looking for the first match for</param>
        /// <param name="startIndex">index of where we will start looking from</param>
        /// <param name="count">number of tokens to examine from the start index</param>
        /// <returns>index of the found token</returns>
        public int IndexOf(string value, int startIndex, int count)
        {
            return IndexOf(value, startIndex, count, true);
        }

        /// <summary>
        /// Gets the index of the first token with the same value - that is not part of a group
        /// </summary>
        /// <param name="value">string value of what we are looking for the first match for</param>
        /// <param name="searchInGroupTokens">Whether or not to include group tokens or not</param>
        /// <returns>index of the found token</returns>
        public int IndexOf(string value, bool searchInGroupTokens)
        {
            return IndexOf(value, 0, searchInGroupTokens);
        }

        /// <summary>
        /// Gets the index of the first token with the same value looking for a specified number of tokens 
        /// </summary>
        /// <param name="value">string value of what we are looking for the first match for</param>
        /// <param name="startIndex">index of where we will start looking from</param>
        /// <param name="searchInGroupTokens">Whether or not to include group tokens or not</param>
        /// <returns>index of the found token</returns>
        public int IndexOf(string value, int startIndex, bool searchInGroupTokens)
        {
            return IndexOf(value, startIndex, Source.Length, searchInGroupTokens);
        }

        /// <summary>
        /// Gets the index of the first token with the same value looking for a specified number of tokens 
        /// </summary>
        /// <param name="value">string value of what we are looking for the first match for</param>
        /// <param name="startIndex">index of where we will start looking from</param>
        /// <param name="count">number of tokens to examine from the start index</param>
        /// <param name="searchInGroupTokens">Whether or not to include group tokens or not</param>
        /// <returns>index of the found token</returns>
        public int IndexOf(string value, int startIndex, int count, bool searchInGroupTokens)
        {
            int newStartIndex = startIndex;
            int countLeft = count; // Count left for each iteration
            do
            {
                countLeft = Math.Min(count - (startIndex - newStartIndex), Source.Length - startIndex);
                int index = Source.IndexOf(value, startIndex, countLeft);
                if (index < 0)
                {
                    break;
                }

                if ((searchInGroupTokens && Groups.IsInGroupContents(index)) ||
                    (!searchInGroupTokens && Groups.IsInGroup(index)))
                {
                    startIndex = index + 1;
                    continue;
                }

                return index;
            }
            while (startIndex < Source.Length);

            return -1;
        }

        /// <summary>
        /// Gets an IEnumerable list of tokens in this instance
        /// </summary>
        /// <param name="groupingToken">A grouping token for grouped tokens</param>
        /// <returns>A List of tokens</returns>
        public IEnumerable GetEnumerable(GroupToken groupingToken)
        {
            return new GroupTokenEnumerator(Groups, groupingToken);
        }

        /// <summary>
        /// Sets this token's end token (the token that ends this group)
        /// </summary>
        /// <param name="endToken"></param>
        public void SetEndToken(TokenizerToken endToken)
        {
            if (Source != endToken.Source)
            {
                throw new ArgumentException("StartToken and EndToken can not be collected from different sources");
            }
            if (endToken.Index < m_innerIndex)
            {
                throw new ArgumentException("endTokenIndex cannot be less than the InnerIndex");
            }
            m_innerLength = endToken.Index - m_innerIndex;
            m_length = endToken.Index + endToken.Length - Index;

            _innerValue = null;
            m_value = null;

            _endToken = null;
        }

        /// <summary>
        /// Gets the Value of this token including modifications in any group tokens. 
        /// </summary>
        /// <param name="startToken"></param>
        /// <param name="endToken"></param>
        /// <param name="addDataBeforeSelection"></param>
        /// <param name="addDataAfterSelection"></param>
        /// <returns>The Value of the token and any of it's groups</returns>
        public string GetModifiedValue(TokenizerGroupToken startToken, TokenizerGroupToken endToken, bool addDataBeforeSelection, bool addDataAfterSelection)
        {
            if (Groups.Count == 0)
            {
                return Value;
            }

            StringBuilder newData = new StringBuilder();

            int startIndex = 0;
            int endIndex = Groups.Count - 1;
            bool addStartToken = true;
            bool addEndToken = true;

            if (startToken != null)
            {
                startIndex = Groups.GetIndex(startToken);
                addStartToken = false;
            }

            if (endToken != null)
            {
                endIndex = Groups.GetIndex(endToken);
                addEndToken = false;
            }

            if (startIndex > endIndex)
            {
                int temp = endIndex;
                endIndex = startIndex;
                startIndex = temp;
            }

            if (addStartToken)
            {
                newData.Append(StartToken);
            }

            for (int i = startIndex; i <= endIndex; i++)
            {
                TokenizerGroupToken token = Groups[i];
                if (i == startIndex)
                {
                    if (addDataBeforeSelection)
                    {
                        newData.Append(token.PreGroupText);
                    }
                }

                newData.Append(token.ModifiedValue);

                if (i < endIndex || addDataAfterSelection)
                {
                    newData.Append(token.PostGroupText);
                }
            }

            if (addEndToken)
            {
                newData.Append(EndToken);
            }

            return newData.ToString();
        }

        private string GetModifiedValue()
        {
            return GetModifiedValue(Index, EndIndex);
        }

        private string GetModifiedValue(int startIndex, int endIndex)
        {
            if (startIndex > endIndex)
            {
                throw new ArgumentOutOfRangeException("startIndex", startIndex, "startIndex is greater than endIndex:" + endIndex);
            }

            if (startIndex < Index || startIndex > EndIndex)
            {
                throw new ArgumentOutOfRangeException("startIndex", startIndex, "startIndex out of range, can be between " + Index + " and " + EndIndex);
            }

            if (endIndex < Index || endIndex > EndIndex)
            {
                throw new ArgumentOutOfRangeException("endIndex", endIndex, "endIndex out of range, can be between " + Index + " and " + EndIndex);
            }

            StringBuilder newData = new StringBuilder();

            if (m_valueChanged)
            {
                // The content has been changed -- take from the new data
                int realStart = startIndex - Index;
                if (m_value == null)
                {
                    m_value = "";
                }
                int length = m_value.Length;

                if (endIndex < EndIndex)
                {
                    length -= Math.Max(0, EndIndex - endIndex - realStart);
                }
                return m_value.Substring(realStart, length);
            }

            // See if we need to include the start token first
            if (startIndex <= InnerIndex)
            {
                // We also need to include the end token
                if (endIndex >= InnerEndIndex)
                {
                    // We got the whole token value..
                    newData.Append(StartToken);
                    startIndex = InnerIndex;
                }
                else
                {
                    // We only need a fraction of the start token
                    return StartToken.Substring(0, endIndex - startIndex);
                }
            }

            // See if we should get the inner value (having changed properly)
            if (startIndex <= InnerEndIndex)
            {
                #region Inner Value

                if (_innerValueChanged)
                {
                    // See how long we only are to extract
                    int realStart = startIndex - InnerIndex;
                    int length = _innerValue.Length;

                    if (endIndex < InnerEndIndex)
                    {
                        length -= Math.Max(0, InnerEndIndex - endIndex - realStart);
                    }

                    newData.Append(_innerValue.Substring(realStart, length));
                    startIndex = InnerEndIndex;
                }
                else
                {
                    #region Find Data From Inner Groups

                    for (int i = 0; i < Groups.Count; i++)
                    {
                        TokenizerGroupToken token = Groups[i];

                        int tokenIndex = token.Index;
                        int tokenEndIndex = token.EndIndex;

                        // Is there text BEFORE the token we should include?
                        if (startIndex < tokenIndex)
                        {
                            if (endIndex > tokenIndex)
                            {
                                // Yep - the first
                                newData.Append(Source.Substring(startIndex, tokenIndex - startIndex));
                                startIndex = tokenIndex;
                            }
                            else
                            {
                                // The token is not finished - we need only a part of it
                                newData.Append(Source.Substring(startIndex, endIndex - startIndex));
                                return newData.ToString();
                            }
                        }

                        if (startIndex <= tokenEndIndex)
                        {
                            // Yep, we should use some of the data in this token
                            if (endIndex >= tokenEndIndex)
                            {
                                // Take everything
                                newData.Append(token.GetModifiedValue(startIndex, tokenEndIndex));
                                startIndex = tokenEndIndex;
                            }
                            else
                            {
                                // Just get a portion
                                newData.Append(token.GetModifiedValue(startIndex, endIndex));
                                // We are done here
                                return newData.ToString();
                            }
                        }
                    }

                    // See if there is more text we should take from the token after the
                    // last group
                    if (startIndex < InnerEndIndex)
                    {
                        if (endIndex > InnerEndIndex)
                        {
                            // There is
                            newData.Append(Source.Substring(startIndex, InnerEndIndex - startIndex));
                            startIndex = InnerEndIndex;
                        }
                        else
                        {
                            // We are done
                            newData.Append(Source.Substring(startIndex, endIndex - startIndex));
                            return newData.ToString();
                        }
                    }

                    #endregion Find Data From Inner Groups
                }

                #endregion Inner Value
            }
            // See if we should end the token with the end token finally
            if (startIndex <= EndIndex)
            {
                // We also need to include the end token
                if (endIndex >= EndIndex)
                {
                    // We got the whole token value..
                    newData.Append(EndToken);
                }
                else
                {
                    newData.Append(EndToken.Substring(0, endIndex - startIndex));
                    return newData.ToString();
                }
            }

            return newData.ToString();
        }

        /// <summary>
        /// Gets the next sibling token group or null if there are no additional sibling token groups
        /// </summary>
        public TokenizerGroupToken NextSibling()
        {
            if (ParentList == null)
            {
                return null;
            }
            return ParentList.NextSibling(this);
        }

        /// <summary>
        /// Gets the previouse sibling token group or null if there are no previouse sibling token groups
        /// </summary>
        public TokenizerGroupToken PreviousSibling()
        {
            if (ParentList == null)
            {
                return null;
            }
            return ParentList.PreviousSibling(this);
        }

        /// <summary>
        /// Clones this instance
        /// </summary>
        /// <param name="groupTokens">GroupTokens this instance have to use (null for new GroupTokens)</param>
        public TokenizerGroupToken Clone(GroupTokenList groupTokens)
        {
            TokenizerGroupToken c = new TokenizerGroupToken();

            CopyFieldsToClone(c, groupTokens);

            return c;
        }

        /// <summary>
        /// Copies all fields in this instance to another instance - used by both StringTokenizer and TokenizerGroup
        /// </summary>
        /// <param name="clone">The SringTokenizer or GroupToken this should be copied to</param>
        /// <param name="groupTokens">The GrouToken to be used within the StringTokenizer/GroupToken clone</param>
        protected void CopyFieldsToClone(TokenizerGroupToken clone, GroupTokenList groupTokens)
        {
            base.CopyFieldsToClone(clone, groupTokens);

            if (_delimiters != null)
            {
                clone._delimiters = new string[_delimiters.Length];
                Array.Copy(_delimiters, 0, clone._delimiters, 0, _delimiters.Length);
            }
            clone._delimiterOptions = _delimiterOptions;

            if (m_parsedTokens != null)
            {
                clone.m_parsedTokens = m_parsedTokens.Clone(groupTokens) as TokenizerTokenList;
            }

            if (m_groups != null)
            {
                clone.m_groups = m_groups.Clone(clone, groupTokens) as TokenizerGroupTokenList;
            }

            clone.m_innerIndex = m_innerIndex;
            clone.m_innerLength = m_innerLength;

            clone._innerValue = _innerValue;
            clone._innerValueChanged = _innerValueChanged;

            clone._startToken = _startToken;
            clone._endToken = _endToken;
            clone._includeWhiteSpaceInDelimiters = _includeWhiteSpaceInDelimiters;
            clone._postGroupText = _postGroupText;
            clone._preGroupText = _preGroupText;
            clone._treatDelimitersAsRegularExpressions = _treatDelimitersAsRegularExpressions;
        }

        /// <summary>
        /// Gets all the tokens from the cource string using the defined options
        /// </summary>
        /// <returns>a string array with the found tokens</returns>
        public string[] Split()
        {
            string[] tokens = new string[this.Count];

            for (int i = 0; i < this.Count; i++)
            {
                tokens[i] = this[i];
            }

            return tokens;
        }
        #endregion Methods
    }
    /// <summary>
    /// Tokenizes a string in tokens.
    /// </summary>
    public class StringTokenizer : TokenizerGroupToken, IEnumerable, ICloneable
    {
        private GroupTokenList _groupingTokens;


        private static StringTokenizer _defaultGroupingTokenizer;

        private int lastCompletedGroupEndIndex = 0;
        private int lastCompletedGroupIndex = -1;
        private RegexOptions _groupOptions = DefaultGroupOptions;

        /// <summary>
        /// Gets or sets the source string to be tokenized. This should optimally be set in the
        /// constructor but can be useful if the StringTokenizer instance should be used to
        /// tokenize different string with the same properties (if any)
        /// </summary>
        public override string Source
        {
            get
            {
                return base.Source;
            }
            set
            {
                if (m_source != value)
                {
                    // We have a new source
                    m_source = value;

                    // Forget old information
                    if (m_source == null)
                    {
                        m_index = -1;
                        m_length = 0;
                    }
                    else
                    {
                        m_index = 0;
                        m_length = m_source.Length;
                    }

                    m_innerIndex = m_index;
                    m_innerLength = m_length;

                    m_parsedTokens = null;
                    m_groups = null;
                }
            }
        }

        /// <summary>
        /// Gets a TokenizerTokenList object containing GroupTokens that this instance groups by
        /// </summary>
        public GroupTokenList GroupingTokens
        {
            get
            {
                if (_groupingTokens == null)
                {
                    _groupingTokens = new GroupTokenList();
                    _groupingTokens.CollectionChanged += new EventHandler(GroupingTokens_CollectionChanged);

                    // We need new toknes
                    m_parsedTokens = null;
                    m_groups = null;
                }
                return _groupingTokens;
            }
        }

        /// <summary>
        /// Gets or sets the Regular expression options to be used when finding the groups
        /// given in the GroupingTokens object. By default RegexOptions.None
        /// </summary>
        /// <remarks>Changing this property will clear any found tokens so far</remarks>
        public RegexOptions GroupOptions
        {
            get
            {
                return _groupOptions;
            }
            set
            {
                if (_groupOptions != value)
                {
                    _groupOptions = value;

                    //Clean what's already found
                    m_parsedTokens = null;
                    m_groups = null;
                }
            }
        }

        /// <summary>
        /// Gets a copy of the parsed groups within this token
        /// </summary>
        public override TokenizerGroupTokenList Groups
        {
            get
            {
                if (m_groups == null)
                {
                    m_groups = ParseGroups();
                }

                return m_groups;
            }
        }

        /// <summary>
        /// Gets a default StringTokenizer that groups a string's quoted content and strings/chars
        /// </summary>
        public static StringTokenizer DefaultGroupingTokenizer
        {
            get
            {
                if (_defaultGroupingTokenizer == null)
                {
                    _defaultGroupingTokenizer = new StringTokenizer();

                    _defaultGroupingTokenizer.GroupingTokens.AddRange(
                        GroupTokenList.DefaultGroupTokens);
                }

                return _defaultGroupingTokenizer.Clone() as StringTokenizer;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringTokenizer"/> class.
        /// </summary>
        public StringTokenizer()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringTokenizer"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public StringTokenizer(string source)
            : this()
        {
            Source = source;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringTokenizer"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="delimiters">The delimiters.</param>
        public StringTokenizer(string source, params string[] delimiters)
            : this(source)
        {
            Delimiters = delimiters;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringTokenizer"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="delimiterOptions">The delimiter options.</param>
        /// <param name="delimiters">The delimiters.</param>
        public StringTokenizer(string source, RegexOptions delimiterOptions, params string[] delimiters)
            : this(source, delimiters)
        {
            DelimiterOptions = delimiterOptions;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StringTokenizer"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="delimiters">The delimiters.</param>
        /// <param name="delimiterOptions">The delimiter options.</param>
        /// <param name="groupingTokens">The grouping tokens.</param>
        /// <param name="groupOptions">The group options.</param>
        /// <param name="includeWhitespaceInDelimiters">if set to <c>true</c> [include whitespace in delimiters].</param>
        public StringTokenizer(string source, string[] delimiters, RegexOptions delimiterOptions, GroupTokenList groupingTokens, RegexOptions groupOptions, bool includeWhitespaceInDelimiters)
            : this(source, delimiters)
        {
            DelimiterOptions = delimiterOptions;
            GroupingTokens.AddRange(groupingTokens);
            GroupOptions = groupOptions;
            IncludeWhitespaceInDelimiters = includeWhitespaceInDelimiters;
        }

        #region IEnumerable Members

        /// <summary>
        /// Returns an return object of type GroupEnumeartor
        /// </summary>
        /// <returns>GroupEnumeartor</returns>
        public IEnumerator GetEnumerator()
        {
            return GetEnumerator(TokenizerEnumerationModes.IncludeTokens).GetEnumerator();
        }

        /// <summary>
        /// Returns an return object of type GroupEnumeartor
        /// </summary>
        /// <param name="mode">The </param>
        /// <returns>GroupEnumeartor</returns>
        public IEnumerable GetEnumerator(TokenizerEnumerationModes mode)
        {
            return new StringTokenizerEnumerator(this, mode);
        }

        /// <summary>
        /// Returns an IEnumerable object containing TokenizerTokens excluding any grouped tokens
        /// and delimiters
        /// </summary>
        public IEnumerable GetTokenEnumerator()
        {
            return GetEnumerator(TokenizerEnumerationModes.DefaultTokens);
        }

        #endregion IEnumerable Members

        #region ICloneable Members

        /// <summary>
        /// Clones this instance
        /// </summary>
        public object Clone()
        {
            StringTokenizer cloned = new StringTokenizer();

            // This instance got nothing above;
            CopyFieldsToClone(cloned);

            return cloned;
        }

        /// <summary>
        /// Copies all fields in this instance to another instance
        /// </summary>
        /// <param name="clone">the cloned StringTokenizer</param>
        protected void CopyFieldsToClone(StringTokenizer clone)
        {
            // We need only some of the fields set
            if (_groupingTokens != null)
            {
                clone._groupingTokens = _groupingTokens.Clone(null);
                clone._groupingTokens.CollectionChanged += new EventHandler(clone.GroupingTokens_CollectionChanged);
            }

            clone._groupOptions = _groupOptions;

            CopyFieldsToClone(clone, clone._groupingTokens);
        }
        #endregion ICloneable Members

        /// <summary>
        /// Gets a TokenizerTokenList object containing the tokenized tokens
        /// </summary>
        public TokenizerToken GetGroupToken(int no)
        {
            if (no < 0 || no >= Groups.Count)
            {
                throw new ArgumentOutOfRangeException(no + " is out of range");
            }

            return Groups[no];
        }

        /// <summary>
        /// Gets a TokenizerTokenList object containing the tokenized tokens
        /// </summary>
        public TokenizerToken GetGroupTokenAt(int index)
        {
            return Groups.GetTokenAt(index);
        }

        private TokenizerGroupTokenList ParseGroups()
        {
            TokenizerTokenList foundTokens = new TokenizerTokenList(true);

            if ((Source != null) && (GroupingTokens != null) && (GroupingTokens.Count > 0))
            {
                foreach (GroupToken groupingToken in GroupingTokens)
                {
                    RegexOptions options = groupingToken.RegexOptions != RegexOptions.None ? groupingToken.RegexOptions : this.GroupOptions;
                    if (groupingToken.GroupingExpression != null)
                    {
                        // Tokenizer which only use one group/token
                        // Use a regex object to grab the information
                        string expression = "(?:" + groupingToken.GroupingExpression + ")";
                        MatchCollection matches = Regex.Matches(Source, expression, options);

                        TokenizerTokenList newFoundTokens = ParseMatches(matches, groupingToken);
                        // Set GroupingToken and StartToken
                        foreach (TokenizerToken token in newFoundTokens)
                        {
                            token.GroupingToken = groupingToken;
                            token.IsStartToken = true;
                        }
                        foundTokens.AddRange(newFoundTokens);
                    }
                    else
                    {
                        // Tokenizer which use a start and an end token
                        // Use a regex object to grab the information
                        string expression = "(?:" + groupingToken.StartTokenExpression + ")";
                        MatchCollection matches = Regex.Matches(Source, expression, options);

                        TokenizerTokenList newFoundTokens = ParseMatches(matches, null);

                        // Set GroupingToken and StartToken
                        foreach (TokenizerToken token in newFoundTokens)
                        {
                            token.GroupingToken = groupingToken;
                            token.IsStartToken = true;
                        }
                        foundTokens.AddRange(newFoundTokens);

                        // Only search for end tokens if we found start tokens
                        if (newFoundTokens.Count > 0)
                        {
                            // Use a regex object to grab the information
                            expression = "(?:" + groupingToken.EndTokenExpression + ")";
                            matches = Regex.Matches(Source, expression, options);

                            newFoundTokens = ParseMatches(matches, null);

                            // Set GroupingToken and StartToken
                            foreach (TokenizerToken token in newFoundTokens)
                            {
                                token.GroupingToken = groupingToken;
                                token.IsStartToken = false;
                            }
                            foundTokens.AddRange(newFoundTokens);
                        }
                    }
                }

                // Sort them by index so that we can put them in order
                foundTokens.Sort();

                return ConnectGroupTokens(foundTokens);
            }

            return new TokenizerGroupTokenList(this);
        }

        private TokenizerGroupTokenList ConnectGroupTokens(TokenizerTokenList foundGroupTokens)
        {
            lastCompletedGroupEndIndex = 0;
            lastCompletedGroupIndex = -1;

            TokenizerGroupTokenList list = new TokenizerGroupTokenList(this);

            // Receiving instance is the root and now parent
            FindRelatedGroupTokenAndPopulateList(list, foundGroupTokens, 0, null, 0);

            return list;
        }

        private int FindRelatedGroupTokenAndPopulateList(TokenizerGroupTokenList list,
            TokenizerTokenList foundGroupTokens, int startIndex, TokenizerToken startToken, int level)
        {
            #region loop foundGroupTokens
            // Find tokens and connect them
            for (int i = startIndex; i < foundGroupTokens.Count; i++)
            {
                TokenizerToken groupToken = foundGroupTokens[i];

                bool foundOne = false;
                bool skipToken = false;

                if (groupToken.Index >= lastCompletedGroupEndIndex && groupToken.GroupingToken != null)
                {

                    TokenizerGroupToken groupGroupToken = groupToken as TokenizerGroupToken;
                    // Plain tokenizer
                    if (startToken == null || startToken.GroupingToken.CanContainOtherGroups)
                    {
                        if (groupGroupToken != null)
                        {
                            if (groupToken.GroupingToken.CanExistInGroupingToken(startToken == null ? null : startToken.GroupingToken))
                            {
                                list.Add(groupGroupToken);
                                foundOne = true;

                                // Not really needed, will be the same as our value here...
                                // But work as double handling of the value
                                lastCompletedGroupEndIndex = groupToken.EndIndex;
                                lastCompletedGroupIndex = i;
                            }

                            skipToken = true;
                        }
                    }

                    if (!skipToken)
                    {
                        // Are we done with this parent?
                        if ((startToken != null) && (groupToken.GroupingToken == startToken.GroupingToken) &&
                            (!groupToken.IsStartToken) && (groupToken.Index >= startToken.EndIndex))
                        {
                            return i;
                        }

                        // Grouping tokenizer
                        if (startToken == null || startToken.GroupingToken.CanContainOtherGroups)
                        {
                            // Found a start token
                            if (groupToken.IsStartToken)
                            {
                                if (groupToken.GroupingToken.CanExistInGroupingToken(startToken == null ? null : startToken.GroupingToken))
                                {
                                    // Create a new group token with no end token
                                    TokenizerGroupToken newGroupToken = new TokenizerGroupToken(this, groupToken, matchGroups: null);

                                    lastCompletedGroupEndIndex = groupToken.EndIndex;
                                    int returnToGroupTokenIndex = FindRelatedGroupTokenAndPopulateList(
                                        newGroupToken.Groups, foundGroupTokens, i + 1,
                                        groupToken, level + 1);

                                    if (returnToGroupTokenIndex > i)
                                    {
                                        // We found the end token
                                        TokenizerToken endToken = foundGroupTokens[returnToGroupTokenIndex];

                                        // Set it's end token
                                        newGroupToken.SetEndToken(endToken);

                                        // Make this token a member of the starting token's parent
                                        list.Add(newGroupToken);
                                        i = returnToGroupTokenIndex;
                                        foundOne = true;

                                        // The group have now also been finished
                                        // so we only need this index not
                                        // start at the start token that also would create
                                        // the child groups one more
                                        lastCompletedGroupEndIndex = endToken.EndIndex;
                                        lastCompletedGroupIndex = i;
                                    }
                                    else
                                    {
                                        // Ouch, this is an error!
                                        throw new ApplicationException("Source is not well formatted according to the set rules. " +
                                            "Missing end token for start token " + Regex.Escape(groupToken.Value) +
                                            " at " + groupToken.Index);
                                    }
                                }
                            }
                        }
                    }
                }

                if (!foundOne)
                {
                    // Remove and take one step back
                    foundGroupTokens.RemoveAt(i);
                    i--;

                    // Get immediately get back to a completed group if need be
                    if (i < lastCompletedGroupIndex)
                    {
                        lastCompletedGroupIndex--;
                        i = lastCompletedGroupIndex;
                    }
                }
            } // loop foundGroupTokens

            #endregion loop foundGroupTokens

            return -1;
        }

        /// <summary>
        /// React on the collection change
        /// </summary>
        private void GroupingTokens_CollectionChanged(object sender, EventArgs e)
        {
            // base.GroupingTokens will be different - unlock tokens/groups
            m_parsedTokens = null;
            m_groups = null;
        }
    }
}
