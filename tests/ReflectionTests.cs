/*
 * Covers the reflection helpers. CloneUtil copies and compares object graphs, including cyclic and
 * shared references. Clone<T> copies an object and later merges the edited copy back into the
 * original instance. Further tests cover access to members by name, overload choice by argument
 * types, attribute and type lookup, application and version names, and an index keyed on member
 * values. The small types declared here serve as the objects under test.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Beldavia.Collections;
using Beldavia.Reflection;
using Beldavia.Threading;
using Microsoft.CSharp;
using Xunit;

namespace Beldavia.Tests
{
	public class ReflectionTests
	{
		public class Node
		{
			public string Name;
			public Node Next;
			public bool Visited;
			public char Letter = 'n';
		}

		public class Base
		{
			private int _hidden = 1;
			public int Hidden { get { return _hidden; } set { _hidden = value; } }
		}

		public class Derived : Base
		{
			public string Text = "old";
			public List<string> Items = new List<string> { "a" };
			public int[] Numbers = { 1, 2 };
		}

		public class Person
		{
			private int Q;
			[Description("d")]
			public string Last { get; set; }
			public string First;
			public int GetQ() { return Q; }
			public string Greet(string who) { return "Hello " + who; }
		}

		public class Overloads
		{
			public static string Pick(int value) { return "int"; }
			public static string Pick(string value) { return "string"; }
		}

		[Fact]
		public void CloneUtilClonesCyclesAndArrays()
		{
			Node a = new Node { Name = "a" };
			a.Next = new Node { Name = "b", Next = a };
			// The clone keeps the cycle: b's Next leads back to the cloned a, not to the original
			// a.
			Node clone = (Node)CloneUtil.Clone(a);
			Assert.NotSame(a, clone);
			Assert.Equal("b", clone.Next.Name);
			Assert.Same(clone, clone.Next.Next);

			int[,] array = { { 1, 2 }, { 3, 4 } };
			// The two-dimensional array is copied into a new array with equal elements in each
			// position.
			int[,] copy = (int[,])CloneUtil.CloneArray(array);
			Assert.NotSame(array, copy);
			Assert.Equal(array, copy);
		}

		[Fact]
		public void CloneUtilComparesGraphs()
		{
			Node a = new Node { Name = "a", Visited = true };
			a.Next = new Node { Name = "b", Next = a };
			Node clone = (Node)CloneUtil.Clone(a);
			Assert.True(CloneUtil.AreEqual(a, clone));

			clone.Next.Name = "z";
			List<string> seen = new List<string>();
			// The callback receives the expected value, the actual value and the dotted path to
			// the difference, here one call for the changed Name of the second node.
			Assert.False(CloneUtil.AreEqual(a, clone, delegate(object expected, object actual, string path)
			{
				seen.Add(expected + "," + actual + "," + path);
			}));
			Assert.Equal(new[] { "b,z,Next.Name" }, seen);

			Node shared = new Node { Name = "s" };
			// Arrays that hold the same object twice compare equal.
			Assert.True(CloneUtil.AreEqual(new[] { shared, shared }, new[] { shared, shared }));
		}

		[Fact]
		public void CloneMergesAnEditedCopyBack()
		{
			Derived original = new Derived();
			List<string> items = original.Items;
			int[] numbers = original.Numbers;
			// Item is the copy to edit; the original is not touched until Merge.
			Clone<Derived> clone = new Clone<Derived>(original);
			clone.Item.Hidden = 5;
			clone.Item.Text = "new";
			clone.Item.Items.Add("b");
			clone.Item.Items.Add("c");
			clone.Item.Items.Add("d");
			clone.Item.Items.Add("e");
			clone.Item.Numbers[1] = 7;

			Derived before = original;
			// Merge keeps the original reference and writes the copy's values into it, including
			// _hidden, the private field of the base class, set through Hidden.
			clone.Merge(ref original);
			Assert.Same(before, original);
			Assert.Equal(5, original.Hidden);
			Assert.Equal("new", original.Text);
			// The list and array instances stay the same objects; only their contents are
			// replaced, so the list grows from 1 item to 5.
			Assert.Same(items, original.Items);
			Assert.Equal(new[] { "a", "b", "c", "d", "e" }, original.Items);
			Assert.Same(numbers, original.Numbers);
			Assert.Equal(new[] { 1, 7 }, original.Numbers);
		}

		private static IAssociatedMemberAccessor Associate(Type type, string memberName)
		{
			// The class is obsolete for compiled callers, so it is made by reflection.
			return (IAssociatedMemberAccessor)Activator.CreateInstance(typeof(ReflectionUtil).Assembly.GetType("Beldavia.Reflection.AssociationMemberInfo"), type, memberName);
		}

		[Fact]
		public void AssociationMemberInfoGetsAndSetsThroughItsGeneratedAccessor()
		{
			Derived derived = new Derived();
			// Hidden is declared on Base and is reached through the derived type.
			IAssociatedMemberAccessor hidden = Associate(typeof(Derived), "Hidden");
			hidden.SetValue(derived, 5, null);
			Assert.Equal(5, hidden.GetValue(derived, null));
			Node node = new Node();
			IAssociatedMemberAccessor letter = Associate(typeof(Node), "Letter");
			// A char field is set and read through the same accessor interface.
			letter.SetValue(node, 'x', null);
			Assert.Equal('x', letter.GetValue(node, null));
			// Read-only members such as string.Length can still be read.
			Assert.Equal(3, Associate(typeof(string), "Length").GetValue("abc", null));
		}

		[Fact]
		public void ReflectionUtilReachesMembersByName()
		{
			Person p = new Person();
			// The private field Q is set by its name alone.
			ReflectionUtil.SetMemberValue(p, "Q", 7);
			Assert.Equal(7, p.GetQ());
			ReflectionUtil.SetMemberValue(p, "Last", "Smith");
			Assert.Equal("Smith", p.Last);
			ReflectionUtil.SetProperty(typeof(Person), "Last", p, "Jones");
			Assert.Equal("Jones", ReflectionUtil.GetProperty(typeof(Person), "Last", p));
			Assert.Equal("Hello you", ReflectionUtil.InvokeMethod(typeof(Person), "Greet", p, "you"));
			// The boxed ints 3 and 4 pick Math.Max(int, int), which gives 4.
			Assert.Equal(4, ReflectionUtil.InvokeStaticMethod(typeof(Math), "Max", 3, 4));
			// An unknown member name throws ArgumentException.
			Assert.Throws<ArgumentException>(() => ReflectionUtil.SetMemberValue(p, "Nope", 1));
#pragma warning disable 618
			Assert.Throws<MemberReflectionException>(() => ReflectionUtil.SetFieldValue(p, "Nope", 1));
#pragma warning restore 618
		}

		[Fact]
		public void InvokeUtilPicksTheOverloadByArgumentTypes()
		{
			// The runtime types of the arguments choose the overload: -3 calls the int version and
			// gives int 3, and -3.5 calls the double version.
			Assert.Equal(3, InvokeUtil.InvokeStatic(typeof(Math), "Abs", -3));
			Assert.Equal(3.5, InvokeUtil.InvokeStatic(typeof(Math), "Abs", -3.5));
			// A null argument cannot match int, so the string overload is called.
			Assert.Equal("string", InvokeUtil.InvokeStatic(typeof(Overloads), "Pick", new object[] { null }));
			Assert.Equal("ABC", DelegateUtil.Invoke("abc", "ToUpper"));
			// An unknown method name throws TypeReflectionException.
			Assert.Throws<TypeReflectionException>(() => InvokeUtil.InvokeStatic(typeof(Math), "NoSuchMethod", 1));
		}

		/// <summary>
		/// AllowMultiple lets TwoTags carry the attribute twice, which GetAttribute below refuses
		/// with MemberReflectionException.
		/// </summary>
		[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
		private class TagAttribute : Attribute { }

		[Tag, Tag]
		private class TwoTags { }

		public string NamedMethod()
		{
			return ReflectionUtil.GetMethodFullName();
		}

		[Fact]
		public void ReflectionUtilReadsAttributesAndTypes()
		{
			Assert.Equal("d", ReflectionUtil.GetAttribute<DescriptionAttribute>(typeof(Person).GetProperty("Last")).Description);
			Assert.Throws<MemberReflectionException>(() => ReflectionUtil.GetAttribute<TagAttribute>(typeof(TwoTags)));
			Assert.Contains(typeof(Derived), ReflectionUtil.GetDerivedTypes(typeof(Base)));
			// The full name begins with the return type's name followed by a space, here String.
			Assert.StartsWith("String ", NamedMethod());

			Assembly library = typeof(ReflectionUtil).Assembly;
			Assert.Equal(library.GetName().Version.ToString(), AssemblyUtil.GetVersionNumber(library.Location));
		}

		[Fact]
		public void GetApplicationNameNamesTheRunningProgram()
		{
			// The test host has no entry assembly, so a small program is built and run.
			string folder = Path.Combine(Path.GetTempPath(), "beldavia-app-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string library = typeof(ReflectionUtil).Assembly.Location;
			// A copy of the library sits next to the program, so the new AppDomain, based in that
			// folder, can load it.
			File.Copy(library, Path.Combine(folder, Path.GetFileName(library)));
			CompilerParameters parameters = new CompilerParameters(new[] { library }, Path.Combine(folder, "NamedApp.exe"));
			parameters.GenerateExecutable = true;
			CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
				"[assembly: System.Reflection.AssemblyVersion(\"1.2.3.4\")] class P { static void Main(string[] a) { " +
				"System.IO.File.WriteAllText(a[0], Beldavia.Reflection.ReflectionUtil.GetApplicationName(true)); } }");
			Assert.Empty(results.Errors);
			string output = Path.Combine(folder, "name.txt");
			AppDomainSetup setup = new AppDomainSetup();
			setup.ApplicationBase = folder;
			AppDomain domain = AppDomain.CreateDomain("NamedApp", null, setup);
			// Running the program in a separate domain makes it that domain's entry assembly;
			// unloading the domain afterwards releases the files so that the folder can be
			// deleted.
			domain.ExecuteAssembly(parameters.OutputAssembly, new[] { output });
			AppDomain.Unload(domain);
			// With true, the name is the program's name followed by " v" and its version.
			Assert.Equal("NamedApp v1.2.3.4", File.ReadAllText(output));
			Directory.Delete(folder, true);
		}

		[Fact]
		public void IndexFindsObjectsByTheirKeys()
		{
			// Objects are indexed on the Last and First values together, so a lookup needs both
			// keys.
			Index index = new Index(typeof(Person), "Last", "First");
			Person john = new Person { Last = "Smith", First = "John" };
			index.Add(john);
			index.Add(new Person { Last = "Smith", First = "Jane" });
			Assert.Same(john, index["Smith", "John"]);
			// A key combination that was never added gives null, not an exception.
			Assert.Null(index["Smith", "Nobody"]);
		}
	}
}
