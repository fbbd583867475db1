/*
 * Exercises StringTokenizer: delimiter splitting, grouping tokens that keep bracketed text whole,
 * navigating and editing groups, searches that skip group contents, cloning, factory creation and
 * token enumeration. It also covers FontUtil parsing and writing fonts. Several tests reuse one
 * tokenizer by assigning Source between checks. Strings turns any enumerable into a string array
 * so that enumerations can be compared with Split results.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Beldavia;
using Beldavia.Drawing;
using Beldavia.Text;
using Xunit;

namespace Beldavia.Tests
{
	public class TokenizerTests
	{
		/// <summary>
		/// Calls ToString on each item, so tokens and strings are compared the same way.
		/// </summary>
		private static string[] Strings(IEnumerable items)
		{
			ArrayList list = new ArrayList();
			foreach (object item in items)
				list.Add(item.ToString());
			return (string[])list.ToArray(typeof(string));
		}

		[Fact]
		public void SplitsOnDelimiters()
		{
			StringTokenizer tokenizer = new StringTokenizer("a, b ,c", ",");
			// Spaces around items are trimmed. tokenizer[0, true] gives the delimiter after item 0
			// with its space and null after the last item, and GetIndexOfToken(1) gives b's start,
			// 3.
			Assert.Equal(new[] { "a", "b", "c" }, tokenizer.Split());
			Assert.Equal(", ", tokenizer[0, true]);
			Assert.Null(tokenizer[2, true]);
			Assert.Equal(3, tokenizer.GetIndexOfToken(1));
			Assert.Equal(tokenizer.Split(), Strings(tokenizer));

			// With regex delimiters and IgnoreCase, the pattern and splits on AND and the
			// surrounding spaces are trimmed.
			StringTokenizer words = new StringTokenizer("a AND b", RegexOptions.IgnoreCase, "and");
			words.TreatDelimitersAsRegularExpressions = true;
			Assert.Equal(new[] { "a", "b" }, words.Split());

			// An empty source yields one empty item, not an empty array.
			Assert.Equal(new[] { "" }, new StringTokenizer("", ",").Split());
			Assert.Equal(new[] { "underline", "line-through" }, new StringTokenizer("underline, line-through", ",", " ").Split());
		}

		[Fact]
		public void KeepsBracketGroupsWhole()
		{
			StringTokenizer tokenizer = StringTokenizer.DefaultGroupingTokenizer;
			tokenizer.Source = "f(a,b),c";
			// The comma inside f(a,b) belongs to the group, so only the outer comma splits.
			Assert.Equal(new[] { "f(a,b)", "c" }, tokenizer.Split());

			tokenizer.Source = "x[a(b,c)],{d,e}";
			// Groups nest across bracket kinds, so the parentheses inside square brackets stay in
			// one item.
			Assert.Equal(new[] { "x[a(b,c)]", "{d,e}" }, tokenizer.Split());

			tokenizer.Source = "f(a,b";
			// An unclosed bracket throws ApplicationException when splitting.
			Assert.Throws<ApplicationException>(() => tokenizer.Split());
		}

		[Fact]
		public void WalksGroups()
		{
			StringTokenizer tokenizer = StringTokenizer.DefaultGroupingTokenizer;
			tokenizer.Source = "f(a,b),c";
			TokenizerGroupToken group = tokenizer.Groups[0];
			// The group spans the brackets from index 1. InnerValue drops the brackets, and
			// splitting a group splits its inner text.
			Assert.Equal("(a,b)", group.Value);
			Assert.Equal("a,b", group.InnerValue);
			Assert.Equal(1, group.Index);
			Assert.Same(tokenizer, group.Parent);
			Assert.Equal(new[] { "a", "b" }, group.Split());
			Assert.NotNull(tokenizer.Groups.CreateEmptyTokenAt(7, tokenizer.GroupingTokens[0]));

			tokenizer.Source = "(a),[b],(c)";
			TokenizerGroupToken middle = tokenizer.Groups[1];
			Assert.Equal("[b]", middle.Value);
			Assert.Equal("(c)", middle.NextSibling().Value);
			Assert.Equal("(a)", middle.PreviousSibling().Value);
			// Siblings are the neighbouring groups at the same level; the last group has no next
			// sibling.
			Assert.Null(tokenizer.Groups[2].NextSibling());
		}

		[Fact]
		public void CreatesAnEmptyGroupWithoutGroupingTokens()
		{
			StringTokenizer tokenizer = new StringTokenizer("a,b", ",");
			// CreateEmptyTokenAt works on a tokenizer with no grouping tokens when it is given one
			// explicitly.
			TokenizerGroupToken empty = tokenizer.Groups.CreateEmptyTokenAt(1, new GroupToken("(", ")"));
			Assert.Same(tokenizer, empty.Parent);
			Assert.Equal(1, empty.Index);
		}

		[Fact]
		public void SearchesOutsideGroups()
		{
			StringTokenizer tokenizer = StringTokenizer.DefaultGroupingTokenizer;
			tokenizer.Source = "a,b(c,d),e";
			// Searching from index 2 skips the comma inside b(c,d) and finds the one at 8.
			Assert.Equal(8, tokenizer.IndexOf(",", 2));
			// With true the ( at 3 is found; with false the search skips it and finds nothing.
			Assert.Equal(3, tokenizer.IndexOf("(", true));
			Assert.Equal(-1, tokenizer.IndexOf("(", false));

			tokenizer.Source = "f(a,b),c";
			Assert.Equal(6, tokenizer.IndexOf(",", false));
		}

		[Fact]
		public void EditsGroupsAndRebuildsTheText()
		{
			StringTokenizer tokenizer = StringTokenizer.DefaultGroupingTokenizer;
			tokenizer.Source = "f(a,b),c";
			tokenizer.Groups[0].InnerValue = "X";
			// Setting a group's InnerValue rewrites only that group's content in ModifiedValue.
			Assert.Equal("f(X),c", tokenizer.ModifiedValue);

			tokenizer.Source = "(a)-(b)-(c)";
			// With both flags false, the result runs from the first group through the second one.
			Assert.Equal("(a)-(b)", tokenizer.GetModifiedValue(tokenizer.Groups[0], tokenizer.Groups[1], false, false));
		}

		[Fact]
		public void FactoryAndCloneSplitLikeTheOriginal()
		{
			// The generic factory gives a grouping tokenizer that also trims the spaces around
			// items.
			StringTokenizer tokenizer = StringTokenizerFactory.CreateGenericStringTokenizerFactory().Tokenize("max(a,b) , c");
			Assert.Equal(new[] { "max(a,b)", "c" }, tokenizer.Split());
			Assert.Equal(new[] { "a", "b" }, new StringTokenizerFactory().Tokenize("a,b").Split());

			GroupToken brackets = new GroupToken("(", ")");
			Assert.True(brackets.Equals((GroupToken)brackets.Clone(null)));

			StringTokenizer plain = new StringTokenizer("a,b");
			Assert.Equal(plain.Split(), ((StringTokenizer)plain.Clone()).Split());
			StringTokenizer clone = (StringTokenizer)tokenizer.Clone();
			Assert.Equal(tokenizer.Split(), clone.Split());

			StringTokenizer grouping = StringTokenizer.DefaultGroupingTokenizer;
			grouping.Source = "<a,b>,c";
			// Angle brackets are not grouping tokens at first, so <a,b>,c splits into three parts
			// until they are added.
			Assert.Equal(3, grouping.Split().Length);
			grouping.GroupingTokens.Add("<", ">");
			Assert.Equal(new[] { "<a,b>", "c" }, grouping.Split());
		}

		[Fact]
		public void EnumeratesItemsDelimitersAndGroupsInSourceOrder()
		{
			StringTokenizer tokenizer = StringTokenizer.DefaultGroupingTokenizer;
			tokenizer.Source = "f(a),b";
			ArrayList tokens = new ArrayList();
			foreach (TokenizerToken token in tokenizer.GetTokenEnumerator())
				tokens.Add(token);
			// Items, groups and delimiters come in source order, with the item f(a) before its
			// group (a), then the comma and b.
			Assert.Equal(new[] { "f(a)", "(a)", ",", "b" }, Strings(tokens));
			Assert.IsType<ItemToken>(tokens[0]);
			Assert.NotNull(((TokenizerToken)tokens[0]).MatchGroups);
			Assert.IsType<TokenizerGroupToken>(tokens[1]);
			// A cloned delimiter token keeps its regex match groups.
			Assert.Equal(",", ((TokenizerToken)tokens[2]).Clone(null).MatchGroups[0].Value);
			// A null source enumerates nothing.
			Assert.Empty(new StringTokenizer(null, ","));
		}

		[Fact]
		public void ParsesAndWritesFonts()
		{
			string family = FontFamily.GenericSansSerif.Name;
			// Family, size and style names are separated by commas.
			Font font = FontUtil.ParseFont(family + ", 11, Bold, Italic");
			Assert.True(font.Bold);
			Assert.True(font.Italic);
			Assert.Equal(11f, font.Size);

			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				Font small = new Font(family, 8.25f);
				// Writing a font as a string and parsing it back keeps the fractional size under
				// the invariant culture.
				Assert.Equal(8.25f, FontUtil.ParseFont(FontUtil.ParseFont(small)).Size);

				HashtableString styles = new HashtableString();
				styles["font-family"] = family;
				styles["font-size"] = "12";
				styles["font-weight"] = "bold";
				styles["text-decoration"] = "underline, line-through";
				// The style keys map onto FontStyle: bold weight plus both text decorations give
				// Bold, Underline and Strikeout.
				Font styled = FontUtil.ParseFont(styles);
				Assert.Equal(FontStyle.Bold | FontStyle.Underline | FontStyle.Strikeout, styled.Style);
				Assert.Equal(12f, styled.Size);
				styles.Remove("text-decoration");
				Assert.Equal(FontStyle.Bold, FontUtil.ParseFont(styles).Style);

				HashtableString saved = new HashtableString();
				FontUtil.SaveFontToStyles(saved, styled);
				// SaveFontToStyles writes keys that ParseFont reads back into an equal font.
				Assert.Equal(styled, FontUtil.ParseFont(saved));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			using (Bitmap bitmap = new Bitmap(10, 10))
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				string text = "A caption far too long for the room";
				// The text is shortened and the ellipsis appended so the measured width is at most
				// 60.
				string fitted = FontUtil.CreateFittingTextString(text, font, g, 60, "...");
				Assert.EndsWith("...", fitted);
				Assert.True(g.MeasureString(fitted, font).Width <= 60);
			}

			// The first value sets horizontal alignment and the second sets vertical alignment.
			StringFormat format = FontUtil.ParseStringFormat("Center,Far");
			Assert.Equal(StringAlignment.Center, format.Alignment);
			Assert.Equal(StringAlignment.Far, format.LineAlignment);
		}
	}
}
