using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Beldavia
{
	/// <summary>
	/// This <see cref="StringUtil"/> class contains a variety of string utility functions.
	/// The class contains function for easily finding, replacing, parsing, and tokenizing
	/// strings. Most of the method in the <see cref="StringUtil"/> are generic static helper
	/// method which use the <see cref="String"/> class (they extend the <b>String</b>
	/// class' functionality and use function absent from the String class).
	/// </summary>
	public sealed class StringUtil
	{

		/// <summary>
		/// Private constructor to enforce static methods.
		/// </summary>
		private StringUtil() { }

		#region	Random Strings

		[Obsolete("Use RandomUtil.GetRandomLetterAndDigitString(int length) instead.")]
		public static string GenerateRandomLetterAndDigitString(int length)
		{
			return RandomUtil.GetRandomLetterAndDigitString(length);
		}
		[Obsolete("Use RandomUtil.GetRandomLetterAndDigitString(int length, params string[] notValidValues) instead.")]
		public static string GenerateRandomLetterAndDigitString(int length, params string[] notValidValues)
		{
			return RandomUtil.GetRandomLetterAndDigitString(length, notValidValues);
		}

		[Obsolete("Use RandomUtil.GetRandomLetterAndDigit() instead.")]
		public static char GetRandomLetterAndDigit()
		{
			return RandomUtil.GetRandomLetterAndDigit();
		}

		#endregion

		/// <summary>
		/// Extension of the <see cref="String"/> class to return a byte array of the data.
		/// </summary>
		/// <param name="str">The string to convert into bytes.</param>
		public static byte[] GetByteArray(string str)
		{
			UnicodeEncoding encoding = new UnicodeEncoding();
			return encoding.GetBytes(str);
		}

		/// <summary>
		/// Determines if the passed in string can be parsed into a number.
		/// </summary>
		/// <param name="str">The number to test out.</param>
		public static bool IsInteger(string str)
		{
			try
			{
				int.Parse(str);
				return true;
			}
			catch { return false; }
		}

		/// <summary>
		/// Returns the number of instances of the <paramref name="search" /> string
		/// within the <paramref name="source" /> string.
		/// </summary>
		/// <param name="source">The source string to be searched.</param>
		/// <param name="search">The string to search in the source string.</param>
		/// <returns>The number of occurrences of <paramref name="search" /> in <paramref name="source" />.</returns>
		/// <example>Using the code <c>Count("this parameter", "parameter")</c> will return 1.</example>
		/// <example>Using the code <c>Count("ThisParameter", "parameter")</c> will return 0.</example>
		/// <example>Using the code <c>Count("ThisParameter", "Parameter")</c> will return 1.</example>
		public static int Count(string source, string search)
		{
			if (source == null || search == null || source.Length < 1 || search.Length < 1) { return 0; }
			// Count number of occurrences in member
			int count = 0;
			int last = -search.Length;
			while (last + search.Length < source.Length
				&& (last = source.IndexOf(search, last + search.Length)) != -1)
			{
				count++;
			}
			return count;
		}

		/// <summary>
		/// Look in a string to find the first instance found between the two start and end delimiters.
		/// The result parameter will contain the found text if found or empty text if not.
		/// </summary>
		/// <param name="source">The source string containing the text to find.</param>
		/// <param name="startDelimiter">The start delimiter.</param>
		/// <param name="endDelimiter">The end delimiter.</param>
		/// <param name="startAfterNewline">A flag to determine whether to start at the end of the next line.</param>
		/// <param name="foundText">Contains the found text.</param>
		/// <returns>The source string passed in minus the found text.</returns>
		public static string FindText(string source, string startDelimiter, string endDelimiter, bool startAfterNewline, out string foundText)
		{
			foundText = "";
			// Assume that this find pattern is going to match the entire screen
			int start = source.IndexOf(startDelimiter);
			if (start > -1)
			{
				// If it found a start_pattern, calculate the iStart index.
				int iStart = start + startDelimiter.Length;
				if (startAfterNewline)
				{
					int iNewline = source.IndexOf(Environment.NewLine, iStart);
					if (iNewline > -1)
					{
						iStart = iNewline + Environment.NewLine.Length;
					}
				}

				int end = source.IndexOf(endDelimiter, iStart);
				if (end > iStart)
				{
					string result = "";
					if (start > 0)
					{
						result = source.Substring(0, start);
					}

					// If the iEnd token was found,
					// Then the text match a string.
					foundText = source.Substring(iStart, end - iStart);
					// Calculate the position to start replacing the found text at.
					iStart = end + endDelimiter.Length;
					if (iStart < source.Length)
					{
						if (startAfterNewline)
						{
							int iNewStart = source.IndexOf(Environment.NewLine, iStart) + Environment.NewLine.Length;
							if (iNewStart > iStart)
							{
								iStart = iNewStart;
							}
						}

						if (iStart < source.Length)
						{
							result += source.Substring(iStart);
						}
					}
					// Return the result.
					source = result;
				}
			}
			return source;
		}

		/// <summary>
		/// Splits the string using the <paramref name="delimiter"/> as a token.
		/// </summary>
		/// <param name="source">The source to split.</param>
		/// <param name="delimiter">The delimiter.</param>
		/// <seealso cref="Split(string, string[])"/>
		public static string[] Split(string source, string delimiter)
		{
			return Split(source, new string[] { delimiter });
		}

		/// <summary>
		/// Splits the string using the the <paramref name="delimiters"/> as delimiters.
		/// </summary>
		/// <param name="source">The source to split.</param>
		/// <param name="delimiters">The array of delimiter tokens to split by.</param>
		/// <seealso cref="Split(string, string[],bool,RegexOptions)"/>
		public static string[] Split(string source, string[] delimiters)
		{
			return Split(source, delimiters, false, RegexOptions.None);
		}

		/// <summary>
		/// Splits the string given by the source parameter at each delimiter given by delimiters.
		/// </summary>
		/// <param name="source">The string to split.</param>
		/// <param name="delimiters">The array of each delimiter.</param>
		/// <param name="keepSplitters">A value indicating whether splitters (the token splitting the original string) should be kept.</param>
		/// <param name="options">The options used to split by.</param>
		/// <returns></returns>
		public static string[] Split(string source, string[] delimiters, bool keepSplitters, RegexOptions options)
		{
			if (delimiters == null) { throw new ArgumentNullException("delimiters"); }

			StringBuilder delimiterPattern = new StringBuilder(delimiters.Length * 8);

			for (int i = 0; i < delimiters.Length; i++)
			{
				string delimiter = delimiters[i];
				if (delimiterPattern.Length > 0)
				{
					delimiterPattern.Append("|");
				}

				string escapedDelimiter = Regex.Escape(delimiter);

				// Non-Catpure (speed optimization).
				delimiterPattern.Append("(?:" + escapedDelimiter + ")");
			}

			if (keepSplitters)
			{
				// Capture splitters if required.
				delimiterPattern.Insert(0, "(");
				delimiterPattern.Append(")");
			}

			return Regex.Split(source, delimiterPattern.ToString(), options);
		}




		/// <summary>
		/// Finds the index of the matching brace.  This method creates a function for the method
		/// FindMatchingToken if the startToken and endToken are single characters.
		/// 
		/// This method will scan a string and return the matching brace.
		/// </summary>
		/// <param name="input">the string to scan in</param>
		/// <param name="startBrace">The start brace.</param>
		/// <param name="endBrace">The end brace.</param>
		/// <returns></returns>
		public static int FindMatchingBrace(string input, char startBrace, char endBrace)
		{
			string matchedEndToken;
			return FindMatchingToken(input, startBrace.ToString(), endBrace.ToString(),
				null, null, out matchedEndToken, false);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="input"></param>
		/// <param name="startToken"></param>
		/// <param name="endToken"></param>
		/// <param name="nestTokens">
		/// This is another alternative with token pairs that can exist in the createMethodStatement. This is needed
		/// since sometimes a CreateMethodStatement OR $f.Plugins will contain nested CreateMethodStatements. This means that
		/// when a nested brace pair is found, it is simply scanned.  Otherwise, the endBrance may appear to be the matching
		/// endBrance of the given statement.
		/// </param>
		/// <param name="optionalEndTokens">
		/// This is an array of optional ending token.  This is very helpful for our FindMatchingSubsStatement
		/// against our method blocks that do not always have the [$Substatements] at the end of the $f
		/// method source.  Therefore, this will try to find the matching $f[Attributes][/Substatements]
		/// if we can't then we can search for the next $f[end]
		/// </param>
		/// <param name="matchedEndToken">The string that contains the token that ends the matching brace if the brace was found.</param>
		/// <param name="useRegExp">A boolean value indicating whether to use regular expressions.</param>
		/// <returns>The matching brace if found.</returns>
		public static int FindMatchingToken(string input, string startToken, string endToken, DictionaryEntry[] nestTokens,
			string[] optionalEndTokens, out string matchedEndToken, bool useRegExp)
		{
			if (nestTokens != null && nestTokens.Length > 0)
			{
				int endTokenMatchIndex;
				int nextIndex = 0;
				while (true)
				{
					string endMatch, startMatch;
					int end = IndexOf(input, endToken, nextIndex, out endMatch, useRegExp);
					int start = IndexOf(input, startToken, nextIndex, out startMatch, useRegExp);

					endTokenMatchIndex = (end < 0 || (start >= 0 && start < end)) ? start : end;
					matchedEndToken = endTokenMatchIndex == start ? startMatch : endMatch;

					if (optionalEndTokens != null)
					{
						for (int i = 0; i < optionalEndTokens.Length; i++)
						{
							string optionalMatch;
							int optionalIndex = IndexOf(input, optionalEndTokens[i], nextIndex, out optionalMatch, useRegExp);

							if (endTokenMatchIndex < 0 || (optionalIndex > -1 && optionalIndex < endTokenMatchIndex))
							{
								endTokenMatchIndex = optionalIndex;
								matchedEndToken = optionalMatch;
							}
						}
					}

					if (endTokenMatchIndex == -1)
					{
						matchedEndToken = "";
						return input.Length;
					}

					int nestTokenIndex = -1, index = -1;
					string nestStartMatch = "";

					for (int i = 0; i < nestTokens.Length; i++)
					{
						string nestMatch;
						int found = IndexOf(input, nestTokens[i].Key.ToString(),
							nextIndex, endTokenMatchIndex - nextIndex, out nestMatch, useRegExp);
						if (found != -1)
						{
							if (index == -1 || index > found)
							{
								index = found;
								nestTokenIndex = i;
								nestStartMatch = nestMatch;
							}
						}
					}

					if (nestTokenIndex > -1)
					{
						string internalStartToken = nestTokens[nestTokenIndex].Key.ToString();
						string internalEndToken = nestTokens[nestTokenIndex].Value.ToString();
						string nestedInput = input.Substring(index + nestStartMatch.Length);

						string innerEndToken;
						nextIndex = FindMatchingToken(nestedInput, internalStartToken, internalEndToken,
							null, null, out innerEndToken, useRegExp);
						nextIndex += innerEndToken.Length + index + nestStartMatch.Length;
					}
					else
					{
						break;
					}
				}

				return endTokenMatchIndex;
			}

			int endSearchIndex = 0;
			int startSearchIndex = 0;
			int startCount = 0;
			int endCount = 0;
			int endIndex;
			while (true)
			{
				string matchValue;
				endIndex = IndexOf(input, endToken, endSearchIndex, out matchValue, useRegExp);
				if (endIndex == -1)
				{
					throw new ArgumentException("input string has no matching Token, nestlevel " + (startCount + 1), input);
				}

				endSearchIndex = endIndex + matchValue.Length;
				matchedEndToken = matchValue;
				endCount++;
				if (endCount >= startCount)
				{
					int startIndex;
					while ((startIndex = IndexOf(input, startToken, startSearchIndex,
						endIndex - startSearchIndex, out matchValue, useRegExp)) != -1)
					{
						startSearchIndex = startIndex + matchValue.Length;
						startCount++;
					}
					if (endCount == startCount + 1)
					{
						break;
					}
				}
			}

			return endIndex;
		}

		private static int IndexOf(string sourceString, string pattern, int startIndex, out string matchValue, bool useRegex)
		{
			return IndexOf(sourceString, pattern, startIndex, -1, out matchValue, useRegex);
		}

		private static int IndexOf(string sourceString, string pattern, int startIndex, int count, out string matchValue, bool useRegex)
		{
			if (useRegex) { return IndexOfRegexp(sourceString, pattern, startIndex, count, out matchValue); }

			matchValue = pattern;

			return count < 0 ?
				sourceString.IndexOf(pattern, startIndex) :
				sourceString.IndexOf(pattern, startIndex, count);
		}

		public static int IndexOfRegexp(string source, string pattern, int startIndex, int count, out string matchValue)
		{
			matchValue = "";
			string s2 = source.Substring(startIndex);
			if (count >= 0)
			{
				s2 = s2.Substring(0, count);
			}

			Match match = Regex.Match(s2, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (match.Success)
			{
				matchValue = match.Value;
				return match.Index + startIndex;
			}
			return -1;
		}


		/// <summary>
		/// Returns a MD5-Hashed string based on MD5CryptoServiceProvider and Unicode (UTF-16) encoding
		/// </summary>
		/// <param name="text">the string to be converted</param>
		public static string GetMD5Hash(string text, int maxCharacters)
		{
			maxCharacters /= 2;
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] bytes = Encoding.Unicode.GetBytes(text);
			bytes = md5.ComputeHash(bytes);

			StringBuilder hashChars = new StringBuilder();
			for (int i = 0; i < bytes.Length && i < maxCharacters; i++)
			{
				hashChars.AppendFormat("{0:x2}", bytes[i]);
			}

			return hashChars.ToString();
		}

		/// <summary>
		/// Performs binding on the specified text using only the parameters enclosed within double
		/// brackets will be binded.
		/// </summary>
		/// <param name="text">The text on which to perform binding.</param>
		/// <param name="data">A hastable string containing the data to be binded.</param>
		public static string BindDataString(string text, HashtableString data)
		{
			return BindDataString(text, (object)data);
		}

		/// <summary>
		/// Performs binding on the specified text using only the parameters enclosed within double
		/// brackets will be binded.
		/// </summary>
		/// <param name="text">The text on which to perform binding.</param>
		/// <param name="data">Any object containing the data to be binded.</param>
		public static string BindDataString(string text, object data)
		{
			return Data.BindEvaluator.Eval(text, data);
		}

		/// <summary>
		/// Trims any leading and trailing whitespaces in the specified text.
		/// </summary>
		/// <param name="text">The text to trim whitespaces.</param>
		public static string TrimWhitespaces(string text)
		{
			// \s covers all "whitespace" characters: space, tab, newline, linefeed, linefeedreturn...
			return Regex.Replace(text, @"^\s*(.*?)\s*$", "$1", RegexOptions.Compiled | RegexOptions.Singleline);
		}

		/// <summary>
		/// Returns a string composed of the elements of the
		/// specified collection separated by the specified separator.
		/// </summary>
		/// <param name="separator">The separator string to seperate the items using.</param>
		/// <param name="list">The list of strings to join together.</param>
		public static string Join(string separator, IList<string> list)
		{
			if (list == null || list.Count == 0) { return string.Empty; }

			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0) { sb.Append(separator); }
				sb.Append(list[i]);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Returns a string composed of the elements of the
		/// specified collection separated by the specified separator.
		/// </summary>
		/// <param name="list">The list of strings to join together.</param>
		public static string Join(IList<string> list)
		{
			return Join(",", list);
		}

		/// <summary>
		/// Convert to long, given the object. If the object is null, the
		/// default value will be returned. The default value will also be
		/// returned if the conversion fails.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static long ToLong(object obj)
		{
			return ToLong(obj, 0);
		}

		/// <summary>
		/// Converts an object to a long, returning the defaultValue if it fails.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static long ToLong(object obj, long defaultValue)
		{
			if (obj != null)
			{
				return ToLong(obj.ToString(), defaultValue);
			}

			return defaultValue;
		}

		/// <summary>
		/// Converts a string to a long, returning 0 if it fails.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static long ToLong(string str)
		{
			return ToLong(str, 0);
		}

		/// <summary>
		/// Converts a string to a long, returning the defaultValue if it fails.
		/// </summary>
		/// <param name="str"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static long ToLong(string str, long defaultValue)
		{
			long retVal;

			if (long.TryParse(str, out retVal))
			{
				return retVal;
			}

			return defaultValue;
		}

		/// <summary>
		/// Converts an object to an int, returning 0 if it fails.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public static int ToInt32(object obj)
		{
			return ToInt32(obj, 0);
		}

		/// <summary>
		/// Converts an object to an int, returning the defaultValue if it fails.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static int ToInt32(object obj, int defaultValue)
		{
			if (obj == null) { return defaultValue; }

			return ToInt32(obj.ToString(), defaultValue);
		}

		/// <summary>
		/// Converts a string to an int, returning 0 if it fails.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static int ToInt32(string str)
		{
			return ToInt32(str, 0);
		}

		/// <summary>
		/// Converts a string to an int, returning the default value if it fails.
		/// </summary>
		/// <param name="str"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static int ToInt32(string str, int defaultValue)
		{
			int retVal;

			if (int.TryParse(str, out retVal))
			{
				return retVal;
			}

			return defaultValue;
		}

		/// <summary>
		/// Converts a string to an int, returning 0 if it fails.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static int ToInt(string str)
		{
			return ToInt32(str);
		}

		/// <summary>
		/// Converts a string to an int, returning the default value if it fails.
		/// </summary>
		/// <param name="str"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static int ToInt(string str, int defaultValue)
		{
			return ToInt32(str, defaultValue);
		}

		public static short ToInt16(string str, short defaultValue)
		{
			short retVal;

			if (Int16.TryParse(str, out retVal))
			{
				return retVal;
			}

			return defaultValue;
		}

		public static short ToShort(string str, short defaultValue)
		{
			return ToInt16(str, defaultValue);
		}

		public static bool ToBool(string str, bool defaultValue)
		{
			bool retVal;

			if (bool.TryParse(str, out retVal))
			{
				return retVal;
			}

			return defaultValue;
		}

		/// <summary>
		/// Converts a string to a float, returning the defaultValue if it fails.
		/// </summary>
		/// <param name="str"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static float ToFloat(string str, float defaultValue)
		{
			try
			{ return float.Parse(str); }
			catch { return defaultValue; }
		}


		public static CharacterCaseModes GetCharacterMode(char c)
		{
			if (char.IsUpper(c)) { return CharacterCaseModes.Upper; }
			if (char.IsLower(c)) { return CharacterCaseModes.Lower; }

			return CharacterCaseModes.None;
		}

		public static CharacterCaseModes GetCharacterMode(string s)
		{
			CharacterCaseModes charMode = CharacterCaseModes.None;
			foreach (char c in s)
			{
				CharacterCaseModes curMode = GetCharacterMode(c);
				if (charMode == CharacterCaseModes.None) { charMode = curMode; }
				else if (charMode != curMode) { return CharacterCaseModes.Mixed; }
			}
			return charMode;
		}

		public static string Capitalize(string word)
		{
			if (word == null || word.Length == 0)
			{
				return word;
			}

			if (GetCharacterMode(word) != CharacterCaseModes.Mixed)
			{
				word = word.ToLower();
			}

			return char.ToUpper(word[0]) + word.Substring(1);
		}

		/// <summary>
		/// Uncapitalizes the specified word.
		/// </summary>
		/// <param name="word">The word to uncapitalize.</param>
		public static string UnCapitalize(string word)
		{
			if (word == null || word.Length == 0)
			{
				return word;
			}

			// Only uncapitalize the word if it is currently all upper or lower.
			if (GetCharacterMode(word) != CharacterCaseModes.Mixed)
			{
				return word.ToLower();
			}
			return char.ToLower(word[0]) + word.Substring(1);
		}

		private static char[] HyphenSplitterChars = new char[] { '_', ' ' };

		public static string HyphenToPascal(string s)
		{
			if (s == null)
			{
				return null;
			}

			if (s.IndexOfAny(HyphenSplitterChars) > -1)
			{
				string[] parts = s.Split(HyphenSplitterChars);
				StringBuilder sb = new StringBuilder();

				for (int i = 0; i < parts.Length; i++)
				{
					sb.Append(Capitalize(parts[i]));
				}

				s = sb.ToString();
			}
			else
			{
				s = Capitalize(s);
			}

			return s;
		}

		public static string PascalToCamel(string s)
		{
			return s.ToLower()[0] + s.Substring(1);
		}

		public static string PascalToHyphen(string s)
		{
			return PascalToHyphen(s, "_");
		}

		public static string PascalToHyphen(string s, string hyphen)
		{
			s = Regex.Replace(s, "(?<=.)([A-Z])", hyphen + "$1");

			return s.ToLower();
		}

		/// <summary>
		/// Repeats the specified string the specified number of times.
		/// </summary>
		/// <param name="str">The string to repeat</param>
		/// <param name="times">The number of times the string should repeat</param>
		/// <example>Executing Repeat("ab",3) will return "ababab"</example>
		public static string Repeat(string str, int times)
		{
			if (str == null) { throw new ArgumentNullException("str"); }
			if (times < 0)
			{
				throw new ArgumentException("Cant enter a value for times that is less than 1", "times");
			}
			StringBuilder sb = new StringBuilder("");
			for (int i = 0; i < times; i++)
			{
				sb.Append(str);
			}
			return sb.ToString();
		}

		public static string ConvertToLiteral(string str)
		{
			return str.Replace("\\", "\\\\")
				.Replace("\"", "\\\"")
				.Replace("\n", "\\n")
				.Replace("\t", "\\t")
				.Replace("\r", "\\r")
				.Replace("\a", "\\a")
				.Replace("\b", "\\b")
				.Replace("\f", "\\f")
				.Replace("\v", "\\v");
		}

		/// <summary>
		/// Compares two strings together (with support for null comparisons)
		/// and returns their result.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <param name="ignoreCase"></param>
		/// <returns></returns>
		public static bool Equals(string a, string b, bool ignoreCase)
		{
			return string.Compare(a, b, ignoreCase) == 0;
		}

		/// <summary>
		/// Compares two strings together (with support for null comparisons)
		/// and returns their result.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static bool Equals(string a, string b)
		{
			return string.Equals(a, b);
		}

		public static bool EqualsIgnoreCase(string a, string b)
		{
			return Equals(a, b, true);
		}

		public static bool EqualsAnyIgnoreCase(string a, params string[] b)
		{
			foreach (string c in b)
			{
				if (EqualsIgnoreCase(a, c)) { return true; }
			}
			return false;
		}

		public static bool EqualsAny(string a, params string[] b)
		{
			foreach (string c in b)
			{
				if (Equals(a, c)) { return true; }
			}
			return false;
		}

		/// <summary>
		/// Determines if a string is null or empty.
		/// </summary>
		/// <param name="a">the string to check</param>
		/// <returns>true if the string is null or empty.</returns>
		public static bool IsEmpty(string a)
		{
			return a == null || a.Length == 0;
		}

		public static bool StartsWithIgnoreCase(string source, string startsWith)
		{
			if (source == null) { throw new ArgumentNullException("source"); }
			if (startsWith == null) { throw new ArgumentNullException("startsWith"); }
			if (startsWith.Length > source.Length) { return false; }

			if (source.Length > startsWith.Length)
			{
				source = source.Substring(0, startsWith.Length);
			}

			return EqualsIgnoreCase(source, startsWith);
		}

		public static bool EndsWithIgnoreCase(string source, string endsWith)
		{
			if (source == null) { throw new ArgumentNullException("source"); }
			if (endsWith == null) { throw new ArgumentNullException("endsWith"); }
			if (endsWith.Length > source.Length) { return false; }

			if (source.Length > endsWith.Length)
			{
				source = source.Substring(source.Length - endsWith.Length);
			}

			return EqualsIgnoreCase(source, endsWith);
		}

		public static string FilterCharactersFromString(string name, string characters)
		{
			return FilterCharactersFromString(name, characters, true);
		}

		public static string FilterCharactersFromString(string name, string characters, bool remove)
		{
			if (name == null) { return null; }
			if (characters == null || characters.Length == 0) { return name; }

			StringBuilder filteredName = new StringBuilder(name.Length);

			foreach (char c in name)
			{
				bool append = false;
				if (characters.IndexOf(c) > -1)
				{
					if (!remove) { append = true; }
				}
				else if (remove)
				{
					append = true;
				}

				if (append)
				{
					filteredName.Append(c);
				}
			}

			return filteredName.ToString();
		}

		private static readonly char[] NewLineCharacters = new char[] { '\n', '\r' };

		public static string FixNewLine(string data)
		{
			//just return in the below cases, no work needed.
			if (data == null || data.Length == 0) { return data; }

			//do we have a new line we need to fix?
			int index = data.IndexOfAny(NewLineCharacters);
			if (index < 0)
			{
				return data;
			}

			//save off the new line we need to fix so we can do a string replace
			//below
			string oldLine;
			oldLine = data[index].ToString();

			//check for multi-byte newline (\n\r or \r\n)
			if (data.Length > index + 1 && data[index + 1] != data[index] && IsNewlineCharacter(data[index + 1]))
			{
				oldLine += data[index + 1].ToString();
			}

			//if its already equal to the system's new line, just return
			//since no work is needed.
			if (oldLine.Equals(Environment.NewLine))
			{
				return data;
			}

			//replace our bad new line with the system new line.
			data = data.Replace(oldLine, Environment.NewLine);

			return data;
		}

		//local use only
		private static bool IsNewlineCharacter(char c)
		{
			for (int i = 0; i < NewLineCharacters.Length; i++)
			{
				if (c == NewLineCharacters[i]) { return true; }
			}
			return false;
		}

	}
}
