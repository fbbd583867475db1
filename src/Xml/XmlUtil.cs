/*
 * Reads, converts, sets and removes attributes on XmlNode objects, sorts node lists by an
 * attribute, builds element paths from a simple XPath-like string and merges one XML tree into
 * another. The typed getters all go through GetAttibute and GetAttributeValue, so a missing
 * attribute becomes an empty string or a caller default before any parsing. MergeXml drives the
 * merge: it walks the source's element children, finds same-named destination children with
 * SelectMatchingNodes, filters them with IsMatch and recurses. MergeNodeHelper reads the marker
 * attributes that steer each node, and CloneNode inserts whatever has no match. All state lives in
 * the documents passed in; nothing is kept between calls.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text.RegularExpressions;

namespace Beldavia.Xml
{
	/// <summary>
	/// Utility function for Document Object Model.
	/// </summary>
	public class XmlUtil
	{
		#region members
		/// <summary>
		/// Lower-case spellings returned by BooleanToString.
		/// </summary>
		public const string TRUE = "true";
		public const string FALSE = "false";
		#endregion

		#region nested class

		/// <summary>
		/// Element useful for sorting XML NodeLists according to an attribute specified by the user
		/// </summary>
		private class SortElement : IComparable
		{
			/// <summary>
			/// Position of the node in the original XmlNodeList; GetSortedXMLNodeIndexes returns
			/// these positions in sorted order.
			/// </summary>
			private int _listIndex;
			public int ListIndex { get { return _listIndex; } }

			/// <summary>
			/// Parsed sort key: a DateTime, string or int depending on the sort type, with every
			/// key in one list sharing one type.
			/// </summary>
			private object _sortObj;
			public object SortObj { get { return _sortObj; } }


			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="listIndex"></param>
			/// <param name="sortObj"></param>
			public SortElement(int listIndex, object sortObj)
			{
				_listIndex = listIndex;
				_sortObj = sortObj;
			}

			/// <summary>
			/// ArrayList.Sort calls this non-generic overload; an argument that is not a
			/// SortElement compares as equal.
			/// </summary>
			public int CompareTo(object compareToObj)
			{
				SortElement compareTo = compareToObj as SortElement;
				if (compareTo != null)
					return CompareTo(compareTo);
				else
					return 0;
			}

			public int CompareTo(SortElement element)
			{
				// Keys of different runtime types, or of a type other than DateTime, string or
				// int, compare as 0 (equal); one sortType builds every key in
				// GetSortedXMLNodeIndexes, so types are never mixed there. String keys use the
				// culture-sensitive string.Compare.
				if (element.SortObj is DateTime && _sortObj is DateTime)
					return DateTime.Compare((DateTime)_sortObj, (DateTime)element.SortObj);
				else if (element.SortObj is string && _sortObj is string)
					return string.Compare((string)_sortObj, (string)element.SortObj);
				else if (element.SortObj is int && _sortObj is int)
					return ((int)_sortObj).CompareTo((int)element.SortObj);
				else
					return 0;

			}
		}

		#endregion



		#region attribute methods

		/// <summary>
		/// A null result from GetNamedItem means absent; an attribute that is present with an empty
		/// value still counts as existing.
		/// </summary>
		public static bool AttributeExists(XmlNode node, string name)
		{
			XmlNode attribute = node.Attributes.GetNamedItem(name);
			if (attribute != null)
				return true;
			return false;
		}

		/// <summary>
		/// Gets the specified attribute.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="name">The name of the attribute.</param>
		/// <returns>the attribute node with the specified name.</returns>
		public static XmlNode GetAttibute(XmlNode node, string name)
		{
			// A null node gives null, so GetAttributeValue falls back to its default instead of
			// throwing.
			if (node == null)
				return null;

			return node.Attributes.GetNamedItem(name);
		}

		/// <summary>
		/// Gets the specified attribute value.
		/// </summary>
		/// <param name="node">The node that holds the attribute.</param>
		/// <param name="name">The name of the attribute.</param>
		/// <returns>The value of the attribute or an empty string if the attribute does not exist.</returns>
		public static string GetAttributeValue(XmlNode node, string name)
		{
			// A missing attribute and an empty-valued attribute both give the empty string here,
			// so callers cannot tell them apart.
			return GetAttributeValue(node, name, "");
		}

		/// <summary>
		/// Gets the specified attribute value.
		/// </summary>
		/// <param name="node">The node that holds the attribute.</param>
		/// <param name="name">The name of the attribute.</param>
		/// <param name="defaultValue">Value to get if the attribute does not exist.</param>
		/// <returns>The value of the attribute or defaultValue if the attribute does not exist.</returns>
		public static string GetAttributeValue(XmlNode node, string name, string defaultValue)
		{
			XmlNode attr = GetAttibute(node, name);
			if (attr == null)
				return defaultValue;
			return attr.Value;
		}

		/// <summary>
		/// Gets the attribute value as an int.
		/// </summary>
		/// <param name="node">The node that holds the attribute.</param>
		/// <param name="name">The name of the attribute.</param>
		/// <returns>An integer.</returns>
		/// <exception cref="FormatException">
		/// Thrown if the attribute value is not parsable.
		/// </exception>
		public static int GetAttributeValueAsInt(XmlNode node, string name)
		{
			// A missing attribute gives the empty string, which int.Parse rejects with
			// FormatException; values outside the int range throw OverflowException.
			return int.Parse(GetAttributeValue(node, name));
		}

		/// <summary>
		/// Gets the attribute value as an int.
		/// </summary>
		/// <param name="node">The node that holds the attribute.</param>
		/// <param name="name">The name of the attribute.</param>
		/// <param name="defaultValue">Value to use if the attribute value is not parsable.</param>
		/// <returns>The attribute value as an int or the default value.</returns>
		public static int GetAttributeValueAsInt(XmlNode node, string name, int defaultValue)
		{
			string val = GetAttributeValue(node, name);
			// A missing or empty attribute yields defaultValue before any parsing; e.g. the value
			// "12x" fails int.Parse, the exception is swallowed and defaultValue is returned.
			if (val == null || val.Length == 0)
				return defaultValue;
			try
			{
				return int.Parse(val);
			}
			catch{}
			return defaultValue;
		}

		/// <summary>
		/// Gets the attribute value as a DateTime.
		/// </summary>
		/// <param name="node">The node that holds the attribute.</param>
		/// <param name="name">The name of the attribute.</param>
		/// <returns>A System.DateTime object.</returns>
		/// <exception cref="FormatException">
		/// Thrown if the attribute value is not parsable.
		/// </exception>
		public static DateTime GetAttributeValueAsDateTime(XmlNode node, string name)
		{
			// Parses with the current culture's date formats; a missing attribute gives the empty
			// string and a FormatException.
			return DateTime.Parse(GetAttributeValue(node, name));
		}

		/// <summary>
		/// Gets the attribute value as a DateTime.
		/// </summary>
		/// <param name="node">The node that holds the attribute.</param>
		/// <param name="name">The name of the attribute.</param>
		/// <param name="defaultValue">Value to use if the attribute value is not parsable.</param>
		/// <returns>The attribute value as a DateTime or the default value.</returns>
		public static DateTime GetAttributeValueAsDateTime(XmlNode node, string name, DateTime defaultValue)
		{
			// Any parse failure, including a missing attribute, yields defaultValue.
			try
			{
				return DateTime.Parse(GetAttributeValue(node, name));
			}
			catch { }

			return defaultValue;
		}

		/// <summary>
		/// Gets an attribute value as a boolean. Look for the Boolean string
		/// representations "true", "1", "false", "0", etc. but does not
		/// case-sensitive.
		/// </summary>
		/// <param name="node">The node that holds the attribute.</param>
		/// <param name="name">The name of the attribute.</param>
		/// <returns>The value of the boolean attribute if the string can be parsed as an boolean value.</returns>
		/// <exception cref="FormatException">
		/// Thrown if the attribute value is not parsable.
		/// </exception>
		public static bool GetAttributeValueAsBool(XmlNode node, string name)
		{
			// bool.Parse ignores letter case and surrounding whitespace; a missing attribute gives
			// the empty string and a FormatException.
			return bool.Parse(GetAttributeValue(node, name));
		}

		/// <summary>
		/// Sets the specified attribute in the specified node.
		/// </summary>
		/// <param name="node">The node to get the attribute.</param>
		/// <param name="attrName">The name of the attribute.</param>
		/// <param name="attrValue">The value of the attribute.</param>
		public static void SetAttribute(XmlNode node, string attrName, string attrValue)
		{
			// A fresh attribute is created in the node's owner document, and SetNamedItem replaces
			// any existing attribute of the same name, so two calls leave one attribute holding
			// the later value.
			XmlAttribute attribute = node.OwnerDocument.CreateAttribute(attrName);
			attribute.Value = attrValue;
			node.Attributes.SetNamedItem(attribute);
		}

		/// <summary>
		/// Removes an attribute from the specified XML node. Does nothing if the
		/// attribute doesn't exist in the node.
		/// </summary>
		/// <param name="node">The XML node</param>
		/// <param name="name">The name of the attribute to remove.</param>
		public static void RemoveAttribute(XmlNode node, string name)
		{
			// RemoveNamedItem returns null rather than throwing when the name is absent.
			node.Attributes.RemoveNamedItem(name);
		}
		#endregion


		/// <summary>
		/// Returns an ArrayList containing a list of our listIndexes sorted according to the matching
		/// elements current attribute values and sortType/sortOrder specified by the user - (ie maybe the
		/// user wants to sort in decending order by priority while the document has its priority
		/// sorted in ascending order by default)
		/// </summary>
		/// <param name="nodeList"></param>
		/// <param name="sortType"></param>
		/// <param name="sortBy"></param>
		/// <param name="sortOrder"></param>
		/// <returns></returns>
		public static ArrayList GetSortedXMLNodeIndexes(XmlNodeList nodeList, string sortType, string sortBy, string sortOrder)
		{

			//Can sort by date, string or int
			ArrayList sortList = new ArrayList();
			// One SortElement per node records its original index and a key parsed by sortType.
			// "date" turns missing or bad values into DateTime.Now, "string" turns a missing value
			// into an empty string, and any other sortType is read as int, with missing or bad
			// values becoming 0.
			for(int i = 0; i < nodeList.Count; i++)
			{
				if(sortType == "date")
					sortList.Add(new SortElement(i, GetAttributeValueAsDateTime(nodeList[i], sortBy, DateTime.Now)));
				else if(sortType == "string")
					sortList.Add(new SortElement(i, GetAttributeValue(nodeList[i], sortBy, "")));
				else
					sortList.Add(new SortElement(i, GetAttributeValueAsInt(nodeList[i], sortBy, 0)));
			}

			// Any sortOrder other than exactly "ascending" gives descending order, produced by
			// sorting ascending and then reversing. ArrayList.Sort is not stable, so nodes with
			// equal keys may come out in any order.
			if(sortOrder == "ascending")
				sortList.Sort();
			else
			{
				sortList.Sort();
				sortList.Reverse();
			}

			//build the list of sorted indexes
			ArrayList sortedIndexes = new ArrayList(sortList.Count);
			// Example: int keys 3, 1, 2 at indexes 0, 1, 2 give indexes 1, 2, 0 ascending and 0,
			// 2, 1 descending.
			for(int i = 0; i < sortList.Count; i++)
			{
				int index = ((SortElement)sortList[i]).ListIndex;

				//add in the sorted order
				sortedIndexes.Add(index);
			}
			return sortedIndexes;
		}


		#region create element methods
		/// <summary>
		///	<p>Creates the specified element path. The path can end with an attribute} if specified.</p>
		/// <p>The operator supports the xpath operator.</p>
		/// <p>Example:</p>
		/// <code>
		/// CreateElement(doc, "mp:PropertySet/mp:Title");
		/// </code>
		/// <p>This will create a structure like:</p>
		/// <code>
		/// <mp:PropertySet>
		///		<mp:Title></mp:Title>
		/// </mp:PropertySet>
		/// </code>
		/// </summary>
		/// <param name="doc">The document to create the element path to.</param>
		/// <param name="elementPath">The path to create. Can contain conditions and attributes like: 'myElement[@attrName1='attrValue1'][@attrName2='attrValue2']'.</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown when the elementPath is null.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// Thrown if an unsupported structure is found in elementPath.
		/// </exception>
		public static XmlNode CreateElement(XmlDocument doc, string elementPath)
		{
			if (elementPath == null)
				throw new ArgumentNullException("elementPath");

			// Each step between slashes is handled on its own; empty segments from a leading,
			// trailing or doubled slash are skipped, so an empty path returns doc itself.
			string[] nodeNames = elementPath.Split('/');

			XmlNode parent = doc;
			for(int i = 0; i < nodeNames.Length; i++)
			{
				if(nodeNames[i].Length > 0)
				{
					// A prefix in the step's name is bound to the namespace it stands for at parent
					// (at the document element for the first step), so "mp:Title" can be looked up.
					XmlNamespaceManager namespaces = new XmlNamespaceManager(doc.NameTable);
					string prefix = Regex.Match(nodeNames[i], @"^([^@\[:]+):").Groups[1].Value;
					string namespaceURI = "";
					if (prefix.Length > 0)
					{
						namespaceURI = (parent == doc && doc.DocumentElement != null ? doc.DocumentElement : parent).GetNamespaceOfPrefix(prefix);
						namespaces.AddNamespace(prefix, namespaceURI);
					}

					// An existing node that matches the step, conditions included, is reused, so
					// only the missing tail of the path is created.
					XmlNode node = parent.SelectSingleNode(nodeNames[i], namespaces);
					if(node == null)
					{
						// An '@name' step adds an empty attribute to the current node and makes
						// that attribute the current node, so such a step belongs at the end of
						// the path.
						if (nodeNames[i].StartsWith("@"))
						{
							// Attribute.
							XmlAttribute attr = doc.CreateAttribute(nodeNames[i].Substring(1));
							parent.Attributes.Append(attr);
							node = attr;
						}
						else
						{
							// This pattern can match an empty string, so it always succeeds;
							// Groups[0] is the text before the first '[', used as the element
							// name.
							Match match = Regex.Match(nodeNames[i], @"([^\[]*)");
							if (match.Success)
							{
								string elementName = match.Groups[0].Value;

								// Create an element named the same string as the first capture group.
								node = doc.CreateElement(elementName, namespaceURI);

								// Add the node to the parent.
								parent.AppendChild(node);

								// Find conditions.
								match = Regex.Match(nodeNames[i], @"\[(.*)\]");
								// The match runs greedily from the first '[' to the last ']',
								// brackets included; e.g. "b[@x='1'][@y=2]" gives
								// "[@x='1'][@y=2]", and the pattern below still finds both tests.
								if (match.Success)
								{
									// The text inside []
									string conditions = match.Groups[0].Value;

									// Find attribute names, conditions and values.
									string pattern = @"((?:not)?)\s?@([^\s=]+)\s?=\s?((?:\'[^\']*\')|(?:""[^""]*"")|(?:[^\s\]]*))\s*([^\s\]]+)?";

									// Groups: 1 is an optional leading 'not', 2 the attribute name
									// after '@', 3 a single-quoted, double-quoted or bare value,
									// and 4 an optional following word. Example: "[@x='1' and
									// @y=2]" first yields x, '1', and; then y, 2 and an empty
									// word.
									match = Regex.Match(conditions, pattern, RegexOptions.IgnoreCase);
							
									while (match.Success)
									{
										// A test prefixed with 'not' is parsed and its following
										// word checked, but it sets no attribute.
										string neg = match.Groups[1].Value;
										string attrName = match.Groups[2].Value;
										string value = match.Groups[3].Value;
										// Strips one pair of matching quotes, so 'abc' becomes abc
										// while a bare value stays as written.
										if (Regex.IsMatch(value, @"^(['""]).*\1$"))
											value = value.Substring(1, value.Length - 2);
										string nextCondition = match.Groups[4].Value;

										// Only 'and', 'or' or nothing may follow a test, in any
										// letter case; 'or' acts like 'and' because every positive
										// test becomes an attribute. Any other word detaches the
										// new element and throws.
										switch (nextCondition.ToLower().Trim())
										{
											case "and":
											case "or":
											case "":
												break;

											default:
												parent.RemoveChild(node);
												throw new ArgumentException("The elementpath doesn't support condition " + nextCondition + " in \"" + conditions + "\"", "elementPath");
										}

										// Update or add attribute to the node.
										if (neg.Length == 0)
											SetAttribute(node, attrName, value);

										match = match.NextMatch();
									}
								}
							}
						}
					}
					// The found or created node becomes the parent for the next step; after the
					// loop it is the returned node.
					parent = node;
				}
			}
			return parent;
		}
		#endregion

		#region Xml node manipulation

		/// <summary>
		/// A document passed as parent has no OwnerDocument, hence the cast; the new element is
		/// appended as the last child and returned.
		/// </summary>
		public static XmlNode AddChildNode(XmlNode parent, string name)
		{
			// Get owner document.
			XmlDocument doc = parent as XmlDocument;
			if (doc == null)
				doc = parent.OwnerDocument;

			// Create the child node.
			XmlNode child = doc.CreateElement(name);

			return parent.AppendChild(child);			
		}

		/// <summary>
		/// Clones (deep copy) a XmlNode to a parent node.
		/// </summary>
		/// <param name="parentNode">The node you want to append the cloned node to.</param>
		/// <param name="node">The node to copy.</param>
		/// <param name="deepCopy">If deepCopy is true, then all decendents i.e. their decendents and so on is also copied.</param>
		/// <returns>The cloned node.</returns>
		public static XmlNode CloneNode(XmlNode parentNode, XmlNode node, bool deepCopy)
		{
			// Delegates with no ignored attributes and insertion at the end of parentNode's
			// children.
			return CloneNode(parentNode, node, deepCopy, null, ElementInsertPosition.Last);
		}


		/// <summary>
		/// Clones a XmlNode to a parent node. The Node parameter can either be an element, text, attribute or declaration
		/// </summary>
		/// <param name="parentNode"></param>
		/// <param name="node"></param>
		/// <param name="deepCopy"></param>
		/// <param name="ignoreAttributeNames"></param>
		/// <param name="insertPosition">When adding an element to an existing parent, use this parameter to determine the position.</param>
		/// <returns></returns>
		public static XmlNode CloneNode(XmlNode parentNode, XmlNode node, bool deepCopy, 
			string[] ignoreAttributeNames, ElementInsertPosition insertPosition)
		{
			System.Xml.XmlNode element;

			// XML declarations are never cloned: null is returned and nothing is inserted.
			if(node.NodeType == XmlNodeType.XmlDeclaration)
				return null;

			// Get owner document.
			XmlDocument doc = parentNode as XmlDocument;
			// When parentNode is the document itself its OwnerDocument is null, so the document is
			// used directly.
			if (doc == null)
				doc = parentNode.OwnerDocument;

			// The new node is created in the destination document, so nodes from another document
			// can be copied. It is inserted before its attributes and children are added.
			element = doc.CreateNode(node.NodeType, node.LocalName, node.NamespaceURI);
			if (node.Value != null)
				element.Value = node.Value;
			
			// First falls back to appending when parentNode has no children; descendants are
			// always appended Last, so their order is kept.
			if (insertPosition == ElementInsertPosition.First && parentNode.FirstChild != null)
				parentNode.InsertBefore(element, parentNode.FirstChild);
			else
				parentNode.AppendChild(element);

			// For elements, attributes are copied with overwrite on, minus ignoreAttributeNames.
			// With deepCopy the children are cloned recursively with the same ignore list, so
			// MergeXml's marker attributes are dropped at every level.
			if (node.NodeType == XmlNodeType.Element)
			{
				// Append the attributes from the existing node (the one we're copying)
				if (node.Attributes != null)
					AddXmlAttributes(element, node.Attributes, true, ignoreAttributeNames);
 
				//if deepCopy is true, then we also want to copy the object that we are cloning's children so that we now have a deep copy
				if(deepCopy)
				{
					//loop through the cloned node's existing children and call copy { clone them } them recursively too
					for(int i = 0; i < node.ChildNodes.Count; i++)
						CloneNode(element, node.ChildNodes[i], deepCopy, ignoreAttributeNames, ElementInsertPosition.Last);
				}
			}
			return element;
		}

		#endregion



		#region merging xml

		/// <summary>
		/// Gets a node given a parent node and a target node. The parent node is usually a child of the target node.
		/// The target is the node that will be copied or merged into the parent node. The ignoreAttributeNames are
		/// any of the node's attribute names that shouldn't be included in the search to match nodes by attribute names.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public static XmlNode GetXmlNode(XmlNode parent, XmlNode target)
		{
			return GetXmlNode(parent, target, null);
		}

		/// <summary>
		/// Gets a node given a parent node and a target node. The parent node is usually a child of the target node.
		/// The target is the node that will be copied or merged into the parent node. The ignoreAttributeNames are
		/// any of the node's attribute names that shouldn't be included in the search to match nodes by attribute names.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="target"></param>
		/// <param name="ignoreAttributeNames"></param>
		/// <returns></returns>
		public static XmlNode GetXmlNode(XmlNode parent, XmlNode target, string[] ignoreAttributeNames)
		{
			// Candidates are the same-named children of parent; the first whose attributes satisfy
			// IsMatch is returned, otherwise null.
			XmlNodeList list = SelectMatchingNodes(parent, target);
			foreach (XmlNode child in list)
			{
				if (IsMatch(target, child, ignoreAttributeNames))
					return child;
			}

			return null;
		}

		/// <summary>
		/// This is a one-way check: every attribute of a, except ignored names, must have the same
		/// value on b, compared case-sensitively by qualified name. Attributes found only on b do
		/// not matter, and an attribute missing from b reads as empty. Example: a with id="3"
		/// matches b with id="3" name="x", but not the reverse; an a with no attributes matches any
		/// b. a must have an attribute collection, as elements do.
		/// </summary>
		private static bool IsMatch(XmlNode a, XmlNode b, string[] ignoreAttributeNames)
		{
			foreach (XmlAttribute attr in a.Attributes)
			{
				bool shouldIgnoreAttribute = false;
				for (int i = 0; ignoreAttributeNames != null && i < ignoreAttributeNames.Length; i++)
				{
					if (attr.Name == ignoreAttributeNames[i])
					{
						shouldIgnoreAttribute = true;
						break;
					}
				}

				if (!shouldIgnoreAttribute)
				{
					string matchElementAttributeValue = GetAttributeValue(a, attr.Name);
					string dbElementAttributeValue = GetAttributeValue(b, attr.Name);

					if (matchElementAttributeValue != dbElementAttributeValue)
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Used to select nodes according to a given node. The selection/compare can be made on different output formats.
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		public static XmlNodeList SelectMatchingNodes(XmlNode parent, XmlNode target)
		{
			//Xpath consists of XmlNode, XmlNamespaceManager and NameTable objects
			//XmlNode.SelectMatchingNodes(XPath) doesn't work when the Xml has namespaces
			//The code has been modified to add a "mp:" namespace to the above three objects
			XmlNamespaceManager ns = null;

			// The qualified name is used as a single child-axis XPath step, so only direct
			// children of parent are selected.
			string xpath = target.LocalName;

			// In XPath 1.0 a bare name never matches an element in a namespace. A namespaced
			// target is therefore looked up as mp:name, with mp bound to its namespace URI in a
			// private manager, and the prefix need not appear in the document. Without a namespace
			// a null manager is passed.
			if (target.NamespaceURI != null && target.NamespaceURI.Length > 0)
			{
				string namespaceManagerPrefix = "mp";
				xpath = namespaceManagerPrefix + ":" + xpath;

				NameTable nt = new NameTable();
				ns = new XmlNamespaceManager(nt);
				ns.AddNamespace(namespaceManagerPrefix, target.NamespaceURI);
			}

			//all done... so call overload of this function = =>
			return parent.SelectNodes(xpath, ns);
		}

		/// <summary>
		/// Merges two  nodes.
		/// </summary>
		/// <param name="src">The node to merge with dest. This is a node that possibly does not have all the structure and attributes that dest has. It's only the specific node/value we want to search for and append or merge.</param>
		/// <param name="dest">The destination node.</param>
		/// <returns>False if the element should be ignored entirely.</returns>
		public static bool MergeXml(XmlNode dest, XmlNode src)
		{
			// Only element children of src take part; text, comments and other node kinds in src
			// are never copied.
			foreach (XmlNode node in src.ChildNodes)
			{
				// Reads the marker attributes that steer how this source node is matched, updated
				// and inserted.
				MergeNodeHelper helper = new MergeNodeHelper(node);
				if (node.NodeType == XmlNodeType.Element)
				{
					XmlNodeList matches = SelectMatchingNodes(dest, node);
					bool hasUpdated = false;
					foreach (XmlNode match in matches)
					{
						// A candidate must match on every non-value, non-marker attribute, and the
						// recursive merge of node's children into it must succeed. Because of &&,
						// recursion runs only for attribute matches, and a false result moves on
						// to the next candidate.
						if (IsMatch(node, match, helper.IgnoreAttributeNames) && MergeXml(match, node))
						{
							// Example: dest item id="1" color="red" and src item id="1"
							// color="blue" _valueAttributes="color" match on id alone, and color
							// is then set to blue.
							if (helper.ShouldUpdateValues)
							{
								// Update any specific attributes.
								for (int n = 0; n < helper.ValueAttributes.Length; n++)
								{
									// Empty names come from lists such as "a,,b"; names in the
									// do-not-overwrite list keep their destination values.
									if (helper.ValueAttributes[n].Length > 0 &&
										helper.ShouldOverwriteAttribute(helper.ValueAttributes[n]))
									{
										// It should be overwritten... if it doesn't exist, then delete it.
										if (!AttributeExists(node, helper.ValueAttributes[n]))
										{
											// A value attribute that is listed but absent on the
											// source node is removed from the destination.
											if (AttributeExists(match, helper.ValueAttributes[n]))
												RemoveAttribute(match, helper.ValueAttributes[n]);
										}
										else
										{
											string newValue = GetAttributeValue(node, helper.ValueAttributes[n]);
											SetAttribute(match, helper.ValueAttributes[n], newValue);
										}
									}
								}
							}

							// Only the first accepted candidate is updated.
							hasUpdated = true;
							break;
						}

					}

					if (!hasUpdated)
					{
						// We couldn't match/update the element in the destination document so we need to insert it (in correct order).
						if (helper.IsUniqueElementInParent)
						{
							// A source node marked _uniqueElementInParent is never added next to
							// an existing same-named child. Returning false stops this level, so
							// later src children stay unmerged, and in a recursive call it makes
							// the caller reject this candidate.
							if (SelectMatchingNodes(dest, node).Count > 0)
								return false; // only one of this element is allowed.
						}

						// Inserted as a deep copy at the position given by _elementInsertPosition,
						// with marker attributes stripped but value attributes kept.
						CloneNode(dest, node, true, MergeNodeHelper.SystemAttributeNames, helper.ElementInsertPosition);
					}
				}
			}

			return true;
		}
		#endregion

		
		/// <summary>
		/// Copies every attribute, replacing existing values.
		/// </summary>
		public static void AddXmlAttributes(XmlNode element, XmlAttributeCollection attributes)
		{
			AddXmlAttributes(element, attributes, true);
		}

		public static void AddXmlAttributes(XmlNode element, XmlAttributeCollection attributes, bool overwrite)
		{
			AddXmlAttributes(element, attributes, overwrite, null);
		}

		/// <summary>
		/// Ignored names are compared with the qualified attribute name, case-sensitively. With
		/// overwrite false, attributes already on element keep their values. Each value is written
		/// through SetAttribute, which creates new attribute nodes in element's owner document.
		/// </summary>
		public static void AddXmlAttributes(XmlNode element, XmlAttributeCollection attributes, bool overwrite, string[] ignoreAttributeNames)
		{
			//add all the attributes from the collection, overwriting existing ones only if overwrite is set
			foreach (XmlAttribute attr in attributes)
			{
				bool skipAttribute = false;
				for (int i = 0; ignoreAttributeNames != null && i < ignoreAttributeNames.Length; i++)
				{
					if (attr.Name == ignoreAttributeNames[i])
					{
						skipAttribute = true;
						break;
					}
				}

				if (!skipAttribute)
				{
					if (overwrite || AttributeExists(element, attr.Name) == false)
						XmlUtil.SetAttribute(element, attr.Name, attr.Value);
				}
			}
		}

		/// <summary>
		/// BooleanToString converts a boolean variable to a string representation. The
		/// string representation is according to the Xml standard, i.e. lowercase.
		/// </summary>
		/// <param name="val">the value.</param>
		/// <returns>Xml representation of true or false.</returns>
		public static string BooleanToString(bool val)
		{
			return val ? TRUE : FALSE;
		}


		public static ElementInsertPosition ParseElementInsertPosition(string str)
		{
			// Null, or any text that StringUtil.EqualsIgnoreCase does not match to first or last,
			// gives Last, so the result is never NotParsed.
			if (str != null)
			{
				if (StringUtil.EqualsIgnoreCase(str, "first"))
					return ElementInsertPosition.First;
				else if (StringUtil.EqualsIgnoreCase(str, "last"))
					return ElementInsertPosition.Last;
			}

			return ElementInsertPosition.Last;
		}


		/// <summary>
		/// Parses the marker attributes of one source node for MergeXml: comma-separated
		/// _valueAttributes and _doNotOverwriteAttribute lists with spaces removed, an
		/// _elementInsertPosition of first or last, and the presence of _uniqueElementInParent.
		/// </summary>
		private class MergeNodeHelper
		{
			private const string XML_ATTRIBUTE_VALUE_ATTRIBUTE = "_valueAttributes";
			private const string XML_ATTRIBUTE_ELEMENT_INSERT_POSITION = "_elementInsertPosition";
			private const string XML_ATTRIBUTE_DO_NOT_OVERWRITE_ATTRIBUTE = "_doNotOverwriteAttribute";
			private const string	XML_ATTRIBUTE_UNIQUE_ELEMENT_IN_PARENT_ATTRIBUTE = "_uniqueElementInParent";

			/// <summary>
			/// These marker names are skipped both when matching and when cloning into the
			/// destination.
			/// </summary>
			public static string[] SystemAttributeNames = { XML_ATTRIBUTE_DO_NOT_OVERWRITE_ATTRIBUTE, XML_ATTRIBUTE_ELEMENT_INSERT_POSITION,
																	   XML_ATTRIBUTE_VALUE_ATTRIBUTE, XML_ATTRIBUTE_UNIQUE_ELEMENT_IN_PARENT_ATTRIBUTE };

			private XmlNode Node;
			/// <summary>
			/// Holds the do-not-overwrite names first, then the _valueAttributes names; null when
			/// neither marker is present.
			/// </summary>
			private string[] _valueAttributes;
			public string[] ValueAttributes { get { return _valueAttributes; } }

			public string[] DoNotOverwriteAttributes;
			private ElementInsertPosition _elementInsertPosition;
			public ElementInsertPosition ElementInsertPosition
			{
				get
				{
					// Parsed on the first read and cached; parsing gives First or Last, so later
					// reads reuse the field.
					if (_elementInsertPosition == ElementInsertPosition.NotParsed)
						_elementInsertPosition = XmlUtil.ParseElementInsertPosition(XmlUtil.GetAttributeValue(Node, XML_ATTRIBUTE_ELEMENT_INSERT_POSITION));
					return _elementInsertPosition;
				}
			}

			// Value attributes (including doNotOverwrite attributes) and the system
			// attributes are ignored when matching nodes.
			private string[] _ignoreAttributeNames;
			public string[] IgnoreAttributeNames
			{
				get
				{
					// Built once from the value attributes, do-not-overwrite ones included, plus
					// the system names, so differences in these attributes never stop a node from
					// matching.
					if (_ignoreAttributeNames == null)
					{
						ArrayList list = new ArrayList();
						if (_valueAttributes != null)
							list.AddRange(_valueAttributes);
						list.AddRange(SystemAttributeNames);

						_ignoreAttributeNames = (string[])list.ToArray(typeof(string));
					}

					return _ignoreAttributeNames;
				}
			}

			public bool ShouldUpdateValues
			{
				get 
				{
					// Do-not-overwrite names are counted inside ValueAttributes, so updates run
					// only when at least one value attribute is overwritable. Example:
					// _valueAttributes="a, b" and _doNotOverwriteAttribute="c" give
					// ValueAttributes c, a, b, and since 3 > 1, a and b are updated while c is
					// kept. With only _doNotOverwriteAttribute set the lengths are equal and
					// nothing is updated.
					return ValueAttributes != null && (DoNotOverwriteAttributes == null || ValueAttributes.Length > DoNotOverwriteAttributes.Length);
				}
			}

			public bool IsUniqueElementInParent
			{
				get
				{
					// Only presence counts; the attribute's value is not read.
					return (GetAttibute(Node, XML_ATTRIBUTE_UNIQUE_ELEMENT_IN_PARENT_ATTRIBUTE) != null);
				}
			}

			public MergeNodeHelper(XmlNode node)
			{
				Node = node;

				// Decide which values should be merged (always created/replaced).
				if (node.Attributes != null)
				{
					// Non-element nodes have a null attribute collection, so the helper then stays
					// empty; the null default tells an absent marker apart from an empty one.
					string valuesString = XmlUtil.GetAttributeValue(Node, XML_ATTRIBUTE_VALUE_ATTRIBUTE, null);
					if (valuesString != null)
					{
						// Removing all spaces lets lists be written as "a, b"; an empty marker
						// yields one empty name, which is skipped during updates.
						valuesString = valuesString.Replace(" ", "");
						_valueAttributes = valuesString.Split(',');
					}
					 
					// If there are any attributes that shouldn't be overwritten, mark them as
					// not overwritable. These are added to _valueAttributes as well so they're part of the
					// ignored attributes when matching. This is so that they're not coalesced with
					// new nodes.
					string notOveriddenValuesString = XmlUtil.GetAttributeValue(Node, XML_ATTRIBUTE_DO_NOT_OVERWRITE_ATTRIBUTE, null);
					if (notOveriddenValuesString != null)
					{
						notOveriddenValuesString = notOveriddenValuesString.Replace(" ", "");
						DoNotOverwriteAttributes = notOveriddenValuesString.Split(',');

						// Update the value attributes to include these.
						ArrayList arr = new ArrayList(DoNotOverwriteAttributes);
						if (_valueAttributes != null)
							arr.AddRange(_valueAttributes);
						_valueAttributes = (string[])arr.ToArray(typeof(string));
					}
				}
			}

			public bool ShouldOverwriteAttribute(string attributeName)
			{
				if (DoNotOverwriteAttributes != null)
				{
					foreach (Object attribute in DoNotOverwriteAttributes)
					{
						// Exact, case-sensitive comparison.
						if (attributeName == attribute.ToString())
							return false;
					}
				}

				return true;
			}
		}
	}
}
