/*
 * Flag values that choose what a tokenizer's enumeration returns and which kinds of items it
 * includes.
 */
using System;

namespace Beldavia.Text
{
	[Flags()]
	public enum TokenizerEnumerationModes : int
	{
		/// <summary>
		/// Zero, so text is returned whenever the ReturnTokens bit is clear.
		/// </summary>
		ReturnText				= 0x000,
		ReturnTokens			= 0x001,

		IncludeTokens			= 0x002,
		IncludeDelimiters		= 0x004,
		IncludeGroups			= 0x008,

		DefaultText				= TokenizerEnumerationModes.IncludeTokens,
		/// <summary>
		/// Combines bits 0x001, 0x002, 0x004 and 0x008, so it equals 0x00F.
		/// </summary>
		DefaultTokens			= TokenizerEnumerationModes.ReturnTokens | TokenizerEnumerationModes.IncludeTokens | TokenizerEnumerationModes.IncludeDelimiters | TokenizerEnumerationModes.IncludeGroups
	}
}
