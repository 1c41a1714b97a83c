// Stand-in for the backend server that cannot be had here (see Program.cs). This file answers
// EarlProxy (/soap/dbe/earl): short URLs ("EARL"s) of the form http://127.0.0.1:<port>/earl/<key>,
// which this stand-in also redirects (Program.cs).
using System.Collections.Generic;
using RalsaTec.Soap;

namespace Backend
{
	public class EarlService
	{
		/// <summary>A short URL for url; key "" picks a free key.</summary>
		public string create(string session, string url, string key)
		{
			Session s = Store.GetSession(session);
			if (Store.OrEmpty(url) == "")
				throw new Fault("BADURL");
			if (Store.OrEmpty(key) == "")
				do
					key = Store.NewEarlKey();
				while (Store.Earls.ContainsKey(key));
			else if (Store.Earls.ContainsKey(key))
				throw new Fault("EXISTS");
			Earl e = new Earl();
			e.Owner = s.User;
			e.Key = key;
			e.Data = new EarlData();
			e.Data.created = Store.Now();
			e.Data.earl = "http://127.0.0.1:" + Program.Port + "/earl/" + key;
			e.Data.url = url;
			Store.Earls[key] = e;
			return e.Data.earl;
		}

		/// <summary>The EARL by its key or whole short URL; null if there is none.</summary>
		public EarlData get(string session, string earl)
		{
			Store.GetSession(session);
			Earl e = Find(earl);
			return e == null ? null : e.Data;
		}

		/// <summary>The session user's EARLs, oldest first.</summary>
		public EarlData[] list(string session)
		{
			Session s = Store.GetSession(session);
			List<EarlData> list = new List<EarlData>();
			foreach (Earl e in Store.Earls.Values)
				if (e.Owner == s.User)
					list.Add(e.Data);
			list.Sort(delegate(EarlData a, EarlData b) { return a.created.CompareTo(b.created); });
			return list.ToArray();
		}

		/// <summary>Drops one of the user's own EARLs (the sysop: any); returns it, or null if none.</summary>
		public string drop(string session, string earl)
		{
			Session s = Store.GetSession(session);
			Earl e = Find(earl);
			if (e == null)
				return null;
			if (e.Owner != s.User && !Store.IsSysop(s.User))
				throw new Fault("NOPERMISSION");
			Store.Earls.Remove(e.Key);
			return e.Data.earl;
		}

		static Earl Find(string earl)
		{
			earl = Store.OrEmpty(earl);
			foreach (Earl e in Store.Earls.Values)
				if (e.Key == earl || e.Data.earl == earl)
					return e;
			return null;
		}

		/// <summary>Counts a visit of the short URL and gives its target, or null.</summary>
		public static string Visit(string key)
		{
			lock (Store.Lock)
			{
				Earl e = Find(key);
				if (e == null)
					return null;
				e.Data.accesses++;
				e.Data.accessed = Store.Now();
				return e.Data.url;
			}
		}
	}
}
