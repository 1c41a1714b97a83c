/*
 * Holds a conference's record as public fields and defines the permission values used with it.
 * Conference itself is only data. The permission constants are sums of ConferenceAccess bits, and
 * every access value has bit 1 set.
 */
using System;
using System.Collections;

namespace RalsaTec
{
	public class Conference
	{
		// What Document.AddReceiver answers.
		public enum Recipient { ok = 0, mottagarelistan_fylld = 1, errors = 2 }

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

		public Conference()
		{
			children = new ArrayList();
			// children and docs start empty rather than null. keywords and the string fields stay
			// null until they are set.
			docs = new int[0];
		}
	}

	// Permission bits: a conference's default permission and a user's rights in it.
	public enum ConferenceAccess
	{
		STATUS_PERMISSION = 1,
		READ_PERMISSION = 3,
		WRITE_PERMISSION = 5,
		ADMIN_PERMISSION = 9
	}

	public class ConferencePermissions
	{
		/// <summary>
		/// 7 is READ_PERMISSION 3 | WRITE_PERMISSION 5, and ALL 15 adds ADMIN_PERMISSION 9 to that.
		/// </summary>
		public const int READ_WRITE = 7;
		public const int ALL = 15;
	}

	public class PermissionType
	{
		public const int EDITCONFINFO = ConferencePermissions.ALL;
	}

	public class Membership
	{
		public const int PERMISSION_READ_WRITE_REPLY = ConferencePermissions.READ_WRITE;
	}

	public enum ConfTypeMasks
	{
		AllowAnonymous = ConferencePermissions.READ_WRITE
	}
}
