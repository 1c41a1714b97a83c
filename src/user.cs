/*
 * Defines a user's profile: identity, counters, contact details, terminal settings, a
 * FilterManager and a set of on/off option flags. The flags live in a bool array indexed by the f_
 * constants, and flagnames gives each index a display name and category, so its order must follow
 * the f_ numbering. Many other names, in this file and elsewhere, are aliases for the same
 * indices. Reads and writes go through TestFlag, SetFlag and ClearFlag, which reject out-of-range
 * numbers with a console message. ProcessStartupCommands runs the commands stored in the user's
 * startup document through the session parser.
 */
using System;
using System.Collections;

namespace RalsaTec
{
	/// <summary>
	/// Pairs a flag's display name with one of the FLAG_CATEGORY values; the constructor takes the
	/// name first.
	/// </summary>
	public struct Flag
	{
		public int category;
		public string name;

		public Flag(string name, int category)
		{
			this.name = name;
			this.category = category;
		}
	}

	public class User
	{
		/// <summary>
		/// Equals the number of entries in flagnames (37, indices 0 to 36); the flags array has one
		/// more slot, index 37.
		/// </summary>
		public const int MAX_FLAGS = 37;

		public const int f_notify_logons=0;
		public const int f_show_yell=1;
		public const int f_sound_bell=2;
		public const int f_nerd=3;
		public const int f_short_where=4;
		public const int f_document_footers=5;
		public const int f_subject_change_on_reply=6;
		public const int f_expert=7;
		public const int f_newline_msgatprompt=8;
		public const int f_document_feedback=9;

		public const int f_smart_date=10;
		public const int f_space_equals_enter=11;
		public const int f_review_is_default=12;
		public const int f_accept_private_messages=13;
		public const int f_debug=14;
		public const int f_show_parenthesis_on_reply=15;
		public const int f_backspace_equals_change_subject=16;
		public const int f_editormessages=17;
		public const int f_activity_updates=18;
		public const int f_clear_screen_before_text=19;

		public const int f_resign_conf_equals_next_conf=20;
		public const int f_join_equals_no_unread_texts=21;
		public const int f_show_note=22;
		public const int f_numbers_written_as_text=23;
		public const int f_detailed_feedback=24;
		public const int f_textstatus_as_default=25;
		public const int f_show_conference_name=26;
		public const int f_conftree=27;
		public const int f_show_unread_at_prompt=28;
		public const int f_dont_prioritize_mailbox=29;

		public const int f_hide_ip=30;
		public const int f_automatic_prompt_update=31;
		public const int f_global_searches=32;
		public const int f_anonymous_messages=33;
		public const int f_show_color=34;
		public const int f_show_timestamp_on_idle_messages=35;
		public const int f_editor_show_hard_cr=36;

		// Other names of the f_ indices above.
		public const int FLAG_HIDE_TEXT_FOOTER = f_document_footers;
		public const int FLAG_FEEDBACK = f_document_feedback;
		public const int FLAG_REVIEW_REPLY = f_detailed_feedback;
		public const int FLAG_RESPOND = f_show_parenthesis_on_reply;
		public const int FLAG_VISIBLE = f_show_conference_name;
		public const int FLAG_USE_BULLET = f_editor_show_hard_cr;
		public const int FLAG_NO_MEMBERS = f_expert;
		/// <summary>
		/// Several names share one index, so setting FLAG_ARCHIVE also sets f_nerd,
		/// boolFlags.cluster_logout, UserFlags.fElisp and FlagTypes.UF_LangEnglish, all index 3.
		/// </summary>
		public const int FLAG_ARCHIVE = f_nerd;

		public const int SIZE_ANSWER = 64;

		// state is the spare slot after the named flags: set while the user is online.
		public enum boolFlags
		{
			/// <summary>
			/// The values are flag indices, so Flag(boolFlags) and SetFlag(boolFlags) only cast and
			/// reuse the int versions.
			/// </summary>
			see_dynamic = f_show_yell,
			cluster_logout = f_nerd,
			no_help = f_expert,
			state = MAX_FLAGS,
			extra_status = f_activity_updates,
			apu_fixed = f_automatic_prompt_update,
			see_finger = f_anonymous_messages
		}

		public class uinteger
		{
			public const int preamble_color = Colorscheme.COLOR_NORMAL_TEXT;
		}

		/// <summary>
		/// Categories run from 1 to 7, and all seven appear in flagnames; no flag uses 0.
		/// </summary>
		public const int MAX_FLAG_CATEGORIES = 7;
		public const int FLAG_CATEGORY_MISC = 1;
		public const int FLAG_CATEGORY_PRIVACY = 2;
		public const int FLAG_CATEGORY_MESSAGES = 3;
		public const int FLAG_CATEGORY_PROMPT = 4;
		public const int FLAG_CATEGORY_MEMBERSHIP = 5;
		public const int FLAG_CATEGORY_READ = 6;
		public const int FLAG_CATEGORY_WRITE = 7;


		public string ezid;					// rot id
		public string name;					// Display name (persnamn)
		public string sysname;				// Inloggningsnamn
		public string password;
		public string creator;				// parent creator
		public string parent;
		public int children;
		public DateTime created;
		public DateTime updated;
		public DateTime lastlogin;
		public DateTime lastlogout;

		public int nLogins;
		public int nRead;
		public int nWritten;
		public int nSayLines;
		public int nYellLines;
		public int nQuestionaires;

		public Alias[] aliases;
		public FilterManager filtermanager;
		public string[] members;
		public ArrayList marks;

		public int presentation;
		public int note;
		public int startupcommands;

		public DateTime lastconfcreateddate;
		public int confscreatedtoday;
		public int activitySortOrder;
		public int conferenceSortOrder;
		
		public string posFeedbackString;
		public string negFeedbackString;
		public int idleTimeout;
		public int idleFilter;

		public int[] drafts;
		public TranslateKeyStruct[] tks;

		/// <summary>
		/// Has MAX_FLAGS + 1 slots, allocated in the constructor.
		/// </summary>
		private bool[] flags;

		public string prompt;
		public string address1;
		public string address2;
		public string address3;
		public string address4;
		public string phone1;
		public string phone2;
		public string phone3;
		public string email1;
		public string email2;
		public string homepage;
		public string organisation;

		public int terminalwidth;
		public int terminalheight;
		public int textwidth;
		public int terminaltype;
		public int colorScheme;

		public Colorscheme colors;

		/// <summary>
		/// Entry i names flag i: entry 0 is f_notify_logons, entry 13 is f_accept_private_messages,
		/// and entry 36 is f_editor_show_hard_cr. Inserting or moving an entry shifts every later
		/// name and every later GetFlagId result. Being an instance field, the table is built again
		/// for each User.
		/// </summary>
		public Flag[] flagnames = {
									  new Flag("(Visa) närvaromeddelanden",	                        User.FLAG_CATEGORY_MESSAGES),
									  new Flag("(Visa) skrik",												User.FLAG_CATEGORY_MESSAGES),
									  new Flag("(Tillåt) ljud (vid säg)",									User.FLAG_CATEGORY_MESSAGES),
									  new Flag("(Jag är en) nörd",											User.FLAG_CATEGORY_MISC),
									  new Flag("Kort (var-utskrift)",										User.FLAG_CATEGORY_MISC),
									  new Flag("Författare (efter text)",									User.FLAG_CATEGORY_READ),
									  new Flag("Ärendeändring (vid kommentar)",								User.FLAG_CATEGORY_WRITE),
									  new Flag("Expert (på KOM-system)",									User.FLAG_CATEGORY_MISC),
									  new Flag("Tomrad (vid) meddelanden (vid prompten)",					User.FLAG_CATEGORY_MESSAGES),
									  new Flag("Puckar och dissar (efter texter)",							User.FLAG_CATEGORY_READ),

									  new Flag("(Visa datum i) smart (format)",								User.FLAG_CATEGORY_READ),
									  new Flag("Mellanslag (ger vagnretur vid kommandoprompten)",			User.FLAG_CATEGORY_PROMPT),
									  new Flag("Återse (är) default (vid textläsning)",						User.FLAG_CATEGORY_READ),
									  new Flag("(Visa) säg",												User.FLAG_CATEGORY_MESSAGES),
									  new Flag("(Visa) debuginfo",											User.FLAG_CATEGORY_MISC),
									  new Flag("(Visa) parenteser (runt kommentar)",						User.FLAG_CATEGORY_READ),
									  new Flag("(Tillåt) backspace (att backa upp på ärenderaden i radeditorn)",	User.FLAG_CATEGORY_WRITE),
									  new Flag("(Visa) meddelanden (säg/skrik) i redigeringsläge",			User.FLAG_CATEGORY_MESSAGES),
									  new Flag("(Visa) aktivitet (i) vilkalistan",							User.FLAG_CATEGORY_PRIVACY),
									  new Flag("Rensa (skärmen före varje inlägg)",							User.FLAG_CATEGORY_READ),

									  new Flag("Utträd (går till nästa möte i prioriteringslistan)",		User.FLAG_CATEGORY_MEMBERSHIP),
									  new Flag("Medlem (gör endast 0)",										User.FLAG_CATEGORY_MEMBERSHIP),
									  new Flag("(Visa) lapp (vid brev)",									User.FLAG_CATEGORY_WRITE),
									  new Flag("Tal (skrivet med bokstäver)",								User.FLAG_CATEGORY_READ),
									  new Flag("(Visa) detaljerad kritik (efter texter)",					User.FLAG_CATEGORY_READ),
									  new Flag("Status (visar status för senast lästa text)",				User.FLAG_CATEGORY_MISC),
									  new Flag("(Visa) mötesnamn (för kommentarer)",						User.FLAG_CATEGORY_READ),
									  new Flag("(Möten i) trädordning",										User.FLAG_CATEGORY_MEMBERSHIP),
									  new Flag("(Visa antal) olästa (texter vid prompten)",					User.FLAG_CATEGORY_PROMPT),
									  new Flag("Ignorera brevlådan (vid nästa möte)",						User.FLAG_CATEGORY_READ),

									  new Flag("Dölj (IP-adress i vilkalistan)", User.FLAG_CATEGORY_PRIVACY),
									  new Flag("Automatiskt promptuppdatering", User.FLAG_CATEGORY_PROMPT),
									  new Flag("Global sökning (är default vid sök)", User.FLAG_CATEGORY_MISC),
									  new Flag("(Visa) anonyma meddelanden", User.FLAG_CATEGORY_MESSAGES),
									  new Flag("(Visa) färg", User.FLAG_CATEGORY_MISC),
									  new Flag("(Visa) tidstämpel (vid meddelanden efter 5 minuters inaktivitet)", User.FLAG_CATEGORY_MESSAGES),
									  new Flag("(Visa) hårda radavslut (i radeditorn)", User.FLAG_CATEGORY_WRITE)
								  };

		/// <summary>
		/// Flags not set below start false, as bool arrays do; the ones set true are the defaults
		/// for a new user.
		/// </summary>
		public User()
		{
			aliases = new Alias[0];
			marks = new ArrayList();
			members = new string[0];
			drafts = new int[0];
			filtermanager = new FilterManager();
			tks = TranslateKey.DefaultKeyStruct();
			colors = new StandardColorscheme();
			prompt = " -> ";
			confscreatedtoday = 0;
			lastconfcreateddate = DateTime.Now;
			posFeedbackString = "";
			negFeedbackString = "";
			idleTimeout = 120;
			idleFilter = 120;
			// Sized MAX_FLAGS+1: the last slot is boolFlags.state.
			flags = new bool[MAX_FLAGS+1];
			flags[f_notify_logons] = true;
			flags[f_show_yell] = true;
			flags[f_sound_bell] = true;
			flags[f_document_footers] = true;
			flags[f_document_feedback] = true;

			flags[f_activity_updates] = true;
			flags[f_editormessages] = true;
			flags[f_newline_msgatprompt] = true;

			flags[f_show_note] = true;
			flags[f_numbers_written_as_text] = true;
			flags[f_accept_private_messages] = true;
			flags[f_editor_show_hard_cr] = false;
		}

		public bool Flag(int n)
		{
			return TestFlag(n);
		}

		/// <summary>
		/// Accepts 0 to 37. Index 37 is the state slot, which exists in the array but has no entry
		/// in flagnames. Any other number writes a console line and reads as false rather than
		/// throwing.
		/// </summary>
		public bool TestFlag(int n)
		{
			if (n < 0 || n > MAX_FLAGS)
			{
				Console.WriteLine("User.testFlag: Illegal flag number.");
				return false;
			}
			return flags[n];
		}

		/// <summary>
		/// Uses the same range as TestFlag; an out-of-range number is reported and ignored, as in
		/// ClearFlag.
		/// </summary>
		public void SetFlag(int n)
		{
			if (n < 0 || n > MAX_FLAGS)
			{
				Console.WriteLine("User.setFlag: Illegal flag number.");
				return;
			}
			flags[n] = true;
		}

		public bool Flag(boolFlags f)
		{
			return TestFlag((int)f);
		}

		public void SetFlag(boolFlags f)
		{
			SetFlag((int)f);
		}

		public void ClearFlag(int n)
		{
			if (n < 0 || n > MAX_FLAGS)
			{
				Console.WriteLine("User.clearFlag: Illegal flag number.");
				return;
			}
			flags[n] = false;
		}

		/// <summary>
		/// Compares the lower-cased input with each display name, itself lower-cased and passed
		/// through Util.RemoveParenthesis, and counts the hits. Returns the index when exactly one
		/// name matches, -1 for none and -2 for several. For example, input matching entries 1 and
		/// 13 gives found 2 and returns -2. Index 37 is never returned, because flagnames has no
		/// entry for it.
		/// </summary>
		public int GetFlagId(string str)
		{
			int found = 0;
			int result = 0;
			string sLower = str.ToLower();
			for (int i=0 ; i<flagnames.Length ; ++i)
			{
				if (Util.MatchStrings(sLower, Util.RemoveParenthesis(flagnames[i].name).ToLower()))
				{
					++found;
					result = i;
				}
			}
			if (found == 0)
			{
				return -1;
			}
			if (found == 1)
			{
				return result;
			}
			return -2; // Name is ambigous
		}

		/// <summary>
		/// Bounded by flagnames.Length rather than MAX_FLAGS, so the state slot 37 gets the
		/// unknown-name text.
		/// </summary>
		public string GetFlagName(int id)
		{
			if (id < 0 || id >= flagnames.Length)
			{
				return "Okänt flaggnamn";
			}
			return flagnames[id].name;
		}

		public int FlagCount()
		{
			return flagnames.Length;
		}

		/// <summary>
		/// startupcommands is a document number, and 0 or below means none. Lines are run in
		/// document order through sessiondata.parser.
		/// </summary>
		public void ProcessStartupCommands(SessionData sessiondata)
		{
			if (startupcommands <= 0)
			{
				return;
			}
			Document doc = Db.GetDocument(sessiondata, startupcommands);
			if (doc == null)
			{
				sessiondata.userio.WriteLine("Kunde inte ladda dina uppstartskommandon");
				return;
			}
			Parser p = sessiondata.parser;
			foreach(string str in doc.lines)
			{
				// Blank lines and lines starting with ;, # or rem (in any case) are treated as
				// comments.
				if (str == null || str.Trim() == "" || str.StartsWith(";") || str.StartsWith("#") || str.ToLower().StartsWith("rem"))
				{
					continue;
				}
				if (str.ToLower().StartsWith("echo"))
				{
					// Prints what follows the four letters of echo, trimmed, so "echo hej" prints
					// "hej".
					sessiondata.userio.WriteLine(str.Substring(4, str.Length-4).Trim());
					continue;
				}
				// A line that fails to parse or run is skipped silently, so later lines still run.
				try
				{
					ParseCommand pc = p.ParseCommand(str);
					pc.func(sessiondata);
				}
				catch (Exception)
				{
				}
			}
		}

		public void Save()
		{
		}

		public void Load()
		{
		}

		/// <summary>
		/// These values match Constants.TERM_TTY and TERM_VT100 by number only.
		/// </summary>
		public enum terminalTypes 
		{
			tty = 1,
			vt100 = 2
		};
	}

	// Other names of the User.f_* flag indices.
	public class UserFlags
	{
		public const int LOGIN_NOTICE = User.f_notify_logons;
		public const int SEE_YELLS = User.f_show_yell;
		public const int BEEP = User.f_sound_bell;
		public const int fElisp = User.f_nerd;
		public const int STUMMAD_PROMPT = User.f_expert;
		public const int CONTROL_W = User.f_newline_msgatprompt;
		public const int SEE_TELLS = User.f_accept_private_messages;
		/// <summary>
		/// SEE_UNKNOWN_MESSAGE_TYPES and fBlink are both index 14 (f_debug), so they cannot be set
		/// apart.
		/// </summary>
		public const int SEE_UNKNOWN_MESSAGE_TYPES = User.f_debug;
		public const int fBlink = User.f_debug;
		public const int fVisaListamottagare = User.f_show_note;
		public const int SKIVA_UT_TAL_SOM_TEXT = User.f_numbers_written_as_text;
		public const int AVISERING_I_PROMPTEN = User.f_show_unread_at_prompt;
		public const int SEE_ANONYMOUS = User.f_anonymous_messages;
		public const int LOKALTID = User.f_show_timestamp_on_idle_messages;
	}

	/// <summary>
	/// Two more aliases; their values are User flag indices, not separate flags.
	/// </summary>
	public class FlagTypes
	{
		public const int UF_AlwaysReview = User.f_review_is_default;
		public const int UF_LangEnglish = User.f_nerd;
	}

	public enum MiscFlags
	{
		/// <summary>
		/// Holds flag index 10 (f_smart_date); cast it to int to pass it to TestFlag.
		/// </summary>
		SECONDS_TIMESTAMP = User.f_smart_date
	}
}
