/*
 * Builds the whole enumeration eagerly into an ArrayList on each GetEnumerator call. It walks the
 * tokenizer's pieces by index and, after each piece, adds the groups that start before that piece
 * ends and then the delimiter that follows it. The mode flags choose which kinds appear and
 * whether each comes out as a token object or as its text.
 */
using System;
using System.Collections;

namespace Beldavia.Text
{
	/// <summary>
	/// Enumerates a StringTokenizer in source order: the pieces between the delimiters
	/// (IncludeTokens), the delimiters (IncludeDelimiters) and the groups (IncludeGroups), as
	/// tokens (ReturnTokens) or as their text.
	/// </summary>
	public class StringTokenizerEnumerator : IEnumerable
	{
		private StringTokenizer _tokenizer;
		private TokenizerEnumerationModes _mode;

		public StringTokenizerEnumerator(StringTokenizer tokenizer, TokenizerEnumerationModes mode)
		{
			if (tokenizer == null)
				throw new ArgumentNullException("tokenizer");

			_tokenizer = tokenizer;
			_mode = mode;
		}

		public IEnumerator GetEnumerator()
		{
			ArrayList items = new ArrayList();
			if (_tokenizer.Source == null)
				return items.GetEnumerator();

			bool returnTokens = IsSet(TokenizerEnumerationModes.ReturnTokens);
			// The group cursor carries over from piece to piece, so each group is emitted once,
			// after the first piece whose end lies past its Index. For a piece at 0 with length 3,
			// a group at Index 2 comes out after it and one at Index 5 waits for a later piece.
			int group = 0;
			for (int i = 0; i < _tokenizer.Count; i++)
			{
				int index = _tokenizer.GetIndexOfToken(i);
				string piece = _tokenizer[i];
				if (IsSet(TokenizerEnumerationModes.IncludeTokens))
					items.Add(returnTokens ? (object)new ItemToken(index, piece.Length, _tokenizer.Source) : piece);

				int end = index + piece.Length;
				for (; group < _tokenizer.Groups.Count && _tokenizer.Groups[group].Index < end; group++)
				{
					if (IsSet(TokenizerEnumerationModes.IncludeGroups))
						items.Add(returnTokens ? (object)_tokenizer.Groups[group] : _tokenizer.Groups[group].Value);
				}

				// Delimiter i sits between piece i and piece i+1, so none is added after the last
				// piece.
				if (i < _tokenizer.Count - 1 && IsSet(TokenizerEnumerationModes.IncludeDelimiters))
				{
					TokenizerToken delimiter = _tokenizer.ParsedTokens[i];
					items.Add(returnTokens ? (object)delimiter : delimiter.Value);
				}
			}
			return items.GetEnumerator();
		}

		private bool IsSet(TokenizerEnumerationModes flag)
		{
			// A combined flag counts as set only when every one of its bits is set in the mode.
			return (_mode & flag) == flag;
		}
	}
}
