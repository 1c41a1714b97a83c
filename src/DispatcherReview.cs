using System;

namespace RalsaTec {
	public partial class Dispatcher {
		
		/// <summary>
		/// Gets and displays private messages
		/// </summary>
		/// <param name="sessiondata">A SessionData object for the current session</param>
		public static void cmdReviewPrivateMessages(SessionData sessiondata) {

			MessageHistoryEntry[] messages = null;
			string argument = sessiondata.parameters;

			if (argument == "")
				argument = "10";

			bool show_time = false;
			string lasttime = "";

			//Check for options
			if (argument.IndexOf("/tid") >= 0) {
				// "/tid" is stripped before "/t" is checked; in the other order "/t" would match
				// inside "/tid" and leave "id" in the argument.
				show_time = true;
				// Only the first occurrence is removed, so a second "/tid" in the argument stays
				// in the filter text.
				argument = argument.Remove(argument.IndexOf("/tid"), 4);
			}

			if (argument.IndexOf("/t") >= 0) {
				show_time = true;
				argument = argument.Remove(argument.IndexOf("/t"), 2);
			}

			//Check for filter argument
			int com = argument.IndexOf(',');

			// A leading comma (com == 0) is not treated as a split; the whole argument then goes
			// through the count-or-filter branch below.
			if (com > 0) { //A comma was found

				//Get person identification and messages ahead of him/her
				string ident = argument.Substring(0, com);
				string message = argument.Substring(com + 1, argument.Length - com - 1);

				int nid = Util.StringToInt(ident);
				int nmessage = Util.StringToInt(message);

				// The part before the comma is tried as a count first, so "5,word" means five
				// messages containing "word"; only if it is not a positive number is the part
				// after the comma tried as the count, so "word,5" works the same way.
				if (nid > 0) { //Person id
					messages = sessiondata.activitylist.GetPrivateMessages(nid, message);
				} else if (nmessage > 0) { //Message count ahead of person
					messages = sessiondata.activitylist.GetPrivateMessages(nmessage, ident);
				} else { //Invalid parameters sent!
					sessiondata.userio.WriteLine("Felaktig parameter. Exepel på parametrar:");
					sessiondata.userio.WriteLine("  återse säg 10          visar 10 senaste sägarna");
					sessiondata.userio.WriteLine("  återse säg Bertil      visar senaste sägarna från bertil");
					sessiondata.userio.WriteLine("  återse säg 5,lösenord  visar 5 senaste sägarna som innehåller 'lösenord'");
					return;
				}
			} else {

				//Check if we have a numeric value for count
				int count = Util.StringToInt(argument);

				// A count of zero or less, including text that does not parse as a number, makes
				// the whole argument a filter with no count limit.
				if (count > 0)
					messages = sessiondata.activitylist.GetPrivateMessages(count, "");
				else //get based on filter
					messages = sessiondata.activitylist.GetPrivateMessages(0, argument);
			}

			//Check for messages to display
			if (messages == null || messages.Length == 0) {
				sessiondata.userio.WriteLine("Inga meddelanden.");
				return;
			}

			//Display messages
			for (int i = 0; i < messages.Length; i++) {

				//Display time instead of header for message?
				if (show_time && lasttime != messages[i].time) {
					lasttime = messages[i].time;
					sessiondata.userio.NewLine();
					sessiondata.userio.WriteLine(" -- {0} --", lasttime);
				}

				string chunk = messages[i].message;
				string rest = "";
				string output = "";

				// Wordwrap cuts chunk down to one line of at most width - 1 characters and puts
				// the remainder in rest; the loop ends when nothing remains. Example: width 80
				// wraps at 79 characters.
				while (chunk.Length > 0) {
					// One column is left free, presumably so a full line does not trigger the
					// terminal's own wrap before the explicit line break.
					Util.Wordwrap(ref chunk, out rest, sessiondata.userio.width - 1);
					output += chunk;
					// No line break is added after the last line, since WriteLine ends the output
					// itself.
					if (rest.Length > 0)
						output += "\r\n";
					chunk = rest;
				}

				sessiondata.userio.WriteLine(output);


				// Checked after each message so a user break stops the listing without printing
				// the rest.
				if (sessiondata.userio.userbreak) //Abort on breaks
					return;
			}
		}

		/// <summary>
		/// Gets and displays public messages
		/// </summary>
		/// <param name="sessiondata">A SessionData object for the current session</param>
		public static void cmdReviewPublicMessages(SessionData sessiondata) {

			MessageHistoryEntry[] messages = null;
			string argument = sessiondata.parameters;

			if (argument == "")
				argument = "10";

			bool show_time = false;
			string lasttime = "";

			//Check for options
			if (argument.IndexOf("/tid") >= 0) {
				// Same option handling as the private review: "/tid" must be removed before "/t"
				// is looked for.
				show_time = true;
				argument = argument.Remove(argument.IndexOf("/tid"), 4);
			}

			if (argument.IndexOf("/t") >= 0) {
				show_time = true;
				argument = argument.Remove(argument.IndexOf("/t"), 2);
			}

			//Check for filter argument
			int com = argument.IndexOf(',');

			// Same argument rules as the private review: a count before or after the comma and
			// text on the other side.
			if (com > 0) { //A comma was found

				//Get person identification and messages ahead of him/her
				string ident = argument.Substring(0, com);
				string message = argument.Substring(com + 1, argument.Length - com - 1);

				int nid = Util.StringToInt(ident);
				int nmessage = Util.StringToInt(message);

				if (nid > 0) { //Person id
					messages = sessiondata.activitylist.GetPublicMessages(nid, message);
				} else if (nmessage > 0) { //Message count ahead of person
					messages = sessiondata.activitylist.GetPublicMessages(nmessage, ident);
				} else { //Invalid parameters sent!
					sessiondata.userio.WriteLine("Felaktig parameter. Exepel på parametrar:");
					sessiondata.userio.WriteLine("  återse skrik 10          visar 10 senaste skriken");
					sessiondata.userio.WriteLine("  återse skrik Bertil      visar senaste skriken från bertil");
					sessiondata.userio.WriteLine("  återse skrik 5,lösenord  visar 5 senaste skriken som innehåller 'lösenord'");
					return;
				}
			} else {

				//Check if we have a numeric value for count
				int count = Util.StringToInt(argument);

				if (count > 0)
					messages = sessiondata.activitylist.GetPublicMessages(count, "");
				else //get based on filter
					messages = sessiondata.activitylist.GetPublicMessages(0, argument);
			}

			//Check for messages to display
			if (messages == null || messages.Length == 0) {
				sessiondata.userio.WriteLine("Inga meddelanden.");
				return;
			}

			//Display messages
			for (int i = 0; i < messages.Length; i++) {

				//Display time instead of header for message?
				if (show_time && lasttime != messages[i].time) {
					lasttime = messages[i].time;
					sessiondata.userio.NewLine();
					sessiondata.userio.WriteLine(" -- {0} --", lasttime);
				}

				// Public messages are wrapped together with the author's name and message type,
				// unlike private messages, which are wrapped as bare text.
				sessiondata.userio.WriteLine(
					Util.WordwrapMessages(Db.NameFromId(sessiondata, messages[i].author),
							messages[i].message,
							sessiondata.userio.width - 1,
							messages[i].type));

				if (sessiondata.userio.userbreak) //Abort on breaks
					return;
			}
		}

		/// <summary>
		/// Sends a response to the original author of last private message
		/// </summary>
		/// <param name="sessiondata">A SessionData object for the current session</param>
		public static void cmdRespond(SessionData sessiondata) {

			//If we have not yet received a private message we have no one to reply to!
			if (sessiondata.lastMessageOriginator == null || sessiondata.lastMessageOriginator == "") {
				// An empty or missing originator means no private message has been received in
				// this session.
				sessiondata.userio.WriteLine("Du har inte fått någon säg ännu.");
				return;
			}

			string block = sessiondata.parameters;
			// The arguments are rewritten to "name,text" so cmdSay resolves the last sender
			// exactly as if the user had typed it; with no text, cmdSay asks for the message
			// interactively.
			if (block == "")
				sessiondata.parameters = Db.NameFromId(sessiondata, sessiondata.lastMessageOriginator);
			else
				sessiondata.parameters = Db.NameFromId(sessiondata, sessiondata.lastMessageOriginator) + "," + block;

			// cmdSay reads sessiondata.parameters, so parameters must be set before this call.
			cmdSay(sessiondata); //And now for some black magic....
		}

		/// <summary>
		/// Removes permissions from a user
		/// </summary>
		/// <param name="sessiondata">A SessionData object for the current session</param>
		public static void cmdRemoveRightsOld(SessionData sessiondata) {

			IUserIO io = sessiondata.userio;
			string argument = sessiondata.parameters;

			if (argument == "")
				argument = io.GetLine("pl", "Subtrahera rättigheter för användare: ", 40);

			if (argument == "")
				return;

			Parser p = sessiondata.parser;
			string username = p.ParseName(argument, Parser.MATCH_USERNAME);
			if (username == "nomatch") {
				io.WriteLine("Okänt namn");
				return;
			}

			if (username == "ambigous") {
				io.WriteLine("Flertydigt namn");
				return;
			}

			Conference conf = Db.GetConference(sessiondata, sessiondata.currentconf);

			if (conf == null) { //No conference
				io.WriteLine("Kunde inte ladda mötet.");
				return;
			}

			int level = conf.defaultpermission;
			short rights;
			// The new rights depend only on the conference's default permission: 0 stays 0, and
			// any other value gives 1.
			if (level == 0)
				rights = 0;
			else
				rights = 1;

			// UpdateRights returning 0 is treated as success; any other value is reported as
			// failure.
			if (Db.UpdateRights(sessiondata, sessiondata.currentconf, username, rights) == 0)
				io.WriteLine("Rättigheter subtraherade för {0} i {1}.", Db.NameFromId(sessiondata, username), Db.NameFromId(sessiondata, sessiondata.currentconf));
			else
				io.WriteLine("Kunde inte ta bort rättigheter för {0} i {1}.", Db.NameFromId(sessiondata, username), Db.NameFromId(sessiondata, sessiondata.currentconf));
		}

		public static void cmdRemoveRights(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string argument = sessiondata.parameters;

			Conference conf = Db.GetConference(sessiondata, sessiondata.currentconf);

			if (conf == null) { //No conference
				io.WriteLine("Kunde inte ladda mötet.");
				return;
			}

			// The permission check comes before the name prompt, so a user without EDITCONFINFO is
			// refused before being asked for a name.
			if (!Db.HasPermission(sessiondata, sessiondata.currentconf, PermissionType.EDITCONFINFO)) {
				io.WriteLine("Du har inte rätt att subtrahera rättigheter för mötet.");
				return;
			}

			if (argument == "")
				argument = io.GetLine("pl", "Subtrahera rättigheter för användare: ", 40);

			// An empty line at the prompt means the user gave up; nothing is printed.
			if (argument == "")
				return;

			Parser p = sessiondata.parser;
			string username = p.ParseName(argument, Parser.MATCH_USERNAME);
			if (username == "nomatch") {
				io.WriteLine("Okänt namn");
				return;
			}

			if (username == "ambigous") {
				io.WriteLine("Flertydigt namn");
				return;
			}

			int level = conf.defaultpermission;
			short rights;
			if (level == 0)
				rights = 0;
			else
				rights = 1;

			if (Db.UpdateRights(sessiondata, sessiondata.currentconf, username, rights) == 0)
				io.WriteLine("Rättigheter subtraherade för {0} i {1}.", Db.NameFromId(sessiondata, username), Db.NameFromId(sessiondata, sessiondata.currentconf));
			else
				io.WriteLine("Kunde inte ta bort rättigheter för {0} i {1}.", Db.NameFromId(sessiondata, username), Db.NameFromId(sessiondata, sessiondata.currentconf));

		}

		public static void cmdSaveChanges(SessionData sessiondata) {

			IUserIO userio = sessiondata.userio;

			userio.Write("Sparar inställningar...");

			Util.Log(sessiondata, "Checkpoint started");

			Db.SaveUser(sessiondata);

			userio.Write(".");

			userio.WriteLine("klart!");

			Util.Log(sessiondata, "Checkpoint completed");
		}


		/// <summary>
		/// Sends a private message to the specificed person
		/// </summary>
		/// <param name="sessiondata">A SessionData object for the current session</param>
		public static void cmdSay(SessionData sessiondata) {

			// The input is trimmed, so " * " also turns into a yell to everyone.
			string argument = sessiondata.parameters.Trim();

			if (argument == "*") {
				// Parameters are cleared so cmdYell prompts for its own message instead of
				// treating "*" as text.
				sessiondata.parameters = "";
				cmdYell(sessiondata);
				return;
			}

			IUserIO io = sessiondata.userio;

			System.Collections.ArrayList recipients = new System.Collections.ArrayList();

			string addresseestring = null;
			string message = null;

			if (argument.StartsWith("/m")) {

				argument = argument.Substring(2);

				// Every element is a recipient name; this mode takes no inline message, so the
				// text is always read interactively.
				string[] names = argument.Split(',');

				foreach (string name in names) {
					string trimmedname = name.Trim();
					string uname = sessiondata.parser.ParseName(trimmedname, Parser.MATCH_ACTIVEUSERNAME, true);
					// An unresolved name is reported and skipped; the remaining names are still
					// used.
					if (uname == "nomatch") {
						io.WriteLine("Okänd användare: {0}", trimmedname);
					} else if (uname == "ambigous") {
						io.WriteLine("Flertydig användare: {0}", trimmedname);
					} else
						recipients.Add(uname);
				}

				if (recipients.Count == 0) {
					io.WriteLine("Det finns ingen person att skicka säg till.");
					return;
				}
			} else if (argument.StartsWith("/c")) {

				argument = argument.Substring(2);

				//Exctract recipients from comma separated list
				int comma = argument.IndexOf(",");
				if (comma != -1) {
					addresseestring = argument.Substring(0, comma);

					// This is always true when a comma was found, so the text after the comma is
					// always taken; text that is empty after trimming means "ask for it".
					if (comma < argument.Length) {
						message = argument.Substring(comma + 1).TrimStart();
						if (message == "")
							message = null;
					}
				} else {
					addresseestring = argument;
				}

				//Resolve name
				string uname = sessiondata.parser.ParseName(addresseestring, Parser.MATCH_CONFERENCENAME, true);

				if (uname == "nomatch") {
					io.WriteLine("Det finns inget sådant möte.");
					return;
				}

				if (uname == "ambigous") {
					io.WriteLine("Flertydigt möte.");
					return;
				}

				//Get conference userlist and loop through it
				string[] userlist = Db.GetConferenceMemberList(sessiondata, uname);
				if (userlist == null || userlist.Length == 0) {
					io.WriteLine("Något gick fel vid hämtning av medlemslistan.");
					return;
				}

				ActivityEntry[] onlineusers = Db.GetOnlineUsers(sessiondata, true);
				if (onlineusers == null || onlineusers.Length == 0) {
					io.WriteLine("Något gick fel vid hämtning av vilka-listan.");
					return;
				}

				//Perform double loop through conference member list and online user list
				//There really is no other way to do this in a transparent fashion right now!
				foreach (ActivityEntry activity in onlineusers)
					foreach (string member in userlist)
						if (activity.userid == member && member != sessiondata.user.ezid)
							recipients.Add(member);
			} else {

				//Get addressee
				string parstring = null;
				if (argument == null || argument.Length == 0) {
					parstring = io.GetLine("plsa", "Till: ", 64, sessiondata);
					if (parstring == "")
						return;
				} else {

					int comma = argument.IndexOf(",");
					if (comma != -1) {
						parstring = argument.Substring(0, comma);

						if (comma < argument.Length) {
							message = argument.Substring(comma + 1).TrimStart();
							if (message == "")
								message = null;
						}
					} else {
						parstring = argument;
					}
				}

				string uname = sessiondata.parser.ParseName(parstring, Parser.MATCH_ACTIVEUSERNAME, true);
				if (uname == "nomatch") {
					io.WriteLine("Det finns ingen sådan inloggad användare.");
					return;
				}

				if (uname == "ambigous") {
					io.WriteLine("Flertydigt användarnamn.");
					return;
				}

				recipients.Add(uname);
			}

			// Reached when no online member of the conference is online besides the sender.
			if (recipients.Count == 0) {
				io.WriteLine("Hittar ingen användare att skicka säg till.");
				return;
			}

			//Update our online status
			sessiondata.activitylist.Update(sessiondata, "säg", recipients.Count == 1 ? (string)recipients[0] : "*");

			//If recipient has been idle for more than 5 minutes, input a newline
			if (Util.CheckUserIdleTime(sessiondata, Util.ArrayListToStringArray(recipients), Constants.IDLE_LIMIT) > 0)
				io.NewLine();

			if (message == null) {
				//Notify originator on message addressees
				io.WriteLine("Säg skickas till{0}: ", recipients.Count == 1 ? "" : " följande personer");
				Util.NiceWriteStringArrayList(sessiondata, Db.ResolveNameFromArrayList(sessiondata, recipients));
				io.NewLine();

				//Read message
				string buffer = "";
				string tmessage = "";
				// Each line is sent as soon as input ends with an empty buffer; an empty line ends
				// the loop. A line with leftover buffer text is kept in message and sent with the
				// next line.
				do {
					tmessage = sessiondata.userio.GetLine("plswa", ref buffer, "Meddelande: ", sessiondata.userio.width - 13, sessiondata);

					//Check for aborted message
					if (io.userbreak)
						break;

					// message starts as null here; appending to null in C# gives just the typed
					// text.
					message += tmessage;

					sessiondata.userio.NewLine();

					// A message is sent only when the line was not empty and the buffer is empty,
					// meaning the input was not split by wrapping.
					if (tmessage.Length > 0 && buffer.Length == 0) {
						sendMessage(sessiondata, recipients, message);
						message = "";
						io.NewLine();
					}

				} while (tmessage.Length > 0);

				//Did user abort?
				if (io.userbreak) {
					io.NewLine();
					io.WriteLine("(avbruten)");
				}
			} else {
				//Message was specified, do not notify
				sendMessage(sessiondata, recipients, message);


			}
		}


		private static void sendMessage(SessionData sessiondata, System.Collections.ArrayList names, string message) {
			IUserIO io = sessiondata.userio;
			if (names.Count == 1) { //Single addressee
				string recipient = (string)names[0];
				// SendPrivateMessage returns "" when the recipient has turned off private
				// messages, the recipient id on success, and anything else on failure.
				string cnt = sessiondata.activitylist.SendPrivateMessage(sessiondata, recipient, message);

				//User has supressed incoming say's
				if (cnt == "")
					sessiondata.userio.WriteLine("{0} har stängt av säg-funktionen.", Db.NameFromId(sessiondata, recipient));
				else if (cnt == recipient)
					sessiondata.userio.WriteLine("Meddelandet sänt.");
				else
					sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");

			} else if (names.Count > 1) { //Multicast

				string[] recipients = sessiondata.activitylist.SendMulticastMessage(sessiondata, Util.ArrayListToStringArray(names), message);
				if (recipients == null) {
					sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
					return;
				}

				//Determine number of affected persons and show a message if some user
				//has disabled incoming say's
				int affected = 0;
				// Recipients that are missing from the list of those who received the message are
				// reported as having turned off private messages.
				foreach (string expected_affectd in names) {

					bool match = false;
					for (int n = 0; n < recipients.Length; n++)
						if (recipients[n] == expected_affectd) {
							match = true;
							break;
						}

					if (!match) {
						sessiondata.userio.WriteLine("{0} har stängt av säg-funktionen.", Db.NameFromId(sessiondata, expected_affectd));
					} else
						affected++;
				}

				// The message counts as sent if at least one recipient got it.
				if (affected > 0)
					sessiondata.userio.WriteLine("Meddelandet sänt.");
				else
					sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
			} else {
				// Callers check recipients.Count first, so this branch should not be reached.
				io.WriteLine("Hittar ingen användare att skicka säg till, detta ska inte kunna inträffa.");
			}
		}

		/// <summary>
		/// Sends a private message to the specificed person
		/// </summary>
		/// <param name="sessiondata">A SessionData object for the current session</param>
		public static void cmdSayOld(SessionData sessiondata) {

			string buffer, message;
			string recipient = "";

			buffer = sessiondata.parameters;

			string[] multicasts_recipients = null;

			//Resolve names first
			if (buffer.Trim().StartsWith("/m ")) {
				int namestart = buffer.IndexOf("/m ");
				buffer = buffer.Remove(namestart, 3).Trim();

				string[] names = buffer.Split(',');

				System.Collections.ArrayList rlist = new System.Collections.ArrayList();

				for (int n = 0; n < names.Length; n++) {

					string uname = sessiondata.parser.ParseName(names[n], Parser.MATCH_ACTIVEUSERNAME, true);
					if (uname != "nomatch" && uname != "ambigous")
						rlist.Add(uname);
				}

				if (rlist.Count == 0) {
					sessiondata.userio.WriteLine("Inga namn matchade.");
					return;
				}

				multicasts_recipients = new string[rlist.Count];
				for (int n = 0; n < multicasts_recipients.Length; n++)
					multicasts_recipients[n] = (string)rlist[n];

				buffer = "";

				if (multicasts_recipients.Length == 1)
					sessiondata.userio.WriteLine("Säg skickas till: " + Db.NameFromId(sessiondata, multicasts_recipients[0]));
				else {
					sessiondata.userio.Write("Säg skickas till följande person(er): ");
					for (int n = 0; n < multicasts_recipients.Length - 1; n++)
						sessiondata.userio.Write(Db.NameFromId(sessiondata, multicasts_recipients[n]) + ", ");
					sessiondata.userio.WriteLine(Db.NameFromId(sessiondata, multicasts_recipients[multicasts_recipients.Length - 1]));
				}
			} else {

				//Check if it is a "say all" from Yell command...
				if (buffer == "*") {
					sessiondata.parameters = "";
					cmdYell(sessiondata);
					return;
				}

				recipient = "";

				//If no commad line arguments, get username...
				int comma = buffer.IndexOf(',');
				// A comma at position 0 is not a separator; the whole text is then used as the
				// name.
				if (comma > 0) { //Recipient and message specified
					recipient = buffer.Substring(0, comma);
					buffer = buffer.Substring(comma + 1, buffer.Length - comma - 1).Trim();
				} else { //Only recipient or nothing
					if (buffer == "")
						recipient = sessiondata.userio.GetLine("plsa", "Till: ", 40, sessiondata);
					else
						recipient = buffer;

					buffer = "";

					if (recipient == "") //Aborted
						return;
				}

				//Resolve name
				Parser p = sessiondata.parser;
				// MATCH_ACTIVEUSERNAME must give exactly one match; if MATCH_USERNAME would have
				// matched more than one name, the resolved name is shown to the user.
				string uname = p.ParseName(recipient, Parser.MATCH_ACTIVEUSERNAME);
				switch (uname) {
					case "ambigous":
						sessiondata.userio.WriteLine("Flertydigt användarnamn.");
						return;
					case "nomatch":
						sessiondata.userio.WriteLine("Det finns ingen sådan inloggad användare.");
						return;
				}

				if (p.ParseName(recipient, Parser.MATCH_USERNAME, true) == "ambigous") {
					sessiondata.userio.WriteLine("Meddelandet skickas till {0}.", Db.NameFromId(sessiondata, uname));
					sessiondata.userio.NewLine();
				}

				recipient = uname;
			}

			//Send private message.
			if (buffer != "") {
				if (multicasts_recipients == null) {

					string cnt = sessiondata.activitylist.SendPrivateMessage(sessiondata, recipient, buffer);

					//User has supressed incoming say's
					if (cnt == "")
						sessiondata.userio.WriteLine("{0} har stängt av säg-funktionen.", Db.NameFromId(sessiondata, recipient));
					else if (cnt == recipient)
						sessiondata.userio.WriteLine("Meddelandet sänt.");
					else
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");

					//If name is idle, send newline
					Util.CheckUserIdleTime(sessiondata, recipient, Constants.IDLE_LIMIT);

				} else {
					//Send multicast message
					string[] recipients = sessiondata.activitylist.SendMulticastMessage(sessiondata, multicasts_recipients, buffer);

					if (recipients == null) {
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
					} else {

						//Determine number of affected persons and show a message if some user
						//has disabled incoming say's
						int affected = 0;
						foreach (string expected_affectd in multicasts_recipients) {

							bool match = false;
							for (int n = 0; n < recipients.Length; n++)
								if (recipients[n] == expected_affectd) {
									match = true;
									break;
								}

							if (!match) {
								sessiondata.userio.WriteLine("{0} har stängt av säg-funktionen.", Db.NameFromId(sessiondata, expected_affectd));
							} else
								affected++;
						}

						if (affected > 0)
							sessiondata.userio.WriteLine("Meddelandet sänt.");
					}

					//If name is idle, send newline
					Util.CheckUserIdleTime(sessiondata, multicasts_recipients, Constants.IDLE_LIMIT);
				}
				return;
			}

			//Input message to send
			sessiondata.activitylist.Update(sessiondata, "säg", recipient);

			message = "";

			bool firstmessage = false;

			while (true) {
				// message is passed by ref and keeps any typed text between prompts.
				buffer = sessiondata.userio.GetLine("plswa", ref message, "Meddelande: ", sessiondata.userio.width - 13, sessiondata);

				sessiondata.userio.NewLine();

				// An empty line ends input; the method only prints "(avbruten)" when the empty
				// line came from a user break.
				if (buffer == "") {
					if (sessiondata.userio.userbreak) {
						sessiondata.userio.NewLine();
						sessiondata.userio.WriteLine("(avbruten)");
					}
					return;
				}

				if (multicasts_recipients == null) {
					//Send message
					string cnt = sessiondata.activitylist.SendPrivateMessage(sessiondata, recipient, buffer);

					if (cnt == "")
						sessiondata.userio.WriteLine("{0} har stängt av säg-funktionen.", Db.NameFromId(sessiondata, recipient));
					else if (cnt != recipient)
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");

					// The idle check runs only after the first message of the session, not for
					// each line.
					if (!firstmessage) {
						//If name is idle, send newline
						Util.CheckUserIdleTime(sessiondata, recipient, Constants.IDLE_LIMIT);
						firstmessage = true;
					}
				} else {
					//Send multicast message
					string[] recipients = sessiondata.activitylist.SendMulticastMessage(sessiondata, multicasts_recipients, buffer);

					if (recipients == null) {
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
					} else {

						//Determine number of affected persons and show a message if some user
						//has disabled incoming say's
						int affected = 0;
						foreach (string expected_affectd in multicasts_recipients) {

							bool match = false;
							for (int n = 0; n < recipients.Length; n++)
								if (recipients[n] == expected_affectd) {
									match = true;
									break;
								}

							if (!match) {
								sessiondata.userio.WriteLine("{0} har stängt av säg-funktionen.", Db.NameFromId(sessiondata, expected_affectd));
							} else
								affected++;
						}

						if (affected <= 0)
							sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
					}

					if (!firstmessage) {
						//If name is idle, send newline
						Util.CheckUserIdleTime(sessiondata, multicasts_recipients, Constants.IDLE_LIMIT);
						firstmessage = true;
					}
				}
			}
		}

		/// <summary>
		/// Sends a private message to the specificed person
		/// </summary>
		/// <param name="sessiondata">A SessionData object for the current session</param>
		public static void cmdSayOldest(SessionData sessiondata) {

			string buffer, message;
			string recipient = "";

			buffer = sessiondata.parameters;

			string[] multicasts_recipients = null;

			//Resolve names first
			if (buffer.Trim().StartsWith("/m ")) {
				// Identical to cmdSayOld: options, name resolution and sending follow the same
				// rules.
				int namestart = buffer.IndexOf("/m ");
				buffer = buffer.Remove(namestart, 3).Trim();

				string[] names = buffer.Split(',');

				System.Collections.ArrayList rlist = new System.Collections.ArrayList();

				for (int n = 0; n < names.Length; n++) {

					string uname = sessiondata.parser.ParseName(names[n], Parser.MATCH_ACTIVEUSERNAME, true);
					if (uname != "nomatch" && uname != "ambigous")
						rlist.Add(uname);
				}

				if (rlist.Count == 0) {
					sessiondata.userio.WriteLine("Inga namn matchade.");
					return;
				}

				multicasts_recipients = new string[rlist.Count];
				for (int n = 0; n < multicasts_recipients.Length; n++)
					multicasts_recipients[n] = (string)rlist[n];

				buffer = "";

				if (multicasts_recipients.Length == 1)
					sessiondata.userio.WriteLine("Säg skickas till: " + Db.NameFromId(sessiondata, multicasts_recipients[0]));
				else {
					sessiondata.userio.Write("Säg skickas till följande person(er): ");
					for (int n = 0; n < multicasts_recipients.Length - 1; n++)
						sessiondata.userio.Write(Db.NameFromId(sessiondata, multicasts_recipients[n]) + ", ");
					sessiondata.userio.WriteLine(Db.NameFromId(sessiondata, multicasts_recipients[multicasts_recipients.Length - 1]));
				}
			} else {

				//Check if it is a "say all" from Yell command...
				if (buffer == "*") {
					sessiondata.parameters = "";
					cmdYell(sessiondata);
					return;
				}

				recipient = "";

				//If no commad line arguments, get username...
				int comma = buffer.IndexOf(',');
				if (comma > 0) { //Recipient and message specified
					recipient = buffer.Substring(0, comma);
					buffer = buffer.Substring(comma + 1, buffer.Length - comma - 1).Trim();
				} else { //Only recipient or nothing
					if (buffer == "")
						recipient = sessiondata.userio.GetLine("plsa", "Till: ", 40, sessiondata);
					else
						recipient = buffer;

					buffer = "";

					if (recipient == "") //Aborted
						return;
				}

				//Resolve name
				Parser p = sessiondata.parser;
				string uname = p.ParseName(recipient, Parser.MATCH_ACTIVEUSERNAME);
				switch (uname) {
					case "ambigous":
						sessiondata.userio.WriteLine("Flertydigt användarnamn.");
						return;
					case "nomatch":
						sessiondata.userio.WriteLine("Det finns ingen sådan inloggad användare.");
						return;
				}

				if (p.ParseName(recipient, Parser.MATCH_USERNAME, true) == "ambigous") {
					sessiondata.userio.WriteLine("Meddelandet skickas till {0}.", Db.NameFromId(sessiondata, uname));
					sessiondata.userio.NewLine();
				}

				recipient = uname;
			}

			//Send private message.
			if (buffer != "") {
				if (multicasts_recipients == null) {

					string cnt = sessiondata.activitylist.SendPrivateMessage(sessiondata, recipient, buffer);

					//User has supressed incoming say's
					if (cnt == "")
						sessiondata.userio.WriteLine("{0} har stängt av säg-funktionen.", Db.NameFromId(sessiondata, recipient));
					else if (cnt == recipient)
						sessiondata.userio.WriteLine("Meddelandet sänt.");
					else
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");

					//If name is idle, send newline
					Util.CheckUserIdleTime(sessiondata, recipient, Constants.IDLE_LIMIT);

				} else {
					//Send multicast message
					string[] recipients = sessiondata.activitylist.SendMulticastMessage(sessiondata, multicasts_recipients, buffer);

					if (recipients == null) {
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
					} else {

						//Determine number of affected persons and show a message if some user
						//has disabled incoming say's
						int affected = 0;
						foreach (string expected_affectd in multicasts_recipients) {

							bool match = false;
							for (int n = 0; n < recipients.Length; n++)
								if (recipients[n] == expected_affectd) {
									match = true;
									break;
								}

							if (!match) {
								sessiondata.userio.WriteLine("{0} har stängt av säg-funktionen.", Db.NameFromId(sessiondata, expected_affectd));
							} else
								affected++;
						}

						if (affected > 0)
							sessiondata.userio.WriteLine("Meddelandet sänt.");
					}

					//If name is idle, send newline
					Util.CheckUserIdleTime(sessiondata, multicasts_recipients, Constants.IDLE_LIMIT);
				}
				return;
			}

			//Input message to send
			sessiondata.activitylist.Update(sessiondata, "säg", recipient);

			message = "";

			bool firstmessage = false;

			while (true) {
				buffer = sessiondata.userio.GetLine("plswa", ref message, "Meddelande: ", sessiondata.userio.width - 13, sessiondata);

				sessiondata.userio.NewLine();

				if (buffer == "") {
					if (sessiondata.userio.userbreak) {
						sessiondata.userio.NewLine();
						sessiondata.userio.WriteLine("(avbruten)");
					}
					return;
				}

				if (multicasts_recipients == null) {
					//Send message
					string cnt = sessiondata.activitylist.SendPrivateMessage(sessiondata, recipient, buffer);

					if (cnt == "")
						sessiondata.userio.WriteLine("{0} har stängt av säg-funktionen.", Db.NameFromId(sessiondata, recipient));
					else if (cnt != recipient)
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");

					if (!firstmessage) {
						//If name is idle, send newline
						Util.CheckUserIdleTime(sessiondata, recipient, Constants.IDLE_LIMIT);
						firstmessage = true;
					}
				} else {
					//Send multicast message
					string[] recipients = sessiondata.activitylist.SendMulticastMessage(sessiondata, multicasts_recipients, buffer);

					if (recipients == null) {
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
					} else {

						//Determine number of affected persons and show a message if some user
						//has disabled incoming say's
						int affected = 0;
						foreach (string expected_affectd in multicasts_recipients) {

							bool match = false;
							for (int n = 0; n < recipients.Length; n++)
								if (recipients[n] == expected_affectd) {
									match = true;
									break;
								}

							if (!match) {
								sessiondata.userio.WriteLine("{0} har stängt av säg-funktionen.", Db.NameFromId(sessiondata, expected_affectd));
							} else
								affected++;
						}

						if (affected <= 0)
							sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
					}

					if (!firstmessage) {
						//If name is idle, send newline
						Util.CheckUserIdleTime(sessiondata, multicasts_recipients, Constants.IDLE_LIMIT);
						firstmessage = true;
					}
				}
			}
		}



	}
}
