/*
 * Holds the shared in-memory cache state. DbCache keeps one instance, built by the static field
 * initializer, and its constructor calls Init to create empty conference and user-name tables and
 * clear the activity array. Callers reach it through getInstance and read or fill its public
 * fields directly. Expiry is judged per conference against its expireDate.
 */
namespace RalsaTec
{
	using System;
	using System.Collections;


	public class SystemVars
	{
		public DateTime created;
		public DateTime modified;
		public static int lastdoc;
		

	}

	public class CachedDocList
	{
		public string ezid;
		public int[] list;
		
	}

	public class DbCache
	{
		private static DbCache instance = new DbCache();

		public Hashtable conferences	= null;
		public long		confCacheHits	=0;
		public long		confCacheMisses	=0;
		
		public Hashtable usernamecache = null;
		public int usernameversion=-1;
		
		public ActivityEntry[] vilkacache = null;
		public DateTime lastvilkafetch;
		public int vilkacachehits =0;
		public int vilkacachemisses =0;
		

		private DbCache()
		{
			Init();
		}

		public static DbCache getInstance()
		{
			return instance;
		}
		
		public bool isExpired (Conference conf)
		{
			return isExpired (conf, DateTime.Now);
		}
		public bool isExpired (Conference conf, DateTime time)
		{
			// The comparison is inclusive, so a conference whose expireDate equals time already
			// counts as expired.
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
			foreach (Conference c in conferences.Values)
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
			conferences = new Hashtable();

			usernamecache = new Hashtable();
			usernameversion = -1;
			
			vilkacache = null;
		}

	}

}
