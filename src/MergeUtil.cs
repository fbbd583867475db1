/*
 * Merges a clone into its original once both are non-null and their keys match. The original first
 * fills a fresh merge map, then the clone merges into that map against the original. Every map key
 * whose status is true then gets MergeCompleted with its recorded original.
 */
using System;
using Beldavia.Collections.Specialized;

namespace Beldavia
{
	/// <summary>
	/// Merges a modified clone back into its original.
	/// </summary>
	public static class MergeUtil
	{
		
		public static void Merge( IMergeable original, IMergeable clone )
		{
			if ( original == null )
			{
				throw new ArgumentNullException( "original" );
			}
			if ( clone == null )
			{
				throw new ArgumentNullException( "clone" );
			}
			// object.Equals treats two null keys as matching, so such a pair is merged.
			if ( ! object.Equals( original.Key, clone.Key ) )
			{
				throw new ArgumentException(  "Cannot merge " + clone + " with " + original 
					+ ". Their keys (" + clone.Key + "," + original.Key
					+ ") dont match." );
			}
		
			MergableKeyDictionary document = new MergableKeyDictionary();
			original.PopulateMergeMap( document );
			clone.MergeInto( document, original );
			
			foreach ( IMergeable m in document.Keys )
			{
				if ( document.GetStatus( m ) )
				{
					m.MergeCompleted( document.GetOriginal( m ) );
				}
			}
		}	
	} // MergeUtil
} // Beldavia
