/*
 * Represents a span of a source string found by a tokenizer, together with the regex groups of its
 * match. The index and length locate the span, and the text is cut from the source only when first
 * read; after that it can be replaced. Clone builds a bare instance and copies every field into
 * it, cloning the grouping token against the supplied list.
 */
using System;
using System.Text.RegularExpressions;

namespace Beldavia.Text {

    #region Token and TokenDefinition

    public class TokenizerToken {

        #region Data Members

        public GroupToken GroupingToken;
        public bool IsStartToken;

        protected string m_source;
        protected int m_length;
        /// <summary>
        /// Caches the token text. It stays null until Value is first read or set, and after that
        /// the getter no longer looks at the source.
        /// </summary>
        protected string m_value;
        /// <summary>
        /// Set only by the Value setter. It records that the text was replaced and may no longer
        /// match the source span, and it is carried over to clones.
        /// </summary>
        protected bool m_valueChanged;
        
        private GroupCollection _matchGroups;
        private static GroupCollection _emptyGroupCollection;

        #endregion

        #region Public Properties

        public virtual string Source {
            get { return m_source; }
            set {
            }
        }

        /// <summary>
        /// -1 marks a token made with the parameterless constructor whose fields have not yet been
        /// filled in by CopyFieldsToClone.
        /// </summary>
        protected int m_index = -1;

        public int Length {
            get { return m_length; }
        }

        public int Index {
            get { return m_index; }
        }

        /// <summary>
        /// First position after the token; for example, index 3 and length 4 give 7.
        /// </summary>
        public virtual int EndIndex {
            get {
                return (Index + Length);
            }
        }

        public virtual string Value {
            get {
                if (m_value == null)
                    m_value = m_source.Substring(Index, Length);
                return m_value;
            }
            set {

                // Comparing through the getter forces the lazy substring first, so assigning the
                // unchanged text leaves m_valueChanged false.
                if (Value != value) {

                    // Null is stored as empty, so later reads never fall back to the source
                    // substring.
                    if (value == null)
                        value = "";

                    m_value = value;
                    m_valueChanged = true;

                }
            }
        }

        public virtual string InnerValue {
            get { return Value; }
            set { Value = value; }
        }

        public GroupCollection MatchGroups {
            get {
                // Tokens built without groups get one shared empty collection instead of null.
                if (_matchGroups == null)
                    _matchGroups = EmptyGroupCollection;
                return _matchGroups;
            }
        }

        private static GroupCollection EmptyGroupCollection {
            get {
                if (_emptyGroupCollection == null)
                    _emptyGroupCollection = Match.Empty.Groups;
                return _emptyGroupCollection;
            }
        }

        #endregion

        #region CTORs

        protected TokenizerToken() {
        }

        internal TokenizerToken(int index, int length, string source, GroupCollection matchGroups) {
            if (source == null)
                throw new ArgumentNullException("source");
            // Index may equal source.Length, which allows a zero-length token at the very end of
            // the source.
            if (index < 0 || index > source.Length)
                throw new ArgumentOutOfRangeException("index is out of range");
            if (length < 0 || (length + index) > source.Length)
                throw new ArgumentOutOfRangeException("length is out of range");
            m_index = index;
            m_length = length;
            m_source = source;
            _matchGroups = matchGroups;
        }

        #endregion

        #region Public Methods

        public override string ToString() {
            return Value;
        }

        public TokenizerToken Clone(GroupTokenList groupTokens) {

            TokenizerToken clone = new TokenizerToken();

            CopyFieldsToClone(clone, groupTokens);

            return clone;
        }

        #endregion

        #region Protected Methods

        protected void CopyFieldsToClone(TokenizerToken clone, GroupTokenList groupTokens) {

            if (GroupingToken != null)
                clone.GroupingToken = GroupingToken.Clone(groupTokens) as GroupToken;
            clone.IsStartToken = IsStartToken;

            // The source string and match groups refer to the same objects as in the original.
            clone.m_source = this.m_source;
            clone.m_index = this.m_index;
            clone.m_length = this.m_length;
            clone.m_value = this.m_value;
            clone.m_valueChanged = this.m_valueChanged;
            clone._matchGroups = this._matchGroups;

        }

        #endregion

    }

    #endregion

}
