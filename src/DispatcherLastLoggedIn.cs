/*
 * Lists recent logins in one of three ways. A parameter starting with a digit is read as a count,
 * any other text is resolved to a user name, and no parameter lists with a count of 0.
 * Db.GetLastLoggedIn supplies the list. Without a name every entry is printed; with a name only
 * that user's entry is looked up.
 */
using System;

namespace RalsaTec
{
	public partial class Dispatcher
	{
		public static void cmdListLastLoggedIn(SessionData sessiondata)
		{
			string username = sessiondata.parameters.Trim();
			string ezname = null;
			int antal = 0;

			// The first character alone picks the count mode. "12x", or a number beyond int range,
			// still starts with a digit, so Convert throws and the command stops with an error
			// message.
			if (username != null && username != "" && 
				username[0] >= '0' && username[0] <= '9')
			{
				try
				{
					antal = Convert.ToInt32(username);
				}
				catch (Exception)
				{
					sessiondata.userio.WriteLine("Felaktigt antal.");
					return;
				}
			}
			else
			{
				if (username != null && username != "")
				{
					// this ancient code just checks that the name exists.
					string ezid = sessiondata.parser.ParseName(username, Parser.MATCH_USERNAME);

					// ParseName returns the sentinel strings "ambigous" or "nomatch" instead of an
					// id. Any other value is taken as the user's id and turned into the display
					// name that is compared below.
					switch (ezid)
					{
						case "ambigous" :
							sessiondata.userio.WriteLine("Flertydigt användarnamn.");
							return;
						case "nomatch" :
							sessiondata.userio.WriteLine("Det finns ingen sådan användare.");
							return;
						default :
							ezname = Db.NameFromId(sessiondata, ezid);
							break;
					} // switch
				}
			}

			LastLoggedInRec[] list;
			// antal stays 0 unless a count was given, and that includes the case where a name is
			// searched.
			list = Db.GetLastLoggedIn(sessiondata, antal);

			if (list == null)
			{
				sessiondata.userio.WriteLine("Kunde inte hämta lista över senast inloggade.");
				return;
			}

			if (ezname == null)
			{
				sessiondata.userio.WriteLine("Senast inloggade:");
				sessiondata.userio.NewLine();

				for (int i = 0; i < list.Length; i++)
				{
					if (sessiondata.userio.userbreak) break;

					string formattedDate;
					if (sessiondata.user.Flag((int)MiscFlags.SECONDS_TIMESTAMP))
					{
						formattedDate = Util.NiceWriteDate(list[i].date,
							(int) ConvertStyle.DateTimeSeconds);
					}
					else
					{
						formattedDate = Util.NiceWriteDate(list[i].date,
														   (int)
														   ConvertStyle.DateTime);
					}

					// Padding the date to 19 columns keeps the names aligned whichever date format
					// the flag picked.
					formattedDate = formattedDate.PadRight(19, ' ');
					sessiondata.userio.Write(formattedDate);
					Term.setColor(sessiondata, sessiondata.user.colors.get((int)Colors.NAME_COLOR));
					sessiondata.userio.Write("  {0}",
											 list[i].name);
					// Restoring the line color after the name keeps the next date out of the name
					// color.
					Term.setColor(sessiondata, sessiondata.user.colors.get((int)Colors.LINE_NAME_COLOR));
					sessiondata.userio.NewLine();
				}

				sessiondata.userio.NewLine();
				sessiondata.userio.WriteLine("Totalt {0} användare.",
						list.Length);
			}
			else
			{
				bool found = false;
				for (int i = 0; i < list.Length; i++)
				{
					if (sessiondata.userio.userbreak) break;
					// This is an exact, case-sensitive match against the name from Db.NameFromId,
					// and the raw date is written rather than the formatted one.
					if (list[i].name == ezname)
					{
						found = true;
						sessiondata.userio.WriteLine("{0} var senast inloggad {1}.",
							list[i].name,
							list[i].date);
						break;
					}
				}
				// A user break suppresses this line. Otherwise it only means the name is absent
				// from the fetched list.
				if (!found && !sessiondata.userio.userbreak)
				{
					sessiondata.userio.WriteLine("{0} har aldrig varit inloggad.",
						ezname);
				}
			}
		}
	}
}
