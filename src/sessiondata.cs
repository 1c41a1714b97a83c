/*
 * Holds all state of one connected session: its user, terminal IO, parser, history, reply and
 * search stacks, and per-session caches. The constructor creates the collections and caches but
 * leaves user, userio, parser, activitylist and the stacks null, so these must be assigned before
 * SaveUserData or Dispose runs. A static counter is raised in the constructor and lowered in the
 * finalizer, so it counts instances not yet finalized.
 */
using System;
using System.Collections;

namespace RalsaTec
{
	public class SessionData
	{
		/// <summary>
		/// Changed only through Interlocked, since finalizers run on their own thread.
		/// </summary>
		public static int	instances;

		// The editor's names of the GetLine status.
		public const int CTRL_NORMAL = Constants.GETLINE_STATUS_OK;
		/// <summary>
		/// These share values with ReadStrErr but not their meanings by name. CTRL_CR and
		/// ReadStrErr.USER_EXIT_ALT_F2 are both 1, so compare by value. Status 2 has no CTRL_ name.
		/// </summary>
		public const int CTRL_CR = Constants.GETLINE_STATUS_SAVE;
		public const int CTRL_ABORT = Constants.GETLINE_STATUS_ABORT;
		public const int CTRL_BACKSPACE = Constants.GETLINE_STATUS_PREVIOUS_LINE;
		public const int CTRL_ESCAPED_WITH_TEXT = Constants.GETLINE_STATUS_REDRAW_LINE;
		public const int CTRL_ESCAPED_WITHOUT_TEXT_USED = Constants.GETLINE_STATUS_WORDWRAP;
		public const int CTRL_READ = Constants.GETLINE_STATUS_READ_TEXT;
		public const int CTRL_ESCAPED_WITHOUT_TEXT = Constants.GETLINE_STATUS_LOST_CONNECTION;

		// Sessionsspecifik information
		public string		sessionId;
		public string		parameters;
		public string		unparsedcommand;
		public string		currentconf;
		public string		from;
		public DateTime		logintime;
		public bool			logout;
		public bool			restart;
		public bool			shutdown;
		public bool			nosession;

		// Sessionsuppgifter (vi är i)
		public Document		document;

		// Användaruppgifter
		public IUserIO		userio;
		public User			user;
		public ActivityList	activitylist;
		// En huvud-cache motsvarande Db.cache (finns i DbCache nu).
		// Används i svarstacken.
		public DbCache		globalDbCache;
		public Stack		replystack;
		public Stack		queueStack;
		public Stack		searchStack;

		public Parser		parser;

		// Historieinformation och liknande
		public string		lastMessageOriginator;
		public int			lastdoc;
		public int			previousdoc;
		public int			senastdoc;
		public int			markeddoc;
		public ParseItem	rootobject;

		public ArrayList	history;
		public ArrayList	unreadqueue;
		public ArrayList	unreadcountlist;
		public ArrayList	awaitconferencelist;
		public int[]		unreadlist;

		public Timer		timer;

		// Specifikations system
		public SystemValues		systemValues; // Systemwide values, not per user.

		// Mötesnamnscachning
		public int					confnameversion;
		public Hashtable			confnamecache;

		// Mötesträdcachning
		public Tree					conftree;

		// Rättighetscachning
		public int					permissionversion;
		public Hashtable			permissioncache;

		// Unreadlist caching (Session local)
		public Cache				unreadlistCache;
		public int					unreadlistCacheHits;
		public int					unreadlistCacheMisses;

		// Document caching (Session local)
		public DocumentCache		docCache;
		public int					doccacheHits;
		public int					doccacheMisses;

		public SessionData()
		{
			System.Threading.Interlocked.Increment(ref instances);
			history = new ArrayList();
			unreadqueue = new ArrayList();
			unreadcountlist = new ArrayList();
			awaitconferencelist = new ArrayList();
			timer = new Timer(this);

			shutdown = false;
			nosession = false;
			logout = false;
			systemValues = new SystemValues();

			confnameversion = -1;
			confnamecache = new Hashtable();

			permissionversion = -1;
			permissioncache = new Hashtable();

			docCache = new DocumentCache(1, 0);
			unreadlistCache = new Cache(3, Constants.UNREADLIST_TTL);
		}

		~SessionData()
		{
			System.Threading.Interlocked.Decrement(ref instances);
		}

		/// <summary>
		/// Runs in this order: the activity entry is marked as logging out, and message checking
		/// and the timer stop. Then the unread queue is processed and the user is saved with
		/// lastlogout set to now. Only after that is the activity entry removed. userio,
		/// activitylist and user are used without null checks.
		/// </summary>
		public void SaveUserData() // Used by forcedlogout
		{
			Util.Log(this, "Forced Logout started");
			userio.linecount = 0;
			activitylist.Update("loggar_ut","");
			activitylist.StopMessageChecker();
			if (timer != null && timer.IsRunning())
			{
				timer.Stop();
			}
			Db.ProcessUnreadQueue(this, unreadqueue);
			user.lastlogout = DateTime.Now;
			Db.SaveUser(this);
			activitylist.Remove();
			Util.Log(this, "Forced Logout completed");
		}

		/// <summary>
		/// Sets shutdown first, then stops activity and the timer if they exist, and closes the
		/// database connection for sessionId. userio is used without a null check, so it must be
		/// set.
		/// </summary>
		public void Dispose()
		{
			shutdown = true;
			if (activitylist != null)
			{
				activitylist.StopMessageChecker();
				activitylist.Remove();
			}
			if (timer != null && timer.IsRunning())
			{
				timer.Stop();
			}
			Db.CloseConnection(sessionId);
			userio.Dispose();
		}
	}
}
