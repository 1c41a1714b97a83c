// Stand-in for the backend server that cannot be had here (see Program.cs). This file answers
// ObjectProxy (/soap/dbe/object): users, conferences and the root, their properties, member and
// rights links, unread marks and server-side filters.
using System;
using System.Collections.Generic;
using RalsaTec.Soap;

namespace Backend
{
	public class ObjectService
	{
		// ---------------------------------------------------------------- reading objects

		/// <summary>The object, or null if there is none.</summary>
		public ObjectData get(string session, string @object)
		{
			Session s = Store.GetSession(session);
			return Store.ToObjectData(Store.GetObject(@object), s.User);
		}

		public ObjectData[] getList(string session, string[] objects)
		{
			Session s = Store.GetSession(session);
			List<ObjectData> list = new List<ObjectData>();
			if (objects != null)
				foreach (string ezid in objects)
					if (Store.GetObject(ezid) != null)
						list.Add(Store.ToObjectData(Store.GetObject(ezid), s.User));
			return list.ToArray();
		}

		public ObjectData getRoot(string session)
		{
			Session s = Store.GetSession(session);
			return Store.ToObjectData(Store.GetObject(Store.RootEzid), s.User);
		}

		public ObjectData[] getByType(string session, short type)
		{
			Session s = Store.GetSession(session);
			List<ObjectData> list = new List<ObjectData>();
			foreach (Obj o in ByType(type))
				list.Add(Store.ToObjectData(o, s.User));
			return list.ToArray();
		}

		public SimpleObjectData[] getSimpleByType(string session, short type)
		{
			Session s = Store.GetSession(session);
			List<SimpleObjectData> list = new List<SimpleObjectData>();
			foreach (Obj o in ByType(type))
			{
				SimpleObjectData d = new SimpleObjectData();
				d.ezid = o.Ezid;
				d.type = o.Type;
				d.name = o.Name;
				d.permission1 = Store.Effective(s.User, o);
				list.Add(d);
			}
			return list.ToArray();
		}

		/// <summary>Objects of a type (0: all) in order of creation.</summary>
		static List<Obj> ByType(short type)
		{
			List<Obj> list = new List<Obj>();
			foreach (Obj o in Store.Objects.Values)
				if (type == 0 || o.Type == type)
					list.Add(o);
			list.Sort(delegate(Obj a, Obj b) { return a.Created != b.Created ? a.Created.CompareTo(b.Created) : string.CompareOrdinal(a.Ezid, b.Ezid); });
			return list;
		}

		/// <summary>Ezids by type (0: any), name and sysname (ignoring case), parent, creator and
		/// creation/update times; empty or 0 arguments match anything.</summary>
		public string[] find(string session, short type, string name, string sysname, string parent, string creator,
			long created0, long created1, long updated0, long updated1)
		{
			Store.GetSession(session);
			List<string> list = new List<string>();
			foreach (Obj o in ByType(type))
				if ((Store.OrEmpty(name) == "" || string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase))
					&& (Store.OrEmpty(sysname) == "" || string.Equals(o.Sysname, sysname, StringComparison.OrdinalIgnoreCase))
					&& (Store.OrEmpty(parent) == "" || o.Parent == parent)
					&& (Store.OrEmpty(creator) == "" || o.Creator == creator)
					&& (created0 == 0 || o.Created >= created0) && (created1 == 0 || o.Created <= created1)
					&& (updated0 == 0 || o.Updated >= updated0) && (updated1 == 0 || o.Updated <= updated1))
					list.Add(o.Ezid);
			return list.ToArray();
		}

		/// <summary>The ezid of the user with this sysname and password, or null.</summary>
		public string query(string sysname, string password)
		{
			Obj o = Store.FindUser(sysname, password);
			return o == null ? null : o.Ezid;
		}

		// ---------------------------------------------------------------- properties

		public XPropertyData[] getPropertyList(string session, string @object)
		{
			Store.GetSession(session);
			List<XPropertyData> list = new List<XPropertyData>();
			foreach (KeyValuePair<string, string> p in Store.MustGetObject(@object).Props)
			{
				XPropertyData x = new XPropertyData();
				x.sysname = p.Key;
				x.value = p.Value;
				list.Add(x);
			}
			return list.ToArray();
		}

		public void setPropertyList(string session, string @object, XPropertyData[] properties)
		{
			Obj o = Editable(session, @object);
			if (properties != null)
				foreach (XPropertyData p in properties)
					if (p != null && Store.OrEmpty(p.sysname) != "")
						o.Props[p.sysname] = Store.OrEmpty(p.value);
			Store.Changed(o);
		}

		public void setProperty(string session, string @object, string property, string value)
		{
			Obj o = Editable(session, @object);
			o.Props[property] = Store.OrEmpty(value);
			Store.Changed(o);
		}

		/// <summary>The value, or null if the object has no such property.</summary>
		public string getProperty(string session, string @object, string property)
		{
			Store.GetSession(session);
			string value;
			Store.MustGetObject(@object).Props.TryGetValue(property, out value);
			return value;
		}

		/// <summary>For each object of the type (0: all) that has the property: its value.</summary>
		public PropertyObjectData[] getPropertyObjectList(string session, short type, string sysname)
		{
			Store.GetSession(session);
			List<PropertyObjectData> list = new List<PropertyObjectData>();
			foreach (Obj o in ByType(type))
				if (o.Props.ContainsKey(sysname))
				{
					PropertyObjectData p = new PropertyObjectData();
					p.ezid = o.Ezid;
					p.value = o.Props[sysname];
					list.Add(p);
				}
			return list.ToArray();
		}

		/// <summary>The object, if the session's user is the user object itself or administers it.</summary>
		static Obj Editable(string session, string ezid)
		{
			Session s = Store.GetSession(session);
			Obj o = Store.MustGetObject(ezid);
			Store.Require(s.User, o, Store.ADMIN);
			return o;
		}

		// ---------------------------------------------------------------- creating and changing objects

		/// <summary>A user (sysop only; the user becomes member #0 of its own mailbox) or a
		/// conference (anybody). Names and sysnames must be free.</summary>
		public string create(string session, short type, string name, string sysname, string password, short permission, string parent)
		{
			Session s = Store.GetSession(session);
			if (type != Store.USER && type != Store.CONFERENCE)
				throw new Fault("BADTYPE");
			if (type == Store.USER)
				Store.Require(s.User, Store.GetObject(Store.RootEzid), Store.ADMIN);
			if (Store.OrEmpty(parent) == "")
				parent = Store.RootEzid;
			Store.MustGetObject(parent);
			CheckName(null, name);
			if (type == Store.USER && (Store.OrEmpty(sysname) == "" || find(session, Store.USER, null, sysname, null, null, 0, 0, 0, 0).Length > 0))
				throw new Fault("EXISTS");
			Obj o = Store.AddObject(null, type, name, sysname, password, permission, parent, s.User);
			if (type == Store.USER)
			{
				Store.Link(o.Ezid, o.Ezid, Store.MEMBER, 0);
				Store.Notify(null, "$41", o.Ezid);
			}
			else
				Store.Notify(null, "$21", o.Ezid);
			return o.Ezid;
		}

		/// <summary>Names of users and conferences are unique, ignoring case.</summary>
		static void CheckName(Obj self, string name)
		{
			if (Store.OrEmpty(name).Trim() == "")
				throw new Fault("BADNAME");
			foreach (Obj o in Store.Objects.Values)
				if (o != self && (o.Type == Store.USER || o.Type == Store.CONFERENCE)
					&& string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase))
					throw new Fault("EXISTS");
		}

		/// <summary>Drops a conference without sub-conferences (administrator) or a user (sysop),
		/// with its links, marks and filters.</summary>
		public void drop(string session, string @object)
		{
			Session s = Store.GetSession(session);
			Obj o = Store.MustGetObject(@object);
			if (o.Type == Store.USER ? !Store.IsSysop(s.User) || o.Ezid == s.User : o.Type != Store.CONFERENCE)
				throw new Fault("NOPERMISSION");
			Store.Require(s.User, o, Store.ADMIN);
			foreach (Obj c in Store.Objects.Values)
				if (c.Parent == o.Ezid)
					throw new Fault("HASCHILDREN");

			Store.Objects.Remove(o.Ezid);
			Store.ObjLinks.RemoveAll(delegate(ObjLink l) { return l.Parent == o.Ezid || l.Child == o.Ezid; });
			Store.ObjDocLinks.Remove(o.Ezid);
			Store.Filters.RemoveAll(delegate(FilterData f) { return f.ezid == o.Ezid || f.object1 == o.Ezid; });
			foreach (Doc d in Store.Docs.Values)
				d.Links.RemoveAll(delegate(DocumentObjectData l) { return l.ezid == o.Ezid; });
			if (o.Type == Store.USER)
			{
				foreach (Session x in new List<Session>(Store.Sessions.Values))
					if (x.User == o.Ezid)
						new SessionService().drop(x.Key);
				Store.Notify(null, "$41", o.Ezid);
			}
			else
				Store.Notify(null, "$22", o.Ezid);
		}

		public void setName(string session, string @object, string name)
		{
			Obj o = Editable(session, @object);
			CheckName(o, name);
			o.Name = name;
			o.Updated = Store.Now();
			Store.Changed(o);
		}

		public void setParent(string session, string @object, string parent)
		{
			Obj o = Editable(session, @object);
			if (Store.OrEmpty(parent) == "")
				parent = Store.RootEzid;
			for (Obj p = Store.MustGetObject(parent); p != null; p = Store.GetObject(p.Parent))
				if (p == o)
					throw new Fault("BADPARENT");
			o.Parent = parent;
			o.Updated = Store.Now();
			Store.Changed(o);
		}

		/// <summary>Own password (the old one must match), or anybody's for the sysop.</summary>
		public void setPassword(string session, string @object, string password, string old)
		{
			Session s = Store.GetSession(session);
			Obj o = Store.MustGetObject(@object);
			if (o.Type != Store.USER || (!Store.IsSysop(s.User) && (o.Ezid != s.User || o.Password != old)))
				throw new Fault(o.Ezid == s.User ? "BADPASSWORD" : "NOPERMISSION");
			if (Store.OrEmpty(password) == "")
				throw new Fault("BADPASSWORD");
			o.Password = password;
		}

		/// <summary>The default permission. "$21" (not "$23"), because that notice also clears the
		/// clients' permission caches.</summary>
		public void setPermission(string session, string @object, short permission)
		{
			Obj o = Editable(session, @object);
			o.Permission = permission;
			o.Updated = Store.Now();
			Store.Notify(null, "$21", o.Ezid);
		}

		// ---------------------------------------------------------------- object links

		/// <summary>MEMBER (user → conference; the user itself, needs status and read permission
		/// unless it is the own mailbox; appended last, marks the texts unread) or RIGHTS
		/// (conference → user; the conference's administrator).</summary>
		public void link(string session, string parent, string child, short type, short permission)
		{
			Session s = Store.GetSession(session);
			CheckLink(s.User, parent, child, type);
			Store.Link(parent, child, type, permission);
			if (type == Store.RIGHTS)
				Store.Notify(null, "$21", parent);
		}

		public void unlink(string session, string parent, string child, short type)
		{
			Session s = Store.GetSession(session);
			CheckLink(s.User, parent, child, type);
			ObjLink l = Store.FindLink(parent, child, type);
			if (l == null)
				throw new Fault("NOTFOUND");
			Store.ObjLinks.Remove(l);
			if (type == Store.RIGHTS)
				Store.Notify(null, "$21", parent);
		}

		static void CheckLink(string user, string parent, string child, short type)
		{
			Obj p = Store.MustGetObject(parent);
			Obj c = Store.MustGetObject(child);
			CheckParent(user, p, type);
			if (type == Store.MEMBER && c.Ezid != p.Ezid
				&& (c.Type != Store.CONFERENCE || !Store.Has(p.Ezid, c, Store.STATUS | Store.READ)))
				throw new Fault("NOPERMISSION");
			if (type == Store.RIGHTS && c.Type != Store.USER)
				throw new Fault("BADTYPE");
		}

		/// <summary>Memberships are the user's own (or the sysop's business), rights the
		/// conference administrator's.</summary>
		static void CheckParent(string user, Obj p, short type)
		{
			if (type == Store.MEMBER)
			{
				if (p.Type != Store.USER || (p.Ezid != user && !Store.IsSysop(user)))
					throw new Fault("NOPERMISSION");
			}
			else if (type == Store.RIGHTS)
				Store.Require(user, p, Store.ADMIN);
			else
				throw new Fault("BADTYPE");
		}

		public ObjectLinkData[] getChildLinkList(string session, string @object, short type)
		{
			Store.GetSession(session);
			List<ObjectLinkData> list = new List<ObjectLinkData>();
			foreach (ObjLink l in Store.ChildLinks(@object, type))
				list.Add(ToLinkData(l, l.Child));
			return list.ToArray();
		}

		public ObjectLinkData[] getParentLinkList(string session, string @object, short type)
		{
			Store.GetSession(session);
			List<ObjectLinkData> list = new List<ObjectLinkData>();
			foreach (ObjLink l in Store.ObjLinks)
				if (l.Child == @object && l.Type == type)
					list.Add(ToLinkData(l, l.Parent));
			return list.ToArray();
		}

		static ObjectLinkData ToLinkData(ObjLink l, string ezid)
		{
			ObjectLinkData d = new ObjectLinkData();
			d.ezid = ezid;
			d.type = l.Type;
			d.sort = l.Sort;
			d.permission = l.Permission;
			d.created = l.Created;
			return d;
		}

		/// <summary>Replaces the parent's links of this type by the ordered list (sort = index).
		/// Objects that no longer exist are left out; only new links are checked.</summary>
		public void setChildLinkList(string session, string parent, string[] children, short type, short permission)
		{
			Session s = Store.GetSession(session);
			CheckParent(s.User, Store.MustGetObject(parent), type);
			List<string> keep = new List<string>();
			if (children != null)
				foreach (string child in children)
					if (Store.GetObject(child) != null && !keep.Contains(child))
					{
						if (Store.FindLink(parent, child, type) == null)
							CheckLink(s.User, parent, child, type);
						keep.Add(child);
					}
			Store.ObjLinks.RemoveAll(delegate(ObjLink l) { return l.Parent == parent && l.Type == type && !keep.Contains(l.Child); });
			for (int i = 0; i < keep.Count; i++)
				Store.Link(parent, keep[i], type, permission).Sort = i;
			if (type == Store.RIGHTS)
				Store.Notify(null, "$21", parent);
		}

		// ---------------------------------------------------------------- server-side filters

		public int setFilter(string session, string @object, short type, string object1, string subject, int thread,
			string creator, string parentcreator)
		{
			Session s = Store.GetSession(session);
			OwnUser(s, @object);
			Store.SubjectMatch(subject, "");	// a bad pattern faults now, not at every listing
			FilterData f = new FilterData();
			f.id = Store.NewFilterId();
			f.ezid = @object;
			f.type = type;
			f.object1 = Store.OrEmpty(object1);
			f.subject = Store.OrEmpty(subject);
			f.thread = thread;
			f.creator = Store.OrEmpty(creator);
			f.parentcreator = Store.OrEmpty(parentcreator);
			f.created = Store.Now();
			Store.Filters.Add(f);
			return f.id;
		}

		public void removeFilter(string session, string @object, int filter)
		{
			Session s = Store.GetSession(session);
			OwnUser(s, @object);
			if (Store.Filters.RemoveAll(delegate(FilterData f) { return f.ezid == @object && f.id == filter; }) == 0)
				throw new Fault("NOTFOUND");
		}

		public FilterData[] getObjectFilterList(string session, string @object)
		{
			Session s = Store.GetSession(session);
			OwnUser(s, @object);
			return Store.Filters.FindAll(delegate(FilterData f) { return f.ezid == @object; }).ToArray();
		}

		/// <summary>Unread marks, filters and such belong to the user; only the user (or the sysop) may see them.</summary>
		static void OwnUser(Session s, string ezid)
		{
			if (ezid != s.User && !Store.IsSysop(s.User))
				throw new Fault("NOPERMISSION");
			Store.MustGetObject(ezid);
		}

		// ---------------------------------------------------------------- unread

		/// <summary>The session user's unread texts in the object (filters applied), ascending, as
		/// a comma-separated list; limit 0 = all.</summary>
		public string getUnreadObjectDocumentList(string session, string @object, int limit)
		{
			Session s = Store.GetSession(session);
			List<int> list = Store.UnreadIn(s.User, @object);
			if (limit > 0 && list.Count > limit)
				list.RemoveRange(limit, list.Count - limit);
			return Csv(list);
		}

		/// <summary>For each conference the user is member of, in priority order: the unread count.</summary>
		public ObjectUnreadData[] getObjectUnreadList(string session, string @object)
		{
			Session s = Store.GetSession(session);
			OwnUser(s, @object);
			List<ObjectUnreadData> list = new List<ObjectUnreadData>();
			foreach (ObjLink l in Store.ChildLinks(@object, Store.MEMBER))
			{
				ObjectUnreadData u = new ObjectUnreadData();
				u.ezid = l.Child;
				u.count = Store.UnreadIn(@object, l.Child).Count;
				list.Add(u);
			}
			return list.ToArray();
		}

		public int getObjectUnreadCount(string session, string @object, string object1)
		{
			Session s = Store.GetSession(session);
			OwnUser(s, @object);
			return Store.UnreadIn(@object, object1).Count;
		}

		/// <summary>"Only": of the texts in the object (not the user's own), the `limit` newest
		/// created at or after `created` stay or become unread, the others are marked read.
		/// Returns the unread count.</summary>
		public int setUnreadObjectDocument(string session, string @object, long created, int limit)
		{
			Session s = Store.GetSession(session);
			List<Doc> texts = new List<Doc>();
			foreach (Doc d in Store.Docs.Values)
				if (Store.IsIn(d, @object) && d.Creator != s.User && d.Type != Store.DRAFT && Store.CanRead(s.User, d))
					texts.Add(d);
			texts.Sort(delegate(Doc a, Doc b) { return a.Id.CompareTo(b.Id); });
			int left = Math.Max(limit, 0);
			for (int i = texts.Count - 1; i >= 0; i--)
			{
				if (left > 0 && texts[i].Created >= created)
				{
					Store.AddUnread(s.User, texts[i].Id);
					left--;
				}
				else
					Store.RemoveObjDoc(s.User, texts[i].Id, Store.UNREAD);
			}
			return Store.UnreadIn(s.User, @object).Count;
		}

		/// <summary>Links the object to the documents (comma-separated); with type UNREAD this marks
		/// them unread for the user.</summary>
		public void setDocumentLinkList(string session, string @object, string documents, short type, short tag)
		{
			Session s = Store.GetSession(session);
			OwnUser(s, @object);
			foreach (int id in Ids(documents))
			{
				Doc d = Store.GetDoc(id);
				if (d != null && Store.CanRead(@object, d))
					Store.AddObjDoc(@object, id, type, tag);
			}
		}

		public static List<int> Ids(string csv)
		{
			List<int> list = new List<int>();
			foreach (string x in Store.OrEmpty(csv).Split(','))
			{
				int n;
				if (int.TryParse(x.Trim(), out n))
					list.Add(n);
			}
			return list;
		}

		public static string Csv(List<int> ids)
		{
			List<string> s = new List<string>();
			foreach (int id in ids)
				s.Add(id.ToString());
			return string.Join(",", s.ToArray());
		}
	}
}
