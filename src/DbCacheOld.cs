/*
 * Holds the same cache state as DbCache, but keeps conferences and doclists in ArrayLists. The
 * static constructor builds the single instance and runs Init before getInstance can hand it out.
 * getNumberOfConferencesExpired walks the list and counts entries that Db.TypeFromEzid reports as
 * CONFERENCE and that are expired at one shared instant.
 */
namespace RalsaTec
{
	using System;
	using System.Collections;

	public class DbCacheOld
	{
		private static DbCacheOld instance;

		public ArrayList conferences		= null;
		public long		confCacheHits	=0;
		public long		confCacheMisses	=0;
		
		public ArrayList doclists = null;


		public Hashtable usernamecache = null;
		public int usernameversion=-1;
		
		public ActivityEntry[] vilkacache = null;
		public DateTime lastvilkafetch;
		public int vilkacachehits =0;
		public int vilkacachemisses =0;
		

		static DbCacheOld()
		{
			instance = new  DbCacheOld();
			instance.Init();
		}

		public static DbCacheOld getInstance()
		{
			return instance;
		}

		public bool isExpired (Conference conf)
		{
			return isExpired (conf, DateTime.Now);
		}
		public bool isExpired (Conference conf, DateTime time)
		{
			if (time >= conf.expireDate)
			{
				return true;
			}
			return false;
		}


		public int getNumberOfConferencesExpired (SessionData sessiondata)
		{
			int num = 0;
			DateTime now = DateTime.Now;
			// foreach casts each element to Conference, so any other object stored in the list
			// throws InvalidCastException here.
			foreach (Conference c in conferences)
			{
				if (Db.TypeFromEzid (sessiondata, c.ezid)
				    	== DbTypes.CONFERENCE
				    		&& isExpired(c,now))
				{
					++num;
				}
			}
			return num;
		}


		public void Init()
		{
			conferences = new ArrayList();
			doclists = new ArrayList();
			usernamecache = new Hashtable();
			usernameversion = -1;
			
			vilkacache = null;
		}

	}

}
