// Stand-in for the backend server that cannot be had here (see Program.cs). This file answers
// DocumentProxy (/soap/dbe/document): texts with paragraphs, receiver links, comments,
// properties, feedback and votes; reading, queries and deletion.
using System;
using System.Collections.Generic;
using RalsaTec.Soap;

namespace Backend
{
	public class DocumentService
	{
		// ---------------------------------------------------------------- reading

		/// <summary>The text without marking it read; null if there is none.</summary>
		public DocumentBundle get(string session, int document)
		{
			Session s = Store.GetSession(session);
			return Bundle(s.User, Readable(s.User, document), true);
		}

		/// <summary>As get, without the paragraphs.</summary>
		public DocumentBundle getHeader(string session, int document)
		{
			Session s = Store.GetSession(session);
			return Bundle(s.User, Readable(s.User, document), false);
		}

		/// <summary>The text, marked read for the session's user.</summary>
		public DocumentBundle getAsRead(string session, int document)
		{
			Session s = Store.GetSession(session);
			Doc d = Readable(s.User, document);
			if (d != null)
				Store.MarkRead(s.User, d);
			return Bundle(s.User, d, true);
		}

		/// <summary>Marks document1 read too (when it is a text) and returns document as read.</summary>
		public DocumentBundle getAndRead(string session, int document, int document1)
		{
			Session s = Store.GetSession(session);
			Doc other = Store.GetDoc(document1);
			if (other != null && Store.CanRead(s.User, other))
				Store.MarkRead(s.User, other);
			return getAsRead(session, document);
		}

		/// <summary>The texts of a comma-separated list, in that order; unknown and unreadable ones left out.</summary>
		public DocumentData[] getList(string session, string documents)
		{
			Session s = Store.GetSession(session);
			List<DocumentData> list = new List<DocumentData>();
			foreach (int id in ObjectService.Ids(documents))
			{
				Doc d = Store.GetDoc(id);
				if (d != null && Store.CanRead(s.User, d))
					list.Add(Store.ToDocumentData(d, s.User, new DocumentData()));
			}
			return list.ToArray();
		}

		/// <summary>null if there is no such text; a fault if the user may not read it.</summary>
		static Doc Readable(string user, int id)
		{
			Doc d = Store.GetDoc(id);
			if (d != null && !Store.CanRead(user, d))
				throw new Fault("NOPERMISSION");
			return d;
		}

		/// <summary>links: receivers and feedback; children: the comments, each with the object it
		/// is in; @object: the object of the commented text.</summary>
		static DocumentBundle Bundle(string user, Doc d, bool withParagraphs)
		{
			if (d == null)
				return null;
			DocumentBundle b = (DocumentBundle)Store.ToDocumentData(d, user, new DocumentBundle());
			List<PropertyData> props = new List<PropertyData>();
			foreach (KeyValuePair<string, string> p in d.Props)
			{
				PropertyData x = new PropertyData();
				x.sysname = p.Key;
				x.value = p.Value;
				props.Add(x);
			}
			b.properties = props.ToArray();
			b.links = Links(d, -1);
			List<DocumentData> children = new List<DocumentData>();
			foreach (Doc c in Store.Docs.Values)
				if (c.Parent == d.Id && Store.CanRead(user, c))
				{
					DocumentData x = Store.ToDocumentData(c, user, new DocumentData());
					x.@object = Store.HomeObject(c);
					children.Add(x);
				}
			children.Sort(delegate(DocumentData x, DocumentData y) { return x.id.CompareTo(y.id); });
			b.children = children.ToArray();
			if (withParagraphs)
				b.paragraphs = d.Paragraphs;
			b.feedback = new DocumentFeedbackData();
			b.feedback.positive = Store.Points(d, Store.FEEDBACK_POSITIVE);
			b.feedback.negative = Store.Points(d, Store.FEEDBACK_NEGATIVE);
			return b;
		}

		/// <summary>Copies of the links of one type (-1: all); unread = 1 while a receiving
		/// mailbox's owner has not read the text.</summary>
		static DocumentObjectData[] Links(Doc d, short type)
		{
			List<DocumentObjectData> links = new List<DocumentObjectData>();
			foreach (DocumentObjectData l in d.Links)
				if (type == -1 || l.type == type)
				{
					DocumentObjectData x = new DocumentObjectData();
					x.ezid = l.ezid;
					x.object1 = l.object1;
					x.type = l.type;
					x.tag = l.tag;
					x.sort = l.sort;
					x.due = l.due;
					x.created = l.created;
					Obj o = Store.GetObject(l.ezid);
					x.unread = o != null && o.Type == Store.USER && Store.IsUnread(o.Ezid, d.Id) ? 1 : 0;
					links.Add(x);
				}
			return links.ToArray();
		}

		// ---------------------------------------------------------------- writing

		/// <summary>A new text. parent 0 starts a thread. Receivers need write permission (a FAQ
		/// link administrator rights); addresses with '@' are kept as they are. Type 3 is a draft.</summary>
		public int create1(string session, short type, string subject, int parent, string inReplyTo,
			ParagraphData[] paragraphs, DocumentObjectData[] links, YPropertyData[] properties)
		{
			Session s = Store.GetSession(session);
			Doc p = null;
			if (parent > 0)
			{
				p = Store.GetDoc(parent);
				if (p == null || !Store.CanRead(s.User, p))
					throw new Fault("NOTFOUND: " + parent);
			}
			if (links == null)
				links = new DocumentObjectData[0];
			foreach (DocumentObjectData l in links)
				CheckReceiver(s.User, l.ezid, l.type);

			Doc d = new Doc();
			d.Id = Store.NewDocId();
			d.Type = type;
			d.Subject = Store.OrEmpty(subject);
			d.Parent = parent > 0 ? parent : 0;
			d.Thread = p != null ? p.Thread : d.Id;
			d.ParentCreator = p != null ? p.Creator : "";
			d.Creator = s.User;
			d.Created = d.Updated = Store.Now();
			d.Paragraphs = paragraphs != null ? paragraphs : new ParagraphData[0];
			foreach (ParagraphData x in d.Paragraphs)
				if (x != null)
					x.created = d.Created;
			if (properties != null)
				foreach (YPropertyData x in properties)
					if (x != null && Store.OrEmpty(x.sysname) != "")
						d.Props[x.sysname] = Store.OrEmpty(x.value);
			Store.Docs[d.Id] = d;

			Store.LinkDoc(d, s.User, links);
			return d.Id;
		}

		/// <summary>Write permission in a receiver, administrator rights for a FAQ link.</summary>
		static void CheckReceiver(string user, string ezid, short type)
		{
			if (Store.OrEmpty(ezid).IndexOf('@') >= 0)
				return;
			Obj o = Store.GetObject(ezid);
			if (o == null)
				throw new Fault("NOTFOUND: " + ezid);
			Store.Require(user, o, type == Store.FAQ ? Store.ADMIN : Store.WRITE);
		}

		/// <summary>The writer's property (e.g. the footer); an empty value removes it.</summary>
		public void setProperty(string session, int document, string property, string value)
		{
			Session s = Store.GetSession(session);
			Doc d = Existing(document);
			if (d.Creator != s.User && !Store.IsSysop(s.User))
				throw new Fault("NOPERMISSION");
			if (Store.OrEmpty(value) == "")
				d.Props.Remove(property);
			else
				d.Props[property] = value;
			d.Updated = Store.Now();
		}

		static Doc Existing(int id)
		{
			Doc d = Store.GetDoc(id);
			if (d == null)
				throw new Fault("NOTFOUND: " + id);
			return d;
		}

		/// <summary>Receiver links (the writer or an administrator of a receiver, or anybody for a
		/// text without receivers, as after the first half of a move; with write permission in the
		/// new one) or feedback links (the session's own user, tag = points; a
		/// new feedback replaces the user's earlier one). Returns the number of new links.</summary>
		public int link(string session, int document, string[] objects, short type, short tag, short depth)
		{
			Session s = Store.GetSession(session);
			Doc d = Existing(document);
			if (!Store.CanRead(s.User, d))
				throw new Fault("NOPERMISSION");
			if (objects == null)
				objects = new string[0];
			if (type == Store.FEEDBACK_POSITIVE || type == Store.FEEDBACK_NEGATIVE)
			{
				foreach (string ezid in objects)
				{
					if (ezid != s.User)
						throw new Fault("NOPERMISSION");
					d.Links.RemoveAll(delegate(DocumentObjectData l)
					{
						return l.ezid == ezid && (l.type == Store.FEEDBACK_POSITIVE || l.type == Store.FEEDBACK_NEGATIVE);
					});
					DocumentObjectData f = new DocumentObjectData();
					f.ezid = ezid;
					f.object1 = s.User;
					f.type = type;
					f.tag = tag;
					f.created = Store.Now();
					d.Links.Add(f);
				}
				return objects.Length;
			}
			if (!Store.IsReceiverType(type))
				throw new Fault("BADTYPE");
			if (!Store.CanAdminDoc(s.User, d) && Store.ReceiverObjects(d).Count > 0)
				throw new Fault("NOPERMISSION");
			int before = d.Links.Count;
			DocumentObjectData[] links = new DocumentObjectData[objects.Length];
			for (int i = 0; i < objects.Length; i++)
			{
				CheckReceiver(s.User, objects[i], type);
				links[i] = new DocumentObjectData();
				links[i].ezid = objects[i];
				links[i].type = type;
				links[i].tag = tag;
			}
			Store.LinkDoc(d, s.User, links);
			d.Updated = Store.Now();
			return d.Links.Count - before;
		}

		/// <summary>Removes links of this type (the writer, an administrator of a receiver, or
		/// the user's own feedback). Returns the number removed.</summary>
		public int unlink(string session, int document, string[] objects, short type, short depth)
		{
			Session s = Store.GetSession(session);
			Doc d = Existing(document);
			if (objects == null)
				objects = new string[0];
			bool feedback = type == Store.FEEDBACK_POSITIVE || type == Store.FEEDBACK_NEGATIVE;
			if (feedback ? Array.Exists(objects, delegate(string x) { return x != s.User; }) : !Store.CanAdminDoc(s.User, d))
				throw new Fault("NOPERMISSION");
			List<string> gone = new List<string>(objects);
			int n = d.Links.RemoveAll(delegate(DocumentObjectData l) { return l.type == type && gone.Contains(l.ezid); });
			d.Updated = Store.Now();
			return n;
		}

		/// <summary>The links of one type (-1: all).</summary>
		public DocumentObjectData[] getLinkList(string session, int document, short type)
		{
			Session s = Store.GetSession(session);
			Doc d = Readable(s.User, document);
			if (d == null)
				throw new Fault("NOTFOUND: " + document);
			return Links(d, type);
		}

		/// <summary>The writer, the sysop or an administrator of a receiver deletes a text. Its
		/// comments stay, as comments to a deleted text; readers who had it unread get "$36".</summary>
		public void drop(string session, int document)
		{
			Session s = Store.GetSession(session);
			Doc d = Existing(document);
			if (!Store.CanAdminDoc(s.User, d))
				throw new Fault("NOPERMISSION");
			foreach (KeyValuePair<string, List<ObjectDocumentData>> e in Store.ObjDocLinks)
			{
				if (Store.IsUnread(e.Key, d.Id))
					foreach (string ezid in Store.ReceiverObjects(d))
						Store.NotifyUser(e.Key, "$36", ezid);
				e.Value.RemoveAll(delegate(ObjectDocumentData l) { return l.id == d.Id; });
			}
			foreach (Doc c in Store.Docs.Values)
				if (c.Parent == d.Id)
					c.Parent = 0;
			Store.Docs.Remove(d.Id);
		}

		// ---------------------------------------------------------------- queries

		/// <summary>Texts the user may read. type 0 and 1: all but drafts, else that type. obj null:
		/// anywhere, "": texts without receivers, else texts linked to obj (linktype -1: any receiver
		/// link). thread 0: any, -1: only thread starters. Subject patterns as in Store.SubjectMatch;
		/// content is a substring, or a LIKE pattern when it holds '%'. Times 0 = open. order &gt;= 0
		/// ascending by number, &lt; 0 descending.</summary>
		static List<Doc> Search(string user, string obj, short linktype, short type, string subject, int thread,
			string creator, string parentcreator, string content, long created0, long created1, long updated0, long updated1, short order)
		{
			List<Doc> list = new List<Doc>();
			foreach (Doc d in Store.Docs.Values)
			{
				if (!(type == 0 || type == 1 ? d.Type != Store.DRAFT : d.Type == type) || !Store.CanRead(user, d))
					continue;
				if (obj == "" && Store.ReceiverObjects(d).Count > 0)
					continue;
				if (Store.OrEmpty(obj) != "" && !d.Links.Exists(delegate(DocumentObjectData l)
					{
						return l.ezid == obj && (linktype == -1 ? Store.IsReceiverType(l.type) : l.type == linktype);
					}))
					continue;
				if (!Store.SubjectMatch(subject, d.Subject))
					continue;
				if ((thread == -1 && d.Parent != 0) || (thread > 0 && d.Thread != thread))
					continue;
				if ((Store.OrEmpty(creator) != "" && d.Creator != creator) || (Store.OrEmpty(parentcreator) != "" && d.ParentCreator != parentcreator))
					continue;
				if (Store.OrEmpty(content) != "" && !(content.IndexOf('%') >= 0 ? Store.Like(content, Store.Body(d))
					: Store.Body(d).IndexOf(content, StringComparison.OrdinalIgnoreCase) >= 0))
					continue;
				if ((created0 != 0 && d.Created < created0) || (created1 != 0 && d.Created > created1) || (updated0 != 0 && d.Updated < updated0) || (updated1 != 0 && d.Updated > updated1))
					continue;
				list.Add(d);
			}
			list.Sort(delegate(Doc a, Doc b) { return order >= 0 ? a.Id.CompareTo(b.Id) : b.Id.CompareTo(a.Id); });
			return list;
		}

		/// <summary>Runs the query; fetchData pages through the result.</summary>
		public QueryData query(string session, short type, string subject, int thread, string creator, string parentcreator,
			string content, long created0, long created1, long updated0, long updated1, short order)
		{
			Session s = Store.GetSession(session);
			return Remember(s, subject, Search(s.User, null, -1, type, subject, thread, creator, parentcreator, content,
				created0, created1, updated0, updated1, order));
		}

		/// <summary>As query, within one object ("" = texts without receivers); due times are ignored.</summary>
		public QueryData queryByObject(string session, string @object, short linktype, short type, string subject, int thread,
			string creator, string parentcreator, string content, long due0, long due1, long created0, long created1, short order)
		{
			Session s = Store.GetSession(session);
			return Remember(s, subject, Search(s.User, Store.OrEmpty(@object), linktype, type, subject, thread, creator, parentcreator,
				content, created0, created1, 0, 0, order));
		}

		static QueryData Remember(Session s, string subject, List<Doc> result)
		{
			s.Query = result;
			s.Cursor = 0;
			QueryData q = new QueryData();
			q.querystring = Store.OrEmpty(subject);
			q.hitcount = result.Count;
			return q;
		}

		/// <summary>The next texts of the session's last query (limit 0: all); empty at the end.</summary>
		public DocumentData[] fetchData(string session, int limit)
		{
			Session s = Store.GetSession(session);
			List<DocumentData> list = new List<DocumentData>();
			while (s.Cursor < s.Query.Count && (limit <= 0 || list.Count < limit))
			{
				Doc d = s.Query[s.Cursor++];
				if (Store.Docs.ContainsKey(d.Id))
					list.Add(Store.ToDocumentData(d, s.User, new DocumentData()));
			}
			return list.ToArray();
		}

		/// <summary>As query, as a comma-separated list of numbers (limit 0: all).</summary>
		public string find(string session, short type, string subject, int thread, string creator, string parentcreator,
			string content, long created0, long created1, long updated0, long updated1, short order, int limit, int offset)
		{
			Session s = Store.GetSession(session);
			return Page(Search(s.User, null, -1, type, subject, thread, creator, parentcreator, content,
				created0, created1, updated0, updated1, order), limit, offset);
		}

		public string findByObject(string session, string @object, short linktype, short type, string subject, int thread,
			string creator, string parentcreator, string content, long created0, long created1, short order, int limit, int offset)
		{
			Session s = Store.GetSession(session);
			return Page(Search(s.User, Store.OrEmpty(@object), linktype, type, subject, thread, creator, parentcreator, content,
				created0, created1, 0, 0, order), limit, offset);
		}

		static string Page(List<Doc> docs, int limit, int offset)
		{
			List<int> ids = new List<int>();
			for (int i = Math.Max(offset, 0); i < docs.Count && (limit <= 0 || ids.Count < limit); i++)
				ids.Add(docs[i].Id);
			return ObjectService.Csv(ids);
		}

		// ---------------------------------------------------------------- feedback and votes

		/// <summary>One row per readable text with feedback of the type (0 positive, 1 negative)
		/// given between created0 and created1 (0 = open), newest text first: id, writer, summed
		/// points, number of feedbacks and of distinct givers. limit 0 = all.</summary>
		public FeedbackData[] getFeedbackList(string session, short feedbacktype, long created0, long created1, int limit)
		{
			Session s = Store.GetSession(session);
			short wanted = feedbacktype == 0 ? Store.FEEDBACK_POSITIVE : Store.FEEDBACK_NEGATIVE;
			List<FeedbackData> list = new List<FeedbackData>();
			foreach (Doc d in Store.Docs.Values)
			{
				if (!Store.CanRead(s.User, d))
					continue;
				bool inRange = false;
				List<string> givers = new List<string>();
				FeedbackData f = new FeedbackData();
				foreach (DocumentObjectData l in d.Links)
					if (l.type == Store.FEEDBACK_POSITIVE || l.type == Store.FEEDBACK_NEGATIVE)
					{
						if (l.type == wanted && (created0 == 0 || l.created >= created0) && (created1 == 0 || l.created <= created1))
							inRange = true;
						f.count++;
						if (!givers.Contains(l.ezid))
							givers.Add(l.ezid);
					}
				if (!inRange)
					continue;
				f.id = d.Id;
				f.ezid = d.Creator;
				f.positive = Store.Points(d, Store.FEEDBACK_POSITIVE);
				f.negative = Store.Points(d, Store.FEEDBACK_NEGATIVE);
				f.distinct = givers.Count;
				list.Add(f);
			}
			list.Sort(delegate(FeedbackData a, FeedbackData b) { return b.id.CompareTo(a.id); });
			if (limit > 0 && list.Count > limit)
				list.RemoveRange(limit, list.Count - limit);
			return list.ToArray();
		}

		/// <summary>The user's answers to a poll; a new vote replaces the old one.</summary>
		public void addVoteList(string session, int document, string[] votes)
		{
			Session s = Store.GetSession(session);
			Doc d = Readable(s.User, document);
			if (d == null)
				throw new Fault("NOTFOUND: " + document);
			d.Votes[s.User] = votes != null ? votes : new string[0];
		}

		public bool hasVoted(string session, int document)
		{
			Session s = Store.GetSession(session);
			Doc d = Existing(document);
			return d.Votes.ContainsKey(s.User);
		}

		/// <summary>All answers, one list per voter.</summary>
		public StringArray[] getVoteLists(string session, int document)
		{
			Session s = Store.GetSession(session);
			Doc d = Readable(s.User, document);
			if (d == null)
				throw new Fault("NOTFOUND: " + document);
			List<StringArray> list = new List<StringArray>();
			foreach (string[] v in d.Votes.Values)
			{
				StringArray a = new StringArray();
				a.strings = v;
				list.Add(a);
			}
			return list.ToArray();
		}
	}
}
