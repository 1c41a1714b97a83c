// Stand-in for the backend server that cannot be had here (see Program.cs). This file answers
// SessionProxy (/soap/dbe/session). Faults: "BADPASSWORD" for a bad login, "INVALIDSESSION" for
// an unknown session key.
using System.Collections.Generic;
using RalsaTec.Soap;

namespace Backend
{
	public class SessionService
	{
		/// <summary>A new session key for a stored sysname and password.</summary>
		public string create(string sysname, string password)
		{
			Obj user = Store.FindUser(sysname, password);
			if (user == null)
				throw new Fault("BADPASSWORD");
			Session s = new Session();
			s.Key = Store.NewKey();
			s.User = user.Ezid;
			s.Created = Store.Now();
			Store.Sessions[s.Key] = s;
			return s.Key;
		}

		/// <summary>The open sessions of a user; null for a bad login (nothing to report).</summary>
		public SessionKeyData[] query(string sysname, string password)
		{
			Obj user = Store.FindUser(sysname, password);
			if (user == null)
				return null;
			List<SessionKeyData> list = new List<SessionKeyData>();
			foreach (Session s in Store.Sessions.Values)
				if (s.User == user.Ezid)
				{
					SessionKeyData k = new SessionKeyData();
					k.key = s.Key;
					k.ezid = s.User;
					k.created = s.Created;
					k.name = user.Name;
					list.Add(k);
				}
			return list.ToArray();
		}

		public void drop(string session)
		{
			if (session == null || !Store.Sessions.ContainsKey(session))
				return;
			new MessagingService().unlisten(session);
			Store.Sessions.Remove(session);
		}

		/// <summary>The keys that are still valid (sessions here live until they are dropped).</summary>
		public string[] validate(string[] sessions)
		{
			List<string> list = new List<string>();
			if (sessions != null)
				foreach (string key in sessions)
					if (key != null && Store.Sessions.ContainsKey(key))
						list.Add(key);
			return list.ToArray();
		}

		public SessionData get(string session)
		{
			Session s = Store.GetSession(session);
			SessionData d = new SessionData();
			d.ezid = s.User;
			d.created = s.Created;
			d.name = Store.MustGetObject(s.User).Name;
			return d;
		}
	}
}
