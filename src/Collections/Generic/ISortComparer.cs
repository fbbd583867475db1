/*
 * An IComparer that also takes sort properties with directions, or a string of property names.
 */
using System.Collections;
using System.ComponentModel;

namespace Beldavia.Collections.Generic{
	public interface ISortComparer : IComparer {
		void AddSortProperty(PropertyDescriptor property, ListSortDirection direction);
		void SetSortOrder(string propertyNames);
	}
}
