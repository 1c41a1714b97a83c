using System;
using System.Collections;
using System.Text;
using RalsaTec.Soap;

namespace RalsaTec
{
	/// <summary>
	/// The data layer. Every call to the backend goes through a new proxy from src/Soap. This part
	/// holds sessions, error reporting, users, names and types, permissions, cache clearing and the
	/// activity list; conferences, unread texts, documents and feedback are in
	/// DbConferencesAndDocuments.cs.
	/// Inside Db the names SoapException and WebException are the reporters below, so the
	/// exception types are always spelled in full.
	/// </summary>
	public static partial class Db
	{
		// Object-to-object link types: user -> conference membership (sort = priority, the
		// mailbox first) and conference -> user rights (permission = the explicit rights).
		private const short USERLINK_MEMBER = 1;
		private const short USERLINK_RIGHTS = 2;

		// The fault string the backend answers with when a session key is not valid.
		private const string FAULT_INVALIDSESSION = "INVALIDSESSION";

		#region Sessions

		/// <summary>
		/// Returns the new session key, or BADPASSWORD, NOSERVER or GENERALFAILURE.
		/// </summary>
		public static string CreateConnection(string sysname, string password)
		{
			try
			{
				string key = new SessionProxy().create(sysname, password);
				if (key == null || key == "")
				{
					return "BADPASSWORD";
				}
				return key;
			}
			catch (System.Web.Services.Protocols.SoapException ex)
			{
				SoapException("CreateConnection", ex);
				return "BADPASSWORD";
			}
			catch (System.Net.WebException ex)
			{
				WebException("CreateConnection", ex);
				return "NOSERVER";
			}
			catch (Exception ex)
			{
				GeneralException("CreateConnection", ex);
				return "GENERALFAILURE";
			}
		}

		/// <summary>
		/// The cleaner marks dead sessions "INVALID"; those have nothing left to drop.
		/// </summary>
		public static void CloseConnection(string sessionId)
		{
			if (sessionId == null || sessionId == "INVALID")
			{
				return;
			}
			try
			{
				new SessionProxy().drop(sessionId);
			}
			catch (Exception ex)
			{
				ReportFault("CloseConnection", ex, null);
			}
		}

		/// <summary>
		/// Returns the keys that are still valid, or null when the backend could not be asked.
		/// </summary>
		public static string[] KeepAlive(string[] sessions)
		{
			try
			{
				return new SessionProxy().validate(sessions);
			}
			catch (Exception ex)
			{
				ReportFault("KeepAlive", ex, null);
				return null;
			}
		}

		/// <summary>
		/// The user's open session keys; null when there is nothing to tell (also for a wrong
		/// password). logindate is the start of the newest of them.
		/// </summary>
		public static string[] GetKeyList(string sysname, string password, out string logindate)
		{
			logindate = "";
			try
			{
				SessionKeyData[] keys = new SessionProxy().query(sysname, password);
				if (keys == null)
				{
					return null;
				}
				string[] result = new string[keys.Length];
				long newest = 0;
				for (int i = 0; i < keys.Length; i++)
				{
					result[i] = keys[i].key;
					newest = Math.Max(newest, keys[i].created);
				}
				if (newest > 0)
				{
					logindate = Util.UnixTimeToDateTime(newest).ToString();
				}
				return result;
			}
			catch (Exception ex)
			{
				ReportFault("GetKeyList", ex, null);
				return null;
			}
		}

		/// <summary>
		/// Creates a user (display name, login name, password) through a session of the account
		/// named in the ini. The new user's mailbox becomes its first membership.
		/// </summary>
		public static bool CreateUser(string realname, string loginname, string password)
		{
			string session = null;
			try
			{
				session = new SessionProxy().create(Config.UserCreationUsername, Config.UserCreationPassword);
				ObjectProxy op = new ObjectProxy();
				string[] found = op.find(session, (short)DbTypes.USER, null, loginname, null, null, 0, 0, 0, 0);
				if (found != null && found.Length > 0)
				{
					return false;
				}
				string root = op.getRoot(session).ezid;
				string ezid = op.create(session, (short)DbTypes.USER, realname, loginname, password, (short)Permission.WRITE, root);
				op.link(session, ezid, ezid, USERLINK_MEMBER, 0);
				ClearUsernameCache(null);
				return true;
			}
			catch (Exception ex)
			{
				ReportFault("CreateUser", ex, null);
				return false;
			}
			finally
			{
				CloseConnection(session);
			}
		}

		#endregion

		#region Error reporters

		public static void SoapException(string where, System.Web.Services.Protocols.SoapException ex)
		{
			SoapException(where, ex, null);
		}

		/// <summary>
		/// A fault telling that the session key is not valid sets nosession, so the Client offers
		/// a reconnect after the command.
		/// </summary>
		public static void SoapException(string where, System.Web.Services.Protocols.SoapException ex, SessionData sessiondata)
		{
			WriteFault(where, "SoapException", ex.Message + " (" + ex.Code + ")", ex.ToString());
			if (sessiondata != null && ex.Message != null && ex.Message.IndexOf(FAULT_INVALIDSESSION) >= 0)
			{
				sessiondata.nosession = true;
			}
		}

		public static void WebException(string where, System.Net.WebException ex)
		{
			WebException(where, ex, null);
		}

		public static void WebException(string where, System.Net.WebException ex, SessionData sessiondata)
		{
			WriteFault(where, "WebException", ex.Status + ": " + ex.Message, ex.ToString());
		}

		public static void GeneralException(string where, Exception ex)
		{
			GeneralException(where, ex, null);
		}

		public static void GeneralException(string where, Exception ex, SessionData sessiondata)
		{
			WriteFault(where, "Exception", ex.Message, ex.ToString());
		}

		/// <summary>
		/// One line on the console, the whole exception in the log file.
		/// </summary>
		private static void WriteFault(string where, string kind, string message, string details)
		{
			try
			{
				Console.WriteLine("{0} Db.{1}: {2} {3}", Util.LogDate(), where, kind, message);
				Util.Log("Db." + where + ": " + details);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Hands an exception caught in Db to the reporter of its kind.
		/// </summary>
		private static void ReportFault(string where, Exception ex, SessionData sessiondata)
		{
			if (ex is System.Web.Services.Protocols.SoapException)
			{
				SoapException(where, (System.Web.Services.Protocols.SoapException)ex, sessiondata);
			}
			else if (ex is System.Net.WebException)
			{
				WebException(where, (System.Net.WebException)ex, sessiondata);
			}
			else
			{
				GeneralException(where, ex, sessiondata);
			}
		}

		#endregion

		#region Users

		/// <summary>
		/// The logged-in user. Also restores the stored terminal settings into userio and records
		/// this login (lastlogin, nLogins); lastlogout keeps the previous logout.
		/// </summary>
		public static User GetUser(SessionData sessiondata, bool b)
		{
			try
			{
				string ezid = new SessionProxy().get(sessiondata.sessionId).ezid;
				Hashtable props;
				User user = LoadUser(sessiondata, ezid, out props);

				IUserIO userio = sessiondata.userio;
				if (props["charset"] != null)
				{
					userio.charset = PropInt(props, "charset", userio.charset);
				}
				if (props["autosize"] != null)
				{
					userio.autosize = (string)props["autosize"] == "1";
				}
				if (!userio.autosize && user.terminalwidth > 0)
				{
					userio.width = user.terminalwidth;
					userio.height = user.terminalheight;
				}
				if (user.terminaltype > 0)
				{
					userio.terminalType = user.terminaltype;
				}
				userio.spaceequalsenter = user.Flag(User.f_space_equals_enter);

				user.nLogins++;
				new ObjectProxy().setPropertyList(sessiondata.sessionId, ezid, new XPropertyData[] {
					UserProp("lastlogin", DateProp(DateTime.Now)),
					UserProp("nlogins", user.nLogins.ToString()) });
				return user;
			}
			catch (Exception ex)
			{
				ReportFault("GetUser", ex, sessiondata);
				return null;
			}
		}

		/// <summary>
		/// Another user, as stored.
		/// </summary>
		public static User GetUser(SessionData sessiondata, string ezid, bool b)
		{
			try
			{
				Hashtable props;
				return LoadUser(sessiondata, ezid, out props);
			}
			catch (Exception ex)
			{
				ReportFault("GetUser", ex, sessiondata);
				return null;
			}
		}

		/// <summary>
		/// Reads the user object, its properties and its memberships. Settings that are not
		/// stored keep the defaults of the User constructor.
		/// </summary>
		private static User LoadUser(SessionData sessiondata, string ezid, out Hashtable props)
		{
			string session = sessiondata.sessionId;
			ObjectProxy op = new ObjectProxy();
			ObjectData od = op.get(session, ezid);
			User user = new User();
			user.ezid = od.ezid;
			user.name = od.name;
			user.sysname = od.sysname;
			user.creator = od.creator;
			user.parent = od.parent;
			user.children = od.childcount;
			user.created = Util.UnixTimeToDateTime(od.created);
			user.updated = Util.UnixTimeToDateTime(od.updated);

			props = new Hashtable();
			XPropertyData[] list = op.getPropertyList(session, ezid);
			if (list != null)
			{
				foreach (XPropertyData p in list)
				{
					props[p.sysname] = p.value;
				}
			}

			string v = (string)props["flags"];
			if (v != null)
			{
				for (int i = 0; i < v.Length && i < User.MAX_FLAGS; i++)
				{
					if (v[i] == '1')
					{
						user.SetFlag(i);
					}
					else
					{
						user.ClearFlag(i);
					}
				}
			}

			// name:content pairs, each part base64, separated by commas.
			v = (string)props["aliases"];
			if (v != null && v != "")
			{
				string[] pairs = v.Split(',');
				user.aliases = new Alias[pairs.Length];
				for (int i = 0; i < pairs.Length; i++)
				{
					string[] nc = pairs[i].Split(':');
					user.aliases[i].name = TranslateKey.decodeBase64(nc[0]);
					user.aliases[i].content = TranslateKey.decodeBase64(nc[1]);
				}
			}

			v = (string)props["filters"];
			if (v != null)
			{
				user.filtermanager.Add(v);
			}

			ObjectLinkData[] links = op.getChildLinkList(session, ezid, USERLINK_MEMBER);
			if (links != null)
			{
				int[] order = new int[links.Length];
				for (int i = 0; i < links.Length; i++)
				{
					order[i] = links[i].sort;
				}
				Array.Sort(order, links);
				user.members = new string[links.Length];
				for (int i = 0; i < links.Length; i++)
				{
					user.members[i] = links[i].ezid;
				}
			}

			v = (string)props["marks"];
			if (v != null && v != "")
			{
				user.marks = new ArrayList(Util.CommaSeparatedStringToIntArray(v));
			}
			v = (string)props["drafts"];
			if (v != null && v != "")
			{
				user.drafts = Util.CommaSeparatedStringToIntArray(v);
			}

			v = (string)props["tks"];
			if (v != null && v != "")
			{
				user.tks = TranslateKey.decodeString(TranslateKey.decodeBase64(v));
			}

			user.presentation = PropInt(props, "presentation", user.presentation);
			user.note = PropInt(props, "note", user.note);
			user.startupcommands = PropInt(props, "startupcommands", user.startupcommands);

			user.lastlogin = PropDate(props, "lastlogin", user.lastlogin);
			user.lastlogout = PropDate(props, "lastlogout", user.lastlogout);
			user.lastconfcreateddate = PropDate(props, "lastconfcreateddate", user.lastconfcreateddate);

			user.nLogins = PropInt(props, "nlogins", user.nLogins);
			user.nRead = PropInt(props, "nread", user.nRead);
			user.nWritten = PropInt(props, "nwritten", user.nWritten);
			user.nSayLines = PropInt(props, "nsaylines", user.nSayLines);
			user.nYellLines = PropInt(props, "nyelllines", user.nYellLines);
			user.nQuestionaires = PropInt(props, "nquestionaires", user.nQuestionaires);
			user.confscreatedtoday = PropInt(props, "confscreatedtoday", user.confscreatedtoday);

			user.activitySortOrder = PropInt(props, "activitysortorder", user.activitySortOrder);
			user.conferenceSortOrder = PropInt(props, "conferencesortorder", user.conferenceSortOrder);
			user.idleTimeout = PropInt(props, "idletimeout", user.idleTimeout);
			user.idleFilter = PropInt(props, "idlefilter", user.idleFilter);

			user.posFeedbackString = PropString(props, "posfeedbackstring", user.posFeedbackString);
			user.negFeedbackString = PropString(props, "negfeedbackstring", user.negFeedbackString);
			user.prompt = PropString(props, "prompt", user.prompt);
			user.address1 = PropString(props, "address1", user.address1);
			user.address2 = PropString(props, "address2", user.address2);
			user.address3 = PropString(props, "address3", user.address3);
			user.address4 = PropString(props, "address4", user.address4);
			user.phone1 = PropString(props, "phone1", user.phone1);
			user.phone2 = PropString(props, "phone2", user.phone2);
			user.phone3 = PropString(props, "phone3", user.phone3);
			user.email1 = PropString(props, "email1", user.email1);
			user.email2 = PropString(props, "email2", user.email2);
			user.homepage = PropString(props, "homepage", user.homepage);
			user.organisation = PropString(props, "organisation", user.organisation);

			user.terminalwidth = PropInt(props, "terminalwidth", user.terminalwidth);
			user.terminalheight = PropInt(props, "terminalheight", user.terminalheight);
			user.textwidth = PropInt(props, "textwidth", user.textwidth);
			user.terminaltype = PropInt(props, "terminaltype", user.terminaltype);

			user.colorScheme = PropInt(props, "colorscheme", user.colorScheme);
			if (user.colorScheme == Colorscheme.SCHEME_BOLD)
			{
				user.colors = new BoldColorscheme();
			}
			return user;
		}

		private static int PropInt(Hashtable props, string name, int def)
		{
			string v = (string)props[name];
			if (v == null || v == "")
			{
				return def;
			}
			return Util.StringToInt(v);
		}

		private static string PropString(Hashtable props, string name, string def)
		{
			string v = (string)props[name];
			return v == null ? def : v;
		}

		private static DateTime PropDate(Hashtable props, string name, DateTime def)
		{
			string v = (string)props[name];
			if (v == null || v == "")
			{
				return def;
			}
			return Util.UnixTimeToDateTime(Convert.ToInt64(v));
		}

		/// <summary>
		/// A time that was never set is stored as "".
		/// </summary>
		private static string DateProp(DateTime t)
		{
			if (t == DateTime.MinValue)
			{
				return "";
			}
			return Util.DateTimeToUnixTime(t).ToString();
		}

		private static XPropertyData UserProp(string name, string value)
		{
			XPropertyData p = new XPropertyData();
			p.sysname = name;
			p.value = value;
			return p;
		}

		/// <summary>
		/// Stores every setting of the logged-in user, the terminal settings of userio included,
		/// and the priority order of the memberships.
		/// </summary>
		public static void SaveUser(SessionData sessiondata)
		{
			try
			{
				User user = sessiondata.user;
				IUserIO userio = sessiondata.userio;
				user.terminalwidth = userio.width;
				user.terminalheight = userio.height;
				user.terminaltype = userio.terminalType;

				StringBuilder flags = new StringBuilder(User.MAX_FLAGS);
				for (int i = 0; i < User.MAX_FLAGS; i++)
				{
					flags.Append(user.TestFlag(i) ? '1' : '0');
				}

				StringBuilder aliases = new StringBuilder();
				for (int i = 0; i < user.aliases.Length; i++)
				{
					aliases.Append((i == 0 ? "" : ",") + TranslateKey.encodeBase64(user.aliases[i].name)
						+ ":" + TranslateKey.encodeBase64(user.aliases[i].content));
				}

				XPropertyData[] props = new XPropertyData[] {
					UserProp("flags", flags.ToString()),
					UserProp("aliases", aliases.ToString()),
					UserProp("filters", user.filtermanager.ToString()),
					UserProp("marks", Util.ArrayListToCommaSeparatedString(user.marks)),
					UserProp("drafts", Util.IntArrayToCommaSeparatedString(user.drafts)),
					UserProp("tks", TranslateKey.encodeBase64(TranslateKey.encodeTranslateKeyStructToString(user.tks))),
					UserProp("presentation", user.presentation.ToString()),
					UserProp("note", user.note.ToString()),
					UserProp("startupcommands", user.startupcommands.ToString()),
					UserProp("lastlogin", DateProp(user.lastlogin)),
					UserProp("lastlogout", DateProp(user.lastlogout)),
					UserProp("lastconfcreateddate", DateProp(user.lastconfcreateddate)),
					UserProp("nlogins", user.nLogins.ToString()),
					UserProp("nread", user.nRead.ToString()),
					UserProp("nwritten", user.nWritten.ToString()),
					UserProp("nsaylines", user.nSayLines.ToString()),
					UserProp("nyelllines", user.nYellLines.ToString()),
					UserProp("nquestionaires", user.nQuestionaires.ToString()),
					UserProp("confscreatedtoday", user.confscreatedtoday.ToString()),
					UserProp("activitysortorder", user.activitySortOrder.ToString()),
					UserProp("conferencesortorder", user.conferenceSortOrder.ToString()),
					UserProp("idletimeout", user.idleTimeout.ToString()),
					UserProp("idlefilter", user.idleFilter.ToString()),
					UserProp("posfeedbackstring", user.posFeedbackString),
					UserProp("negfeedbackstring", user.negFeedbackString),
					UserProp("prompt", user.prompt),
					UserProp("address1", user.address1),
					UserProp("address2", user.address2),
					UserProp("address3", user.address3),
					UserProp("address4", user.address4),
					UserProp("phone1", user.phone1),
					UserProp("phone2", user.phone2),
					UserProp("phone3", user.phone3),
					UserProp("email1", user.email1),
					UserProp("email2", user.email2),
					UserProp("homepage", user.homepage),
					UserProp("organisation", user.organisation),
					UserProp("terminalwidth", user.terminalwidth.ToString()),
					UserProp("terminalheight", user.terminalheight.ToString()),
					UserProp("textwidth", user.textwidth.ToString()),
					UserProp("terminaltype", user.terminaltype.ToString()),
					UserProp("charset", userio.charset.ToString()),
					UserProp("autosize", userio.autosize ? "1" : "0"),
					UserProp("colorscheme", user.colorScheme.ToString()) };

				ObjectProxy op = new ObjectProxy();
				op.setPropertyList(sessiondata.sessionId, user.ezid, props);
				op.setChildLinkList(sessiondata.sessionId, user.ezid, user.members, USERLINK_MEMBER, 0);
			}
			catch (Exception ex)
			{
				ReportFault("SaveUser", ex, sessiondata);
			}
		}

		/// <summary>
		/// Returns 0 when the password was changed.
		/// </summary>
		public static int SetPassword(SessionData sessiondata, string ezid, string oldpassword, string newpassword)
		{
			try
			{
				new ObjectProxy().setPassword(sessiondata.sessionId, ezid, newpassword, oldpassword);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("SetPassword", ex, sessiondata);
				return -1;
			}
		}

		public static int SetPassword(SessionData sessiondata, string oldpassword, string newpassword)
		{
			return SetPassword(sessiondata, sessiondata.user.ezid, oldpassword, newpassword);
		}

		/// <summary>
		/// Users by their latest login, newest first; count 0 gives all of them.
		/// </summary>
		public static LastLoggedInRec[] GetLastLoggedIn(SessionData sessiondata, int count)
		{
			try
			{
				PropertyObjectData[] list = new ObjectProxy().getPropertyObjectList(sessiondata.sessionId, (short)DbTypes.USER, "lastlogin");
				ArrayList recs = new ArrayList();
				ArrayList times = new ArrayList();
				if (list != null)
				{
					foreach (PropertyObjectData p in list)
					{
						if (p.value == null || p.value == "")
						{
							continue;
						}
						LastLoggedInRec rec = new LastLoggedInRec();
						rec.name = NameFromId(sessiondata, p.ezid);
						rec.date = Util.UnixTimeToDateTime(Convert.ToInt64(p.value));
						recs.Add(rec);
						times.Add(rec.date);
					}
				}
				LastLoggedInRec[] result = (LastLoggedInRec[])recs.ToArray(typeof(LastLoggedInRec));
				Array.Sort(times.ToArray(), result);
				Array.Reverse(result);
				if (count > 0 && count < result.Length)
				{
					LastLoggedInRec[] first = new LastLoggedInRec[count];
					Array.Copy(result, first, count);
					result = first;
				}
				return result;
			}
			catch (Exception ex)
			{
				ReportFault("GetLastLoggedIn", ex, sessiondata);
				return null;
			}
		}

		public static ParseItem GetRootObject(SessionData sessiondata)
		{
			ParseItem item = new ParseItem();
			try
			{
				ObjectData root = new ObjectProxy().getRoot(sessiondata.sessionId);
				item.name = root.name;
				item.ezid = root.ezid;
				item.type = root.type;
			}
			catch (Exception ex)
			{
				ReportFault("GetRootObject", ex, sessiondata);
			}
			return item;
		}

		/// <summary>
		/// The system-wide values are properties of the root object.
		/// </summary>
		public static SystemValues GetSystemValues(SessionData sessiondata)
		{
			SystemValues values = new SystemValues();
			try
			{
				XPropertyData[] list = new ObjectProxy().getPropertyList(sessiondata.sessionId, sessiondata.rootobject.ezid);
				Hashtable props = new Hashtable();
				if (list != null)
				{
					foreach (XPropertyData p in list)
					{
						props[p.sysname] = p.value;
					}
				}
				values.userNoteEZID = (string)props["usernote"];
				values.confNoteEzId = (string)props["confnote"];
				values.userPresentatationEZID = (string)props["userpresentation"];
				values.confPresentationEZID = (string)props["confpresentation"];
				values.confCreationRatio = PropInt(props, "confcreationratio", 0);
			}
			catch (Exception ex)
			{
				ReportFault("GetSystemValues", ex, sessiondata);
			}
			return values;
		}

		/// <summary>
		/// Fills the user name cache and this session's conference name and permission caches.
		/// </summary>
		public static void LoadAllObjectInfo(SessionData sessiondata)
		{
			LoadNameCaches(sessiondata);
		}

		#endregion

		#region Names and types

		/// <summary>
		/// Loads the caches that are marked as not loaded (version -1).
		/// </summary>
		private static void LoadNameCaches(SessionData sessiondata)
		{
			try
			{
				DbCache cache = DbCache.getInstance();
				if (cache.usernameversion == -1)
				{
					SimpleObjectData[] users = new ObjectProxy().getSimpleByType(sessiondata.sessionId, (short)DbTypes.USER);
					lock (cache)
					{
						cache.usernamecache.Clear();
						if (users != null)
						{
							foreach (SimpleObjectData o in users)
							{
								cache.usernamecache[o.ezid] = o.name;
							}
						}
						cache.usernameversion = 0;
					}
				}
				if (sessiondata.confnameversion == -1)
				{
					SimpleObjectData[] confs = new ObjectProxy().getSimpleByType(sessiondata.sessionId, (short)DbTypes.CONFERENCE);
					lock (sessiondata.confnamecache)
					{
						sessiondata.confnamecache.Clear();
						if (confs != null)
						{
							foreach (SimpleObjectData o in confs)
							{
								// Conferences the user may not even know of are left out.
								if ((o.permission1 & (int)ConferenceAccess.STATUS_PERMISSION) != 0)
								{
									sessiondata.confnamecache[o.ezid] = o.name;
								}
							}
						}
						sessiondata.confnameversion = 0;
					}
					if (confs != null)
					{
						lock (sessiondata.permissioncache)
						{
							foreach (SimpleObjectData o in confs)
							{
								sessiondata.permissioncache[o.ezid] = (int)o.permission1;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ReportFault("LoadNameCaches", ex, sessiondata);
			}
		}

		/// <summary>
		/// Fetches an object that is not in the name caches and remembers its name there. null if
		/// it cannot be fetched.
		/// </summary>
		private static ObjectData FetchObject(SessionData sessiondata, string ezid)
		{
			try
			{
				ObjectData od = new ObjectProxy().get(sessiondata.sessionId, ezid);
				if (od == null)
				{
					return null;
				}
				if (od.type == DbTypes.USER)
				{
					DbCache cache = DbCache.getInstance();
					lock (cache)
					{
						cache.usernamecache[ezid] = od.name;
					}
				}
				else if (od.type == DbTypes.CONFERENCE && (od.permission1 & (int)ConferenceAccess.STATUS_PERMISSION) != 0)
				{
					lock (sessiondata.confnamecache)
					{
						sessiondata.confnamecache[ezid] = od.name;
					}
				}
				return od;
			}
			catch (Exception ex)
			{
				ReportFault("FetchObject", ex, sessiondata);
				return null;
			}
		}

		/// <summary>
		/// Never null: "" for no id, the address itself for an e-mail address, "&lt;Okänt namn&gt;"
		/// for an id the backend does not know.
		/// </summary>
		public static string NameFromId(SessionData sessiondata, string id)
		{
			if (id == null || id == "")
			{
				return "";
			}
			if (id.IndexOf('@') >= 0)
			{
				return id;
			}
			LoadNameCaches(sessiondata);
			DbCache cache = DbCache.getInstance();
			lock (cache)
			{
				if (cache.usernamecache.ContainsKey(id))
				{
					return (string)cache.usernamecache[id];
				}
			}
			lock (sessiondata.confnamecache)
			{
				if (sessiondata.confnamecache.ContainsKey(id))
				{
					return (string)sessiondata.confnamecache[id];
				}
			}
			ObjectData od = FetchObject(sessiondata, id);
			if (od == null || od.name == null)
			{
				return "<Okänt namn>";
			}
			return od.name;
		}

		/// <summary>
		/// With asMailbox set a mailbox is named as one, seen from the logged-in user.
		/// </summary>
		public static string NameFromId(SessionData sessiondata, string id, bool asMailbox)
		{
			return NameFromId(sessiondata, id, null, asMailbox);
		}

		/// <summary>
		/// With asMailbox set a mailbox is named as one: "sin brevlåda" when it belongs to userid,
		/// "din brevlåda" when it is the logged-in user's, otherwise after its owner.
		/// </summary>
		public static string NameFromId(SessionData sessiondata, string id, string userid, bool asMailbox)
		{
			if (!asMailbox || !IsUserEzid(sessiondata, id))
			{
				return NameFromId(sessiondata, id);
			}
			if (id == userid)
			{
				return "sin brevlåda";
			}
			if (id == sessiondata.user.ezid)
			{
				return "din brevlåda";
			}
			string name = NameFromId(sessiondata, id);
			if (name.EndsWith("s") || name.EndsWith("x") || name.EndsWith("z"))
			{
				return name + " brevlåda";
			}
			return name + "s brevlåda";
		}

		/// <summary>
		/// The ezid of the user or conference with exactly this name (any case), or null.
		/// </summary>
		public static string IdFromName(SessionData sessiondata, string name)
		{
			foreach (ParseItem item in GetUserNames(sessiondata))
			{
				if (String.Compare(item.name, name, true) == 0)
				{
					return item.ezid;
				}
			}
			foreach (ParseItem item in GetConferenceNames(sessiondata))
			{
				if (String.Compare(item.name, name, true) == 0)
				{
					return item.ezid;
				}
			}
			try
			{
				string[] found = new ObjectProxy().find(sessiondata.sessionId, 0, name, null, null, null, 0, 0, 0, 0);
				if (found != null && found.Length > 0)
				{
					return found[0];
				}
			}
			catch (Exception ex)
			{
				ReportFault("IdFromName", ex, sessiondata);
			}
			return null;
		}

		public static ArrayList ResolveNameFromArrayList(SessionData sessiondata, ArrayList ezids)
		{
			ArrayList names = new ArrayList();
			foreach (string ezid in ezids)
			{
				names.Add(NameFromId(sessiondata, ezid));
			}
			return names;
		}

		/// <summary>
		/// All users; never null.
		/// </summary>
		public static ParseItem[] GetUserNames(SessionData sessiondata)
		{
			LoadNameCaches(sessiondata);
			DbCache cache = DbCache.getInstance();
			lock (cache)
			{
				return CacheToItems(cache.usernamecache, DbTypes.USER);
			}
		}

		/// <summary>
		/// The users that are logged in now; never null.
		/// </summary>
		public static ParseItem[] GetActiveUserNames(SessionData sessiondata)
		{
			ActivityEntry[] online = Util.removeDuplicateUsersFromActivityList(GetOnlineUsers(sessiondata, false));
			ParseItem[] items = new ParseItem[online.Length];
			for (int i = 0; i < online.Length; i++)
			{
				items[i].ezid = online[i].userid;
				items[i].name = NameFromId(sessiondata, online[i].userid);
				items[i].type = DbTypes.USER;
			}
			return items;
		}

		/// <summary>
		/// The conferences this user may know of; never null.
		/// </summary>
		public static ParseItem[] GetConferenceNames(SessionData sessiondata)
		{
			LoadNameCaches(sessiondata);
			lock (sessiondata.confnamecache)
			{
				return CacheToItems(sessiondata.confnamecache, DbTypes.CONFERENCE);
			}
		}

		private static ParseItem[] CacheToItems(Hashtable names, int type)
		{
			ParseItem[] items = new ParseItem[names.Count];
			int i = 0;
			foreach (DictionaryEntry e in names)
			{
				items[i].ezid = (string)e.Key;
				items[i].name = (string)e.Value;
				items[i].type = type;
				i++;
			}
			return items;
		}

		/// <summary>
		/// The receivers of a text, for names that refer to one of them; empty without a header.
		/// </summary>
		public static ParseItem[] GetHeaderNames(SessionData sessiondata, Header header)
		{
			if (header == null)
			{
				return new ParseItem[0];
			}
			ParseItem[] items = new ParseItem[header.receivers.Count];
			for (int i = 0; i < items.Length; i++)
			{
				Receiver r = (Receiver)header.receivers[i];
				items[i].ezid = r.id;
				items[i].name = r.smtp ? r.id : NameFromId(sessiondata, r.id);
				items[i].type = TypeFromEzid(sessiondata, r.id);
			}
			return items;
		}

		/// <summary>
		/// The object type (DbTypes), or -1 when it is not known.
		/// </summary>
		public static int TypeFromEzid(SessionData sessiondata, string ezid)
		{
			if (ezid == null || ezid == "" || ezid.IndexOf('@') >= 0)
			{
				return -1;
			}
			LoadNameCaches(sessiondata);
			DbCache cache = DbCache.getInstance();
			lock (cache)
			{
				if (cache.usernamecache.ContainsKey(ezid))
				{
					return DbTypes.USER;
				}
			}
			lock (sessiondata.confnamecache)
			{
				if (sessiondata.confnamecache.ContainsKey(ezid))
				{
					return DbTypes.CONFERENCE;
				}
			}
			ObjectData od = FetchObject(sessiondata, ezid);
			if (od == null)
			{
				return -1;
			}
			return od.type;
		}

		public static bool IsUserEzid(SessionData sessiondata, string ezid)
		{
			return TypeFromEzid(sessiondata, ezid) == DbTypes.USER;
		}

		public static bool isUserType(SessionData sessiondata, string ezid)
		{
			return TypeFromEzid(sessiondata, ezid) == DbTypes.USER;
		}

		/// <summary>
		/// True for mailboxes and for conferences everyone may read and write.
		/// </summary>
		public static bool isOpenConferenceType(SessionData sessiondata, string ezid)
		{
			if (isUserType(sessiondata, ezid))
			{
				return true;
			}
			Conference conf = GetConference(sessiondata, ezid);
			int open = (int)ConferenceAccess.READ_PERMISSION | (int)ConferenceAccess.WRITE_PERMISSION;
			return conf != null && (conf.defaultpermission & open) == open;
		}

		#endregion

		#region Permissions

		/// <summary>
		/// True when the user's effective permission on the object holds every bit asked for.
		/// </summary>
		public static bool HasPermission(SessionData sessiondata, string ezid, int permission)
		{
			if (ezid == null || ezid == "")
			{
				return false;
			}
			object cached;
			lock (sessiondata.permissioncache)
			{
				cached = sessiondata.permissioncache[ezid];
			}
			int effective;
			if (cached != null)
			{
				effective = (int)cached;
			}
			else
			{
				ObjectData od = FetchObject(sessiondata, ezid);
				if (od == null)
				{
					return false;
				}
				effective = od.permission1;
				lock (sessiondata.permissioncache)
				{
					sessiondata.permissioncache[ezid] = effective;
				}
			}
			return (effective & permission) == permission;
		}

		public static bool HasWritePermission(SessionData sessiondata, string ezid)
		{
			return HasPermission(sessiondata, ezid, Permission.WRITE);
		}

		/// <summary>
		/// Gives a user explicit rights in a conference. Returns 0 on success.
		/// </summary>
		public static int UpdateRights(SessionData sessiondata, string conf, string userEzid, int rights)
		{
			try
			{
				new ObjectProxy().link(sessiondata.sessionId, conf, userEzid, USERLINK_RIGHTS, (short)rights);
				ClearPermissionCache(sessiondata, conf);
				return 0;
			}
			catch (Exception ex)
			{
				ReportFault("UpdateRights", ex, sessiondata);
				return -1;
			}
		}

		#endregion

		#region Cache clearing

		public static void ClearConferenceCache(SessionData sessiondata, string ezid)
		{
			DbCache cache = DbCache.getInstance();
			lock (cache)
			{
				cache.conferences.Remove(ezid);
			}
		}

		public static void ClearConfnameCache(SessionData sessiondata)
		{
			lock (sessiondata.confnamecache)
			{
				sessiondata.confnamecache.Clear();
				sessiondata.confnameversion = -1;
			}
		}

		/// <summary>
		/// The user name cache is shared by all sessions.
		/// </summary>
		public static void ClearUsernameCache(SessionData sessiondata)
		{
			DbCache cache = DbCache.getInstance();
			lock (cache)
			{
				cache.usernamecache.Clear();
				cache.usernameversion = -1;
			}
		}

		public static void ClearPermissionCache(SessionData sessiondata, string ezid)
		{
			lock (sessiondata.permissioncache)
			{
				sessiondata.permissioncache.Remove(ezid);
			}
		}

		public static void InvalidateUnreadlistCache(SessionData sessiondata)
		{
			sessiondata.unreadlistCache.Clear();
		}

		public static void InvalidateUnreadlistCache(SessionData sessiondata, string conf)
		{
			sessiondata.unreadlistCache.Remove(conf);
		}

		#endregion

		#region Activity list, prompt

		/// <summary>
		/// Everyone logged in, as a copy the caller may change. The list is shared by all sessions
		/// for ACTIVITYLIST_TTL seconds unless reload is set or an activity has changed since.
		/// Never null.
		/// </summary>
		public static ActivityEntry[] GetOnlineUsers(SessionData sessiondata, bool reload)
		{
			DbCache cache = DbCache.getInstance();
			lock (cache)
			{
				if (!reload && !ActivityList.forceReload && cache.vilkacache != null
					&& DateTime.Now < cache.lastvilkafetch.AddSeconds(Constants.ACTIVITYLIST_TTL))
				{
					cache.vilkacachehits++;
					return (ActivityEntry[])cache.vilkacache.Clone();
				}
				cache.vilkacachemisses++;
			}
			ActivityEntry[] list = sessiondata.activitylist.Get();
			if (list == null)
			{
				return new ActivityEntry[0];
			}
			lock (cache)
			{
				cache.vilkacache = list;
				cache.lastvilkafetch = DateTime.Now;
				ActivityList.forceReload = false;
			}
			return (ActivityEntry[])list.Clone();
		}

		/// <summary>
		/// The logged-in users that have been idle no longer than the user's idle filter (minutes,
		/// 0 = no filter). Never null.
		/// </summary>
		public static ActivityEntry[] GetActiveUsers(SessionData sessiondata, bool reload)
		{
			ActivityEntry[] online = GetOnlineUsers(sessiondata, reload);
			int limit = sessiondata.user.idleFilter * 60;
			if (limit <= 0)
			{
				return online;
			}
			ArrayList active = new ArrayList();
			foreach (ActivityEntry entry in online)
			{
				if (entry.idle <= limit)
				{
					active.Add(entry);
				}
			}
			return (ActivityEntry[])active.ToArray(typeof(ActivityEntry));
		}

		/// <summary>
		/// The default command for an empty command line and its prompt text: next comment, next
		/// text, next conference, or the time.
		/// </summary>
		public static Prompt GetPrompt(SessionData sessiondata)
		{
			Parser parser = sessiondata.parser;
			Prompt prompt = new Prompt();
			if (sessiondata.replystack.Count > 0)
			{
				prompt.command = parser.NEXT_REPLY;
			}
			else if (GetUnreadCount(sessiondata, sessiondata.currentconf) > 0)
			{
				prompt.command = parser.NEXT_DOCUMENT;
			}
			else if (GetNextConference(sessiondata) != null)
			{
				prompt.command = parser.NEXT_CONFERENCE;
			}
			else
			{
				prompt.command = parser.TIME;
			}
			prompt.name = "(" + prompt.command.description.Replace("(", "").Replace(")", "") + ")";
			return prompt;
		}

		/// <summary>
		/// Times n rounds of fetching the headers of the m texts up to the last one read.
		/// </summary>
		public static void Benchmark4(SessionData sessiondata, int n, int m)
		{
			DateTime start = DateTime.Now;
			for (int i = 0; i < n; i++)
			{
				for (int docnum = Math.Max(1, sessiondata.lastdoc - m + 1); docnum <= sessiondata.lastdoc; docnum++)
				{
					GetHeader(sessiondata, docnum);
				}
			}
			sessiondata.userio.WriteLine("Tid för att hämta {0} x {1} texthuvuden: {2} s", n, m, Util.TimeDiffString(start, DateTime.Now));
		}

		#endregion
	}
}
