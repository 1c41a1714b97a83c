using System;
using System.Collections;

namespace RalsaTec
{
	public class Conference
	{
		public DateTime created;
		public DateTime updated;
		public DateTime expireDate;
	
		public string name;
		public string ezid;
		public string creator;
		public string parent;
		public string replyConf;
		public string[] keywords;

		public int presentation;
		public int note;
		public int doccount;
		public int childcount;
		public int defaultpermission;

		public ArrayList children;
		public int[] docs;

		/// <summary>
		/// Starts with an empty children list and an empty docs array, so neither is null after
		/// construction.
		/// </summary>
		public Conference()
		{
			children = new ArrayList();
			docs = new int[0];
		}
	}
}
