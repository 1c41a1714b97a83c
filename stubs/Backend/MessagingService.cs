// Stand-in for the backend server that cannot be had here (see Program.cs). This file answers
// MessagingProxy (/soap/messaging): listeners and their activity, private, multicast and
// broadcast messages, and reliable polling. The "$" notices are queued by Store.
using System.Collections.Generic;
using RalsaTec.Soap;

namespace Backend
{
	public class MessagingService
	{
		/// <summary>Registers the session key as a listener and tells the others with "$11".</summary>
		public void listen(string key)
		{
			Session s = Store.GetSession(key);
			if (Store.Listeners.ContainsKey(key))
				return;
			Listener l = new Listener();
			l.Key = key;
			l.User = s.User;
			l.Created = l.Updated = Store.Now();
			Store.Listeners[key] = l;
			Store.Notify(key, "$11", s.User);
		}

		public void listen(string key, string type, string text)
		{
			listen(key);
			set(key, type, text);
		}

		/// <summary>Unregisters the key and tells the others with "$12".</summary>
		public void unlisten(string key)
		{
			Listener l;
			if (key == null || !Store.Listeners.TryGetValue(key, out l))
				return;
			Store.Listeners.Remove(key);
			Store.Notify(key, "$12", l.User);
		}

		/// <summary>The listener's current activity.</summary>
		public void set(string key, string type, string text)
		{
			Listener l = Get(key);
			l.Type = Store.OrEmpty(type);
			l.Text = Store.OrEmpty(text);
			l.Updated = Store.Now();
		}

		static Listener Get(string key)
		{
			Listener l;
			if (key == null || !Store.Listeners.TryGetValue(key, out l))
				throw new Fault("NOTLISTENING");
			return l;
		}

		/// <summary>First a header whose updated is the server time, then one entry per listener:
		/// user, activity, its text, listen time and time of the last activity.</summary>
		public MessageData[] list()
		{
			List<MessageData> list = new List<MessageData>();
			MessageData header = new MessageData();
			header.ezid = "";
			header.type = "";
			header.text = "";
			header.created = header.updated = Store.Now();
			list.Add(header);
			List<Listener> listeners = new List<Listener>(Store.Listeners.Values);
			listeners.Sort(delegate(Listener a, Listener b) { return a.Created.CompareTo(b.Created); });
			foreach (Listener l in listeners)
			{
				MessageData m = new MessageData();
				m.ezid = l.User;
				m.type = l.Type;
				m.text = l.Text;
				m.created = l.Created;
				m.updated = l.Updated;
				list.Add(m);
			}
			return list.ToArray();
		}

		/// <summary>Which kinds of messages from others the key accepts: "#", "*..." and "@".</summary>
		public void filter(string key, bool allowPrivate, bool allowPublic, bool allowAnonymous)
		{
			Listener l = Get(key);
			l.AllowPrivate = allowPrivate;
			l.AllowPublic = allowPublic;
			l.AllowAnonymous = allowAnonymous;
		}

		/// <summary>To every session of one user; returns ezid when at least one accepted, else "".</summary>
		public string send(string key, string ezid, string type, string text)
		{
			Listener from = Get(key);
			return SendTo(from.User, ezid, type, text) ? ezid : "";
		}

		/// <summary>Returns the users who accepted.</summary>
		public string[] sendList(string key, string[] ezidList, string type, string text)
		{
			Listener from = Get(key);
			List<string> accepted = new List<string>();
			if (ezidList != null)
				foreach (string ezid in ezidList)
					if (!accepted.Contains(ezid) && SendTo(from.User, ezid, type, text))
						accepted.Add(ezid);
			return accepted.ToArray();
		}

		static bool SendTo(string from, string ezid, string type, string text)
		{
			bool delivered = false;
			foreach (Listener l in Store.Listeners.Values)
				if (l.User == ezid && Store.Deliver(l, from, type, text))
					delivered = true;
			return delivered;
		}

		/// <summary>To every listener (the sender's own sessions too, for their history); returns
		/// the other users who accepted.</summary>
		public string[] broadcast(string key, string type, string text)
		{
			Listener from = Get(key);
			List<string> accepted = new List<string>();
			foreach (Listener l in Store.Listeners.Values)
				if (Store.Deliver(l, from.User, type, text) && l.User != from.User && !accepted.Contains(l.User))
					accepted.Add(l.User);
			return accepted.ToArray();
		}

		/// <summary>The messages of these keys that were not returned before or are newer than
		/// committed. The client keeps one committed (the highest updated it has seen) for all its
		/// keys, so returned messages up to it are dropped here; a message that waited for a key
		/// the client did not poll yet is returned however old.</summary>
		public MessageKeyData[] pollListReliably(string[] keyList, long committed)
		{
			List<MessageKeyData> list = new List<MessageKeyData>();
			if (keyList != null)
				foreach (string key in keyList)
				{
					Listener l;
					if (key == null || !Store.Listeners.TryGetValue(key, out l))
						continue;
					int done = 0;
					while (done < l.Sent && l.Queue[done].updated <= committed)
						done++;
					l.Queue.RemoveRange(0, done);
					list.AddRange(l.Queue);
					l.Sent = l.Queue.Count;
				}
			list.Sort(delegate(MessageKeyData a, MessageKeyData b) { return a.updated.CompareTo(b.updated); });
			return list.ToArray();
		}
	}
}
