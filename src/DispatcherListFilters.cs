using System;
using System.Collections.Generic;

namespace RalsaTec
{
	public partial class Dispatcher
	{
		// Command: List Filters (lf)
		public static void cmdListFilters(SessionData sessiondata)
		{
			FilterDataRec[] serverfilters = Db.GetFilterList(sessiondata);
			if (sessiondata.user.filtermanager.Count() == 0 && serverfilters.Length == 0)
			{
				sessiondata.userio.WriteLine("Du har inga filter.");
				return;
			}
			// Filters are numbered from 1, as GetFilterAsString expects; the number is padded to
			// two columns. The filters made by "filtrera", kept by the server, follow on with the
			// next numbers, as "radera filter" counts them.
			for (int i = 0; i < sessiondata.user.filtermanager.Count(); i++)
			{
				string str = (i + 1).ToString().PadLeft(2, ' ') + ") ";
				sessiondata.userio.WriteLine(str + sessiondata.user.filtermanager.GetFilterAsString(i + 1));
			}
			for (int i = 0; i < serverfilters.Length; i++)
			{
				string str = (sessiondata.user.filtermanager.Count() + i + 1).ToString().PadLeft(2, ' ') + ") ";
				sessiondata.userio.WriteLine(str + ServerFilterAsString(sessiondata, serverfilters[i]));
			}
		}
	}
}
