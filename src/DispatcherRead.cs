using System;
using System.Collections;

namespace RalsaTec {
	public partial class Dispatcher {

		/// <summary>
		/// Shows a text: "läs <text>", "läs /å <text>" (review) and, through cmdReviewText,
		/// "återse text". The text may be a number, märket, föregående, senaste or %NN. Reading
		/// (not reviewing) marks the text read, makes it the latest read text, adds it to the
		/// history and puts its unread comments on the reply stack; "nästa text", "nästa
		/// kommentar" and "igen" read through here.
		/// </summary>
		public static void cmdRead(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters.Trim();
			bool review = false;

			// DocumentType.parse reads the first character left after the review option without
			// trimming again, so the option is taken off here.
			if (param.StartsWith("/å") || param.StartsWith("/a")) {
				review = true;
				param = param.Substring(2).Trim();
			}

			if (param == "") {
				param = io.GetLine("pl", review ? "Återse text: " : "Läs text: ", 20);
				if (param == "")
					return;
			}

			DocumentType dt = DocumentType.parse(sessiondata, param);
			if (dt.getError() != "") {
				io.WriteLine(dt.getError());
				return;
			}
			if (dt.isReview())
				review = true;

			int docnum = dt.getDocument();
			if (docnum <= 0) {
				io.WriteLine("Felaktigt textnummer.");
				return;
			}

			Document doc = Db.GetDocument(sessiondata, docnum, !review, (sessiondata.user.textwidth != 0 ? sessiondata.user.textwidth : io.width) - 1);
			if (doc == null) {
				io.WriteLine("Text {0} existerar inte.", docnum);
				return;
			}

			if (sessiondata.user.Flag(User.f_clear_screen_before_text))
				cmdCls(sessiondata);

			doc.Display(true, true, true);

			if (docnum != sessiondata.lastdoc)
				sessiondata.previousdoc = sessiondata.lastdoc;
			sessiondata.lastdoc = docnum;

			if (review)
				return;

			sessiondata.senastdoc = docnum;
			// "igen" reads the same text again; it is kept once in the history.
			if (sessiondata.history.Count == 0 || ((HistoryRec)sessiondata.history[sessiondata.history.Count - 1]).docnum != docnum) {
				HistoryRec h = new HistoryRec();
				h.confid = sessiondata.currentconf;
				h.docnum = docnum;
				sessiondata.history.Add(h);
			}

			// Pushed last first, so the first unread comment is popped first.
			for (int i = doc.header.replies.Count - 1; i >= 0; i--) {
				Reply r = (Reply)doc.header.replies[i];
				if (!r.dbread && !sessiondata.replystack.Contains(r.docnum))
					sessiondata.replystack.Push(r.docnum);
			}

			// The unread counts are lowered by the backend's "$36" notice (ActivityList).
			sessiondata.unreadlist = Util.DeleteValueFromIntArray(sessiondata.unreadlist, docnum);
			sessiondata.unreadqueue.Remove(docnum);
			sessiondata.docCache.UpdateReadFlags(docnum);
			sessiondata.user.nRead++;
		}

		/// <summary>
		/// "återse text": cmdRead in review mode.
		/// </summary>
		public static void cmdReviewText(SessionData sessiondata) {
			sessiondata.parameters = "/å " + sessiondata.parameters;
			cmdRead(sessiondata);
		}

		/// <summary>
		/// Reviews the text that the given text (default the last read one) comments. "-N" goes N
		/// steps further up the comment chain, as the editor's !återse does.
		/// </summary>
		public static void cmdReadOriginal(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters.Trim();
			int docnum = sessiondata.lastdoc;
			int steps = 0;

			if (param.StartsWith("-"))
				steps = Util.StringToInt(param.Substring(1));
			else if (param != "")
				docnum = Util.StringToInt(param);

			if (docnum <= 0 || steps < 0) {
				if (param == "")
					io.WriteLine("Du har inte läst någon text ännu.");
				else
					io.WriteLine("Felaktigt textnummer.");
				return;
			}

			Document doc = Db.GetHeader(sessiondata, docnum);
			if (doc == null) {
				io.WriteLine("Text {0} existerar inte.", docnum);
				return;
			}
			if (doc.header.replyTo <= 0) {
				if (doc.header.replyCreator != null && doc.header.replyCreator != "")
					io.WriteLine("Den kommenterade texten är raderad.");
				else
					io.WriteLine("Texten är ingen kommentar.");
				return;
			}

			int original = Document.FollowReplyTo(sessiondata, doc.header.replyTo, steps);
			if (original < 0)
				return;
			if (original == 0) {
				io.WriteLine("Texten är ingen kommentar.");
				return;
			}
			sessiondata.parameters = "/å " + original;
			cmdRead(sessiondata);
		}

		/// <summary>
		/// The text number in the parameters, by default the last read text; 0 when there is
		/// none, after telling why.
		/// </summary>
		private static int textArgument(SessionData sessiondata) {
			string param = sessiondata.parameters.Trim();
			int docnum = sessiondata.lastdoc;

			if (param != "")
				docnum = Util.StringToInt(param);
			if (docnum <= 0) {
				if (param == "")
					sessiondata.userio.WriteLine("Du har inte läst någon text ännu.");
				else
					sessiondata.userio.WriteLine("Felaktigt textnummer.");
				return 0;
			}
			return docnum;
		}

		/// <summary>
		/// Reviews the first text of the comment tree that the given text (default the last read
		/// one) belongs to.
		/// </summary>
		public static void cmdReviewFirstDocumentInTree(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			int docnum = textArgument(sessiondata);
			if (docnum <= 0)
				return;

			int root = Db.GetDocumentTreeRoot(sessiondata, docnum);
			if (root <= 0) {
				io.WriteLine("Text {0} existerar inte.", docnum);
				return;
			}
			sessiondata.parameters = "/å " + root;
			cmdRead(sessiondata);
		}

		/// <summary>
		/// Reviews the latest read text.
		/// </summary>
		public static void cmdReviewLastDocument(SessionData sessiondata) {
			int docnum = (sessiondata.senastdoc > 0) ? sessiondata.senastdoc : sessiondata.lastdoc;
			if (docnum <= 0) {
				sessiondata.userio.WriteLine("Du har inte läst någon text ännu.");
				return;
			}
			sessiondata.parameters = "/å " + docnum;
			cmdRead(sessiondata);
		}

		/// <summary>
		/// Reads the newest text in the current conference.
		/// </summary>
		public static void cmdReadLastDocument(SessionData sessiondata) {
			// Order -1 is newest first, so the first row is the newest text.
			RalsaTec.Soap.QueryData texts = Db.queryByObject(sessiondata, 0, "", 0, "", "", sessiondata.currentconf, "", 0, 0, 0, 0, -1);
			RalsaTec.Soap.DocumentData[] ddatas = null;
			if (texts != null)
				ddatas = Db.fetchData(sessiondata, 1);
			if (ddatas == null || ddatas.Length == 0) {
				sessiondata.userio.WriteLine("Det finns inga texter i {0}.", Db.NameFromId(sessiondata, sessiondata.currentconf));
				return;
			}
			sessiondata.parameters = ddatas[0].id.ToString();
			cmdRead(sessiondata);
		}

		/// <summary>
		/// Shows the comment tree of the given text (default the last read one): one line per
		/// text, indented by comment level, the given text marked with '*' and unread texts in
		/// parentheses.
		/// </summary>
		public static void cmdShowDocumentTree(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			int docnum = textArgument(sessiondata);
			if (docnum <= 0)
				return;

			int root = Db.GetDocumentTreeRoot(sessiondata, docnum);
			Document doc = (root > 0) ? Db.GetHeader(sessiondata, root) : null;
			if (doc == null) {
				io.WriteLine("Text {0} existerar inte.", docnum);
				return;
			}

			io.linecount = 0;
			int count = cmdShowDocumentTreeRecurse(sessiondata, doc.header, docnum, 0);
			if (io.userbreak)
				return;
			if (count == 1)
				io.WriteLine("Texten har inga kommentarer.");
			else
				io.WriteLine("Trädet innehåller {0}.", Util.NiceWrite(sessiondata, count, "inga texter", "text", "texter"));
		}

		// Deeper comment levels are not shown; the indentation would not fit the screen.
		private const int MAX_TREE_DEPTH = 30;

		/// <summary>
		/// Writes the line of one text and then its comments, one level further in. Returns the
		/// number of texts written.
		/// </summary>
		private static int cmdShowDocumentTreeRecurse(SessionData sessiondata, Header header, int current, int depth) {
			IUserIO io = sessiondata.userio;
			string num = header.dbread ? header.docnum.ToString() : "(" + header.docnum + ")";

			io.WriteLine("{0}{1}{2} {3}: {4}", "".PadLeft(depth * 2), (header.docnum == current) ? "*" : " ",
				num, Db.NameFromId(sessiondata, header.author), header.subject);
			int count = 1;

			if (depth >= MAX_TREE_DEPTH)
				return count;
			foreach (Reply r in header.replies) {
				if (io.userbreak)
					break;
				Document child = Db.GetHeader(sessiondata, r.docnum);
				if (child != null)
					count += cmdShowDocumentTreeRecurse(sessiondata, child.header, current, depth + 1);
			}
			return count;
		}

		/// <summary>
		/// Lists the comments on the reply stack in the order "nästa kommentar" reads them.
		/// </summary>
		public static void cmdShowReplystack(SessionData sessiondata) {
			object[] stack = sessiondata.replystack.ToArray();
			if (stack.Length == 0) {
				sessiondata.userio.WriteLine("Kommentarsstacken är tom.");
				return;
			}
			sessiondata.userio.WriteLine("Kommentarsstacken innehåller {0}:", Util.NiceWrite(sessiondata, stack.Length, "inga texter", "text", "texter"));
			ArrayList list = new ArrayList();
			foreach (object o in stack)
				list.Add(o.ToString());
			Util.NiceWriteStringArrayList(sessiondata, list);
		}

		/// <summary>
		/// Clears the screen: the VT100 sequence, or a screenful of empty lines on other terminals.
		/// </summary>
		public static void cmdCls(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			if (io.terminalType == Constants.TERM_VT100) {
				io.WriteRaw("\x1b[H\x1b[2J");
			} else {
				// Raw newlines, so the screenful does not stop at the more prompt.
				for (int i = 0; i < io.height; i++)
					io.WriteRaw("\r\n");
			}
			io.linecount = 0;
		}

		/// <summary>
		/// Shows the note of a user (default yourself).
		/// </summary>
		public static void cmdReviewNote(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters.Trim();
			string ezid = sessiondata.user.ezid;

			if (param != "") {
				ezid = sessiondata.parser.ParseName(param, Parser.MATCH_USERNAME);
				if (ezid == "nomatch") {
					io.WriteLine("Okänt namn");
					return;
				}
				if (ezid == "ambigous") {
					io.WriteLine("Flertydigt namn");
					return;
				}
			}

			string notemeet = Db.NameFromId(sessiondata, sessiondata.systemValues.userNoteEZID);
			if (notemeet == "" || notemeet == null || notemeet == "(null)" || notemeet == "<Okänt namn>") {
				io.WriteLine("Det finns inget lappmöte definerat i systemet.");
				return;
			}

			User u = Db.GetUser(sessiondata, ezid, true);
			if (u == null || u.note <= 0) {
				if (ezid == sessiondata.user.ezid)
					io.WriteLine("Du har ingen lapp.");
				else
					io.WriteLine("{0} har ingen lapp.", Db.NameFromId(sessiondata, ezid));
				return;
			}
			cmdShowNote(sessiondata, ezid);
		}

		/// <summary>
		/// Shows a user's note, if there is one. Prints nothing when there is none, so cmdMail
		/// can call it before every letter.
		/// </summary>
		public static void cmdShowNote(SessionData sessiondata, string ezid) {
			IUserIO io = sessiondata.userio;
			if (sessiondata.systemValues.userNoteEZID == null || sessiondata.systemValues.userNoteEZID == "")
				return;
			User u = Db.GetUser(sessiondata, ezid, true);
			if (u == null || u.note <= 0)
				return;
			Document doc = Db.GetDocument(sessiondata, u.note, false, (sessiondata.user.textwidth != 0 ? sessiondata.user.textwidth : io.width) - 1);
			if (doc == null)
				return;
			io.WriteLine("{0} har en lapp:", Db.NameFromId(sessiondata, ezid));
			doc.Display(false, false, false);
			io.NewLine();
		}

		/// <summary>
		/// Reviews the presentation of a user or conference (default yourself).
		/// </summary>
		public static void cmdReviewPresentation(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters.Trim();
			string ezid = sessiondata.user.ezid;
			int docnum = 0;

			if (param != "") {
				ezid = sessiondata.parser.ParseName(param, Parser.MATCH_BOTH);
				if (ezid == "nomatch") {
					io.WriteLine("Okänt namn");
					return;
				}
				if (ezid == "ambigous") {
					io.WriteLine("Flertydigt namn");
					return;
				}
			}

			if (Db.IsUserEzid(sessiondata, ezid)) {
				User u = Db.GetUser(sessiondata, ezid, true);
				if (u != null)
					docnum = u.presentation;
			} else {
				Conference conf = Db.GetConference(sessiondata, ezid);
				if (conf == null) {
					io.WriteLine("Kunde inte hämta in mötet {0}.", Db.NameFromId(sessiondata, ezid));
					return;
				}
				docnum = conf.presentation;
			}

			if (docnum <= 0) {
				io.WriteLine("{0} har ingen presentation.", Db.NameFromId(sessiondata, ezid));
				return;
			}
			sessiondata.parameters = "/å " + docnum;
			cmdRead(sessiondata);
		}
	}
}
