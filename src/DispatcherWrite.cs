using System;
using System.Collections;

namespace RalsaTec {
	public partial class Dispatcher {
		/// <summary>
		/// Comments a text, by default the last read one. The comment goes to the main receivers of
		/// the commented text; copies, faq and forwards are not copied.
		/// </summary>
		public static void cmdReply(SessionData sessiondata) {
			Document parent;
			Document d = prepareReply(sessiondata, out parent);
			if (d == null)
				return;

			foreach (Receiver r in parent.header.receivers) {
				if (r.tagType != Receiver.RECEIVER || r.smtp)
					continue;
				string id = replyConference(sessiondata, r.id);
				if (d.AddReceiver(id) == 2) {
					sessiondata.userio.WriteLine("Du har inte skrivrättigheter i {0}.", Db.NameFromId(sessiondata, id));
					sessiondata.userio.NewLine();
				}
			}
			d.header.replyConf = replyConference(sessiondata, Util.getBestMatchedConferenceFromReceiver(parent.header.receivers, sessiondata.currentconf));

			sessiondata.activitylist.Update(sessiondata, "kommentar", d.header.replyConf);
			editReply(sessiondata, d);
		}

		/// <summary>
		/// Comments a text to its author only; the writer gets a copy in the own mailbox.
		/// </summary>
		public static void cmdPersonalReply(SessionData sessiondata) {
			Document parent;
			Document d = prepareReply(sessiondata, out parent);
			if (d == null)
				return;

			d.cmdPersonal("");

			sessiondata.activitylist.Update(sessiondata, "personlig", parent.header.author);
			editReply(sessiondata, d);
		}

		/// <summary>
		/// The text to comment is the parameter or the last read text. Returns a new document that
		/// replies to it, or null when there is nothing to comment.
		/// </summary>
		private static Document prepareReply(SessionData sessiondata, out Document parent) {
			parent = null;
			string args = sessiondata.parameters;

			if (args == "")
				args = sessiondata.lastdoc.ToString();

			int nDoc = Util.StringToInt(args);
			if (nDoc <= 0) {
				sessiondata.userio.WriteLine("Felaktigt textnummer.");
				return null;
			}

			parent = Db.GetHeader(sessiondata, nDoc);
			if (parent == null) {
				sessiondata.userio.WriteLine("Text {0} existerar inte.", nDoc);
				return null;
			}

			if (sessiondata.document != null) {
				sessiondata.userio.WriteLine("Det verkar som om du redan håller på att editera en text.");
				sessiondata.userio.WriteLine("Detta ska inte kunna inträffa, något är väldigt fel.");
				sessiondata.document = null;
				return null;
			}

			Document d = new Document(sessiondata);
			d.header.replyTo = nDoc;
			d.header.replyCreator = parent.header.author;
			d.header.subject = parent.header.subject;
			return d;
		}

		/// <summary>
		/// A conference whose comments go elsewhere names that conference in replyConf.
		/// </summary>
		private static string replyConference(SessionData sessiondata, string ezid) {
			if (ezid == "")
				return ezid;

			Conference conf = Db.GetConference(sessiondata, ezid);
			if (conf != null && conf.replyConf != null && conf.replyConf != "")
				return conf.replyConf;
			return ezid;
		}

		private static void editReply(SessionData sessiondata, Document d) {
			sessiondata.document = d;
			if (d.Edit(false, false, true) == 1) {
				d.Save();
			}
			sessiondata.document = null;
		}

		/// <summary>
		/// Opens a text saved with !annat in the editor again. Once it is saved, the draft is
		/// deleted.
		/// </summary>
		public static void cmdContinue(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			int[] drafts = sessiondata.user.drafts;
			string args = sessiondata.parameters;

			if (drafts.Length == 0) {
				io.WriteLine("Du har inga avbrutna texter.");
				return;
			}

			if (args == "" && drafts.Length > 1) {
				for (int i = 0; i < drafts.Length; i++) {
					Document h = Db.GetHeader(sessiondata, drafts[i]);
					io.WriteLine("{0}) Text {1}: {2}", i + 1, drafts[i], (h == null) ? "" : h.header.subject);
				}
				io.NewLine();
				args = io.GetLine("pl", "Vilken text vill du fortsätta på? ", 10);
				if (args == "")
					return;
			}

			// The answer is a draft's text number or its place in the list.
			int nDoc = drafts[0];
			if (args != "") {
				int n = Util.StringToInt(args);
				nDoc = -1;
				if (Array.IndexOf(drafts, n) >= 0)
					nDoc = n;
				else if (n >= 1 && n <= drafts.Length)
					nDoc = drafts[n - 1];
				if (nDoc == -1) {
					io.WriteLine("Felaktigt val: {0}", args);
					return;
				}
			}

			Document doc = Db.GetDocument(sessiondata, nDoc, false, (sessiondata.user.textwidth != 0 ? sessiondata.user.textwidth : io.width) - 4);
			if (doc == null) {
				io.WriteLine("Kunde inte ladda text {0}.", nDoc);
				return;
			}
			doc.header.currentLine = doc.header.nLines;
			doc.draft = false;

			sessiondata.activitylist.Update(sessiondata, "editor", "");

			if (doc.Edit(true, true, true) != 1)
				return;
			doc.Save();
			if (doc.header.docnum <= 0)
				return;

			sessiondata.user.drafts = Util.DeleteValueFromIntArray(sessiondata.user.drafts, nDoc);
			Db.DeleteDocument(sessiondata, nDoc);
			Db.SaveUser(sessiondata);
		}

		/// <summary>
		/// True when the user administers one of the text's receivers; such a user may move or
		/// delete the text as its author may.
		/// </summary>
		private static bool isReceiverAdmin(SessionData sessiondata, Header header) {
			if (header.receivers != null) {
				foreach (Receiver recpnt in header.receivers) {
					if (Db.HasPermission(sessiondata, recpnt.id, ConferencePermissions.ALL))
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Deletes a text, by default the last read one. The author may, and so may an
		/// administrator of one of its receivers.
		/// </summary>
		public static void cmdDeleteDocument(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string args = sessiondata.parameters;

			if (args == "")
				args = sessiondata.lastdoc.ToString();

			int nDoc = Util.StringToInt(args);
			if (nDoc <= 0) {
				io.WriteLine("Felaktigt textnummer.");
				return;
			}

			Document doc = Db.GetHeader(sessiondata, nDoc);
			if (doc == null) {
				io.WriteLine("Text {0} existerar inte.", nDoc);
				return;
			}

			bool recipientIsAdmin = isReceiverAdmin(sessiondata, doc.header);

			if (doc.header.author != sessiondata.user.ezid && !recipientIsAdmin) {
				io.WriteLine("Du har inga rättigheter att radera texten.");
				return;
			}

			if (!Util.getPrompt(sessiondata, string.Format("Vill du verkligen radera text {0}? ", nDoc), "ja", "nej")) {
				io.NewLine();
				io.WriteLine("Avbryter");
				return;
			}
			io.NewLine();

			if (Db.DeleteDocument(sessiondata, nDoc) != 0) {
				io.WriteLine("Kunde inte radera texten.");
				return;
			}
			io.WriteLine("Text {0} raderad.", nDoc);

			sessiondata.docCache.Remove(nDoc);
			sessiondata.unreadlist = Util.DeleteValueFromIntArray(sessiondata.unreadlist, nDoc);

			// The user's own references to the text are dropped as well.
			User user = sessiondata.user;
			bool changed = false;
			if (Array.IndexOf(user.drafts, nDoc) >= 0) {
				user.drafts = Util.DeleteValueFromIntArray(user.drafts, nDoc);
				changed = true;
			}
			if (user.note == nDoc) {
				user.note = 0;
				changed = true;
			}
			if (user.presentation == nDoc) {
				user.presentation = 0;
				changed = true;
			}
			if (user.startupcommands == nDoc) {
				user.startupcommands = 0;
				changed = true;
			}
			if (changed)
				Db.SaveUser(sessiondata);
		}

		/// <summary>
		/// Takes "text,receiver" or just a receiver; without a comma the last read text is used.
		/// </summary>
		public static void cmdSubtractReceiver(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			string args = sessiondata.parameters;
			int nDoc;
			string name;

			if (args == "") {
				args = io.GetLine("pl", "Subtrahera mottagare: ", 64);
				if (args == "")
					return;
			}

			int pos = args.IndexOf(",");
			if (pos != -1) {
				nDoc = Util.StringToInt(args.Substring(0, pos));
				name = args.Substring(pos + 1).Trim();
			} else {
				nDoc = sessiondata.lastdoc;
				name = args;
			}

			if (nDoc <= 0) {
				io.WriteLine("Felaktigt textnummer.");
				return;
			}

			string confid = sessiondata.parser.ParseName(name, Parser.MATCH_BOTH);
			switch (confid) {
				case "nomatch":
					io.WriteLine("Okänt mötesnamn.");
					return;
				case "ambigous":
					io.WriteLine("Flertydigt mötesnamn.");
					return;
			}

			Document doc = Db.GetHeader(sessiondata, nDoc);
			if (doc == null) {
				io.WriteLine("Text {0} existerar inte.", nDoc);
				return;
			}

			// The link is removed with the type it has, receiver or copy.
			int type = -1;
			foreach (Receiver r in doc.header.receivers) {
				if (r.id == confid) {
					type = r.tagType;
					break;
				}
			}
			if (type == -1) {
				io.WriteLine("{0} är inte mottagare till text {1}.", Db.NameFromId(sessiondata, confid), nDoc);
				return;
			}

			if (Db.RemoveReceiver(sessiondata, nDoc, confid, type) == -1)
				io.WriteLine("Misslyckades med att subtrahera mottagare, är du skapare av texten?");
			else
				io.WriteLine("Subtraherade mottagare {0} från text {1}.", Db.NameFromId(sessiondata, confid), nDoc);
		}

		/// <summary>
		/// The text a footnote command (cmdFooter, cmdDeleteFooter) is about: the number in the
		/// parameters, "märket" or "senaste", by default the last read text. 0 or less when the
		/// parameters name no text.
		/// </summary>
		private static int footerTextArgument(SessionData sessiondata) {
			string str = sessiondata.parameters;

			if (str == "")
				str = sessiondata.lastdoc.ToString();

			// str is never empty here, so these prefix checks only catch words like "m" or "sen".
			// They only apply when a marked or latest text exists; otherwise the word fails
			// conversion and is rejected by the caller.
			if ("märket".StartsWith(str) && sessiondata.markeddoc > 0)
				str = sessiondata.markeddoc.ToString();

			if ("senaste".StartsWith(str) && sessiondata.senastdoc > 0)
				str = sessiondata.senastdoc.ToString();

			return Util.StringToInt(str);
		}

		/// <summary>
		/// Clears the footnote of one of the user's own texts, by default the last read one.
		/// </summary>
		public static void cmdDeleteFooter(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			int textno = footerTextArgument(sessiondata);
			if (textno <= 0) {
				io.WriteLine("Felaktigt textnummer.");
				return;
			}

			Document doc = Db.GetHeader(sessiondata, textno);
			if (doc == null) {
				io.WriteLine("Texten finns inte.");
				return;
			}

			if (doc.header.author != sessiondata.user.ezid) {
				io.WriteLine("Du kan bara radera fotnoter på dina egna texter.");
				return;
			}

			if (doc.footer == null || doc.footer.Trim() == "") {
				io.WriteLine("Texten har ingen fotnot.");
				return;
			}

			if (!Util.getPrompt(sessiondata, string.Format("Vill du verkligen radera fotnoten på text {0}? ", textno), "ja", "nej")) {
				io.NewLine();
				io.WriteLine("Avbryter");
				return;
			}
			io.NewLine();

			if (Db.SaveDocumentFooter(sessiondata, textno, "") == 0)
				io.WriteLine("Fotnoten raderad.");
			else
				io.WriteLine("Kunde inte radera fotnoten.");
		}

		/// <summary>
		/// Takes a text off the user's mark list, by default the last read one.
		/// </summary>
		public static void cmdUnmarkDocument(SessionData sessiondata) {
			string args = sessiondata.parameters;

			if (args == "")
				args = sessiondata.lastdoc.ToString();

			int nDoc = Util.StringToInt(args);
			if (nDoc <= 0) {
				sessiondata.userio.WriteLine("Felaktigt textnummer.");
				return;
			}

			if (!sessiondata.user.marks.Contains(nDoc)) {
				sessiondata.userio.WriteLine("Text {0} är inte markerad.", nDoc);
				return;
			}

			sessiondata.user.marks.Remove(nDoc);
			if (!Db.UnmarkDocument(sessiondata, nDoc)) {
				sessiondata.userio.WriteLine("Misslyckades med att avmarkera text {0}", nDoc);
			} else {
				sessiondata.userio.WriteLine("Text {0} avmarkerad.", nDoc);
			}
		}

		/// <summary>
		/// Deletes the user's texts that have no receivers left; sysop deletes everyone's.
		/// </summary>
		public static void cmdDeleteOrphants(SessionData sessiondata) {
			IUserIO io = sessiondata.userio;
			User user = sessiondata.user;

			RalsaTec.Soap.QueryData qData = Db.queryByObject(sessiondata, 0, "", 0, "", "", "", "", 0, 0, 0, 0, 0);

			// All numbers are fetched before anything is deleted, so the deletions cannot disturb
			// the paging.
			ArrayList docs = new ArrayList();
			if (qData != null && qData.hitcount > 0) {
				RalsaTec.Soap.DocumentData[] ddatas;
				while ((ddatas = Db.fetchData(sessiondata, 100)) != null && ddatas.Length > 0) {
					foreach (RalsaTec.Soap.DocumentData ddata in ddatas) {
						if (ddata.creator == user.ezid || user.ezid == "sys:sysop")
							docs.Add(ddata.id);
					}
				}
			}

			if (docs.Count == 0) {
				io.WriteLine("Hittade inga hemlösa texter.");
				return;
			}

			if (!Util.getPrompt(sessiondata, string.Format("Vill du verkligen radera {0} hemlösa texter? ", docs.Count), "ja", "nej")) {
				io.NewLine();
				io.WriteLine("Avbryter");
				return;
			}
			io.NewLine();

			int deleted = 0;
			foreach (int nDoc in docs) {
				if (Db.DeleteDocument(sessiondata, nDoc) == 0) {
					sessiondata.docCache.Remove(nDoc);
					deleted++;
				}
			}
			io.WriteLine("Raderade {0} hemlösa texter.", deleted);
		}
	}
}
