/*
 * Records repeated events per user name and reports a user as blocked when five of them fall
 * within five minutes. BlockedUser keeps the last five timestamps in a ring buffer;
 * BlockedUserCache maps names to these records in a Hashtable and caps how many names it keeps,
 * evicting the one inserted earliest. Calling add records an event, while isBlocked only reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace RalsaTec
{
	public class BlockedUser
	{
		public BlockedUser()
		{
			for (int i = 0; i < TIMES; i++)
				time[i] = DateTime.MinValue;
		}

		public BlockedUser(string user)
		{
			this.user = user;
			for (int i = 0; i < TIMES; i++)
				time[i] = DateTime.MinValue;

			// The first event goes into slot 0 and timeIndex moves to 1; unused slots stay at
			// DateTime.MinValue, which never counts as recent.
			time[timeIndex++] = DateTime.Now;
		}

		public void addDateTime(DateTime dt)
		{
			if (timeIndex >= TIMES)
				timeIndex = 0;

			time[timeIndex++] = dt;
		}

		public void setBlocked()
		{
			DateTime dt = DateTime.Now;

			for (int i = 0; i < TIMES; i++)
				time[i] = dt;
		}

		public bool isBlocked()
		{
			int have = 0;
			DateTime dt = DateTime.Now;
			// Blocked only when all five slots lie within MINUTES of now; events at minutes 0, 1,
			// 2, 3 and 4 give five recent slots at minute 4.
			for (int i = 0; i < TIMES; i++)
				if (time[i].AddMinutes(MINUTES) >= dt)
					have++;

			if (have >= TIMES)
				return true;

			return false;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			sb.Append(String.Format("user: {0}, ", user));
			sb.Append(String.Format("timeIndex: {0}, ", timeIndex));
			for (int i = 0; i < TIMES; i++)
				sb.Append(String.Format("time[{0}]: {1}, ", i, time[i]));

			return sb.ToString();
		}
		

		private const int TIMES = 5;
		private const int MINUTES = 5;

		public string user;
		private int timeIndex;
		public DateTime[] time = new DateTime[TIMES];
	}



	public class BlockedUserCache
	{
		public BlockedUserCache()
		{
			this.size = 100;
		}

		public BlockedUserCache(int size)
		{
			this.size = size;
		}		

		public bool isBlocked(string user)
		{
			if (cache.ContainsKey(user))
			{	
				BlockedUser bu = (BlockedUser)cache[user];
  
				if (bu.isBlocked())
					return true;

				return false;
			}

			return false;
		}

		public void add(string user)
		{
			BlockedUser bu = null;

			if (cache.ContainsKey(user))
			{
				bu = (BlockedUser)cache[user];
				bu.addDateTime(DateTime.Now);

				if (bu.isBlocked())
					bu.setBlocked();

				return;
			}

			bu = new BlockedUser(user);

			// Existing names are never requeued, so eviction follows first insertion, not latest
			// activity; size must be at least 1, since with 0 the first add dequeues an empty
			// queue and throws.
			if (queue.Count >= size)
				cache.Remove(queue.Dequeue());

			queue.Enqueue(user);
			cache.Add(user, bu);
		}

		private int size = 0;
		private Hashtable cache = new Hashtable();
		private Queue<string> queue = new Queue<string>();

	}
}
