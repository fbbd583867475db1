/*
 * Orders two values chronologically after converting each one with Convert.ToDateTime.
 */
using System;
using System.Collections;

namespace Beldavia.Xml
{
	public class DateComparer : IComparer
	{
		#region IComparer Members

		public int Compare(object date1, object date2)
		{
			DateTime dt1 = Convert.ToDateTime(date1);
			DateTime dt2 = Convert.ToDateTime(date2);
			return DateTime.Compare(dt1, dt2);
		}

		#endregion
	}
}
