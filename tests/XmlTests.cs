/*
 * xUnit tests that pin down the behaviour of the XML helpers: typed attribute access, sorting node
 * indexes, creating elements along a path, cloning and merging trees, XmlSerializer round trips,
 * the serializer reference cache, property discovery, date comparison, and enum-keyed
 * configuration lookups. Two private helpers are shared: Load parses literal markup, and RoundTrip
 * serializes a value and reads it back. Each test builds its own documents and collections. Only
 * the DateComparer test changes shared thread state, and it restores that state in a finally
 * block.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using Beldavia.Configuration;
using Beldavia.Xml;
using Beldavia.Xml.Serialization;
using Xunit;

namespace Beldavia.Tests
{
	public class XmlTests
	{
		/// <summary>
		/// LoadXml throws on malformed markup, so a typo in a test's literal fails the test before
		/// any assertion runs.
		/// </summary>
		private static XmlDocument Load(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}

		[Fact]
		public void ReadsAndWritesTypedAttributes()
		{
			// The value ' TRUE ' has surrounding spaces and upper case, and the boolean read is
			// expected to accept it.
			XmlDocument doc = Load("<n v=' TRUE ' i='12' d='2020-01-02'/>");
			XmlNode node = doc.DocumentElement;
			Assert.True(XmlUtil.GetAttributeValueAsBool(node, "v"));
			Assert.Equal(12, XmlUtil.GetAttributeValueAsInt(node, "i", 7));
			// The attribute "zz" is absent, so the supplied default 7 comes back.
			Assert.Equal(7, XmlUtil.GetAttributeValueAsInt(node, "zz", 7));
			Assert.Equal(new DateTime(2020, 1, 2), XmlUtil.GetAttributeValueAsDateTime(node, "d", DateTime.MinValue));
			// A second SetAttribute on the same name replaces the value instead of adding a
			// duplicate, so "2" is read back.
			XmlUtil.SetAttribute(node, "s", "1");
			XmlUtil.SetAttribute(node, "s", "2");
			Assert.Equal("2", XmlUtil.GetAttributeValue(node, "s"));
			XmlUtil.RemoveAttribute(node, "s");
			Assert.False(XmlUtil.AttributeExists(node, "s"));

			XmlNode other = Load("<o i='99' x='new'/>").DocumentElement;
			// With false, the existing i stays 12 while the missing x is added; the later call
			// with true overwrites i to 99.
			XmlUtil.AddXmlAttributes(node, other.Attributes, false);
			Assert.Equal("12", XmlUtil.GetAttributeValue(node, "i"));
			Assert.Equal("new", XmlUtil.GetAttributeValue(node, "x"));
			XmlUtil.AddXmlAttributes(node, other.Attributes, true);
			Assert.Equal("99", XmlUtil.GetAttributeValue(node, "i"));
		}

		[Fact]
		public void SortsNodeIndexes()
		{
			// The nodes sit in the order p=3,1,2. Ascending by p picks index 1 (p=1), then 2
			// (p=2), then 0 (p=3), giving 1,2,0; descending gives 0,2,1. The s and d values follow
			// the same order, so the string and date sorts match the int one.
			XmlNodeList nodes = Load("<r><n p='3' s='c' d='2020-03-01'/><n p='1' s='a' d='2020-01-01'/><n p='2' s='b' d='2020-02-01'/></r>").DocumentElement.ChildNodes;
			Assert.Equal(new object[] { 1, 2, 0 }, XmlUtil.GetSortedXMLNodeIndexes(nodes, "int", "p", "ascending").ToArray());
			Assert.Equal(new object[] { 0, 2, 1 }, XmlUtil.GetSortedXMLNodeIndexes(nodes, "int", "p", "descending").ToArray());
			Assert.Equal(new object[] { 1, 2, 0 }, XmlUtil.GetSortedXMLNodeIndexes(nodes, "string", "s", "ascending").ToArray());
			Assert.Equal(new object[] { 1, 2, 0 }, XmlUtil.GetSortedXMLNodeIndexes(nodes, "date", "d", "ascending").ToArray());
		}

		[Fact]
		public void CreatesElementsAlongAPath()
		{
			XmlDocument doc = new XmlDocument();
			// The predicate is expected to become attributes on b, and the quoted '1' and the
			// unquoted 2 end up as the same kind of attribute text.
			XmlNode c = XmlUtil.CreateElement(doc, "a/b[@x='1' and @y=2]/c");
			Assert.Equal("c", c.Name);
			Assert.Equal("<a><b x=\"1\" y=\"2\"><c /></b></a>", doc.OuterXml);
			// The path has no predicate, yet the existing a/b is reused and d is appended beside
			// c.
			XmlUtil.CreateElement(doc, "a/b/d");
			Assert.Equal("<a><b x=\"1\" y=\"2\"><c /><d /></b></a>", doc.OuterXml);

			// Even with no namespace declared, the element keeps its prefixed name mp:Title.
			Assert.Equal("mp:Title", XmlUtil.CreateElement(new XmlDocument(), "mp:PropertySet/mp:Title").Name);
			XmlDocument prefixed = Load("<mp:PropertySet xmlns:mp='urn:mp'/>");
			XmlNode title = XmlUtil.CreateElement(prefixed, "mp:PropertySet/mp:Title");
			Assert.Equal("<mp:PropertySet xmlns:mp=\"urn:mp\"><mp:Title /></mp:PropertySet>", prefixed.OuterXml);
			// Assert.Same shows that an element already present at the path is returned as is, not
			// duplicated.
			Assert.Same(title, XmlUtil.CreateElement(prefixed, "mp:PropertySet/mp:Title"));
		}

		[Fact]
		public void ClonesNodesIntoAnotherDocument()
		{
			XmlDocument source = Load("<item skip='1' keep='2'>hello<![CDATA[cd]]><!--c--><sub>t</sub></item>");
			XmlDocument target = Load("<root/>");
			// The attribute listed for exclusion (skip) is dropped, while text, CDATA, comment and
			// child element are all copied and appended last under root.
			XmlUtil.CloneNode(target.DocumentElement, source.DocumentElement, true, new[] { "skip" }, ElementInsertPosition.Last);
			Assert.Equal("<root><item keep=\"2\">hello<![CDATA[cd]]><!--c--><sub>t</sub></item></root>", target.OuterXml);
		}

		[Fact]
		public void MergesXmlTrees()
		{
			XmlDocument dest = Load("<r><item id='1' color='red'/><item id='2'/></r>");
			// Control attributes steer the merge. Item 1 takes its listed value attribute, so
			// color becomes blue. Item 3 is new and goes first. Item 2 is left alone, and none of
			// the underscore attributes appear in the output.
			XmlDocument src = Load("<r><item id='1' color='blue' _valueAttributes='color'/><item id='3' _elementInsertPosition='first'/></r>");
			XmlUtil.MergeXml(dest.DocumentElement, src.DocumentElement);
			Assert.Equal("<r><item id=\"3\" /><item id=\"1\" color=\"blue\" /><item id=\"2\" /></r>", dest.OuterXml);

			XmlDocument prefixed = Load("<r xmlns:p='urn:p'><p:item id='1' color='red'/></r>");
			XmlUtil.MergeXml(prefixed.DocumentElement, Load("<r xmlns:p='urn:p'><p:item id='1' color='blue' _valueAttributes='color'/><p:item id='2'/></r>").DocumentElement);
			// XPath needs the prefix p bound through a namespace manager before it can address the
			// merged prefixed elements.
			XmlNamespaceManager ns = new XmlNamespaceManager(prefixed.NameTable);
			ns.AddNamespace("p", "urn:p");
			Assert.Equal("blue", prefixed.SelectSingleNode("/r/p:item[@id='1']/@color", ns).Value);
			Assert.NotNull(prefixed.SelectSingleNode("/r/p:item[@id='2']", ns));

			XmlDocument kept = Load("<r><item id='1' color='red'/></r>");
			// _doNotOverwriteAttribute wins over _valueAttributes here, so the existing red
			// survives.
			XmlUtil.MergeXml(kept.DocumentElement, Load("<r><item id='1' color='blue' _valueAttributes='color' _doNotOverwriteAttribute='color'/></r>").DocumentElement);
			Assert.Equal("<r><item id=\"1\" color=\"red\" /></r>", kept.OuterXml);
		}

		/// <summary>
		/// Serialize and Deserialize go through the same serializer and the same string, so what is
		/// checked is exactly what XmlSerializer wrote.
		/// </summary>
		private static T RoundTrip<T>(T value)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			StringWriter writer = new StringWriter();
			serializer.Serialize(writer, value);
			return (T)serializer.Deserialize(new StringReader(writer.ToString()));
		}

		[Fact]
		public void SerializableDictionaryRoundTripsAndFollowsItsCaseRule()
		{
			// With the default constructor, lookups ignore case after the round trip: KEY1 finds
			// the entry stored as key1.
			XMLSerializableDictionary dictionary = new XMLSerializableDictionary();
			dictionary["key1"] = "a";
			dictionary["key2"] = "b";
			XMLSerializableDictionary copy = RoundTrip(dictionary);
			Assert.Equal("a", copy["KEY1"]);
			Assert.Equal("b", copy["key2"]);
			Assert.Equal(2, copy.Count);

			// With false, keys are case-sensitive, so Key and key are separate entries, and the
			// missing KEY yields null rather than throwing.
			XMLSerializableDictionary exact = new XMLSerializableDictionary(false);
			exact["Key"] = "1";
			exact["key"] = "2";
			Assert.Equal("1", exact["Key"]);
			Assert.Equal("2", exact["key"]);
			Assert.Null(exact["KEY"]);
		}

		public class Thing
		{
			public string Name;
			/// <summary>
			/// Equality by Name lets Assert.Equal compare deserialized copies; the constant hash
			/// keeps equal instances hashing alike.
			/// </summary>
			public override bool Equals(object obj) { return obj is Thing && ((Thing)obj).Name == Name; }
			public override int GetHashCode() { return 0; }
		}

		[Fact]
		public void XmlObjectsCarryItemsOfAnyType()
		{
			// The parameterless XmlObject carries null, and its entry in the type array is
			// expected to be null too.
			XmlObject[] items = { new XmlObject(new Thing { Name = "t" }), new XmlObject("s"), new XmlObject(5), new XmlObject() };
			XmlObject[] copy = RoundTrip(items);
			Assert.Equal(new object[] { new Thing { Name = "t" }, "s", 5, null }, XmlObject.ToObjectArray(copy));
			Assert.Equal(new[] { typeof(Thing), typeof(string), typeof(int), null }, XmlObject.GetTypeArray(copy));
			Assert.Equal("t", copy[0].GetItem<Thing>().Name);
			// Asking the string-carrying item for a Thing is expected to throw XmlException.
			Assert.Throws<XmlException>(() => copy[1].GetItem<Thing>());
		}

		[Fact]
		public void SerializerCacheGivesReferenceIds()
		{
			// In the cache built with true, EnsureInCache returns false and id 1 for a new object,
			// true and the same id for a repeat, and 2 for the next new one. GetObject is refused
			// with an exact message.
			XmlSerializerCache cache = new XmlSerializerCache(1, true);
			int id;
			Assert.False(cache.EnsureInCache("a", out id));
			Assert.Equal(1, id);
			Assert.True(cache.EnsureInCache("a", out id));
			Assert.Equal(1, id);
			cache.EnsureInCache("b", out id);
			Assert.Equal(2, id);
			ApplicationException wrongMode = Assert.Throws<ApplicationException>(() => cache.GetObject(1));
			Assert.Equal("This cache is only intended for deserialziation", wrongMode.Message);

			// In the cache built with false, Add gives the first item id 1 and GetObject returns
			// that same instance, while GetId is refused.
			XmlSerializerCache reading = new XmlSerializerCache(1, false);
			object item = new object();
			reading.Add(item);
			Assert.Same(item, reading.GetObject(1));
			wrongMode = Assert.Throws<ApplicationException>(() => reading.GetId(item));
			Assert.Equal("This cache is only intended for serialization", wrongMode.Message);
		}

		public class WithProperties
		{
			public string Kept { get; set; }
			/// <summary>
			/// ParseType is expected to leave out this [XmlIgnore] property and the getter-only
			/// ReadOnly below.
			/// </summary>
			[XmlIgnore]
			public string Ignored { get; set; }
			public string ReadOnly { get { return ""; } }
		}

		[Fact]
		public void SerializablePropertiesLeaveOutIgnoredAndReadOnlyOnes()
		{
			Assert.Equal(new[] { "Value" }, XmlSerializerPropertyInfo.ParseType(typeof(NullableDateTime)).Keys);
			Assert.Equal(new[] { "Kept" }, XmlSerializerPropertyInfo.ParseType(typeof(WithProperties)).Keys);
		}

		[Fact]
		public void DateComparerComparesDatesInAnyForm()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// Switching to the invariant culture keeps date parsing independent of the machine.
			// The finally block puts the thread's culture back even when the assertion fails.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				// A string is compared with a DateTime; 2 January is later than 1 January, so the
				// result is 1.
				Assert.Equal(1, new DateComparer().Compare("2020-01-02", new DateTime(2020, 1, 1)));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		/// <summary>
		/// DefaultValue supplies a fallback value, and AlternateConfigurationName gives the key to
		/// look up in place of the member name.
		/// </summary>
		public enum Setting
		{
			[DefaultValue("1")]
			Timeout,
			[AlternateConfigurationName("Alt")]
			Source,
			[DefaultValue("5")]
			Retries,
			Level
		}

		/// <summary>
		/// This empty subclass exercises the parameterless construction path, which is expected to
		/// yield the same values as the collection-built instance.
		/// </summary>
		private class TestsConfig : AssemblyConfigUtil
		{
		}

		[Fact]
		public void AssemblyConfigUtilReadsEnumKeyedSettings()
		{
			NameValueCollection values = new NameValueCollection();
			values["Timeout"] = "30";
			values["Alt"] = "FromSection";
			AssemblyConfigUtil fromCollection = new AssemblyConfigUtil(values);
			Assert.Equal("30", fromCollection[Setting.Timeout]);
			Assert.Equal("FromSection", fromCollection[Setting.Source]);
			// Retries has no entry in the collection, so its DefaultValue of "5" is returned.
			Assert.Equal("5", fromCollection[Setting.Retries]);

			TestsConfig fromFile = new TestsConfig();
			Assert.Equal("30", fromFile[Setting.Timeout]);
			Assert.Equal("FromSection", fromFile[Setting.Source]);
			Assert.Equal("5", fromFile[Setting.Retries]);
			// Level has no attribute, and the static lookup is expected to return "high".
			Assert.Equal("high", AssemblyConfigUtil.GetConfiguration(Setting.Level));
		}

		[Fact]
		public void ConfigurationSectionReaderReadsTypedSettings()
		{
			NameValueCollection values = new NameValueCollection();
			values["flag"] = "TRUE";
			values["n"] = "42";
			ConfigurationSectionReader reader = new ConfigurationSectionReader(values);
			Assert.True(reader.GetBool("flag"));
			Assert.Equal(42, reader.GetInt("n"));
			// The key zz is absent, so GetInt falls back to the supplied 9.
			Assert.Equal(9, reader.GetInt("zz", 9));
			Assert.Equal("def", reader.GetString("nope", "def"));
		}
	}
}
