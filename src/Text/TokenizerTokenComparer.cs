using System;
using System.Collections;

namespace Beldavia.Text
{
	/// <summary>
	/// A comparer class for grouping tokens.
	/// </summary>
	public class TokenizerTokenComparer : IComparer
	{
		#region singleton pattern

		static TokenizerTokenComparer _instance;
		static readonly object _instanceLock = new object();

		public static TokenizerTokenComparer Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_instanceLock)
					{
						if (_instance == null)
						{
							_instance = new TokenizerTokenComparer();
						}
					}
				}
				return _instance;
			}
		}
		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="TokenizerTokenComparer"/> class.
		/// </summary>
		private TokenizerTokenComparer() { }

		#region IComparer Members

		/// <summary>
		/// Comparers two tokens.
		/// </summary>
		/// <param name="x">The first token to comapre.</param>
		/// <param name="y">The second token which the first is being compared with.</param>
		/// <returns>The relation of the first token to the second one.</returns>
		public int Compare(object x, object y)
		{
			TokenizerGroupToken tgt1 = x as TokenizerGroupToken;
			TokenizerGroupToken tgt2 = y as TokenizerGroupToken;
			if (tgt1 != null && tgt2 != null)
			{
				return Compare(tgt1, tgt2);
			}
			TokenizerToken t1 = x as TokenizerToken;
			TokenizerToken t2 = y as TokenizerToken;
			if (t1 != null && t2 != null)
			{
				return Compare(t1, t2);
			}
			return 0;
		}

		#endregion

		/// <summary>
		/// Comparers two <see cref="TokenizerToken"/>s.
		/// </summary>
		/// <param name="x">The first token to comapre.</param>
		/// <param name="y">The second token which the first is being compared with.</param>
		/// <returns>The relation of the first token to the second one.</returns>
		public int Compare(TokenizerToken x, TokenizerToken y)
		{
			if (x == null && y == null) { return 0; }
			if (x == null) { return -1; }
			if (y == null) { return 1; }

			// First, sort by the actual index
			int result = x.Index.CompareTo(y.Index);

			// Then sort by start/end
			if (result == 0 && x.IsStartToken != y.IsStartToken)
			{
				if (!x.IsStartToken)
				{
					result = -1;
				}
				else
				{
					result = 1;
				}
			}

			return result;
		}

		/// <summary>
		/// Comparers two <see cref="TokenizerGroupToken"/>s.
		/// </summary>
		/// <param name="x">The first token to comapre.</param>
		/// <param name="y">The second token which the first is being compared with.</param>
		/// <returns>The relation of the first token to the second one.</returns>
		public int Compare(TokenizerGroupToken x, TokenizerGroupToken y)
		{
			if (x == null && y == null) { return 0; }
			if (x == null) { return -1; }
			if (y == null) { return 1; }

			// First, sort by the actual index
			int result = x.Index.CompareTo(y.Index);

			// Then sort by the length
			if (result == 0)
			{
				result = y.Length.CompareTo(x.Length);
			}

			// Then sort by the inner index
			if (result == 0)
			{
				result = y.InnerIndex.CompareTo(x.InnerIndex);
			}

			return result;
		}

	}
}
