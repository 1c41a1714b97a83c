/*
 * Implements the "who" listing, text writing, short-URL creation and public-message commands of
 * the Dispatcher. Each command takes its input from sessiondata.parameters and writes to
 * sessiondata.userio. The three who commands parse the same packed numeric sort code, resolve
 * names through Db, optionally sort via Util, and print one line per activity entry followed by a
 * totals footer. Activities that other commands register through sessiondata.activitylist.Update,
 * such as "inlägg" in cmdWrite and "skrik" in sendPublicMessage, are what the who listing later
 * turns into text. cmdWrite expects sessiondata.document to be null on entry and clears it on
 * every path after creating it. cmdYell is a thin wrapper over sendPublicMessage, which either
 * sends the parameter text at once or keeps reading prompted lines until an empty one.
 */
using System;
using System.Collections;
using System.Timers;
using System.Resources;

namespace RalsaTec
{
	public partial class Dispatcher
	{
		#region Subclasses

		/// <summary>
		/// Pairs a string key with an integer, so the integer travels with its item when items are
		/// reordered by str.
		/// </summary>
		public struct SortList
		{
			public int index;
			public string str;
			
			public SortList( int index, string str ) 
			{
				this.index = index;
				this.str = str;

			}
		}

		/// <summary>
		/// IComparer that orders boxed SortList values by str using the culture-sensitive
		/// string.CompareTo, as the non-generic Array.Sort and ArrayList.Sort overloads expect. An
		/// argument that is not a SortList throws InvalidCastException at the cast, and a null str
		/// in x throws NullReferenceException.
		/// </summary>
		public class cmpSortList : IComparer 
		{
			public int Compare( object x, object y) 
			{
				SortList val1 = (SortList)x;
				SortList val2 = (SortList)y;

				return val1.str.CompareTo(val2.str);
			}
		}
		#endregion

		#region Commands

		/// <summary>
		/// Lists active users, or only online ones with "/i". The rest of the parameter is a
		/// number. Its hundreds digit picks an alternative text for the activity column. After the
		/// hundreds are removed, a value above 10 turns on long, padded names and has 10
		/// subtracted. A remaining value of 1 to 5 picks a sort order, and 5 also switches the idle
		/// column to the time since the entry was updated. Example: "213" gives alternative 2, long
		/// names and sort 3. The number is saved as the user's default unless "/n" is given.
		/// </summary>
		public static void cmdWho(SessionData sessiondata)
		{
			// Passed to Db.GetOnlineUsers and Db.GetActiveUsers; cmdWhoOld and cmdWhoOld2 pass
			// true here instead.
			const bool DEBUG = false;
			// Stays true until the first entry is actually printed, so it triggers the header once
			// and, at the end, tells whether any line was written.
			bool first_it = true;
			bool long_name = false;
			bool only_online = false;
			bool do_not_save_sort = false;
			int alternative = 0;

			string cmd_parameters = sessiondata.parameters;

			// Replace strips every occurrence of the flag and Trim removes the leftover spaces, so
			// "/i 12" leaves "12" for the numeric parse.
			if (cmd_parameters.IndexOf("/i") >= 0) {
				cmd_parameters = cmd_parameters.Replace("/i", "").Trim();
				only_online = true;
			}

			// Only suppresses storing the sort code as the user's default; the code still applies
			// to this listing.
			if(cmd_parameters.IndexOf("/n") >= 0) {
				cmd_parameters = cmd_parameters.Replace("/n", "").Trim();
				do_not_save_sort = true;
			}

			ActivityEntry[] entries = null;

			//
			// Retrieve activity list
			//
			if( only_online == true ) {
				entries = Db.GetOnlineUsers(sessiondata, DEBUG);
			} else {
				entries = Db.GetActiveUsers(sessiondata, DEBUG);
			}

			// A null result means there is nobody to list. An empty array passes this test and
			// instead ends with the exclamation-marked message after the loop.
			if( entries == null ) {
				sessiondata.userio.WriteLine("Du är alldeles ensam här.");
				return;
			}


			if( cmd_parameters == "" ) {
				// With no parameter the saved default is used, but only when it is positive; a
				// saved 0 leaves the parameter empty.
				if( sessiondata.user.activitySortOrder > 0 ) {
					cmd_parameters = sessiondata.user.activitySortOrder.ToString();
				}
			}

			//
			// Parse commandline parameters
			//

			int sort_order = Util.StringToInt(cmd_parameters);

			// The whole code, hundreds and tens included, is stored before it is split below, so
			// the next call without parameters reproduces the same layout and sort.
			if( sort_order >= 0 && do_not_save_sort == false ) {
				sessiondata.user.activitySortOrder = sort_order;
			}

			// Alternativ

			if( sort_order > 100 ) {
				// Integer division and remainder split the code: 305 gives alternative 3 and
				// sort_order 5.
				alternative = sort_order / 100;
				sort_order %= 100;
			}

			// Det som ligger på "tiotalsplatsen" i sortflaggorna bestämmer
			// hur kolumnen med aktuellt namn representeras för användaren.
			// Förenklat kan man säga att 20 är långt namn och 10 som är det
			// som bli standard normalt (beroende på hur databasen har
			// svarat).

			if( sort_order > 10) {
				// Example: 12 becomes long names with sort 2; 15 becomes long names with sort 5
				// and the updated-time idle column.
				long_name = true;
				sort_order -= 10;
			}

			// Names are resolved for every entry before duplicates are removed and the list is
			// sorted, so every entry that survives already carries its display name.
			for(int i=0; i < entries.Length; i++ ) {

				//
				// Determine what to present for the user
				//
				
				if( long_name ) {
					// PadRight(23), plus the single space written before the activity, puts the
					// activity 24 characters after the start of the name, which matches the width
					// of the "Namn" header column. Longer names are not truncated and push the
					// activity to the right.
					entries[i].username = Db.NameFromId(sessiondata, entries[i].userid).PadRight(23, ' ');
				} else {
					entries[i].username = Db.NameFromId(sessiondata, entries[i].userid);
				}
			}

			//
			// Remove duplicates and sort..
			//
			entries = Util.removeDuplicateUsersFromActivityList(entries);

			// ...and sort
			if( sort_order >= 1 && sort_order <= 5 ) {
				// Only values 1 to 5 sort; any other value keeps the order Db returned.
				Util.SortActvityList(ref entries, sort_order);

				// Restores the 10 removed for long names. The idle-column test later reads only
				// sort_order % 10, so 15 still selects the updated-time idle.
				if( long_name ) {
					// Reset to original.
					sort_order += 10;
				}
			}

			// Both counters are filled per entry in the loop; the footer reports totalCount, and
			// totalCount minus idleCount as active.
			int totalCount = 0;
			int idleCount = 0;

			foreach(ActivityEntry entry in entries) {
				
				// An entry whose idle is more than 60 counts as inactive. Counting happens before
				// the action switch, so "$" entries skipped below are still included in both
				// totals.
				if( entry.idle > 60 ) idleCount++;
				totalCount++;
				
				string out_str = "";

				// Translates the action code into a Swedish phrase. Codes whose arg names a
				// conference or user resolve it through Db.NameFromId.
				switch( entry.action ) {
					case "": out_str = "är inloggad"; break;
					case "chat": out_str = "är inloggad för chat"; break;
					// The four-argument NameFromId form is used for conference-style arguments and
					// also receives the entry's userid.
					case "är" : out_str = "är i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					// Compares arg with the viewer's own ezid, so the same activity reads
					// differently for the addressee.
					case "brev": if(entry.arg == sessiondata.user.ezid) out_str = "skriver brev till dig"; else out_str = "skriver ett brev"; break;
					case "editor": out_str = "är i editorn"; break;
					case "inlägg": out_str = "skriver en text i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "lapp": out_str = "ändrar sin lapp"; break;
					// An empty or null arg means the user is editing their own presentation;
					// otherwise arg names whose presentation is being edited.
					case "presentation": if(entry.arg == null || entry.arg == "") out_str = "ändrar sin presentation"; else out_str = "ändrar presentation för " + Db.NameFromId(sessiondata, entry.arg); break;
					case "kommentar": out_str = "kommenterar en text i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "horbaby": out_str = "adopterar en horbaby"; break;
					case "lasttestar": out_str = "lasttestar systemet i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "loggar_in": out_str = "loggar in"; break;
					case "loggar_ut": out_str = "loggar ut"; break;
					case "personlig": if(entry.arg == sessiondata.user.ezid) out_str = "skriver en personlig kommentar till dig"; else out_str = "skriver en personlig kommentar"; break;
					case "skrik": out_str = "skriker"; break;
					case "sover": out_str = "sover vid prompten"; break;
					case "somnat": out_str = "har nyss somnat"; break;
					// continue skips the rest of the iteration: no header, no line and no change
					// to first_it. A list holding only "$" entries therefore ends in the "alone"
					// message.
					case "$": continue; /* VIKTIGT! */
					// A "*" arg marks talking to several people and is checked before the viewer's
					// own ezid.
					case "säg": if(entry.arg == "*") out_str = "pratar med flera"; else if(entry.arg == sessiondata.user.ezid) out_str = "pratar med dig"; else out_str = "pratar med " + Db.NameFromId(sessiondata, entry.arg); break;
					case "-": out_str = "-"; break;
					case "sök": out_str = "använder sökfunktionen"; break;
					// f_debug adds the raw action name to the text for unknown actions.
					default: if( sessiondata.user.Flag(User.f_debug) ) {
									 out_str = "gör något onämnbart (debug: '" + entry.action + "')";
								 } else {
									 out_str = "gör något onämnbart";
								 }
								 break;
				}

				// The hundreds digit replaces the activity phrase. 0 shows userfrom when it is
				// non-empty, 1 the raw action code, 2 userfrom, 3 the IP address and 4 the server
				// name. 5 blanks the phrase for "sover" and "är". Higher values fill in userfrom
				// only when the phrase is empty.
				switch(alternative) {
					case 0: if(entry.userfrom != "") out_str = entry.userfrom; break;
					case 1: out_str = entry.action; break;
					case 2: out_str = entry.userfrom; break;
					case 3: out_str = entry.userip; break;
					case 4: out_str = entry.servername; break;
					case 5: if( entry.action == "sover" || entry.action == "är" ) out_str = ""; break;
					default: if(out_str == "") out_str = entry.userfrom; break;
				}
				
				if( first_it ) {
					first_it = false;
					// The header colour is set once before the header is written; each line below
					// sets its own colour per column.
					Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_WHO_NORMAL));
					if( long_name ) {
						sessiondata.userio.WriteLine("Inlog  Idle  Namn                    Aktivitet");
						sessiondata.userio.WriteLine("-----  ----  ----                    ---------");
					} else {
						sessiondata.userio.WriteLine("Inlog  Idle  Namn + aktivitet");
						sessiondata.userio.WriteLine("-----  ----  ----------------");
					}
				}

				long idletime;
				// Sort 5 shows the time since entry.updated, from Util.TimeDiffInSeconds, instead
				// of the stored idle. idleCount above still uses entry.idle.
				if( sort_order % 10 == 5 ) { 
					idletime = Util.TimeDiffInSeconds(entry.updated, DateTime.Now);
				} else {
					idletime = entry.idle;
				}


				Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_WHO_TIME));
				// Each column takes its own colour from the user's scheme, and the colour is reset
				// to normal text before the line ends.
				sessiondata.userio.Write("{0} ", Util.TimeDiffToString(entry.loggedon));
				Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_WHO_IDLE));
				sessiondata.userio.Write("{0}  ", Util.TimeDiffToString(idletime));
				Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_WHO_NAME));
				sessiondata.userio.Write(entry.username);
				Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_WHO_ACTIVITY));
				// The activity text is shown only when f_activity_updates is set. The line is ended
				// either way.
				if( sessiondata.user.Flag( User.f_activity_updates ) ) {
					sessiondata.userio.Write(" {0}", out_str);
				}
				Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_NORMAL_TEXT));
				sessiondata.userio.NewLine();
				
				// A user break stops the listing. The footer still follows and counts only the
				// entries reached so far.
				if( sessiondata.userio.userbreak == true ) {
					break;
				}
			}

			Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_WHO_NORMAL));
			// Still true when nothing was printed: either the array was empty or it held only "$"
			// entries.
			if( first_it ) {
				sessiondata.userio.WriteLine("Du är alldeles ensam här!");
				return;
			} else {
				sessiondata.userio.NewLine();
				// Example: 5 entries, 2 of them idle over 60, gives "Totalt 5 inloggade, varav 3
				// aktiva."
				sessiondata.userio.Write("Totalt {0} inloggade, varav {1} aktiva.", totalCount, totalCount - idleCount );
				sessiondata.userio.NewLine();
			}
		}		
	
		/// <summary>
		/// Follows the same parsing, lookup and rendering as cmdWho, with these differences. It
		/// passes true to the Db lookups. It raises the idle time of sleeping users from the time
		/// stored in their arg before sorting. It writes the time columns in the current colour
		/// with only the name highlighted. Its "säg" case has no "*" branch.
		/// </summary>
		public static void cmdWhoOld2(SessionData sessiondata)
		{
			bool first_it = true;
			bool long_name = false;
			bool only_online = false;
			bool do_not_save_sort = false;
			int alternative = 0;

			string cmd_parameters = sessiondata.parameters;

			if (cmd_parameters.IndexOf("/i") >= 0) {
				cmd_parameters = cmd_parameters.Replace("/i", "").Trim();
				only_online = true;
			}

			if (cmd_parameters.IndexOf("/n") >= 0) {
				cmd_parameters = cmd_parameters.Replace("/n", "").Trim();
				do_not_save_sort = true;
			}

			ActivityEntry[] entries = null;

			//
			// Retrieve activity list
			//
			if (only_online == true) {
				entries = Db.GetOnlineUsers(sessiondata, true);
			} else {
				entries = Db.GetActiveUsers(sessiondata, true);
			}

			if (entries == null) {
				sessiondata.userio.WriteLine("Du är alldeles ensam här.");
				return;
			}


			if (cmd_parameters == "") {
				if (sessiondata.user.activitySortOrder > 0) {
					cmd_parameters = sessiondata.user.activitySortOrder.ToString();
				}
			}

			//
			// Parse commandline parameters
			//

			int sort_order = Util.StringToInt(cmd_parameters);

			if (sort_order >= 0 && do_not_save_sort == false) {
				sessiondata.user.activitySortOrder = sort_order;
			}

			// Alternativ

			if (sort_order > 100) {
				alternative = sort_order / 100;
				sort_order %= 100;
			}

			// Det som ligger på "tiotalsplatsen" i sortflaggorna bestämmer
			// hur kolumnen med aktuellt namn representeras för användaren.
			// Förenklat kan man säga att 20 är långt namn och 10 som är det
			// som bli standard normalt (beroende på hur databasen har
			// svarat).

			if (sort_order > 10) {
				long_name = true;
				sort_order -= 10;
			}

			for (int i = 0; i < entries.Length; i++) {

				//
				// Determine what to present for the user
				//

				if (long_name) {
					entries[i].username = Db.NameFromId(sessiondata, entries[i].userid).PadRight(23, ' ');
				} else {
					entries[i].username = Db.NameFromId(sessiondata, entries[i].userid);
				}
			}

			//
			// Correct idle time for those who are resting
			//
			for (int i = 0; i < entries.Length; i++) {
				// Only "sover" entries with a non-empty arg are adjusted. arg is parsed as a date
				// and time, and a value DateTime.Parse cannot read throws out of the command.
				ActivityEntry entry = entries[i];

				if (entry.action == "sover" && entry.arg != "") {
					DateTime sleeping_to = DateTime.Parse(entry.arg);
					// The difference from the parsed time to now replaces the stored idle only
					// when it is larger, so this loop never lowers idle.
					int idle = Util.TimeDiffInSeconds(sleeping_to, DateTime.Now);
					if (idle > entry.idle) {
						entries[i].idle = idle;
					}
				}
			}

			//
			// Remove duplicates and sort..
			//
			entries = Util.removeDuplicateUsersFromActivityList(entries);

			// ...and sort
			if (sort_order >= 1 && sort_order <= 5) {
				// Runs after the idle correction, so the sort sees the raised idle values.
				Util.SortActvityList(ref entries, sort_order);

				if (long_name) {
				    // Reset to original.
				    // Silly but this way we do the correction of idle time before sorting of course.
				    sort_order += 10;
				}
			}

			int totalCount = 0;
			int idleCount = 0;

			foreach (ActivityEntry entry in entries) {

				// As in cmdWho, counting comes before the "$" skip; here it also uses the
				// corrected idle.
				if (entry.idle > 60) idleCount++;
				totalCount++;

				string out_str = "";

				switch (entry.action) {
					case "": out_str = "är inloggad"; break;
					case "chat": out_str = "är inloggad för chat"; break;
					case "är": out_str = "är i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "brev": if (entry.arg == sessiondata.user.ezid) out_str = "skriver brev till dig"; else out_str = "skriver ett brev"; break;
					case "editor": out_str = "är i editorn"; break;
					case "inlägg": out_str = "skriver en text i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "lapp": out_str = "ändrar sin lapp"; break;
					case "presentation": if (entry.arg == null || entry.arg == "") out_str = "ändrar sin presentation"; else out_str = "ändrar presentation för " + Db.NameFromId(sessiondata, entry.arg); break;
					case "kommentar": out_str = "kommenterar en text i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "horbaby": out_str = "adopterar en horbaby"; break;
					case "lasttestar": out_str = "lasttestar systemet i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "loggar_in": out_str = "loggar in"; break;
					case "loggar_ut": out_str = "loggar ut"; break;
					case "personlig": if (entry.arg == sessiondata.user.ezid) out_str = "skriver en personlig kommentar till dig"; else out_str = "skriver en personlig kommentar"; break;
					case "skrik": out_str = "skriker"; break;
					case "sover": out_str = "sover vid prompten"; break;
					case "$": continue; /* VIKTIGT! */
					case "säg": if (entry.arg == sessiondata.user.ezid) out_str = "pratar med dig"; else out_str = "pratar med " + Db.NameFromId(sessiondata, entry.arg); break;
					case "-": out_str = "-"; break;
					case "sök": out_str = "använder sökfunktionen"; break;
					default: if (sessiondata.user.Flag(User.f_debug)) {
							out_str = "gör något onämnbart (debug: '" + entry.action + "')";
						}
						else {
							out_str = "gör något onämnbart";
						}
						break;
				}

				switch (alternative) {
					case 0: if (entry.userfrom != "") out_str = entry.userfrom; break;
					case 1: out_str = entry.action; break;
					case 2: out_str = entry.userfrom; break;
					case 3: out_str = entry.userip; break;
					case 4: out_str = entry.servername; break;
					case 5: if (entry.action == "sover" || entry.action == "är") out_str = ""; break;
					default: if (out_str == "") out_str = entry.userfrom; break;
				}

				if (first_it) {
					first_it = false;
					if (long_name) {
						sessiondata.userio.WriteLine("Inlog  Idle  Namn                    Aktivitet");
						sessiondata.userio.WriteLine("-----  ----  ----                    ---------");
					}
					else {
						sessiondata.userio.WriteLine("Inlog  Idle  Namn + aktivitet");
						sessiondata.userio.WriteLine("-----  ----  ----------------");
					}
				}

				long idletime;
				// Sort 5 bypasses the corrected idle and shows the time since entry.updated
				// instead.
				if (sort_order % 10 == 5) {
					idletime = Util.TimeDiffInSeconds(entry.updated, DateTime.Now);
				}
				else {
					idletime = entry.idle;
				}

				// The login time and idle time use the default colour. Only the name gets
				// COLOR_NORMAL_HILIGHT.
				sessiondata.userio.Write("{0} {1}  ", Util.TimeDiffToString(entry.loggedon), Util.TimeDiffToString(idletime));
				Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_NORMAL_HILIGHT));
				sessiondata.userio.Write(entry.username);
				Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_NORMAL_TEXT));
				if (sessiondata.user.Flag(User.f_activity_updates)) {
					// WriteLine ends the line after the activity; otherwise NewLine ends it
					// without one, keeping one line per entry.
					sessiondata.userio.WriteLine(" {0}", out_str);
				}
				else {
					sessiondata.userio.NewLine();
				}

				if (sessiondata.userio.userbreak == true) {
					break;
				}
			}

			if (first_it) {
				sessiondata.userio.WriteLine("Du är alldeles ensam här!");
				return;
			}
			else {
				sessiondata.userio.NewLine();
				sessiondata.userio.Write("Totalt {0} inloggade, varav {1} aktiva.", totalCount, totalCount - idleCount);
				sessiondata.userio.NewLine();
			}
		}

		/// <summary>
		/// Follows the same steps as cmdWhoOld2: Db lookups with true, the sleeping-user idle
		/// correction before duplicate removal and sorting, and a single highlighted name column.
		/// </summary>
		public static void cmdWhoOld(SessionData sessiondata)
		{
			bool first_it = true;
			bool long_name = false;
			bool only_online = false;
			bool do_not_save_sort = false;
			int alternative = 0;

			string cmd_parameters = sessiondata.parameters;

			if (cmd_parameters.IndexOf("/i") >= 0) {
				cmd_parameters = cmd_parameters.Replace("/i", "").Trim();
				only_online = true;
			}

			if(cmd_parameters.IndexOf("/n") >= 0) {
				cmd_parameters = cmd_parameters.Replace("/n", "").Trim();
				do_not_save_sort = true;
			}

			ActivityEntry[] entries = null;

			//
			// Retrieve activity list
			//
			if( only_online == true ) {
				entries = Db.GetOnlineUsers(sessiondata, true);
			} else {
				entries = Db.GetActiveUsers(sessiondata, true);
			}

			if( entries == null ) {
				sessiondata.userio.WriteLine("Du är alldeles ensam här.");
				return;
			}


			if( cmd_parameters == "" ) {
				if( sessiondata.user.activitySortOrder > 0 ) {
					cmd_parameters = sessiondata.user.activitySortOrder.ToString();
				}
			}

			//
			// Parse commandline parameters
			//

			int sort_order = Util.StringToInt(cmd_parameters);

			if( sort_order >= 0 && do_not_save_sort == false ) {
				sessiondata.user.activitySortOrder = sort_order;
			}

			// Alternativ

			if( sort_order > 100 ) {
				alternative = sort_order / 100;
				sort_order %= 100;
			}

			// Det som ligger på "tiotalsplatsen" i sortflaggorna bestämmer
			// hur kolumnen med aktuellt namn representeras för användaren.
			// Förenklat kan man säga att 20 är långt namn och 10 som är det
			// som bli standard normalt (beroende på hur databasen har
			// svarat).

			if( sort_order > 10) {
				long_name = true;
				sort_order -= 10;
			}

			for(int i=0; i < entries.Length; i++ ) {

				//
				// Determine what to present for the user
				//
				
				if( long_name ) {
					entries[i].username = Db.NameFromId(sessiondata, entries[i].userid).PadRight(23, ' ');
				} else {
					entries[i].username = Db.NameFromId(sessiondata, entries[i].userid);
				}
			}

			//
			// Correct idle time for those who are resting
			//
			for(int i = 0; i < entries.Length; i++ ) {
				ActivityEntry entry = entries[i];
				
				// This correction has to stay ahead of the duplicate removal and sort below, so
				// that sorting sees the raised idle values.
				if( entry.action == "sover" && entry.arg != "" ) {
					DateTime sleeping_to = DateTime.Parse(entry.arg);
					int idle = Util.TimeDiffInSeconds(sleeping_to, DateTime.Now);
					if( idle > entry.idle ) {
						entries[i].idle = idle;
					}
				}
			}

			//
			// Remove duplicates and sort..
			//
			entries = Util.removeDuplicateUsersFromActivityList(entries);

			// ...and sort
			if( sort_order >= 1 && sort_order <= 5 ) {
				Util.SortActvityList(ref entries, sort_order);

				if( long_name ) {
					// Reset to original.
					// Silly but this way we do the correction of idle time before sorting of course.
					sort_order += 10;
				}
			}

			int totalCount = 0;
			int idleCount = 0;

			foreach(ActivityEntry entry in entries) {
				
				if( entry.idle > 60 ) idleCount++;
				totalCount++;
				
				string out_str = "";

				switch( entry.action ) {
					case "": out_str = "är inloggad"; break;
					case "chat": out_str = "är inloggad för chat"; break;
					case "är" : out_str = "är i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "brev": if(entry.arg == sessiondata.user.ezid) out_str = "skriver brev till dig"; else out_str = "skriver ett brev"; break;
					case "editor": out_str = "är i editorn"; break;
					case "inlägg": out_str = "skriver en text i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "lapp": out_str = "ändrar sin lapp"; break;
					case "presentation": if(entry.arg == null || entry.arg == "") out_str = "ändrar sin presentation"; else out_str = "ändrar presentation för " + Db.NameFromId(sessiondata, entry.arg); break;
					case "kommentar": out_str = "kommenterar en text i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "horbaby": out_str = "adopterar en horbaby"; break;
					case "lasttestar": out_str = "lasttestar systemet i " + Db.NameFromId(sessiondata, entry.arg, entry.userid, true); break;
					case "loggar_in": out_str = "loggar in"; break;
					case "loggar_ut": out_str = "loggar ut"; break;
					case "personlig": if(entry.arg == sessiondata.user.ezid) out_str = "skriver en personlig kommentar till dig"; else out_str = "skriver en personlig kommentar"; break;
					case "skrik": out_str = "skriker"; break;
					case "sover": out_str = "sover vid prompten"; break;
					// Skipped entries are still counted in the totals above but are never printed.
					case "$": continue;
					case "säg": if(entry.arg == sessiondata.user.ezid) out_str = "pratar med dig"; else out_str = "pratar med " + Db.NameFromId(sessiondata, entry.arg); break;
					case "-": out_str = "-"; break;
					case "sök": out_str = "använder sökfunktionen"; break;
					default: if( sessiondata.user.Flag(User.f_debug) ) {
									 out_str = "gör något onämnbart (debug: '" + entry.action + "')";
								 } else {
									 out_str = "gör något onämnbart";
								 }
								 break;
				}

				switch(alternative) {
					case 0: if(entry.userfrom != "") out_str = entry.userfrom; break;
					case 1: out_str = entry.action; break;
					case 2: out_str = entry.userfrom; break;
					case 3: out_str = entry.userip; break;
					case 4: out_str = entry.servername; break;
					case 5: if( entry.action == "sover" || entry.action == "är" ) out_str = ""; break;
					default: if(out_str == "") out_str = entry.userfrom; break;
				}
				
				if( first_it ) {
					first_it = false;
					if( long_name ) {
						sessiondata.userio.WriteLine("Inlog  Idle  Namn                    Aktivitet");
						sessiondata.userio.WriteLine("-----  ----  ----                    ---------");
					} else {
						sessiondata.userio.WriteLine("Inlog  Idle  Namn + aktivitet");
						sessiondata.userio.WriteLine("-----  ----  ----------------");
					}
				}

				long idletime;
				if( sort_order % 10 == 5 ) { 
					idletime = Util.TimeDiffInSeconds(entry.updated, DateTime.Now);
				} else {
					idletime = entry.idle;
				}

				// Login and idle times share one Write in the current colour; only the name is
				// highlighted.
				sessiondata.userio.Write("{0} {1}  ", Util.TimeDiffToString(entry.loggedon), Util.TimeDiffToString(idletime));
				Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_NORMAL_HILIGHT));
				sessiondata.userio.Write(entry.username);
				Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_NORMAL_TEXT));
				if( sessiondata.user.Flag( User.f_activity_updates ) ) {
					sessiondata.userio.WriteLine(" {0}", out_str);
				} else {
					sessiondata.userio.NewLine();
				}
				
				if( sessiondata.userio.userbreak == true ) {
					break;
				}
			}

			if( first_it ) {
				sessiondata.userio.WriteLine("Du är alldeles ensam här!");
				return;
			} else {
				sessiondata.userio.NewLine();
				sessiondata.userio.Write("Totalt {0} inloggade, varav {1} aktiva.", totalCount, totalCount - idleCount );
				sessiondata.userio.NewLine();
			}
		}

		/// <summary>
		/// Starts writing a text into a conference: the current one when no parameter is given,
		/// otherwise the conference matched by name. It checks write permission and builds a
		/// Document with that conference as receiver. It refuses the presentation and note
		/// conferences, then runs the editor and saves only when Edit returns 1.
		/// </summary>
		public static void cmdWrite(SessionData sessiondata)
		{
		  string conference = "";

		  string cmd_params = sessiondata.parameters;					

		  if( cmd_params == "" ) {
		    conference = sessiondata.currentconf;
		  } else {
		    Parser parser = sessiondata.parser;
		    string cname;

		    // Translate conference name to ezid
		    switch(cname = parser.ParseName(cmd_params, Parser.MATCH_CONFERENCENAME) ) {
		    // ParseName returns these two strings as failure markers; any other result is taken as
		    // the conference ezid.
		    case "nomatch":
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
		    case "ambigous":
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
		    }

		    conference = cname;
		  }
		  
		  // The activity is set before any check, so the who list shows "skriver en text i" this
		  // conference even when the command then stops.
		  sessiondata.activitylist.Update(sessiondata, "inlägg", conference);

		  // A leftover document is discarded rather than edited and the command stops, so the next
		  // call starts with no document.
		  if (sessiondata.document != null) {
		    sessiondata.userio.WriteLine("Det verkar som om du redan håller på att editera en text.");
		    sessiondata.userio.WriteLine("Detta ska inte kunna inträffa, något är väldigt fel.");
		    sessiondata.document = null;
		    return;
		  }

		  // Checked before the Document is created, so a refusal leaves sessiondata.document null.
		  if (!Db.HasWritePermission(sessiondata, conference)) {
		    sessiondata.userio.WriteLine("Du har inte skrivrättigheter i {0}.", Db.NameFromId(sessiondata, conference));
		    return;
		  }

		  sessiondata.document = new Document(sessiondata);
		  // AddReceiver's codes only produce messages: 1 means already listed, 2 means no write
		  // permission, and anything other than 0 gets an unknown-code notice. In every case the
		  // command goes on to the special-conference checks and the editor.
		  switch(sessiondata.document.AddReceiver(conference)){
			case 1:
				sessiondata.userio.WriteLine("{0} finns redan i mottagarlistan.", Db.NameFromId(sessiondata, conference));
				sessiondata.userio.NewLine();
				break;
			case 2:
				sessiondata.userio.WriteLine("Du har inte skrivrättigheter i {0}.", Db.NameFromId(sessiondata, conference));
				sessiondata.userio.NewLine();
				break;
			case 0:
				break;
			default:
				sessiondata.userio.WriteLine("Okänd returkod ifrån AddReceiver()");
				break;
		  }

		  //
		  // Ändra presentation för
		  //
		  
		  if( conference == sessiondata.systemValues.userPresentatationEZID ) {
		    // The presentation and note conferences are rejected after the Document exists, so
		    // each of these branches clears sessiondata.document before returning.
		    sessiondata.userio.WriteLine("Använd 'ändra presentation' för att skriva/ändra din presentation.");
		    sessiondata.document = null;
		    return;
		  }

		  if( conference == sessiondata.systemValues.confPresentationEZID ) {
		    sessiondata.userio.WriteLine("Använd 'ändra presentation <mötesnamn>' för att skriva/ändra presentationen för mötet.");
		    sessiondata.document = null;
		    return;
		  }

		  //
		  // Ändra lapp
		  //

		  if( conference == sessiondata.systemValues.userNoteEZID ) {
		    sessiondata.userio.WriteLine("Använd 'ändra lapp' för att skriva/ändra din lapp.");
		    sessiondata.document = null;
		    return;
		  }

		  // Edit returning 1 is the only case that saves; any other result drops the text.
		  if (sessiondata.document.Edit(false, false, true) == 1) {
		    sessiondata.document.Save();
		  }
		  // Cleared here as on every path after creation, so the leftover-document check at the
		  // start of the next call passes.
		  sessiondata.document = null;
		}

		/// <summary>
		/// Reads one URL line of at most Constants.MAX_URL_LENGTH characters, asks Db.CreateURL for
		/// a reference to it, and prints the result.
		/// </summary>
		public static void cmdUrl(SessionData sessiondata)
		{
			string cmd_parameters = sessiondata.parameters;

			sessiondata.userio.WriteLine("Skriv in eller klistra in URLen nedan och tryck sedan enter så skapas en");
			sessiondata.userio.WriteLine("RalsaTec Resource Locator (EARL) automatiskt som du kan hänvisa till.");
			sessiondata.userio.NewLine();
			sessiondata.userio.WriteLine("URLen får max innehålla {0} tecken.", Constants.MAX_URL_LENGTH);
			sessiondata.userio.NewLine();

			string theURL = sessiondata.userio.GetLine("pl", "URL: ", Constants.MAX_URL_LENGTH);

			// An empty answer cancels before anything is stored.
			if( theURL == "") {
				sessiondata.userio.WriteLine("URLen får ej vara tom, avbryter.");
				return;
			}

			sessiondata.userio.NewLine();

			string earl = RalsaTec.Db.CreateURL(sessiondata, theURL, "");

			// Db.CreateURL signals failure with null.
			if( earl != null) {
				sessiondata.userio.WriteLine("URL: {0}", earl);
			} else {
				sessiondata.userio.WriteLine("Misslyckades med att skapa URL.");
			}
		}

		#endregion

		/// <summary>
		/// Broadcasts a message of the given type to the activity list. Text passed as a parameter
		/// is sent once and the recipient count is reported. Otherwise prompted lines are read and
		/// sent until the user enters an empty line.
		/// </summary>
		private static void sendPublicMessage(SessionData sessiondata, string prompt, string type) {
			IUserIO io = sessiondata.userio;
			
			// Check if the list is empty
			ActivityEntry[] list = sessiondata.activitylist.Get();
			// With nobody in the list there is no one to reach, so it stops before reading any
			// text.
			if( list == null || list.Length == 0 ) {
				io.WriteLine("Tom vilkalista, avbryter!");
				return;
			}

			string line, linebreak;
			
			// If given as command parameter use that as text.
			line = sessiondata.parameters;

			if( line != null && line.Length > 0 ) {
				int count;
				count = sessiondata.activitylist.SendPublicMessage(sessiondata, type, line);

				// SendPublicMessage returns the number of recipients, or a negative value on
				// failure; the count is formatted through Util.IntToString.
				if( count >= 0 ) {
					sessiondata.userio.WriteLine("Meddelandet sänt till {0} mottagare.", Util.IntToString(sessiondata, count));
				} else {
					sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
				}

				return;
			}


			//
			// Otherwise get the text from user
			//

			// This only applies when type == '*' (skrik)
			if(type == "*")
				sessiondata.activitylist.Update(sessiondata, "skrik", "");

			string message = "";
			linebreak = "";

			while(true) {
			  // The maximum input length is the terminal width minus the prompt and one column:
			  // with width 80 and "Skrik: " (7 characters), a line holds 72 characters. linebreak
			  // is filled in by GetLine.
			  line = sessiondata.userio.GetLine("plswa", ref linebreak,                                    
				                                                                   prompt, 
				                                                                   sessiondata.userio.width - prompt.Length - 1, 
				                                                                   sessiondata);
				sessiondata.userio.NewLine();

				// An empty line ends the whole command, not just the current message; "(avbruten)"
				// is shown only when it came from a user break.
				if (line == "") { // Break
					if (sessiondata.userio.userbreak == true) {
						sessiondata.userio.NewLine();
						sessiondata.userio.WriteLine("(avbruten)");
					}
					return;
				}

				// Accumulate multipe lines if the line break is bounded
				if( message == "" ) {
					// Continuation lines are appended directly, with no space added between them.
					message = line;
				} else  {
					message += line;
				}

				// An empty linebreak marks the end of a message: it is sent, the buffer is reset
				// and the loop prompts for the next one. In this loop a successful send prints
				// nothing.
				if( linebreak == "" ) { // Break
					// Send the yell
					if( sessiondata.activitylist.SendPublicMessage(sessiondata, type, message) < 0 ) {
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
					}

					message = "";
				}
			}
		}
		
		/// <summary>
		/// Shouts with the "Skrik: " prompt and type "*", which also sets the caller's activity to
		/// "skrik" while typing.
		/// </summary>
		public static void cmdYell(SessionData sessiondata)
		{

			sendPublicMessage(sessiondata, "Skrik: ", "*");

		}

		/// <summary>
		/// Works like sendPublicMessage with type "*", but uses the two-argument SendPublicMessage
		/// overload and tests the parameter only against "". It sizes input as width - 8, which
		/// equals width minus the 7-character prompt minus 1.
		/// </summary>
		public static void cmdYellOld(SessionData sessiondata)
		{
			// Check if the list is empty
			IUserIO io = sessiondata.userio;
			ActivityEntry[] list = sessiondata.activitylist.Get();
			if( list == null || list.Length == 0 ) {
				io.WriteLine("Fel. Tom vilkalista.");
				return;
			}

			string line;

			string param = sessiondata.parameters;

			if( param != "" ) {

				int count;

				count = sessiondata.activitylist.SendPublicMessage(sessiondata, param);

				if( count >= 0 ) {
					sessiondata.userio.WriteLine("Meddelandet sänt till {0} mottagare.", Util.IntToString(sessiondata, count));
				} else {
					sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
				}

				return;
			}

			//
			// Otherwise get the text from user
			//

			sessiondata.activitylist.Update(sessiondata, "skrik", "");

			string linebreak = "";
			string message = "";

			while(true) {
				line = sessiondata.userio.GetLine("plswa", ref linebreak, "Skrik: ",
				                                                                   sessiondata.userio.width - 8,
				                                                                   sessiondata);
				sessiondata.userio.NewLine();			
				if (line == "") { // Break
					if (sessiondata.userio.userbreak == true) {
						sessiondata.userio.NewLine();
						sessiondata.userio.WriteLine("(avbruten)");
					}
					return;
				}
				
				// Accumulate multipe lines if the line break is bounded
				if( message == "" ) {
					message = line;
				} else  {
					message += line;
				}
				
				if( linebreak == "" ) { // Break
				// Send the yell
					if( sessiondata.activitylist.SendPublicMessage(sessiondata, message) < 0 ) {
						
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
					}
					
					message = "";
				}
			}
		}
	}
}
