using System;

namespace Beldavia.Text
{
	/// <summary>
	/// ItemToken indicates an item, a "word".
	/// 
	/// The index and length will be used to
	/// split and tokenize "words" in the input.
	/// For example the input "Hello World: How are you?" will be split in
	/// the following tokens: Hello, World, :, How, are, you, ?
	/// </summary>
	public class ItemToken: TokenizerToken
	{ 
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="index">Index is the position where the "word" starts</param>
		/// <param name="length">Length is the size/number of characters in the "word"</param>
		/// <param name="source">The input source contained within the index and length</param>
		public ItemToken(int index, int length, string source) : base(index, length, source, null) { }
	}
}
