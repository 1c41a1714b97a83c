/*
 * Carries out the information commands: the time, the status of a text, conference or user, lists
 * of subjects, search hits, marked texts and URLs, feedback statistics and poll results. Every
 * text list prints one row per text through PrintSubject or PrintSubjectFeedbackData. Both build
 * their row with SubjectRow, which colours each column from the user's scheme and fits the subject
 * to the screen width. cmdListSubjects and cmdSearchGlobal first start a query in Db and then call
 * PrintQueryHits, which collects the hits one screenful at a time with Db.fetchData. cmdStatus
 * picks StatusDocument, StatusConference or StatusUser from the form of its argument, and those
 * share StatusLine for their label and value lines.
 */
using System;
using System.Collections;
using System.Globalization;

namespace RalsaTec {
	public partial class Dispatcher {

		/// <summary>
		/// One row of a text list: number, date, author and subject, the subject cut to the
		/// screen width. printHeading puts the column heading above it.
		/// </summary>
		public static void PrintSubject(SessionData sessiondata, Header header, bool printHeading) {
			// Callers pass true only for their first row, so the heading appears once above the
			// list.
			if (printHeading)
				PrintSubjectHeading(sessiondata, false);
			sessiondata.userio.WriteLine(SubjectRow(sessiondata, header.docnum, Util.NiceWriteDate(header.created, Util.DATE_FMT_SHORT_DATE),
				header.author, null, header.subject));
		}

		/// <summary>
		/// As PrintSubject with the feedback column ("3p 1d") before the subject. A null header
		/// means the text cannot be read by the user: its number, author and feedback are shown
		/// without date and subject.
		/// </summary>
		public static void PrintSubjectFeedbackData(SessionData sessiondata, Header header, RalsaTec.Soap.FeedbackData fd, bool printHeading) {
			if (printHeading)
				PrintSubjectHeading(sessiondata, true);
			if (header == null)
				sessiondata.userio.WriteLine(SubjectRow(sessiondata, fd.id, "", fd.ezid, Util.getFeedbackString(fd), "(ej åtkomlig)"));
			else
				sessiondata.userio.WriteLine(SubjectRow(sessiondata, header.docnum, Util.NiceWriteDate(header.created, Util.DATE_FMT_SHORT_DATE),
					header.author, Util.getFeedbackString(fd), header.subject));
		}

		private static void PrintSubjectHeading(SessionData sessiondata, bool feedback) {
			if (feedback) {
				// The widths match SubjectRow: 7 for the number, 8 for the date, 20 for the author
				// and 7 for the feedback column.
				sessiondata.userio.WriteLine("{0,7} {1,-8}  {2,-20} {3,-7} {4}", "Text", "Datum", "Författare", "P/D", "Ärende");
				sessiondata.userio.WriteLine("{0,7} {1,-8}  {2,-20} {3,-7} {4}", "----", "-----", "----------", "---", "------");
			} else {
				sessiondata.userio.WriteLine("{0,7} {1,-8}  {2,-20} {3}", "Text", "Datum", "Författare", "Ärende");
				sessiondata.userio.WriteLine("{0,7} {1,-8}  {2,-20} {3}", "----", "-----", "----------", "------");
			}
		}

		private static string SubjectRow(SessionData sessiondata, int docnum, string date, string author, string feedback, string subject) {
			Colorscheme colors = sessiondata.user.colors;
			string name = Db.NameFromId(sessiondata, author);
			// The name is cut to the 20-character column; for example a 25-character name keeps
			// its first 20 characters.
			if (name.Length > 20)
				name = name.Substring(0, 20);
			// Each column is preceded by its colour code from the user's colour scheme.
			string row = String.Format("{0}{1,7} {2}{3,-8}  {4}{5,-20} ",
				Term.getColor(sessiondata, colors.get(Colorscheme.COLOR_LIST_SUBJECT_TEXT)), docnum,
				Term.getColor(sessiondata, colors.get(Colorscheme.COLOR_LIST_SUBJECT_DATE)), date,
				Term.getColor(sessiondata, colors.get(Colorscheme.COLOR_LIST_SUBJECT_NAME)), name);
			// The feedback column appears only when a string is given; PrintSubject passes null.
			if (feedback != null)
				row += String.Format("{0}{1,-7} ", Term.getColor(sessiondata, colors.get(Colorscheme.COLOR_LIST_SUBJECT_FEEDBACK)), feedback);
			// The subject colour is part of the prefix passed to smartTrim, and the subject is
			// fitted into width - 1 columns.
			row = Util.smartTrim(sessiondata, row + Term.getColor(sessiondata, colors.get(Colorscheme.COLOR_LIST_SUBJECT_SUBJECT)),
				subject, sessiondata.userio.width - 1);
			// The reset to the normal colour is added after trimming so the cut can never remove
			// it.
			return row + Term.getColor(sessiondata, colors.get(Colorscheme.COLOR_LIST_SUBJECT_NORMAL));
		}

		/// <summary>
		/// Takes a leading "av <namn>" (texts written by the person, 1) or "till <namn>" /
		/// "kommentarer till <namn>" (comments to texts written by the person, 2) off namearg
		/// and puts the person's id in person_match; a subject pattern may follow after a comma
		/// and is left in namearg. 0 when there is no person, -1 (already told) when the name is
		/// unknown or ambiguous.
		/// </summary>
		public static int parseSubjectArg(SessionData sessiondata, ref string namearg, ref string person_match) {
			// A null argument is treated as empty.
			string arg = (namearg == null) ? "" : namearg.Trim();
			string lower = arg.ToLower();
			int type;

			// The prefixes are matched on the lowercased copy but cut from arg, so the name keeps
			// its case. The lengths 3, 17 and 5 are the lengths of the prefixes.
			if (lower.StartsWith("av ")) {
				type = 1;
				arg = arg.Substring(3);
			} else if (lower.StartsWith("kommentarer till ")) {
				type = 2;
				arg = arg.Substring(17);
			} else if (lower.StartsWith("till ")) {
				type = 2;
				arg = arg.Substring(5);
			} else {
				// With no person prefix, the trimmed argument is written back as the subject
				// pattern.
				namearg = arg;
				return 0;
			}

			string name = arg;
			namearg = "";
			// Text after the first comma is the subject pattern; for example "av xyz, abc" gives
			// name "xyz", namearg "abc" and type 1.
			int pos = arg.IndexOf(',');
			if (pos != -1) {
				name = arg.Substring(0, pos);
				namearg = arg.Substring(pos + 1).Trim();
			}

			// A blank name counts as unknown without asking the parser.
			string ezid = (name.Trim() == "") ? "nomatch" : sessiondata.parser.ParseName(name, Parser.MATCH_USERNAME);
			if (ezid == "nomatch") {
				sessiondata.userio.WriteLine("Okänt användarnamn.");
				return -1;
			}
			if (ezid == "ambigous") {
				sessiondata.userio.WriteLine("Flertydigt användarnamn.");
				return -1;
			}
			person_match = ezid;
			return type;
		}

		/// <summary>
		/// "Se tiden", also what the prompt offers when there is nothing left to read.
		/// </summary>
		public static void cmdTime(SessionData sessiondata) {
			CultureInfo sv = new CultureInfo("sv-SE", true);
			DateTime now = DateTime.Now;
			// Weeks start on Monday, and week 1 is the first week with at least four days in the
			// new year.
			int week = sv.Calendar.GetWeekOfYear(now, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

			sessiondata.userio.WriteLine("Klockan är {0}, {1} (vecka {2}).", now.ToString("HH:mm:ss", sv),
				now.ToString("dddd 'den' d MMMM yyyy", sv), week);
			sessiondata.userio.WriteLine("Du har varit inloggad i {0}.", Util.NiceWrite(sessiondata,
				(int)(now - sessiondata.logintime).TotalMinutes, "mindre än en minut", "minut", "minuter"));
		}

		/// <summary>
		/// "Status <person/möte/text>". A number is a text; without an argument the last read
		/// text (flag 25) or the current conference.
		/// </summary>
		public static void cmdStatus(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters.Trim();

			if (param == "") {
				// The last read text is used only when the flag is set and a text has been read
				// (lastdoc > 0).
				if (sessiondata.user.Flag(User.f_textstatus_as_default) && sessiondata.lastdoc > 0) {
					StatusDocument(sessiondata, sessiondata.lastdoc);
				} else if (Db.IsUserEzid(sessiondata, sessiondata.currentconf)) {
					StatusUser(sessiondata, sessiondata.currentconf);
				} else {
					StatusConference(sessiondata, sessiondata.currentconf);
				}
				return;
			}

			// A leading digit means a text number, and numbers of 0 or less are refused.
			if (param[0] >= '0' && param[0] <= '9') {
				int docnum = Util.StringToInt(param);
				if (docnum <= 0) {
					io.WriteLine("Felaktigt textnummer.");
					return;
				}
				StatusDocument(sessiondata, docnum);
				return;
			}

			// MATCH_BOTH accepts both user and conference names; the ezid then decides which
			// status is shown.
			string ezid = sessiondata.parser.ParseName(param, Parser.MATCH_BOTH);
			if (ezid == "nomatch") {
				io.WriteLine("Okänt namn.");
			} else if (ezid == "ambigous") {
				io.WriteLine("Flertydigt namn.");
			} else if (Db.IsUserEzid(sessiondata, ezid)) {
				StatusUser(sessiondata, ezid);
			} else {
				StatusConference(sessiondata, ezid);
			}
		}

		private static void StatusLine(SessionData sessiondata, string label, object value) {
			// The label is padded to 16 characters so the values line up in one column.
			sessiondata.userio.WriteLine("  {0,-16}: {1}", label, value);
		}

		private static void StatusDocument(SessionData sessiondata, int docnum) {
			IUserIO io = sessiondata.userio;
			Document doc = Db.GetDocument(sessiondata, docnum);
			if (doc == null) {
				io.WriteLine("Text {0} existerar inte.", docnum);
				return;
			}
			// The last argument is true only for polls.
			doc.header.Display(sessiondata, true, doc.doctype == Document.DOCTYPE_POLL);
			io.WriteLine("Antal kommentarer: {0}", doc.header.replies.Count);
			foreach (Reply r in doc.header.replies) {
				io.WriteLine("  Kommentar i text {0} av {1}", r.docnum, Db.NameFromId(sessiondata, r.id));
			}
			if (doc.footer != null && doc.footer.Trim() != "")
				io.WriteLine("Fotnot: {0}", doc.footer);
			string feedback = Util.getFeedbackString(doc.header.positiveFeedback, doc.header.negativeFeedback);
			if (feedback != "")
				io.WriteLine("Puckar/dissar: {0}", feedback);
			// marks holds boxed text numbers, so Contains compares them as ints.
			if (sessiondata.user.marks.Contains(docnum))
				io.WriteLine("(markerad av dig)");
		}

		private static void StatusConference(SessionData sessiondata, string ezid) {
			IUserIO io = sessiondata.userio;
			Conference conf = Db.GetConference(sessiondata, ezid);
			if (conf == null) {
				io.WriteLine("Kunde inte hämta mötet.");
				return;
			}
			io.WriteLine("Status för {0}", conf.name);
			io.NewLine();
			StatusLine(sessiondata, "Skapat", Util.NiceWriteDate(conf.created, Util.DATE_FMT_SMART) + " av " + Db.NameFromId(sessiondata, conf.creator));
			StatusLine(sessiondata, "Senast ändrat", Util.NiceWriteDate(conf.updated, Util.DATE_FMT_SMART));
			if (conf.parent != null && conf.parent != "")
				StatusLine(sessiondata, "Under", Db.NameFromId(sessiondata, conf.parent));
			StatusLine(sessiondata, "Typ", Util.confTypeToString(conf.defaultpermission, new int[0]));
			StatusLine(sessiondata, "Texter", Db.GetDocCount(sessiondata, ezid));
			StatusLine(sessiondata, "Olästa", Db.GetUnreadCount(sessiondata, ezid));
			StatusLine(sessiondata, "Undermöten", conf.childcount);
			string[] members = Db.GetConferenceMemberList(sessiondata, ezid);
			// A null member list is shown as 0 members.
			StatusLine(sessiondata, "Medlemmar", (members == null) ? 0 : members.Length);
			if (conf.presentation > 0)
				StatusLine(sessiondata, "Presentation", "text " + conf.presentation);
			if (conf.keywords != null && conf.keywords.Length > 0)
				StatusLine(sessiondata, "Nyckelord", String.Join(", ", conf.keywords));
			io.NewLine();
			io.WriteLine(Util.IsMember(sessiondata, ezid) ? "Du är medlem." : "Du är inte medlem.");
		}

		private static void StatusUser(SessionData sessiondata, string ezid) {
			IUserIO io = sessiondata.userio;
			// The logged-in user is taken from the session, so values not yet saved are shown;
			// other users are fetched from Db.
			User user = (ezid == sessiondata.user.ezid) ? sessiondata.user : Db.GetUser(sessiondata, ezid, true);
			if (user == null) {
				io.WriteLine("Kunde inte hämta användaren.");
				return;
			}
			io.WriteLine("Status för {0}", Db.NameFromId(sessiondata, ezid));
			io.NewLine();
			long loggedon = Util.isUserLoggedOn(sessiondata, ezid);
			// A positive result is the number of seconds logged on, so subtracting it from now
			// gives the login time.
			if (loggedon > 0)
				StatusLine(sessiondata, "Inloggad sedan", Util.NiceWriteDate(DateTime.Now.AddSeconds(-loggedon), Util.DATE_FMT_SMART));
			else
				StatusLine(sessiondata, "Senast inloggad", Util.NiceWriteDate(user.lastlogin, Util.DATE_FMT_SMART));
			StatusLine(sessiondata, "Skapad", Util.NiceWriteDate(user.created, Util.DATE_FMT_SMART));
			StatusLine(sessiondata, "Inloggningar", user.nLogins);
			StatusLine(sessiondata, "Lästa texter", user.nRead);
			StatusLine(sessiondata, "Skrivna texter", user.nWritten);
			StatusLine(sessiondata, "Säg-rader", user.nSayLines);
			StatusLine(sessiondata, "Skrik-rader", user.nYellLines);
			StatusLine(sessiondata, "Enkäter", user.nQuestionaires);
			int nconfs = (user.members == null) ? 0 : user.members.Length;
			// "möte" is used for exactly one conference, "möten" otherwise.
			StatusLine(sessiondata, "Medlem i", nconfs + ((nconfs == 1) ? " möte" : " möten"));
			if (user.presentation > 0)
				StatusLine(sessiondata, "Presentation", "text " + user.presentation);
			if (user.note > 0)
				StatusLine(sessiondata, "Lapp", "text " + user.note);
			// StatusJoined prints nothing when all the given fields are empty.
			StatusJoined(sessiondata, "Adress", new string[] {user.address1, user.address2, user.address3, user.address4});
			StatusJoined(sessiondata, "Telefon", new string[] {user.phone1, user.phone2, user.phone3});
			StatusJoined(sessiondata, "E-post", new string[] {user.email1, user.email2});
			StatusJoined(sessiondata, "Hemsida", new string[] {user.homepage});
			StatusJoined(sessiondata, "Organisation", new string[] {user.organisation});
		}

		// One status line of the non-empty values, none when all are empty.
		private static void StatusJoined(SessionData sessiondata, string label, string[] values) {
			ArrayList list = new ArrayList();
			foreach (string v in values) {
				if (v != null && v.Trim() != "")
					list.Add(v.Trim());
			}
			if (list.Count > 0)
				StatusLine(sessiondata, label, String.Join(", ", (string[])list.ToArray(typeof(string))));
		}

		/// <summary>
		/// Pages through the hits of the session's last query a screenful at a time, one
		/// PrintSubject row each (cmdListTexts, cmdListSubjects, cmdSearchGlobal). status is the
		/// number of lines printed above the first batch. Returns the number of rows listed.
		/// </summary>
		private static int PrintQueryHits(SessionData sessiondata, int status) {
			int loadevery = 0,
				hit = 0;
			Header[] headers = null;
			RalsaTec.Soap.DocumentData[] ddatas = null;
			string loading = "-LOADING SUBJECTS-";

			// Four more lines are reserved on the first screen in addition to the caller's lines.
			// With height 25 and status 2, the first batch is 24 - 6 = 18 rows and later batches
			// are 24.
			status += 4;
			do {
				loadevery = sessiondata.userio.height - 1;
				if (hit == 0) {
					loadevery -= status;
				}
				// With the blink flag set, the loading text is shown during the fetch and then
				// erased with one backspace-space-backspace per character.
				if (sessiondata.user.Flag(UserFlags.fBlink)) {
					sessiondata.userio.Write(loading);
				}
				ddatas = Db.fetchData(sessiondata, loadevery);
				if (sessiondata.user.Flag(UserFlags.fBlink)) {
					for (int h = 0; h < loading.Length; ++h) {
						sessiondata.userio.Write("\b \b");
					}
				}
				// Running out of hits ends the paging.
				if ((ddatas == null) || (ddatas.Length == 0))
					break;
				headers = Util.convertDocumentDataToHeader(ddatas);
				foreach (Header header in headers) {
					// hit++ == 0 is true only for the very first row across all batches, so the
					// heading is printed once.
					PrintSubject(sessiondata, header, (hit++ == 0));
					if (sessiondata.userio.userbreak)
						break;
				}
			} while (headers.Length >= loadevery && !sessiondata.userio.userbreak);
			return hit;
		}

		/// <summary>
		/// "Lista ärenden": the first texts of the threads in the current conference, optionally
		/// those whose subject matches the argument.
		/// </summary>
		public static void cmdListSubjects(SessionData sessiondata) {
			string namearg = sessiondata.parameters.Trim();
			int status = 0;
			if (namearg != "") {
				sessiondata.userio.WriteLine("Söker efter ärenden som matchar '{0}'...", namearg);
				sessiondata.userio.NewLine();
				// The two lines written above count against the first screen.
				status = 2;

				// An argument starting with '%', '/' or '=' is passed unchanged; otherwise it is
				// wrapped, so "foo" becomes "%%foo%".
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
			RalsaTec.Soap.QueryData qData = Db.queryByObject(sessiondata, 1, namearg, -1, "", "", sessiondata.currentconf, "", 0, 0, 0, 0, 0);
			// Only the null check uses qData; the rows themselves come from Db.fetchData in
			// PrintQueryHits.
			if (qData == null) {
				sessiondata.userio.WriteLine("Hittade inga ärenden som matchade.");
				return;
			}
			int hit = PrintQueryHits(sessiondata, status);
			if (hit == 0) {
				if (namearg != "") {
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
		/// "Sök <ord>": texts whose contents hold the words, in all conferences when flag 32 is
		/// set, else in the current one; "/m" searches the current one.
		/// </summary>
		public static void cmdSearchGlobal(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string words = sessiondata.parameters.Trim();
			bool global = sessiondata.user.Flag(User.f_global_searches);

			// The "/m" prefix forces a search of the current conference even when the global flag
			// is set.
			if (words.StartsWith("/m")) {
				global = false;
				words = words.Substring(2).Trim();
			}
			if (words == "") {
				words = io.GetLine("pl", "Vad vill du söka efter? ", 64).Trim();
				// A break at the prompt or an empty answer cancels the search.
				if (io.userbreak || words == "")
					return;
			}

			sessiondata.activitylist.Update(sessiondata, "sök", "");
			io.WriteLine("Söker efter texter som innehåller '{0}'...", words);
			io.NewLine();

			RalsaTec.Soap.QueryData qData;
			// A global search gives no object, while a local search limits the query to
			// currentconf.
			if (global)
				qData = Db.query(sessiondata, 1, "", 0, "", "", "", words, 0, 0, 0, 0, -1);
			else
				qData = Db.queryByObject(sessiondata, 1, "", 0, "", "", sessiondata.currentconf, words, 0, 0, 0, 0, -1);
			int hit = 0;
			if (qData != null)
				hit = PrintQueryHits(sessiondata, 2);
			if (hit == 0) {
				io.WriteLine("Hittade inga texter som matchade.");
			} else {
				io.NewLine();
				io.WriteLine("{0} texter hittade.", hit);
			}
		}

		/// <summary>
		/// "Lista statistik <dagar>": per writer, the texts that got pucks or disses in the last
		/// days (all time without an argument), their points and distinct givers.
		/// </summary>
		public static void cmdStatistics(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string parameters = sessiondata.parameters.Trim();
			int days = 0;
			if (parameters != "") {
				days = Util.StringToInt(parameters);
				// StringToInt's -1 is treated as invalid input. 0 days means all time, as the line
				// below shows.
				if (days == -1) {
					io.WriteLine("Parametern antal dagar är felaktig.");
					return;
				}
				io.WriteLine("Statistik för {0} dagar tillbaka:", days);
				io.NewLine();
			}

			// The Unix epoch is used as the start date when no limit is given.
			DateTime from = (days > 0) ? DateTime.Now.AddDays(-days) : Util.UnixTimeToDateTime(0);
			// A text with both kinds is in both lists; it is counted once.
			Hashtable texts = new Hashtable();
			// Both lists cover the same period. For a text that is in both, the entry from the
			// second list replaces the first.
			for (int type = 0; type <= 1; type++) {
				RalsaTec.Soap.FeedbackData[] list = Db.GetFeedbackList(sessiondata, type, from, DateTime.Now, 0);
				if (list != null) {
					foreach (RalsaTec.Soap.FeedbackData fd in list)
						texts[fd.id] = fd;
				}
			}
			if (texts.Count == 0) {
				io.WriteLine("Hittar inga puckar eller dissar.");
				return;
			}

			// Per writer: texts, pucks, disses, givers (summed over the texts).
			Hashtable writers = new Hashtable();
			foreach (RalsaTec.Soap.FeedbackData fd in texts.Values) {
				// The first text of a writer creates that writer's sums array.
				int[] sums = (int[])writers[fd.ezid];
				if (sums == null) {
					sums = new int[4];
					writers[fd.ezid] = sums;
				}
				sums[0]++;
				sums[1] += fd.positive;
				sums[2] += fd.negative;
				sums[3] += fd.distinct;
			}
			// Each SortList keeps the writer's index in ezids together with the name, so rows
			// sorted by cmpSortList can find their sums again.
			SortList[] order = new SortList[writers.Count];
			string[] ezids = new string[writers.Count];
			writers.Keys.CopyTo(ezids, 0);
			for (int i = 0; i < ezids.Length; i++)
				order[i] = new SortList(i, Db.NameFromId(sessiondata, ezids[i]));
			Array.Sort(order, new cmpSortList());

			io.WriteLine("{0,-30} {1,6} {2,6} {3,6} {4,6}", "Namn", "Texter", "Puckar", "Dissar", "Unika");
			io.WriteLine("{0,-30} {1,6} {2,6} {3,6} {4,6}", "----", "------", "------", "------", "-----");
			foreach (SortList row in order) {
				if (io.userbreak)
					break;
				int[] sums = (int[])writers[ezids[row.index]];
				io.WriteLine("{0,-30} {1,6} {2,6} {3,6} {4,6}", row.str, sums[0], sums[1], sums[2], sums[3]);
			}
		}

		/// <summary>
		/// "Lista markerade": the texts in user.marks.
		/// </summary>
		public static void cmdListMarked(SessionData sessiondata) {
			ArrayList marks = sessiondata.user.marks;
			if (marks == null || marks.Count == 0) {
				sessiondata.userio.WriteLine("Du har inga markerade texter.");
				return;
			}
			// The conversion to int[] requires every mark to be an int.
			int[] docnums = (int[])marks.ToArray(typeof(int));
			Header[] headers = Db.GetHeaderList(sessiondata, docnums, 0, docnums.Length);
			for (int i = 0; i < headers.Length && !sessiondata.userio.userbreak; i++) {
				PrintSubject(sessiondata, headers[i], i == 0);
			}
			sessiondata.userio.NewLine();
			// The count shown is the number of headers returned, not the number of rows printed
			// before a break.
			sessiondata.userio.WriteLine("{0} markerade texter.", headers.Length);
		}

		/// <summary>
		/// "Lista urler <ord>": the user's EARLs, those whose URL or EARL holds the word when
		/// one is given.
		/// </summary>
		public static void cmdListUrls(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			// The filter and both fields are lowercased, so the match is a case-insensitive
			// substring test.
			string filter = sessiondata.parameters.Trim().ToLower();
			EarlDataRec[] list = Db.GetURLList(sessiondata);
			if (list == null)
				return;

			int n = 0;
			foreach (EarlDataRec e in list) {
				if (io.userbreak)
					break;
				if (filter != "" && e.url.ToLower().IndexOf(filter) == -1 && e.earl.ToLower().IndexOf(filter) == -1)
					continue;
				// The heading is printed before the first matching row, so an empty result prints
				// no heading.
				if (n++ == 0) {
					io.WriteLine("{0,-8} {1,7}  {2}  {3}", "Skapad", "Träffar", "EARL", "URL");
					io.WriteLine("{0,-8} {1,7}  {2}  {3}", "------", "-------", "----", "---");
				}
				// created is stored as Unix time and converted before formatting.
				string row = String.Format("{0,-8} {1,7}  {2}  ", Util.NiceWriteDate(Util.UnixTimeToDateTime(e.created), Util.DATE_FMT_SHORT_DATE),
					e.accesses, e.earl);
				io.WriteLine(Util.smartTrim(sessiondata, row, e.url, io.width - 1));
			}
			if (n == 0 && filter != "") {
				io.WriteLine("Hittade inga urler som matchade.");
			} else if (n == 0) {
				io.WriteLine("Du har inga urler.");
			} else {
				io.NewLine();
				io.WriteLine("{0} urler listade.", n);
			}
		}

		/// <summary>
		/// "Resultat <text>": the answers to a poll, per question and answer, once the poll is
		/// over (its writer may look earlier).
		/// </summary>
		public static void cmdResults(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters.Trim();
			// Without an argument the last read text is used.
			int docnum = (param == "") ? sessiondata.lastdoc : Util.StringToInt(param);
			if (docnum <= 0) {
				io.WriteLine("Felaktigt textnummer.");
				return;
			}
			Document doc = Db.GetDocument(sessiondata, docnum);
			if (doc == null) {
				io.WriteLine("Text {0} existerar inte.", docnum);
				return;
			}
			if (doc.doctype != Document.DOCTYPE_POLL) {
				io.WriteLine("Texten är ingen enkät.");
				return;
			}
			// Until the poll's time limit, only its writer sees the results; others are told when
			// they will be shown.
			if (doc.header.pollTimeLimit > DateTime.Now && doc.header.author != sessiondata.user.ezid) {
				io.WriteLine("Enkäten redovisas {0}.", Util.NiceWriteDate(doc.header.pollTimeLimit, Util.DATE_FMT_LONG_WITHOUT_SECONDS));
				return;
			}
			string[][] votes = Db.GetVoteLists(sessiondata, docnum);
			if (votes == null)
				return;

			io.WriteLine("Resultat för enkät {0}: {1}", docnum, doc.header.subject);
			// k counts only question lines and is the index of this question's answer in each
			// vote. For example, with lines text, question, question, k is 0 and then 1.
			int k = 0;
			for (int i = 0; i < doc.header.nLines && !io.userbreak; i++) {
				if (!Document.isQuestion(doc.lines[i]))
					continue;
				io.NewLine();
				io.WriteLine("Fråga {0} ({1}):", k + 1, Document.questionToString(doc.lines[i]));
				// Answers sorted, each with its number of voters.
				SortedList answers = new SortedList();
				foreach (string[] vote in votes) {
					// A missing or empty answer is counted under "(blankt)".
					string answer = (k < vote.Length && vote[k] != "") ? vote[k] : "(blankt)";
					// SortedList keeps the answers sorted by their text while the counts are added
					// up.
					answers[answer] = (answers.ContainsKey(answer) ? (int)answers[answer] : 0) + 1;
				}
				foreach (DictionaryEntry a in answers) {
					// Each percentage is taken of all votes, blank answers included.
					io.WriteLine("  {0}: {1} ({2})", a.Key, a.Value, Util.calcPercentage((int)a.Value, votes.Length));
				}
				k++;
			}
			io.NewLine();
			io.WriteLine("Antal svar: {0}", votes.Length);
		}
	}
}
