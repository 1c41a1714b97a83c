/*
 * Parses a range such as "3-7", "-7", "3-" or "5" into a RangeRec that must lie inside min..max; a
 * side left out takes that limit.
 */
using System;

namespace RalsaTec
{
	public struct RangeRec
	{
		public long min;
		public long max;

		public RangeRec(long min, long max)
		{
			this.min = min;
			this.max = max;
		}
	}

	public class Range
	{
		public	static RangeRec Check(string str, int min, int max)
		{
			RangeRec r = new RangeRec();
			r.min = r.max = 0;
			int pos = 0;
			int len = str.Length;
			string tal;

			if(min > max)
			{
				// This check is outside the try, so its message is not replaced by the generic
				// one.
				throw new Exception("min(" + min + ") must be lower than max(" + max + ")");
			}
	
			try
			{
				if(str.IndexOf("-") != -1)
				{
					tal = null;
					if(str[pos] == '-')
					{
						r.min = min;
					}
					else
					{
						while((str[pos] != '-') && (pos < len))
						{
							tal = tal + str[pos++];
						}
						// For "3-7" the loop stops at the dash, so tal is "3".
						r.min = Convert.ToInt64(tal);
						if(r.min < min || r.min > max)
						{
							throw new Exception("Fel vid parsning av intervall");
						}
					}

					// skip '-'
					if(pos < len)
						pos++;

					// check for max part
					if(pos == len)
					{
						r.max = max;
					}
					else
					{
						tal = null;
						while(pos < len)
						{
							tal = tal + (str[pos++]);
						}
						r.max = Convert.ToInt64(tal);
						// Comparing with r.min also keeps max at or above the lower limit min.
						if(r.max > max || r.max < r.min)
						{
							throw new Exception("Fel vid parsning av intervall");
						}
					}
				}
				else
				{
					r.min = Convert.ToInt64(str);
					r.max = r.min;
					if(r.min < min || r.max > max)
					{
						throw new Exception("Fel vid parsning av intervall");
					}
				}
			}
			catch(Exception)
			{
				// Every failure, including a non-numeric or empty part, ends up as this one
				// message.
				throw new Exception("Fel vid parsning av intervall");
			}

			return r;
		}
	}
}
