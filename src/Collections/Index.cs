/*
 * Indexes objects of one type by one or more member values in a tree of nested Hashtables. Each
 * key but the last selects a child table, and the last table maps the final key to the object, or
 * to an ArrayList once several objects share all keys. Add reads the keys through the member
 * accessors built in the constructor and creates missing tables. The indexer only walks existing
 * tables and returns the first object stored.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Beldavia.Reflection;

namespace Beldavia.Collections{

	public class Index{
		private Type _indexedType;
		/// <summary>
		/// One member accessor per key name, in the order given; this order is also the nesting
		/// order of the tables.
		/// </summary>
		private IAssociatedMemberInfo[] _indexKeys;
		private Hashtable _cache;

		public Type IndexedType{
			get{
				return _indexedType;
			}
		}
		
		public IAssociatedMemberInfo[] IndexKeys{
			get{
				return _indexKeys;
			}
		}

		private Hashtable Cache{
			get{
				if (_cache==null)
					_cache = new Hashtable();
				return _cache;
			}
		}

		/// <summary>
		/// Keys must match the key names in count and order, and a missing path gives null; with
		/// keys ("A","B") the lookup is Cache["A"]["B"].
		/// </summary>
		public object this[params object[] keys]{
			get{
				Debug.Assert(keys!=null,"No keys resolved from object");
				object val = GetIndexEntryContainer(keys);
				if (val is ArrayList)
					return (val as ArrayList)[0];
				return val;
			}
		}

		public Index(Type indexType, params string[] keyNames){
			if (indexType == null)
				throw new ArgumentNullException("indexType");
			if (keyNames==null || keyNames.Length<1)
				throw new ArgumentException("You have to specify atleast one keyName to index by.");

			this._indexedType = indexType;
			this._indexKeys = new IAssociatedMemberInfo[keyNames.Length];
			for (int i = 0; i < keyNames.Length; i++) 
				this._indexKeys[i] = AssociatedMemberFactory.CreateAssociatedMemberInfo(this._indexedType,keyNames[i]);
		}

		public void Add(object obj){
			object[] keys = GetKeys(obj);
			Debug.Assert(keys!=null,"No keys resolved from object");
			// Any null key value makes the Hashtable lookups throw ArgumentNullException.
			Hashtable table = GetLastKeyTable(true, keys);
			if (table == null)
				throw new ApplicationException("Critical error. Cache is corrupted.");
			object keyExistingObj = table[keys[keys.Length-1]];
			if (keyExistingObj==null){
				// When the indexed objects are themselves ArrayLists, the first one is wrapped in
				// a new list. The indexer unwraps any ArrayList to its first item, so it then
				// returns the object itself.
				if (typeof(ArrayList).IsAssignableFrom(IndexedType)){
					ArrayList arrayList = new ArrayList();
					arrayList.Add(obj);
					table[keys[keys.Length-1]] = arrayList;
				}else
					table[keys[keys.Length-1]] = obj;
			}else{if (keyExistingObj is ArrayList)
					(keyExistingObj as ArrayList).Add(obj);
				else{
					// A second object under the same keys turns the single entry into a list; the
					// indexer still returns the first one added.
					ArrayList newArrayList = new ArrayList();
					newArrayList.Add(keyExistingObj);
					newArrayList.Add(obj);
					table[keys[keys.Length-1]] = newArrayList;
				}
			}
		}
		
		private object GetIndexEntryContainer(params object[] keys){
			Hashtable table = GetLastKeyTable(false,keys);
			if (table == null)
				return null;
			return table[keys[keys.Length-1]];
		}

		private Hashtable GetLastKeyTable(bool createIfMissing, params object[] keys){
			// The last key is not walked here, so with a single key the root Cache itself is
			// returned.
			if (keys.Length!=IndexKeys.Length)
				throw new ArgumentException("You have to specify the equal number of keys as the index has Keys.");

			Hashtable parentKeyTable = this.Cache;
			for (int i=0;i<keys.Length-1;i++){
				Hashtable childKeyTable = parentKeyTable[keys[i]] as Hashtable;
				if (childKeyTable == null){
					if (!createIfMissing)
						return null;
					childKeyTable = new Hashtable();
					parentKeyTable.Add(keys[i],childKeyTable);
				}
				parentKeyTable = childKeyTable;
			}
			return parentKeyTable;
		}

		private object GetKeyAtLevel(object obj, int level){
			if (obj == null)
				throw new ArgumentNullException("obj");
			if (level<0 || level>IndexKeys.Length)
				throw new ArgumentOutOfRangeException("level","" + level);
			if (!IndexedType.IsAssignableFrom(obj.GetType()))
				throw new ArgumentException("The supplied object (" + obj.GetType().FullName + ") is not derived from the indexedType (" + IndexedType.FullName + ")");
			return IndexKeys[level].GetValue(obj);
		}
 
		private object[] GetKeys(object obj){
			if (obj == null)
				throw new ArgumentNullException("obj");
			if (!IndexedType.IsAssignableFrom(obj.GetType()))
				throw new ArgumentException("The supplied object (" + obj.GetType().FullName + ") is not derived from the indexedType (" + IndexedType.FullName + ")");
			object[] keys = new object[IndexKeys.Length];
			for (int i=0;i<keys.Length;i++)
				keys[i] = GetKeyAtLevel(obj,i);
			return keys;
		}

		public void Clear(){
			this.Cache.Clear();
		}		
	}
}
