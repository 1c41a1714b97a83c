/*
 * Holds one text as an array of line strings plus a Header, and runs the line editor that builds
 * it. Edit reads one line at a time from userio and appends, overwrites or inserts it, or sends a
 * line starting with '!' through parseCommands to a cmd method. The shared state is
 * lines[0..header.nLines-1] and header.currentLine, which runs from 0 to nLines; nLines means the
 * next line is appended. A line ending in '\n' closes a paragraph and any other line is
 * soft-wrapped into the next. Display prints a stored text and, for an open poll the user has not
 * voted in, asks each question and can save the answers; ConvertFromParagraphs and
 * _cvtParagraphToLines wrap stored paragraphs into lines.
 */
using System;
using System.Collections;
using System.Text;
using RalsaTec.Soap;

namespace RalsaTec
{
	/// <summary>
	/// Contains the data and methods for a text.
	/// </summary>
	public partial class Document
	{
		/// <summary>
		/// Values for doctype. The constructor sets DOCTYPE_NORMAL; cmdPoll and
		/// ConvertFromParagraphs switch to DOCTYPE_POLL, which makes Display treat "## " lines as
		/// questions.
		/// </summary>
		public const int DOCTYPE_NORMAL = 0;
		public const int DOCTYPE_POLL = 1;
		public const int DOCTYPE_SMTP = 2;

		/// <summary>
		/// Passed to every Db, Util, Term and Parser call; it also supplies the current user, whose
		/// flags steer most of the output.
		/// </summary>
		private SessionData sessiondata;
		/// <summary>
		/// Taken from sessiondata.userio in the constructor. Several methods use sessiondata.userio
		/// directly instead, which is the same object unless the session swaps it later.
		/// </summary>
		private IUserIO userio;
		public int doctype;
		/// <summary>
		/// Holds the line count, cursor, subject, receivers, reply links, spoiler indexes and poll
		/// deadline that the editing methods read and update.
		/// </summary>
		public Header header;

		/// <summary>
		/// Set only by the !annat command in Edit; Save passes it to Db.SaveDocument.
		/// </summary>
		public bool draft;
		/// <summary>
		/// Size of the lines array, which is allocated once. The commands that add a line refuse
		/// when nLines is above 898, because an ADDLINE_INSERT shift writes to index nLines + 1,
		/// which must stay below 900.
		/// </summary>
		public const int MAX_LINES = 900;
		/// <summary>
		/// Modes for AddLine: ADD appends at nLines and ignores the row argument, INSERT shifts
		/// lines down to open the given row, and CHANGE overwrites a row without changing nLines.
		/// </summary>
		private const int ADDLINE_ADD = 0;
		private const int ADDLINE_INSERT = 1;
		private const int ADDLINE_CHANGE = 2;

		/// <summary>
		/// Command codes equal the index of the command word in commands. parseCommands returns
		/// CMD_UNKNOWN when nothing matches; CMD_NOTHING (0) means an empty or ambiguous command
		/// whose message has already been printed.
		/// </summary>
		private const int CMD_UNKNOWN = -1;
		private const int CMD_NOTHING = 0;
		private const int CMD_SAVE = 1;
		private const int CMD_QUIT = 2;
		private const int CMD_ABORT = 3;
		private const int CMD_DELETE = 4;
		private const int CMD_READ_WHOLE = 5;
		private const int CMD_CHANGE_SUBJECT = 6;
		private const int CMD_ADD_RECEIVER = 7;
		private const int CMD_ADD_COPY = 8;
		private const int CMD_REMOVE_RECEIVER = 9;
		private const int CMD_HELP1 = 10;
		private const int CMD_HELP2 = 11;
		private const int CMD_SAY = 12;
		private const int CMD_YELL = 13;
		private const int CMD_WHO = 14;
		private const int CMD_RESPOND = 15;
		private const int CMD_CHANGE_ROW = 16;
		private const int CMD_ADD_RECEIVER2 = 17;
		private const int CMD_MOVE = 18;
		private const int CMD_PERSONAL = 19;
		private const int CMD_POLL = 20;
		private const int CMD_QUESTION = 21;
		private const int CMD_READ = 22;
		private const int CMD_INSERT = 23;
		private const int CMD_REVIEW_REPLY = 24;
		private const int CMD_LIST_CONFS = 25;
		private const int CMD_I = 26;
		private const int CMD_BEGIN = 27;
		private const int CMD_MY = 28;
		private const int CMD_REPLACE = 29;
		private const int CMD_DRAFT = 30;
		private const int CMD_SPELL = 31;
		private const int CMD_SPOILER = 32;
		private const int CMD_FAQ = 33;
		private const int CMD_URL = 34;

		/// <summary>
		/// Index i is the command word for code i, so this order must stay in step with the CMD_
		/// constants. Slot 0 is empty and every search starts at 1. Both "?" and "hjälp" lead to
		/// help, and "addera" and "mottagare" both add a receiver.
		/// </summary>
		private string[] commands = {"", "spara", "bort", "avbryt", "radera", "hela", "ärende", "addera", "kopia", "subtrahera", "?", "hjälp",
										 "säg", "skrik", "vilka", "svara", "ändra", "mottagare", "flytta", "personlig", "enkät", "fråga", "läsa", "infoga", 
										 "återse", "möten", "jag", "börja", "min", "byt", "annat", "stava", "spoiler", "faq", "url"};

		/// <summary>
		/// Count of live Document objects. It is raised in the constructor and lowered in the
		/// finalizer, so it drops only when the garbage collector finalizes an object, not when the
		/// object stops being used.
		/// </summary>
		public static int instances = 0;

		/// <summary>
		/// Shown by Display as a footnote when it holds more than whitespace.
		/// </summary>
		public string footer = null;
		/// <summary>
		/// Only the first header.nLines slots count; slots past that may hold old text. A trailing
		/// '\n' marks a hard break; a line without one continues on the next line.
		/// </summary>
		public string[] lines;

		/// <summary>
		/// When a stored line is brought back for editing, its '\n' and one trailing space are cut
		/// off before the user sees it. These flags remember what was cut so Edit can put it back
		/// when the line is stored again. They carry over between passes of the Edit loop.
		/// </summary>
		private bool hardCR = false;
		private bool addSpace = false;

		/// <summary>
		/// Allocates all MAX_LINES slots at once and starts with an empty header whose author and
		/// creation time come from Init.
		/// </summary>
		public Document(SessionData sessiondata)
		{
			System.Threading.Interlocked.Increment(ref instances);

			this.sessiondata = sessiondata;
			userio = sessiondata.userio;
			doctype = DOCTYPE_NORMAL;
			lines = new string[MAX_LINES];
			header = new Header();
			Init();
		}

		~Document()
		{
			System.Threading.Interlocked.Decrement(ref instances);
		}

		/// <summary>
		/// Resets only author, creation time and subject. Lines, receivers and the doctype are left
		/// as they are.
		/// </summary>
		public void Init()
		{
			header.author = sessiondata.user.ezid;
			header.created = DateTime.Now;
			header.subject = "";
		}

		/// <summary>
		/// showHeader prints the Header first and showFooter adds the end line, footnote, feedback
		/// and reply list. resetLineCount zeroes userio.linecount before printing. userbreak is
		/// cleared so that a break left over from earlier does not cut the body short.
		/// </summary>
		public void Display(bool showHeader, bool showFooter, bool resetLineCount)
		{
			if (resetLineCount) userio.linecount = 0;

			userio.userbreak = false;

			if (showHeader)
				header.Display(sessiondata, true, doctype == DOCTYPE_POLL);

			// Questions are asked only while the poll is open and the user has not voted.
			// Otherwise question lines are printed like ordinary text.
			bool viewingEnkat = doctype == DOCTYPE_POLL && header.pollTimeLimit > DateTime.Now && !Db.HasVoted(sessiondata, header.docnum);
			Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_DOCUMENT_NORMAL));

			ArrayList enkatsvar = null;

			if (viewingEnkat) {
				int nQuestions = questioncount();
				userio.WriteLine(" ** Den här enkäten har {0}",
								 Util.NiceWrite(sessiondata, nQuestions, "inga frågor", "fråga", "frågor"));
			}
			// Stops as soon as userbreak is set, either by the user or by a declined spoiler.
			for (int i = 0; i < header.nLines && !userio.userbreak; i++) {			
				// The question type is shown and getAnswer prompts right away, so answers are
				// collected in line order while the text is printed. Question lines themselves are
				// not printed.
				if (viewingEnkat && isQuestion(lines[i])) {
					userio.WriteLine("Frågetyp: " + questionToString(lines[i]));
					if (enkatsvar == null)
						enkatsvar = new ArrayList();

					enkatsvar.Add(getAnswer(lines[i]));
				} else {
					// spoilerLines holds zero-based line indexes. Declining sets userbreak, which
					// skips the rest of the body and the footer and prints "(avbruten)".
					if (header.spoilerLines.Contains(i)) {
						if (!Util.getPrompt(sessiondata, "Visa spoiler? ", "ja", "nej", false, false)) {
							userio.NewLine();
							userio.userbreak = true;
							break;
						}
						// Returns the cursor, blanks 26 columns with spaces and returns again, so
						// the spoiler prompt is wiped before the hidden line is printed.
						userio.Write("\r");
						userio.Write("".PadRight(26, ' '));
						userio.Write("\r");
					}
					// A hard line is printed with Write because its own '\n' ends it; a soft line
					// gets a newline from WriteLine; an empty string prints a blank line.
					if (lines[i].Length > 0) {
						if (lines[i].EndsWith("\n")) {
							userio.Write(lines[i]);
						} else {
							userio.WriteLine(lines[i]);
						}
					} else {
						userio.NewLine();
					}
				}
			}
			if (userio.userbreak)
				userio.WriteLine("(avbruten)");

			// The "Slut på text" line is printed only when the user has FLAG_HIDE_TEXT_FOOTER set
			// and reading was not broken off. The text number is left out while it is not
			// positive.
			if (showFooter) {
				if (!userio.userbreak) {
					if (sessiondata.user.Flag(User.FLAG_HIDE_TEXT_FOOTER)) {
						userio.NewLine();
						userio.Write("Slut på text ");
						if (header.docnum > 0)
							userio.Write("{0} ", header.docnum);
						userio.WriteLine("av {0}", Db.NameFromId(sessiondata, header.author));
					}
					
				} else {
					userio.NewLine();
				}
			}

			// The "---" separator before the footnote, and the one before replies and feedback,
			// are printed only when FLAG_HIDE_TEXT_FOOTER is not set.
			if (showFooter) {
				if (footer != null && footer.Trim() != "") {
					if (!sessiondata.user.Flag(User.FLAG_HIDE_TEXT_FOOTER)) {
							userio.WriteLine("---");
					}
					userio.Write(" * Fotnot: ");
					Term.setColor(sessiondata, sessiondata.user.colors.get(Color.FOOTER));
					userio.WriteLine(footer);
					Term.setColor(sessiondata, sessiondata.user.colors.get(Color.TEXT));
				}

				if (!sessiondata.user.Flag(User.FLAG_HIDE_TEXT_FOOTER)) {
					// A separator is needed only if something follows it: at least one reply, or a
					// non-empty feedback summary for a user who has feedback turned on.
					if (header.replies.Count > 0 || (sessiondata.user.Flag(User.FLAG_FEEDBACK) && (GetFeedbackString(header.positiveFeedback, header.negativeFeedback).Length > 0)))
						userio.WriteLine("---");
				}

				if (sessiondata.user.Flag(User.FLAG_FEEDBACK)) {
					string outp = GetFeedbackString(header.positiveFeedback, header.negativeFeedback);
					if (outp != "") {
						userio.Write("Texten har blivit ");
						Term.setColor(sessiondata, sessiondata.user.colors.get(Color.FOOTER));
						userio.WriteLine(outp);
						Term.setColor(sessiondata, sessiondata.user.colors.get(Color.TEXT));
					}
				}
				// Each feedback entry is listed with its size. A positive value is printed as is
				// under "Puckad"; any other value is negated and printed under "Dissad", so -3
				// shows as "Dissad (3)".
				if (sessiondata.user.Flag(User.FLAG_REVIEW_REPLY)) {
					if (header.positiveFeedback > 0 || header.negativeFeedback > 0) {
						FeedbackItem[] fb = Db.GetFeedback(sessiondata, header.docnum);
						if (fb != null) {
							for (int i = 0; i < fb.Length; i++) {
								if (fb[i].value > 0)
									userio.WriteLine("Puckad ({0}) av {1} {2}", fb[i].value, Db.NameFromId(sessiondata, fb[i].ezid), Util.NiceWriteDate(fb[i].date, Util.DATE_FMT_LONG));
								else
									userio.WriteLine("Dissad ({0}) av {1} {2}", 0-fb[i].value, Db.NameFromId(sessiondata, fb[i].ezid), Util.NiceWriteDate(fb[i].date, Util.DATE_FMT_LONG));
							}
						}
					}
				}

				// With FLAG_RESPOND, read replies are wrapped in [] and unread ones in (). Without
				// it, only read replies get [] and unread ones are printed bare.
				foreach (Reply r in header.replies) {
					if (sessiondata.user.Flag(User.FLAG_RESPOND)) {
						if (r.dbread)
							userio.Write("[");
						else
							userio.Write("(");

						userio.Write("Kommentar i text {0} av ", r.docnum);
						Term.setColor(sessiondata, sessiondata.user.colors.get(Color.FOOTER));
						userio.Write(Db.NameFromId(sessiondata, r.id));
						Term.setColor(sessiondata, sessiondata.user.colors.get(Color.TEXT));
						// The reply's conference is named only with FLAG_VISIBLE, and only when it
						// is set, is not a user's id and is not already one of this text's
						// receivers.
						if (sessiondata.user.Flag(User.FLAG_VISIBLE) && r.replyConf != null && r.replyConf != "" && !Db.IsUserEzid(sessiondata, r.replyConf) && !header.receiverExists(header.receivers, r.replyConf))
							userio.Write(" i {0}", Db.NameFromId(sessiondata, r.replyConf));

						if (r.dbread)
							userio.Write("]");
						else
							userio.Write(")");
					
						userio.NewLine();
					} else {
						if (r.dbread)
							userio.Write("[");

						userio.Write("Kommentar i text {0} av ", r.docnum);
						Term.setColor(sessiondata, sessiondata.user.colors.get(Color.FOOTER));
						userio.Write(Db.NameFromId(sessiondata, r.id));
						Term.setColor(sessiondata, sessiondata.user.colors.get(Color.TEXT));
						if (sessiondata.user.Flag(User.FLAG_VISIBLE) && !Db.IsUserEzid(sessiondata, r.replyConf) && r.replyConf != null && r.replyConf != "" && !header.receiverExists(header.receivers, r.replyConf))
							userio.Write(" i {0}", Db.NameFromId(sessiondata, r.replyConf));

						if (r.dbread)
							userio.Write("]");

						userio.NewLine();
					}
				}
			}
			// After the body, the collected answers are listed from 1 and the user is asked
			// whether to save them. A break during reading counts as "n" and skips the prompt. An
			// empty reply also counts as "n", and a break at the prompt returns without saving.
			if (viewingEnkat && enkatsvar != null) {
				userio.NewLine();
				for (int i = 0; i < enkatsvar.Count; i++)
					userio.WriteLine("{0}: {1}", i + 1, (string)enkatsvar[i]);

				userio.NewLine();


				// spara enkätresultat
				string yesno = "";
				if (userio.userbreak)
					yesno = "n";

				while(yesno != "n" && yesno != "j") {
					yesno = userio.GetLine("plm", "Spara dina enkätsvar (j/n) : ", 1).ToLower();
					if (yesno == "")
						yesno = "n";

					if (userio.userbreak)
						return;
				}

				if (yesno == "j") {
					string[] odpowiedzi = new string[enkatsvar.Count];
					for (int i = 0; i < enkatsvar.Count;i ++) {
						odpowiedzi[i] = (string)enkatsvar[i];
					}


					// A return of 0 from Db.Vote counts as success; any other value is reported as
					// a failure.
					if (Db.Vote(sessiondata, header.docnum, odpowiedzi) == 0)
						userio.WriteLine("Dina svar har sparats.");
					else
						userio.WriteLine("Dina svar kunde inte sparas.");
				}
			}
		}

		/// <summary>
		/// Gets the textual representation of the feedback.
		/// </summary>
		/// <param name="positive"></param>
		/// <param name="negative"></param>
		/// <returns></returns>
		private string GetFeedbackString(int positive, int negative)
		{
			// Each count falls into one of five buckets: below 1, 1–3, 4–9, 10–19 and 20 or more.
			// The pair of buckets picks one of 25 phrases. Example: 5 positive and 2 negative
			// falls into 4–9 and 1–3, giving "puckad, men också fått lite diss". Both counts below
			// 1 give "".
			string s = null;
			
			if (positive < 1) {
				if (negative < 1)
					s = "";
				else if (negative < 4)
					s = "lite dissad";
				else if (negative < 10)
					s = "dissad";
				else if (negative < 20)
					s = "rejält dissad";
				else
					s = "FETT dissad";
			} else if (positive < 4) {
				if (negative < 1)
					s = "lite puckad";
				else if (negative < 4)
					s = "lite puckad och lite dissad";
				else if (negative < 10)
					s = "dissad, men lite puckad också";
				else if (negative < 20)
					s = "rejält dissad, men lite puckad också";
				else
					s = "FETT dissad och knappt puckad alls";
			} else if (positive < 10) {
				if (negative < 1)
					s = "puckad";
				else if (negative < 4)
					s = "puckad, men också fått lite diss";
				else if (negative < 10)
					s = "både puckad och dissad";
				else if (negative < 20)
					s = "rejält dissad, men också puckad";
				else
					s = "FETT dissad, men även puckad";
			} else if (positive < 20) {
				if (negative < 1)
					s = "rejält puckad";
				else if (negative < 4)
					s = "rejält puckad, men också fått lite diss";
				else if (negative < 10)
					s = "rejält puckad och fått en del diss";
				else if (negative < 20)
					s = "både puckad och rejält dissad";
				else
					s = "FETT dissad, men även rejält puckad";
			} else { // pos >= 20
				if (negative < 1)
					s = "puckad utav bara helvete";
				else if (negative < 4)
					s = "FETT puckad, men också fått lite diss";
				else if (negative < 10)
					s = "FETT puckad, men också fått en del diss";
				else if (negative < 20)
					s = "FETT puckad, men också rejält dissad";
				else
					s = "både FETT puckad och FETT dissad (wow!)";
			}

			// The user's own words replace every "puck" and "diss" substring in the phrase. The
			// second replacement runs on the output of the first.
			if (sessiondata.user.posFeedbackString != "")
				s = s.Replace("puck", sessiondata.user.posFeedbackString);

			if (sessiondata.user.negFeedbackString != "")
				s = s.Replace("diss", sessiondata.user.negFeedbackString);

			return s;
		}

		/// <summary>
		/// Checks if the receipient is already in the receipient list.
		/// </summary>
		/// <param name="receiver"></param>
		/// <returns></returns>
		public bool ValidateReceipient(Receiver rec)
		{
			// A receiver counts as already present only when both id and tagType match, so the
			// same id may appear once as a receiver and once as a copy. Returns true when rec can
			// be added.
			foreach(Receiver r in header.receivers) {
				if ((r.id == rec.id) && r.tagType == rec.tagType) {
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks if the user has write permission in all receivers, if not, removes the receiver.
		/// </summary>
		public void CheckReceipientsPermission()
		{
			// Receivers to drop are collected first and removed afterwards, because removing from
			// header.receivers inside its own foreach would make the ArrayList enumerator throw.
			// E-mail receivers are never checked.
			ArrayList dropList = new ArrayList();

			foreach(Receiver r in header.receivers) {
				if (!r.smtp && !Db.HasPermission(sessiondata, r.id, RalsaTec.Permission.WRITE)) {
					dropList.Add(r);
				}
			}

			if (dropList.Count > 0)
				userio.NewLine();

			// RemoveReceiver takes out the first entry with that id whatever its tag type, so the
			// entry removed may not be the one that failed the check.
			foreach(Receiver r in dropList) {
				userio.WriteLine("Inga skrivrättigheter i {0}, tar bort mottagaren.", Db.NameFromId(sessiondata, r.id));

				if (!RemoveReceiver(r.id)) {
					userio.WriteLine("Fel vid borttagning av mottagare {0}", Db.NameFromId(sessiondata, r.id));
				}
			}

			if (dropList.Count > 0)
				userio.NewLine();
		}

		/// <summary>
		/// Adds a receiver to the document. Returns 0 if added, 1 if it already exists or 2 if there is no permission.
		/// </summary>
		/// <param name="receiver"></param>
		public int AddReceiver(string id)
		{
			// An empty id returns 2, the same code as a missing permission. Any id containing '@'
			// is taken as an e-mail address and added with neither the duplicate check nor the
			// permission check.
			if (id == null || id == "")
				return 2;

			Receiver rec = new Receiver();
			rec.id = id;
			rec.tagType = Receiver.RECEIVER;
			rec.received = false;
			rec.smtp = false;

			// is receiver an e-mail?
			if (id.IndexOf('@') >= 0) {
				rec.smtp = true;
				header.receivers.Add(rec);
				
				return 0;
			}

			if (!ValidateReceipient(rec))
				return 1;

			// Only non-mail receivers reach this point, and they need WRITE permission.
			if (!Db.HasPermission(sessiondata, rec.id, RalsaTec.Permission.WRITE))
				return 2;

			header.receivers.Add(rec);

			return 0;
		}

		/// <summary>
		/// Same return codes and '@' handling as AddReceiver, but the entry is tagged as a copy
		/// (Receiver.CC).
		/// </summary>
		public int AddReceiverCopy(string id)
		{
			if (id == null || id == "")
				return 2;

			Receiver rec = new Receiver();
			rec.id = id;
			rec.tagType = Receiver.CC;
			rec.received = false;
			rec.smtp = false;


			// is receiver an e-mail?
			if (id.IndexOf('@') >= 0) {
				rec.smtp = true;
				header.receivers.Add(rec);
				
				return 0;
			}

			if (!ValidateReceipient(rec))
				return 1;

			if (!Db.HasPermission(sessiondata, rec.id, RalsaTec.Permission.WRITE))
				return 2;

			header.receivers.Add(rec);

			return 0;
		}

		/// <summary>
		/// Tags the receiver as FAQ. Unlike the other adders it needs RESPOND permission rather
		/// than WRITE, and it refuses e-mail addresses with code 2.
		/// </summary>
		public int AddReceiverFaq(string id)
		{
			if (id == null || id == "")
				return 2;

			Receiver rec = new Receiver();
			rec.id = id;
			rec.tagType = Receiver.FAQ;
			rec.received = false;
			rec.smtp = false;


			// faq för e-posmottagare är inte tillåten.
			if (id.IndexOf('@') >= 0) {
				return 2;
			}

			if (!ValidateReceipient(rec))
				return 1;

			if (!Db.HasPermission(sessiondata, rec.id, RalsaTec.Permission.RESPOND))
				return 2;

			header.receivers.Add(rec);

			return 0;
		}

		/// <summary>
		/// Tags the receiver as a forward. E-mail addresses are refused with 2; there is no
		/// permission check, so the result is 0 or 1.
		/// </summary>
		public int AddReceiverFwd(string id)
		{
			if (id == null || id == "")
				return 2;

			Receiver rec = new Receiver();
			rec.id = id;
			rec.tagType = Receiver.FWD;
			rec.received = false;
			rec.smtp = false;

			// forward till en e-mailadress är inte tillåtet
			if (id.IndexOf('@') >= 0) {
				return 2;
			}

			if (!ValidateReceipient(rec))
				return 1;

			header.receivers.Add(rec);

			return 0;
		}

		/// <summary>
		/// Same rules as AddReceiverFwd but with the PRESENTED_TIL tag.
		/// </summary>
		public int AddReceiverPresentation(string id)
		{
			if (id == null || id == "")
				return 2;

			Receiver rec = new Receiver();
			rec.id = id;
			rec.tagType = Receiver.PRESENTED_TIL;
			rec.received = false;
			rec.smtp = false;

			// forward till en e-mailadress är inte tillåtet
			if (id.IndexOf('@') >= 0) {
				return 2;
			}

			if (!ValidateReceipient(rec))
				return 1;

			header.receivers.Add(rec);

			return 0;
		}

		/// <summary>
		/// Removes a receiver from the days receipient list. True if one was removed.
		/// </summary>
		/// <param name="receiver"></param>
		/// <returns></returns>
		public bool RemoveReceiver(string id)
		{
			// Matches on id alone and removes only the first match. It returns straight after
			// Remove, so the foreach never goes on over the changed list.
			if (id == null || id == "") return false;

			foreach (Receiver r in header.receivers) {
				if (r.id == id) {
					header.receivers.Remove(r);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Asks for a name if none was given, then resolves it with Parser.ParseName. ParseName
		/// returns either an id or one of the strings "nomatch" and "ambigous", which are handled
		/// first. It then asks for any needed confirmation of a closed or open conference and adds
		/// the receiver.
		/// </summary>
		private void cmdAddReceiver(string arg)
		{
			if (arg == "")
				arg = sessiondata.userio.GetLine("plm", "Addera mottagare: ", 64);
			if (arg == "") return;

			Parser p = new Parser(sessiondata);
			string id = p.ParseName(arg, Parser.MATCH_BOTH | Parser.MATCH_SMTPNAME);
			switch (id) {
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
			}
			if (!WarnAddClosedConference(sessiondata, string.Format("Vill du verkligen addera mottagaren {0} som är ett stängt möte? ", Db.NameFromId(sessiondata, id)), id))
				return;		
			if (!WarnAddOpenConference(sessiondata, header.receivers, string.Format("Vill du verkligen addera mottagaren {0} som är ett öppet möte? ", Db.NameFromId(sessiondata, id)), id))
				return;

			// Any entry with this id, of any tag type, is removed first, so the id is added again
			// as a plain receiver. An existing copy entry therefore becomes a receiver instead of
			// causing code 1.
			RemoveReceiver(id);
			switch (AddReceiver(id)) {
				case 0:
					sessiondata.userio.WriteLine("{0} adderad.", Db.NameFromId(sessiondata, id));
					break;
				case 1:
					sessiondata.userio.WriteLine("{0} finns redan i mottagarlistan.", Db.NameFromId(sessiondata, id));
					break;
				case 2:
					sessiondata.userio.WriteLine("Du har inga skrivrättigheter i {0}.", Db.NameFromId(sessiondata, id));
					break;
				default:
					sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiver()");
					break;
			}
		}
		
		/// <summary>
		/// Same flow as cmdAddReceiver, but the id is added again as a copy through
		/// AddReceiverCopy.
		/// </summary>
		private void cmdAddReceiverCopy(string arg)
		{
			if (arg == "")
				arg = sessiondata.userio.GetLine("plm", "Addera kopiemottagare: ", 64);
			if (arg == "") return;

			Parser p = new Parser(sessiondata);
			string id = p.ParseName(arg, Parser.MATCH_BOTH | Parser.MATCH_SMTPNAME);
			switch (id) {
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
			}
			if (!WarnAddClosedConference(sessiondata, string.Format("Vill du verkligen addera mottagaren {0} som är ett stängt möte? ", Db.NameFromId(sessiondata, id)), id))
				return;		
			if (!WarnAddOpenConference(sessiondata, header.receivers, string.Format("Vill du verkligen addera mottagaren {0} som är ett öppet möte? ", Db.NameFromId(sessiondata, id)), id))
				return;

			RemoveReceiver(id);
			switch (AddReceiverCopy(id)) {
				case 0:
					sessiondata.userio.WriteLine("{0} adderad.", Db.NameFromId(sessiondata, id));
					break;
				case 1:
					sessiondata.userio.WriteLine("{0} finns redan i mottagarlistan.", Db.NameFromId(sessiondata, id));
					break;
				case 2:
					sessiondata.userio.WriteLine("Du har inga skrivrättigheter i {0}.", Db.NameFromId(sessiondata, id));
					break;
				default:
					sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiverCopy()");
					break;
			}
		}

		private void cmdAddReceiverFaq(string arg)
		{
			// Unlike the receiver and copy commands, FAQ adding asks for no confirmation about
			// closed or open conferences.
			if (arg == "")
				arg = sessiondata.userio.GetLine("plm", "Addera faq: ", 64);
			if (arg == "") return;

			Parser p = new Parser(sessiondata);
			string id = p.ParseName(arg, Parser.MATCH_BOTH | Parser.MATCH_SMTPNAME);
			sessiondata.userio.NewLine();
			switch (id) {
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
			}
			// Takes a shallow copy before the removal, so when the FAQ add fails with 1 or 2 the
			// receiver list is put back exactly as it was, including any entry with this id that
			// RemoveReceiver took out.
			ArrayList oldReceivers = (ArrayList)header.receivers.Clone();
			RemoveReceiver(id);
			switch (AddReceiverFaq(id)) {
				case 0:
					sessiondata.userio.WriteLine("{0} adderad.", Db.NameFromId(sessiondata, id));
					break;
				case 1:
				case 2:
					sessiondata.userio.WriteLine("Kunde inte addera {0}.", Db.NameFromId(sessiondata, id));
					header.receivers = oldReceivers;
					break;
				default:
					sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiverFaq()");
					break;
			}
		}

		/// <summary>
		/// Syntax is "from/to/rows", with an optional leading slash. Replacement is per line, so a
		/// "from" string split across a soft wrap is not found. After a change the text is
		/// rewrapped from the start of the range to fit maxLength again.
		/// </summary>
		private void cmdReplace(string arg, int maxLength)
		{		
			//!byt rad(er) /från/till/
			arg = arg.Trim();
			if (arg == "") {
				sessiondata.userio.WriteLine("Felaktig syntax: Skriv !byt /från/till/rader");
				return;
			}
			// Only one leading '/' is removed. "/foo/bar/3-5" becomes "foo/bar/3-5" and splits
			// into three parts.
			if (arg[0] == '/')
				arg = arg.Remove(0, 1);
			if (arg == "") {
				sessiondata.userio.WriteLine("Felaktig syntax: Skriv !byt /från/till/rader");
				return;
			}

			string[] data = arg.Split('/');
			// "from" may not be empty, because String.Replace throws on an empty old value. Two
			// parts mean the whole text. A third part that is empty, as in "foo/bar/", also means
			// the whole text.
			if (data.Length < 2 || data.Length > 3 || data[0] == "") {
				sessiondata.userio.WriteLine("Felaktig syntax: Skriv !byt /från/till/rader");
				return;
			}

			string from = data[0];
			string to = data[1];

			// Defaults to every line, from 1 to nLines. With no lines, min 1 and max 0 make the
			// loop below run zero times.
			RangeRec range;
			range.min = 1;
			range.max = header.nLines;

			// Range.Check throws for a bad row spec, and its message is shown to the user.
			if (data.Length == 3 && data[2].Trim() != "") {
				try {
					range = Range.Check(data[2], 1, header.nLines);
				} catch (Exception e) {
					userio.WriteLine("Felaktig radangivelse:" + e.Message);
					return;
				}
			}

			int changed = 0;
			// Converts the one-based range to indexes: rows 3-5 visit lines[2] to lines[4].
			// changed counts lines that changed, not the number of replacements.
			for (int i = (int)range.min - 1; i < range.max; i++) {
				string s = lines[i].Replace(from, to);
				if (s != lines[i]) {
					changed++;
					lines[i] = s;
				}
			}

			// The reflow starts at the first line of the range, not at the first changed line;
			// reflow itself moves back to the start of that paragraph.
			if (changed > 0) {
				reflow((int)range.min-1, maxLength);
			}
			
			switch (changed) {
				case 0:
					sessiondata.userio.WriteLine("Hittade inga '{0}' att byta ut.", from);
					break;
				case 1:
					sessiondata.userio.WriteLine("Bytte ut '{0}'.", from);
					break;
				default:
					sessiondata.userio.WriteLine("Bytte ut '{0}' på {1} rader.", from, changed);
					break;
			}
		}

		/// <summary>
		/// Wraps the text again from the paragraph holding line fromIndex to the end, the way a
		/// loaded text is wrapped. A paragraph ends at a line ending in '\n'; soft-wrapped lines keep
		/// their trailing space, so the lines of a paragraph are joined as they are.
		/// </summary>
		private void reflow(int fromIndex, int maxLength)
		{
			int start = fromIndex;
			while (start > 0 && !lines[start - 1].EndsWith("\n"))
				start--;

			ArrayList paragraphs = new ArrayList();
			string paragraph = "";
			for (int i = start; i < header.nLines; i++) {
				paragraph += lines[i];
				if (paragraph.EndsWith("\n")) {
					paragraphs.Add(paragraph);
					paragraph = "";
				}
			}
			// Trailing text with no closing '\n' still becomes a paragraph; _cvtParagraphToLines
			// adds the '\n' when it wraps it.
			if (paragraph != "")
				paragraphs.Add(paragraph);

			// The old lines go and the paragraphs are wrapped onto the end of the text again.
			while (header.nLines > start)
				DeleteLine(header.nLines - 1);
			// Deleting from the last line means nothing has to shift. _cvtParagraphToLines always
			// appends at nLines, so it puts the paragraphs back at the right place only because
			// everything from start onward has just been deleted.
			foreach (string p in paragraphs)
				_cvtParagraphToLines(p, maxLength);

			// Leaves the cursor at the append position, as after typing a new line.
			header.currentLine = header.nLines;
		}

		/// <summary>
		/// Joins the chosen rows into one buffer, deletes them, and wraps the buffer back into rows
		/// starting at the first row of the range.
		/// </summary>
		private void cmdReformat_DO_NOT_USE(string arg)
		{
			if (arg == "")
				arg = sessiondata.userio.GetLine("plm", "Ange rader att formatera: ", 10);
			if (arg == "") return;

			RangeRec range;

			try {
				range = Range.Check(arg, 1, header.nLines);
			} catch (Exception) {
				userio.WriteLine("Felaktig radangivelse.");
				return;
			}

			int nRows = (int)(range.max - range.min + 1);
			if ( nRows <= 1) {
				userio.WriteLine("Du måste formatera minst två rader.");
				return;
			}
			else {
				userio.WriteLine("Formaterar raderna {0} till {1}", range.min, range.max);
				userio.NewLine();
			}
			string buffert = "";


			// Rules for joining: a soft line is added followed by a space. A hard line is added
			// without its '\n' unless the line before it was hard too; in that case a lone "\n"
			// adds a blank line ("\n\n"), a line shorter than 60 characters keeps its '\n', and a
			// longer one loses it. An empty string after a hard line adds "\n". A "\n" on row 0 is
			// skipped.
			for (int i = (int)range.min-1; i < range.max; i++) {
				if (lines[i].Length > 0) {
					if ((i != 0) || (lines[i] != "\n")) {

						if (lines[i].EndsWith("\n")) {

							if ((i > 0) && lines[i-1].EndsWith("\n")) {
								if (lines[i] == "\n") {
									buffert += "\n\n";
								} else if (lines[i].Length < 60) {
									buffert += lines[i];
								} else {
									buffert += lines[i].Substring(0, lines[i].Length-1);
								}
							}
							else {
								buffert += lines[i].Substring(0, lines[i].Length-1);
							}
						}
						else {
							buffert = buffert + lines[i] + " ";
						}
					}
				} else {
					if ((i > 0) && lines[i-1].EndsWith("\n")) {
						buffert += "\n";
					}
				}
			}
			// The buffer must end in '\n' so the wrap loop below writes out its last row.
			if (!buffert.EndsWith("\n"))
				buffert += "\n";

			// Each deletion at min-1 moves the next row of the range up into that slot, so nRows
			// deletions at the same index clear the range.
			for (int i = (int)range.min-1; i < range.max; i++) {
				DeleteLine((int)range.min-1);
			}
			int row = (int)range.min - 1;


			// Row width is the user's textwidth capped at the terminal width minus 5, or the
			// terminal width minus 5 when no textwidth is set.
			int maxRowLength = (sessiondata.user.textwidth != 0) ? Math.Min(sessiondata.user.textwidth, sessiondata.userio.width - 5) : (sessiondata.userio.width - 5);
			string wrapper = "";

			// Every '\n' writes the collected row with its newline. When the row reaches the width
			// limit, it is cut after the last wrap character, passing over a '-' that follows '('
			// or ':'. With no wrap character, it is cut at the limit minus 1. The rest of the row
			// plus the current character carry over to the next row.
			for (int i = 0; i < buffert.Length; i++) {
				if (buffert[i] == '\n') {
					int mode;
					// Inserts at row when row is 0 or the text still has lines, and appends only
					// when row > 0 and the text is empty.
					if (row == 0 || (row > 0 && header.nLines > 0))
						mode = ADDLINE_INSERT;
					else
						mode = ADDLINE_ADD;

					wrapper += '\n';
					AddLine(row, wrapper, mode);
					wrapper = "";
					row++;
				} else if (wrapper.Length >= maxRowLength) {
					// om raden är full

					int p = 0;
					for (p = wrapper.Length-1; p > 0; p--) {
						if (Util.isWrapChar(wrapper[p])) {

							// optimera bort "läs-"
							char now = wrapper[p];
							char next = wrapper[p-1];
							if (now == '-' && (next == '(' || next == ':'))
								continue;

							break;

						}
					}
					if (p == 0) {
						p = maxRowLength-1;
					} else {
						p++;
					}

					int mode;
					if (row == 0 || (row > 0 && header.nLines > 0))
						mode = ADDLINE_INSERT;
					else
						mode = ADDLINE_ADD;

					AddLine(row, wrapper.Substring(0, p), mode);
					wrapper = wrapper.Substring(p) + buffert[i];
					
					row++;
				} else {
					// skriv "på raden"
					wrapper += buffert[i];
				}
			}

			header.currentLine = header.nLines;

			userio.WriteLine("{0}", Util.NiceWrite(sessiondata, nRows, "ingen rad formaterad", "rad formaterad", "rader formaterade"));

		}

		private void cmdReflow_DO_NOT_USE(string arg)
		{
			if (arg == "")
				arg = sessiondata.userio.GetLine("plm", "Ange rader: ", 64);
			if (arg == "") return;

			RangeRec range;

			try {
				range = Range.Check(arg, 1, header.nLines);
			} catch (Exception) {
				userio.WriteLine("Felaktig radangivelse.");
				return;
			}

			int nRows = (int)(range.max - range.min + 1);
			if ( nRows <= 1) {
				userio.WriteLine("Du måste formattera minst två rader.");
				return;
			}
			userio.WriteLine("{0}", Util.NiceWrite(sessiondata, nRows, "ingen rad formatterad", "rad formatterad", "rader formatterade"));
		}

		/// <summary>
		/// "" shows the text this one comments on, "N" shows text N, and "-N" climbs N further
		/// steps up the comment chain from that text. A lone "-" acts like "".
		/// </summary>
		private void cmdReviewReply(string arg)
		{
			int docnum = 0;
			bool relative = false;

			if (arg.StartsWith("-")) {
				relative = true;
				arg = arg.Remove(0, 1);
			}

			if (arg != "") {
				docnum = Util.StringToInt(arg);

				if (relative) {
					if (header.replyTo == 0) {
						userio.WriteLine("Texten är ingen kommentar.");
						return;
					}

					// Example: "-1" loads the commented text and shows the text that it in turn
					// comments on. "-0" shows the commented text itself.
					docnum = FollowReplyTo(sessiondata, header.replyTo, docnum);
					if (docnum < 0)
						return;
				}
			} else {

				if ((header.replyTo == 0) && (docnum == 0)) {
					userio.WriteLine("Texten är ingen kommentar.");
					return;
				} else {
					docnum = header.replyTo;
				}
			}
			// Rejects 0, which comes from the end of a chain or from "0" typed, and -1 from the
			// number parse.
			if (docnum == -1 || docnum == 0) {
				userio.WriteLine("Felaktigt textnummer angivet.");
				return;
			}

			Document d1 = Db.GetDocument(sessiondata, docnum);
			if (d1 == null) {
				userio.WriteLine("Texten finns inte.");
				return;
			}
			d1.Display(true, true, true);
		}

		/// <summary>
		/// Follows the comment chain steps steps up from the text replyTo. Returns 0 when the
		/// chain ends before that, and -1, after saying so, when a text on the way does not exist.
		/// </summary>
		public static int FollowReplyTo(SessionData sessiondata, int replyTo, int steps)
		{
			// Example: replyTo 100, steps 2, where text 100 comments on 90 and 90 is no comment.
			// Step 1 gives 90, step 2 gives 0, and 0 is returned. The loop also stops early as
			// soon as it reaches 0.
			int lastdocnum = replyTo;
			for (int i = 0; i < steps && lastdocnum > 0; i++) {
				Document d = Db.GetDocument(sessiondata, lastdocnum);
				if (d == null) {
					sessiondata.userio.WriteLine("Texten finns inte.");
					return -1;
				}
				lastdocnum = d.header.replyTo;
			}
			return lastdocnum;
		}

		/// <summary>
		/// Deletes one-based rows from Range.Check. Each deletion happens at the same index because
		/// the rows below move up: "3-5" deletes index 2 three times.
		/// </summary>
		private void cmdDeleteRows(string arg)
		{
			if (arg == "")
				arg = sessiondata.userio.GetLine("plm", "Radera rader: ", 64);
			if (arg == "") return;

			RangeRec range;

			try {
				range = Range.Check(arg, 1, header.nLines);
			} catch (Exception) {
				userio.WriteLine("Felaktig radangivelse.");
				return;
			}


			int nRows = (int)(range.max - range.min + 1);
			for (int i = (int)range.min; i <= range.max; i++) {
				DeleteLine((int)range.min - 1);
			}

			userio.WriteLine("{0}", Util.NiceWrite(sessiondata, nRows, "ingen rad raderad", "rad raderad", "rader raderade"));
		}

		/// <summary>
		/// Removes the line at index; the lines below it move up one. The reverse of
		/// AddLine(ADDLINE_INSERT). currentLine keeps pointing at the same line, or at the end.
		/// </summary>
		private void DeleteLine(int index)
		{
			// Indexes outside the current lines are ignored.
			if (index < 0 || index >= header.nLines)
				return;

			for (int i = index; i < header.nLines - 1; i++)
				lines[i] = lines[i + 1];
			header.nLines--;
			// Clears the freed slot so no leftover line remains just past nLines.
			lines[header.nLines] = null;

			// Example: with currentLine 5, deleting index 2 moves it to 4, so it still points at
			// the same line. A cursor at the end follows the shrinking end.
			if (header.currentLine > index)
				header.currentLine--;
			if (header.currentLine > header.nLines)
				header.currentLine = header.nLines;
		}

		private void cmdInsertRow(string arg)
		{
			// Refuses from 899 lines up, because AddLine's insert shift writes to index nLines +
			// 1.
			if (header.nLines > 898) {
				userio.WriteLine("Maximalt antal rader ({0}) uppnådda, du kan inte lägga till fler rader.", MAX_LINES);
				return;
			}
			if (arg == "")
				arg = sessiondata.userio.GetLine("plm", "Infoga rad: ", 64);
			if (arg == "") return;

			// The row is one-based and must be an existing line. The empty hard line "\n" goes
			// before it, and InsertLine turns the row into an index.
			int rad = Util.StringToInt(arg);
			if (rad > 0 && rad <= header.nLines) {
				char[] b ={'\n'};
				InsertLine(rad, b, 1);
				userio.WriteLine("Infogat en rad.");
				// The cursor moves down one with the text. A cursor at the append position stays
				// at the new end, because nLines grew too.
				header.currentLine++;
			} else {
				userio.WriteLine("Felaktig radangivelse.");
			}
		}

		private void cmdSpoiler(string arg)
		{
			if (header.nLines > 898) {
				userio.WriteLine("Maximalt antal rader ({0}) uppnådda, du kan inte lägga till spoiler.", MAX_LINES);
				return;
			}

			// Writes the marker into the slot at currentLine and raises both counters. At the
			// usual append position, where currentLine equals nLines, this appends a hard line.
			// The reported number is the one-based row of the marker.
			lines[header.currentLine] = "!spoiler\n";
			header.currentLine++;
			header.nLines++;

			userio.WriteLine("La till spoilervarning på rad {0}.", header.currentLine);
		}

		private void cmdUrl(string arg)
		{
			if (header.nLines > 898) {
				userio.WriteLine("Maximalt antal rader ({0}) uppnådda, du kan inte lägga till en url.", MAX_LINES);
				return;
			}

			userio.WriteLine("Skriv in eller klistra in URLen nedan och tryck sedan enter så skapas en");
			userio.WriteLine("RalsaTec Resource Locator (EARL) automatiskt som du kan hänvisa till.");
			userio.NewLine();
			userio.WriteLine("URLen får max innehålla {0} tecken.", Constants.MAX_URL_LENGTH);
			userio.NewLine();

			// An empty entry cancels. The input is limited to Constants.MAX_URL_LENGTH characters.
			string url = sessiondata.userio.GetLine("pl", "URL: ", Constants.MAX_URL_LENGTH);
			if (url == "") {
				userio.WriteLine("URLen får ej vara tom, avbryter.");
				return;
			}
			sessiondata.userio.NewLine();

			// Db.CreateURL returns null on failure. Otherwise its result is stored as a new hard
			// line at currentLine, and both counters move on, as with the spoiler marker.
			string earl = Db.CreateURL(sessiondata, url, "");
			if (earl != null) {
				lines[header.currentLine] = earl + "\n";
				header.currentLine++;
				header.nLines++;

				userio.WriteLine("La till url på rad {0}.", header.currentLine);
			} else {
				sessiondata.userio.WriteLine("Misslyckades med att skapa URL.");
			}
		}

		/// <summary>
		/// Returns true when it handled the command without loading a line (subject change or bad
		/// row) and false when str now holds the row to edit. Edit ignores the result and goes on
		/// to its next prompt, which is prefilled with str.
		/// </summary>
		private bool cmdChangeRow(string arg, ref string str)
		{
			// An empty argument, or one Util.MatchStrings matches to "ärende", edits the subject
			// instead of a row.
			if (arg == "" || Util.MatchStrings(arg.ToLower(), "ärende".ToLower())) {
				cmdChangeSubject();
				return true;
			}

			// Points currentLine at the one-based row, so the next stored line replaces or is
			// inserted at that row.
			int rad = Util.StringToInt(arg);
			if (rad > 0 && rad <= header.nLines) {
				header.currentLine = rad - 1;
				str = lines[header.currentLine];
				int n = 0;
				// The first '\n' and one trailing space are cut from the text shown for editing.
				// hardCR and addSpace record them so Edit appends them again when the line is
				// stored.
				if ((n = str.IndexOf('\n')) != -1) {
					str = str.Remove(n, 1);
					hardCR = true;
				}
				if (str.EndsWith(" ")) {
					str = str.Remove(str.Length-1, 1);
					addSpace = true;
				}
			} else {
				userio.WriteLine("Felaktig radangivelse.");
				return true;
			}

			return false;
		}


		/// <summary>
		/// Makes the resolved conference the text's only receiver, after the same closed and open
		/// conference confirmations as cmdAddReceiver.
		/// </summary>
		private void cmdMove(string arg)
		{
			if (arg == "")
				arg = sessiondata.userio.GetLine("plm", "Flytta till: ", 64);
			if (arg == "") return;


			Parser p = new Parser(sessiondata);
			string id = p.ParseName(arg, Receiver.MOVE);

			switch (id) {
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					break;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					break;
				default:

					// varna för att lägga till ett stängt/annat möte
					if (!WarnAddClosedConference(sessiondata, string.Format("Vill du verkligen flytta texten till {0} som är ett stängt möte? ", Db.NameFromId(sessiondata, id)), id))
						return;		
					if (!WarnAddOpenConference(sessiondata, header.receivers, string.Format("Vill du verkligen flytta texten till {0} som är ett öppet möte? ", Db.NameFromId(sessiondata, id)), id))
						return;

					// The receiver list is copied before it is cleared, so it can be put back when
					// the user has no write permission in the target.
					ArrayList oldReceivers = (ArrayList)header.receivers.Clone();
					header.receivers.Clear();
					switch (AddReceiver(id)) {
						case 0:
							sessiondata.userio.WriteLine("Flyttad till " + Db.NameFromId(sessiondata, id));
							// For a comment, it also checks whether the author of the commented
							// text (header.replyCreator) is a member of the target, and if not
							// offers to add that author as a copy receiver.
							if (!sessiondata.user.Flag(User.FLAG_NO_MEMBERS) && !Util.IsMember(sessiondata, id))
								sessiondata.userio.WriteLine("(du är inte medlem i {0})", Db.NameFromId(sessiondata, id));
							if (header.replyTo > 0) {
								User src = Db.GetUser(sessiondata, header.replyCreator, true);
								if (!Util.IsMember(src, id)) {
									sessiondata.userio.NewLine();
									sessiondata.userio.WriteLine("({0} är inte medlem i {1})", Db.NameFromId(sessiondata, header.replyCreator), Db.NameFromId(sessiondata, id));
									string src_name = Db.NameFromId(sessiondata, header.replyCreator);
									string s = string.Format("Vill du addera {0} som kopiemottagare? ", src_name);
									if (Util.getPrompt(sessiondata, s, "ja", "nej", false)) {
										sessiondata.userio.NewLine();
										sessiondata.userio.WriteLine("{0} adderad som kopiemottagare.", src_name);
										AddReceiverCopy(header.replyCreator);
									} else {
										sessiondata.userio.NewLine();
										sessiondata.userio.WriteLine("{0} ej adderad som kopiemottagare.", src_name);
									}
								}
							}
							break;
						case 1:
							sessiondata.userio.WriteLine("{0} finns redan i mottagarlistan.", Db.NameFromId(sessiondata, id));
							break;
						case 2:
							sessiondata.userio.WriteLine("Du har inga skrivrättigheter i {0}.", Db.NameFromId(sessiondata, id));
							// Only code 2 restores the previous receivers. On success the list
							// holds just the target and any added copy.
							header.receivers = oldReceivers;
							break;
						default:
							sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiver()");
							break;
					}
					break;
			}
		}
		/// <summary>
		/// Same move as cmdMove, but with no confirmation prompts and no copy of the old list: if
		/// AddReceiver fails, the text is left with no receivers.
		/// </summary>
		private void cmdMoveOld(string arg)
		{
			if (arg == "")
				arg = sessiondata.userio.GetLine("plm", "Flytta till: ", 64);
			if (arg == "") return;


			Parser p = new Parser(sessiondata);
			string id = p.ParseName(arg, Receiver.MOVE);

			switch (id) {
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					break;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					break;
				default:

					header.receivers.Clear();
					switch (AddReceiver(id)) {
						case 0:
							sessiondata.userio.WriteLine("Flyttad till " + Db.NameFromId(sessiondata, id));
							if (!sessiondata.user.Flag(User.FLAG_NO_MEMBERS) && !Util.IsMember(sessiondata, id))
								sessiondata.userio.WriteLine("(du är inte medlem i {0})", Db.NameFromId(sessiondata, id));
							if (header.replyTo > 0) {
								User src = Db.GetUser(sessiondata, header.replyCreator, true);
								if (!Util.IsMember(src, id)) {
									sessiondata.userio.NewLine();
									sessiondata.userio.WriteLine("({0} är inte medlem i {1})", Db.NameFromId(sessiondata, header.replyCreator), Db.NameFromId(sessiondata, id));
									string src_name = Db.NameFromId(sessiondata, header.replyCreator);
									string s = string.Format("Vill du addera {0} som kopiemottagare? ", src_name);
									if (Util.getPrompt(sessiondata, s, "ja", "nej", false)) {
										sessiondata.userio.NewLine();
										sessiondata.userio.WriteLine("{0} adderad som kopiemottagare.", src_name);
										AddReceiverCopy(header.replyCreator);
									} else {
										sessiondata.userio.NewLine();
										sessiondata.userio.WriteLine("{0} ej adderad som kopiemottagare.", src_name);
									}
								}
							}
							break;
						case 1:
						case 2:
							sessiondata.userio.WriteLine("Kunde inte addera {0}.", Db.NameFromId(sessiondata, id));
							break;
						default:
							sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiver()");
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Saves the text at once as a draft. The argument sessiondata hides the field of the same
		/// name.
		/// </summary>
		private void cmdDraft(SessionData sessiondata, string arg)
		{
			Db.SaveDocument(sessiondata, this, true);
		}

		/// <summary>
		/// Turns a comment into a personal one: the receivers become the current user and, by
		/// default, the author of the commented text. An argument that names one user replaces that
		/// author; a name that does not resolve falls back to the author without a message.
		/// </summary>
		internal void cmdPersonal(string arg)
		{
			if (header.replyTo == 0) {
				sessiondata.userio.WriteLine("Texten är inte en kommentar.");
				return;
			}

			Document parent = Db.GetDocument(sessiondata, header.replyTo);
			if (parent == null) {
				sessiondata.userio.WriteLine("Den kommenterade texten finns inte.");
				return;
			}
			// Clearing first means the user's own add cannot hit a duplicate, so it fails only on
			// permission.
			header.receivers.Clear();

			string rcpt;
			rcpt = parent.header.author;
			if (arg != "" && arg != null) {
				Parser p = new Parser(sessiondata);
				string id = p.ParseName(arg, Parser.MATCH_USERNAME);
				switch (id) {
					case "nomatch":
					case "ambigous":
						break;
					default:
						rcpt = id;
						break;
				}
			}

			// If adding the user fails, the goto still goes on to add the recipient. If the
			// recipient is the user, the second add returns 1 as a duplicate and "Kunde inte
			// addera" is printed.
			switch(AddReceiver(sessiondata.user.ezid)) {
				case 1: case 2:
					sessiondata.userio.WriteLine("Kunde inte addera {0}.", Db.NameFromId(sessiondata, sessiondata.user.ezid));
					goto case 0;
				default:
					sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiver()");
					break;
				case 0:
					switch(AddReceiver(rcpt)) {
							case 1: case 2:
								sessiondata.userio.WriteLine("Kunde inte addera {0}.", Db.NameFromId(sessiondata, rcpt));
								break;
							default:
								sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiver()");
								break;
							case 0:
								userio.WriteLine("Texten är nu en personlig kommentar till {0}.", Db.NameFromId(sessiondata, rcpt));
								break;
						}
						break;
			}
		}

		/// <summary>
		/// Free-text answer. An empty answer means the question is skipped.
		/// </summary>
		private string getAnswer_t()
		{
			return userio.GetLine ("plsam", "Svar: ", User.SIZE_ANSWER, sessiondata);
		}

		/// <summary>
		/// Asks again until the input is empty (skip) or Util.StringToInt gives 0 or more. The
		/// answer is returned as typed, not as the parsed number.
		/// </summary>
		private string getAnswer_n()
		{
			string s;
			while (true) {
				s = userio.GetLine ("plsam", "Svar: ", User.SIZE_ANSWER, sessiondata);
				if (s == "")
					return s;
				int n = Util.StringToInt(s);
				if (n >= 0)
					break;
				userio.WriteLine("Ogiltigt svar (måste vara ett positivt heltal)");
			}

			return s;
		}

		/// <summary>
		/// question is the spec after "## ", such as "s:5". The answer must be a number from 1 to
		/// n: for "s:5", "3" is accepted and "6" asks again.
		/// </summary>
		private string getAnswer_s(string question)
		{
			int n;
			parsesingleval(question, out n);

			string s;
			while (true) {
				s = userio.GetLine ("plsam", "Svar: ", User.SIZE_ANSWER, sessiondata);
				if (s == "")
					return s;
				int svar = Util.StringToInt(s);
				if (svar >= 1 && svar <= n)
					break;
				userio.WriteLine("Ogiltigt svar");
			}

			return s;
		}

		/// <summary>
		/// Answers are letters from 'a' up to the n-th letter, each used once, in any order. For
		/// "m:3", "cb" is valid, while "aa" (a repeat) and "ad" (out of range) ask again. The input
		/// is lowercased first.
		/// </summary>
		private string getAnswer_m(string question)
		{
			int n;
			parsesingleval(question, out n);
			string s;
			while (true) {
				s = userio.GetLine ("plsam", "Svar: ", User.SIZE_ANSWER, sessiondata);
				s = s.ToLower();
				if (s == "")
					return s;

				bool valid = true;
				for (int i = 0; i < s.Length; i++) {
					int c = s[i];
					// 97 is 'a', so 96 + n is the last allowed letter: n = 3 allows 97 to 99, 'a'
					// to 'c'.
					if (c < 97 || c > (96+n)) {
						userio.WriteLine ("Ogiltigt svar");
						valid = false;
						break;
					}
					if (s.Substring(i+1).IndexOf(s[i]) >= 0) {
						userio.WriteLine ("Ogiltigt svar (du får lixom inte svara samma sak flera gånger)");
						valid = false;
						break;
					}
				}

				if (valid)
					break;
			}

			return s;
		}

		/// <summary>
		/// The answer must lie between the two bounds of "i:n:m", both included.
		/// </summary>
		private string getAnswer_i(string question)
		{
			int n1, n2;
			parsedualval(question, out n1, out n2);

			string s;
			while (true) {
				s = userio.GetLine ("plsam", "Svar: ", User.SIZE_ANSWER, sessiondata);
				if (s == "")
					return s;
				int svar = Util.StringToInt(s);
				if (svar >= n1 && svar <= n2)
					break;
				userio.WriteLine("Ogiltigt svar");
			}

			return s;
		}

		/// <summary>
		/// Cuts the 3-character "## " prefix and picks the prompt by the type letter. An unknown
		/// letter gives "" without asking. Display calls this only for lines isQuestion accepts.
		/// </summary>
		private string getAnswer(string question)
		{
			question = question.Remove(0, 3);

			switch (question[0]) {
				case 't': return getAnswer_t();
				case 'n': return getAnswer_n();
				case 's': return getAnswer_s(question);
				case 'm': return getAnswer_m(question);
				case 'i': return getAnswer_i(question);
			}
			return "";
		}

		/// <summary>
		/// Reads N from "x:N". Input shorter than 3 characters, or without ':' as its second
		/// character, gives -1. Example: "s:12" gives 12.
		/// </summary>
		private static void parsesingleval(string s, out int val)
		{
			if (s.Length < 3 || s[1] != ':') {
				val = -1;
				return;
			}
			s = s.Remove(0, 2);

			val = Util.StringToInt(s);
		}

		/// <summary>
		/// Reads both bounds from "x:A:B" or "x:A-B", splitting at the first ':' or '-' after the
		/// prefix. Example: "i:1-10" gives 1 and 10. Input shorter than 5 characters, or with no
		/// separator, gives -1 for both.
		/// </summary>
		private static void parsedualval(string s, out int val1, out int val2)
		{
			if (s.Length < 5 || s[1] != ':') {
				val1 = val2 = -1;
				return;
			}
			s = s.Remove(0, 2);

			int n = s.IndexOfAny(new char[] {':', '-'});
			if (n == -1) {
				val1 = val2 = -1;
				return;
			}

			val1 = Util.StringToInt(s.Substring(0, n));
			val2 = Util.StringToInt(s.Substring(n+1));
		}

		/// <summary>
		/// Utvarderar om en text motsvarar en giltig enkätfråga.
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		internal static bool isQuestion(string s)
		{
			// Checks the trimmed spec after "## ": "t", "n", "s:N" with N from 1 to 99, "m:N" with
			// N from 1 to 26 (one letter each), or "i:A:B" with 0 <= A < B. Example: "## i:1:10\n"
			// is a question and "## m:27" is not.
			if (!s.StartsWith("## ") || s.Trim().Length < 4)
				return false;

			s = s.Remove(0, 3).Trim();

			if (s == "t") // fritext
				return true;

			if (s == "n") // n, alla positiva heltal < INT_MAX
				return true;


			int val1;
			int val2;

			if (s[0] == 's') { // s:n, ett val
				parsesingleval(s, out val1);
				if (val1 >= 1 && val1 <= 99)
					return true;

				return false;
			} else if (s[0] == 'm') { // m:n, flera val
				parsesingleval(s, out val1);
				if (val1 >= 1 && val1 <= 26)
					return true;

				return false;
			} else if (s[0] == 'i') { // i:n:m, heltal mellan n och m
				parsedualval(s, out val1, out val2);
				if (val1 >= 0 && val2 <= int.MaxValue && val1 < val2)
					return true;

				return false;
			} else {
				return false;
			}
		}

		/// <summary>
		/// Describes a spec for Display. Its bounds for "s" and "i" go up to 1000000000, but
		/// Display only passes lines isQuestion has accepted, so the narrower limits there apply.
		/// Example: "## m:3" gives "Flervalsfråga, a-c".
		/// </summary>
		internal static string questionToString(string s)
		{
			if (!s.StartsWith("## ") || s.Length < 4)
				return "<Ogiltig frågetyp>";

			s = s.Remove(0, 3).Trim();

			if (s == "t") // fritext
				return "Fritext";

			if (s == "n") // n, alla positiva heltal < INT_MAX
				return "Numerisk";


			int val1;
			int val2;

			if (s[0] == 's') { // s:n, ett val
				parsesingleval(s, out val2);
				if (val2 >= 1 && val2 <= 1000000000)
					return "Envalsfråga, 1-" + val2;
				else
					return "<Ogiltig frågetyp>";
			} else if (s[0] == 'm') { // m:n, flera val
				parsesingleval(s, out val2);
				if (val2 >= 1 && val2 <= 26)
					return "Flervalsfråga, a-" + (char)(96+val2);
				else
					return "<Ogiltig frågetyp>";
			} else if (s[0] == 'i') { // i:n:m, heltal mellan n och m
				parsedualval(s, out val1, out val2);
				if (val1 >= 0 && val2 <= 1000000000 && val1 < val2)
					return "Envalsfråga, " + val1 + "-" + val2;
				else
					return "<Ogiltig frågetyp>";
			} else {
				return "<Ogiltig frågetyp>";
			}
		}

		/// <summary>
		/// Counts the lines isQuestion accepts among the current lines.
		/// </summary>
		private int questioncount()
		{
			int n = 0;
			for (int i = 0; i < header.nLines; i++)
				if (isQuestion(lines[i]))
					n++;

			return n;
		}

		/// <summary>
		/// Turns the text into a poll: it needs at least one question line and asks for a duration
		/// "days:hours:minutes", offering "7:0:0". Returns true only when the poll is set up, which
		/// makes Edit save and leave.
		/// </summary>
		private bool cmdPoll(string arg)
		{
			int nQuestions = questioncount();
			if (nQuestions == 0) {
				userio.WriteLine("Din text innehåller inga enkätfrågor");
				return false;
			}

			userio.WriteLine("Antal frågor: " + nQuestions);
			userio.WriteLine("Om hur lång tid ska enkäten redovisas? Ange tiden i formatet 'dagar:timmar:minuter'");
			string timestr = userio.GetLine("pilm", "Enkättid: ", "7:0:0", 20);

			if (timestr == "") {
				userio.WriteLine("(inget hände)");
				return false;
			}

			long dagar = -1;
			long timmar = -1;
			long minuter = -1;

			// Exactly three fields are needed, and a field that parses to -1 rejects the input.
			string[] tid = timestr.Split(':');
			if (tid.Length == 3) {
				dagar = Util.StringToInt(tid[0]);
				timmar = Util.StringToInt(tid[1]);
				minuter = Util.StringToInt(tid[2]);
			}

			if (dagar == -1 || timmar == -1 || minuter == -1) {
				userio.WriteLine("Felaktig tidsangivelse.");
				return false;
			}

			// The offsets are added in milliseconds: "7:0:0" adds 7 * 60 * 60 * 24 * 1000 =
			// 604800000. The fields are long, so the products do not overflow int.
			long dt = Util.DateTimeToUnixTime(DateTime.Now);
			dt += minuter * 60 * 1000;
			dt += timmar * 60 * 60 * 1000;
			dt += dagar * 60 * 60 * 24 * 1000;

			header.pollTimeLimit = Util.UnixTimeToDateTime(dt);
			doctype = DOCTYPE_POLL;

			// Adds the system receiver "sys:poll" with tag type 0 on top of the text's own
			// receivers.
			Receiver r = new Receiver();
			r.id = "sys:poll";
			r.tagType = 0;
			r.received = false;
			r.smtp = false;

			header.receivers.Add(r);
			userio.WriteLine("Din text är nu en enkät, aktiv till: " + header.pollTimeLimit);
			return true;
		}

		private void cmdQuestion(string arg)

		{
			userio.WriteLine("Frågedruiden är inte redo.");
		}

		/// <summary>
		/// Lists the lines with one-based numbers right-aligned to width 3. An empty argument means
		/// every line; otherwise Range.Check gives the rows.
		/// </summary>
		private void cmdRead(SessionData sessiondata, string arg)
		{
			RangeRec range;

			if (arg == "") {
				range.min = 1;
				range.max = header.nLines;
			} else {
				try {
					range = Range.Check(arg, 1, header.nLines);
				} catch (Exception) {
					userio.WriteLine("Felaktig radangivelse.");
					return;
				}
			}
			
			string rowStart = null;
			for (int i = (int)range.min - 1; (i < range.max) && (!userio.userbreak); i++) {
				rowStart = string.Format("{0}{1,3}:{2}", Term.getColor(sessiondata, sessiondata.user.colors.get(Color.FOOTER)), i + 1, Term.getColor(sessiondata, sessiondata.user.colors.get(Color.TEXT)));
				if (lines[i].Length > 0) {
					// A hard line is shown without its '\n', with "¤" as an end marker when
					// FLAG_USE_BULLET is set; a soft line is shown as it is.
					if (lines[i].EndsWith("\n")) {
						if (sessiondata.user.Flag(User.FLAG_USE_BULLET)) {
							userio.WriteLine("{0}{1}¤", rowStart, lines[i].Substring(0, lines[i].Length-1));
						} else {
							userio.WriteLine("{0}{1}", rowStart, lines[i].Substring(0, lines[i].Length-1));
						}
					} else {
						userio.WriteLine("{0}{1}", rowStart, lines[i]);
					}
				} else {
					userio.NewLine();
				}
			}

			// Resets linecount after the listing so the next editor prompt starts from zero.
			userio.linecount = 0;
		}

		private void cmdRemoveReceiver(string arg)
		{
			if (arg == "")
				arg = sessiondata.userio.GetLine("plm", "Subtrahera mottagare: ", 64);
			if (arg == "") return;

			Parser p = new Parser(sessiondata);
			// Unlike the add commands, ParseName here also gets the header, so the name can be
			// resolved with the current receivers available to it. Removal then takes the first
			// entry with the id.
			string id = p.ParseName(arg, Receiver.ANY, false, header);
			switch (id) {
				case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
			}

			if (RemoveReceiver(id)) {
				sessiondata.userio.WriteLine(Db.NameFromId(sessiondata, id) + " subtraherad.");
			} else {
				sessiondata.userio.WriteLine("Kunde inte ta bort mottagaren " + arg);
			}
		}

		/// <summary>
		/// The local list hides the lines field. Each entry is word-wrapped to the terminal width
		/// minus 1, and whatever is left after the first wrap is printed as one more line.
		/// </summary>
		private void cmdHelp()
		{
			ArrayList lines = new ArrayList();
			lines.Add("Följande kommandon är implementerade:");
			lines.Add("");

			lines.Add("!? och !hjälp");
			lines.Add("  Ger hjälp (den här listan).");

			lines.Add("");
			lines.Add("!addera (mottagare)");
			lines.Add("  Adderar mottagare till texten.");

			lines.Add("");
			lines.Add("!(Gör något) annat");
			lines.Add("  Avbryter editerandet av nuverande text med möjligheten att fortsätta på den vid ett senare tillfälle.");

			lines.Add("");
			lines.Add("!avbryt, !bort eller CTRL-C");
			lines.Add("  Avbryter nuvarande editering.");

			lines.Add("");
			lines.Add("!börja (om från början)");
			lines.Add("  Börjar om från början med texten.");

			lines.Add("");
			lines.Add("!byt (ord)");
			lines.Add("  Byter ut ord. tex. '!byt foo/bar/10-20' byter ut alla foo till bar på rad 10 till 20");

			lines.Add("");
			lines.Add("!(spara) enkät");
			lines.Add("  Sparar enkät.");

			lines.Add("");
			lines.Add("!(addera) faq (-mottagare)");
			lines.Add("  Adderar en faq-mottagare till texten.");

			lines.Add("");
			lines.Add("!flytta (mottagare)");
			lines.Add("  Flyttar en text till angiven mottagare.");

			lines.Add("");
			lines.Add("!formatera (rad(er))");
			lines.Add("  Formaterar rader inom angivet intervall. t.ex. !formatera 1-10");

			lines.Add("");
			lines.Add("!(läs) hela (texten)");
			lines.Add("  Visar hela texten samt visar huvud.");

			lines.Add("");
			lines.Add("!infoga (rad)");
			lines.Add("  Infogar en rad innan angiven rad.");

			lines.Add("");
			lines.Add("!jag (meddelande)");
			lines.Add("  Skickar ett meddelade till alla inloggade i jag-form.");

			lines.Add("");
			lines.Add("!läs <intervall>");
			lines.Add("  Visar texten med radnummer inom angivet intervall. t.ex. !läs 1-20.");

			lines.Add("");
			lines.Add("!min (meddelande)");
			lines.Add("  Skickar ett meddelande till alla inloggade i min-form.");

			lines.Add("");
			lines.Add("!(addera) mottagare");
			lines.Add("  Adderar mottagare till texten.");

			lines.Add("");
			lines.Add("!(lista) möten");
			lines.Add("  Ger en lista över möten som finns i systemet.");

			lines.Add("");
			lines.Add("!(skicka) kopia (till mottagare)");
			lines.Add("  Adderar en kopia till texten.");

			lines.Add("");
			lines.Add("!radera (rad(er))");
			lines.Add("  Raderar rader inom angivet intervall. t.ex. !radera 1-10");

			lines.Add("");
			lines.Add("!spoiler");
			lines.Add("  Lägger till spoilervarning på nuvarande rad.");

			lines.Add("");
			lines.Add("!subtrahera (mottagare/kopia)");
			lines.Add("  Subtraherar en mottagare/kopia från texten.");

			lines.Add("");
			lines.Add("!säg (användare)");
			lines.Add("  Skickar en säg till en användare.");

			lines.Add("");
			lines.Add("!skrik (meddelande)");
			lines.Add("  Skickar ett meddelande till alla inloggade.");

			lines.Add("");
			lines.Add("!spara eller ctrl-z");
			lines.Add("  Sparar texten.");

			lines.Add("");
			lines.Add("!svara");
			lines.Add("  Svarar på senaste mottagna sägen.");

			lines.Add("");
			lines.Add("!url");
			lines.Add("  Skapar en EARL och infogar den sedan i texten.");

			lines.Add("");
			lines.Add("!vilka (är inloggade)");
			lines.Add("  Visar en lista över inloggade användare.");

			lines.Add("");
			lines.Add("!personlig");
			lines.Add("  Gör kommentaren till en personlig kommentar.");

			lines.Add("");
			lines.Add("!återse (kommentar)");
			lines.Add("  Återser den kommenterade texten.");

			lines.Add("");
			lines.Add("!(ändra) ärende");
			lines.Add("  Ändrar ärendet på texten.");

			lines.Add("");
			lines.Add("!ändra (rad)");
			lines.Add("  Ändrar angiven rad.");

			for(int i = 0; i < lines.Count && !sessiondata.userio.userbreak; i++) {
				string output = (string)lines[i];
				string rest;
				Util.Wordwrap(ref output, out rest, sessiondata.userio.width - 1);
				sessiondata.userio.WriteLine(output);
				if (rest.Length > 0)
					sessiondata.userio.WriteLine(rest);
			}
		}

		/// <summary>
		/// Asks again, with the current subject as the starting text, until the subject is not
		/// empty.
		/// </summary>
		private void cmdChangeSubject()
		{
			do {
				header.subject = userio.GetLine("pilm", "Ärende: ", header.subject, Header.SIZE_SUBJECT);
				if (header.subject == "") {
					userio.NewLine();
					userio.WriteLine("Du måste skriva ett ärende, tomt ärende är inte tillåtet.");
					userio.NewLine();
				}
			} while (header.subject == "");
			userio.NewLine();
		}

		/// <summary>
		/// Prefix-matches the first word against commands. Unknown and ambiguous words both print a
		/// message and return 0. Example: "sp" starts both "spara" and "spoiler", so it is
		/// ambiguous.
		/// </summary>
		private int ParseEditCommand(string arg)
		{

			string[] block = arg.TrimStart(' ').Split(' ');

			if (block[0] == null) return CMD_NOTHING;

			string cmd = block[0];
			if (cmd == "") return CMD_NOTHING;

			int found = 0;
			int retval = 0;

			for (int i = 1; i < commands.Length; i++) {
				if (commands[i].StartsWith(cmd.ToLower())) {
					found++;
					retval = i;
				}
			}
			if (found == 0) {
				userio.WriteLine("Okänt kommando. Kommandot !? ger hjälp.");
				return 0;
			}
			if (found > 1) {
				userio.WriteLine("Flertydigt kommando. Kommandot !? ger hjälp.");
				return 0;
			}

			return retval;
		}

		/// <summary>
		/// Adds a line to document at a certain row. The document should be saved by calling save() after this method if the maximum row should be preserved.
		/// </summary>
		/// <param name="line">the row to insert the line in</param>
		/// <param name="line">string with row to insert</param>
		private void AddLine_DO_NOT_USE(int line, byte[] b, int len, int mode)
		{
			// Same modes and limits as the char[] AddLine, but each byte becomes the char with the
			// same code (0–255).
			StringBuilder sb = new StringBuilder(b.Length);
			if (mode == ADDLINE_ADD && (header.nLines < MAX_LINES)) {
				int insert = header.nLines;

				for (int i = 0; i < len; i++)
					sb.Append((char)b[i]);
				lines[insert] = sb.ToString();

				header.nLines++;
			} else if (mode == ADDLINE_INSERT && (header.nLines < MAX_LINES)) {
				for (int i = header.nLines + 1; i > line; i--) {
					lines[i] = lines[i-1];
				}

				for (int i = 0; i < len; i++)
					sb.Append((char)b[i]);
				lines[line] = sb.ToString();

				header.nLines++;
			} else if (mode == ADDLINE_CHANGE) {
				for (int i = 0; i < len; i++)
					sb.Append((char)b[i]);
				lines[line] = sb.ToString();
			}
		}



		/// <summary>
		/// Copies the first len chars of buff. ADD and INSERT do nothing once the text holds
		/// MAX_LINES lines; CHANGE has no count check and leaves nLines as it is.
		/// </summary>
		private void AddLine(int line, char[] buff, int len, int mode)
		{
			StringBuilder sb = new StringBuilder(buff.Length);
			if (mode == ADDLINE_ADD && (header.nLines < MAX_LINES)) {
				int insert = header.nLines;

				for (int i = 0; i < len; i++)
					sb.Append(buff[i]);
				lines[insert] = sb.ToString();

				header.nLines++;
			} else if (mode == ADDLINE_INSERT && (header.nLines < MAX_LINES)) {
				// The shift starts at index nLines + 1 and moves lines[line..nLines] down one
				// slot. It needs nLines + 1 below MAX_LINES, which the 898 checks in the commands
				// ensure.
				for (int i = header.nLines + 1; i > line; i--) {
					lines[i] = lines[i-1];
				}

				for (int i = 0; i < len; i++)
					sb.Append(buff[i]);
				lines[line] = sb.ToString();

				header.nLines++;
			} else if (mode == ADDLINE_CHANGE) {
				for (int i = 0; i < len; i++)
					sb.Append(buff[i]);
				lines[line] = sb.ToString();
			}
		}
		/// <summary>
		/// String form of AddLine, with the same modes and the same row rules.
		/// </summary>
		private void AddLine(int line, string s, int mode)
		{
				if (mode == ADDLINE_ADD && (header.nLines < MAX_LINES)) {
					lines[header.nLines] = s;
					header.nLines++;
				} else if (mode == ADDLINE_INSERT && (header.nLines < MAX_LINES)) {
					for (int i = header.nLines + 1; i > line; i--) {
						lines[i] = lines[i-1];
					}

					lines[line] = s;
					header.nLines++;
				} else if (mode == ADDLINE_CHANGE) {
					lines[line] = s;
				}
		}



		/// <summary>
		/// Inserts a line to document at a certain row. Insert should be used when a change is made that is not the current row. The document should be saved by calling save() after this method if the maximum row should be preserved.
		/// </summary>
		/// <param name="line">the row to insert the line in</param>
		/// <param name="line">string with row to insert</param>
		private void InsertLine_DO_NOT_USE(int row, byte[] b, int len)
		{
			row--;

			if (row >= 0 && row < header.nLines && (header.nLines < MAX_LINES)){
				AddLine_DO_NOT_USE(row, b, len, ADDLINE_INSERT);
			} else {
				Console.WriteLine("Couldn't insert row " + row);
			}
		}

		/// <summary>
		/// row is one-based and must be an existing line, so inserting at the end is refused. A
		/// failure is written only to the server console, not to the user.
		/// </summary>
		private void InsertLine(int row, char[] buff, int len)
		{
			row--;

			if (row >= 0 && row < header.nLines && (header.nLines < MAX_LINES)){
				AddLine(row, buff, len, ADDLINE_INSERT);
			} else {
				Console.WriteLine("Couldn't insert row " + row);
			}
		}


		/// <summary>
		/// outputs the current line (as in 12: or 13;)
		/// </summary>
		private void DisplayRow()
		{
			// Prints the one-based row number padded to three characters. ';' means an existing
			// line is being edited and ':' means the append position. Example: currentLine 11 with
			// nLines 11 gives " 12:". MAX_LINES keeps the number at three digits, which PadLeft
			// needs because a negative width throws.
			string lineNumber = Convert.ToString(header.currentLine + 1);

			userio.Write("".PadLeft(3 - lineNumber.Length, ' ') + lineNumber +
						  ((header.currentLine != header.nLines) ? ";" : ":"));
		}

		private string getPrompt(SessionData sessiondata)
		{
			// Same text as DisplayRow, with color codes added. The {1,3} format pads without
			// failing on longer numbers.
			return string.Format("{0}{1,3}{2}{3}", Term.getColor(sessiondata, sessiondata.user.colors.get(Color.FOOTER)), header.currentLine + 1, (header.currentLine != header.nLines) ? ";" : ":", Term.getColor(sessiondata, sessiondata.user.colors.get(Color.TEXT)));
		}

		/// <summary>
		/// Splits "cmd args" at the first space; arg is the trimmed remainder. The short forms "ä",
		/// "h" and "l" are expanded so they pick "ändra", "hela" and "läsa" instead of matching
		/// several commands.
		/// </summary>
		private int parseCommands(string cmd, out string arg)
		{
			arg = "";

			// Kolla om vi har argument och plocka isåfall ut kommandot så vi endast har kommandot i cmd
			int x = cmd.IndexOf(" ");
			if (x>0) {
				arg = cmd.Substring(x).Trim();
			}


			// plocka fram entydigt kommando från block.
			string cm = null;

			if (x > 0) {
				cm = cmd.Substring(0, x);
			} else {
				cm = cmd;
			}

			switch (cm) {
				case "ä":
					cm = "ändra";
					break;
				case "h":
					cm = "hela";
					break;
				case "l":
					cm = "läsa";
					break;
			}

			userio.NewLine();

			// Prints a newline before matching, so every command's output starts on a fresh line.
			if (cm == null || cm == "") return CMD_UNKNOWN;

			ArrayList matches = new ArrayList(); // lagrar entydiga kommandon
			for (int i = 1; i < commands.Length; i++) {
				if (Util.MatchStrings(cm.ToLower(), commands[i])) {
					matches.Add(i);
				}
			}

			// No match gives CMD_UNKNOWN. Several matches are listed with numbers from 1 and give
			// CMD_NOTHING, so Edit just prompts again.
			if (matches.Count == 0) {
				return CMD_UNKNOWN;
			}

			// fler än ett kommando hittade, skriv ut dem.
			if (matches.Count > 1) {
				userio.WriteLine("Flertydigt kommando:");
				userio.NewLine();
				for (int i = 0; i < matches.Count; i++) {
					userio.WriteLine("{0}) {1}", i + 1, commands[(int)matches[i]]);
				}
				return CMD_NOTHING;
			}

			return (int)matches[0];
		}

		/// <summary>
		/// Initierar editor. Returns 1 om texten ska bevaras, 0 om texten ska kastas.
		/// </summary>
		/// <returns></returns>
		public int Edit(bool showText, bool skipSubject, bool allowDraft)
		{
			// Returns 1 when the text should be kept and 0 when it should be thrown away. str
			// carries the text a prompt starts with from one pass to the next.
			string str = "";
			bool quit = false;

			int retval = 0;

			// Leaves room for the five-character prompt such as "122: ".
			int maxWrapLength = (sessiondata.user.textwidth != 0) ? sessiondata.user.textwidth - 5 : userio.width - 5; // 5 = "122: "

			// Receivers without write permission are dropped before the header is shown, so the
			// header shows only receivers that remain.
			CheckReceipientsPermission();
			header.Display(sessiondata, false);

			// This flag lets replies edit the subject too. Otherwise a reply keeps its subject.
			if (header.replyTo == 0 || (sessiondata.user.Flag(User.f_subject_change_on_reply) && (header.replyTo != 0))) {
				if (!skipSubject) {
					header.subject = userio.GetLine("pilm", "Ärende: ", header.subject, Header.SIZE_SUBJECT);
				} else {
					sessiondata.userio.WriteLine("Ärende: {0}", header.subject);
				}
			} else {
				userio.WriteLine("Ärende: {0}", header.subject);
			}
			// An empty subject ends the editor at once with 0. The message is printed only when
			// FLAG_NO_MEMBERS is not set.
			if (header.subject == "") {
				if (!sessiondata.user.Flag(User.FLAG_NO_MEMBERS)) {
					userio.NewLine();
					userio.WriteLine("Tomt ärende är inte tillåtet, avbryter.");
				}
				return 0;
			}
			// Underlines "Ärende: " (8 characters) plus the subject.
			userio.WriteLine("".PadLeft(header.subject.Length + 8, '-'));

			string res = null;

			int ret;

			// Cleared so nothing cut from a line in an earlier call is added to the first line
			// typed now.
			hardCR = false;
			addSpace = false;
			if (showText) {
				cmdRead(sessiondata, "");
			}

			do {
				userio.linecount = 0;
				userio.userbreak = false;

				string mode = null;
				// The extra 'b' is passed only at the append position with lines before it, or on
				// an empty text when f_backspace_equals_change_subject is set. Those are the two
				// cases the CTRL_BACKSPACE branch acts on.
				if (header.nLines == 0 || (header.currentLine != header.nLines)) {
					if (sessiondata.user.Flag(User.f_backspace_equals_change_subject) && header.nLines == 0) {
						mode = "plsweb";
					} else {
						mode = "plswe";
					}
				} else {
					mode = "plsweb";
				}

				// res holds the typed text and ret tells how input ended. str goes in as the
				// starting text.
				res = userio.GetLine(mode, ref str, out ret, getPrompt(sessiondata), maxWrapLength, sessiondata);

				// A line that is not a command and ended normally or with Enter at the append
				// position is marked for a hard break, so it is stored ending in '\n'.
				if ((header.currentLine == header.nLines) && ((ret == SessionData.CTRL_NORMAL || ret == SessionData.CTRL_CR) && (res == "" || (res.Length > 0 && res[0] != '!')))) {
					hardCR = true;
				}

				// Backspace gets no newline because the previous line is redrawn over the current
				// one after a '\r'.
				if (ret != SessionData.CTRL_BACKSPACE)
					userio.NewLine();
				switch (ret) {
					case SessionData.CTRL_ABORT:
						userio.NewLine();
						// With no lines and nothing typed, abort needs no confirmation. If the
						// user declines, the typed text goes back into str to be edited further.
						if ((header.nLines == 0 && res == "") || Util.getPrompt(sessiondata, "Vill du verkligen avbryta? ", "ja", "nej", false)) {
							retval = 0;
							if (res != "") userio.NewLine();
							userio.WriteLine("Avbryter");
							quit = true;
						} else {
							str = res;
							userio.NewLine();
						}
						break;
					// Stores any pending line and ends with 1.
					case SessionData.CTRL_CR:
						if (res != "") {
							if (hardCR) {
								res = res + '\n';
								hardCR = false;
							}

							// The three ways of storing a line: append at the end; replace the row
							// when no starting text was given (the cursor then jumps to the end);
							// or insert at the row and move the cursor down with the row it was
							// on.
							if (header.currentLine == header.nLines) { // it's a new row

								AddLine(0, res, ADDLINE_ADD);
								header.currentLine = header.nLines;

							} else if (str == "") { // it's the current row, copy mode

								AddLine(header.currentLine, res, ADDLINE_CHANGE);
								header.currentLine = header.nLines;
								
							} else { // it's the current row, insert mode

								AddLine(header.currentLine, res, ADDLINE_INSERT);
								header.currentLine++;
							}
						}
						userio.NewLine();
						// Text with no receivers can still be saved when drafts are allowed, so
						// the user is told how to add some.
						if (allowDraft && header.receivers.Count == 0) {
							userio.WriteLine("Texten har inga mottagare, för att lägga till mottagare använd kommandot");
							userio.WriteLine("addera mottagare/kopiemottagare.");
							userio.NewLine();
						}
						quit = true;
						retval = 1;
						break;
					case SessionData.CTRL_BACKSPACE:
						// At the end of a text that has lines, the last line is taken back for
						// editing: nLines drops by one, and the text goes into str with its '\n'
						// and trailing space cut into the flags. Example: "hej\n" becomes str
						// "hej" with hardCR set, and Enter appends "hej\n" again.
						if ((header.currentLine == header.nLines) && (header.currentLine > 0)) {
							userio.Write("\r");
							// if it's a new line
							header.nLines--;
							header.currentLine = header.nLines;

							int txtResv = lines[header.currentLine].IndexOf('\n');
							if (txtResv != -1) {
								lines[header.currentLine] = lines[header.currentLine].Remove(txtResv, 1);
								hardCR = true;
							}
							if (lines[header.currentLine].EndsWith(" ")) {
								lines[header.currentLine] = lines[header.currentLine].Remove(lines[header.currentLine].Length-1, 1);
								addSpace = true;
							}

							str = lines[header.currentLine];
						} else if (header.currentLine == 0) {
							userio.NewLine(2);
							cmdChangeSubject();
						}
						break;
					case SessionData.CTRL_READ:
						// Keeps what was typed as the starting text, then lists the numbered
						// lines.
						userio.NewLine();
						if (res != "")
							str = res;
						cmdRead(sessiondata, "");
						break;
					case SessionData.CTRL_ESCAPED_WITH_TEXT:
						userio.NewLine();
						// The pending line is stored but currentLine stays on it. Together with
						// str keeping its text, the next prompt goes on editing that same line
						// after the whole text has been shown.
						if (res != "") {
							if (hardCR) {
								res = res + '\n';
								hardCR = false;
							}

							if (header.currentLine == header.nLines) { // it's a new line
								AddLine(header.currentLine, res, ADDLINE_ADD);
							} else {
								AddLine(header.currentLine, res, ADDLINE_CHANGE);
							}

							str = res;
						}
						Display(true, true, true);
						userio.NewLine();
						userio.userbreak = false;
						userio.linecount = 0;
						break;
					case SessionData.CTRL_ESCAPED_WITHOUT_TEXT:
						// Stores a pending line that is not a command with a hard break, in the
						// same three ways as Enter, and then leaves the editor with 0.
						if (res != "") {
							if ((res == "") || (res.Length > 0 && res[0] != '!')) {
								hardCR = true;
							}

							if (hardCR) {
								res = res + '\n';
								hardCR = false;
							}

							if (header.currentLine == header.nLines) { // it's a new line
								AddLine(0, res, ADDLINE_ADD);
								header.currentLine = header.nLines;

							} else if (str == "") { // it's the current row, copy mode

								AddLine(header.currentLine, res, ADDLINE_CHANGE);
								header.currentLine = header.nLines;

							} else { // it's the current row, insert mode

								AddLine(header.currentLine, res, ADDLINE_INSERT);
								header.currentLine++;

							}
						}

						retval = 0;
						quit = true;
						break;
					// An unknown status is reported and the loop prompts again.
					default:
						userio.WriteLine("Okänd statustyp: {0}", ret);
						break;
					case SessionData.CTRL_NORMAL:
					case SessionData.CTRL_ESCAPED_WITHOUT_TEXT_USED:
						// '!' starts a command only at the append position. Typed over an existing
						// row, it is stored as text.
						if (res.Length > 0 && res[0] == '!' && header.currentLine == header.nLines) {
							string parameters = null;
							// ret is reused here for the command code.
							ret = parseCommands(res.Substring(1), out parameters);

							switch (ret) {
								case CMD_ABORT:
									retval = 0;
									userio.WriteLine("Avbryter");
									quit = true;
									break;
								case CMD_ADD_COPY:
									cmdAddReceiverCopy(parameters);
									break;
								case CMD_ADD_RECEIVER: case CMD_ADD_RECEIVER2:
									cmdAddReceiver(parameters);
									break;
								case CMD_CHANGE_SUBJECT:
									cmdChangeSubject();
									break;
								case CMD_HELP1: case CMD_HELP2:
									cmdHelp();
									break;
								case CMD_MOVE:
									cmdMove(parameters);
									break;
								case CMD_PERSONAL:
									cmdPersonal(parameters);
									break;
								case CMD_POLL:
									// If the poll setup fails or is cancelled, the user stays in
									// the editor. Otherwise the text is kept and the user's poll
									// count goes up.
									if (!cmdPoll(parameters))
										break;	// Om något gick fel eller användaren avbryter.

									retval = 1;
									userio.Write("Sparar...");
									sessiondata.user.nQuestionaires++;
									quit = true;
									break;
								case CMD_QUESTION:
									cmdQuestion(parameters);
									break;
								case CMD_REMOVE_RECEIVER:
									cmdRemoveReceiver(parameters);
									break;
								case CMD_READ_WHOLE:
									Display(true, true, true);
									break;
								case CMD_READ:
									cmdRead(sessiondata, parameters);
									// continue skips the NewLine after the switch, as CMD_QUIT and
									// CMD_CHANGE_ROW do too.
									continue;
								case CMD_INSERT:
									cmdInsertRow(parameters);
									break;
								case CMD_REPLACE:
									cmdReplace(parameters, maxWrapLength);
									break;
								case CMD_REVIEW_REPLY:
									cmdReviewReply(parameters);
									break;
								case CMD_RESPOND:
									// Dispatcher commands read their arguments from
									// sessiondata.parameters. The activity entry is set back to
									// "editor" afterwards.
									sessiondata.parameters = parameters;
									Dispatcher.cmdRespond(sessiondata);
									sessiondata.activitylist.Update(sessiondata, "editor", "");
									break;
								case CMD_SAVE:
									if (allowDraft && header.receivers.Count == 0) {
										userio.WriteLine("Texten har inga mottagare, för att lägga till mottagare använd kommandot");
										userio.WriteLine("addera mottagare/kopiemottagare.");
										userio.NewLine();
									}
									retval = 1;
									quit = true;
									break;
								case CMD_SAY:
									sessiondata.parameters = parameters;
									Dispatcher.cmdSay(sessiondata);
									sessiondata.activitylist.Update(sessiondata, "editor", "");
									break;
								case CMD_SPELL:
									// The spelling check goes through cmdGoogle with "/c" put in
									// front of the argument.
									sessiondata.parameters = "/c" + parameters;
									Dispatcher.cmdGoogle(sessiondata);
									sessiondata.activitylist.Update(sessiondata, "editor", "");
									break;
								case CMD_SPOILER:
									cmdSpoiler(parameters);
									break;
								case CMD_FAQ:
									cmdAddReceiverFaq(parameters);
									break;
								case CMD_URL:
									cmdUrl(parameters);
									break;
								case CMD_QUIT:
									// Leaving an empty text needs no confirmation.
									if (header.nLines == 0 || Util.getPrompt(sessiondata, "Vill du verkligen avbryta? ", "ja", "nej", false)) {
										quit = true;
										retval = 0;
										userio.NewLine();
										userio.WriteLine("Avbryter");
									} else {
										userio.NewLine();
									}
									continue;
								case CMD_WHO:
									sessiondata.parameters = parameters;
									Dispatcher.cmdWho(sessiondata);
									break;
								case CMD_YELL:
									sessiondata.parameters = parameters;
									Dispatcher.cmdYell(sessiondata);
									sessiondata.activitylist.Update(sessiondata, "editor", "");
									break;
								case CMD_DELETE:
									cmdDeleteRows(parameters);
									break;
								case CMD_LIST_CONFS:
									sessiondata.parameters = parameters;
									Dispatcher.cmdListConferences(sessiondata);
									break;
								case CMD_CHANGE_ROW:
									// str now holds the chosen row, so the next prompt edits it.
									cmdChangeRow(parameters, ref str);
									continue;
								case CMD_I:
									sessiondata.parameters = parameters;
									Dispatcher.cmdI(sessiondata);
									sessiondata.activitylist.Update(sessiondata, "editor", "");
									break;
								case CMD_BEGIN:
									if (Util.getPrompt(sessiondata, "Vill du verkligen börja om? ", "ja", "nej", false)) {
										// Only the counters are reset. Old text stays in the slots
										// past nLines, and the subject and receivers are kept.
										header.nLines = 0;
										header.currentLine = 0;
									}
									break;
								case CMD_MY:
									sessiondata.parameters = parameters;
									Dispatcher.cmdMy(sessiondata);
									sessiondata.activitylist.Update(sessiondata, "editor", "");
									break;
								case CMD_DRAFT:
									// Drafts are allowed only when the caller says so. The draft
									// flag makes Save store a draft.
									if (allowDraft) {
										retval = 1;
										draft = true;
										userio.Write("Sparar utkast...");
										quit = true;
									} else {
										sessiondata.userio.WriteLine("Kommandot !annat är inte tillgängligt.");
									}
									break;
								case CMD_NOTHING:
									break;
								default:
									userio.WriteLine("Okänt kommando");
									userio.WriteLine("Använd !hjälp eller !? för att få en lista över kommandon");
									break;
							}
							userio.NewLine();
						} else {
							// When an existing row was brought back for editing, its cut trailing
							// space is put back. With ESCAPED_WITHOUT_TEXT_USED, neither the space
							// nor the hard break is added.
							if (addSpace && header.currentLine != header.nLines && ret != SessionData.CTRL_ESCAPED_WITHOUT_TEXT_USED) {
								res = res + ' ';
								addSpace = false;
							}
							// The condition reduces to hardCR being set and ret not being
							// ESCAPED_WITHOUT_TEXT_USED.
							if (hardCR && ret != SessionData.CTRL_ESCAPED_WITHOUT_TEXT_USED || hardCR && header.currentLine != header.nLines && ret != SessionData.CTRL_ESCAPED_WITHOUT_TEXT_USED) {
								res = res + '\n';
								hardCR = false;
							}

							if (header.currentLine == header.nLines) { // it's a new line
								AddLine(0, res, ADDLINE_ADD);
								header.currentLine = header.nLines;
							} else if (ret != SessionData.CTRL_ESCAPED_WITHOUT_TEXT_USED) {
								// Replacing a row sends the cursor to the end. The
								// ESCAPED_WITHOUT_TEXT_USED case below inserts before the row
								// instead and keeps the cursor on the row it was on.
								AddLine(header.currentLine, res, ADDLINE_CHANGE);
								header.currentLine = header.nLines;
							} else {
								AddLine(header.currentLine, res, ADDLINE_INSERT);
								header.currentLine++;
							}

						}
						break;
				}
			} while (!quit);

			return retval;
		}

		/// <summary>
		/// Wraps one paragraph into lines appended at nLines. Every line but the last is soft; the
		/// last ends in '\n'.
		/// </summary>
		private void _cvtParagraphToLines(string s, int maxWrapLength)
		{
			int maxline = maxWrapLength - 1; // -1 pga radbrytaren added nedan antagligen
			int count = 0;

			// One slot more than maxline, so a '\n' still fits after a full row. Example: with
			// maxWrapLength 10, "abcdefghi\n" stays one line of 10 characters.
			char[] buff = new char[maxline + 1];

			// A null paragraph becomes one empty hard line, "\n".
			if (s == null) {
				buff[0] = '\n';
				AddLine(0, buff, 1, ADDLINE_ADD);
				return;
			}

			for (int l = 0; l < s.Length; l++) {

				// A '\n' still fits on a full row (buff has room for it), so it ends the row there
				// instead of being carried into the next one.
				if (count >= maxline && s[l] != '\n') { // if row is full

					// The backward search looks for the last wrap character and breaks right after
					// it, so the wrap character stays at the end of the row. A '-' right after '('
					// or ':' is passed over.
					int breakcount = count;
					for (; breakcount > 0; breakcount--) {
						if (Util.isWrapChar(buff[breakcount])) { // detect word before break

							// if char under cursor (char at where the break is found) is hyphen OH NO!
							// We don't want to always break at hyphen since it's common in swedish
							// to hyphen when you let when letting words like 'läs-' last on a row
							char now = buff[breakcount];
							char next = buff[breakcount - 1];
							if (now == '-' && (next == '(' || next == ':'))
								continue;

							break;
						}
					}
					// With no wrap character the row is cut at maxline - 1 characters.
					if (breakcount == 0) { // no break chars found
						breakcount = maxline - 1;
					} else {
						breakcount = breakcount + 1; // pushes the linebreak forward so the hyphen is on, not last..
					}

					AddLine(0, buff, breakcount, ADDLINE_ADD);

					// The characters after the break move to the front of buff and the current
					// character follows them, so the next row starts with the carried word.
					Array.Copy(buff, breakcount, buff, 0, count - breakcount);
					count = count - breakcount;
					buff[count++] = s[l];

				} else if (count < maxline || s[l] == '\n') { // if the row is not fully written to

					// Control characters below space and the character with code 155 are dropped;
					// '\n' is kept.
					if ((s[l] >= ' ' && s[l] != 155) || s[l] == '\n') { // if the char is legal
						buff[count++] = s[l];
						if (s[l] == '\n') {
							AddLine(0, buff, count, ADDLINE_ADD);
							count = 0;
						}
					}
				} else {
					Console.WriteLine("SUPER ERROR in _cvtParagraphToLines() - This should *NEVER* happen!!!");
				}
			} // END FOR

			// Text without a closing '\n' gets one, so the last line is always written out.
			// Example: "hej" becomes the line "hej\n".
			if (!s.EndsWith("\n")) {
				buff[count++] = '\n';
				AddLine(0, buff, count, ADDLINE_ADD);
			}
		}

		/// <summary>
		/// Rebuilds the lines from stored paragraph records, appending from an empty text. Only
		/// nLines is reset; currentLine and spoilerLines keep whatever they already held.
		/// </summary>
		public void ConvertFromParagraphs(ParagraphData[] pd, int maxWrapLength)
		{
			header.nLines = 0;

			for (int p = 0; p < pd.Length; p++) {
				switch (pd[p].type) {
					case 2: // Det här är text med markup (innehåller troligtvis '\n')
						continue;
					case 4715: // Detta är hårda brytningar
						string[] linebreaks = pd[p].content.Split('\n');
						if (linebreaks == null) continue;
						for(int lb = 0; lb < linebreaks.Length; lb++) {
							linebreaks[lb].Trim();
						}
						continue;
					// A deadline paragraph makes the document a poll; it adds no line.
					case 3: // Enkättid
						header.pollTimeLimit = Convert.ToDateTime(pd[p].alt);
						doctype = DOCTYPE_POLL;
						continue;
					// A result needs exactly six ';' fields. It is stored as one unwrapped line
					// with no '\n', so Display prints it with WriteLine.
					case 5: { // Enkätresultat, av format 'min: x; max: x; medel: x; median: x; antal: x'
						string[] svar = pd[p].alt.Split(';');
						if (svar.Length != 6) {
							Console.WriteLine("Fel antal enkätresultat");
							continue;
						}

						string svarstr = string.Format("Min: {0}; max: {1}; medel: {2}; median: {3}; antal röster: {4}; blankröster = {5}", svar[0], svar[1], svar[2], svar[3], svar[4], svar[5]);
						lines[header.nLines++] = svarstr;
						continue;
					}
					case 1: // Vanlig text
					case 4:
					default:
						// A spoiler paragraph records the index of its first line, because nLines
						// is read before the paragraph is wrapped.
						if (pd[p].alt == "SPOILER") {
							header.spoilerLines.Add(header.nLines);
						}

						_cvtParagraphToLines(pd[p].content, maxWrapLength);
						break;
				}
			}
		}

		public void Save()
		{
			// A result of -1 means failure. It is also left in header.docnum.
			header.docnum = Db.SaveDocument(sessiondata, this, draft);
			if (header.docnum == -1) {
				sessiondata.userio.WriteLine("Kunde inte spara texten.");
				return;
			}

			if (sessiondata.user.Flag(User.FLAG_ARCHIVE)) {
				// The leading '\r' moves back to the start of the terminal line, such as over the
				// "Sparar..." that Edit prints without a newline.
				userio.WriteLine("\rText {0} är nu bevarad för framtida CPUer.", header.docnum);
			} else {
				userio.WriteLine("\rText {0} är nu sparad.", header.docnum);
			}
			// Keeps the saved number in the session as its last text.
			sessiondata.lastdoc = header.docnum;
		}

		/// <summary>
		/// True when no receiver is an open conference (default permission READ_WRITE_REPLY) or a
		/// user. An empty list gives true.
		/// </summary>
		public bool HasOnlyClosedReceivers(SessionData sessiondata, ArrayList receivers)
		{
			Conference conf;
			foreach (Receiver receiver in receivers) {
				conf = Db.GetConference(sessiondata, receiver.id);
				if (conf.defaultpermission == Membership.PERMISSION_READ_WRITE_REPLY
					|| Db.isUserType(sessiondata, receiver.id)) 
					return false;
			}
			return true;
		}

		/// <summary>
		/// True as soon as one receiver is neither an open conference nor a user. An empty list
		/// gives false.
		/// </summary>
		public bool HasClosedReceivers(SessionData sessiondata, ArrayList receivers)
		{
			Conference conf;
			foreach (Receiver receiver in receivers) {
				conf = Db.GetConference(sessiondata, receiver.id);
				if(conf.defaultpermission != Membership.PERMISSION_READ_WRITE_REPLY
					&& !Db.isUserType(sessiondata, receiver.id))
					return true;
			}
			return false;
		}

		/// <summary>
		/// An open conference passes without a prompt. Any other target needs the user to confirm,
		/// and declining returns false.
		/// </summary>
		public bool WarnAddClosedConference(SessionData sessiondata, string message, string conf)
		{
			if (!Db.isOpenConferenceType(sessiondata, conf)
				&& !Util.getPrompt(sessiondata, message, "ja", "nej", false))
				return false;
            return true;
		}

		/// <summary>
		/// Asks only when the target is an open conference, is not a user, and every current
		/// receiver is closed. An empty receiver list counts as all closed, so adding the first
		/// open conference asks too.
		/// </summary>
		public bool WarnAddOpenConference(SessionData sessiondata, ArrayList receivers, string message, string conf)
		{
			if (HasOnlyClosedReceivers(sessiondata, receivers)
				&& Db.isOpenConferenceType(sessiondata, conf)
				&& !Db.isUserType(sessiondata, conf)
				&& !Util.getPrompt(sessiondata, message, "ja", "nej", false))
				return false;
			return true;
		}
	}
}
