/*
 * Checks the static text helpers, small collections and number utilities against fixed inputs and
 * expected outputs. Two tests switch the thread culture to invariant and restore it in finally, so
 * date formatting does not depend on the machine. Document implements IMergeable so MergeUtil can
 * be observed: it maps itself in PopulateMergeMap, copies its title onto the original in
 * MergeInto, and records which object it completed with.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using Beldavia;
using Beldavia.Collections;
using Beldavia.Collections.Generic;
using Beldavia.Collections.Specialized;
using Beldavia.Mathematics;
using Xunit;

namespace Beldavia.Tests
{
	public class TextTests
	{
		[Fact]
		public void StringUtilCountsCutsAndSearchesText()
		{
			// Matches do not overlap, so aaaa holds two aa, not three.
			Assert.Equal(2, StringUtil.Count("aaaa", "aa"));
			string found;
			// With false the bracketed part is removed but the spaces on either side stay, leaving
			// two spaces; the inner text comes back through found.
			Assert.Equal("Hello  world", StringUtil.FindText("Hello [name] world", "[", "]", false, out found));
			Assert.Equal("name", found);
			Assert.Equal("ab", StringUtil.FindText("a[x]b", "[", "]", true, out found));
			Assert.Equal("x", found);
			// Scanning starts inside an already open brace: the ( at index 1 is closed by the ) at
			// 3, so the first unmatched ) is at index 5.
			Assert.Equal(5, StringUtil.FindMatchingBrace("b(c)d)e)", '(', ')'));
			// With true the delimiters are kept as their own elements between the pieces.
			Assert.Equal(new[] { "a", "(", "b", ")", "c" }, StringUtil.Split("a(b)c", new[] { "(", ")" }, true, RegexOptions.None));
			Assert.Equal(new[] { "1", "5", "7" }, StringUtil.Split("1.5.7", "."));
			// The + delimiter is taken literally here.
			Assert.Equal(new[] { "a", "b" }, StringUtil.Split("a+b", "+"));
		}

		[Fact]
		public void StringUtilConvertsValuesAndNames()
		{
			Assert.Equal(12, StringUtil.ToInt32("12"));
			Assert.Equal(7, StringUtil.ToLong("x", 7));
			Assert.True(StringUtil.ToBool("True", false));
			Assert.Equal("Hello", StringUtil.Capitalize("HELLO"));
			// Underscores and spaces both separate words, so first_name id becomes First, Name,
			// Id.
			Assert.Equal("FirstNameId", StringUtil.HyphenToPascal("first_name id"));
			Assert.Equal("first_name", StringUtil.PascalToHyphen("FirstName"));
			Assert.Equal("abc", StringUtil.FilterCharactersFromString("a-b_c", "-_"));
		}

		[Fact]
		public void GetMD5HashWritesTwoHexDigitsForEachByte()
		{
			string hash = StringUtil.GetMD5Hash("abc", 32);
			Assert.Matches("^[0-9a-f]{32}$", hash);
			// A shorter length gives a prefix of the 32-digit hash, which has two hex digits for
			// each byte.
			Assert.Equal(hash.Substring(0, 8), StringUtil.GetMD5Hash("abc", 8));
		}

		public class Greeting
		{
			public string Name { get { return "Object"; } }
		}

		[Fact]
		public void BindDataStringFillsPlaceholdersFromATableOrAnObject()
		{
			HashtableString data = new HashtableString();
			data["name"] = "World";
			// [[name]] is looked up as a table key; with an object, [[Name]] reads the property of
			// that name.
			Assert.Equal("Hello World!", StringUtil.BindDataString("Hello [[name]]!", data));
			Assert.Equal("Hello Object!", StringUtil.BindDataString("Hello [[Name]]!", new Greeting()));
			Assert.Equal("no placeholder", StringUtil.BindDataString("no placeholder", data));
		}

		[Fact]
		public void WordlistFindsWordsIgnoringCaseAndRefusesDuplicates()
		{
			Wordlist words = new Wordlist(false, "Select", "From");
			Assert.True(words.Contains("FROM"));
			// With false the list ignores case: FROM is found, and select counts as a duplicate of
			// Select.
			Assert.Throws<ArgumentException>(() => words.Add("select"));
		}

		[Fact]
		public void LastUsedListsKeepTheNewestFirstAndNoMoreThanTheirMaximum()
		{
			LastUsedStringList files = new LastUsedStringList();
			files.SetLastUsedItem("File1");
			files.SetLastUsedItem("file2");
			// The empty item leaves the list unchanged. FILE1 is treated as the same entry as
			// File1 and moves to the front with its new spelling.
			files.SetLastUsedItem("");
			files.SetLastUsedItem("FILE1");
			Assert.Equal(new[] { "FILE1", "file2" }, files.ToArray());

			LastUsedList<string> list = new LastUsedList<string>();
			// With a maximum of two, adding c pushes out the oldest item, a.
			list.MaxNrOfItems = 2;
			list.SetLastUsedItem("a");
			list.SetLastUsedItem("b");
			list.SetLastUsedItem("c");
			Assert.Equal(new[] { "c", "b" }, list.ToArray());
		}

		[Fact]
		public void OrderedFlagDictionaryKeepsOrderAndFlags()
		{
			Hashtable source = new Hashtable();
			source["k"] = "v";
			// Entries copied from the Hashtable get the flag false, and keys keep insertion order.
			OrderedFlagDictionary<string, string, bool> dictionary = new OrderedFlagDictionary<string, string, bool>(source);
			dictionary.Set("k2", "v2", true);
			Assert.False(dictionary.GetFlag("k"));
			Assert.True(dictionary.GetFlag("k2"));
			Assert.Equal("v", dictionary["k"]);
			Assert.Equal(new[] { "k", "k2" }, dictionary.Keys);
		}

		private class Document : IMergeable
		{
			public int Id;
			public string Title;
			public IMergeable CompletedWith;

			public Document(int id, string title) { Id = id; Title = title; }

			public object Key { get { return Id; } }

			public void PopulateMergeMap(MergableKeyDictionary dictionary)
			{
				dictionary.Add(this, this, false);
			}

			public IMergeable MergeInto(MergableKeyDictionary dictionary, IMergeable original)
			{
				((Document)original).Title = Title;
				dictionary.Set(this, original, true);
				return original;
			}

			public void MergeCompleted(IMergeable original)
			{
				CompletedWith = original;
			}
		}

		[Fact]
		public void MergeUtilMergesACloneIntoItsOriginal()
		{
			Document original = new Document(1, "old");
			Document clone = new Document(1, "new");
			// Only the clone's MergeCompleted runs, with the original as its argument; merging a
			// clone with a different Key throws ArgumentException.
			MergeUtil.Merge(original, clone);
			Assert.Equal("new", original.Title);
			Assert.Same(original, clone.CompletedWith);
			Assert.Null(original.CompletedWith);
			Assert.Throws<ArgumentException>(() => MergeUtil.Merge(original, new Document(2, "other")));
		}

		[Fact]
		public void ArrayComparerComparesElementsByValue()
		{
			Assert.True(ArrayComparer.Compare(new object[] { 1, "a" }, new object[] { 1, "a" }));
			Assert.False(ArrayComparer.Compare(new object[] { 1, "a" }, new object[] { 1, "b" }));
			Assert.True(ArrayComparer.Compare(new ArrayList { 1, "a" }, new ArrayList { 1, "a" }));
			// An int and a long of equal value compare unequal.
			Assert.False(ArrayComparer.Compare(1, 1L));
		}

		[Fact]
		public void NullableDateTimeParsesAndFormats()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				Assert.Equal("2020/05/06", new NullableDateTime("2020-05-06").ToString("yyyy/MM/dd"));
				NullableDateTime empty = new NullableDateTime("not a date");
				// Unparsable text gives a null value whose ToString is empty, not an exception.
				Assert.True(empty.IsNull);
				Assert.Equal("", empty.ToString());
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void RandomUtilMakesTestDataOfEachType()
		{
			Assert.IsType<int>(RandomUtil.GetRandomObject(typeof(int)));
			Assert.IsType<string>(RandomUtil.GetRandomObject(typeof(string)));
			Assert.IsType<DateTime>(RandomUtil.GetRandomObject(typeof(DateTime)));
			Assert.IsType<DayOfWeek>(RandomUtil.GetRandomObject(typeof(DayOfWeek)));
			// Array types are filled with DefaultArrayLength random elements.
			Assert.Equal(RandomUtil.DefaultArrayLength, ((int[])RandomUtil.GetRandomObject(typeof(int[]))).Length);
			Assert.Matches("^[xy]*$", RandomUtil.GetRandomString(4, "xy"));
		}

		[Fact]
		public void RandomValuesCoverTheirRangeAndSkipInvalidValues()
		{
			// 5000 characters make it near certain that both ends of the set, 0 and z, appear.
			string all = RandomUtil.GetRandomLetterAndDigitString(5000);
			Assert.Contains("0", all);
			Assert.Contains("z", all);
			Assert.Matches("^[0-9A-Za-z]+$", all);
			for (int i = 0; i < 500; i++)
				Assert.NotEqual("a", RandomUtil.GetRandomLetterAndDigitString(1, "a", "b", "c", "d", "e", "f", "g", "h"));
			bool full = false;
			for (int i = 0; i < 5000 && !full; i++)
			{
				System.Drawing.Color color = RandomUtil.GetRandomColor();
				// The loop stops at the first color with a channel at 255, showing the top value
				// is reachable.
				full = color.R == 255 || color.G == 255 || color.B == 255;
			}
			Assert.True(full);
		}

		[Fact]
		public void MathEvaluatorEvaluatesArithmeticAndComparisons()
		{
			Assert.Equal(11, MathEvaluator.EvaluateEquation("2 + 3 * (4 - 1)"));
			// A number directly before a bracket multiplies, so 2(3+4) gives 14.
			Assert.Equal(14, MathEvaluator.EvaluateEquation("2(3+4)"));
			Assert.Equal(-2, MathEvaluator.EvaluateEquation("-5+3"));
			Assert.Equal(-6, MathEvaluator.EvaluateEquation("(1-4)*2"));
			// Comparisons give 1 for true and 0 for false.
			Assert.Equal(1, MathEvaluator.EvaluateEquation("1<2"));
			Assert.Equal(0, MathEvaluator.EvaluateEquation("2==3"));
			// An unmatched closing bracket throws ApplicationException.
			Assert.Throws<ApplicationException>(() => MathEvaluator.EvaluateEquation("1+2)"));
			// 12 and 18 share 6 as their greatest common divisor.
			Assert.Equal(6, MathUtil.GreatestCommonDenominator(12, 18));
		}
	}
}
