/*
 * Decides equality for two object arrays, two ArrayLists or two single objects; each overload
 * accepts identical references or two nulls, and rejects a lone null or differing runtime types.
 */
namespace Beldavia {
	using System;
	using System.Collections;

	public sealed class ArrayComparer{

		private ArrayComparer(){}


		public static bool Compare(object[] a, object[] b){
			// shortcut, checks both for null reference and same reference.
			if (a==b)
				return true;

			if (a== null || b == null)
				return false;

			if (a.GetType()!=b.GetType())
				return false;

			if (a.Length!=b.Length)
				return false;

			IEnumerator enumA = a.GetEnumerator();
			IEnumerator enumB = b.GetEnumerator();

			// Lengths already match, so both enumerators end together; each element pair must pass
			// Compare(object, object).
			while(enumA.MoveNext() && enumB.MoveNext())
				if (!ArrayComparer.Compare(enumA.Current, enumB.Current))
					return false;

			return true;
		}



		public static bool Compare(ArrayList a, ArrayList b){
			// shortcut, checks both for null reference and same reference.
			if (a==b)
				return true;
			
			if (a== null || b == null)
				return false;
			
			if (a.GetType()!=b.GetType())
				return false;

			if (a.Count!=b.Count)
				return false;
 
 
			IEnumerator enumA = a.GetEnumerator();
			IEnumerator enumB = b.GetEnumerator();

			while(enumA.MoveNext() && enumB.MoveNext())
				if (!ArrayComparer.Compare(enumA.Current, enumB.Current))
					return false;

			return true;
		}
 
		public static bool Compare(object a, object b){
			// shortcut, checks both for null reference and same reference.
			if (a==b)
				return true;
			
			if (a== null || b == null)
				return false;
			
			// A boxed int 1 and a long 1 are unequal here, since runtime types are checked before
			// Equals.
			if (a.GetType()!=b.GetType())
				return false;

			if (!a.Equals(b))
				return false;
				
			return true;
		}
	}
}
