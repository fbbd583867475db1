using System;
using System.Collections;
using Beldavia.Collections.Specialized;

namespace Beldavia {



	public interface IMergeable {

		// A Key object should implement IComparable, Equals and GetHashCode
		//  suggested:
		// 		the class itself
		//  	a string containing all the information in the object
		// 		an interface instance (useful for email messages for example)
		// 		an ArrayList containing an implementation of the IComparable
		object Key {
			get;
		}

		IMergeable MergeInto(MergableKeyDictionary dictionary, IMergeable original);

		void PopulateMergeMap(MergableKeyDictionary dictionary);

		void MergeCompleted(IMergeable original);
	
	}
}
