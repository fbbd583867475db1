/*
 * Keeps a set of distinct non-null strings as Hashtable keys whose values stay null. Matching uses
 * invariant-culture comparison and is case-sensitive unless the constructor says otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
namespace Beldavia.Collections{
	public class Wordlist{
		private Hashtable _table;

		public int Count{
			get{
				return _table.Count;
			}
		}

		private bool _isCaseSensitive = true;
		private bool IsCaseSensitive{
			get{
				return _isCaseSensitive;
			}
		}

		public Wordlist() : this(-1,true){
		}
		
		public Wordlist(int capacity, bool isCaseSensitive){
			_isCaseSensitive = isCaseSensitive;
			IEqualityComparer comparer;
			if (IsCaseSensitive)
				comparer = StringComparer.InvariantCulture;
			else
				comparer = StringComparer.InvariantCultureIgnoreCase;

			// A negative capacity, as passed by the parameterless constructor or with a null word
			// array, selects the Hashtable's default capacity.
			if (capacity>=0)
				_table = new Hashtable(capacity, comparer);
			else
				_table = new Hashtable(comparer);
		}

		public Wordlist(bool isCaseSensitive) : this(isCaseSensitive, new string[]{}){
		}
		
		public Wordlist(bool isCaseSensitive, params string[] words) : this(words==null?-1:words.Length, isCaseSensitive){
			AddRange(words);
		}

		public void AddRange(string[] words){
			if (words==null)
				return;
			foreach (string word in words)
				Add(word);
		}

		public void Add(string word){
			if (word==null)
				throw new ArgumentNullException("word");
			// With case-insensitive matching, adding "Word" after "word" throws here as a
			// duplicate.
			if (_table.ContainsKey(word))
				throw new ArgumentException("Can't add the word " + word + " to the list since it already exists in the list");
			_table.Add(word,null);
		}

		public bool Contains(string word){
			return _table.ContainsKey(word);
		}	
	}
}
