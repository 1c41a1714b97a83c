// Stand-in for the backend server that cannot be had here (see Program.cs). This file holds its
// data, in memory only: objects (root, users, conferences), links, documents, unread marks,
// sessions, filters, short URLs and the messaging listeners, plus the rules shared by the services.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using RalsaTec.Soap;

namespace Backend
{
	/// <summary>A service call the caller got wrong; sent as a SOAP fault with this faultstring.</summary>
	public class Fault : Exception
	{
		public Fault(string message) : base(message) { }
	}

	public class Obj
	{
		public string Ezid;
		public int Type;
		public string Name;
		public string Sysname;
		public string Password;
		public short Permission;	// default permission of the object
		public string Parent;
		public string Creator;
		public long Created;
		public long Updated;
		public Dictionary<string, string> Props = new Dictionary<string, string>();
	}

	/// <summary>Object-to-object link: MEMBER (user → conference) or RIGHTS (conference → user).</summary>
	public class ObjLink
	{
		public string Parent;
		public string Child;
		public short Type;
		public int Sort;
		public short Permission;
		public long Created;
	}

	public class Doc
	{
		public int Id;
		public short Type;
		public string Subject;
		public int Thread;
		public int Parent;
		public string ParentCreator;
		public string Creator;
		public long Created;
		public long Updated;
		public ParagraphData[] Paragraphs;
		public Dictionary<string, string> Props = new Dictionary<string, string>();
		public List<DocumentObjectData> Links = new List<DocumentObjectData>();	// receivers and feedback
		public Dictionary<string, string[]> Votes = new Dictionary<string, string[]>();
	}

	public class Session
	{
		public string Key;
		public string User;
		public long Created;
		public List<Doc> Query = new List<Doc>();	// result of the last query, paged by fetchData
		public int Cursor;
	}

	public class Listener
	{
		public string Key;
		public string User;
		public long Created;
		public long Updated;
		public string Type = "";
		public string Text = "";
		public bool AllowPrivate = true;
		public bool AllowPublic = true;
		public bool AllowAnonymous = true;
		public List<MessageKeyData> Queue = new List<MessageKeyData>();	// in order of updated
		public int Sent;	// how many of Queue (from its start) a poll has returned
	}

	public class Earl
	{
		public string Owner;
		public string Key;
		public EarlData Data;
	}

	public static class Store
	{
		// Object types
		public const int ROOT = 0, USER = 1, SYSTEM = 2, CONFERENCE = 4;
		// Permission bits
		public const short STATUS = 1, READ = 2, WRITE = 4, ADMIN = 8;
		// Object link types
		public const short MEMBER = 1, RIGHTS = 2;
		// Document link types: receivers (the same numbers as Receiver.tagType) and feedback
		public const short CC = 0, RECEIVER = 1, FWD = 2, PRESENTED_TIL = 3, FAQ = 5;
		public const short FEEDBACK_POSITIVE = 10, FEEDBACK_NEGATIVE = 11;
		// Object-to-document link types
		public const short UNREAD = 20;
		// Document type of a draft
		public const short DRAFT = 3;

		public const string RootEzid = "sys:root";
		public const string SysopEzid = "sys:sysop";

		/// <summary>Every service call runs under this lock.</summary>
		public static readonly object Lock = new object();

		public static Dictionary<string, Obj> Objects = new Dictionary<string, Obj>();
		public static List<ObjLink> ObjLinks = new List<ObjLink>();
		public static Dictionary<int, Doc> Docs = new Dictionary<int, Doc>();
		/// <summary>Object → document links; the unread marks of a user are its UNREAD links.</summary>
		public static Dictionary<string, List<ObjectDocumentData>> ObjDocLinks = new Dictionary<string, List<ObjectDocumentData>>();
		public static Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
		public static List<FilterData> Filters = new List<FilterData>();
		public static Dictionary<string, Earl> Earls = new Dictionary<string, Earl>();
		public static Dictionary<string, Listener> Listeners = new Dictionary<string, Listener>();

		static int nextObject = 1000;
		static int nextDoc = 1;
		static int nextFilter = 1;
		static int nextEarl = 1;
		static long lastStamp = 0;

		/// <summary>What a fresh system has: root, sysop, the system conferences and the poll receiver.</summary>
		public static void Init(string sysopSysname, string sysopPassword)
		{
			Obj root = AddObject(RootEzid, ROOT, "Ralsatec", "root", null, 1, null, null);
			AddObject(SysopEzid, USER, "Sysop", sysopSysname, sysopPassword, 5, RootEzid, SysopEzid);
			Link(SysopEzid, SysopEzid, MEMBER, 0);
			AddObject("sys:poll", SYSTEM, "Enkäter", "poll", null, 5, RootEzid, SysopEzid);	// writable, not readable
			root.Props["userpresentation"] = AddObject(null, CONFERENCE, "Presentation av användare", null, null, 7, RootEzid, SysopEzid).Ezid;
			root.Props["confpresentation"] = AddObject(null, CONFERENCE, "Presentation av möten", null, null, 7, RootEzid, SysopEzid).Ezid;
			root.Props["usernote"] = AddObject(null, CONFERENCE, "Lappar på dörren", null, null, 7, RootEzid, SysopEzid).Ezid;
			root.Props["confnote"] = AddObject(null, CONFERENCE, "Möteslappar", null, null, 7, RootEzid, SysopEzid).Ezid;
			root.Props["confcreationratio"] = "5";
		}

		/// <summary>Milliseconds since 1970 UTC.</summary>
		public static long Now()
		{
			return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}

		/// <summary>A server-wide strictly increasing time stamp (ms), used for messages.</summary>
		public static long Stamp()
		{
			lastStamp = Math.Max(Now(), lastStamp + 1);
			return lastStamp;
		}

		public static string NewKey()
		{
			return Guid.NewGuid().ToString("N");
		}

		public static string OrEmpty(string s)
		{
			return s == null ? "" : s;
		}

		// ---------------------------------------------------------------- sessions

		public static Session GetSession(string key)
		{
			Session s;
			if (key == null || !Sessions.TryGetValue(key, out s))
				throw new Fault("INVALIDSESSION");
			return s;
		}

		public static Obj FindUser(string sysname, string password)
		{
			foreach (Obj o in Objects.Values)
				if (o.Type == USER && string.Equals(o.Sysname, sysname, StringComparison.OrdinalIgnoreCase)
					&& o.Password == password)
					return o;
			return null;
		}

		// ---------------------------------------------------------------- objects

		public static Obj AddObject(string ezid, int type, string name, string sysname, string password,
			short permission, string parent, string creator)
		{
			Obj o = new Obj();
			o.Ezid = ezid != null ? ezid : (type == USER ? "u" : "c") + (nextObject++);
			o.Type = type;
			o.Name = name;
			o.Sysname = sysname;
			o.Password = password;
			o.Permission = permission;
			o.Parent = parent;
			o.Creator = creator;
			o.Created = o.Updated = Now();
			Objects[o.Ezid] = o;
			return o;
		}

		public static Obj GetObject(string ezid)
		{
			Obj o;
			if (ezid == null || !Objects.TryGetValue(ezid, out o))
				return null;
			return o;
		}

		public static Obj MustGetObject(string ezid)
		{
			Obj o = GetObject(ezid);
			if (o == null)
				throw new Fault("NOTFOUND: " + ezid);
			return o;
		}

		public static bool IsSysop(string user)
		{
			return user == SysopEzid;
		}

		/// <summary>The permission the user has in the object: sysop, owner and creator 15, else an
		/// explicit RIGHTS link, else the object's default.</summary>
		public static short Effective(string user, Obj o)
		{
			if (o == null)
				return 0;
			if (IsSysop(user) || o.Ezid == user || (o.Type == CONFERENCE && o.Creator == user))
				return 15;
			ObjLink r = FindLink(o.Ezid, user, RIGHTS);
			if (r != null)
				return r.Permission;
			return o.Permission;
		}

		public static bool Has(string user, Obj o, short bits)
		{
			return (Effective(user, o) & bits) == bits;
		}

		public static void Require(string user, Obj o, short bits)
		{
			if (!Has(user, o, bits))
				throw new Fault("NOPERMISSION");
		}

		public static ObjectData ToObjectData(Obj o, string user)
		{
			if (o == null)
				return null;
			ObjectData d = new ObjectData();
			d.ezid = o.Ezid;
			d.type = o.Type;
			d.name = o.Name;
			d.sysname = o.Sysname;
			d.permission = o.Permission;
			d.parent = o.Parent;
			d.creator = o.Creator;
			d.created = o.Created;
			d.updated = o.Updated;
			d.permission1 = Effective(user, o);
			foreach (Doc doc in Docs.Values)
				if (IsIn(doc, o.Ezid))
					d.counter++;
			foreach (Obj c in Objects.Values)
				if (c.Parent == o.Ezid)
					d.childcount++;
			return d;
		}

		// ---------------------------------------------------------------- object links

		public static ObjLink FindLink(string parent, string child, short type)
		{
			foreach (ObjLink l in ObjLinks)
				if (l.Parent == parent && l.Child == child && l.Type == type)
					return l;
			return null;
		}

		/// <summary>Children of parent with this link type, in sort order.</summary>
		public static List<ObjLink> ChildLinks(string parent, short type)
		{
			List<ObjLink> list = new List<ObjLink>();
			foreach (ObjLink l in ObjLinks)
				if (l.Parent == parent && l.Type == type)
					list.Add(l);
			list.Sort(delegate(ObjLink a, ObjLink b) { return a.Sort.CompareTo(b.Sort); });
			return list;
		}

		/// <summary>Creates or updates a link. A new membership marks the conference's texts unread.</summary>
		public static ObjLink Link(string parent, string child, short type, short permission)
		{
			ObjLink l = FindLink(parent, child, type);
			if (l != null)
			{
				l.Permission = permission;
				return l;
			}
			l = new ObjLink();
			l.Parent = parent;
			l.Child = child;
			l.Type = type;
			l.Permission = permission;
			l.Created = Now();
			foreach (ObjLink o in ObjLinks)
				if (o.Parent == parent && o.Type == type && o.Sort >= l.Sort)
					l.Sort = o.Sort + 1;
			ObjLinks.Add(l);
			if (type == MEMBER)
				foreach (Doc d in Docs.Values)
					if (IsIn(d, child) && d.Creator != parent && d.Type != DRAFT)
						AddUnread(parent, d.Id);
			return l;
		}

		// ---------------------------------------------------------------- documents

		public static bool IsReceiverType(short type)
		{
			return type == CC || type == RECEIVER || type == FWD || type == PRESENTED_TIL || type == FAQ;
		}

		/// <summary>True when the document has a receiver link to the object.</summary>
		public static bool IsIn(Doc d, string ezid)
		{
			foreach (DocumentObjectData l in d.Links)
				if (IsReceiverType(l.type) && l.ezid == ezid)
					return true;
			return false;
		}

		public static List<string> ReceiverObjects(Doc d)
		{
			List<string> list = new List<string>();
			foreach (DocumentObjectData l in d.Links)
				if (IsReceiverType(l.type) && !list.Contains(l.ezid))
					list.Add(l.ezid);
			return list;
		}

		/// <summary>The object a text lives in: its first main receiver, else its first receiver.</summary>
		public static string HomeObject(Doc d)
		{
			if (d == null)
				return "";
			foreach (DocumentObjectData l in d.Links)
				if (l.type == RECEIVER && l.ezid.IndexOf('@') < 0)
					return l.ezid;
			foreach (DocumentObjectData l in d.Links)
				if (IsReceiverType(l.type) && l.ezid.IndexOf('@') < 0)
					return l.ezid;
			return "";
		}

		public static Doc GetDoc(int id)
		{
			Doc d;
			Docs.TryGetValue(id, out d);
			return d;
		}

		public static int NewDocId()
		{
			return nextDoc++;
		}

		/// <summary>Drafts only for their writer; texts without receivers for all; otherwise read
		/// permission in one of the receivers.</summary>
		public static bool CanRead(string user, Doc d)
		{
			if (d.Creator == user || IsSysop(user))
				return true;
			if (d.Type == DRAFT)
				return false;
			List<string> objs = ReceiverObjects(d);
			if (objs.Count == 0)
				return true;
			foreach (string ezid in objs)
				if (Has(user, GetObject(ezid), READ))
					return true;
			return false;
		}

		/// <summary>The writer, the sysop, or an administrator of one of the receivers.</summary>
		public static bool CanAdminDoc(string user, Doc d)
		{
			if (d.Creator == user || IsSysop(user))
				return true;
			foreach (string ezid in ReceiverObjects(d))
				if (Has(user, GetObject(ezid), ADMIN))
					return true;
			return false;
		}

		public static int Points(Doc d, short type)
		{
			int n = 0;
			foreach (DocumentObjectData l in d.Links)
				if (l.type == type)
					n += l.tag;
			return n;
		}

		public static DocumentData ToDocumentData(Doc d, string user, DocumentData into)
		{
			into.id = d.Id;
			into.type = d.Type;
			into.subject = d.Subject;
			into.thread = d.Thread;
			into.parent = d.Parent;
			into.parentcreator = d.ParentCreator;
			into.creator = d.Creator;
			into.created = d.Created;
			into.updated = d.Updated;
			into.@object = d.Parent > 0 ? HomeObject(GetDoc(d.Parent)) : "";
			into.unread = IsUnread(user, d.Id) ? 1 : 0;
			return into;
		}

		/// <summary>Adds the receiver links (ezid, type, tag) that the text lacks: unread marks for
		/// the members (except the writer and the one who links), then for each object reached
		/// "$31" to everybody ("$32", which only clears caches, to those whose filters hide the
		/// text there) and "$36" to the one who links.</summary>
		public static void LinkDoc(Doc d, string user, DocumentObjectData[] links)
		{
			List<string> reached = new List<string>();
			foreach (DocumentObjectData n in links)
			{
				if (d.Links.Exists(delegate(DocumentObjectData x) { return x.ezid == n.ezid && x.type == n.type; }))
					continue;
				DocumentObjectData l = new DocumentObjectData();
				l.ezid = n.ezid;
				l.object1 = user;
				l.type = n.type;
				l.tag = n.tag;
				l.created = Now();
				d.Links.Add(l);
				if (d.Type == DRAFT || GetObject(l.ezid) == null || reached.Contains(l.ezid))
					continue;
				foreach (ObjLink m in ObjLinks)
					if (m.Type == MEMBER && m.Child == l.ezid && m.Parent != d.Creator && m.Parent != user)
						AddUnread(m.Parent, d.Id);
				reached.Add(l.ezid);
			}
			foreach (string ezid in reached)
				foreach (Listener l in Listeners.Values)
					Deliver(l, "", Filtered(l.User, d, ezid) ? "$32" : "$31", ezid);
			foreach (string ezid in reached)
				NotifyUser(user, "$36", ezid);
		}

		// ---------------------------------------------------------------- object → document links, unread marks

		public static List<ObjectDocumentData> ObjDocs(string ezid)
		{
			List<ObjectDocumentData> list;
			if (!ObjDocLinks.TryGetValue(ezid, out list))
			{
				list = new List<ObjectDocumentData>();
				ObjDocLinks[ezid] = list;
			}
			return list;
		}

		public static ObjectDocumentData FindObjDoc(string ezid, int doc, short type)
		{
			foreach (ObjectDocumentData l in ObjDocs(ezid))
				if (l.id == doc && l.type == type)
					return l;
			return null;
		}

		public static void AddObjDoc(string ezid, int doc, short type, short tag)
		{
			ObjectDocumentData l = FindObjDoc(ezid, doc, type);
			if (l == null)
			{
				l = new ObjectDocumentData();
				l.id = doc;
				l.type = type;
				l.created = Now();
				ObjDocs(ezid).Add(l);
			}
			l.tag = tag;
		}

		public static bool RemoveObjDoc(string ezid, int doc, short type)
		{
			ObjectDocumentData l = FindObjDoc(ezid, doc, type);
			if (l == null)
				return false;
			ObjDocs(ezid).Remove(l);
			return true;
		}

		public static void AddUnread(string user, int doc)
		{
			AddObjDoc(user, doc, UNREAD, 0);
		}

		public static bool IsUnread(string user, int doc)
		{
			return user != null && FindObjDoc(user, doc, UNREAD) != null;
		}

		/// <summary>Removes the user's unread mark; if there was one, tells the user's sessions with
		/// "$36" for each object the text is in.</summary>
		public static void MarkRead(string user, Doc d)
		{
			if (!RemoveObjDoc(user, d.Id, UNREAD))
				return;
			foreach (string ezid in ReceiverObjects(d))
				NotifyUser(user, "$36", ezid);
		}

		/// <summary>The user's unread texts in the object that the user may still read, server-side
		/// filters applied, ascending.</summary>
		public static List<int> UnreadIn(string user, string ezid)
		{
			List<int> list = new List<int>();
			foreach (ObjectDocumentData l in ObjDocs(user))
			{
				Doc d = GetDoc(l.id);
				if (l.type == UNREAD && d != null && IsIn(d, ezid) && CanRead(user, d) && !Filtered(user, d, ezid))
					list.Add(d.Id);
			}
			list.Sort();
			return list;
		}

		// ---------------------------------------------------------------- filters and matching

		/// <summary>True when one of the user's filters hides the text in this object. Global
		/// filters spare the mailbox; type 2 lets comments to the user's own texts through.</summary>
		public static bool Filtered(string user, Doc d, string ezid)
		{
			foreach (FilterData f in Filters)
			{
				if (f.ezid != user)
					continue;
				if (OrEmpty(f.object1) != "")
				{
					if (!IsIn(d, f.object1))
						continue;
				}
				else if (ezid == user)
					continue;
				if (OrEmpty(f.creator) != "" && d.Creator != f.creator)
					continue;
				if (OrEmpty(f.parentcreator) != "" && d.ParentCreator != f.parentcreator)
					continue;
				if (OrEmpty(f.subject) != "" && !SubjectMatch(f.subject, d.Subject))
					continue;
				if (f.thread != 0 && d.Thread != f.thread)
					continue;
				if (f.type == 2 && d.ParentCreator == user)
					continue;
				return true;
			}
			return false;
		}

		/// <summary>Subject patterns: "=x" exact, "%x" SQL LIKE, "/x" regular expression, anything
		/// else exact; all ignore case. Empty matches everything.</summary>
		public static bool SubjectMatch(string pattern, string subject)
		{
			if (OrEmpty(pattern) == "")
				return true;
			subject = OrEmpty(subject);
			string p = pattern.Substring(1);
			switch (pattern[0])
			{
				case '=':
					return string.Equals(p, subject, StringComparison.OrdinalIgnoreCase);
				case '%':
					return Like(p, subject);
				case '/':
					try
					{
						return Regex.IsMatch(subject, p, RegexOptions.IgnoreCase);
					}
					catch (ArgumentException)
					{
						throw new Fault("BADREGEX");
					}
			}
			return string.Equals(pattern, subject, StringComparison.OrdinalIgnoreCase);
		}

		public static bool Like(string pattern, string s)
		{
			StringBuilder re = new StringBuilder("^");
			foreach (char c in pattern)
				re.Append(c == '%' ? ".*" : c == '_' ? "." : Regex.Escape(c.ToString()));
			re.Append("$");
			return Regex.IsMatch(OrEmpty(s), re.ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
		}

		public static string Body(Doc d)
		{
			StringBuilder sb = new StringBuilder();
			if (d.Paragraphs != null)
				foreach (ParagraphData p in d.Paragraphs)
					if (p != null && p.type != 2 && p.type != 3 && p.type != 5)
						sb.Append(p.content).Append('\n');
			return sb.ToString();
		}

		// ---------------------------------------------------------------- messaging

		/// <summary>Queues a message for one listener unless its filter refuses the type.</summary>
		public static bool Deliver(Listener l, string from, string type, string text)
		{
			bool self = from == l.User;
			if (!self && ((type == "#" && !l.AllowPrivate) || (type.StartsWith("*") && !l.AllowPublic)
				|| (type == "@" && !l.AllowAnonymous)))
				return false;
			MessageKeyData m = new MessageKeyData();
			m.key = l.Key;
			m.ezid = from;
			m.type = type;
			m.text = text;
			m.created = Now();
			m.updated = Stamp();
			l.Queue.Add(m);
			return true;
		}

		/// <summary>A "$" notice to every listener (except the key given).</summary>
		public static void Notify(string exceptKey, string type, string ezid)
		{
			foreach (Listener l in Listeners.Values)
				if (l.Key != exceptKey)
					Deliver(l, "", type, ezid);
		}

		/// <summary>A "$" notice to the sessions of one user.</summary>
		public static void NotifyUser(string user, string type, string ezid)
		{
			foreach (Listener l in Listeners.Values)
				if (l.User == user)
					Deliver(l, "", type, ezid);
		}

		/// <summary>The notice that tells the clients an object changed.</summary>
		public static void Changed(Obj o)
		{
			Notify(null, o.Type == USER ? "$41" : "$23", o.Ezid);
		}

		// ---------------------------------------------------------------- filters, short URLs

		public static int NewFilterId()
		{
			return nextFilter++;
		}

		/// <summary>A short key for a short URL: a counter in base 36.</summary>
		public static string NewEarlKey()
		{
			const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";
			string s = "";
			for (int n = nextEarl++; n > 0; n /= 36)
				s = digits[n % 36] + s;
			return s;
		}
	}
}
