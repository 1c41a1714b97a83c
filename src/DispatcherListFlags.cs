/*
 * Prints the user's flags with their on/off state. cmdListFlags calls printFlags for seven
 * categories in a fixed order, each under a colored heading with a blank line between them, and
 * stops between categories once the user breaks. cmdListFlagsOld prints every flag in one
 * name-sorted list, with no headings and no break checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace RalsaTec
{
	public partial class Dispatcher
	{
		// Print the user flags of one category, sorted by name, with their current state
		public static void printFlags (SessionData sessiondata, int category, string name)
		{
			// Each flag in the category is collected with its index as well as its name, so its
			// state can still be read by position after sorting.
			ArrayList al = new ArrayList();
			for (int i = 0; i < sessiondata.user.FlagCount(); i++)
			{
				if (sessiondata.user.flagnames[i].category == category)
					al.Add(new Dispatcher.SortList(i, sessiondata.user.flagnames[i].name));
			}
			// The entries are sorted with cmpSortList; they are boxed in the ArrayList and cast
			// back when read.
			al.Sort(new Dispatcher.cmpSortList());

			Term.setColor(sessiondata, sessiondata.user.colors.get((int)Colors.NAME_COLOR));
			sessiondata.userio.WriteLine(name);
			Term.setColor(sessiondata, sessiondata.user.colors.get((int)Colors.LINE_NAME_COLOR));

			for (int i = 0; i < al.Count && !sessiondata.userio.userbreak; i++)
			{
				Term.setColor(sessiondata, sessiondata.user.colors.get((int)Colors.FLAG_VALUE_COLOR));
				// The state is read through the flag's original index, not its position in the
				// sorted list.
				if (sessiondata.user.Flag(((Dispatcher.SortList)al[i]).index))
					sessiondata.userio.Write("På  ");
				else
					sessiondata.userio.Write("Av  ");
				Term.setColor(sessiondata, sessiondata.user.colors.get((int)Colors.LINE_NAME_COLOR));
				sessiondata.userio.WriteLine(((Dispatcher.SortList)al[i]).str);
			}
		}

		// Command: List Flags (lo)
		public static void cmdListFlags(SessionData sessiondata)
		{
			printFlags(sessiondata, User.FLAG_CATEGORY_READ, "Läsa");
			if (sessiondata.userio.userbreak) return;
			sessiondata.userio.NewLine();
			printFlags(sessiondata, User.FLAG_CATEGORY_WRITE, "Skriva");
			if (sessiondata.userio.userbreak) return;
			sessiondata.userio.NewLine();
			printFlags(sessiondata, User.FLAG_CATEGORY_PRIVACY, "Personlig integritet");
			if (sessiondata.userio.userbreak) return;
			sessiondata.userio.NewLine();
			printFlags(sessiondata, User.FLAG_CATEGORY_MESSAGES, "Meddelanden");
			if (sessiondata.userio.userbreak) return;
			sessiondata.userio.NewLine();
			printFlags(sessiondata, User.FLAG_CATEGORY_PROMPT, "Prompten");
			if (sessiondata.userio.userbreak) return;
			sessiondata.userio.NewLine();
			printFlags(sessiondata, User.FLAG_CATEGORY_MEMBERSHIP, "Medlemsskap");
			if (sessiondata.userio.userbreak) return;
			sessiondata.userio.NewLine();
			printFlags(sessiondata, User.FLAG_CATEGORY_MISC, "Diverse");
		}

		// Command: List Flags (lo)
		public static void cmdListFlagsOld(SessionData sessiondata)
		{
			IUserIO userio = sessiondata.userio;
			User user = sessiondata.user;

			// Sort the array
			SortList[] list = new SortList[user.FlagCount()];
			// The array elements are assigned field by field without construction, which works
			// only when SortList is a value type.
			for (int i = 0; i < user.FlagCount(); i++)
			{
				list[i].index = i;
				list[i].str = user.GetFlagName(i);
			}
			// Sorting with cmpSortList carries the index along with the name.
			Array.Sort(list, new cmpSortList());

			// Print the array
			for (int i = 0; i < user.FlagCount(); i++)
			{
				Term.setColor(sessiondata, sessiondata.user.colors.get((int)Colors.NAME_COLOR));
				if (user.Flag(list[i].index))
					userio.Write("På  ");
				else
					userio.Write("Av  ");
				Term.setColor(sessiondata, sessiondata.user.colors.get((int)Colors.LINE_NAME_COLOR));
				userio.WriteLine(list[i].str);
			}
		}
	}
}
