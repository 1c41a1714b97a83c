/*
 * Gathers the program's numeric and string settings as compile-time constants, and gives several
 * of them enum and class names used elsewhere. Const values are copied into every place that uses
 * them, so changing one means rebuilding every dependent assembly.
 */
using System;

namespace RalsaTec
{
	public class Constants
	{
		public const string VersionNumber = "1.3.0.0";
		public const string Version = "RalsaTec Telnet Client v" + VersionNumber;
		public const int CHARSET_GENERIC = 0; // OBSOLUTE
		public const int CHARSET_ISO_8859_1 = 1;
		public const int CHARSET_CP437 = 2;
		public const int CHARSET_MAC = 3;
		public const int CHARSET_GENERIC_CP437 = 4;
		public const int CHARSET_GENERIC_ISO_8859_1 = 5;
		public const int CHARSET_NORWEIGAN_ISO_8859_1 = 6;

		public const int CHARSET_DETECT = 99; // Special value used when in the login phase.

		/// <summary>
		/// These share the values 1 and 2 with User.terminalTypes, but they are separate constants;
		/// changing one does not change the other.
		/// </summary>
		public const int TERM_TTY = 1;
		public const int TERM_VT100 = 2;

		public const int MAX_LOGINNAMELEN = 64;
		public const int MAX_USERNAMELEN = 64;
		public const int MAX_CONFERENCENAMELEN = 64;
		public const int	MAX_PASSWORDLEN = 64;

		public const int	UPDATE_THREAD_UPDATE_TIMEOUT = 2000;
		public const int	MESSAGE_CHECKER_THREAD_TIMEOUT = 2000;
		public const int	CLEANER_THREAD_TIMEOUT = 300000;

		public const int	IDLE_LIMIT = 300;
		public const int	LOGIN_TIMEOUT = 30000;

		// Skapade cachningar
		public const int	UNREADLIST_TTL = 3600;
		public const int	CONFERENCE_CACHE_TTL = 3600;
		public const int	CONFERENCE_CACHE_FUZZY = 600;
		public const int	CONFERENCE_CACHE_RELOAD_LIMIT = 10;
		public const int	ACTIVITYLIST_TTL = 10;

		// Övrigt
		public const int	FILTER_AUTODELETE_DAYS = 120;

		public const int	READTHREAD_BUFFERT_SIZE = 8192;
		public const int	MAX_URL_LENGTH = 512;

		/// <summary>
		/// The statuses are numbered 0 to 8 without gaps. ReadStrErr below and SessionData's CTRL_
		/// constants take their values from them, so renumbering one of these changes all three
		/// sets of names.
		/// </summary>
		public const int GETLINE_STATUS_OK = 0;
		public const int GETLINE_STATUS_SAVE = 1;
		public const int GETLINE_STATUS_USERBREAK = 2;
		public const int GETLINE_STATUS_ABORT = 3;
		public const int GETLINE_STATUS_PREVIOUS_LINE = 4;
		public const int GETLINE_STATUS_REDRAW_LINE = 5;
		public const int GETLINE_STATUS_WORDWRAP = 6;
		public const int GETLINE_STATUS_READ_TEXT = 7;
		public const int GETLINE_STATUS_LOST_CONNECTION = 8;

		public const int MESSAGE_TYPE_YELL = 1;
		public const int MESSAGE_TYPE_I = 2;
		public const int MESSAGE_TYPE_SAY = 3;
		public const int MESSAGE_TYPE_MY = 4;
		public const int MESSAGE_TYPE_MULTICAST = 5;
		public const int MESSAGE_TYPE_ANONYMOUS = 6;

		public const char EDITOR_HARD_CR_CHAR = '\n';

		public const int SHUTDOWN_NORMAL = 0;
		public const int SHUTDOWN_IDLE = 1;
	}

	// The GetLine status, by the names TelnetUserIO uses; numbered as GETLINE_STATUS_*.
	public enum ReadStrErr
	{
		/// <summary>
		/// Each member takes one status value, so casting between int and ReadStrErr keeps the
		/// meaning. For example, status 8 is SESSION_INTERRUPTED.
		/// </summary>
		OK = Constants.GETLINE_STATUS_OK,
		USER_EXIT_ALT_F2 = Constants.GETLINE_STATUS_SAVE,
		ENTER_USER_BREAK = Constants.GETLINE_STATUS_USERBREAK,
		USER_EXIT_ALT_F4 = Constants.GETLINE_STATUS_ABORT,
		USER_EXIT_BACKSPACE = Constants.GETLINE_STATUS_PREVIOUS_LINE,
		USER_EXIT_ALT_LEFT = Constants.GETLINE_STATUS_REDRAW_LINE,
		USER_EXIT_LINE_FULL = Constants.GETLINE_STATUS_WORDWRAP,
		USER_EXIT_ALT_RIGHT = Constants.GETLINE_STATUS_READ_TEXT,
		SESSION_INTERRUPTED = Constants.GETLINE_STATUS_LOST_CONNECTION
	}

	// Object types of the backend.
	public class DbTypes
	{
		public const int USER = 1;
		public const int CONFERENCE = 4;
	}

	// Formats of Util.NiceWriteDate.
	public enum ConvertStyle
	{
		/// <summary>
		/// Enum members must be compile-time constants, so Util.DATE_FMT_LONG and
		/// DATE_FMT_LONG_WITHOUT_SECONDS are integral consts, and a ConvertStyle value casts
		/// straight to them.
		/// </summary>
		DateTimeSeconds = Util.DATE_FMT_LONG,
		DateTime = Util.DATE_FMT_LONG_WITHOUT_SECONDS
	}
}
