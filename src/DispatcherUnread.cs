namespace RalsaTec
{
	using System;
	using System.Collections;

	public partial class Dispatcher
	{
		/// <summary>
		/// "Endast <n>": leaves only the n newest texts of the current conference unread. Also
		/// called by the Client's load test with the number in the parameters.
		/// </summary>
		public static void cmdOnly(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters.Trim();

			if (param == "")
			{
				param = io.GetLine("pl", "Hur många texter vill du ha olästa? ", 10).Trim();
				if (io.userbreak || param == "")
					return;
			}

			int n = Util.StringToInt(param);
			if (n < 0)
			{
				io.WriteLine("Felaktigt antal.");
				return;
			}

			if (Db.Only(sessiondata, sessiondata.currentconf, n, 0, false, false) == -1)
			{
				io.WriteLine("Misslyckades.");
				return;
			}

			sessiondata.unreadlist = Db.GetUnreadList(sessiondata, sessiondata.currentconf);
			sessiondata.replystack.Clear();
			if (sessiondata.unreadlist != null)
				n = sessiondata.unreadlist.Length;
			io.WriteLine("Du har nu {0} i {1}.", Util.NiceWrite(sessiondata, n, "inga olästa texter", "oläst text", "olästa texter"),
				Db.NameFromId(sessiondata, sessiondata.currentconf));
		}

		/// <summary>
		/// "Hoppa över" (the comments on the reply stack), "hoppa träd" (the unread texts of the
		/// last read text's tree), "hoppa ärende" and "hoppa diskussion" (mark the unread texts of
		/// the subject or discussion read and filter out those still to come).
		/// </summary>
		public static void cmdSkip(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters.Trim().ToLower();
			int n = 0;

			// "" is a prefix of every word, so it is caught first.
			if (param == "" || (!"över".StartsWith(param) && !"trädet".StartsWith(param) && !"ärende".StartsWith(param) && !"diskussion".StartsWith(param)))
			{
				io.WriteLine("Syntax: Hoppa över | träd | ärende | diskussion");
				return;
			}

			if ("över".StartsWith(param))
			{
				foreach (int docnum in sessiondata.replystack)
				{
					if (Db.MarkAsRead(sessiondata, docnum))
						n++;
				}
				sessiondata.replystack.Clear();
				refreshUnreadList(sessiondata);
				io.WriteLine("Hoppar över {0}.", Util.NiceWrite(sessiondata, n, "inga kommentarer", "kommentar", "kommentarer"));
				return;
			}

			if (sessiondata.lastdoc <= 0)
			{
				io.WriteLine("Du har inte läst någon text ännu.");
				return;
			}

			if ("trädet".StartsWith(param))
			{
				int root = Db.GetDocumentTreeRoot(sessiondata, sessiondata.lastdoc);
				if (root <= 0)
				{
					io.WriteLine("Text {0} existerar inte.", sessiondata.lastdoc);
					return;
				}
				int[] unread = sessiondata.unreadlist;
				if (unread == null)
					unread = Db.GetUnreadList(sessiondata, sessiondata.currentconf);
				foreach (int docnum in Db.GetDocumentTree(sessiondata, root))
				{
					bool isUnread = sessiondata.replystack.Contains(docnum);
					if (unread != null && Array.IndexOf(unread, docnum) >= 0)
						isUnread = true;
					if (isUnread && Db.MarkAsRead(sessiondata, docnum))
						n++;
				}
				sessiondata.replystack.Clear();
				refreshUnreadList(sessiondata);
				io.WriteLine("Hoppade över {0} i trädet.", Util.NiceWrite(sessiondata, n, "inga texter", "text", "texter"));
				return;
			}

			Document doc = Db.GetHeader(sessiondata, sessiondata.lastdoc);
			if (doc == null)
			{
				io.WriteLine("Text {0} existerar inte.", sessiondata.lastdoc);
				return;
			}

			if ("ärende".StartsWith(param))
			{
				// Marked first: an unread list built with the filter would no longer hold them.
				skipUnreadMatching(sessiondata, doc.header.subject, 0);
				sessiondata.user.filtermanager.Add("ärende", doc.header.subject, sessiondata.currentconf);
				io.WriteLine("Hoppar över ärendet '{0}'.", doc.header.subject);
				return;
			}

			// The discussion is named by its first text, which is what the texts' discussionId
			// holds.
			int discussion = Db.GetDocumentTreeRoot(sessiondata, sessiondata.lastdoc);
			skipUnreadMatching(sessiondata, null, discussion);
			sessiondata.user.filtermanager.Add("diskussion", discussion.ToString(), "");
			sessiondata.replystack.Clear();
			io.WriteLine("Hoppar över diskussionen {0}.", discussion);
		}

		/// <summary>
		/// Marks read the unread texts of the current conference that have the subject, or, when
		/// subject is null, belong to the discussion; then reloads the unread list.
		/// </summary>
		static void skipUnreadMatching(SessionData sessiondata, string subject, int discussion)
		{
			int[] unread = sessiondata.unreadlist;
			if (unread == null)
				unread = Db.GetUnreadList(sessiondata, sessiondata.currentconf);
			if (unread == null)
				return;
			for (int index = 0; index < unread.Length; index += 100)
			{
				Header[] headers = Db.GetHeaderList(sessiondata, unread, index, Math.Min(100, unread.Length - index));
				foreach (Header h in headers)
				{
					if ((subject != null && h.subject == subject) || (subject == null && h.discussionId == discussion))
						Db.MarkAsRead(sessiondata, h.docnum);
				}
			}
			refreshUnreadList(sessiondata);
		}

		/// <summary>
		/// Fetches the current conference's unread list anew after texts were marked read; the
		/// counts of the other conferences follow from the backend's read notices.
		/// </summary>
		static void refreshUnreadList(SessionData sessiondata)
		{
			Db.InvalidateUnreadlistCache(sessiondata);
			sessiondata.unreadlist = Db.GetUnreadList(sessiondata, sessiondata.currentconf);
		}

		/// <summary>
		/// "Välj (texter till mig)": puts the unread comments to the user's own texts on the reply
		/// stack, oldest on top, so that "nästa kommentar" reads them.
		/// </summary>
		public static void cmdChoose(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;

			if (Db.query(sessiondata, 1, "", 0, "", sessiondata.user.ezid, "", "", 0, 0, 0, 0, -1) == null)
			{
				io.WriteLine("Kunde inte söka efter kommentarer till dina texter.");
				return;
			}

			int n = 0;
			RalsaTec.Soap.DocumentData[] ddatas;
			// The hits come newest first, so the oldest is pushed last and read first.
			while ((ddatas = Db.fetchData(sessiondata, 100)) != null && ddatas.Length > 0)
			{
				foreach (RalsaTec.Soap.DocumentData ddata in ddatas)
				{
					if (ddata.unread != 0 && ddata.creator != sessiondata.user.ezid && !sessiondata.replystack.Contains(ddata.id))
					{
						sessiondata.replystack.Push(ddata.id);
						n++;
					}
				}
			}

			if (n == 0)
				io.WriteLine("Du har inga olästa kommentarer till dina texter.");
			else
				io.WriteLine("Valde {0} till dina texter.", Util.NiceWrite(sessiondata, n, "", "oläst kommentar", "olästa kommentarer"));
		}

		/// <summary>
		/// "Oläs text": the text (default the last read one) becomes unread at the next login.
		/// </summary>
		public static void cmdUnreadText(SessionData sessiondata)
		{
			int docnum = unreadTextArgument(sessiondata);
			if (docnum <= 0)
				return;

			if (sessiondata.unreadqueue.Contains(docnum))
			{
				sessiondata.userio.WriteLine("Text {0} är redan oläsmarkerad.", docnum);
				return;
			}
			sessiondata.unreadqueue.Add(docnum);
			sessiondata.userio.WriteLine("Text {0} blir oläst vid nästa inloggning.", docnum);
		}

		/// <summary>
		/// "Oläs träd": the whole comment tree of the text (default the last read one) becomes
		/// unread at the next login.
		/// </summary>
		public static void cmdUnreadTree(SessionData sessiondata)
		{
			int docnum = unreadTextArgument(sessiondata);
			if (docnum <= 0)
				return;

			int root = Db.GetDocumentTreeRoot(sessiondata, docnum);
			if (root <= 0)
			{
				sessiondata.userio.WriteLine("Text {0} existerar inte.", docnum);
				return;
			}
			ArrayList tree = Db.GetDocumentTree(sessiondata, root);
			queueUnread(sessiondata, tree);
			sessiondata.userio.WriteLine("Trädet ({0}) blir oläst vid nästa inloggning.", Util.NiceWrite(sessiondata, tree.Count, "", "text", "texter"));
		}

		/// <summary>
		/// "Oläs delträd": the text (default the last read one) and all comments below it become
		/// unread at the next login.
		/// </summary>
		public static void cmdUnreadSubTree(SessionData sessiondata)
		{
			int docnum = unreadTextArgument(sessiondata);
			if (docnum <= 0)
				return;

			// Db.GetDocumentTree finds a whole discussion by its first text, so the comments
			// below a text inside the tree are followed here.
			ArrayList tree = new ArrayList();
			tree.Add(docnum);
			for (int i = 0; i < tree.Count && !sessiondata.userio.userbreak; i++)
			{
				Document doc = Db.GetHeader(sessiondata, (int)tree[i]);
				if (doc == null)
					continue;
				foreach (Reply r in doc.header.replies)
				{
					if (!tree.Contains(r.docnum))
						tree.Add(r.docnum);
				}
			}
			queueUnread(sessiondata, tree);
			sessiondata.userio.WriteLine("Delträdet ({0}) blir oläst vid nästa inloggning.", Util.NiceWrite(sessiondata, tree.Count, "", "text", "texter"));
		}

		/// <summary>
		/// "Oläs olästa": the texts read during this session become unread again at the next
		/// login.
		/// </summary>
		public static void cmdUnreadUnreadDocuments(SessionData sessiondata)
		{
			ArrayList docs = new ArrayList();
			foreach (HistoryRec h in sessiondata.history)
			{
				if (!docs.Contains(h.docnum))
					docs.Add(h.docnum);
			}
			if (docs.Count == 0)
			{
				sessiondata.userio.WriteLine("Du har inte läst någon text ännu.");
				return;
			}
			queueUnread(sessiondata, docs);
			sessiondata.userio.WriteLine("Texterna du läst under sessionen ({0}) blir olästa igen vid nästa inloggning.", Util.NiceWrite(sessiondata, docs.Count, "", "text", "texter"));
		}

		/// <summary>
		/// The text named in the parameters, or the last read text; 0 when it cannot be had, after
		/// telling why.
		/// </summary>
		static int unreadTextArgument(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			string param = sessiondata.parameters.Trim();
			int docnum = sessiondata.lastdoc;

			if (param != "")
			{
				DocumentType dt = DocumentType.parse(sessiondata, param);
				if (dt.getError() != "")
				{
					io.WriteLine(dt.getError());
					return 0;
				}
				docnum = dt.getDocument();
			}
			else if (docnum <= 0)
			{
				io.WriteLine("Du har inte läst någon text ännu.");
				return 0;
			}

			if (docnum <= 0)
			{
				io.WriteLine("Felaktigt textnummer.");
				return 0;
			}
			if (Db.GetHeader(sessiondata, docnum) == null)
			{
				io.WriteLine("Text {0} existerar inte.", docnum);
				return 0;
			}
			return docnum;
		}

		/// <summary>
		/// Adds the texts that are not queued yet to the queue made unread at logout.
		/// </summary>
		static void queueUnread(SessionData sessiondata, ArrayList docnums)
		{
			foreach (int docnum in docnums)
			{
				if (!sessiondata.unreadqueue.Contains(docnum))
					sessiondata.unreadqueue.Add(docnum);
			}
		}

		/// <summary>
		/// "Lista olästa": the subjects of the unread texts in the current conference, a screen
		/// at a time.
		/// </summary>
		public static void cmdListUnread(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;

			if (sessiondata.unreadlist == null)
				sessiondata.unreadlist = Db.GetUnreadList(sessiondata, sessiondata.currentconf);
			int[] unread = sessiondata.unreadlist;
			if (unread == null)
			{
				io.WriteLine("Kunde inte hämta de olästa texterna.");
				return;
			}
			if (unread.Length == 0)
			{
				io.WriteLine("Du har inga olästa texter i detta möte.");
				return;
			}

			io.WriteLine("Olästa texter i {0}:", Db.NameFromId(sessiondata, sessiondata.currentconf));
			io.NewLine();
			int chunk = io.height > 1 ? io.height : 20;
			int n = 0;
			for (int index = 0; index < unread.Length && !io.userbreak; index += chunk)
			{
				Header[] headers = Db.GetHeaderList(sessiondata, unread, index, Math.Min(chunk, unread.Length - index));
				for (int i = 0; i < headers.Length && !io.userbreak; i++)
				{
					PrintSubject(sessiondata, headers[i], n == 0);
					n++;
				}
			}
			io.NewLine();
			io.WriteLine("Listade {0}.", Util.NiceWrite(sessiondata, n, "inga olästa texter", "oläst text", "olästa texter"));
		}

		/// <summary>
		/// "Lista nyheter (<person>)": the number of unread texts in each conference the user (or
		/// the person named) is a member of, in priority order.
		/// </summary>
		public static void cmdListNews(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			int confs = 0, total = 0;
			string who = "Du";
			RalsaTec.Soap.ObjectUnreadData[] counts = null;
			string param = sessiondata.parameters.Trim();

			// "Lista nyheter <person>": the backend's counts for that user.
			if (param != "")
			{
				string ezid = sessiondata.parser.ParseName(param, Parser.MATCH_USERNAME);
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
				if (ezid != sessiondata.user.ezid)
				{
					who = Db.NameFromId(sessiondata, ezid);
					counts = Db.GetUnreadCountList(sessiondata, ezid);
					if (counts == null)
					{
						io.WriteLine("Du har inte rätt att lista nyheter för {0}.", who);
						return;
					}
				}
			}

			int count = (counts == null) ? sessiondata.user.members.Length : counts.Length;
			for (int i = 0; i < count; i++)
			{
				if (io.userbreak)
					return;
				string conf = (counts == null) ? sessiondata.user.members[i] : counts[i].ezid;
				int n = (counts == null) ? Db.GetUnreadCount(sessiondata, conf) : counts[i].count;
				if (n <= 0)
					continue;
				if (confs == 0)
				{
					io.WriteLine(" Olästa  Möte");
					io.WriteLine(" ------  ----");
				}
				io.WriteLine("{0}  {1}{2}", n.ToString().PadLeft(7), Db.NameFromId(sessiondata, conf),
					(counts == null && Util.isAwaitedConference(sessiondata, conf)) ? " (avvaktas)" : "");
				confs++;
				total += n;
			}

			if (confs == 0)
			{
				io.WriteLine("{0} har inga olästa texter.", who);
				return;
			}
			io.NewLine();
			io.WriteLine("{0} har {1} i {2}.", who, Util.NiceWrite(sessiondata, total, "inga olästa texter", "oläst text", "olästa texter"),
				confs == 1 ? "ett möte" : Util.NiceWrite(sessiondata, confs, "", "möte", "möten"));
		}

		/// <summary>
		/// "Radera filter <n>": removes filter n as numbered by "lista filter" (the user's own
		/// filters first, then those kept by the server); 0 or "alla" removes all of them.
		/// </summary>
		public static void cmdDeleteFilter(SessionData sessiondata)
		{
			IUserIO io = sessiondata.userio;
			FilterManager fm = sessiondata.user.filtermanager;
			string param = sessiondata.parameters.Trim().ToLower();

			if (param == "")
			{
				io.WriteLine("Syntax: Radera filter <filternummer | alla>");
				return;
			}

			FilterDataRec[] serverfilters = Db.GetFilterList(sessiondata);
			int n = (param == "alla") ? 0 : Util.StringToInt(param);

			if (n == 0)
			{
				if (fm.Count() + serverfilters.Length == 0)
				{
					io.WriteLine("Du har inga filter.");
					return;
				}
				if (!Util.getPrompt(sessiondata, "Vill du verkligen radera alla dina filter? ", "ja", "nej"))
				{
					io.WriteLine("Inga filter raderade.");
					return;
				}
				fm.Remove(0);
				foreach (FilterDataRec f in serverfilters)
					Db.RemoveFilter(sessiondata, f.id);
				io.WriteLine("Alla filter raderade.");
			}
			else if (n < 0 || n > fm.Count() + serverfilters.Length)
			{
				io.WriteLine("Ogiltigt filternummer.");
				return;
			}
			else if (n <= fm.Count())
			{
				fm.Remove(n);
				io.WriteLine("Filter {0} raderat.", n);
			}
			else if (Db.RemoveFilter(sessiondata, serverfilters[n - fm.Count() - 1].id) == -1)
			{
				io.WriteLine("Misslyckades med att radera filter {0}.", n);
				return;
			}
			else
			{
				io.WriteLine("Filter {0} raderat.", n);
			}

			// Texts the filter hid come back when the unread list is built again.
			Db.InvalidateUnreadlistCache(sessiondata);
			sessiondata.unreadlist = null;
		}

		/// <summary>
		/// One line for a filter kept by the server, in the manner of
		/// FilterManager.GetFilterAsString.
		/// </summary>
		static string ServerFilterAsString(SessionData sessiondata, FilterDataRec f)
		{
			string str = "Datum=" + Util.UnixTimeToDateTime(f.created).ToShortDateString() + "; Typ=" +
				(f.type == 2 ? "(inte kommentarer till) egna texter" : "alla texter");
			str += "; Möte=" + (f.object1 == null || f.object1 == "" ? "alla möten" : Db.NameFromId(sessiondata, f.object1));
			if (f.creator != null && f.creator != "")
				str += "; Författare=" + Db.NameFromId(sessiondata, f.creator);
			if (f.parentcreator != null && f.parentcreator != "")
				str += "; Kommentar till=" + Db.NameFromId(sessiondata, f.parentcreator);
			if (f.subject != null && f.subject != "")
				str += "; Ärende=" + Util.formatSubject(f.subject);
			if (f.thread != 0)
				str += "; Diskussion=" + f.thread;
			return str;
		}
	}
}
