using System.Text.RegularExpressions;

namespace Beldavia.Text
{
	/// <summary>
	/// Summary description for StringTokenizerFactory.
	/// </summary>	
	public class StringTokenizerFactory 
	{

		#region Fields

		/// <summary>The list of possible GroupTokens</summary>
		public GroupTokenList GroupTokens = new GroupTokenList();

		/// <summary>Possible delimiters in the StringTokenizer</summary>
		public string[] Delimiters = 
			TokenizerGroupToken.DefaultDelimiters;

		/// <summary>If the delimiters are case insensitive or not.</summary>
		public RegexOptions DelimiterOptions = 
			TokenizerGroupToken.DefaultDelimiterOptions;

		/// <summary>If the groups are case insensitive or not.</summary>
		public RegexOptions GroupOptions = 
			TokenizerGroupToken.DefaultGroupOptions;

		/// <summary>If he delimiters shall include the whitespace delimiter or not.</summary>
		public bool IncludeWhitespaceInDelimiters = 
			TokenizerGroupToken.DefaultIncludeWhitespaceInDelimiters;

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the StringTokenizerFactory class
		/// using the all defaults of the class StringTokenizerPreferences
		/// </summary>
		public StringTokenizerFactory()
		{
		}

		/// <summary>
		/// Initializes a new instance of the StringTokenizerFactory class.
		/// </summary>
		/// <param name="delimiters">The possible delimiters of the 
		/// StringTokenizer.</param>
		/// <param name="delimiterOptions">The case sensitivity of the 
		/// delimiters.</param>
		/// <param name="groupTokens">The list of groups that shall be 
		/// created as GroupTokens.</param>
		/// <param name="groupOptions">The case sensitivity for the opening 
		/// and closing tokens of the group tokens.</param>
		/// <param name="includeWhitespaceInDelimiters">If the delimiters of
		/// StringTokenizer and the tokenizer returned from the tokenizer shall 
		/// include the default delimiter (whitespaces) or not.</param>
		public StringTokenizerFactory(string[] delimiters, 
			RegexOptions delimiterOptions, GroupTokenList groupTokens, 
			RegexOptions groupOptions, bool includeWhitespaceInDelimiters)
		{
			Delimiters = delimiters;
			DelimiterOptions = delimiterOptions;
			GroupTokens = groupTokens;
			GroupOptions = groupOptions;
			IncludeWhitespaceInDelimiters = includeWhitespaceInDelimiters;
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Sets the delimiters of the factory.
		/// </summary>
		public void SetDelimiters(params string[] delimiters)
		{
			Delimiters = delimiters;
		}
		
		/// <summary>
		/// Creates a StringTokenizer based on the settings of the 
		/// factory.
		/// </summary>
		/// <param name="source">The source to tokenize.</param>
		/// <returns>The StringTokenizer.</returns>
		 public StringTokenizer Tokenize(string source)
		{
			return Tokenize(source, Delimiters);
		}

		/// <summary>
		/// Creates a StringTokenizer based on the settings of the 
		/// factory.
		/// </summary>
		/// <param name="source">The source to tokenize.</param>
		/// <param name="delimiters">The delimiters of the 
		/// StringTokenizer.</param>
		/// <returns>The StringTokenizer.</returns>
		 public StringTokenizer Tokenize(string source, 
			 params string[] delimiters)
		{
			return new StringTokenizer(source, delimiters, 
				DelimiterOptions, GroupTokens, GroupOptions, 
				IncludeWhitespaceInDelimiters);
		}
		

		/// <summary>
		/// Creates a generic Stringtokenizer (at least did in SortExpressionChecker)...
		///	just to make code more readable
		/// </summary>
		public static StringTokenizerFactory CreateGenericStringTokenizerFactory()
		{
			StringTokenizerFactory sf = new StringTokenizerFactory();

			sf.GroupTokens = GroupTokenList.DefaultGroupTokens;
			sf.DelimiterOptions = RegexOptions.IgnoreCase;
			sf.GroupOptions = RegexOptions.IgnoreCase;
			sf.IncludeWhitespaceInDelimiters = true;
			return sf;
		}
		#endregion
	}
}
