/*
 * Keeps a client registered with a SOAP messaging server through MessagingProxy, and moves
 * messages between that server and the terminal session. Each instance starts its own updater
 * thread, which sends the client's activity status whenever Update has queued a request. One
 * checker thread, shared by all instances, polls messages for every registered key and files them
 * into per-key buffers; access to those buffers, the key list and the thread handle is guarded by
 * a lock on the ActivityList type. A session calls Add, then StartMessageChecker, drains its
 * buffer through CheckMessages into ProcessMessages, and leaves with StopMessageChecker and
 * Remove. The Send methods post private, multicast or public messages and record sent private and
 * multicast ones in the instance's history.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Collections;
using RalsaTec.Soap;
using System.Threading;

namespace RalsaTec
{
	/// <summary>
	/// Updater is an autoupdater thread. Repeatidly checks RalsaTec.MessagingProxy.
	/// Also takes care of sending and fetching ezMessaging messages.
	/// </summary>
	public class ActivityList
	{
		/// <summary>
		/// Caps each key's pending buffer in PollMessages and sets the length of the messageBuffer
		/// array. It is also the threshold at which the two histories are trimmed: past 1000
		/// entries, the oldest 500 are dropped.
		/// </summary>
		private const int MESSAGE_BUFFER_SIZE = 1000;
	
		/// <summary>
		/// Raised in the constructor and lowered in the finalizer with Interlocked, so concurrent
		/// construction and finalization do not lose counts.
		/// </summary>
		public static int instances = 0;
	
		// these are static since they should be shared between all instances
		private static ArrayList messageBufferList = null;
		/// <summary>
		/// The highest 'updated' value seen in any polled message. It is passed to every poll, so
		/// the server returns only messages after it. It is shared by all keys and only ever rises.
		/// </summary>
		private static long commited = 0;
		/// <summary>
		/// This class only ever sets this to true: after a successful status set and on login or
		/// logout messages.
		/// </summary>
		public static bool forceReload = false;
		/// <summary>
		/// Incremented once per update attempt, whether the call succeeded or not.
		/// </summary>
		private static int updaterCounter = 0;
		/// <summary>
		/// Incremented once per checker pass, including passes whose poll threw.
		/// </summary>
		private static int checkerCounter = 0;
		/// <summary>
		/// High-water mark of how many keys were registered at the same time.
		/// </summary>
		private static int maxkeylistsize = 0;
	
		/// <summary>
		/// Snapshot of the keys in messageBufferList, in the same order. It is rebuilt under the
		/// type lock on every start and stop, because PollMessages indexes the two lists in
		/// parallel.
		/// </summary>
		private static string[] keyList;
		private Thread updater;
		/// <summary>
		/// The single polling thread. CheckerThread exits as soon as it is no longer the thread
		/// stored here.
		/// </summary>
		private static Thread checker;
		/// <summary>
		/// Session key passed to Add. It identifies this client in every proxy call and picks out
		/// its entry in messageBufferList.
		/// </summary>
		private string key;
		/// <summary>
		/// Pending status type and text, written by Update and read by UpdateThread.
		/// </summary>
		private string updateAction;
		private string updateArg;
		/// <summary>
		/// Sleep between checker passes, in milliseconds. Any call to StartMessageChecker
		/// overwrites it for all instances.
		/// </summary>
		private static int checkerThreadDelay;
		/// <summary>
		/// Set by Remove and cleared by Add. UpdateThread returns on its first pass that sees it
		/// set.
		/// </summary>
		private bool killUpdaterThread = false;
		private static bool killCheckerThread = false;
		/// <summary>
		/// True while a status update waits to be sent. UpdateThread clears it only after sending
		/// the same values it read.
		/// </summary>
		private bool updateRequest = false;
		/// <summary>
		/// Copied into this instance's MessageBuffer so the checker thread can wake a session that
		/// waits on it. Being an AutoResetEvent, it releases one waiter and then resets by itself.
		/// </summary>
		public AutoResetEvent newMessageEvent = new AutoResetEvent(false);
		/// <summary>
		/// A struct stored boxed in an ArrayList, so every cast yields a copy. Add and Set on that
		/// copy still reach the shared objects, because buffer and newMessageEvent are references.
		/// </summary>
		private struct MessageBuffer
		{
			public string key;
			public AutoResetEvent newMessageEvent;
			public ArrayList buffer;
		}
	
		/// <summary>
		/// Message history buffers
		/// </summary>
		private ArrayList privateMessageHistory;
		/// <summary>
		/// Per-instance histories of received and sent messages, oldest first, trimmed by the
		/// AddTo...History methods.
		/// </summary>
		private ArrayList publicMessageHistory;
	
		private MessageData[] messageBuffer;
	
		/// <summary>
		/// Instance counter for use in debugging.
		/// </summary>
		public int checkercounter
		{
			// Reads the static counter, so every instance reports the same value.
			get { return checkerCounter; }
		}
	
		/// <summary>
		/// 
		/// </summary>
		public int updatercounter
		{
			get { return updaterCounter; }
		}

		/// <summary>
		/// 
		/// </summary>
		public int keylistsize
		{
			get {
				// keyList stays null until StartMessageChecker runs for the first time.
				if(keyList == null)
				{
					return 0;
				}
				return keyList.Length;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public int highestkeylistsize
		{
			get {
				return maxkeylistsize;
			}
		}
	
		/// <summary>
		/// Constructor makes sure that there is an updater thread running. 
		/// There is only one such thread in each instance of the 'Updater'
		/// type but it is initialized via the constructor (to make it be a 
		/// bit hidden).
		/// </summary>
		public ActivityList()
		{
			// The updater thread starts at once and idles until Update raises a request. key stays
			// null until Add succeeds.
			Interlocked.Increment(ref instances);
			updater = new Thread(new ThreadStart(UpdateThread));
			updater.Name = "Updater";
			updater.Start();
			publicMessageHistory = new ArrayList();
			privateMessageHistory = new ArrayList();
			messageBuffer = new MessageData[MESSAGE_BUFFER_SIZE];
		}
	
		/// <summary>
		/// 
		/// </summary>
		~ActivityList()
		{
			// Only the counter changes here. The updater thread is stopped by Remove setting
			// killUpdaterThread.
			Interlocked.Decrement(ref instances);
		}
	
		/// <summary>
		/// Thread that does all the work for the messaging poll
		/// </summary>
		private void CheckerThread()
		{
			Util.ConsoleLog("Startar meddelande-tråd");
			while(true)
			{
				// A start after the last stop may have put a new thread in checker before this one
				// saw the flag.
				if(killCheckerThread == true || checker != Thread.CurrentThread)
				{
					Util.ConsoleLog("Avslutar meddelande-tråd");
					return; // terminate thread
				}
				// This is the same lock that StartMessageChecker, StopMessageChecker and
				// GetMessageData take, so keyList and the buffers cannot change in the middle of a
				// poll.
				lock(typeof(ActivityList))
				{
					try
					{
						// Any exception is logged and the loop goes on, so one failed poll does
						// not end the thread.
						PollMessages();
					}
					catch(Exception ex)
					{
						Db.GeneralException("CheckerThread", ex);
					}
					checkerCounter++;
				}
				// The sleep is outside the lock, so sessions can drain their buffers between
				// passes.
				Thread.Sleep(checkerThreadDelay);
			}
		}
	
		/// <summary>
		/// Thread that keeps our activity status updated
		/// </summary>
		private void UpdateThread()
		{
			Util.ConsoleLog("Startar update-tråd");
			while(true)
			{
				if(killUpdaterThread == true)
				{
					Util.ConsoleLog("Avslutar update-tråd");
					return; // terminate thread
				}
				// The thread makes no server call until a request is pending; otherwise it only
				// sleeps and rechecks.
				if(updateRequest == true)
				{
					// clone update-parameters so they dont change while executing the update
					string localAction = updateAction == null ? null : (string)updateAction.Clone();
					string localArg = updateArg == null ? null : (string)updateArg.Clone();
					// A new proxy is made for each update.
					MessagingProxy mp = new MessagingProxy();
					try
					{
						// A request whose type or text is null is neither sent nor cleared, so it
						// is rechecked on later passes.
						if(localAction != null && localArg != null)
						{
							mp.set(key, localAction, localArg);
							forceReload = true;
							// An Update made during the call keeps its request.
							if(localAction == updateAction && localArg == updateArg)
								updateRequest = false; // clear request
						}
					}
					catch(System.Web.Services.Protocols.SoapException soapex)
					{
						Db.SoapException("UpdateThread", soapex);
					}
					catch(System.Net.WebException weberr)
					{
						Db.WebException("UpdateThread", weberr);
					}
					catch(Exception ex)
					{
						Db.GeneralException("UpdateThread", ex);
					}
					// Counts every attempt, including failed ones and ones skipped for null
					// arguments.
					updaterCounter++;
				}
				// The pause between polls of updateRequest, so a queued status is sent within one
				// pass of being set.
				Thread.Sleep(Constants.UPDATE_THREAD_UPDATE_TIMEOUT);
			}
		}
	
		/// <summary>
		/// Returns the biggest time in list of message data structure
		/// </summary>
		/// <param name="md">list of messagedata structures</param>
		/// <returns></returns>
		private long getHighestCommited(MessageData[] md)
		{
			// Returns the largest 'updated' value in the list, or 0 for null or empty input.
			// Example: updated values 5, 9 and 7 give 9.
			long t = 0;
			if(md == null)
			{
				return 0;
			}
			foreach(MessageData m in md)
			{
				t = Math.Max(t, m.updated);
			}
			return t;
		}
	
		/// <summary>
		/// Adds the client to the activity list.
		/// </summary>
		public void Add(string key, string ezid)
		{
			// Registers the key with the server. On any failure the error is logged and the method
			// returns before this.key is stored, so this.key keeps its earlier value.
			MessagingProxy mp = new MessagingProxy();
			try
			{
				mp.listen(key);
			}
			catch(System.Web.Services.Protocols.SoapException soapex)
			{
				Db.SoapException("Add", soapex);
				return;
			}
			catch(System.Net.WebException weberr)
			{
				Db.WebException("Add", weberr);
				return;
			}
			catch(Exception ex)
			{
				Db.GeneralException("Add", ex);
				return;
			}
			this.key = key;
			// Clears the flag that Remove sets.
			killUpdaterThread = false;
		}
	
		/// <summary>
		/// Removes the client from the activity list.
		/// </summary>
		public void Remove()
		{
			// The flag is set before unlisten, so the updater stops even if the server call fails.
			// Failures are logged, not rethrown.
			killUpdaterThread = true;
			MessagingProxy mp = new MessagingProxy();
			try
			{
				mp.unlisten(key);
			}
			catch(System.Web.Services.Protocols.SoapException soapex)
			{
				Db.SoapException("Remove", soapex);
			}
			catch(System.Net.WebException weberr)
			{
				Db.WebException("Remove", weberr);
			}
			catch(Exception ex)
			{
				Db.GeneralException("Remove", ex);
			}
		}
	
		/// <summary>
		/// Updates the client's actionstatus.
		/// </summary>
		/// <param name="type">The ezKOM type of the required update. Should not be capitalised.</param>
		/// <param name="text">Text clarifying the action. Type \"-\" if no clarification is available.</param>
		public void Update(string type, string text)
		{
			// The flag is lowered before the two fields change and raised after them; the updater
			// sends only when it reads the flag as true.
			updateRequest = false;
			updateAction = type;
			updateArg = text;
			updateRequest = true;
		}
	
		/// <summary>
		/// Updates the clients actionstatus. The text argument is
		/// automatically extended with several informational fields
		/// </summary>
		public void Update(SessionData sessiondata, string type, string text)
		{
			string newtext;
			// Both branches build the same tab-separated text: text, origin, IP or a fixed
			// placeholder, system name with version, and last-input Unix time. Get splits it back
			// in that order as fields 0 to 4. Only the type differs: "-" replaces the real type
			// when the user does not show activity.
			if(sessiondata.user.Flag(User.f_activity_updates)) // check if the user shows its activity
			{
				newtext = 
					text + "\t"
					+ sessiondata.from + "\t" 
					+ (sessiondata.user.Flag(User.f_hide_ip) ? "hemligt" : sessiondata.userio.clientIp) + "\t" 
					+ Config.SystemName + " " + Constants.VersionNumber + "\t"
					+ Util.DateTimeToUnixTime(sessiondata.userio.getLastInput()).ToString();
				Update(type, newtext);
			}
			else
			{
				newtext = 
					text + "\t"
					+ sessiondata.from + "\t" 
					+ (sessiondata.user.Flag(User.f_hide_ip) ? "hemligt" : sessiondata.userio.clientIp) + "\t" 
					+ Config.SystemName + " " + Constants.VersionNumber + "\t"
					+ Util.DateTimeToUnixTime(sessiondata.userio.getLastInput()).ToString();
				Update("-", newtext);
			}
		}
	
		/// <summary>
		/// Fetches a list of all users in activity list.
		/// </summary>
		/// <returns></returns>
		public ActivityEntry[] Get()
		{
			MessagingProxy mp = new MessagingProxy();
			MessageData[] md = null;
			try
			{
				// On failure the error goes to the console and the log. md stays null and the
				// method returns null.
				md = mp.list();
			}
			catch(Exception e)
			{
				System.Console.WriteLine(e.Message);
				Util.Log(e.ToString());
			}
			if(md == null || md.Length == 0)
			{
				return null;
			}
			// The first record carries only the server time, so one fewer entry is returned.
			// Example: 4 records give 3 entries; a single record gives an empty array.
			ActivityEntry[] al = new ActivityEntry[md.Length - 1];
			long servertime = md[0].updated;
			for(int i = 1; i < md.Length; i++)
			{
				al[i - 1].userid = md[i].ezid;
				al[i - 1].action = md[i].type;
				al[i - 1].created = Util.UnixTimeToDateTime(md[i].created);
				al[i - 1].updated = Util.UnixTimeToDateTime(md[i].updated);
				// The difference is divided by 1000, turning server time into seconds. Example:
				// servertime 600000 and created 540000 give 60 seconds logged on.
				al[i - 1].loggedon = (servertime - md[i].created) / 1000;
				al[i - 1].idle = (servertime - md[i].updated) / 1000;
				al[i - 1].username = "";
				al[i - 1].servername = "";
				al[i - 1].userfrom = "";
				al[i - 1].userip = "";
				al[i - 1].arg = "";
				// Text containing a tab is split into the fields written by Update(SessionData,
				// ...). Text without a tab becomes the whole arg.
				if(md[i].text != null && md[i].text.IndexOf('\t') >= 0)
				{
					//patch ny databas
					string[] fields;
					fields = md[i].text.Split(new char[] {'\t'});
					if(fields[0] != null) { al[i - 1].arg = fields[0]; }
					if(fields.Length > 1 && fields[1] != null) { al[i - 1].userfrom = fields[1]; }
					if(fields.Length > 2 && fields[2] != null) { al[i - 1].userip = fields[2]; }
					if(fields.Length > 3 && fields[3] != null) { al[i - 1].servername = fields[3]; }
					/* last input time attribute */
					if(fields.Length > 4 && fields[4] != null) 
					{
						// long.Parse throws on a non-numeric fifth field, and that exception
						// leaves Get uncaught.
						al[i - 1].lastInput = Util.UnixTimeToDateTime(long.Parse(fields[4]));
						// A usable last-input time replaces the server-based idle with the seconds
						// from that time to the local clock.
						if (al[i - 1].lastInput.Ticks > 0)
						{ 
							al[i - 1].idle = Util.TimeDiffInSeconds(al[i - 1].lastInput, System.DateTime.Now); 
						}
					}
				}
				else 
				{
					if(md[i].text != null) { al[i - 1].arg = md[i].text; }	
				}
			}
			return al;
		}
	
		/// <summary>
		/// Sets the filter flags.
		/// </summary>
		public void SetFilter(bool privatemsg, bool publicmsg, bool anonymousmsg)
		{
			MessagingProxy mp = new MessagingProxy();
			try
			{
				// The parameters say which kinds to receive; the proxy gets the negation of each.
				// Example: SetFilter(true, false, true) sends (false, true, false).
				mp.filter(key, !privatemsg, !publicmsg, !anonymousmsg);
			}
			catch(System.Web.Services.Protocols.SoapException soapex)
			{
				Db.SoapException("SetFilter", soapex);
			}
			catch(System.Net.WebException weberr)
			{
				Db.WebException("SetFilter", weberr);
			}
			catch(Exception ex)
			{
				Db.GeneralException("SetFilter", ex);
			}
		}
	
		/// <summary>
		/// Polls the ezMessage server for instant messages.
		/// </summary>
		private void PollMessagesSingle()
		{
			MessagingProxy mp = new MessagingProxy();
			// Polls key by key with the shared watermark. When one key's result raises commited,
			// later keys in the same loop are polled from the new value. No lock is taken here,
			// and index i must line up keyList with messageBufferList.
			for(int i = 0; i < keyList.Length; i++)
			{
				string k = keyList[i];
				MessageData[] ml;
				try
				{
					ml = mp.pollReliably(k, commited);
					long highest = getHighestCommited(ml);
					if(highest > commited)
					{
						commited = highest;
					}
				}
				catch(System.Web.Services.Protocols.SoapException soapex)
				{
					Db.SoapException("PollMessagesSingle", soapex);
					ml = null;
				}
				catch(System.Net.WebException weberr)
				{
					Db.WebException("PollMessagesSingle", weberr);
					ml = null;
				}
				catch(Exception ex)
				{
					Db.GeneralException("PollMessagesSingle", ex);
					ml = null;
				}
				// A failed or empty poll skips the key, and its event is not set.
				if(ml == null || ml.Length == 0)
				{
					continue;
				}
				foreach(MessageData m in ml)
				{
					MessageKeyData mkd = new MessageKeyData();
					mkd.created = m.created;
					mkd.ezid = m.ezid;
					mkd.key = k;
					mkd.text = m.text;
					mkd.type = m.type;
					mkd.updated = m.updated;
					((MessageBuffer)messageBufferList[i]).buffer.Add(mkd);
				}
				((MessageBuffer)messageBufferList[i]).newMessageEvent.Set();
			}
		}
	
		/// <summary>
		/// Polls the ezMessage server for instant messages.
		/// </summary>
		private void PollMessages()
		{
			MessagingProxy mp = new MessagingProxy();
			// One list call covers all keys. n comes from keyList, and messageBufferList must hold
			// the same keys in the same order; the caller holds the type lock, which keeps the two
			// aligned.
			int n = keyList.Length;
			bool[] set = new bool[n];
			MessageKeyData[] ml;
			try
			{
				ml = mp.pollListReliably(keyList, commited);
				long highest = getHighestCommited(ml);
				if(highest > commited)
				{
					commited = highest;
				}
			}
			catch(System.Web.Services.Protocols.SoapException soapex)
			{
				Db.SoapException("PollMessages", soapex);
				ml = null;
			}
			catch(System.Net.WebException weberr)
			{
				Db.WebException("PollMessages", weberr);
				ml = null;
			}
			catch(Exception ex)
			{
				Db.GeneralException("PollMessages", ex);
				ml = null;
			}
			if(ml == null || ml.Length == 0)
			{
				return;
			}
			foreach(MessageKeyData m in ml)
			{
				// A message goes into every buffer whose key matches, so a key registered twice
				// gets two copies. Once a buffer holds MESSAGE_BUFFER_SIZE entries, further
				// messages for it are dropped.
				for(int i = 0; i < n; i++)
				{
					if( ((MessageBuffer)messageBufferList[i]).key == m.key 
						&& ((MessageBuffer)messageBufferList[i]).buffer.Count < MESSAGE_BUFFER_SIZE)
					{
						((MessageBuffer)messageBufferList[i]).buffer.Add(m);
						set[i] = true;
					}
				}
			}
			// Each buffer that got something is signalled once per pass, not once per message.
			for(int i = 0; i < n; i++)
			{
				if(set[i] == true)
				{
					((MessageBuffer)messageBufferList[i]).newMessageEvent.Set();
				}
			}
		}
	
		/// <summary>
		/// 
		/// </summary>
		/// <param name="sessiondata"></param>
		/// <returns></returns>
		public MessageKeyData[] GetMessageData(SessionData sessiondata)
		{
			MessageKeyData[] ml = null;
			// Takes the checker's lock, so a poll cannot add entries between the copy and the
			// Clear. Returns null when this key is not registered and an empty array when nothing
			// is pending.
			lock(typeof(ActivityList))
			{
				for(int i = 0; i < messageBufferList.Count; i++)
				{
					if(((MessageBuffer)messageBufferList[i]).key == key)
					{
						ml = new MessageKeyData[((MessageBuffer)messageBufferList[i]).buffer.Count];
						for(int j = 0; j < ml.Length; j++)
						{
							ml[j] = (MessageKeyData)((MessageBuffer)messageBufferList[i]).buffer[j];
						}
						((MessageBuffer)messageBufferList[i]).buffer.Clear();
						break;
					}
				}
			}
			return ml;
		}
	
		/// <summary>
		/// Checks if any new messages have arrived and processes them if so.
		/// </summary>
		/// <param name="sessiondata"></param>
		/// <returns></returns>
		public bool CheckMessages(SessionData sessiondata, string prompt)
		{
			// Returns false when nothing is pending; otherwise returns whether ProcessMessages
			// printed anything.
			MessageKeyData[] ml = GetMessageData(sessiondata);
			if(ml == null || ml.Length == 0)
			{
				return false;
			}
			return ProcessMessages(sessiondata, ml, prompt);
		}
	
		/// <summary>
		/// Adds an entry to the buffer of private messages.
		/// </summary>
		private void AddToPrivateMessageHistory(string author, string message, string timestamp, int type)
		{
			MessageHistoryEntry mh;
			mh.author = author;
			mh.message = message;
			mh.time = timestamp;
			mh.type = type;
			privateMessageHistory.Add(mh);
			// Example: adding entry 1001 removes the first 500, leaving 501 with the newest last.
			if(privateMessageHistory.Count > MESSAGE_BUFFER_SIZE)
			{
				privateMessageHistory.RemoveRange(0, 500);
				Util.Log("privateMessageHistory truncated");
			}
		}
	
		/// <summary>
		/// Adds an entry to the buffer of public messages.
		/// </summary>
		private void AddToPublicMessageHistory(string author, string message, string timestamp, int type)
		{
			MessageHistoryEntry mh;
			mh.author = author;
			mh.message = message;
			mh.time = timestamp;
			mh.type = type;
			publicMessageHistory.Add(mh);
			if(publicMessageHistory.Count > MESSAGE_BUFFER_SIZE)
			{
				publicMessageHistory.RemoveRange(0, 500);
				Util.Log("publicMessageHistory truncated");
			}
		}
	
		/// <summary>
		/// Sets the temporary autoanswer message. 
		/// so the user can do some work without 
		/// being disturbed.
		/// </summary>
		/// DO NOT USE - an error handling bug in CB causes peace and quiet
		public void AutoAnswer_DO_NOT_USE(string message)
		{
			if(message == "")
			{
				message = "Jag har stängt av säg-funktionen";
			}
			MessagingProxy mp = new MessagingProxy();
			try
			{
				mp.autoreply(key, "#", message);
				System.Console.WriteLine("Setting autoanswer message to: {0}", message);
			}
			catch(System.Web.Services.Protocols.SoapException soapex)
			{
				System.Console.WriteLine("SoapExecption i PollMessages: " + soapex.Message);
			}
			catch(System.Net.WebException weberr)
			{
				System.Console.WriteLine("WebExecption i PollMessages: " + weberr.Message);
			}
			catch(Exception ex)
			{
				System.Console.WriteLine("Execption i PollMessages: " + ex.Message);
			}
	
		}
	
		/// <summary>
		/// Returns true for server messages that should not be outputted
		/// </summary>
		/// <param name="text">Text to check</param>
		/// <returns></returns>
		private bool isFilteredMessage(string text)
		{
			// Matches whole strings only, ignoring case. A text that merely contains one of the
			// entries is not filtered.
			string[] filteredMessages = new string[] {"sys:smtp", "sys:poll", "rinkebytelnet"};
			for(int i = 0; i < filteredMessages.Length; i++)
			{
				if(text.ToLower() == filteredMessages[i].ToLower())
				{
					return true;
				}
			}
			return false;
		}
	
		/// <summary>
		/// 
		/// </summary>
		/// <param name="header"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		private string wordWrapMessage(SessionData sessiondata, string header, string message)
		{
			// Default form: the header is written and continuation lines are not indented.
			return wordWrapMessage(sessiondata, header, message, false);
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="header"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		private string wordWrapMessage(SessionData sessiondata, string header, string message, bool onlyCalcHeader)
		{
			return wordWrapMessage(sessiondata, header, message, onlyCalcHeader, false);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="header"></param>
		/// <param name="message"></param>
		/// <param name="onlyCalcHeader">If return value is only a calculation and shall not have a header</param>
		/// <param name="spaceIndent">Indent all lines with spaces instde of header for word-wrap sessions</param>
		/// <returns></returns>
		private string wordWrapMessage(SessionData sessiondata, string header, string message, bool onlyCalcHeader, bool spaceIndent)
		{
			// A null message is treated as empty, giving just the header.
			string local = (message == null ? "" : message);
			string remainingText = "";
			string ret = "";
			/* add local timestamp if option is enabled and
			   last input was more than five minutes ago */
			if (sessiondata.user.Flag(UserFlags.LOKALTID) 
				&& sessiondata.userio.getIdleTimeInSeconds() > Constants.IDLE_LIMIT)
			{
				header = DateTime.Now.ToString("t") + " " + header;
			}

			// calculate the number of visable chars
			int hdr = Util.removeNonPrintableCharactersFromString(header).Length;

			// The first line gets the width minus the visible header and one column. Example:
			// width 80 with a 3-character header leaves 77. As the loop shows, local then holds
			// that line and remainingText the rest.
			Util.Wordwrap(ref local, out remainingText, sessiondata.userio.width - hdr - 1);
			// With onlyCalcHeader the header is left out, but its width is still reserved on the
			// first line.
			if(onlyCalcHeader)
			{
				ret += local;
			}
			else
			{
				ret += header + local;
			}
			if(remainingText.Length > 0)
			{
				ret += "\n";
			}
			local = remainingText;
			int limit = 0;
			while(local.Length > 0)
			{
				// Continuation lines use the full width minus one, less the header length when
				// they are indented.
				limit = sessiondata.userio.width - 1;
				if(spaceIndent)
				{
					limit = limit - header.Length;
				}
				Util.Wordwrap(ref local, out remainingText, limit);
				if(spaceIndent)
				{
					// Padding by the visible header width lines continuation text up under the
					// text of the first line.
					ret += "".PadLeft(hdr, ' ');
				}
				ret += local;
				if(remainingText.Length > 0)
				{
					ret += "\n";
				}
				local = remainingText;
			}
			return ret;
		}
	
		/// <summary>
		/// 
		/// </summary>
		/// <param name="sessiondata"></param>
		/// <param name="output"></param>
		/// <param name="prompt"></param>
		/// <param name="isFirst"></param>
		/// <returns></returns>
		private bool printMessage(SessionData sessiondata, string message, string prompt, int color, bool isFirst)
		{
			// remove prompt
			if(isFirst)
			{
				// Only the first printed message clears the prompt: with spaces and a carriage
				// return, or with a newline when there is no prompt.
				if(prompt != "")
				{
					sessiondata.userio.Write("\r{0}\r", "".PadLeft(prompt.Length, ' '));
				}
				else
				{
					sessiondata.userio.NewLine();
				}
			}
			sessiondata.userio.WriteLine("{0}{1}", Term.getColor(sessiondata, color),
				message);
			// Callers store this in displaynextsay, so later messages in the same batch skip
			// clearing the prompt.
			return false; // unprocessed prompt is always false
		}
	
	
		/// <summary>
		/// Serverside processing of list of MessageKeyData. This method output all messages
		/// to the user.
		/// </summary>
		/// <param name="sessiondata"></param>
		/// <param name="list"></param>
		/// <param name="prompt"></param>
		/// <returns></returns>
		public bool ProcessMessages(SessionData sessiondata, MessageKeyData[] list, string prompt)
		{
			if(list == null || list.Length == 0)
			{
				return false;
			}
			// Stays true until the first message is printed; the final prompt redraw and the
			// return value depend on it.
			bool displaynextsay = true;

			string m = null;  // messagetext
			string prefix = null; // messagetext prefix (e.g. "name: ")
			MessageKeyData ud = null; // current message data
			DateTime tmpdate;
			string datetime = null;
			int clr = Term.getCurrentColor(sessiondata);
			bool isSender = false;
			bool senderReceives = false;

			// Pre-scan: senderReceives becomes true when a "$31" is followed later in the batch by
			// a "$36", and the new-letter notice is then suppressed. Example: [$31, $36] gives
			// true, but [$36, $31] gives false, because isSender is still false when the $36 is
			// seen.
			for(int i = 0; i < list.Length; i++) 
			{
				if(list[i].type == "$31"){
					isSender = true;}
				if(isSender && list[i].type == "$36"){
					senderReceives =true;
					break;}
			}

			for(int pos = 0; pos < list.Length; pos++)
			{
				ud = list[pos];
				// Creation time as local date and short time; stored with history entries.
				tmpdate = Util.UnixTimeToDateTime(list[pos].created);
				datetime = tmpdate.ToString("d") + " " + tmpdate.ToString("t");
				switch(ud.type)
				{
					case "$33": // messagebox?
						continue;
					case "$34": // setpermission?
						continue;
					case "$35": // recpmessage?
						continue;
	
					case "$0": // serversystemmessage (system-message)
						prefix = "SYSTEMMEDDELANDE: ";
						m = wordWrapMessage(sessiondata, prefix, ud.text, false, true);
						displaynextsay = printMessage(sessiondata, m, prompt, 
							sessiondata.user.colors.get(UserColors.SERVER), displaynextsay);
						continue;
					case "$11": // user login
						forceReload = true; // the who-list Db.GetOnlineUsers caches is out of date
						// The notice is shown only when the user asked for login notices and the
						// id is not in isFilteredMessage's list.
						if(sessiondata.user.Flag(UserFlags.LOGIN_NOTICE) && ! isFilteredMessage(ud.text))
						{
							prefix = string.Format("{0} har loggat in.", Db.NameFromId(sessiondata, ud.text));
							m = wordWrapMessage(sessiondata, prefix, "", false, true);
							displaynextsay = printMessage(sessiondata, m, prompt, 
								sessiondata.user.colors.get(UserColors.USERINFO), displaynextsay);
						}
						continue;
					case "$12": // user logout
						forceReload = true; // the who-list Db.GetOnlineUsers caches is out of date
						if(sessiondata.user.Flag(UserFlags.LOGIN_NOTICE) && ! isFilteredMessage(ud.text))
						{
							prefix = string.Format("{0} har loggat ut.", Db.NameFromId(sessiondata, ud.text));
							m = wordWrapMessage(sessiondata, prefix, "", false, true);
							displaynextsay = printMessage(sessiondata, m, prompt, 
								sessiondata.user.colors.get(UserColors.USERINFO), displaynextsay);
						}
						continue;
					case "$21": // confcreate
						Db.ClearConferenceCache(sessiondata, ud.text);
						Db.ClearConfnameCache(sessiondata);
						Db.ClearUsernameCache(sessiondata);
						Db.ClearPermissionCache(sessiondata, ud.text);
						// Dropping conftree makes it get rebuilt on its next use.
						sessiondata.conftree = null;
						continue;
					case "$22": // confdelete
						Db.ClearConferenceCache(sessiondata, ud.text);
						Db.ClearConfnameCache(sessiondata);
						Db.ClearUsernameCache(sessiondata);
						Db.ClearPermissionCache(sessiondata, ud.text);
						sessiondata.conftree = null;
						continue;
					case "$23": // alteredconf
						Db.ClearConferenceCache(sessiondata, ud.text);
						Db.ClearConfnameCache(sessiondata);
						Db.ClearUsernameCache(sessiondata);
						sessiondata.conftree = null;
						continue;
					case "$31": // sends
						Db.ClearConferenceCache(sessiondata, ud.text);
						Db.InvalidateUnreadlistCache(sessiondata, ud.text);
						Db.IncreaseUnreadCount(sessiondata, ud.text);
						// The unread list is dropped only when the changed conference is the one
						// the user is in.
						if(ud.text == sessiondata.currentconf)
						{
							sessiondata.unreadlist = null;
						}
						// The notice is shown only when ud.text equals the user's own id and the
						// batch did not also carry a matching read.
						if(ud.text == sessiondata.user.ezid && senderReceives == false)
						{
							prefix = "Du har fått ett nytt brev.";
							m = wordWrapMessage(sessiondata, prefix, "", false, true);
							displaynextsay = printMessage(sessiondata, m, prompt, 
								sessiondata.user.colors.get(UserColors.TELL), displaynextsay);
						}
						continue;
					case "$32": // sent letter
					case "$36": // reads
						Db.ClearConferenceCache(sessiondata, ud.text);
						Db.InvalidateUnreadlistCache(sessiondata, ud.text);
						// "$32" and "$36" share this branch, and only "$36" lowers the unread
						// count.
						if (ud.type == "$36")
						{
							Db.DecreaseUnreadCount(sessiondata, ud.text);
						}
						if(ud.text == sessiondata.currentconf)
						{
							sessiondata.unreadlist = null;
						}
						continue;
					case "$41": // userchanged
						Db.ClearConferenceCache(sessiondata, ud.text);
						Db.ClearConfnameCache(sessiondata);
						Db.ClearUsernameCache(sessiondata);
						Db.ClearPermissionCache(sessiondata, ud.text);
						continue;
					case "$42": // grouppost
						Db.ClearConferenceCache(sessiondata, ud.text);
						continue;
					case "$43": // fileinfochanged
						Db.ClearConferenceCache(sessiondata, ud.text);
						continue;
					case "$44": // pushingnotify
						Db.ClearConferenceCache(sessiondata, ud.text);
						continue;
					case "$5": // obsolete, but in code anyway
						Console.WriteLine("DEBUG: Got deprecated message $5. Should not be used according to CB.");
						Db.ClearConferenceCache(sessiondata, ud.text);
						continue;
					case "*jag": // user /me
						prefix = Db.NameFromId(sessiondata, ud.ezid) + " ";
						m = wordWrapMessage(sessiondata, prefix, ud.text, false, true);
						// History records the message even when it is not shown. Printing needs
						// SEE_YELLS and a sender other than the user.
						AddToPublicMessageHistory(ud.ezid, prefix + ud.text, datetime, Constants.MESSAGE_TYPE_I);
						if(sessiondata.user.Flag(UserFlags.SEE_YELLS) && ud.ezid != sessiondata.user.ezid)
						{
							displaynextsay = printMessage(sessiondata, m, prompt, 
								sessiondata.user.colors.get(UserColors.YELL), displaynextsay);
						}
						continue;
					case "*min": // other_me_message
						prefix = Db.NameFromId(sessiondata, ud.ezid);
						// An "s" is added unless the name already ends in s, ignoring case.
						// Example: "Name" becomes "Names ".
						if(prefix.Length > 0 && ! prefix.ToLower().EndsWith("s"))
						{
							prefix += "s";
						}
						prefix += " ";
						m = wordWrapMessage(sessiondata, prefix, ud.text, false, true);
						AddToPublicMessageHistory(ud.ezid, prefix + ud.text, datetime, Constants.MESSAGE_TYPE_MY);
						if(sessiondata.user.Flag(UserFlags.SEE_YELLS) && ud.ezid != sessiondata.user.ezid)
						{
							displaynextsay = printMessage(sessiondata, m, prompt, 
								sessiondata.user.colors.get(UserColors.YELL), displaynextsay);
						}
						continue;
					case "#": // user tell
						prefix = Db.NameFromId(sessiondata, ud.ezid) + ": ";
						m = wordWrapMessage(sessiondata, prefix, ud.text, false, true);
						// The originator is recorded even for the user's own messages and when
						// tells are hidden.
						sessiondata.lastMessageOriginator = ud.ezid;
						AddToPrivateMessageHistory(ud.ezid, prefix + ud.text, datetime, Constants.MESSAGE_TYPE_SAY);
						if(sessiondata.user.Flag(UserFlags.SEE_TELLS) && ud.ezid != sessiondata.user.ezid)
						{
							if(sessiondata.user.Flag(UserFlags.BEEP))
							{
								sessiondata.userio.Write("\a");
							}
							displaynextsay = printMessage(sessiondata, m, prompt, 
								sessiondata.user.colors.get(UserColors.TELL), displaynextsay);
						}
						// break leaves the switch, and since nothing follows it in the loop, it
						// acts like continue.
						break;
					case "*": // user say (yell)
						prefix = Db.NameFromId(sessiondata, ud.ezid) + " skriker: ";
						m = wordWrapMessage(sessiondata, prefix, ud.text, false, true);
						AddToPublicMessageHistory(ud.ezid, prefix + ud.text, datetime, Constants.MESSAGE_TYPE_YELL);
						if(sessiondata.user.Flag(UserFlags.SEE_YELLS) && ud.ezid != sessiondata.user.ezid)
						{
							displaynextsay = printMessage(sessiondata, m, prompt, 
								sessiondata.user.colors.get(UserColors.YELL), displaynextsay);
						}
						continue;
					case "@": // anonymt meddelande
						prefix = "Anonymt meddelande: ";
						m = wordWrapMessage(sessiondata, prefix, ud.text, false, true);
						AddToPublicMessageHistory(ud.ezid, prefix + ud.text, datetime, Constants.MESSAGE_TYPE_ANONYMOUS);
						if(sessiondata.user.Flag(UserFlags.SEE_ANONYMOUS))
						{
							displaynextsay = printMessage(sessiondata, m, prompt, 
								sessiondata.user.colors.get(UserColors.ANONYMOUS), displaynextsay);
						}
						continue;
					case "#timer": // Timer
						m = string.Format("{0}", ud.text);
						// Timers are always printed, with no flag or sender check.
						displaynextsay = printMessage(sessiondata, m, prompt, 
							sessiondata.user.colors.get(UserColors.TELL), displaynextsay);
						continue;
					default: // okänt meddelande
						if(sessiondata.user.Flag(UserFlags.SEE_UNKNOWN_MESSAGE_TYPES))
						{
							m = "Meddelande av okänd typ: " + ud.type;
							displaynextsay = printMessage(sessiondata, m, prompt, 
								sessiondata.user.colors.get(UserColors.YELL), displaynextsay);
						}
						continue;
				}
			}

			// återställ färg
			int curclr = Term.getCurrentColor(sessiondata);
			if(curclr != clr)
			{
				Term.setColor(sessiondata, clr);
			}
	
			/* if a nesageditext.text has been displayed
			 * we must display the prompt manually again
			 */
			if(! displaynextsay)
			{
				if(prompt != "")
				{
					if(sessiondata.user.Flag(UserFlags.CONTROL_W))
					{
						sessiondata.userio.NewLine();
					}
					sessiondata.userio.Write(prompt);
				}
				else
				{
					sessiondata.userio.NewLine();
				}
			}
			// True means at least one message was printed.
			return ! displaynextsay;
		}
	
		/// <summary>
		/// Serverside processing of list of MessageKeyData. This method output all messages
		/// to the user.
		/// </summary>
		/// <param name="sessiondata"></param>
		/// <param name="list"></param>
		/// <param name="prompt"></param>
		/// <returns></returns>
		public bool ProcessMessagesOld(SessionData sessiondata, MessageKeyData[] list, string prompt)
		{
			if(list == null)
			{
				return false;
			}
			// The opposite of ProcessMessages: here displaynextsay starts false and becomes true
			// once something is printed.
			bool displaynextsay = false;
			for(int i = 0; i < list.Length; i++)
			{
				MessageKeyData ud = list[i];
				DateTime tmpdate;
				string datetime;
				tmpdate = Util.UnixTimeToDateTime(list[i].created);
				datetime = tmpdate.ToString("d") + " " + tmpdate.ToString("t");
				string prefix = "";
				string m = "";
				switch(ud.type)
				{
					case "$33": // messagebox?
						continue;
					case "$34": // setpermission?
						continue;
					case "$35": // recpmessage?
						continue;
					
					case "$0": // system-message
						m = "SYSTEMMEDDELANDE: " + ud.text;
						// Every case that may print jumps to the shared inskrivning label, which
						// filters and writes m.
						goto inskrivning;
					case "$11":
						if( ! sessiondata.user.Flag(UserFlags.LOGIN_NOTICE) || isFilteredMessage(ud.text))
						{
							continue;
						}
						m = Db.NameFromId(sessiondata, ud.text) + " har loggat in.";
						goto inskrivning;
					case "$12":
						if( ! sessiondata.user.Flag(UserFlags.LOGIN_NOTICE) || isFilteredMessage(ud.text))
						{
							continue;
						}
						m = Db.NameFromId(sessiondata, ud.text) + " har loggat ut.";
						goto inskrivning;
					case "$21":
						Db.ClearConferenceCache(sessiondata, ud.text);
						Db.ClearConfnameCache(sessiondata);
						Db.ClearUsernameCache(sessiondata);
						Db.ClearPermissionCache(sessiondata, ud.text);
						sessiondata.conftree = null;
						// Cache-only types reach the label with m still empty, so the check at the
						// label skips them.
						goto inskrivning;
					case "$22":
						Db.ClearConferenceCache(sessiondata, ud.text);
						Db.ClearConfnameCache(sessiondata);
						Db.ClearUsernameCache(sessiondata);
						Db.ClearPermissionCache(sessiondata, ud.text);
						sessiondata.conftree = null;
						goto inskrivning;
					case "$23":
						Db.ClearConferenceCache(sessiondata, ud.text);
						Db.ClearConfnameCache(sessiondata);
						Db.ClearUsernameCache(sessiondata);
						sessiondata.conftree = null;
						goto inskrivning;
					case "$31":
						// Uses the overload without a conference, unlike the single-conference
						// call in ProcessMessages.
						Db.InvalidateUnreadlistCache(sessiondata);
						Db.IncreaseUnreadCount(sessiondata, ud.text);
						if(ud.text == sessiondata.currentconf)
						{
							sessiondata.unreadlist = null;
						}
						goto inskrivning;
					case "$32": // sent a letter
					case "$36": // reads
						Db.InvalidateUnreadlistCache(sessiondata);
						if (ud.type == "$36")
						{
							Db.DecreaseUnreadCount(sessiondata, ud.text);
						}
						if(ud.text == sessiondata.currentconf)
						{
							sessiondata.unreadlist = null;
						}
						goto inskrivning;
					case "$41":
						Db.ClearConferenceCache(sessiondata, ud.text);
						Db.ClearConfnameCache(sessiondata);
						Db.ClearUsernameCache(sessiondata);
						Db.ClearPermissionCache(sessiondata, ud.text);
						goto inskrivning;
					case "$42":
						Db.ClearConferenceCache(sessiondata, ud.text);
						goto inskrivning;
					case "$43":
						Db.ClearConferenceCache(sessiondata, ud.text);
						goto inskrivning;
					case "$44":
						Db.ClearConferenceCache(sessiondata, ud.text);
						goto inskrivning;
					case "$5":
						Db.ClearConferenceCache(sessiondata, ud.text);
						goto inskrivning;
					case "*jag":
						prefix = Db.NameFromId(sessiondata, ud.ezid) + " ";
						m = wordWrapMessage(sessiondata, prefix, ud.text);
						AddToPublicMessageHistory(ud.ezid, prefix + ud.text, datetime, Constants.MESSAGE_TYPE_I);
						if( ! sessiondata.user.Flag(UserFlags.SEE_YELLS))
						{
							continue;
						}
						goto inskrivning;
					case "*min":
						prefix = Db.NameFromId(sessiondata, ud.ezid);
						if(prefix.Length > 0 && ! prefix.ToLower().EndsWith("s"))
						{
							prefix += "s";
						}
						prefix += " ";
						m = wordWrapMessage(sessiondata, prefix, ud.text);
						AddToPublicMessageHistory(ud.ezid, prefix + ud.text, datetime, Constants.MESSAGE_TYPE_MY);
						if( ! sessiondata.user.Flag(UserFlags.SEE_YELLS))
						{
							continue;
						}
						goto inskrivning;
					case "#":
						prefix = Db.NameFromId(sessiondata, ud.ezid) + ": ";
						m = wordWrapMessage(sessiondata, prefix, ud.text);
						sessiondata.lastMessageOriginator = ud.ezid;
						AddToPrivateMessageHistory(ud.ezid, prefix + ud.text, datetime, Constants.MESSAGE_TYPE_SAY);
						goto inskrivning;
					case "*": // yell
						prefix = Db.NameFromId(sessiondata, ud.ezid) + " skriker: ";
						if(sessiondata.user.Flag(UserFlags.SEE_YELLS))
						{
							if(ud.text != null)
							{
								string remainingText = ud.text;
								string ut = "";
								// Wraps inline with CRLF line ends and indents continuation lines
								// by prefix.Length.
								Util.Wordwrap(ref remainingText, out ut, sessiondata.userio.width - prefix.Length - 1);
								m = prefix + remainingText;
								if(ut.Length > 0)
								{
									m += "\r\n";
								}
								remainingText = ut;
								while(remainingText.Length > 0)
								{
									Util.Wordwrap(ref remainingText, out ut, sessiondata.userio.width - prefix.Length - 1);
									m = m  + "".PadLeft(prefix.Length, ' ') + remainingText;
									if(ut.Length > 0)
									{
										m += "\r\n";
									}
									remainingText = ut;
								}
							}
							else
							{
								m = prefix + "";
							}
						}
						// The yell is recorded whether or not it is shown. When SEE_YELLS is off,
						// m stays empty and nothing is printed.
						AddToPublicMessageHistory(ud.ezid, prefix + ud.text, datetime, Constants.MESSAGE_TYPE_YELL);
						goto inskrivning;
					case "@":
						if(sessiondata.user.Flag(UserFlags.SEE_ANONYMOUS))
						{
							prefix = "Anonymt meddelande: ";
							m = wordWrapMessage(sessiondata, prefix, ud.text);
							AddToPublicMessageHistory(ud.ezid, prefix + ud.text, datetime, Constants.MESSAGE_TYPE_ANONYMOUS);
							goto inskrivning;
						}
						// A hidden anonymous message is neither recorded nor printed.
						break;
					case "#timer": // Timer
						m = string.Format("{0}", ud.text);
						goto inskrivning;
					default: 
						if(sessiondata.user.Flag(UserFlags.SEE_UNKNOWN_MESSAGE_TYPES))
						{
							m = "Meddelande av okänd typ: " + ud.type;
							goto inskrivning;
						}
						continue;
					inskrivning:
						/*
					* skip messages sent by this user, except timers
					*/
						if(ud.ezid == sessiondata.user.ezid && ud.type != "#timer")
						{
							continue;
						}
						if(ud.ezid == "" || m == "")
						{
							continue;
						}
						if(sessiondata.user.Flag(UserFlags.BEEP) && ud.type == "#")
						{
							sessiondata.userio.Write("\a");
						}
						// The prompt is erased with backspaces once per batch, before the first
						// message written.
						if( ! displaynextsay)
						{
							/* remove prompt */
							if(prompt != "")
							{
								for(int j = 0; j < prompt.Length; j++)
								{
									sessiondata.userio.Write("\b \b");
								}
							}
							else
							{
								sessiondata.userio.NewLine();
							}
						}
						switch(ud.type)
						{
							case "#":
							case "#timer":
								Term.setColor(sessiondata, sessiondata.user.colors.get(UserColors.YELL));
								sessiondata.userio.Write("{0}: ", Db.NameFromId(sessiondata, ud.ezid));
								Term.setColor(sessiondata, sessiondata.user.colors.get(UserColors.TELL));
								// The name is written separately in one colour, then the text is
								// rewrapped without a header in the tell colour.
								prefix = wordWrapMessage(sessiondata, prefix, ud.text, true);
								sessiondata.userio.Write(prefix);
								Term.setColor(sessiondata, sessiondata.user.colors.get(UserColors.YELL));
								sessiondata.userio.NewLine();
								break;
							default:
								Term.setColor(sessiondata, sessiondata.user.colors.get(UserColors.YELL));
								sessiondata.userio.WriteLine(m);
								break;
						}
		
						displaynextsay = true;
						continue;
				}
			}
			// The colour is not restored here, unlike in ProcessMessages.
			if(displaynextsay)
			{
				if(prompt != "")
				{
					if(sessiondata.user.Flag(UserFlags.CONTROL_W))
					{
						sessiondata.userio.NewLine();
					}
					sessiondata.userio.Write(prompt);
				}
				else
				{
					sessiondata.userio.NewLine();
				}
			}
			return displaynextsay;
		}
	
		/// <summary>
		/// 
		/// </summary>
		/// <param name="buffer"></param>
		/// <param name="match"></param>
		/// <returns></returns>
		private MessageHistoryEntry[] GetMessages(ArrayList buffer, int count, string match)
		{
			// A null match throws here. An empty or blank match returns entries without filtering.
			match = match.Trim().ToLower();
			bool do_match = (match != "");
			int ct = 0;

			// limit the number of messages to receive at a time
			if (count > 10000){ count = 10000;}

			if (count == 0){count = 10;}
			MessageHistoryEntry[] mhtmp = new MessageHistoryEntry[count];
			// Walks from newest to oldest until count entries are taken or the buffer runs out.
			for(int i = buffer.Count - 1; ct < count && i >= 0; i--) 
			{
				if(do_match) 
				{
					if(((MessageHistoryEntry)buffer[i]).message.ToLower().IndexOf(match) >= 0) 
					{
						mhtmp[ct++] = (MessageHistoryEntry)buffer[i];
					}
				} 
				else 
				{
					mhtmp[ct++] = (MessageHistoryEntry)buffer[i];
				}
			}
			// Reversed back into chronological order. Example: buffer [a, b, c, d] with count 2
			// gives [d, c] first, then [c, d].
			MessageHistoryEntry[] mh = new MessageHistoryEntry[ct];
			for(int i = 0; i < ct; i++) 
			{
				mh[i] = mhtmp[ct - i - 1];
			}
			return mh;
		}
	
		/// <summary>
		/// 
		/// </summary>
		/// <param name="count"></param>
		/// <returns></returns>
		public MessageHistoryEntry[] GetPrivateMessages(int count, string match)
		{
			return GetMessages(privateMessageHistory, count, match);
		}
	
		/// <summary>
		/// 
		/// </summary>
		/// <param name="count"></param>
		/// <returns></returns>
		public MessageHistoryEntry[] GetPublicMessages(int count, string match)
		{
			return GetMessages(publicMessageHistory, count, match);
		}
	
		/// <summary>
		/// Sets the delay in ms for the message checker
		/// default 2000
		/// </summary>
		public void StartMessageChecker()
		{
			// Uses the configured default delay.
			StartMessageChecker(Constants.MESSAGE_CHECKER_THREAD_TIMEOUT);
		}

		/// <summary>
		/// Sets the delay in ms for the message checker
		/// </summary>
		/// <param name="delay">Delay in ms</param>
		public void StartMessageChecker(int delay)
		{
			checkerThreadDelay = delay;
			killCheckerThread = false;
			lock(typeof(ActivityList))
			{
				if(messageBufferList == null)
				{
					messageBufferList = new ArrayList();
				}
				MessageBuffer mb;
				// Registers this instance's key and event. Calling this twice for one instance
				// adds a second entry with the same key.
				mb.key = key;
				mb.buffer = new ArrayList();
				mb.newMessageEvent = this.newMessageEvent;
				messageBufferList.Add(mb);
				keyList = new string[messageBufferList.Count];
				for(int i = 0; i < messageBufferList.Count; i++)
				{
					keyList[i] = ((MessageBuffer)messageBufferList[i]).key;
				}
				// A thread starts only when the list grows to one key. The older thread sees
				// checker changed and exits.
				if(keyList.Length == 1) {
					checker = new Thread(new ThreadStart(CheckerThread));
					checker.Name = "Checker";
					checker.Start();
				}
				if(keyList.Length > maxkeylistsize)
				{
					maxkeylistsize = Math.Max(maxkeylistsize, keyList.Length);
				}
			}
		}
	
		/// <summary>
		/// 
		/// </summary>
		public void StopMessageChecker()
		{
			lock(typeof(ActivityList))
			{
				// Must follow StartMessageChecker, since a null messageBufferList makes foreach
				// throw. Removing inside foreach is followed at once by break, so the enumerator
				// never moves past the change.
				foreach(MessageBuffer mb in messageBufferList)
				{
					if(mb.key == key)
					{
						messageBufferList.Remove(mb);
						break;
					}
				}
				keyList = new string[messageBufferList.Count];
				for(int i = 0; i < messageBufferList.Count; i++)
				{
					keyList[i] = ((MessageBuffer)messageBufferList[i]).key;
				}
				// With no keys left, the checker returns on its next pass.
				if(keyList.Length == 0) {
					killCheckerThread = true;
				}
			}
		}
	
		/// <summary>
		/// Method for sending private messages ("#").
		/// </summary>
		/// <param name="receiverId"></param>
		/// <param name="message"></param>
		/// <returns>
		/// Returns a string of tokens not permitted to use to send message.
		/// </returns>
		public string SendPrivateMessage(SessionData sessiondata, string receiverId, string message)
		{
			// Sends as a private message, type "#".
			return SendPrivateMessage(sessiondata, receiverId, message, "#");
		}
	
		/// <summary>
		/// Méthod for sending ekom-messages
		/// </summary>
		/// <param name="receiverId">Receiver</param>
		/// <param name="message">Message to send</param>
		/// <param name="type">Messagetype (should be a $-message or a *-token)</param>
		/// <returns></returns>
		public string SendPrivateMessage(SessionData sessiondata, string receiverId, string message, string type)
		{
			MessagingProxy mp = new MessagingProxy();
			string msgtok = null;
			try
			{
				// Three results: null when the call fails, "" when the server's token differs from
				// receiverId, and receiverId on success. History and nSayLines change only on
				// success.
				msgtok = mp.send(this.key, receiverId, type, message);
				if(msgtok != receiverId)
				{
					return "";
				} 
			}
			catch(System.Web.Services.Protocols.SoapException soapex)
			{
				Db.SoapException("SendPrivateMessage", soapex, sessiondata);
				return null;
			}
			catch(System.Net.WebException weberr)
			{
				Db.WebException("SendPrivateMessage", weberr, sessiondata);
				return null;
			}
			catch(Exception ex)
			{
				Db.GeneralException("SendPrivateMessage", ex, sessiondata);
				return null;
			}
			DateTime datenow = DateTime.Now;
			AddToPrivateMessageHistory(receiverId, "=>" + Db.NameFromId(sessiondata, receiverId) + 
				": " + message, datenow.ToString("d") + " " + datenow.ToString("t"), Constants.MESSAGE_TYPE_SAY);
			sessiondata.user.nSayLines++;
			return msgtok;
		}
	
		/// <summary>
		/// 
		/// </summary>
		/// <param name="receiverId"></param>
		/// <param name="message"></param>
		/// <returns></returns>
		public string[] SendMulticastMessage(SessionData sessiondata, string[] receiverId, string message)
		{
			return SendMulticastMessage(sessiondata, receiverId, message, "#");
		}

		/// <summary>
		/// Multicast. Receivers won't be informed of the other receivers
		/// </summary>
		/// <param name="receiverId">Receiver ids</param>
		/// <param name="message">Text message</param>
		/// <param name="type">EkOM type</param>
		/// <returns></returns>
		public string[] SendMulticastMessage(SessionData sessiondata, string[] receiverId, string message, string type)
		{
			string[] msgtoklist = null;
			MessagingProxy mp = new MessagingProxy();
			try
			{
				// Returns the proxy's token list, or null on any failure.
				msgtoklist = mp.sendList(this.key, receiverId, type, message);
			}
			catch(System.Web.Services.Protocols.SoapException soapex)
			{
				Db.SoapException("SendMulticastMessage", soapex, sessiondata);
				return null;
			}
			catch(System.Net.WebException weberr)
			{
				Db.WebException("SendMulticastMessage", weberr, sessiondata);
				return null;
			}
			catch(Exception ex)
			{
				Db.GeneralException("SendMulticastMessage", ex, sessiondata);
				return null;
			}
	
			DateTime datenow = DateTime.Now;
			// The history entry is keyed by the first receiver, so an empty receiverId array
			// throws after a successful send.
			AddToPrivateMessageHistory(receiverId[0], "=>(flera): " + message, datenow.ToString("d") + " " + datenow.ToString("t"), Constants.MESSAGE_TYPE_MULTICAST);
			sessiondata.user.nSayLines++;
			return msgtoklist;
		}

		/// <summary>
		/// Method for sending public messages ("*").
		/// </summary>
		/// <param name="message"></param>
		/// <returns>
		/// Returns a string of tokens not permitted to use to send message
		/// Returns 0 on success.
		/// </returns>
		public int SendPublicMessage(SessionData sessiondata, string message)
		{
			return SendPublicMessage(sessiondata, "*", message);
		}
	
		/// <summary>
		/// 
		/// </summary>
		/// <param name="sessiondata"></param>
		/// <param name="type"></param>
		/// <param name="message"></param>
		/// <returns>
		/// Returns a string of tokens not permitted to use to send message
		/// Returns 0 on success.
		/// </returns>
		public int SendPublicMessage(SessionData sessiondata, string type, string message)
		{
			ActivityEntry[] onlineusers, activeusers;
			bool useMulticast = false;
			string[] recipients = null;

			// When both lists are known and their lengths differ, only active users get the
			// message through sendList. Example: 10 online and 7 active send to those 7; otherwise
			// the message is broadcast.
			onlineusers = Db.GetOnlineUsers(sessiondata, false);
			activeusers = Db.GetActiveUsers(sessiondata, false);
			if(onlineusers != null && activeusers != null && onlineusers.Length != activeusers.Length)
			{
				recipients = new string[activeusers.Length];
				for(int i = 0; i < recipients.Length; i++)
				{
					recipients[i] = activeusers[i].userid;
				}

				useMulticast = true;
			}
			string[] returnvals;
			MessagingProxy mp = new MessagingProxy();

			try
			{
				if(useMulticast)
				{
					returnvals = mp.sendList(this.key, recipients, type, message);
				}
				else
				{
					returnvals = mp.broadcast(this.key, type, message);
				}
			}
			catch(System.Web.Services.Protocols.SoapException soapex)
			{
				Db.SoapException("SendPublicMessage", soapex, sessiondata);
				// Every failure returns -1 before nYellLines is counted.
				return -1;
			}
			catch(System.Net.WebException weberr)
			{
				Db.WebException("SendPublicMessage", weberr, sessiondata);
				return -1;
			}
			catch(Exception ex)
			{
				Db.GeneralException("SendPublicMessage", ex, sessiondata);
				return -1;
			}
			sessiondata.user.nYellLines++;
			if(returnvals == null)
			{
				return 0;
			}
			// Returns the number of tokens the server sent back, or 0 when it sent none.
			return returnvals.Length;
		}
	}
}
