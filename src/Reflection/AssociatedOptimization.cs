/*
 * Flag options; AssumedPropertyEmittedMember is both flags combined, value 3.
 */
using System;
namespace Beldavia.Reflection{

	[Flags()]
	public enum AssociatedOptimization{
		None = 0,
		EmittedMember = 1,
		AssumedProperty = 2,
		AssumedPropertyEmittedMember = AssumedProperty | EmittedMember
	}
}
