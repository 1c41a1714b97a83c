/*
 * Orders ParseItem objects by their name field using culture-sensitive string comparison.
 */
using System;
using System.Collections;

namespace RalsaTec 
{
	public class cmpParseItem : IComparer 
	{
		public int Compare(object x, object y) 
		{
			ParseItem val1 = (ParseItem)x;
			ParseItem val2 = (ParseItem)y;

			return val1.name.CompareTo(val2.name);
		}
	}
}
