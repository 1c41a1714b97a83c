using System;
using System.Collections;
using System.Text;
using RalsaTec.Soap;

namespace RalsaTec
{
	/// <summary>
	/// Conferences, unread bookkeeping, documents and feedback. Every member asks the backend
	/// through a proxy of its own, reports faults through the Db reporters and then returns the
	/// failure value its callers test for.
	/// </summary>
	public static partial class Db
	{
		// Object-to-document link marking a text as unread for the object (the user).
		private const short LINK_UNREAD = 20;
		// Document-to-user links holding a puck or a diss; tag is the number of points.
		private const short LINK_FEEDBACK_POSITIVE = 10;
		private const short LINK_FEEDBACK_NEGATIVE = 11;
		// Stored document type of a draft, next to Document.DOCTYPE_*.
		private const short DOCTYPE_DRAFT = 3;

		#region Conferences

		/// <summary>
		/// Served from DbCache.conferences until the entry expires. An e-mail address gets a
		/// conference of its own that is not cached, so receiver lists can be walked; null when
		/// the object cannot be fetched.
		/// </summary>
		public static Conference GetConference(SessionData sessiondata, string ezid)
		{
			if (ezid == null || ezid == "")
			{
				return null;
			}
			if (ezid.IndexOf('@') >= 0)
			{
				Conference smtp = new Conference();
				smtp.ezid = ezid;
				smtp.name = ezid;
				smtp.parent = "";
				smtp.defaultpermission = Membership.PERMISSION_READ_WRITE_REPLY;
				return smtp;
			}

			DbCache cache = DbCache.getInstance();
			lock (cache)
			{
				Conference cached = (Conference)cache.conferences[ezid];
				if (cached != null && !cache.isExpired(cached))
				{
					cache.confCacheHits++;
					return cached;
				}
				cache.confCacheMisses++;
			}

			try
			{
				ObjectProxy op = new ObjectProxy();
				ObjectData o = op.get(sessiondata.sessionId, ezid);
				if (o == null)
				{
					return null;
				}
				XPropertyData[] props = op.getPropertyList(sessiondata.sessionId, ezid);

				Conference conf = new Conference();
				conf.ezid = o.ezid;
				conf.name = o.name;
				conf.creator = o.creator;
				conf.parent = o.parent;
				// Top-level conferences hang under the root object; "" is what the callers take
				// for the top.
				if (conf.parent == null || conf.parent == sessiondata.rootobject.ezid)
				{
					conf.parent = "";
				}
				conf.defaultpermission = o.permission;
				conf.doccount = o.counter;
				conf.childcount = o.childcount;
				conf.created = Util.UnixTimeToDateTime(o.created);
				conf.updated = Util.UnixTimeToDateTime(o.updated);
				if (props != null)
				{
					foreach (XPropertyData p in props)
					{
						switch (p.sysname)
						{
							case "presentation":
								conf.presentation = Util.StringToInt(p.value);
								break;
							case "note":
								conf.note = Util.StringToInt(p.value);
								break;
							case "replyconf":
								conf.replyConf = p.value;
								break;
							case "keywords":
								conf.keywords = SplitKeywords(p.value);
								break;
						}
					}
				}
				conf.expireDate = DateTime.Now.AddSeconds(Constants.CONFERENCE_CACHE_TTL
					+ Rand.getInstance().getRandomNumber(0, Constants.CONFERENCE_CACHE_FUZZY));

				lock (cache)
				{
					cache.conferences[ezid] = conf;
				}
				return conf;
			}
			catch (Exception ex)
			{
				ReportFault("GetConference", ex, sessiondata);
			}
			return null;
		}

		private static string[] SplitKeywords(string s)
		{
			if (s == null)
			{
				return null;
			}
			ArrayList list = new ArrayList();
			foreach (string k in s.Split(new char[] {'\n', ','}))
			{
				if (k.Trim() != "")
				{
					list.Add(k.Trim());
				}
			}
			return Util.ArrayListToStringArray(list);
		}

		/// <summary>
		/// Every conference the user may see (status permission). Never null.
		/// </summary>
		public static ConferenceInfo[] GetConferenceList(SessionData sessiondata)
		{
			try
			{
				ObjectProxy op = new ObjectProxy();
				ObjectData[] objs = op.getByType(sessiondata.sessionId, (short)DbTypes.CONFERENCE);
				if (objs == null)
				{
					return new ConferenceInfo[0];
				}
				Hashtable keywords = new Hashtable();
				PropertyObjectData[] kw = op.getPropertyObjectList(sessiondata.sessionId, (short)DbTypes.CONFERENCE, "keywords");
				if (kw != null)
				{
					foreach (PropertyObjectData p in kw)
					{
						keywords[p.ezid] = p.value;
					}
				}

				ArrayList list = new ArrayList();
				foreach (ObjectData o in objs)
				{
					if ((o.permission1 & (int)ConferenceAccess.STATUS_PERMISSION) == 0)
					{
						continue;
					}
					ConferenceInfo ci = new ConferenceInfo();
					ci.ezid = o.ezid;
					ci.name = o.name;
					ci.parent = o.parent == null ? "" : o.parent;
					ci.creator = o.creator;
					ci.creatorname = NameFromId(sessiondata, o.creator);
					ci.created = Util.UnixTimeToDateTime(o.created);
					ci.updated = Util.UnixTimeToDateTime(o.updated);
					ci.defaultpermission = o.permission;
					ci.totaldocs = o.counter;
					ci.unreaddocs = GetUnreadCount(sessiondata, o.ezid);
					ci.nChildren = o.childcount;
					ci.keywords = SplitKeywords((string)keywords[o.ezid]);
					list.Add(ci);
				}
				return (ConferenceInfo[])list.ToArray(typeof(ConferenceInfo));
			}
			catch (Exception ex)
			{
				ReportFault("GetConferenceList", ex, sessiondata);
			}
			return new ConferenceInfo[0];
		}

		/// <summary>
		/// Builds sessiondata.conftree with the conference name as key and the ezid as data. A
		/// conference is placed once its parent is, so the passes repeat until nothing more fits.
		/// </summary>
		public static void BuildConfTree(SessionData sessiondata)
		{
			ConferenceInfo[] list = GetConferenceList(sessiondata);
			Tree tree = new Tree();
			Hashtable placed = new Hashtable();
			bool added = true;

			while (added)
			{
				added = false;
				foreach (ConferenceInfo ci in list)
				{
					if (placed.ContainsKey(ci.ezid))
					{
						continue;
					}
					string parentname = null;
					if (ci.parent != "" && ci.parent != sessiondata.rootobject.ezid)
					{
						if (!placed.ContainsKey(ci.parent))
						{
							continue;
						}
						parentname = (string)placed[ci.parent];
					}
					try
					{
						tree.Add(parentname, ci.name, ci.ezid);
					}
					catch(ArgumentException)
					{
						// Same name twice under one parent; the later one is left out.
					}
					placed[ci.ezid] = ci.name;
					added = true;
				}
			}
			sessiondata.conftree = tree;
		}

		public static string GetFirstConferenceId(SessionData sessiondata)
		{
			if (sessiondata.user.members.Length > 0)
			{
				return sessiondata.user.members[0];
			}
			return sessiondata.user.ezid;
		}

		/// <summary>
		/// The first member conference in priority order, other than the current one and not
		/// awaited, that has unread texts; the mailbox goes first unless flag 29 is set. Null if
		/// there is none.
		/// </summary>
		public static string GetNextConference(SessionData sessiondata)
		{
			if (!sessiondata.user.Flag(User.f_dont_prioritize_mailbox)
				&& IsNextConference(sessiondata, sessiondata.user.ezid))
			{
				return sessiondata.user.ezid;
			}
			foreach (string conf in sessiondata.user.members)
			{
				if (IsNextConference(sessiondata, conf))
				{
					return conf;
				}
			}
			return null;
		}

		private static bool IsNextConference(SessionData sessiondata, string conf)
		{
			return conf != sessiondata.currentconf
				&& !Util.isAwaitedConference(sessiondata, conf)
				&& GetUnreadCount(sessiondata, conf) > 0;
		}

		/// <summary>
		/// 0 on success, -1 on failure. The caller adds the conference to user.members.
		/// </summary>
		public static int JoinConference(SessionData sessiondata, string conf)
		{
			try
			{
				new ObjectProxy().link(sessiondata.sessionId, sessiondata.user.ezid, conf, USERLINK_MEMBER, 0);
				RemoveUnreadRec(sessiondata, conf);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("JoinConference", ex, sessiondata);
			}
			return -1;
		}

		public static int LeaveConference(SessionData sessiondata, string conf)
		{
			try
			{
				new ObjectProxy().unlink(sessiondata.sessionId, sessiondata.user.ezid, conf, USERLINK_MEMBER);
				RemoveUnreadRec(sessiondata, conf);
				InvalidateUnreadlistCache(sessiondata, conf);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("LeaveConference", ex, sessiondata);
			}
			return -1;
		}

		/// <summary>
		/// The caller has already put the conference last in user.members; this stores that
		/// order as the member links of the user.
		/// </summary>
		public static int DePrioritiseConference(SessionData sessiondata, string userEzid, string conf)
		{
			return StoreMemberOrder(sessiondata, userEzid, "DePrioritiseConference");
		}

		// Stores user.members, in the order the caller has left it, as the member links of the
		// user; where names the caller in a fault report. 0 on success, -1 on failure.
		private static int StoreMemberOrder(SessionData sessiondata, string userEzid, string where)
		{
			try
			{
				new ObjectProxy().setChildLinkList(sessiondata.sessionId, userEzid, sessiondata.user.members, USERLINK_MEMBER, 0);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault(where, ex, sessiondata);
			}
			return -1;
		}

		public static int MoveConference(SessionData sessiondata, string conf, string newParent)
		{
			try
			{
				Conference old = GetConference(sessiondata, conf);
				new ObjectProxy().setParent(sessiondata.sessionId, conf, newParent);
				ClearConferenceCache(sessiondata, conf);
				ClearConferenceCache(sessiondata, newParent);
				if (old != null)
				{
					ClearConferenceCache(sessiondata, old.parent);
				}
				sessiondata.conftree = null;
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("MoveConference", ex, sessiondata);
			}
			return -1;
		}

		/// <summary>
		/// Stores presentation, note, reply conference and keywords as properties of the
		/// conference and drops it from the cache.
		/// </summary>
		public static void SetConferenceProperties(SessionData sessiondata, Conference conf)
		{
			try
			{
				ArrayList props = new ArrayList();
				props.Add(NewProperty("presentation", conf.presentation.ToString()));
				props.Add(NewProperty("note", conf.note.ToString()));
				if (conf.replyConf != null)
				{
					props.Add(NewProperty("replyconf", conf.replyConf));
				}
				if (conf.keywords != null)
				{
					props.Add(NewProperty("keywords", Util.StringArrayToCommaSeparatedString(conf.keywords)));
				}
				new ObjectProxy().setPropertyList(sessiondata.sessionId, conf.ezid,
					(XPropertyData[])props.ToArray(typeof(XPropertyData)));
			}
			catch (Exception ex)
			{
				ReportFault("SetConferenceProperties", ex, sessiondata);
			}
			ClearConferenceCache(sessiondata, conf.ezid);
		}

		private static XPropertyData NewProperty(string sysname, string value)
		{
			XPropertyData p = new XPropertyData();
			p.sysname = sysname;
			p.value = value;
			return p;
		}

		/// <summary>
		/// The ezids of the members, null on failure.
		/// </summary>
		public static string[] GetConferenceMemberList(SessionData sessiondata, string conf)
		{
			try
			{
				ObjectLinkData[] links = new ObjectProxy().getParentLinkList(sessiondata.sessionId, conf, USERLINK_MEMBER);
				if (links == null)
				{
					return new string[0];
				}
				string[] members = new string[links.Length];
				for (int i = 0; i < links.Length; i++)
				{
					members[i] = links[i].ezid;
				}
				return members;
			}
			catch (Exception ex)
			{
				ReportFault("GetConferenceMemberList", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// Member ezid to display name, null on failure.
		/// </summary>
		public static Hashtable GetConferenceMemberlistByHashtable(SessionData sessiondata, string conf)
		{
			string[] members = GetConferenceMemberList(sessiondata, conf);
			if (members == null)
			{
				return null;
			}
			Hashtable table = new Hashtable();
			foreach (string ezid in members)
			{
				table[ezid] = NameFromId(sessiondata, ezid);
			}
			return table;
		}

		public static int GetDocCount(SessionData sessiondata, string conf)
		{
			Conference c = GetConference(sessiondata, conf);
			if (c == null)
			{
				return 0;
			}
			return c.doccount;
		}

		/// <summary>
		/// Creates a filter on the backend and returns its id, or -1.
		/// </summary>
		public static int SetFilter(SessionData sessiondata, string ownerEzid, int type, string object1, string subject, int thread, string creator, string parentcreator)
		{
			try
			{
				int id = new ObjectProxy().setFilter(sessiondata.sessionId, ownerEzid, (short)type, object1, subject, thread, creator, parentcreator);
				InvalidateUnreadlistCache(sessiondata);
				return id;
			}
			catch (Exception ex)
			{
				ReportFault("SetFilter", ex, sessiondata);
			}
			return -1;
		}

		// Conference administration.

		/// <summary>
		/// Creates a conference under parent. Returns its ezid, or null.
		/// </summary>
		public static string CreateConference(SessionData sessiondata, string name, string parent, int permission)
		{
			try
			{
				string ezid = new ObjectProxy().create(sessiondata.sessionId, (short)DbTypes.CONFERENCE,
					name, "", "", (short)permission, parent);
				ClearConferenceCache(sessiondata, parent);
				ClearConfnameCache(sessiondata);
				sessiondata.conftree = null;
				return ezid;
			}
			catch (Exception ex)
			{
				ReportFault("CreateConference", ex, sessiondata);
				return null;
			}
		}

		/// <summary>
		/// Returns 0 when the conference was deleted.
		/// </summary>
		public static int DeleteConference(SessionData sessiondata, string conf)
		{
			try
			{
				Conference old = GetConference(sessiondata, conf);
				new ObjectProxy().drop(sessiondata.sessionId, conf);
				ClearConferenceCache(sessiondata, conf);
				if (old != null)
				{
					ClearConferenceCache(sessiondata, old.parent);
				}
				ClearConfnameCache(sessiondata);
				ClearPermissionCache(sessiondata, conf);
				sessiondata.conftree = null;
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("DeleteConference", ex, sessiondata);
				return -1;
			}
		}

		/// <summary>
		/// Returns 0 when the conference was renamed.
		/// </summary>
		public static int SetConferenceName(SessionData sessiondata, string conf, string name)
		{
			try
			{
				new ObjectProxy().setName(sessiondata.sessionId, conf, name);
				ClearConferenceCache(sessiondata, conf);
				ClearConfnameCache(sessiondata);
				sessiondata.conftree = null;
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("SetConferenceName", ex, sessiondata);
				return -1;
			}
		}

		/// <summary>
		/// Sets the conference's default permission (its type). Returns 0 on success.
		/// </summary>
		public static int SetConferencePermission(SessionData sessiondata, string conf, int permission)
		{
			try
			{
				new ObjectProxy().setPermission(sessiondata.sessionId, conf, (short)permission);
				ClearConferenceCache(sessiondata, conf);
				ClearPermissionCache(sessiondata, conf);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("SetConferencePermission", ex, sessiondata);
				return -1;
			}
		}

		/// <summary>
		/// Stores the member list the caller has already reordered. Returns 0, or -1.
		/// </summary>
		public static int PrioritiseConference(SessionData sessiondata, string userEzid, string conf)
		{
			return StoreMemberOrder(sessiondata, userEzid, "PrioritiseConference");
		}

		/// <summary>
		/// The users with rights of their own in the conference; null on failure.
		/// </summary>
		public static Permission[] GetConferenceRights(SessionData sessiondata, string conf)
		{
			try
			{
				ObjectLinkData[] links = new ObjectProxy().getChildLinkList(sessiondata.sessionId, conf, USERLINK_RIGHTS);
				if (links == null)
				{
					return new Permission[0];
				}
				Permission[] rights = new Permission[links.Length];
				for (int i = 0; i < links.Length; i++)
				{
					rights[i].ezid = links[i].ezid;
					rights[i].permission = links[i].permission;
				}
				return rights;
			}
			catch (Exception ex)
			{
				ReportFault("GetConferenceRights", ex, sessiondata);
				return null;
			}
		}

		#endregion

		#region Unread texts

		// Index of the conference in sessiondata.unreadcountlist, or -1. Call it holding the
		// list's lock.
		private static int FindUnreadRec(SessionData sessiondata, string conf)
		{
			for (int i = 0; i < sessiondata.unreadcountlist.Count; i++)
			{
				if (((UnreadListRec)sessiondata.unreadcountlist[i]).ezid == conf)
				{
					return i;
				}
			}
			return -1;
		}

		private static void RemoveUnreadRec(SessionData sessiondata, string conf)
		{
			lock (sessiondata.unreadcountlist)
			{
				int i = FindUnreadRec(sessiondata, conf);
				if (i >= 0)
				{
					sessiondata.unreadcountlist.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Fills sessiondata.unreadcountlist with the count of every conference the user is a
		/// member of.
		/// </summary>
		public static void GetUnreadCountAll(SessionData sessiondata)
		{
			try
			{
				ObjectUnreadData[] counts = new ObjectProxy().getObjectUnreadList(sessiondata.sessionId, sessiondata.user.ezid);
				lock (sessiondata.unreadcountlist)
				{
					sessiondata.unreadcountlist.Clear();
					if (counts != null)
					{
						foreach (ObjectUnreadData c in counts)
						{
							UnreadListRec rec = new UnreadListRec();
							rec.ezid = c.ezid;
							rec.unreadcount = c.count;
							sessiondata.unreadcountlist.Add(rec);
						}
					}
					foreach (string conf in sessiondata.user.members)
					{
						if (FindUnreadRec(sessiondata, conf) == -1)
						{
							UnreadListRec rec = new UnreadListRec();
							rec.ezid = conf;
							rec.unreadcount = 0;
							sessiondata.unreadcountlist.Add(rec);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ReportFault("GetUnreadCountAll", ex, sessiondata);
			}
		}

		/// <summary>
		/// The unread count of each conference another user is a member of, as the backend gives
		/// it (only to the user and the sysop). Null when refused or on failure.
		/// </summary>
		public static ObjectUnreadData[] GetUnreadCountList(SessionData sessiondata, string user)
		{
			try
			{
				return new ObjectProxy().getObjectUnreadList(sessiondata.sessionId, user);
			}
			catch (Exception ex)
			{
				ReportFault("GetUnreadCountList", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// The current conference counts its unread list, loading it when there is none; other
		/// conferences are taken from unreadcountlist, asking the backend once for a member
		/// conference not in it. Non-members give 0.
		/// </summary>
		public static int GetUnreadCount(SessionData sessiondata, string conf)
		{
			int[] unreadlist = sessiondata.unreadlist;
			if (conf == sessiondata.currentconf && unreadlist == null)
			{
				unreadlist = GetUnreadList(sessiondata, conf);
			}
			if (conf == sessiondata.currentconf && unreadlist != null)
			{
				return unreadlist.Length;
			}
			lock (sessiondata.unreadcountlist)
			{
				int i = FindUnreadRec(sessiondata, conf);
				if (i >= 0)
				{
					return ((UnreadListRec)sessiondata.unreadcountlist[i]).unreadcount;
				}
			}
			if (conf != sessiondata.user.ezid && !Util.IsMember(sessiondata.user, conf))
			{
				return 0;
			}
			try
			{
				int n = new ObjectProxy().getObjectUnreadCount(sessiondata.sessionId, sessiondata.user.ezid, conf);
				SetUnreadCount(sessiondata, conf, n);
				return n;
			}
			catch (Exception ex)
			{
				ReportFault("GetUnreadCount", ex, sessiondata);
			}
			return 0;
		}

		public static void SetUnreadCount(SessionData sessiondata, string conf, int n)
		{
			lock (sessiondata.unreadcountlist)
			{
				UnreadListRec rec = new UnreadListRec();
				rec.ezid = conf;
				rec.unreadcount = n;
				int i = FindUnreadRec(sessiondata, conf);
				if (i >= 0)
				{
					sessiondata.unreadcountlist[i] = rec;
				}
				else
				{
					sessiondata.unreadcountlist.Add(rec);
				}
			}
		}

		/// <summary>
		/// A new text in conf. Only a count already held is raised; a missing one is fetched
		/// whole the next time it is asked for.
		/// </summary>
		public static void IncreaseUnreadCount(SessionData sessiondata, string conf)
		{
			lock (sessiondata.unreadcountlist)
			{
				int i = FindUnreadRec(sessiondata, conf);
				if (i >= 0)
				{
					UnreadListRec rec = (UnreadListRec)sessiondata.unreadcountlist[i];
					rec.unreadcount++;
					sessiondata.unreadcountlist[i] = rec;
				}
			}
			InvalidateUnreadlistCache(sessiondata, conf);
		}

		public static void DecreaseUnreadCount(SessionData sessiondata, string conf)
		{
			lock (sessiondata.unreadcountlist)
			{
				int i = FindUnreadRec(sessiondata, conf);
				if (i >= 0)
				{
					UnreadListRec rec = (UnreadListRec)sessiondata.unreadcountlist[i];
					if (rec.unreadcount > 0)
					{
						rec.unreadcount--;
					}
					sessiondata.unreadcountlist[i] = rec;
				}
			}
			InvalidateUnreadlistCache(sessiondata, conf);
		}

		/// <summary>
		/// The unread texts of conf in ascending order, after the user's own filters. Null on
		/// failure.
		/// </summary>
		public static int[] GetUnreadList(SessionData sessiondata, string conf)
		{
			int[] list = (int[])sessiondata.unreadlistCache.Get(conf);
			if (list != null)
			{
				sessiondata.unreadlistCacheHits++;
				return list;
			}
			sessiondata.unreadlistCacheMisses++;
			try
			{
				string csv = new ObjectProxy().getUnreadObjectDocumentList(sessiondata.sessionId, conf, 0);
				if (csv == null || csv == "")
				{
					list = new int[0];
				}
				else
				{
					list = Util.CommaSeparatedStringToIntArray(csv);
				}
				if (sessiondata.user.filtermanager.Count() > 0)
				{
					list = sessiondata.user.filtermanager.FilterList(sessiondata, list);
				}
				Array.Sort(list);
				sessiondata.unreadlistCache.Add(list, conf, null);
				return list;
			}
			catch (Exception ex)
			{
				ReportFault("GetUnreadList", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// Takes the first text off the unread list of the current conference, loading the list
		/// when it is missing. 0 when there is none.
		/// </summary>
		public static int GetNextDocument(SessionData sessiondata)
		{
			if (sessiondata.unreadlist == null)
			{
				sessiondata.unreadlist = GetUnreadList(sessiondata, sessiondata.currentconf);
			}
			int[] list = sessiondata.unreadlist;
			if (list == null || list.Length == 0)
			{
				return 0;
			}
			sessiondata.unreadlist = Util.DeleteIndexFromIntArray(list, 0);
			return list[0];
		}

		/// <summary>
		/// Marks the listed texts as unread again on the backend and empties the list.
		/// </summary>
		public static void ProcessUnreadQueue(SessionData sessiondata, ArrayList docnums)
		{
			if (docnums == null || docnums.Count == 0)
			{
				return;
			}
			try
			{
				new ObjectProxy().setDocumentLinkList(sessiondata.sessionId, sessiondata.user.ezid,
					Util.ArrayListToCommaSeparatedString(docnums), LINK_UNREAD, 0);
				docnums.Clear();
				InvalidateUnreadlistCache(sessiondata);
				sessiondata.unreadlist = null;
			}
			catch (Exception ex)
			{
				ReportFault("ProcessUnreadQueue", ex, sessiondata);
			}
		}

		/// <summary>
		/// "Endast": leaves only the count newest texts of conf unread (of those written in the
		/// last days days when days > 0) and marks the rest read. 0 on success, -1 on failure.
		/// </summary>
		public static int Only(SessionData sessiondata, string conf, int count, int days, bool b1, bool b2)
		{
			try
			{
				long created = 0;
				if (days > 0)
				{
					created = Util.DateTimeToUnixTime(DateTime.Now.AddDays(-days));
				}
				int unread = new ObjectProxy().setUnreadObjectDocument(sessiondata.sessionId, conf, created, count);
				SetUnreadCount(sessiondata, conf, unread);
				InvalidateUnreadlistCache(sessiondata, conf);
				if (conf == sessiondata.currentconf)
				{
					sessiondata.unreadlist = null;
				}
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("Only", ex, sessiondata);
			}
			return -1;
		}

		// Marking read without showing; the filters kept by the server.

		/// <summary>
		/// Marks a text read for the user without showing it. False on failure.
		/// </summary>
		public static bool MarkAsRead(SessionData sessiondata, int docnum)
		{
			try
			{
				new DocumentProxy().getAsRead(sessiondata.sessionId, docnum);
				return true;
			}
			catch (Exception ex)
			{
				ReportFault("MarkAsRead", ex, sessiondata);
			}
			return false;
		}

		/// <summary>
		/// The user's filters kept by the server (made by "filtrera"). Empty on failure.
		/// </summary>
		public static FilterDataRec[] GetFilterList(SessionData sessiondata)
		{
			try
			{
				FilterData[] fd = new ObjectProxy().getObjectFilterList(sessiondata.sessionId, sessiondata.user.ezid);
				if (fd == null)
				{
					return new FilterDataRec[0];
				}
				FilterDataRec[] list = new FilterDataRec[fd.Length];
				for (int i = 0; i < fd.Length; i++)
				{
					list[i].id = fd[i].id;
					list[i].ezid = fd[i].ezid;
					list[i].type = fd[i].type;
					list[i].object1 = fd[i].object1;
					list[i].subject = fd[i].subject;
					list[i].thread = fd[i].thread;
					list[i].creator = fd[i].creator;
					list[i].parentcreator = fd[i].parentcreator;
					list[i].created = fd[i].created;
				}
				return list;
			}
			catch (Exception ex)
			{
				ReportFault("GetFilterList", ex, sessiondata);
			}
			return new FilterDataRec[0];
		}

		/// <summary>
		/// Removes one of the user's filters kept by the server. 0 on success, -1 on failure.
		/// </summary>
		public static int RemoveFilter(SessionData sessiondata, int id)
		{
			try
			{
				new ObjectProxy().removeFilter(sessiondata.sessionId, sessiondata.user.ezid, id);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("RemoveFilter", ex, sessiondata);
			}
			return -1;
		}

		#endregion

		#region Documents

		private static bool IsReceiverType(int type)
		{
			return type == Receiver.CC || type == Receiver.RECEIVER || type == Receiver.FWD
				|| type == Receiver.PRESENTED_TIL || type == Receiver.FAQ;
		}

		private static Receiver NewReceiver(string id, int type)
		{
			Receiver r = new Receiver();
			r.id = id;
			r.tagType = type;
			r.smtp = id != null && id.IndexOf('@') >= 0;
			r.received = false;
			return r;
		}

		/// <summary>
		/// Turns a document from the backend into a Document. The text lines are only made when
		/// width is above 0.
		/// </summary>
		private static Document BundleToDocument(SessionData sessiondata, DocumentBundle b, int width)
		{
			Document doc = new Document(sessiondata);
			Header h = doc.header;
			h.docnum = b.id;
			h.subject = b.subject == null ? "" : b.subject;
			h.author = b.creator;
			h.created = Util.UnixTimeToDateTime(b.created);
			h.discussionId = b.thread;
			h.replyTo = b.parent;
			h.replyCreator = b.parentcreator;
			h.replyConf = b.@object;
			h.dbread = b.unread == 0;
			doc.draft = b.type == DOCTYPE_DRAFT;
			doc.doctype = doc.draft ? Document.DOCTYPE_NORMAL : b.type;

			if (b.links != null)
			{
				foreach (DocumentObjectData link in b.links)
				{
					if (!IsReceiverType(link.type))
					{
						continue;
					}
					Receiver r = NewReceiver(link.ezid, link.type);
					r.received = link.unread == 0;
					r.tagCreator = link.object1;
					r.tagTime = Util.UnixTimeToDateTime(link.created);
					h.receivers.Add(r);
				}
			}
			if (b.children != null)
			{
				foreach (DocumentData c in b.children)
				{
					Reply reply = new Reply();
					reply.docnum = c.id;
					reply.id = c.creator;
					reply.replyConf = c.@object;
					reply.dbread = c.unread == 0;
					h.replies.Add(reply);
				}
			}
			if (b.feedback != null)
			{
				h.positiveFeedback = b.feedback.positive;
				h.negativeFeedback = b.feedback.negative;
			}
			if (b.properties != null)
			{
				foreach (PropertyData p in b.properties)
				{
					if (p.sysname == "footer")
					{
						doc.footer = p.value;
					}
					else if (p.sysname == "draftreceivers" && doc.draft && p.value != null && p.value != "")
					{
						// "typ:ezid,typ:ezid", the receivers a draft will get when it is sent.
						foreach (string s in p.value.Split(','))
						{
							int colon = s.IndexOf(':');
							if (colon > 0)
							{
								h.receivers.Add(NewReceiver(s.Substring(colon + 1), Util.StringToInt(s.Substring(0, colon))));
							}
						}
					}
				}
			}
			h.nReceivers = h.receivers.Count;
			if (width > 0 && b.paragraphs != null)
			{
				doc.ConvertFromParagraphs(b.paragraphs, width);
			}
			return doc;
		}

		public static Document GetDocument(SessionData sessiondata, int docnum)
		{
			int width = (sessiondata.user.textwidth != 0 ? sessiondata.user.textwidth : sessiondata.userio.width) - 4;
			return GetDocument(sessiondata, docnum, false, width);
		}

		/// <summary>
		/// The whole text, wrapped to width. markRead also marks it read on the backend. Null if
		/// it does not exist or cannot be fetched.
		/// </summary>
		public static Document GetDocument(SessionData sessiondata, int docnum, bool markRead, int width)
		{
			try
			{
				DocumentProxy dp = new DocumentProxy();
				DocumentBundle b;
				if (markRead)
				{
					b = dp.getAsRead(sessiondata.sessionId, docnum);
				}
				else
				{
					b = dp.get(sessiondata.sessionId, docnum);
				}
				if (b == null)
				{
					return null;
				}
				return BundleToDocument(sessiondata, b, width);
			}
			catch (Exception ex)
			{
				ReportFault("GetDocument", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// Header, receivers, comments and footer of a text, without its lines. Null if it does
		/// not exist or cannot be fetched.
		/// </summary>
		public static Document GetHeader(SessionData sessiondata, int docnum)
		{
			try
			{
				DocumentBundle b = new DocumentProxy().getHeader(sessiondata.sessionId, docnum);
				if (b == null)
				{
					return null;
				}
				return BundleToDocument(sessiondata, b, 0);
			}
			catch (Exception ex)
			{
				ReportFault("GetHeader", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// Headers of docnums[start..start+count) in the order asked for, leaving out texts that
		/// are missing and numbers asked for twice. Never null.
		/// </summary>
		public static Header[] GetHeaderList(SessionData sessiondata, int[] docnums, int start, int count)
		{
			ArrayList result = new ArrayList();
			try
			{
				int[] wanted = new int[count];
				Array.Copy(docnums, start, wanted, 0, count);
				DocumentData[] dd = new DocumentProxy().getList(sessiondata.sessionId, Util.IntArrayToCommaSeparatedString(wanted));
				if (dd != null)
				{
					Hashtable byId = new Hashtable();
					foreach (Header h in Util.convertDocumentDataToHeader(dd))
					{
						byId[h.docnum] = h;
					}
					foreach (int n in wanted)
					{
						if (byId.ContainsKey(n))
						{
							result.Add(byId[n]);
							byId.Remove(n);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ReportFault("GetHeaderList", ex, sessiondata);
			}
			return (Header[])result.ToArray(typeof(Header));
		}

		/// <summary>
		/// Up to count headers, from offset on, of the texts in obj ("" = texts without
		/// receivers) matching subject and creator. Null on failure.
		/// </summary>
		public static Header[] GetHeaderList(SessionData sessiondata, string obj, string subject, string creator, int offset, int count)
		{
			try
			{
				DocumentProxy dp = new DocumentProxy();
				string csv = dp.findByObject(sessiondata.sessionId, obj, -1, 0, subject, 0, creator, "", "", 0, 0, 0, count, offset);
				if (csv == null || csv == "")
				{
					return new Header[0];
				}
				int[] ids = Util.CommaSeparatedStringToIntArray(csv);
				return GetHeaderList(sessiondata, ids, 0, ids.Length);
			}
			catch (Exception ex)
			{
				ReportFault("GetHeaderList", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// Stores a new text and returns its number, or -1. The lines go into one paragraph,
		/// split where the editor put a "!spoiler" line; a poll gets its deadline as a paragraph
		/// of its own. A draft is stored without receivers (they are kept in a property) and its
		/// number is added to the user's drafts.
		/// </summary>
		public static int SaveDocument(SessionData sessiondata, Document doc, bool draft)
		{
			try
			{
				Header header = doc.header;
				ArrayList paragraphs = new ArrayList();
				StringBuilder text = new StringBuilder();
				string alt = null;
				for (int i = 0; i < header.nLines; i++)
				{
					if (doc.lines[i] == "!spoiler\n")
					{
						AddParagraph(paragraphs, 1, text.ToString(), alt);
						text = new StringBuilder();
						alt = "SPOILER";
						continue;
					}
					text.Append(doc.lines[i]);
				}
				AddParagraph(paragraphs, 1, text.ToString(), alt);
				if (doc.doctype == Document.DOCTYPE_POLL)
				{
					AddParagraph(paragraphs, 3, "", header.pollTimeLimit.ToString("yyyy-MM-dd HH:mm:ss"));
				}

				ArrayList links = new ArrayList();
				ArrayList props = new ArrayList();
				if (draft)
				{
					ArrayList receivers = new ArrayList();
					foreach (Receiver r in header.receivers)
					{
						receivers.Add(r.tagType + ":" + r.id);
					}
					props.Add(NewDocumentProperty("draftreceivers", Util.ArrayListToCommaSeparatedString(receivers)));
				}
				else
				{
					foreach (Receiver r in header.receivers)
					{
						DocumentObjectData link = new DocumentObjectData();
						link.ezid = r.id;
						link.type = (short)r.tagType;
						links.Add(link);
					}
				}
				if (doc.footer != null && doc.footer != "")
				{
					props.Add(NewDocumentProperty("footer", doc.footer));
				}

				int docnum = new DocumentProxy().create1(sessiondata.sessionId,
					draft ? DOCTYPE_DRAFT : (short)doc.doctype, header.subject, header.replyTo, "",
					(ParagraphData[])paragraphs.ToArray(typeof(ParagraphData)),
					(DocumentObjectData[])links.ToArray(typeof(DocumentObjectData)),
					(YPropertyData[])props.ToArray(typeof(YPropertyData)));
				if (docnum <= 0)
				{
					return -1;
				}

				User user = sessiondata.user;
				if (draft)
				{
					user.drafts = Util.AddValueToIntArray(user.drafts, docnum);
					new ObjectProxy().setProperty(sessiondata.sessionId, user.ezid, "drafts", Util.IntArrayToCommaSeparatedString(user.drafts));
				}
				else
				{
					user.nWritten++;
				}
				return docnum;
			}
			catch (Exception ex)
			{
				ReportFault("SaveDocument", ex, sessiondata);
			}
			return -1;
		}

		private static void AddParagraph(ArrayList paragraphs, short type, string content, string alt)
		{
			if (type == 1 && content == "")
			{
				return;
			}
			ParagraphData p = new ParagraphData();
			p.type = type;
			p.content = content;
			p.alt = alt;
			p.created = Util.DateTimeToUnixTime(DateTime.Now);
			paragraphs.Add(p);
		}

		private static YPropertyData NewDocumentProperty(string sysname, string value)
		{
			YPropertyData p = new YPropertyData();
			p.sysname = sysname;
			p.value = value;
			return p;
		}

		/// <summary>
		/// 0 on success, -1 on failure.
		/// </summary>
		public static int SaveDocumentFooter(SessionData sessiondata, int docnum, string footer)
		{
			try
			{
				new DocumentProxy().setProperty(sessiondata.sessionId, docnum, "footer", footer);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("SaveDocumentFooter", ex, sessiondata);
			}
			return -1;
		}

		/// <summary>
		/// Links the text to ezid with a receiver type (Receiver.*). 0 on success, -1 on failure.
		/// </summary>
		public static int AddReceiver(SessionData sessiondata, int docnum, string ezid, int type)
		{
			try
			{
				if (new DocumentProxy().link(sessiondata.sessionId, docnum, new string[] {ezid}, (short)type, 0, 0) < 0)
				{
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("AddReceiver", ex, sessiondata);
			}
			return -1;
		}

		/// <summary>
		/// Replaces the receivers and copy receivers of the text with conf as its only
		/// receiver. 0 on success, -1 on failure.
		/// </summary>
		public static int MoveDocument(SessionData sessiondata, int docnum, string conf)
		{
			try
			{
				DocumentProxy dp = new DocumentProxy();
				foreach (int type in new int[] {Receiver.RECEIVER, Receiver.CC})
				{
					DocumentObjectData[] old = dp.getLinkList(sessiondata.sessionId, docnum, (short)type);
					if (old == null || old.Length == 0)
					{
						continue;
					}
					string[] objects = new string[old.Length];
					for (int i = 0; i < old.Length; i++)
					{
						objects[i] = old[i].ezid;
					}
					dp.unlink(sessiondata.sessionId, docnum, objects, (short)type, 0);
				}
				if (dp.link(sessiondata.sessionId, docnum, new string[] {conf}, (short)Receiver.RECEIVER, 0, 0) < 0)
				{
					return -1;
				}
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("MoveDocument", ex, sessiondata);
			}
			return -1;
		}

		/// <summary>
		/// The first text of the discussion docnum belongs to, or -1.
		/// </summary>
		public static int GetDocumentTreeRoot(SessionData sessiondata, int docnum)
		{
			Document doc = GetHeader(sessiondata, docnum);
			if (doc == null)
			{
				return -1;
			}
			if (doc.header.discussionId > 0)
			{
				return doc.header.discussionId;
			}
			return docnum;
		}

		/// <summary>
		/// The numbers (boxed ints) of all texts in the discussion started by root, root
		/// included. Never null.
		/// </summary>
		public static ArrayList GetDocumentTree(SessionData sessiondata, int root)
		{
			ArrayList tree = new ArrayList();
			try
			{
				string csv = new DocumentProxy().find(sessiondata.sessionId, 0, "", root, "", "", "", 0, 0, 0, 0, 0, 0, 0);
				if (csv != null && csv != "")
				{
					tree.AddRange(Util.CommaSeparatedStringToIntArray(csv));
				}
				if (!tree.Contains(root))
				{
					tree.Insert(0, root);
				}
			}
			catch (Exception ex)
			{
				ReportFault("GetDocumentTree", ex, sessiondata);
			}
			return tree;
		}

		/// <summary>
		/// Stores user.marks, to which the caller has added docnum.
		/// </summary>
		public static bool MarkDocument(SessionData sessiondata, int docnum)
		{
			return StoreMarks(sessiondata, "MarkDocument");
		}

		// Stores user.marks as it is now, as the "marks" property of the user; where names the
		// caller in a fault report. False on failure.
		private static bool StoreMarks(SessionData sessiondata, string where)
		{
			try
			{
				new ObjectProxy().setProperty(sessiondata.sessionId, sessiondata.user.ezid, "marks",
					Util.ArrayListToCommaSeparatedString(sessiondata.user.marks));
				return true;
			}
			catch (Exception ex)
			{
				ReportFault(where, ex, sessiondata);
			}
			return false;
		}

		/// <summary>
		/// A short EARL for url, or null.
		/// </summary>
		public static string CreateURL(SessionData sessiondata, string url, string key)
		{
			try
			{
				return new EarlProxy().create(sessiondata.sessionId, url, key);
			}
			catch (Exception ex)
			{
				ReportFault("CreateURL", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// Starts a search whose hits are then fetched with fetchData. obj is not used here;
		/// queryByObject searches within an object. Null on failure.
		/// </summary>
		public static QueryData query(SessionData sessiondata, short type, string subject, int thread, string creator, string parentcreator, string obj, string content, long created0, long created1, long updated0, long updated1, short order)
		{
			try
			{
				return new DocumentProxy().query(sessiondata.sessionId, type, subject, thread, creator, parentcreator, content, created0, created1, updated0, updated1, order);
			}
			catch (Exception ex)
			{
				ReportFault("query", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// As query, limited to the texts linked to obj with any receiver type ("" = texts with
		/// no receivers). updated0 and updated1 have no counterpart in the backend call.
		/// </summary>
		public static QueryData queryByObject(SessionData sessiondata, short type, string subject, int thread, string creator, string parentcreator, string obj, string content, long created0, long created1, long updated0, long updated1, short order)
		{
			try
			{
				return new DocumentProxy().queryByObject(sessiondata.sessionId, obj, -1, type, subject, thread, creator, parentcreator, content, 0, 0, created0, created1, order);
			}
			catch (Exception ex)
			{
				ReportFault("queryByObject", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// The next limit hits of the session's last search; empty when they are used up, null
		/// on failure.
		/// </summary>
		public static DocumentData[] fetchData(SessionData sessiondata, int limit)
		{
			try
			{
				DocumentData[] dd = new DocumentProxy().fetchData(sessiondata.sessionId, limit);
				if (dd == null)
				{
					return new DocumentData[0];
				}
				return dd;
			}
			catch (Exception ex)
			{
				ReportFault("fetchData", ex, sessiondata);
			}
			return null;
		}

		// Deleting texts, receivers and marks.

		/// <summary>
		/// Deletes a text. Returns 0 on success, -1 on failure.
		/// </summary>
		public static int DeleteDocument(SessionData sessiondata, int docnum)
		{
			try
			{
				new DocumentProxy().drop(sessiondata.sessionId, docnum);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("DeleteDocument", ex, sessiondata);
				return -1;
			}
		}

		/// <summary>
		/// Removes a receiver link of the given type from a text; the reverse of AddReceiver.
		/// Returns 0 on success, -1 on failure.
		/// </summary>
		public static int RemoveReceiver(SessionData sessiondata, int docnum, string ezid, int type)
		{
			try
			{
				new DocumentProxy().unlink(sessiondata.sessionId, docnum, new string[] { ezid }, (short)type, 0);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("RemoveReceiver", ex, sessiondata);
				return -1;
			}
		}

		/// <summary>
		/// The caller has already taken the number off user.marks; the list is stored as it is
		/// now.
		/// </summary>
		public static bool UnmarkDocument(SessionData sessiondata, int docnum)
		{
			return StoreMarks(sessiondata, "UnmarkDocument");
		}

		// The user's EARLs.

		/// <summary>
		/// The user's EARLs, oldest first; null on failure.
		/// </summary>
		public static EarlDataRec[] GetURLList(SessionData sessiondata)
		{
			try
			{
				EarlData[] list = new EarlProxy().list(sessiondata.sessionId);
				if (list == null)
				{
					return new EarlDataRec[0];
				}
				EarlDataRec[] result = new EarlDataRec[list.Length];
				for (int i = 0; i < list.Length; i++)
				{
					result[i].accessed = list[i].accessed;
					result[i].accesses = list[i].accesses;
					result[i].created = list[i].created;
					result[i].earl = list[i].earl;
					result[i].url = list[i].url;
				}
				return result;
			}
			catch (Exception ex)
			{
				ReportFault("GetURLList", ex, sessiondata);
			}
			return null;
		}

		#endregion

		#region Feedback and polls

		/// <summary>
		/// A puck (positive) or diss from the user with value points. 0 on success, -1 on
		/// failure.
		/// </summary>
		public static int SetDocumentFeedback(SessionData sessiondata, int docnum, bool positive, short value)
		{
			try
			{
				new DocumentProxy().link(sessiondata.sessionId, docnum, new string[] {sessiondata.user.ezid},
					positive ? LINK_FEEDBACK_POSITIVE : LINK_FEEDBACK_NEGATIVE, value, 0);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("SetDocumentFeedback", ex, sessiondata);
			}
			return -1;
		}

		/// <summary>
		/// Who pucked (value > 0) and dissed (value < 0) the text, or null if nobody did.
		/// </summary>
		public static FeedbackItem[] GetFeedback(SessionData sessiondata, int docnum)
		{
			try
			{
				DocumentProxy dp = new DocumentProxy();
				ArrayList items = new ArrayList();
				foreach (short type in new short[] {LINK_FEEDBACK_POSITIVE, LINK_FEEDBACK_NEGATIVE})
				{
					DocumentObjectData[] links = dp.getLinkList(sessiondata.sessionId, docnum, type);
					if (links == null)
					{
						continue;
					}
					foreach (DocumentObjectData link in links)
					{
						FeedbackItem item = new FeedbackItem();
						item.value = type == LINK_FEEDBACK_POSITIVE ? link.tag : -link.tag;
						item.date = Util.UnixTimeToDateTime(link.created);
						item.ezid = link.ezid;
						items.Add(item);
					}
				}
				if (items.Count == 0)
				{
					return null;
				}
				return (FeedbackItem[])items.ToArray(typeof(FeedbackItem));
			}
			catch (Exception ex)
			{
				ReportFault("GetFeedback", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// Texts with pucks (type 0) or disses (type 1) from the last days days, all when days
		/// is 0. Null when there are none.
		/// </summary>
		public static FeedbackData[] GetFeedbackList(SessionData sessiondata, short type, int days, int limit)
		{
			long created0 = 0;
			if (days > 0)
			{
				created0 = Util.DateTimeToUnixTime(DateTime.Now.AddDays(-days));
			}
			return FetchFeedbackList(sessiondata, type, created0, 0, limit);
		}

		public static FeedbackData[] GetFeedbackList(SessionData sessiondata, int type, DateTime from, DateTime to, int limit)
		{
			return FetchFeedbackList(sessiondata, (short)type, Util.DateTimeToUnixTime(from), Util.DateTimeToUnixTime(to), limit);
		}

		private static FeedbackData[] FetchFeedbackList(SessionData sessiondata, short type, long created0, long created1, int limit)
		{
			try
			{
				FeedbackData[] list = new DocumentProxy().getFeedbackList(sessiondata.sessionId, type, created0, created1, limit);
				if (list == null || list.Length == 0)
				{
					return null;
				}
				return list;
			}
			catch (Exception ex)
			{
				ReportFault("GetFeedbackList", ex, sessiondata);
			}
			return null;
		}

		/// <summary>
		/// Stores the user's answers to a poll. 0 on success, -1 on failure.
		/// </summary>
		public static int Vote(SessionData sessiondata, int docnum, string[] answers)
		{
			try
			{
				new DocumentProxy().addVoteList(sessiondata.sessionId, docnum, answers);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("Vote", ex, sessiondata);
			}
			return -1;
		}

		/// <summary>
		/// True also when it cannot be found out, so the reader is not asked again.
		/// </summary>
		public static bool HasVoted(SessionData sessiondata, int docnum)
		{
			try
			{
				return new DocumentProxy().hasVoted(sessiondata.sessionId, docnum);
			}
			catch (Exception ex)
			{
				ReportFault("HasVoted", ex, sessiondata);
			}
			return true;
		}

		// Poll results.

		/// <summary>
		/// The answers to a poll, one array per voter; null on failure.
		/// </summary>
		public static string[][] GetVoteLists(SessionData sessiondata, int docnum)
		{
			try
			{
				StringArray[] lists = new DocumentProxy().getVoteLists(sessiondata.sessionId, docnum);
				if (lists == null)
				{
					return new string[0][];
				}
				string[][] result = new string[lists.Length][];
				for (int i = 0; i < lists.Length; i++)
				{
					result[i] = (lists[i].strings == null) ? new string[0] : lists[i].strings;
				}
				return result;
			}
			catch (Exception ex)
			{
				ReportFault("GetVoteLists", ex, sessiondata);
			}
			return null;
		}

		#endregion
	}
}
