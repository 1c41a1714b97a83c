/*
 * Command handlers on the partial Dispatcher class, each taking a SessionData that carries the raw
 * argument string (parameters), the user I/O channel, the parser and the logged-in user. Most
 * handlers read an argument or prompt for one, resolve names with Parser.ParseName, act through
 * Db, and write Swedish status lines to userio. ParseName returns the strings "ambigous" or
 * "nomatch" instead of an id when lookup fails. Listing commands first start a query (Db.query,
 * Db.queryByObject) and then page the results, through PrintQueryHits or repeated Db.fetchData
 * calls sized to the screen height. Navigation commands overwrite sessiondata.parameters and then
 * call another handler (cmdGo, cmdRead), so that field also passes arguments between handlers.
 */
using System;
using System.Collections;

namespace RalsaTec {
	public partial class Dispatcher {
		/// <summary>
		/// Lists texts by subject pattern, optionally limited to texts by an author or to comments
		/// on that author's texts, and reports how many were listed.
		/// </summary>
		public static void cmdListTexts(SessionData sessiondata) {
			string namearg = sessiondata.parameters;
			bool flag_originalinlagg = false;
			Parser parser = sessiondata.parser;

			// Any non-empty prefix of "originalinlägg", such as "orig", selects original-posts
			// mode, and namearg is cleared so the word is not also used as a subject pattern. The
			// length test is needed because every string starts with the empty string.
			if ("originalinlägg".StartsWith(namearg) && (namearg.Length > 0)) {
				flag_originalinlagg = true;
				namearg = "";
			}

			string person_match = "";
			// namearg and person_match are passed by ref, so parseSubjectArg can rewrite both. A
			// negative result ends the command. 1 selects texts by person_match and 2 selects
			// comments to that person's texts.
			int matchall = parseSubjectArg(sessiondata, ref namearg, ref person_match);

			if (matchall < 0)
				return;

			// status counts the lines written above the hit list, two for each heading plus its
			// blank line, and is handed to PrintQueryHits.
			int status = 0;
			if (matchall > 0) {
				if (matchall == 1) {
					sessiondata.userio.WriteLine("Listar texter för texter skrivna av {0}:", Db.NameFromId(sessiondata, person_match));
				} else if (matchall == 2) {
					sessiondata.userio.WriteLine("Listar kommentarer till texter skrivna av {0}:", Db.NameFromId(sessiondata, person_match));
				} else {
					// Any other positive value prints this error but still counts the lines and
					// falls through to the unrestricted query below.
					sessiondata.userio.WriteLine("Felaktig typ");
				}
				sessiondata.userio.NewLine();
				status += 2;
			}

			if ((namearg != null) && (!"".Equals(namearg))) {
				sessiondata.userio.WriteLine("Söker efter texter som matchar '{0}'...", namearg);
				sessiondata.userio.NewLine();
				status += 2;

				// Find subjects matching all arguments
				switch (namearg[0]) {
					case '%':
					case '/':
					case '=':
						break;
					default:
						namearg = "%%" + namearg + "%";
						break;
				}
			}

			RalsaTec.Soap.QueryData qData = null;

			// The branches differ in the fourth and last arguments (-1 and -1 for original posts,
			// 0 and 1 for the plain listing) and in where person_match goes: fifth slot for author
			// mode, sixth for comment mode.
			if (flag_originalinlagg) {
				qData = Db.query(sessiondata, 1, namearg, -1, "", "", "", "", 0, 0, 0, 0, -1);
			} else if (matchall == 1) {
				qData = Db.query(sessiondata, 1, namearg, 0, person_match, "", "", "", 0, 0, 0, 0, -1);
			} else if (matchall == 2) {
				qData = Db.query(sessiondata, 1, namearg, 0, "", person_match, "", "", 0, 0, 0, 0, -1);
			}

			else {
				qData = Db.query(sessiondata, 1, namearg, 0, "", "", "", "", 0, 0, 0, 0, 1);
			}
			// qData is only tested for null here. PrintQueryHits is given the session and status,
			// not qData, and returns the number of hits it printed.
			if (qData == null) {
				sessiondata.userio.WriteLine("Hittade inga texter som matchade."); 
				return;
			}
			int hit = PrintQueryHits(sessiondata, status);
			if (hit == 0) {
				if ((namearg != null) && (!"".Equals(namearg))) {
					sessiondata.userio.WriteLine("Hittade inga texter som matchade.");
				} else {
					sessiondata.userio.WriteLine("Inga texter listade.");
				}
			} else {
				sessiondata.userio.NewLine();
				sessiondata.userio.WriteLine("{0} texter listade.", hit);
			}
		}

		/// <summary>
		/// Lists subjects matching an optional pattern. It starts a queryByObject query and then
		/// fetches and prints results in screen-sized batches until a short batch, a null batch or
		/// a user break.
		/// </summary>
		public static void cmdListOrphants(SessionData sessiondata) {
			string namearg = sessiondata.parameters;
			int status = 0;
			if ((namearg != null) && (!"".Equals(namearg))) {
				sessiondata.userio.WriteLine("Söker efter ärenden som matchar '{0}'...", namearg);
				sessiondata.userio.NewLine();
				status = 2;

				// Find subjects matching all arguments
				switch (namearg[0]) {
					case '%':
					case '/':
					case '=':
						break;
					default:
						// Same wrapping rule as in cmdListTexts: "foo" becomes "%%foo%" unless it
						// already starts with %, / or =.
						namearg = "%%" + namearg + "%";
						break;
				}
			}
			RalsaTec.Soap.QueryData qData = Db.queryByObject(sessiondata, 0, namearg, 0, "", "", "", "", 0, 0, 0, 0, 0);
			if (qData == null) {
				sessiondata.userio.WriteLine("Hittade inga ärenden som matchade.");
				return;
			}
			int loadevery = 0,
				hit = 0;
			Header[] headers = null;
			RalsaTec.Soap.DocumentData[] ddatas = null;
			string loading = "-LOADING SUBJECTS-";
			// Four more lines are reserved on top of the search heading. Only the first batch is
			// shrunk by status: with height 25 and a pattern, status is 6, so the first fetch asks
			// for 24 - 6 = 18 rows and later fetches ask for 24.
			status += 4;

			// The loop repeats while the last batch was full (headers.Length >= loadevery) and the
			// user has not broken off. A batch shorter than requested means the results are used
			// up.
			do {
				loadevery = sessiondata.userio.height - 1;
				if (hit == 0) {
					loadevery -= status;
				}

				// With fBlink set, a loading marker is shown during the fetch and then erased with
				// one backspace-space-backspace per character, so the cursor ends where it began.
				if (sessiondata.user.Flag(UserFlags.fBlink)) {
					sessiondata.userio.Write(loading);
				}
				ddatas = Db.fetchData(sessiondata, loadevery);
				if (sessiondata.user.Flag(UserFlags.fBlink)) {
					for (int h = 0; h < loading.Length; ++h) {
						sessiondata.userio.Write("\b \b");
					}
				}
				// A null batch ends the listing. headers then keeps the previous batch, but the
				// loop is left before the while condition reads it.
				if (ddatas == null) break;
				else {
					headers = Util.convertDocumentDataToHeader(ddatas);
					foreach (Header header in headers) {
						// hit++ == 0 is true only for the very first subject printed across all
						// batches, which PrintSubject receives as its first-entry flag.
						PrintSubject(sessiondata, header, (hit++ == 0));
						if (sessiondata.userio.userbreak)
							break;
					}
				}
			} while (headers.Length >= loadevery && !sessiondata.userio.userbreak);
			if (hit == 0) {
				if ((namearg != null) && (!"".Equals(namearg))) {
					sessiondata.userio.WriteLine("Hittade inga ärenden som matchade.");
				} else {
					sessiondata.userio.WriteLine("Inga ärenden listade.");
				}
			} else {
				sessiondata.userio.NewLine();
				sessiondata.userio.WriteLine("{0} ärenden listade.", hit);
			}
		}

		/// <summary>
		/// Pages through Db.GetHeaderList in blocks of nGetHeaders using a running offset. i counts
		/// every entry consumed, and a new block is fetched whenever i is a multiple of the block
		/// size.
		/// </summary>
		public static void cmdListOrphantsOld(SessionData sessiondata) {
			string namearg = sessiondata.parameters;

			int i = 0;
			int nGetHeaders = sessiondata.userio.height;
			int offset = 0;
			// The block size follows the screen height but is capped at 100 rows per fetch.
			if (nGetHeaders > 100) //100 is a value never seen on 25 line screen
				nGetHeaders = 100;
			Header[] headers = null;

			while(true) {
				if ((i % nGetHeaders) == 0) {
					headers = Db.GetHeaderList(sessiondata,
								"", namearg, "",
								offset, nGetHeaders);

					if (headers == null) {
						sessiondata.userio.WriteLine("Kunde inte hämta textlistan.");
						return;
					}
					offset += nGetHeaders;
				}

				// Stops once the position inside the block passes its length. With a block size of
				// 25 and a block of 10 headers, i = 10 gives 10 % 25 + 1 = 11 > 10, so the command
				// returns.
				if ((i % nGetHeaders) + 1 > headers.Length)
					return;

				Header cur_head = headers[i++ % nGetHeaders];
				// Null entries are skipped without printing but still advance i. The first-entry
				// flag is i == 1 after the increment, so it is set only when the very first entry
				// is non-null.
				if (cur_head != null) {
					PrintSubject(sessiondata, cur_head, i == 1);
					if (sessiondata.userio.userbreak)
						break;
				}
			} //while (true)
		}

		/// <summary>
		/// Prints all user names in sorted order, or only those containing the argument as a
		/// case-insensitive substring. For example, "ann" matches "Anna".
		/// </summary>
		public static void cmdListUsers(SessionData sessiondata) {

			string args = sessiondata.parameters;
			string username = null;
			IUserIO userio = sessiondata.userio;
			ParseItem[] pUsers = Db.GetUserNames(sessiondata);
			// Sorting uses cmpParseItem, and the full list is fetched and sorted even when a
			// filter is given.
			Array.Sort(pUsers, new cmpParseItem());

			if (args.Trim() != "") {
				username = args.Trim();
				userio.WriteLine("Listar alla användare som innehåller ordet '{0}'...", username);
				userio.NewLine();
			}
			// i counts printed names. Filtering compares lower-cased copies of both strings.
			int i = 0;
			foreach (ParseItem p in pUsers) {
				if (userio.userbreak)
					break;
				if (username != null) {
					if (p.name.ToLower().IndexOf(username.ToLower()) != -1) {
						userio.WriteLine("{0}", p.name);
						i++;
					}
				} else {
					userio.WriteLine("{0}", p.name);
					i++;
				}
			}
				if (username != null) {
					if (i > 0) {
						userio.NewLine();
						userio.WriteLine("Hittade {0} användare.", i);
					} else {
						userio.WriteLine("Hittade inga användare som matchade.");
					}
				} else {
						userio.NewLine();
					// The total is pUsers.Length, not i, so it reports every user even if a user
					// break stopped the listing early.
					userio.WriteLine("Totalt {0} användare i systemet", pUsers.Length);
				}
		}

		/// <summary>
		/// Takes no argument: any text after the command is refused and nothing changes. Otherwise
		/// it sets logout and clears restart. Ending the session is left to whatever reads these
		/// flags.
		/// </summary>
		public static void cmdLogout(SessionData sessiondata) {
			string args = sessiondata.parameters;
			if (args != "") {
				if (sessiondata.user.Flag(UserFlags.fElisp))		// for compability with kom2.el
					sessiondata.userio.WriteLine("kickback enabled.");
				else
					sessiondata.userio.WriteLine("sluta/logga ut tar ingen parameter.");
				return;
			}

			sessiondata.restart = false;
			sessiondata.logout = true;
		}
		/// <summary>
		/// Opens a new letter to one recipient, taken from the argument or from a prompt of at most
		/// 40 characters. The sender's own id is added as a second receiver, and the letter is
		/// saved only when Edit returns 1.
		/// </summary>
		public static void cmdMail(SessionData sessiondata) {
			string person_name = "";
			Parser parser = sessiondata.parser; 
			if (sessiondata.parameters == "") {
				person_name = sessiondata.userio.GetLine("pl", "Till: ", 40);
			} else {
					person_name = sessiondata.parameters;
			}
			// An empty answer to the prompt cancels without touching the activity list or creating
			// a document.
			if (person_name == "") {
				return;
			}

			// The name is resolved in one pass with MATCH_BOTH and MATCH_SMTPNAME combined. "ambigous" and
			// "nomatch" are sentinel results, not names.
			string pn = parser.ParseName(person_name, Parser.MATCH_BOTH | Parser.MATCH_SMTPNAME);
			switch (pn) {
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt användarnamn.");
					return;
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt användarnamn.");
					return;
			}
			person_name = pn;

			// The activity is recorded as "brev" with the resolved recipient before the editor
			// opens.
			sessiondata.activitylist.Update(sessiondata, "brev", person_name);
			Document d = new Document(sessiondata);
			int v;
			v = d.AddReceiver(person_name);
			// Both failure codes print the same message, and the letter still goes on to the
			// editor with whatever receivers were added.
			switch (v) {
				case (int) Conference.Recipient.ok:
					break;
				case (int) Conference.Recipient.mottagarelistan_fylld:
				case (int) Conference.Recipient.errors:
					sessiondata.userio.WriteLine("Kunde inte addera {0}.",
										   Db.NameFromId(sessiondata, person_name));
					break;
				default:
					sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiver()");
					break;
			}
			// The sender's own ezid is added as a second receiver, with the same result handling
			// as the first.
			v = d.AddReceiver(sessiondata.user.ezid);
			switch (v) {
				case (int)Conference.Recipient.ok:
					break;
				case (int)Conference.Recipient.mottagarelistan_fylld:
				case (int)Conference.Recipient.errors:
					sessiondata.userio.WriteLine("Kunde inte addera {0}.",
										   Db.NameFromId(sessiondata, sessiondata.user.ezid));
					break;
				default:
					sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiver()");
					break;
			}
			// The recipient's note is shown only for non-SMTP recipients and only when the user
			// has fVisaListamottagare set.
			if (!Util.isSMTP(person_name) && sessiondata.user.Flag(UserFlags.fVisaListamottagare))
				cmdShowNote(sessiondata, person_name);
			if (d.Edit(false, false, true) == 1)
				d.Save();
			return;
		}
		/// <summary>
		/// Same letter flow as cmdMail, except for the two-pass name lookup and the note check
		/// further down.
		/// </summary>
		public static void cmdMailOld(SessionData sessiondata) {
			string person_name = "";
			Parser parser = sessiondata.parser; 
			if (sessiondata.parameters == "") {
				person_name = sessiondata.userio.GetLine("pl", "Till: ", 40);
			} else {
				person_name = sessiondata.parameters;
			}
			if (person_name == "") {
				return;
			}

			// The name is tried with MATCH_BOTH first. Only when that finds nothing is it tried
			// again with MATCH_SMTPNAME.
			string pn = parser.ParseName(person_name, Parser.MATCH_BOTH);
			switch (pn) {
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt användarnamn.");
					return;
				case "nomatch":
					// The SMTP pass is tried only after a plain nomatch. An ambiguous first pass
					// returns at once.
					pn = parser.ParseName(person_name, Parser.MATCH_SMTPNAME);
					if (pn == "ambigous") {
						sessiondata.userio.WriteLine("Flertydigt användarnamn.");
						return;
					}
					if (pn == "nomatch") {
						sessiondata.userio.WriteLine("Okänt användarnamn.");
						return;
					} else {
						person_name = pn;
					}
					break;
				default:
					person_name = pn;
					break;
			}

			sessiondata.activitylist.Update(sessiondata, "brev", person_name);
			Document d = new Document(sessiondata);
			int v;
			v = d.AddReceiver(person_name);
			switch (v) {
				case (int) Conference.Recipient.ok:
					break;
				case (int) Conference.Recipient.mottagarelistan_fylld:
				case (int) Conference.Recipient.errors:
					sessiondata.userio.WriteLine("Kunde inte addera {0}.",
					                       Db.NameFromId(sessiondata, person_name));
					break;
				default:
					sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiver()");
					break;
			}
			v = d.AddReceiver(sessiondata.user.ezid);
			switch (v) {
				case (int)Conference.Recipient.ok:
					break;
				case (int)Conference.Recipient.mottagarelistan_fylld:
				case (int)Conference.Recipient.errors:
					sessiondata.userio.WriteLine("Kunde inte addera {0}.",
												 Db.NameFromId(sessiondata, sessiondata.user.ezid));
					break;
				default:
					sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiver()");
					break;
			}
			// No SMTP test here, so cmdShowNote is also called for SMTP recipients.
			if (sessiondata.user.Flag(UserFlags.fVisaListamottagare))
				cmdShowNote(sessiondata, person_name);
			if (d.Edit(false, false, true) == 1)
				d.Save();
		}

		/// <summary>
		/// Marks a text, by default the last one read. It checks that the text exists, records the
		/// mark in the user's marks list without duplicates, and then stores it through
		/// Db.MarkDocument.
		/// </summary>
		public static void cmdMarkDocument(SessionData sessiondata) {
			string args = sessiondata.parameters;

			if (args == "")
				args = sessiondata.lastdoc.ToString();

			int nDoc = Util.StringToInt(args);
			if (nDoc <= 0) {
				sessiondata.userio.WriteLine("Felaktigt textnummer.");
				return;
			}

			Document doc = Db.GetHeader(sessiondata, nDoc);
			if (doc == null) {
				sessiondata.userio.WriteLine("Text {0} existerar inte.", nDoc);
				return;
			}
			// The local mark is added before the Db call and stays even if Db.MarkDocument fails.
			if (!sessiondata.user.marks.Contains(nDoc)) {
				sessiondata.user.marks.Add(nDoc);
			}
			if (!Db.MarkDocument(sessiondata, nDoc)) {
				sessiondata.userio.WriteLine("Misslyckades med att markera text {0}", nDoc);
			} else {
				sessiondata.userio.WriteLine("Text {0} markerad.", nDoc);
			}
		}
		/// <summary>
		/// Marks a text only in the local marks list, with no existence check and no Db call. An
		/// existing mark is removed and added again, so one entry remains.
		/// </summary>
		public static void cmdMarkDocumentOld(SessionData sessiondata) {
			string args = sessiondata.parameters;

			if (args == "")
				args = sessiondata.lastdoc.ToString();

			int nDoc = Util.StringToInt(args);
			if (nDoc <= 0) {
				sessiondata.userio.WriteLine("Felaktigt textnummer.");
				return;
			}

			if (sessiondata.user.marks.Contains(nDoc)) {
				sessiondata.userio.WriteLine("Texten var redan markerad, avmarkerar den först.");
				sessiondata.user.marks.Remove(nDoc);
			}
			sessiondata.user.marks.Add(nDoc);
			sessiondata.userio.WriteLine("Text {0} markerad.", nDoc);
		}

		/// <summary>
		/// Sets the session's single mark (markeddoc), by default to the last read text. Zero,
		/// negative or unparsable numbers are refused, and the text is not checked for existence.
		/// </summary>
		public static void cmdMarkSet(SessionData sessiondata) {
			string args = sessiondata.parameters;

			if (args == "") {
				args = sessiondata.lastdoc.ToString();
			}

			int nDoc = Util.StringToInt(args);
			if (nDoc <= 0) {
				sessiondata.userio.WriteLine("Felaktigt textnummer.");
				return;
			}
			sessiondata.markeddoc = nDoc;
			sessiondata.userio.WriteLine("Märket satt till text {0}.", nDoc);
		}

		/// <summary>
		/// Moves the current conference into another one after an exact "JA" confirmation. The
		/// user's mailbox is refused (currentconf equal to the user's ezid), as is moving a
		/// conference into itself.
		/// </summary>
		public static void cmdMoveConference(SessionData sessiondata) {
			string args = sessiondata.parameters;
			string target_name;

			if (sessiondata.currentconf == sessiondata.user.ezid) {
				sessiondata.userio.WriteLine("Du kan inte flytta din brevlåda");
				return;
			}

			if (args == "") {
				target_name = sessiondata.userio.GetLine("pl", "Flytta mötet till: ", Constants.MAX_CONFERENCENAMELEN);
			} else {
				target_name = args;
			}
			if (target_name == "") {
				return;
			}

			Parser parser = sessiondata.parser;

			string target = parser.ParseName(target_name, Parser.MATCH_BOTH);

			switch (target) {
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
				case "nomatch":
					sessiondata.userio.WriteLine("Ogiltigt mötesnamn.");
					return;
			}
			if (target == sessiondata.currentconf) {
				// The extra blank line is written only when the name came from the prompt.
				if (args == "") {
					sessiondata.userio.NewLine();
				}
				sessiondata.userio.WriteLine("Du kan inte flytta ett möte till sig självt!");
				return;
			}
			sessiondata.userio.WriteLine("Flytta mötet '{0}' till '{1}'",
										 Db.NameFromId(sessiondata, sessiondata.currentconf), Db.NameFromId(sessiondata, target));
			string choice = sessiondata.userio.GetLine("pl", "Är du riktigt säker, skriv JA: ", 8);
			// The match is case-sensitive: "ja" or anything else cancels. Db.MoveConference
			// returning 0 means success.
			if (choice == "JA") {
				if (Db.MoveConference(sessiondata, sessiondata.currentconf, target) == 0)
					sessiondata.userio.WriteLine("Mötet flyttat.");
				else
					sessiondata.userio.WriteLine("Flytten misslyckades.");

			} else
				sessiondata.userio.WriteLine("Inget hände.", target_name);
		}
		/// <summary>
		/// Moves one text into another conference. The argument is either "number,conference" or
		/// just a conference name, which then applies to the last read text. For example, "123,
		/// Test" moves text 123 to "Test".
		/// </summary>
		public static void cmdMoveDocument(SessionData sessiondata) {
			string conf_name = null;
			string args = sessiondata.parameters;
			int doc_num = 0;
			string confarg = null;

			if (args == "") {
				confarg = sessiondata.userio.GetLine("pl", "Flytta till möte: ", Constants.MAX_CONFERENCENAMELEN);
				sessiondata.userio.NewLine();
			} else
				confarg = args;

			// The comma is searched in args, not in confarg. When the name was prompted for, args
			// is empty, pos is -1, and the prompted name is used with lastdoc.
			int pos = args.IndexOf(",");
			// "," ger pos = 0
			
			if (pos != -1) {
				doc_num = Util.StringToInt(args.Substring(0, pos));
				confarg = args.Substring((pos == args.Length ?  pos : pos+1 )).Trim();
			} else
				doc_num = sessiondata.lastdoc;
			
			// A text listed among the user's drafts may not be moved.
			foreach (int i in sessiondata.user.drafts)
				if (i == doc_num) {
					sessiondata.userio.
						WriteLine("Du kan inte flytta en text som du har gjort !annat på.");
					return;
				}

			Document doc = Db.GetHeader(sessiondata, doc_num);
			if (doc == null) {
				sessiondata.userio.WriteLine("Text {0} existerar inte.", doc_num);
				return;
			}
			// Only the text's author or a user for whom isReceiverAdmin holds may move it.
			bool recipientIsAdmin = isReceiverAdmin(sessiondata, doc.header);
			
			if (doc.header.author != sessiondata.user.ezid && !recipientIsAdmin) {
				sessiondata.userio.
					WriteLine("Du har inga rättigheter att flytta texten.");
				return;
			}
			
			string confid = sessiondata.parser.ParseName(confarg, Parser.MATCH_BOTH);
			switch (confid) {
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
			}
				conf_name = confid;

				// The user also needs write permission in the target conference.
				if (!Db.HasWritePermission(sessiondata, confid)) {
					sessiondata.userio.WriteLine(
						"Du har inte skrivrättigheter i {0}.",
						Db.NameFromId(sessiondata, conf_name));
					return;
				}
				sessiondata.userio.WriteLine("Flyttar text {0} till {1}.",
				                             doc_num, Db.NameFromId(sessiondata, conf_name));
				// -1 from Db.MoveDocument means the move failed.
				if (Db.MoveDocument(sessiondata, doc_num, conf_name) == -1)
					sessiondata.userio.
						WriteLine(
						"Misslyckades. Textens mottagarlista kan ha förändrats.");
				else
					sessiondata.userio.WriteLine("Klart.");

		}
		/// <summary>
		/// Moves every text of the last-read text's discussion that lies in the current conference
		/// to another conference. This needs full (ALL) permission on the current conference, plus
		/// confirmations when target rights are missing or either conference is not open.
		/// </summary>
		public static void cmdMoveTree(SessionData sessiondata) {
			string conf_name = null;
			string args = sessiondata.parameters;
			string confid;

			if (!Db.HasPermission(sessiondata, sessiondata.currentconf, ConferencePermissions.ALL)) {
				sessiondata.userio.
					WriteLine("Du har inte rätt att flytta trädet. Administratörsrättigheter för mötet krävs."); 
				return;
			}

			// An empty prompt answer is passed to ParseName as is.
			if (args == "") {
				args = sessiondata.userio.GetLine("pl", "Flytta till möte: ", Constants.MAX_CONFERENCENAMELEN);
			}
			// The extra MATCH_USERNAME bit is ORed into the parse flags here, unlike in the other
			// name lookups.
			confid = sessiondata.parser.ParseName(args, Parser.MATCH_BOTH | Parser.MATCH_USERNAME);
			switch (confid) {
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
			}
			conf_name = confid;

			// Choosing the same conference only prints a message. No text is moved.
			if (confid == sessiondata.currentconf) {
				if (args == "")
					sessiondata.userio.NewLine();
				sessiondata.userio.
					WriteLine("Du kan inte flytta ett träd till samma möte som trädet redan ligger i.");
			} else {
				// The prompt is shown only when the user lacks READ_WRITE in the target. Answering
				// no ends the command.
				if (!Db.HasPermission(sessiondata, conf_name, ConferencePermissions.READ_WRITE) 
					&& ! Util.getPrompt(sessiondata, "Du har inte läs och skrivrättigheter i mötet, vill du verkligen flytta trädet? ", "ja", "nej")) {
					return;
				}

				Conference conf = Db.GetConference(sessiondata, sessiondata.currentconf);
				Conference targetConf = Db.GetConference(sessiondata, conf_name);

				// Moving from or to a conference whose default permission is not READ_WRITE needs an
				// extra confirmation.
				if (conf.defaultpermission != ConferencePermissions.READ_WRITE || targetConf.defaultpermission != ConferencePermissions.READ_WRITE) {
					if (conf.defaultpermission != ConferencePermissions.READ_WRITE)
						sessiondata.userio.WriteLine("Mötet du flyttar trädet ifrån är inte öppet");
					if (targetConf.defaultpermission != ConferencePermissions.READ_WRITE)
						sessiondata.userio.WriteLine("Mötet du flyttar trädet till är inte öppet");
					
					if (! Util.getPrompt(sessiondata, "Vill du fortsätta? ", "ja", "nej")) {
						return;
					}
				}

				Document doc = Db.GetHeader(sessiondata, sessiondata.lastdoc);
				if (doc == null) {
					sessiondata.userio.WriteLine("Kunde inte hämta in senast lästa text, avbryter.");
					return;
				}

				// Selects texts by the discussionId of the last read text, restricted to the
				// current conference.
				RalsaTec.Soap.QueryData texts = Db.queryByObject(sessiondata, 1, "", doc.header.discussionId, "", "", sessiondata.currentconf, "",0,0,0,0,0);
				if (texts == null) {
					sessiondata.userio.WriteLine("Antal texter att flytta 0");
					return;
				}

				// The count shown is the query's hitcount, before anything is moved.
				sessiondata.userio.WriteLine("Antal texter att flytta {0}", texts.hitcount);
				RalsaTec.Soap.DocumentData[] ddatas = null;
				// Results come in batches of up to 100, and each text is moved with its result
				// ignored. A null or empty batch ends the loop.
				while(true) {
					ddatas = Db.fetchData(sessiondata, 100);
					if (ddatas == null)
						break;
					if (ddatas.Length == 0)
						return;
					foreach (RalsaTec.Soap.DocumentData ddata in ddatas) {
						Db.MoveDocument(sessiondata, ddata.id, conf_name);
					}
				}
			}
		}
		/// <summary>
		/// Moves the whole tree holding the last read text, found through its root, with no
		/// permission checks or confirmations. Every id of the tree is moved, whatever conference
		/// it lies in.
		/// </summary>
		public static void cmdMoveTreeOld(SessionData sessiondata) {
			string conf_name = null;
			string args = sessiondata.parameters;

			if (args == "") {
				args = sessiondata.userio.GetLine("pl", "Flytta till möte: ", Constants.MAX_CONFERENCENAMELEN);
			}
			string confid = sessiondata.parser.ParseName(args, Parser.MATCH_BOTH);
			switch (confid) {
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
			}
				conf_name = confid;

				if (confid == sessiondata.currentconf) {
					if (args == "")
						sessiondata.userio.NewLine();
					sessiondata.userio.
						WriteLine("Du kan inte flytta ett träd till samma möte som trädet redan ligger i!");
					return;
				}
				int root = Db.GetDocumentTreeRoot(sessiondata, sessiondata.lastdoc);
				ArrayList ids = Db.GetDocumentTree(sessiondata, root);
				foreach (int doc_id in ids) {
					Db.MoveDocument(sessiondata, doc_id, conf_name);
				}
		}
		/// <summary>
		/// cmdMine and cmdMy both send to "*min" and differ only in the prefix passed to
		/// sendPublicMessage.
		/// </summary>
		public static void cmdMine(SessionData sessiondata) {
			sendPublicMessage(sessiondata, "Mina: ", "*min");
		}

		public static void cmdMy(SessionData sessiondata) {
			sendPublicMessage(sessiondata, "Mitt: ", "*min");
		}
		/// <summary>
		/// Sends the argument text to "*min" directly through the activity list. An empty argument
		/// does nothing, and a negative receiver count means sending failed.
		/// </summary>
		public static void cmdMyOld(SessionData sessiondata) {
			string message = sessiondata.parameters;
			if (message == "") {
				sessiondata.userio.WriteLine("Inget hände.");
				return;
			}
			int receivers = sessiondata.activitylist.SendPublicMessage(sessiondata, "*min", message);
			if (receivers < 0) {
				sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
				return;
			}
			sessiondata.userio.WriteLine("Meddelandet sänt till {0} mottagare.", Util.IntToString(sessiondata, receivers));
		}

		/// <summary>
		/// Classifies the result of a next-conference lookup. Any non-null nextconf gives 0. For
		/// null, it gives 2 when the unread list has entries, 3 when it is empty, and 1 when there
		/// is no unread list.
		/// </summary>
		static int nextConference(SessionData sessiondata, string nextconf) {
			if (nextconf == null && sessiondata.unreadlist != null && sessiondata.unreadlist.Length > 0)
				return 2;
			if (nextconf == null && sessiondata.unreadlist != null && sessiondata.unreadlist.Length == 0)
				return 3;

			if (nextconf == null)
				return 1;

			return 0;
		}

		/// <summary>
		///Declaration of operation
		/// </summary>
		public static void cmdNextConference(SessionData sessiondata, bool verbose) {
			// Rewrites parameters to carry the verbose choice, discarding any argument it held,
			// and then calls the one-argument overload.
			if (verbose)
				sessiondata.parameters = "";
			else
				sessiondata.parameters = "/q";

			cmdNextConference(sessiondata);
		}

		/// <summary>
		///Declaration of operation
		/// </summary>
		public static void cmdNextConference(SessionData sessiondata) {
			// Output is quiet only if "/q" appears anywhere in parameters.
			bool verbose = (sessiondata.parameters.IndexOf("/q") == -1); //Normalt true

			string nextconf = Db.GetNextConference(sessiondata);
			if (nextconf == null) {
				if (verbose)
					sessiondata.userio.WriteLine("Hittade inget annat möte att gå till.");
				return;
			}
			switch (nextConference(sessiondata, nextconf)) {
				case (1):
					if (verbose)
						sessiondata.userio.WriteLine("Hittade inget annat möte att gå till.");
					return;
				case (2):
					if (verbose)
						sessiondata.userio.WriteLine("Det finns inget annat möte med olästa texter i.");
					return;
				case (3):
					if (verbose)
						sessiondata.userio.WriteLine("Det finns inget möte med olästa texter i, av de möten du är medlem i.");
					return;
			}

			// The conference is passed to cmdGo by name through parameters, so cmdGo goes through
			// its usual name lookup.
			sessiondata.parameters = Db.NameFromId(sessiondata, nextconf);
			cmdGo(sessiondata);
		} //cmdNextConference

		/// <summary>
		///Declaration of operation
		/// </summary>
		public static void cmdNextDocument(SessionData sessiondata) {
			// 0 means no unread text in the current conference. Any other number is passed to
			// cmdRead as its argument.
			int docnum = Db.GetNextDocument(sessiondata);
			if (docnum == 0) {
				sessiondata.userio.WriteLine("Du har inga olästa texter i detta möte.");
				return;
			}
			sessiondata.parameters = docnum.ToString();
			cmdRead(sessiondata);
		}

		/// <summary>
		///Declaration of operation
		/// </summary>
		public static void cmdNextReply(SessionData sessiondata) {
			// The count is checked before Pop. Popping takes the most recently pushed reply and
			// removes it, so the next call offers the one below it.
			if (sessiondata.replystack.Count == 0) {
				sessiondata.userio.WriteLine("Du har inga olästa kommentarer.");
				return;
			}
			int docnum = (int)sessiondata.replystack.Pop();
			sessiondata.parameters = docnum.ToString();
			cmdRead(sessiondata);
		} //cmdNextReply

		/// <summary>
		///Declaration of operation
		/// </summary>
		public static void cmdNotImplemented(SessionData sessiondata) {
			sessiondata.userio.WriteLine("Kommandot är inte implementerat ännu.");
		} //cmdNotImplemented
	}
}
