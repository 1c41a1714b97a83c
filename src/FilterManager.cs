/*
 * Keeps a user's list of filters and decides which documents are hidden. Each Filter is a type,
 * two arguments and a creation time, and the filters are held in order in an ArrayList.
 * Add(string) rebuilds the list from a semicolon-separated string, and ToString writes it back in
 * the same four-field form, so the two must stay in step. Match tests one document header against
 * every filter, and FilterList uses it to drop matched document numbers from a list. Get takes a
 * zero-based index, while GetFilterAsString and Remove take the one-based numbers shown to the
 * user.
 */
using System;
using System.Collections;

namespace RalsaTec
{
	public class FilterManager
	{
		/// <summary>
		/// Holds boxed copies of Filter values, so changing a Filter taken out of the list does not
		/// change the stored one.
		/// </summary>
		private ArrayList filters;

		public FilterManager()
		{
			filters = new ArrayList();
		}

		public void Add(Filter filter)
		{
			filters.Add(filter);
		}

		public void Add(string type, string arg1, string arg2)
		{
			// Filter is a struct, so setting all four fields is enough to use it without new.
			Filter filter;

			filter.created = DateTime.Now;
			filter.type = type;
			filter.arg1 = arg1;
			filter.arg2 = arg2;
			filters.Add(filter);
		}

		public void Add(DateTime created, string type, string arg1, string arg2)
		{
			Filter filter;

			filter.created = created;
			filter.type = type;
			filter.arg1 = arg1;
			filter.arg2 = arg2;
			filters.Add(filter);
		}

		public void Add(string separatedlist)
		{
			// An empty input gives one empty item. The empty-item test below sends it to the
			// old-format path, where no group of three fits, so nothing is added.
			string[] items = separatedlist.Split(';');
			if (items.Length == 0)
			{
				return;
			}
			Filter filter;
			int pos = 0;
			bool newFormat = true;
			// Gammalt format: Typ;Arg1;Arg2 ...
			// Nytt format:    Datum;Typ;Arg1;Arg2 ...
			IFormatProvider iFormatProvider = new System.Globalization.CultureInfo("sv-SE", true);
			// The first item decides the format. If it parses as an sv-SE date, the whole string
			// is read as four-field groups; otherwise it is read as three-field groups.
			try
			{
				DateTime.Parse(items[0], iFormatProvider, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
			}
			catch (Exception)
			{
				newFormat = false;
			}
			if (items[0] == "") // Tomt filter i användarfilen kan bita sig mellan två servrar.
			{
				newFormat = false;
			}
			if (!newFormat)
			{
				// Reads whole groups of three and ignores trailing items that don't fill a group.
				// With 7 items, groups start at 0 and 3, and item 6 is dropped. Each filter gets
				// the current time, so ToString later writes it out with today's date.
				while (pos < items.Length - 2)
				{
					filter.created = DateTime.Now;
					filter.type = items[pos++];
					filter.arg1 = items[pos++];
					filter.arg2 = items[pos++];
					filters.Add(filter);
				}
				return;
			}
			// Steps through groups of four in the same way. With 9 items, groups start at 0 and 4,
			// and the last item is dropped.
			while (pos < items.Length - 3)
			{
				try
				{
					// A date that fails to parse does not drop the filter; the filter is stamped
					// with the current time instead.
					filter.created = Convert.ToDateTime(items[pos++], iFormatProvider);
				}
				catch (Exception)
				{
					filter.created = DateTime.Now;
				}
				filter.type = items[pos++];
				filter.arg1 = items[pos++];
				filter.arg2 = items[pos++];
				// Filters expire FILTER_AUTODELETE_DAYS (120) days after creation and are dropped on
				// load; one made 121 days ago is not re-added.
				DateTime dt = filter.created.AddDays(Constants.FILTER_AUTODELETE_DAYS);
				if (dt > DateTime.Now)
				{
					filters.Add(filter);
				}
			}
		}

		public int Count()
		{
			return filters.Count;
		}

		/// <summary>
		/// The index is zero-based. Out of range, it returns an invented filter of type "error"
		/// instead of throwing.
		/// </summary>
		public Filter Get(int n)
		{
			if (n < 0 || n >= filters.Count)
			{
				Filter f;
				f.type = "error";
				f.created = DateTime.Now;
				f.arg1 = "Fel i FilterManager.Get";
				f.arg2 = "Kontakta Dalsanor";
				return f;
			}
			return (Filter)filters[n];
		}

		/// <summary>
		/// Returns true as soon as any filter matches, which means the document is to be hidden.
		/// Filter types other than the three below never match.
		/// </summary>
		public bool Match(Header h)
		{
			foreach (Filter f in filters)
			{
				switch (f.type)
				{
					case "ärende":
					{
						// The subject must equal arg1 exactly, including case.
						if (f.arg1 == h.subject)
						{
							return true;
						}
						break;
					}
					case "diskussion":
					{
						// arg1 holds the discussion number as text and is converted on every call.
						if (Util.StringToInt(f.arg1) == h.discussionId)
						{
							return true;
						}
						break;
					}
					case "anvmöte":
					{
						// Matches when the author equals arg1 and every receiver equals arg2. A
						// document with no receivers matches on the author alone, since the loop
						// never clears sameconference. One with receivers "a" and "b" can never
						// match.
						if (f.arg1 != h.author)
						{
							break;
						}
						bool sameconference = true;
						for (int i=0 ; i<h.receivers.Count ; ++i)
						{
							if ((string)h.receivers[i] != f.arg2)
							{
								sameconference = false;
								break;
							}
						}
						if (sameconference)
						{
							return true;
						}
						break;
					}
					default:
					{
						break;
					}
				}
			}
			return false;
		}

		public bool Match(SessionData sessiondata, int docnum)
		{
			Document doc = Db.GetHeader(sessiondata, docnum);
			if (doc == null) // Dokumentet finns inte, så att vi inte kan hämta det får vi inte "idle" i prompten... KOM konstigheter
			{
				return true;
			}
			return Match(doc.header);
		}

		/// <summary>
		/// Keeps the document numbers that no filter matches, in their original order. Documents
		/// whose header cannot be fetched count as matched and are dropped. If nothing is dropped,
		/// the same array instance is returned rather than a copy. Example: [5, 7, 9] with 7
		/// matched gives a new array [5, 9].
		/// </summary>
		public int[] FilterList(SessionData sessiondata, int[] list)
		{
			if (list == null || list.Length == 0)
			{
				return new int[0];
			}
			ArrayList newlist = new ArrayList();
			for (int i=0 ; i<list.Length ; ++i)
			{
				if (!Match(sessiondata, list[i]))
				{
					newlist.Add(list[i]);
				}
			}
			if (list.Length == newlist.Count)
			{
				return list;
			}
			else
			{
				int[] newarray = new int[newlist.Count];
				for (int i=0 ; i<newlist.Count ; ++i)
				{
					newarray[i] = (int)newlist[i];
				}
				return newarray;
			}
		}

		public string GetFilterAsString(int n)
		{
			if (n < 1 || n > filters.Count)
			{
				return "Ogiltigt filternummer.";
			}
			Filter f = (Filter)filters[n-1];
			return "Datum=" + f.created.ToShortDateString() + "; Typ=" + f.type + "; Arg1=" + f.arg1 + "; Arg2=" + f.arg2;
		}

		/// <summary>
		/// n is one-based, and 0 is a special value that clears every filter.
		/// </summary>
		public bool Remove(int n)
		{
			if (n == 0)
			{
				filters.Clear();
				return true;
			}
			if (n < 1 || n > filters.Count)
			{
				return false;
			}
			filters.RemoveAt(n-1);
			return true;
		}

		public override string ToString() 
		{
			string str = "";
			if (filters.Count == 0)
			{
				return str;
			}
			for (int i=0 ; i<filters.Count ; ++i)
			{
				// Produces the new four-field format read back by Add(string). Dates use the sv-SE
				// short format that the parse test above expects.
				str += ((Filter)filters[i]).created.ToString("d", new System.Globalization.CultureInfo("sv-SE", true)) + ";" + ((Filter)filters[i]).type + ";" + ((Filter)filters[i]).arg1 + ";" + ((Filter)filters[i]).arg2;
				// The separator goes only between filters, so two filters give eight fields and no
				// trailing semicolon.
				if (i != filters.Count-1)
				{
					str += ";";
				}
			}
			return str;
		}
	}
}
