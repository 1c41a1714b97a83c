/*
 * Handles the user's own settings: flags, the settings menu, key definitions, startup commands and
 * the timer, all kept on sessiondata.user. "Slå på" and "Slå av" resolve a flag name in
 * setUserFlag. Both that path and cmdUpdateFlags change flags through changeUserFlag, which also
 * updates the running session. The menu commands loop until an empty answer and then call
 * Db.SaveUser. cmdSettings hands items 9 and 10 to cmdUpdateTerminalSettings and cmdUpdateFlags.
 * cmdUpdateStartupCommands keeps the commands in a text in the user's own mailbox and stores only
 * its number on the user.
 */
using System;
using System.Collections;

namespace RalsaTec
{
	public partial class Dispatcher
	{
		// Command: Slå på <flagga>
		public static void cmdTurnOn(SessionData sessiondata)
		{
			setUserFlag(sessiondata, true);
		}

		// Command: Slå av <flagga>
		public static void cmdTurnOff(SessionData sessiondata)
		{
			setUserFlag(sessiondata, false);
		}

		// Turns one flag on or off; the name is matched as User.GetFlagId does.
		private static void setUserFlag(SessionData sessiondata, bool on)
		{
			IUserIO io = sessiondata.userio;
			User user = sessiondata.user;
			// With no parameter the flag name is asked for, up to 60 characters. An empty answer
			// ends the command without a message.
			string param = sessiondata.parameters.Trim();

			if (param == "")
			{
				param = io.GetLine("pl", "Flagga: ", 60).Trim();
				if (param == "")
					return;
			}

			// The two negative results are the failure codes checked below: -1 when no flag name
			// matches and -2 when more than one does.
			int id = user.GetFlagId(param);
			if (id == -1)
			{
				io.WriteLine("Okänd flagga: '{0}'. Använd 'lista flaggor' för att se alla flaggor.", param);
				return;
			}
			if (id == -2)
			{
				io.WriteLine("Flertydigt flaggnamn:");
				// Lists every flag whose name matches the input by Util.MatchStrings, with
				// parentheses removed and both sides lower-cased, so the user can see which names
				// clashed.
				for (int i = 0; i < user.flagnames.Length; i++)
				{
					if (Util.MatchStrings(param.ToLower(), Util.RemoveParenthesis(user.flagnames[i].name).ToLower()))
						io.WriteLine("  {0}", user.flagnames[i].name);
				}
				return;
			}

			// A flag that is already in the requested state is not passed to changeUserFlag, so
			// its side effects below do not run again.
			if (user.Flag(id) == on)
			{
				io.WriteLine("Flaggan '{0}' är redan {1}.", user.GetFlagName(id), on ? "påslagen" : "avslagen");
				return;
			}
			// Only the in-memory user is changed here. Db.SaveUser is not called on this path.
			changeUserFlag(sessiondata, id, on);
			io.WriteLine("Flaggan '{0}' är nu {1}.", user.GetFlagName(id), on ? "påslagen" : "avslagen");
		}

		// Sets or clears a flag and applies it to the running session at once.
		private static void changeUserFlag(SessionData sessiondata, int id, bool on)
		{
			User user = sessiondata.user;

			// The flag is set or cleared first, because the switch below reads the new value back
			// through user.Flag.
			if (on)
				user.SetFlag(id);
			else
				user.ClearFlag(id);

			switch (id)
			{
				case User.f_space_equals_enter:
					sessiondata.userio.spaceequalsenter = on;
					break;
				case User.f_show_yell:
				case User.f_accept_private_messages:
				case User.f_anonymous_messages:
					// The filter is rebuilt from all three flags, so changing one keeps the
					// current state of the other two. Each argument is the negation of its flag,
					// and the order is private, yell, anonymous. For example, accepting private
					// messages while hiding yells gives SetFilter(false, true, ...).
					sessiondata.activitylist.SetFilter(!user.Flag(User.f_accept_private_messages),
						!user.Flag(User.f_show_yell), !user.Flag(User.f_anonymous_messages));
					break;
				case User.f_activity_updates:
					// As cmdFrom does.
					sessiondata.activitylist.Update("-", "");
					break;
			}
		}

		// Command: Ändra (alla) flaggor; asks for every flag, category by category as cmdListFlags
		// prints them.
		public static void cmdUpdateFlags(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			User user = sessiondata.user;
			// categories and names are parallel arrays: names[c] is the heading printed for
			// categories[c]. A new category needs an entry in both.
			int[] categories = { User.FLAG_CATEGORY_READ, User.FLAG_CATEGORY_WRITE, User.FLAG_CATEGORY_PRIVACY,
				User.FLAG_CATEGORY_MESSAGES, User.FLAG_CATEGORY_PROMPT, User.FLAG_CATEGORY_MEMBERSHIP, User.FLAG_CATEGORY_MISC };
			string[] names = { "Läsa", "Skriva", "Personlig integritet", "Meddelanden", "Prompten", "Medlemsskap", "Diverse" };

			for (int c = 0; c < categories.Length; c++)
			{
				ArrayList al = new ArrayList();
				// Collects the index and name of each flag in this category, then sorts them with
				// cmpSortList before asking.
				for (int i = 0; i < user.FlagCount(); i++)
				{
					if (user.flagnames[i].category == categories[c])
						al.Add(new Dispatcher.SortList(i, user.flagnames[i].name));
				}
				al.Sort(new Dispatcher.cmpSortList());

				Term.setColor(sessiondata, user.colors.get((int)Colors.NAME_COLOR));
				io.WriteLine(names[c]);
				Term.setColor(sessiondata, user.colors.get((int)Colors.LINE_NAME_COLOR));

				for (int i = 0; i < al.Count; i++)
				{
					int id = ((Dispatcher.SortList)al[i]).index;
					// The flag's current value is the default answer. On a user break the command
					// returns at once. Flags already answered stay changed in the session, but
					// Db.SaveUser and the final message are skipped.
					bool on = Util.GetYesNo(sessiondata, ((Dispatcher.SortList)al[i]).str, user.Flag(id));
					if (io.userbreak)
					{
						io.WriteLine("Avbryter...");
						return;
					}
					// Only answers that differ reach changeUserFlag, so filter and activity
					// updates run only for real changes.
					if (on != user.Flag(id))
						changeUserFlag(sessiondata, id, on);
				}
				io.NewLine();
			}
			io.WriteLine("Flaggorna är ändrade.");
			Db.SaveUser(sessiondata);
		}

		// Command: Ändra inställningar; the settings that no other command asks for.
		public static void cmdSettings(SessionData sessiondata)
		{
			IUserIO userio = sessiondata.userio;
			User user = sessiondata.user;
			string line;
			int number;

			// Each item writes straight to the user object. An empty choice is the only way out,
			// and it saves everything changed during the loop at once.
			while (true)
			{
				userio.WriteLine("Inställningar:");
				userio.NewLine();
				userio.WriteLine("1. Prompt: \"{0}\"", user.prompt);
				userio.WriteLine("2. Ord för puckar: {0}", user.posFeedbackString == "" ? "(standard)" : user.posFeedbackString);
				userio.WriteLine("3. Ord för dissar: {0}", user.negFeedbackString == "" ? "(standard)" : user.negFeedbackString);
				userio.WriteLine("4. Utloggning vid inaktivitet: {0}",
					user.idleTimeout == 0 ? "systemets gräns" : user.idleTimeout + " minuter");
				userio.WriteLine("5. Inaktivitetsgräns i vilkalistan: {0}",
					user.idleFilter == 0 ? "visa alla" : user.idleFilter + " minuter");
				userio.WriteLine("6. Sortering av möteslistan: {0}",
					user.conferenceSortOrder == 0 ? "ingen" : Util.sortOrderToString(user.conferenceSortOrder));
				userio.WriteLine("7. Sortering av vilkalistan: {0}", user.activitySortOrder);
				userio.WriteLine("8. Läs- och skrivbredd: {0}{1}", user.textwidth,
					user.textwidth == 0 ? " (samma som terminalbredd)" : "");
				userio.WriteLine("9. Terminalinställningar");
				userio.WriteLine("10. Flaggor");
				userio.NewLine();

				// Two characters are allowed so that "10" fits.
				line = userio.GetLine("pl", "Välj 1-10: ", 2);
				if (line == "")
				{
					Db.SaveUser(sessiondata);
					return;
				}
				userio.NewLine();

				switch (line.Trim())
				{
					case "1":
						// The current prompt is offered as the default, up to 10 characters.
						// Unlike items 2 and 3, the answer is not trimmed.
						line = userio.GetLine("pil", "Prompt: ", user.prompt, 10);
						user.prompt = line;
						userio.WriteLine("Din prompt ändras till \"{0}\"", line);
						break;

					case "2":
						userio.WriteLine("Ange det ord som ska visas i stället för 'puck', tomt ger standard.");
						// An empty word means the standard one; the menu shows it as "(standard)".
						user.posFeedbackString = userio.GetLine("pil", "Ord för puckar: ", user.posFeedbackString, 20).Trim();
						break;

					case "3":
						userio.WriteLine("Ange det ord som ska visas i stället för 'diss', tomt ger standard.");
						user.negFeedbackString = userio.GetLine("pil", "Ord för dissar: ", user.negFeedbackString, 20).Trim();
						break;

					case "4":
						userio.WriteLine("Efter så här många minuter utan inmatning loggas du ut.");
						userio.WriteLine("Ange 0 för systemets gräns ({0} minuter).", Config.IdleTimeout);
						while (true)
						{
							number = Util.StringToInt(userio.GetLine("pil", "Minuter: ", user.idleTimeout.ToString(), 5));
							// Accepts 0 to Config.IdleTimeout and asks again otherwise. For
							// example, with a system limit of 60, the answer 75 is refused. 0
							// means the system limit.
							if (number >= 0 && number <= Config.IdleTimeout)
								break;
							userio.WriteLine("Felaktigt värde. Giltigt värde är 0 till {0}.", Config.IdleTimeout);
						}
						user.idleTimeout = number;
						break;

					case "5":
						userio.WriteLine("Vilkalistan visar bara den som varit inaktiv högst så här många minuter.");
						userio.WriteLine("Ange 0 för att visa alla.");
						while (true)
						{
							number = Util.StringToInt(userio.GetLine("pil", "Minuter: ", user.idleFilter.ToString(), 5));
							// Only a lower bound is checked; 0 shows everyone.
							if (number >= 0)
								break;
							userio.WriteLine("Felaktigt värde. Ange 0 eller ett positivt antal minuter.");
						}
						user.idleFilter = number;
						break;

					case "6":
						userio.WriteLine("0) ingen");
						// Prints the same six orders that sortOrderToString names, plus 0 for
						// none. The one-character answer must be 0 to 6.
						for (int i = 1; i <= 6; i++)
							userio.WriteLine("{0}) {1}", i, Util.sortOrderToString(i));
						userio.NewLine();
						while (true)
						{
							number = Util.StringToInt(userio.GetLine("pil", "Sortering: ", user.conferenceSortOrder.ToString(), 1));
							if (number >= 0 && number <= 6)
								break;
							userio.WriteLine("Felaktigt värde. Giltigt värde är 0 till 6.");
						}
						user.conferenceSortOrder = number;
						break;

					case "7":
						userio.WriteLine("1 inloggningstid, 2 inaktivitet, 3 namn, 4 aktivitet, 5 senaste inmatning.");
						userio.WriteLine("Lägg till 10 för långa namn. 0 ger ingen sortering.");
						userio.NewLine();
						while (true)
						{
							number = Util.StringToInt(userio.GetLine("pil", "Sortering: ", user.activitySortOrder.ToString(), 3));
							// Up to three digits are allowed. Going by the help text, 13 means
							// sorting by name with long names.
							if (number >= 0 && number <= 999)
								break;
							userio.WriteLine("Felaktigt värde. Giltigt värde är 0 till 999.");
						}
						user.activitySortOrder = number;
						break;

					case "8":
						userio.WriteLine("Ange 0 om du vill använda samma bredd som terminalbredden.");
						while (true)
						{
							number = Util.StringToInt(userio.GetLine("pil", "Läs- och skrivbredd: ", user.textwidth.ToString(), 3));
							// Allowed values are 0 (use the terminal width) or 20 to 256. For
							// example, 10 or 300 is asked again.
							if ((number >= 20 && number <= 256) || number == 0)
								break;
							userio.WriteLine("Felaktigt värde. Giltiga värden är 0 eller intervallet 20 till 256.");
						}
						user.textwidth = number;
						break;

					case "9":
						cmdUpdateTerminalSettings(sessiondata);
						break;

					case "10":
						// cmdUpdateFlags saves the user itself when it finishes. The empty choice
						// here saves again.
						cmdUpdateFlags(sessiondata);
						break;

					default:
						userio.WriteLine("Felaktigt val. Giltigt intervall är 1-10.");
						break;
				}
				userio.NewLine();
			}
		}

		// Command: Ändra tangentbordsdefinitioner; edits user.tks, which GetLine reads on every call.
		public static void cmdUpdateKeyboardDefinitions(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			User user = sessiondata.user;
			string line;
			int n;

			while (true)
			{
				io.WriteLine("Tangentbordsdefinitioner:");
				io.NewLine();
				io.WriteLine("1. Lista definitioner");
				io.WriteLine("2. Lägg till definition");
				io.WriteLine("3. Ta bort definition");
				io.WriteLine("4. Återställ standarddefinitionerna");
				io.NewLine();

				line = io.GetLine("pl", "Välj 1-4: ", 1);
				if (line == "")
				{
					Db.SaveUser(sessiondata);
					return;
				}
				io.NewLine();

				switch (line.Trim())
				{
					case "1":
					case "3":
						// Entries are listed until the first one whose action is 0. The number
						// shown is the index plus one, which removal expects.
						for (int i = 0; i < user.tks.Length && user.tks[i].action != 0 && !io.userbreak; i++)
						{
							io.WriteLine("{0}. {1} - {2}", (i + 1).ToString().PadLeft(2),
								TranslateKey.printEncodedString(user.tks[i].sequence),
								TranslateKey.getDescriptionFromKey(user.tks[i].action));
						}
						// Choices 1 and 3 share the listing; only 3 goes on to ask which entry to
						// remove.
						if (line.Trim() == "1")
							break;
						io.NewLine();
						n = Util.StringToInt(io.GetLine("pl", "Ta bort nummer: ", 3));
						// The number is checked against the array bounds and against an empty slot
						// before it is used as n - 1.
						if (n < 1 || n > user.tks.Length || user.tks[n - 1].action == 0)
						{
							io.WriteLine("Felaktigt nummer.");
							break;
						}
						io.WriteLine("Definitionen {0} - {1} är borttagen.",
							TranslateKey.printEncodedString(user.tks[n - 1].sequence),
							TranslateKey.getDescriptionFromKey(user.tks[n - 1].action));
						// removeKey returns the new table, which replaces user.tks.
						user.tks = TranslateKey.removeKey(user.tks[n - 1], user.tks);
						break;

					case "2":
						// The described actions are 257 to 276.
						for (int key = 257; key <= 276; key++)
						{
							if (TranslateKey.getDescriptionFromKey(key) != "Okänd tangent")
								io.WriteLine("{0}) {1}", key - 256, TranslateKey.getDescriptionFromKey(key));
						}
						io.NewLine();
						n = Util.StringToInt(io.GetLine("pl", "Välj funktion: ", 2)) + 256;
						if (TranslateKey.getDescriptionFromKey(n) == "Okänd tangent")
						{
							io.WriteLine("Felaktigt val.");
							break;
						}

						io.Write("Tryck tangentsekvensen, avsluta med Enter: ");
						string seq = "";
						int eol = io.detectedEndOfLineCharacter;
						while (true)
						{
							// Each raw character is mapped through the input table io.inTab before
							// it is examined.
							char ch = (char)io.inTab[io.GetChar()];
							// Line ends and the NUL after a telnet CR never belong to a sequence.
							if (ch == '\0' || ch == '\r' || ch == '\n')
							{
								// When the line-end character is known, only that character ends
								// the sequence. Other CR, LF and NUL characters are skipped. For
								// example, with eol '\n', a client sending CR LF ends on the LF.
								// When eol is 0, either CR or LF ends the sequence.
								if (ch == eol || (eol == 0 && ch != '\0'))
									break;
								continue;
							}
							seq += ch;
						}
						io.WriteLine(TranslateKey.printEncodedString(seq));

						// Three checks run in order before adding: the sequence must be non-empty,
						// contain no '=' or ',', and not clash with an existing definition.
						if (seq == "")
						{
							io.WriteLine("Ingen sekvens angiven.");
							break;
						}
						if (!TranslateKey.isValidSequence(seq))
						{
							io.WriteLine("Sekvensen får inte innehålla '=' eller ','.");
							break;
						}
						if (!TranslateKey.isSequenceUnique(seq, user.tks))
						{
							io.WriteLine("Sekvensen krockar med en befintlig definition.");
							break;
						}
						// addKey returns a new table, which replaces user.tks.
						user.tks = TranslateKey.addKey(new TranslateKeyStruct(n, seq), user.tks);
						io.WriteLine("Definitionen {0} - {1} är tillagd.",
							TranslateKey.printEncodedString(seq), TranslateKey.getDescriptionFromKey(n));
						break;

					case "4":
						// Resets all definitions, user-added ones included, without asking.
						user.tks = TranslateKey.DefaultKeyStruct();
						io.WriteLine("Standarddefinitionerna är återställda.");
						break;

					default:
						io.WriteLine("Felaktigt val. Giltigt intervall är 1-4.");
						break;
				}
				io.NewLine();
			}
		}

		// Command: Ändra uppstartskommandon; a text in the user's own mailbox, one command a line,
		// run at login by User.ProcessStartupCommands.
		public static void cmdUpdateStartupCommands(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			Document doc = null;

			if (sessiondata.user.startupcommands > 0)
			{
				// The old text is loaded with four columns less than the reading width, where
				// cmdRead uses one.
				doc = Db.GetDocument(sessiondata, sessiondata.user.startupcommands, false, (sessiondata.user.textwidth != 0 ? sessiondata.user.textwidth : sessiondata.userio.width) - 4);
				if (doc == null)
				{
					io.WriteLine("Kunde inte ladda dina gamla uppstartskommandon.");
				} else
				{
					// Sets the current line to the line count, at the end of the loaded commands.
					doc.header.currentLine = doc.header.nLines;
				}
			}
			if (doc == null)
				doc = new Document(sessiondata);

			// The receiver is reset to the user alone, so the text lands in the user's own
			// mailbox. Receiver and subject are set again after editing, so whatever the editing
			// left there is replaced.
			doc.header.receivers.Clear();
			doc.AddReceiver(sessiondata.user.ezid);
			io.WriteLine("Du får nu redigera dina uppstartskommandon.");
			io.WriteLine("Varje rad är ett kommando. Rader som börjar med ; # eller rem är kommentarer, echo skriver ut text.");
			io.WriteLine("Gör !Spara för att spara dem eller !Bort för att avbryta editeringen.");
			io.NewLine();
			doc.header.subject = "Uppstartskommandon för " + sessiondata.user.name;

			sessiondata.activitylist.Update(sessiondata, "editor", "");

			// Only a result of 1 from Edit leads to saving. Any other result leaves both the text
			// and the user unchanged.
			if (doc.Edit(true, true, false) == 1)
			{
				doc.header.subject = "Uppstartskommandon för " + sessiondata.user.name;
				doc.header.receivers.Clear();
				doc.AddReceiver(sessiondata.user.ezid);
				doc.Save();
				// The user record is updated only when Save has given the text a number.
				if (doc.header.docnum > 0)
				{
					sessiondata.user.startupcommands = doc.header.docnum;
					Db.SaveUser(sessiondata);
				}
			}
		}

		// Command: Radera uppstartskommandon
		public static void cmdDeleteStartupCommands(SessionData sessiondata)
		{
			if (sessiondata.user.startupcommands <= 0)
			{
				sessiondata.userio.WriteLine("Du har inga uppstartskommandon.");
				return;
			}
			if (!Util.getPrompt(sessiondata, "Vill du radera dina uppstartskommandon? ", "ja", "nej", false))
				return;

			// Only the reference on the user is cleared; the text itself is not removed here.
			sessiondata.user.startupcommands = 0;
			Db.SaveUser(sessiondata);
			sessiondata.userio.WriteLine("Dina uppstartskommandon är raderade.");
		}

		// Command: (Sätt) timer <minuter | m:ss | av>; Timer sends the #timer message to oneself.
		public static void cmdTimer(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			Timer timer = sessiondata.timer;
			// Lower-cased, so "AV" or "Stopp" also stops the timer.
			string param = sessiondata.parameters.Trim().ToLower();

			if (param == "")
			{
				if (timer.IsRunning())
				{
					string left = timer.ToString();
					// A time left that starts with ':' is printed with a leading 0, so ":30" shows
					// as "0:30". Any other value is followed by "minuter".
					io.WriteLine("Timern ringer om {0}.", left.StartsWith(":") ? "0" + left : left + " minuter");
				} else
				{
					io.WriteLine("timer <minuter> | timer <minuter:sekunder> | timer av");
				}
				return;
			}

			if (param == "av" || param == "stopp" || param == "0")
			{
				timer.Stop();
				io.WriteLine("Timern avstängd.");
				return;
			}

			int seconds;
			int colon = param.IndexOf(':');
			if (colon >= 0)
			{
				// An empty minutes part counts as 0. Seconds must be 0 to 59, otherwise the total
				// becomes -1. For example, "2:05" gives 125.
				int min = colon == 0 ? 0 : Util.StringToInt(param.Substring(0, colon));
				int sec = Util.StringToInt(param.Substring(colon + 1));
				seconds = (min < 0 || sec < 0 || sec > 59) ? -1 : min * 60 + sec;
			} else
			{
				// A plain number counts as minutes, so "5" gives 300. A value that is not positive
				// is passed on unchanged, and a false result from Start reports it as a wrong
				// time.
				seconds = Util.StringToInt(param);
				if (seconds > 0)
					seconds *= 60;
			}

			// A running timer is not replaced; it has to be stopped first.
			if (timer.IsRunning())
			{
				io.WriteLine("Du har redan en timer igång.");
				return;
			}
			if (!timer.Start(seconds))
			{
				io.WriteLine("Felaktig tid.");
				return;
			}
			// Whole minutes are printed with NiceWrite; otherwise as m:ss, so 125 seconds shows as
			// "2:05".
			if (seconds % 60 == 0)
				io.WriteLine("Timern ringer om {0}.", Util.NiceWrite(sessiondata, seconds / 60, "", "minut", "minuter"));
			else
				io.WriteLine("Timern ringer om {0}:{1}.", seconds / 60, (seconds % 60).ToString().PadLeft(2, '0'));
		}
	}
}
