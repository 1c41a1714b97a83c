/*
 * Holds the command handlers of the Dispatcher, which the session calls through Dispatch with a
 * parsed command whose func receives the shared SessionData. Each handler reads its argument from
 * sessiondata.parameters, or prompts for one when it is empty, resolves names through the
 * session's Parser and acts through Db and the user's IUserIO. Handlers pass work to one another
 * by writing sessiondata.parameters and calling another handler directly, as cmdAgain, cmdBack and
 * cmdAwaitConference do with cmdRead and cmdGo. Dispatch clears the parameters after every
 * command, so a handler may leave them changed.
 */
namespace RalsaTec
{
	using System;
	using System.Collections;

	public partial class Dispatcher
	{
		/// <summary>
		/// Runs one parsed command and times it. Only commands taking a second or more are written
		/// to the performance log, with the elapsed time given in both ticks and whole
		/// milliseconds.
		/// </summary>
		public static void Dispatch(SessionData sessiondata, ParseCommand cmd)
		{
			DateTime cmdstart = DateTime.Now;
			
			// Clears any Ctrl-C left over from an earlier command, so that loops polling
			// userbreak, such as the one in cmdBack, start out not interrupted.
			sessiondata.userio.userbreak = false;
			cmd.func(sessiondata);

			// Log performance. Resets parameters when done.
			TimeSpan cmdtotaltime = DateTime.Now - cmdstart;
			if (cmdtotaltime.TotalMilliseconds >= 1000)
				Util.LogPerformance(String.Format(
					"user: {0}, cmd: {1}, took {2} ticks ({3} ms)",
					sessiondata.user.name,
					cmd.command.ToString(),
					cmdtotaltime.Ticks,
					(long)cmdtotaltime.TotalMilliseconds));

			// Handlers fill parameters themselves before calling other handlers, so clearing it
			// here keeps those values from reaching the next command typed.
			sessiondata.parameters = "";
		}

		/// <summary>
		/// Adds a conference or user as a normal receiver of a text, by default the last one read.
		/// The name must match exactly one entry, the user needs write permission there, and a
		/// conference that is not open asks for confirmation first.
		/// </summary>
		public static void cmdAddReceiver(SessionData sessiondata)
		{
			string confid;
			
			string param = sessiondata.parameters;
			if (param == "")
			{
				// An empty answer to the prompt aborts the command without any message.
				param = sessiondata.userio.GetLine("pl", "Addera mottagare: ", 64);
				if (param == "")
					return;
			}

			// "text,mottagare" names the text; without a comma it is the last read text.
			int docnum = sessiondata.lastdoc;
			int pos = param.IndexOf(",");
			if (pos != -1)
			{
				// Example: "123, Foo" gives docnum 123 and leaves "Foo" as the name to look up.
				// Only the first comma splits, so any later commas stay in the name.
				docnum = Util.StringToInt(param.Substring(0, pos));
				param = param.Substring(pos + 1).Trim();
			}

			Parser p = sessiondata.parser;
			// ParseName returns either the sentinel strings "nomatch" or "ambigous" or the id of
			// the single match. The default branch therefore relies on no real id being equal to
			// either sentinel.
			string retstr = p.ParseName(param, Parser.MATCH_BOTH);
			switch (retstr)
			{
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
				default:
					confid = retstr;
					break;
			}
			
			if (!Db.HasWritePermission(sessiondata, confid))
			{
				sessiondata.userio.WriteLine("Du har inte skrivrättigheter i {0}.",
											 Db.NameFromId(sessiondata, confid));
				return;
			}

			// The prompt is shown only when the conference is not an open type, and it defaults to
			// "nej", so an empty answer cancels the command.
			if (!(Db.isOpenConferenceType(sessiondata, confid) || Util.getPrompt(sessiondata, String.Format("{0} är inte ett öppet möte, fortsätta? ",Db.NameFromId(sessiondata, confid)), "ja", "nej", false)))
			{
				return;
			}

			// Type RECEIVER adds a normal receiver; -1 is reported as failure, and the message
			// points to text ownership as the likely reason.
			if (Db.AddReceiver(sessiondata, docnum, confid, Receiver.RECEIVER) == -1)
				sessiondata.userio.WriteLine("Misslyckades med att lägga till mottagare, är du skapare av texten?");
			else
				sessiondata.userio.WriteLine("Adderade mottagare {0} till text {1}.", Db.NameFromId(sessiondata, confid), docnum);
		}

		/// <summary>
		/// Works like cmdAddReceiver, but always targets sessiondata.lastdoc. Here a comma is not
		/// treated as a text number, so the whole input is looked up as a name.
		/// </summary>
		public static void cmdAddReceiverCopy(SessionData sessiondata)
		{
			string confid;

			string param = sessiondata.parameters;
			if (param == "")
			{
				param = sessiondata.userio.GetLine("pl", "Addera kopiemottagare: ", 64);
				if (param == "")
					return;
			}

			Parser p = sessiondata.parser;
			string retstr = p.ParseName(param, Parser.MATCH_BOTH);
			switch (retstr)
			{
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
				default:
					confid = retstr;
					break;
			}
			if (!Db.HasWritePermission(sessiondata, confid))
			{
				sessiondata.userio.WriteLine("Du har inte skrivrättigheter i {0}.",
											 Db.NameFromId(sessiondata, confid));
				return;
			}

			if (!(Db.isOpenConferenceType(sessiondata, confid) || Util.getPrompt(sessiondata, String.Format("{0} är inte ett öppet möte, fortsätta? ",Db.NameFromId(sessiondata, confid)), "ja", "nej", false)))
			{
				return;
			}


			// Type CC adds a copy receiver to the last read text.
			if (Db.AddReceiver(sessiondata, sessiondata.lastdoc, confid, Receiver.CC) == -1)
				sessiondata.userio.WriteLine("Misslyckades med att lägga till kopiemottagare, är du skapare av texten?");
			else
				sessiondata.userio.WriteLine("Adderade kopiemottagare {0} till text {1}.", Db.NameFromId(sessiondata, confid), sessiondata.lastdoc);
		}

		/// <summary>
		/// Attaches the last read text to a conference as an FAQ entry. Whether this is allowed is
		/// left to Db.AddReceiver, and its -1 result is reported to the user as a likely missing
		/// admin right.
		/// </summary>
		public static void cmdAddFaq(SessionData sessiondata)
		{
			string confid;

			string param = sessiondata.parameters;
			if (param == "")
			{
				param = sessiondata.userio.GetLine("pl", "Addera faq: ", 64);
				if (param == "")
					return;
			}

			Parser p = sessiondata.parser;
			string retstr = p.ParseName(param, Parser.MATCH_BOTH);
			switch (retstr)
			{
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
				default:
					confid = retstr;
					break;
			}
			// Receiver type FAQ marks an FAQ entry; unlike the receiver commands, the write
			// permission and open meeting checks are not made here.
			if (Db.AddReceiver(sessiondata, sessiondata.lastdoc, confid, Receiver.FAQ) == -1)
				sessiondata.userio.WriteLine("Misslyckades med att lägga till faq, har du admin-rättigheter i mötet?");
			else
				sessiondata.userio.WriteLine("Adderade faq {0} till text {1}.", Db.NameFromId(sessiondata, confid), sessiondata.lastdoc);
		}

		/// <summary>
		/// Gives a named user ConferencePermissions.READ_WRITE in the current conference. The
		/// caller must hold ConferencePermissions.ALL there, and this is checked before any name is
		/// asked for, so a user without rights is never prompted.
		/// </summary>
		public static void cmdAddRights(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters;
			// The loaded conference is used only as an existence check; later steps work with the
			// currentconf id alone.
			Conference conf = Db.GetConference(sessiondata, sessiondata.currentconf);
			if (conf == null)
			{
				io.WriteLine("Kunde inte ladda mötet.");
				return;
			}
			if (!Db.HasPermission(sessiondata, sessiondata.currentconf, ConferencePermissions.ALL))
			{
				io.WriteLine("Du har inte rätt att addera rättigheter för mötet.");
				return;
			}
			if (param == "")
			{
				param = sessiondata.userio.GetLine("pl", "Addera rättigheter för användare: ", 40);
				if (param == "")
					return;
			}

			Parser p = sessiondata.parser;
			// MATCH_USERNAME limits the lookup to users, so a conference name gives "nomatch" here
			// rather than an id.
			string retstr = p.ParseName(param, Parser.MATCH_USERNAME);
			// Check retured string
			if (retstr == "nomatch")
			{
				io.WriteLine("Okänt namn");
				return;
			}
			if (retstr == "ambigous")
			{
				io.WriteLine("Flertydigt namn");
				return;
			}
			string ezid = retstr;

			// Granting rights to oneself is stopped when one already has ConferencePermissions.ALL,
			// which is always true here given the check above.
			if (ezid == sessiondata.user.ezid && Db.HasPermission(sessiondata, sessiondata.currentconf, ConferencePermissions.ALL))
			{
				sessiondata.userio.WriteLine("Du har redan admin-rättigheter, avbryter...");
				return;
			}
			// ConferencePermissions.READ_WRITE is written for the chosen user; UpdateRights returning 0 is
			// taken as success.
			if (Db.UpdateRights(sessiondata, sessiondata.currentconf, ezid, ConferencePermissions.READ_WRITE) == 0)
				io.WriteLine("Rättigheter adderade för {0} i {1}.", Db.NameFromId(sessiondata, ezid), Db.NameFromId(sessiondata, sessiondata.currentconf));
			else
				io.WriteLine("Kunde inte ge {0} rättigheter i {1}.", Db.NameFromId(sessiondata, ezid), Db.NameFromId(sessiondata, sessiondata.currentconf));
		}

		/// <summary>
		/// Shows the last read text again by handing its number to cmdRead as if the user had typed
		/// it. A lastdoc of zero or less means nothing has been read yet in this session.
		/// </summary>
		public static void cmdAgain(SessionData sessiondata)
		{
			if (sessiondata.lastdoc <= 0)
			{
				sessiondata.userio.WriteLine("Du har inte läst någon text ännu.");
				return;
			}
			sessiondata.parameters = sessiondata.lastdoc.ToString();
			cmdRead(sessiondata);
		}

		/// <summary>
		/// Lists, adds, updates or removes the user's aliases, stored as name/content pairs in
		/// sessiondata.user.aliases. Name and content are split at the first space; a single word
		/// removes the alias with that name.
		/// </summary>
		public static void cmdAlias(SessionData sessiondata)
		{
			// The raw unparsed command line is used because alias content must be kept exactly as
			// typed. Everything up to the first space, which is the command word itself, is
			// dropped. Example: "alias hej hello world" leaves "hej hello world".
			string cmd = sessiondata.unparsedcommand.TrimStart(' ');
			int end = cmd.IndexOf(' ');
			if (end >= 0)
			{
				cmd = cmd.Remove(0, end+1).Trim();
			} else
			{
				cmd = "";
			}

			if (cmd == "")
			{
				sessiondata.userio.WriteLine("Kommandot alias lägger upp ett alias för dina inmatningar");
				sessiondata.userio.WriteLine("\"Alias <ord> <text att byta ord mot>\" ger ett fritext-alias");
				sessiondata.userio.WriteLine("\"Alias ^<ord> <text att byta ord mot>\" gäller bara först på raden");
				sessiondata.userio.WriteLine("\"Alias &<ord> <kommando>\" skapar ett alias till ett kommando");
				sessiondata.userio.WriteLine("\"Alias <ord>\" för att ta bort ett alias");
				sessiondata.userio.NewLine();
				sessiondata.userio.WriteLine("OBS!!! <ord> som innehåller '_' kommer automatiskt att expanderas till ' '");
				sessiondata.userio.NewLine();
				if (sessiondata.user.aliases.Length == 0)
				{
					sessiondata.userio.WriteLine("Du har för närvarande inga alias definierade");
					return;
				}
				sessiondata.userio.WriteLine("Du har följande alias definierade");
				foreach(Alias alias in sessiondata.user.aliases)
					sessiondata.userio.WriteLine("{0} - {1}", alias.name, alias.content);
				return;
			}

			end = cmd.IndexOf(' ');
			// This test is end > 0 rather than end >= 0, but after Trim the remaining text cannot
			// start with a space. Any space here therefore separates the name from its content.
			if (end > 0)
			{
				// Add alias or update alias
				string name = cmd.Substring(0,end);
				string content = cmd.Remove(0,end+1);
				// The replacement runs only when the first underscore is past position 0. For
				// example, "god_natt" becomes "god natt", while "_x_y" is kept unchanged.
				if (name.IndexOf('_') > 0)
					name = name.Replace('_', ' ');

				// The test is whether the name is a substring of "alias", not whether it equals
				// it. Names such as "al", "lia" or "s" are therefore refused too. The two checks
				// below do the same for "^alias" and "&alias".
				if("alias".IndexOf(name.Trim().ToLower()) >= 0)
				{
					sessiondata.userio.WriteLine("Du kan inte göra ett alias som krockar med 'alias'.");
					return;
				}
				if("^alias".IndexOf(name.Trim().ToLower()) >= 0)
				{
					sessiondata.userio.WriteLine("Du kan inte göra ett alias som krockar med '^alias'.");
					return;
				}
				if("&alias".IndexOf(name.Trim().ToLower()) >= 0)
				{
					sessiondata.userio.WriteLine("Du kan inte göra ett alias som krockar med '&alias'.");
					return;
				}
				for(int x = 0; x < sessiondata.user.aliases.Length; x ++)
				{
					// Names are compared as typed, as the Parser applies them.
					if (sessiondata.user.aliases[x].name == name)
					{
						// Update alias
						sessiondata.user.aliases[x].content = content;
						sessiondata.userio.WriteLine("Alias '{0}' uppdaterat.", name);
						// Command aliases, marked by a leading "&", are rebuilt into a new Parser
						// made from the session, so the change applies to the next command typed.
						if(name.StartsWith("&"))
							sessiondata.parser = new Parser(sessiondata);
						return;
					}

				}
				// create new alias
				Alias[] newaliaslist = new Alias[sessiondata.user.aliases.Length + 1];
				for(int x = 0; x < sessiondata.user.aliases.Length; x ++)
				{
					newaliaslist[x].name = sessiondata.user.aliases[x].name;
					newaliaslist[x].content = sessiondata.user.aliases[x].content;
				}
				newaliaslist[sessiondata.user.aliases.Length].name = name;
				newaliaslist[sessiondata.user.aliases.Length].content = content;
				sessiondata.user.aliases = newaliaslist;
				sessiondata.userio.WriteLine("Alias '{0}' skapat.", name);
				if(name.StartsWith("&"))
					sessiondata.parser = new Parser(sessiondata);
				return;
			}

			// Remove alias
			string text = cmd.Trim();
			// The same underscore rule as for adding applies, so the name given for removal
			// matches the stored form.
			if (text.IndexOf('_') > 0)
				text = text.Replace('_', ' ');

			// Names are compared exactly, so case and spacing must match the stored alias. When no
			// alias matches, nothing is printed.
			for(int x = 0; x < sessiondata.user.aliases.Length; x ++)
			{
				if (sessiondata.user.aliases[x].name == text)
				{
					// Remove alias
					Alias[] newaliaslist = new Alias[sessiondata.user.aliases.Length - 1];
					for(int y = 0; y < x; y ++)
					{
						newaliaslist[y].name = sessiondata.user.aliases[y].name;
						newaliaslist[y].content = sessiondata.user.aliases[y].content;
					}
					for(int y = x; y < sessiondata.user.aliases.Length - 1; y ++)
					{
						newaliaslist[y].name = sessiondata.user.aliases[y+1].name;
						newaliaslist[y].content = sessiondata.user.aliases[y+1].content;
					}
					sessiondata.user.aliases = newaliaslist;
					sessiondata.userio.WriteLine("Alias '{0}' borttaget.", text);
					if(text.StartsWith("&"))
						sessiondata.parser = new Parser(sessiondata);
				}
			}
		}

		/// <summary>
		/// Toggles whether a conference is in the session's await list. With no argument it acts on
		/// the current conference and then moves on to the next conference with unread texts. The
		/// flag "/nollställ" instead empties the whole list after a confirmation.
		/// </summary>
		public static void cmdAwaitConference(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters;
			bool paramsupplied = false;
			bool clearlist = false;

			if (param == "")
			{
				// Without an argument the current conference is looked up again by its name. Only
				// this path sets paramsupplied to false, which later triggers the automatic move
				// to another conference.
				param = Db.NameFromId(sessiondata, sessiondata.currentconf);
			}
			else
				paramsupplied = true;

			// The flag may appear anywhere in the argument and is removed before any name lookup.
			// When it is present the name is not used, because the list is cleared instead.
			if (param.IndexOf("/nollställ") >= 0)
			{
				clearlist = true;
				param = param.Replace("/nollställ", "").Trim();
			}

			if (clearlist)
			{
				// Clear await list
				if (sessiondata.awaitconferencelist.Count <= 0)
				{
					sessiondata.userio.WriteLine("Du avvaktar inga möten för tillfället.");
					return;
				}

				if (!Util.getPrompt(sessiondata, "Vill du verkligen nollställa alla dina avvaktade möten? ", "ja", "nej", false))
				{
					sessiondata.userio.NewLine();
					sessiondata.userio.WriteLine("Ingen förändring av listan.");
					return;
				}

				sessiondata.awaitconferencelist.Clear();
				sessiondata.userio.NewLine();
				sessiondata.userio.WriteLine("Listan över möten som avvaktas är nu nollställd.");
				return;

			}

			Parser p = sessiondata.parser;
			string retstr = p.ParseName(param, Parser.MATCH_BOTH);
			
			switch (retstr)
			{
				case "ambigous":
					io.WriteLine("Flertydigt mötesnamn.");
					return;
				case "nomatch":
					io.WriteLine("Okänt mötesnamn: {0}", param);
					return;
			}

			int index;
			string confid = retstr;

			// The list holds conference ids, so the same conference found again is removed, which
			// makes the command a toggle.
			index = sessiondata.awaitconferencelist.IndexOf(confid);

			if (index != -1)
			{
				io.WriteLine("Tar bort mötet {0} från listan över möten som skall avvaktas.", Db.NameFromId(sessiondata, confid, true));
				sessiondata.awaitconferencelist.RemoveAt(index);
			}
			else
			{
				io.WriteLine("Avvaktar mötet {0} tills nästa inloggning.", Db.NameFromId(sessiondata, confid, true));
				sessiondata.awaitconferencelist.Add(confid);

				if (!paramsupplied)
				{
					string nextconf = Db.GetNextConference(sessiondata);
					io.NewLine();
					
					// nextConference's result chooses the target: 0 goes to nextconf, and 1 to 3
					// go to the user's own entry by its name. Any other value leaves the user
					// where they are.
					switch (nextConference(sessiondata, nextconf))
					{
						case 0:
							sessiondata.parameters = Db.NameFromId(sessiondata, nextconf);
							cmdGo(sessiondata);
							break;
						case 1:
						case 2:
						case 3:
							sessiondata.parameters = Db.NameFromId(sessiondata, sessiondata.user.ezid);
							cmdGo(sessiondata);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Undoes the last N entries of the session's reading history. Each text is marked as
		/// unread again in all of its non-SMTP receivers, and the user is moved to the conference
		/// of the earliest entry undone.
		/// </summary>
		public static void cmdBack(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			System.Collections.ArrayList markasread = new System.Collections.ArrayList();

			string sbackcount = sessiondata.parameters;
			if (sbackcount == "")
			{
				io.WriteLine("Syntax: Backa <antal text du vill backa i sessionen>");
				return;
			}

			// Requests larger than the history are reduced to its length. Zero, negative or
			// unparsable input is then rejected by the check below, so with an empty history every
			// value is refused.
			int backcount = Util.StringToInt(sbackcount);

			if (backcount > sessiondata.history.Count)
				backcount = sessiondata.history.Count;

			if (backcount < 1)
			{
				io.WriteLine("Felaktigt argument till backa");
				return;
			}

			// The warning is skipped when f_expert is set; the loop below still honours Ctrl-C
			// through userbreak either way.
			if (backcount > 20 && !sessiondata.user.Flag(User.f_expert))
			{
				io.WriteLine("Backa på stort antal texter kan ta lång tid. Tryck Ctrl-C för att avbryta.");
			}

			for(int x = 0; x < backcount; x ++)
			{
				if (sessiondata.userio.userbreak)
				{
					sessiondata.userio.WriteLine("Avbryter...");
					// Only the texts walked so far are backed over.
					if (x == 0)
						return;
					backcount = x;
					break;
				}
				// Walks the history from its newest end: x=0 reads index Count-1, x=1 reads
				// Count-2. Texts whose header cannot be loaded are skipped for the unread counts
				// but still count toward backcount.
				int docnr=((HistoryRec)sessiondata.history[sessiondata.history.Count - x - 1]).docnum;
				Document doc = Db.GetHeader(sessiondata, docnr);
				if (doc !=null)
				{
					foreach(Receiver r in doc.header.receivers)
						if (!r.smtp)
							Db.IncreaseUnreadCount(sessiondata, r.id);
					markasread.Add(docnr);
				}
			}
			// Example: with 5 history entries and backcount 2, indexes 4 and 3 were walked. The
			// conference is taken from index 3, and RemoveRange(3, 2) then drops both entries.
			string confid=((HistoryRec)sessiondata.history[sessiondata.history.Count - backcount]).confid;
			sessiondata.history.RemoveRange(sessiondata.history.Count - backcount, backcount);
			// The collected text numbers are handed over only after the loop; on a Ctrl-C break,
			// only the texts already walked are queued and cut from the history.
			Db.ProcessUnreadQueue(sessiondata, markasread);
			if (sessiondata.currentconf != confid)
			{
				//Need to go to different conf
				sessiondata.parameters = Db.NameFromId(sessiondata, confid);
				cmdGo(sessiondata);
			}
			// The reply stack is cleared after every successful back, whether or not the
			// conference changed.
			sessiondata.replystack.Clear();
		}

		/// <summary>
		/// Repeats the menu until the user gives an empty answer or picks 1 or 2. The choice sets
		/// both the scheme id stored on the user and the colour object used for output.
		/// </summary>
		public static void cmdChangeColorscheme(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;

			while (true)
			{
				io.WriteLine("Ändra färgschema:");
				io.NewLine();
				io.WriteLine("1. Standard");
				io.WriteLine("2. Fetstil");
				io.NewLine();
			
				string line = io.GetLine("pl", "Välj 1-2: ", 3);

				switch (line)
				{
					case "":
						return;
					case "1":
						io.NewLine();
						io.WriteLine("Valde standard som färgschema");
						sessiondata.user.colorScheme = Colorscheme.SCHEME_STANDARD;
						sessiondata.user.colors = new StandardColorscheme();
						return;
					case "2":
						io.NewLine();
						io.WriteLine("Valde fetstil som färgschema");
						sessiondata.user.colorScheme = Colorscheme.SCHEME_BOLD;
						sessiondata.user.colors = new BoldColorscheme();
						return;
					default:
						io.NewLine();
						io.WriteLine("Felaktigt val: {0}", line);
						io.NewLine();
						break;
				}
			}
		}

		/// <summary>
		/// Lets the user write or edit their note, a text sent only to the system's note meeting.
		/// Its number is kept in user.note and saved with the user record.
		/// </summary>
		public static void cmdChangeNote(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			Document doc;

			string notemeet = Db.NameFromId(sessiondata, sessiondata.systemValues.userNoteEZID);
			// NameFromId's known placeholder results ("(null)", "<Okänt namn>") are treated as no
			// meeting being configured.
			if (notemeet == "" || notemeet == null|| notemeet == "(null)"|| notemeet == "<Okänt namn>")
			{
				io.WriteLine("Det finns inget lappmöte definerat i systemet.");
				return;
			}

			if (sessiondata.user.note > 0)
			{
				// The text is laid out for the user's textwidth, or the terminal width when that
				// is 0, minus 4. Example: textwidth 0 and width 80 give 76 columns.
				doc = Db.GetDocument(sessiondata, sessiondata.user.note, false, (sessiondata.user.textwidth != 0 ? sessiondata.user.textwidth : sessiondata.userio.width) - 4);
				if (doc == null)
				{
					io.WriteLine("Kunde inte ladda din gamla lapp.");
					doc = new Document(sessiondata);
					// When the old note cannot be loaded, editing starts from a blank document and
					// the old reference is dropped. A later save then stores the new number in its
					// place.
					sessiondata.user.note = 0;
				} else
				{
					// Placing the cursor after the last line lets editing continue at the end of
					// the existing note.
					doc.header.currentLine = doc.header.nLines;
				}

			} else
			{
				doc = new Document(sessiondata);
			}
			doc.header.receivers.Clear();
			doc.AddReceiver(sessiondata.systemValues.userNoteEZID);
			io.WriteLine("Du får nu redigera din lapp.");
			io.WriteLine("Gör !Spara för att spara dem eller !Bort för att avbryta editeringen.");
			io.NewLine();
			doc.header.subject = "Lapp för " + sessiondata.user.name;

			sessiondata.activitylist.Update(sessiondata, "lapp", "");

			// Only a result of 1 from Edit is treated as a save. Subject and receivers are set
			// again afterwards, so the saved text always goes only to the note meeting under a
			// fixed subject, whatever was changed while editing.
			if (doc.Edit(true, true, false) == 1)
			{
				doc.header.subject = "Lapp för " + sessiondata.user.name;
				doc.header.receivers.Clear();
				doc.AddReceiver(sessiondata.systemValues.userNoteEZID);
				doc.Save();
				sessiondata.user.note = doc.header.docnum;
				Db.SaveUser(sessiondata);
			}
			return;
		}

		/// <summary>
		/// Changes the logged-in user's password, or, when a name is given, another user's password
		/// if the caller is logged in as "sys:sysop". The new password must be at least 8
		/// characters, must not contain sessiondata.user.name, and must be typed the same way
		/// twice.
		/// </summary>
		public static void cmdChangePassword(SessionData sessiondata)
		{
			string param = sessiondata.parameters.Trim();
			string ezid = "";

			// IUserIO for easier usage
			IUserIO io = sessiondata.userio;

			// The parameters were trimmed, so whitespace alone counts as no argument and changes
			// the caller's own password.
			if (param != "")
			{
				if (sessiondata.user.ezid != "sys:sysop")
				{
					io.WriteLine("Du måste vara inloggad som Sysop för att ändra en annan användares lösenord.");
					return;
				}
				Parser p = sessiondata.parser;
				string retstr = p.ParseName(param, Parser.MATCH_USERNAME);

				// Sanity check the returned eid					
				if (retstr == "nomatch")
				{
					io.WriteLine("Okänt namn");
					return;
				}
				if (retstr == "ambigous")
				{
					io.WriteLine("Flertydigt namn");
					return;
				}
				ezid = retstr;
			}
			else
			{
				ezid = sessiondata.user.ezid;
			}
			
			string oldpassword="", newpassword1, newpassword2;

			if (ezid != sessiondata.user.ezid)
			{
				io.WriteLine("Ändrar lösenord för {0}",Db.NameFromId(sessiondata, ezid));
                io.NewLine();
				// Change password of some other user
				newpassword1 = io.GetLine("pl*", "Ange ett nytt lösenord: ", 40);
			}
			else
			{
				//Changing own password
				oldpassword = io.GetLine("pl*", "Ange ditt gamla lösenord: ", 40);
				newpassword1 = io.GetLine("pl*", "Ange ett nytt lösenord: ", 40);
			}
			// Check password
			if (newpassword1.Length < 8)
			{
				io.NewLine();
				if (ezid != sessiondata.user.ezid)
				{
					io.WriteLine("Lösenordet måste vara minst åtta tecken.");
					return;
				}
				io.WriteLine("Ditt lösenord måste vara minst åtta tecken.");
				return;
			}

			// The check uses the logged-in user's name in both cases and is case-sensitive.
			if (newpassword1.IndexOf(sessiondata.user.name) >= 0)
			{
				io.NewLine();
				if (ezid != sessiondata.user.ezid)
				{
					io.WriteLine("Lösenordet får inte innhålla användarens namn.");
					return;
				}
				io.WriteLine("Ditt lösenord får inte innehålla ditt användarnamn.");
				return;
			}

			if (ezid != sessiondata.user.ezid)
			{
				newpassword2 = io.GetLine("pl*", "Ange användarens lösenord igen: ", 40);
			}
			else
			{
				newpassword2 = io.GetLine("pl*", "Ange ditt nya lösenord igen: ", 40);
			}

			io.NewLine();
			
			if (newpassword1 != newpassword2)
			{
				io.WriteLine("Fel vid verifiering.");
				return;
			}
			if (ezid != sessiondata.user.ezid)
			{
				// The ezid overload sets another user's password; the overload below it takes the
				// old password for the caller's own account. In both, a result of 0 is read as
				// success.
				if (Db.SetPassword(sessiondata, ezid, oldpassword, newpassword1) == 0)
					io.WriteLine("Lösenordet ändrat.");
				else
					io.WriteLine("Ändringen misslyckades.");
			}
			else
			{
				if (Db.SetPassword(sessiondata, oldpassword, newpassword1) == 0)
					io.WriteLine("Lösenordet ändrat.");
				else
					io.WriteLine("Ändringen misslyckades.");
			}
		}

		/// <summary>
		/// Edits a presentation text. With no argument it edits the user's own presentation, sent
		/// to the user-presentation meeting. With "conference" or "conference,textnumber" it edits,
		/// or repoints, the presentation of a conference the caller created.
		/// </summary>
		public static void cmdChangePresentation(SessionData sessiondata)
		{
			string param = sessiondata.parameters;
			string presmeet = "";
			string confid = "";
			int arg = 0;

			// IUserIO for easier usage
			IUserIO io = sessiondata.userio;

			if (param == "")
			{
				param = sessiondata.user.name;
				confid = sessiondata.user.ezid;
			}
			else
			{
				int arginpos = param.IndexOf(",");
				string obj = null;
				if (arginpos>0) {
					obj = param.Substring(0,arginpos);
					try {
						// Example: "Foo,123" gives obj "Foo" and arg 123. A missing or non-numeric
						// part after the comma makes Convert.ToInt32 throw and aborts with
						// "Felaktigt textnummer". A comma at position 0 is not treated as a
						// separator.
						arg = System.Convert.ToInt32(param.Substring(arginpos<param.Length ? arginpos+1 : arginpos).Trim());
					} catch (Exception) {
						io.WriteLine("Felaktigt textnummer.");
						return;
					}
				} else
					obj=param;
				Parser p = sessiondata.parser;
				confid = p.ParseName(obj, Parser.MATCH_CONFERENCENAME);
				if (confid == "nomatch")
				{
					io.WriteLine("Okänt namn");
					return;
				}
				if (confid == "ambigous")
				{
					io.WriteLine("Flertydigt namn");
					return;
				}
                // Only conferences are accepted, the kind ParseName was asked for above.
                if (Db.TypeFromEzid(sessiondata, confid) != DbTypes.CONFERENCE) {
                    io.WriteLine("Okänd objekttyp i cmdChangePresentation()");
                    io.WriteLine("(detta ska inte inträffa)");
				    return;
                }
			}

			// Check if changing presentation for a person, else it's for a conference
            if (sessiondata.parameters == "") {

				sessiondata.activitylist.Update(sessiondata, "presentation", "");

			    presmeet = Db.NameFromId(sessiondata, sessiondata.systemValues.userPresentatationEZID);
				if (presmeet == "" || presmeet == null|| presmeet == "(null)"|| presmeet == "<Okänt namn>")
				{
					io.WriteLine("Det finns inget presentationsmöte för användare definerat i systemet.");
					return;
				}
				Document doc;
				if (sessiondata.user.presentation > 0)
				{
					doc = Db.GetDocument(sessiondata, sessiondata.user.presentation, false, (sessiondata.user.textwidth != 0 ? sessiondata.user.textwidth : sessiondata.userio.width) - 4);
					if (doc == null)
					{
						io.WriteLine("Kunde inte hämta din gamla presentation.");
						io.NewLine();
						doc = new Document(sessiondata);
						sessiondata.user.presentation = 0;
					} else
					{
						doc.header.currentLine = doc.header.nLines;
					}
					
				} else
				{
					doc = new Document(sessiondata);
				}
				doc.header.receivers.Clear();
				doc.AddReceiver(sessiondata.systemValues.userPresentatationEZID);
				io.WriteLine("Du får nu redigera din presentation.");
				io.WriteLine("Gör !Spara för att spara dem eller !Bort för att avbryta editeringen.");
				io.NewLine();
				doc.header.subject = sessiondata.user.name;
				if (doc.Edit(true, true, false) == 1)
				{
                    doc.header.subject = sessiondata.user.name;
                    doc.header.receivers.Clear();
					doc.AddReceiver(sessiondata.systemValues.userPresentatationEZID);
					if (sessiondata.user.presentation > 0)
					{
						// Before Save, doc.header still carries the old presentation's number and
						// author. The new text is therefore recorded as a reply to the previous
						// presentation.
						doc.header.replyTo = doc.header.docnum;
						doc.header.replyCreator = doc.header.author;
					}
					doc.Save();
					sessiondata.user.presentation = doc.header.docnum;
					Db.SaveUser(sessiondata);
				}
				return;
			} 

			sessiondata.activitylist.Update(sessiondata, "presentation", confid);

			presmeet = Db.NameFromId(sessiondata, sessiondata.systemValues.confPresentationEZID);
			if (presmeet == "" || presmeet == null || presmeet == "(null)"|| presmeet == "<Okänt namn>")
			{
				io.WriteLine("Det finns inget presentationsmöte för möten definerat i systemet.");
				return;
			}
			Conference conf = Db.GetConference(sessiondata, confid);
			if (conf == null)
			{
				io.WriteLine("Kunde inte hämta in mötet {0}.", Db.NameFromId(sessiondata, confid));
				return;
			}
			// Only the conference's creator may change its presentation. Having
			// ConferencePermissions.ALL is not enough here.
			if (conf.creator != sessiondata.user.ezid)
			{
				io.WriteLine("Du är inte skapare av mötet {0}.", Db.NameFromId(sessiondata, confid));
				return;
			}
			
			Document confdoc;

			// An arg of 0, whether no number was given or ",0" was typed, means editing the text
			// itself. Any other number repoints the conference to an existing text instead.
			if(arg == 0)
			{
				// Not trying to change presentation text to existing, check for current text
				if (conf.presentation > 0)
				{
					confdoc = Db.GetDocument(sessiondata, conf.presentation, false, (sessiondata.user.textwidth != 0 ? sessiondata.user.textwidth : sessiondata.userio.width) - 4);
					if (confdoc == null)
					{
						io.WriteLine("Kunde inte hämta gamla presentationstexten.");
						confdoc = new Document(sessiondata);
						conf.presentation = 0;
					} else
					{
						confdoc.header.currentLine = confdoc.header.nLines;
					}
				
				} else
				{
					confdoc = new Document(sessiondata);
				}

				confdoc.header.receivers.Clear();
				confdoc.AddReceiver(sessiondata.systemValues.confPresentationEZID);
				io.WriteLine("Du får nu redigera presentationen för mötet.");
				io.WriteLine("Gör !Spara för att spara dem eller !Bort för att avbryta editeringen.");
				io.NewLine();
				confdoc.header.subject = conf.name;
				if (confdoc.Edit(true, true, false) == 1)
				{
					confdoc.header.subject = conf.name;
					confdoc.header.receivers.Clear();
					confdoc.AddReceiver(sessiondata.systemValues.confPresentationEZID);
					confdoc.Save();
					conf.presentation = confdoc.header.docnum;
					// Storing the new text number is not enough on its own; the changed Conference
					// object must be written back through SetConferenceProperties.
					Db.SetConferenceProperties(sessiondata, conf);
				}
				return;
			}

			// Try to add new presentation post
			Document newdoc = Db.GetDocument(sessiondata, arg, false, (sessiondata.user.textwidth != 0 ? sessiondata.user.textwidth : sessiondata.userio.width) - 4);
			if (newdoc == null)
			{
				io.WriteLine("Text {0} existerar inte.", arg);
				return;
			}
			conf.presentation = arg;
			Db.SetConferenceProperties(sessiondata, conf);
			io.WriteLine("Ändrat presentationstextnummret för möte {0} till text {1}.", conf.name, arg);
		}
	}
}
