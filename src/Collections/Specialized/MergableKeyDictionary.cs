using System;
using Beldavia.Collections.Generic;

namespace Beldavia.Collections.Specialized
{
	/// <summary>
	/// The map of a merge: each IMergeable that takes part, the original it is merged into, and
	/// a flag that tells whether it was merged. An original adds itself (and what it holds) in
	/// PopulateMergeMap; a clone finds its original among the Keys by IMergeable.Key and sets
	/// itself with that original and the flag true in MergeInto.
	/// </summary>
	public class MergableKeyDictionary : OrderedFlagDictionary<IMergeable, IMergeable, bool>
	{
		/// <summary>
		/// True when the object was merged.
		/// </summary>
		public bool GetStatus(IMergeable mergeable)
		{
			return GetFlag(mergeable);
		}

		/// <summary>
		/// The original that the object was merged into.
		/// </summary>
		public IMergeable GetOriginal(IMergeable mergeable)
		{
			return this[mergeable];
		}
	}
}
