/*
 * Carries out the conference commands: creating, deleting and editing a conference, moving one
 * within the user's member list, and listing or changing the rights users hold in it. Most
 * commands take a conference name from sessiondata.parameters or a prompt and turn it into an ezid
 * through parseConferenceName. That helper writes its own error message and returns null, so
 * callers only need to return. askConferenceType is shared by creation and editing, and keeps
 * asking until it gets a valid type or an empty answer. When the database accepts a change, the
 * commands also update the in-memory session state (user.members, awaitconferencelist,
 * currentconf) so it matches.
 */
using System;
using System.Collections;

namespace RalsaTec
{
	public partial class Dispatcher
	{
		// The conference types, numbered as "lista möten" marks them.
		private static readonly int[] conferenceTypes = { 0, 1, 3, 5, 7, 15 };

		/// <summary>
		/// The ezid of the conference that name matches; null, after telling why, when it
		/// matches none or several.
		/// </summary>
		private static string parseConferenceName(SessionData sessiondata, string name)
		{
			// ParseName answers with the literal strings "nomatch" and "ambigous" instead of an
			// id, so both must be checked here before the result can be used as an ezid.
			string confid = sessiondata.parser.ParseName(name, Parser.MATCH_CONFERENCENAME);
			if (confid == "nomatch")
			{
				sessiondata.userio.WriteLine("Okänt mötesnamn.");
				return null;
			}
			if (confid == "ambigous")
			{
				sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
				return null;
			}
			return confid;
		}

		/// <summary>
		/// Lets the user pick a conference type; -1 when the answer is empty.
		/// </summary>
		private static int askConferenceType(SessionData sessiondata, int current)
		{
			IUserIO io = sessiondata.userio;

			io.WriteLine("Mötestyper:");
			// Each allowed type is printed with its long description so the user can choose from
			// the list below.
			foreach (int t in conferenceTypes)
			{
				io.WriteLine("{0,3}) {1}", t, Util.PermissionToLongString(t));
			}
			while (true)
			{
				// The caller's current value is offered as the default answer, and two characters
				// are enough for the largest type, 15.
				string line = io.GetLine("pil", "Mötestyp: ", current.ToString(), 2);
				// An empty answer is the only way to leave without a valid type; callers treat -1
				// as a cancel.
				if (line == "")
					return -1;
				int type = Util.StringToInt(line);
				// Only values in the table are accepted; for example "4" prints the message and
				// the prompt repeats.
				if (Array.IndexOf(conferenceTypes, type) >= 0)
					return type;
				io.WriteLine("Felaktigt värde. Giltiga värden är 0, 1, 3, 5, 7 och 15.");
			}
		}

		// 'skapa möte <namn>'
		public static void cmdCreateConference(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			User user = sessiondata.user;
			string name = sessiondata.parameters;

			// The count of conferences created today starts over on a new day.
			if (user.lastconfcreateddate.Date != DateTime.Today)
				user.confscreatedtoday = 0;
			// A ratio of 0 or less turns the daily limit off. With a ratio of 3, a user who has
			// created 3 conferences today is refused before any name is asked.
			if (sessiondata.systemValues.confCreationRatio > 0 &&
				user.confscreatedtoday >= sessiondata.systemValues.confCreationRatio)
			{
				io.WriteLine("Du har redan skapat {0} möten idag.", user.confscreatedtoday);
				return;
			}

			if (name == "")
				name = io.GetLine("pl", "Mötesnamn: ", Constants.MAX_CONFERENCENAMELEN);
			// The trim comes after the prompt, so an answer of only spaces also cancels.
			name = name.Trim();
			if (name == "")
				return;
			// A name given on the command line is not limited by the prompt's length, so it is
			// checked here.
			if (name.Length > Constants.MAX_CONFERENCENAMELEN)
			{
				io.WriteLine("Mötesnamnet får vara högst {0} tecken.", Constants.MAX_CONFERENCENAMELEN);
				return;
			}
			// IdFromName looks up users as well as conferences, so a name already held by a user
			// is refused too.
			if (Db.IdFromName(sessiondata, name) != null)
			{
				io.WriteLine("Det finns redan ett möte eller en användare med det namnet.");
				return;
			}

			// The current conference is offered as parent; an empty answer creates the
			// conference at the top level.
			string current = "";
			// From the mailbox no default parent is offered; the prompt then starts empty.
			if (!Db.IsUserEzid(sessiondata, sessiondata.currentconf))
				current = Db.NameFromId(sessiondata, sessiondata.currentconf);
			string parentname = io.GetLine("pil", "Skapa mötet under: ", current, Constants.MAX_CONFERENCENAMELEN).Trim();
			// The root object is the parent whenever the answer is empty.
			string parent = sessiondata.rootobject.ezid;
			if (parentname != "")
			{
				parent = parseConferenceName(sessiondata, parentname);
				if (parent == null)
					return;
			}

			// READ_WRITE is offered as the default type for a new conference.
			int type = askConferenceType(sessiondata, ConferencePermissions.READ_WRITE);
			if (type == -1)
				return;

			// CreateConference returns null on failure and the new ezid on success.
			string confid = Db.CreateConference(sessiondata, name, parent, type);
			if (confid == null)
			{
				io.WriteLine("Kunde inte skapa mötet.");
				return;
			}
			io.WriteLine("Mötet {0} är skapat.", name);

			// The counter and date change only after a successful creation; the date check at the
			// top resets the counter on a later day.
			user.confscreatedtoday++;
			user.lastconfcreateddate = DateTime.Now;

			// The creator becomes a member at once, as "medlem" would make him.
			if (!Util.IsMember(sessiondata, confid) && Db.JoinConference(sessiondata, confid) != -1)
			{
				// The local member list grows by one only when the database join did not return
				// -1, so user.members stays in step with the stored membership.
				string[] members = new string[user.members.Length + 1];
				user.members.CopyTo(members, 0);
				members[user.members.Length] = confid;
				user.members = members;
			}
			// The user is saved even when the join failed, so the new daily counter and date are
			// kept.
			Db.SaveUser(sessiondata);
		}

		// 'radera möte <möte>'
		public static void cmdDeleteConference(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters;

			// Unlike creation, the name here is not trimmed before it is parsed.
			if (param == "")
				param = io.GetLine("pl", "Radera möte: ", Constants.MAX_CONFERENCENAMELEN);
			if (param == "")
				return;

			string confid = parseConferenceName(sessiondata, param);
			if (confid == null)
				return;
			// The mailbox is refused before the conference is fetched.
			if (Db.IsUserEzid(sessiondata, confid))
			{
				io.WriteLine("Du kan inte radera din brevlåda");
				return;
			}

			Conference conf = Db.GetConference(sessiondata, confid);
			if (conf == null)
			{
				io.WriteLine("Kunde inte hämta mötet.");
				return;
			}
			// The creator may always delete; anyone else needs ALL permission in the conference.
			if (conf.creator != sessiondata.user.ezid && !Db.HasPermission(sessiondata, confid, ConferencePermissions.ALL))
			{
				io.WriteLine("Du har inte rätt att radera mötet {0}.", conf.name);
				return;
			}
			// A conference with subconferences is refused, so only leaves of the tree can be
			// deleted.
			if (conf.childcount > 0)
			{
				io.WriteLine("Mötet {0} har undermöten och kan inte raderas.", conf.name);
				return;
			}

			io.WriteLine("Radera mötet '{0}'", conf.name);
			// Only "JA" in capitals confirms; "ja" or any other answer cancels.
			string choice = io.GetLine("pl", "Är du riktigt säker, skriv JA: ", 8);
			if (choice != "JA")
			{
				io.WriteLine("Inget hände.");
				return;
			}
			// A nonzero result means the deletion failed, and the local state is left alone.
			if (Db.DeleteConference(sessiondata, confid) != 0)
			{
				io.WriteLine("Raderingen misslyckades.");
				return;
			}
			io.WriteLine("Mötet raderat.");

			// ArrayList.Remove is a no-op when the id is absent, so users who were not members are
			// handled the same way.
			ArrayList members = new ArrayList(sessiondata.user.members);
			members.Remove(confid);
			sessiondata.user.members = (string[])members.ToArray(typeof(string));
			sessiondata.awaitconferencelist.Remove(confid);

			// The deleted conference cannot stay current: the mailbox is, unless another
			// conference has unread texts.
			if (confid == sessiondata.currentconf)
			{
				// The reply stack and the unread list refer to the deleted conference, so both are
				// cleared before moving on.
				sessiondata.currentconf = sessiondata.user.ezid;
				sessiondata.replystack.Clear();
				sessiondata.unreadlist = null;
				cmdNextConference(sessiondata, false);
			}
		}

		// 'ändra möte <möte>'
		public static void cmdUpdateConference(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			// Without an argument the command edits the current conference.
			string confid = sessiondata.currentconf;
			string line;

			if (sessiondata.parameters != "")
			{
				confid = parseConferenceName(sessiondata, sessiondata.parameters);
				if (confid == null)
					return;
			}
			if (Db.IsUserEzid(sessiondata, confid))
			{
				io.WriteLine("Du kan inte ändra en brevlåda.");
				return;
			}

			// The menu repeats after each change, with the conference fetched anew; an empty
			// answer leaves the command.
			while (true)
			{
				// Fetching inside the loop makes the menu show what the previous choice saved.
				Conference conf = Db.GetConference(sessiondata, confid);
				if (conf == null)
				{
					io.WriteLine("Kunde inte hämta mötet.");
					return;
				}
				// The creator may always edit; anyone else needs EDITCONFINFO.
				if (conf.creator != sessiondata.user.ezid && !Db.HasPermission(sessiondata, confid, PermissionType.EDITCONFINFO))
				{
					io.WriteLine("Du har inte rätt att ändra mötet {0}.", conf.name);
					return;
				}

				// Keywords are joined with ", " and case 3 splits on commas, so accepting the
				// default leaves them unchanged.
				string keywords = conf.keywords == null ? "" : String.Join(", ", conf.keywords);
				// An empty or null replyConf means comments go to the same conference.
				string replyname = (conf.replyConf == null || conf.replyConf == "") ? "" : Db.NameFromId(sessiondata, conf.replyConf);

				io.WriteLine("Ändra möte {0}:", conf.name);
				io.NewLine();
				io.WriteLine("1. Namn: {0}", conf.name);
				io.WriteLine("2. Typ: {0}", Util.PermissionToLongString(conf.defaultpermission));
				io.WriteLine("3. Nyckelord: {0}", keywords);
				io.WriteLine("4. Kommentarsmöte: {0}", replyname == "" ? "(samma möte)" : replyname);
				io.WriteLine("5. Presentation");
				io.NewLine();

				// One character is read; a digit outside 1-5 matches no case and the menu is shown
				// again.
				line = io.GetLine("pl", "Välj 1-5: ", 1);
				if (line == "")
					return;
				io.NewLine();

				switch (line.Trim())
				{
					case "1":
						string name = io.GetLine("pil", "Nytt namn: ", conf.name, Constants.MAX_CONFERENCENAMELEN).Trim();
						// An empty answer or the unchanged name skips the database call.
						if (name == "" || name == conf.name)
							break;
						string other = Db.IdFromName(sessiondata, name);
						// A match that is this conference itself is not counted as a clash.
						if (other != null && other != confid)
						{
							io.WriteLine("Det finns redan ett möte eller en användare med det namnet.");
							break;
						}
						if (Db.SetConferenceName(sessiondata, confid, name) == 0)
							io.WriteLine("Mötet heter nu {0}.", name);
						else
							io.WriteLine("Kunde inte byta namn på mötet.");
						break;

					case "2":
						int type = askConferenceType(sessiondata, conf.defaultpermission);
						// A cancel or an unchanged type makes no database call.
						if (type == -1 || type == conf.defaultpermission)
							break;
						if (Db.SetConferencePermission(sessiondata, confid, type) == 0)
							io.WriteLine("Mötet är nu {0}.", Util.PermissionToLongString(type));
						else
							io.WriteLine("Kunde inte ändra mötestypen.");
						break;

					case "3":
						// Input is split on commas and blank pieces are dropped; for example "a,
						// ,b," becomes ["a", "b"].
						line = io.GetLine("pil", "Nyckelord: ", keywords, 132);
						ArrayList words = new ArrayList();
						foreach (string w in line.Split(','))
						{
							if (w.Trim() != "")
								words.Add(w.Trim());
						}
						conf.keywords = (string[])words.ToArray(typeof(string));
						Db.SetConferenceProperties(sessiondata, conf);
						io.WriteLine("Nyckelorden ändrade.");
						break;

					case "4":
						line = io.GetLine("pil", "Kommentarsmöte: ", replyname, Constants.MAX_CONFERENCENAMELEN).Trim();
						if (line == "")
						{
							// An empty answer clears the reply conference, which sends comments
							// back to this conference.
							conf.replyConf = "";
						}
						else
						{
							string reply = parseConferenceName(sessiondata, line);
							// An unknown or ambiguous name returns to the menu without saving
							// anything.
							if (reply == null)
								break;
							conf.replyConf = reply;
						}
						Db.SetConferenceProperties(sessiondata, conf);
						if (conf.replyConf == "")
							io.WriteLine("Kommentarer hamnar nu i samma möte.");
						else
							io.WriteLine("Kommentarer hamnar nu i {0}.", Db.NameFromId(sessiondata, conf.replyConf));
						break;

					case "5":
						// cmdChangePresentation reads its target from sessiondata.parameters, so
						// the conference name is placed there first.
						sessiondata.parameters = conf.name;
						cmdChangePresentation(sessiondata);
						break;
				}
				io.NewLine();
			}
		}

		/// <summary>
		/// Moves a conference to the front of the user's member list, or to the 1-based place
		/// given after a comma. If the user was not a member, it is added there.
		/// </summary>
		public static void cmdPrioritise(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			string input = sessiondata.parameters;
			int place = 1;

			// The place follows the last comma; for example "abc, 3" gives place 3 and the name
			// "abc".
			int comma = input.LastIndexOf(',');
			if (comma >= 0)
			{
				place = Util.StringToInt(input.Substring(comma + 1));
				input = input.Substring(0, comma).Trim();
				// Places below 1, including 0, are refused.
				if (place < 1)
				{
					io.WriteLine("Felaktig plats.");
					return;
				}
			}

			if (input == "")
				input = Db.NameFromId(sessiondata, sessiondata.currentconf);
			if (input == "")
				input = io.GetLine("pl", "Möte att prioritera: ", Constants.MAX_CONFERENCENAMELEN);
			if (input == "")
				return;

			string ezid = parseConferenceName(sessiondata, input);
			if (ezid == null)
				return;

			// The mailbox is refused because it is the user's own ezid.
			if (sessiondata.user.ezid == ezid)
			{
				io.WriteLine("Du kan inte prioritera din brevlåda.");
				return;
			}

			// The old array is kept so it can be restored if the database call fails.
			string[] old = sessiondata.user.members;
			ArrayList members = new ArrayList(old);
			// Membership is recorded before the removal, because it decides which message is
			// printed at the end.
			bool member = members.Contains(ezid);
			members.Remove(ezid);
			// The place is clamped to the end of the list. With 5 other conferences, place 9
			// becomes 6, so the conference is appended.
			if (place > members.Count + 1)
				place = members.Count + 1;
			// place is 1-based, so it is converted to a 0-based index here.
			members.Insert(place - 1, ezid);
			sessiondata.user.members = (string[])members.ToArray(typeof(string));

			if (Db.PrioritiseConference(sessiondata, sessiondata.user.ezid, ezid) == -1)
			{
				// On failure the earlier list is restored so the session matches the database
				// again.
				sessiondata.user.members = old;
				io.WriteLine("Anropet till Db.PrioritiseConference() misslyckades.");
				return;
			}

			if (member)
				io.WriteLine("Du har prioriterat {0}.", Db.NameFromId(sessiondata, ezid));
			else
				io.WriteLine("Du har blivit medlem i och prioriterat {0}.", Db.NameFromId(sessiondata, ezid));
		}

		// 'lista rättigheter <möte>'
		public static void cmdListRights(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			string confid = sessiondata.currentconf;

			if (sessiondata.parameters != "")
			{
				confid = parseConferenceName(sessiondata, sessiondata.parameters);
				if (confid == null)
					return;
			}

			Conference conf = Db.GetConference(sessiondata, confid);
			Permission[] rights = Db.GetConferenceRights(sessiondata, confid);
			// If either the conference or its rights list cannot be fetched, the command stops.
			if (conf == null || rights == null)
			{
				io.WriteLine("Kunde inte hämta mötet.");
				return;
			}
			string confname = Db.NameFromId(sessiondata, confid);
			// An empty rights list means only the conference's default type applies.
			if (rights.Length == 0)
			{
				io.WriteLine("Inga särskilda rättigheter i {0}.", confname);
				return;
			}

			io.WriteLine("Rättigheter i {0} ({1}):", confname, Util.PermissionToLongString(conf.defaultpermission));
			io.WriteLine("(+ = status, l = läsa, s = skriva, a = administrera)");
			io.NewLine();
			Array.Sort(rights, new cmpRights());
			// The listing stops as soon as the user breaks it.
			for (int i = 0; i < rights.Length && !io.userbreak; i++)
			{
				io.WriteLine(" {0}  {1}", Util.PermissionToShortString(rights[i].permission), Db.NameFromId(sessiondata, rights[i].ezid));
			}
		}

		// 'ändra rättigheter <användare>'
		public static void cmdUpdateRights(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			string argument = sessiondata.parameters;
			string confid = sessiondata.currentconf;

			Conference conf = Db.GetConference(sessiondata, confid);
			if (conf == null)
			{
				io.WriteLine("Kunde inte ladda mötet.");
				return;
			}
			// Unlike cmdUpdateConference, being the creator is not enough here; EDITCONFINFO is
			// required.
			if (!Db.HasPermission(sessiondata, confid, PermissionType.EDITCONFINFO))
			{
				io.WriteLine("Du har inte rätt att ändra rättigheter för mötet.");
				return;
			}

			if (argument == "")
				argument = io.GetLine("pl", "Ändra rättigheter för användare: ", 40);
			if (argument == "")
				return;

			// Only user names are matched, so a conference name is reported as unknown.
			string ezid = sessiondata.parser.ParseName(argument, Parser.MATCH_USERNAME);
			if (ezid == "nomatch")
			{
				io.WriteLine("Okänt namn");
				return;
			}
			if (ezid == "ambigous")
			{
				io.WriteLine("Flertydigt namn");
				return;
			}
			string name = Db.NameFromId(sessiondata, ezid);
			string confname = Db.NameFromId(sessiondata, confid);

			// Without rights of his own the user has the conference's default.
			int level = conf.defaultpermission;
			Permission[] rights = Db.GetConferenceRights(sessiondata, confid);
			// Every entry is checked and the last one for this user wins; a null list leaves the
			// default in place.
			for (int i = 0; rights != null && i < rights.Length; i++)
			{
				if (rights[i].ezid == ezid)
					level = rights[i].permission;
			}
			string current = Util.PermissionToShortString(level);
			io.WriteLine("Nuvarande rättigheter för {0} i {1}: {2}", name, confname, current);

			// The answer is lowercased, so "L" counts as "l". Four characters fit "+lsa".
			string answer = io.GetLine("pil", "Nya rättigheter (+lsa): ", current, 4).Trim().ToLower();
			// An empty answer or one equal to the shown level changes nothing.
			if (answer == "" || answer == current)
				return;

			// A number is taken as it is; otherwise each letter adds its right.
			if (Char.IsDigit(answer[0]))
			{
				// A number is used as it is and is checked against the range below.
				level = Util.StringToInt(answer);
			}
			else
			{
				// Each letter ORs in its right, so repeated letters do no harm and order does not
				// matter.
				level = 0;
				foreach (char c in answer)
				{
					switch (c)
					{
						case '+':
							level |= (int)ConferenceAccess.STATUS_PERMISSION;
							break;
						case 'l':
							level |= (int)ConferenceAccess.READ_PERMISSION;
							break;
						case 's':
							level |= (int)ConferenceAccess.WRITE_PERMISSION;
							break;
						case 'a':
							level |= (int)ConferenceAccess.ADMIN_PERMISSION;
							break;
						case '-':
							// '-' adds nothing and is accepted.
							break;
						default:
							// Any other character marks the answer invalid, and the loop stops at
							// once.
							level = -1;
							break;
					}
					if (level == -1)
						break;
				}
			}
			// Only levels 0 to 15 are stored; the -1 from an unknown letter fails here.
			if (level < 0 || level > 15)
			{
				io.WriteLine("Felaktiga rättigheter.");
				return;
			}

			// UpdateRights returns 0 on success.
			if (Db.UpdateRights(sessiondata, confid, ezid, level) == 0)
				io.WriteLine("Rättigheter ändrade för {0} i {1}.", name, confname);
			else
				io.WriteLine("Kunde inte ändra rättigheter för {0} i {1}.", name, confname);
		}
	}
}
