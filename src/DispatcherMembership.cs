/*
 * Carries out a group of interactive commands for a text conference system: moving between
 * conferences, web search through a Google SOAP service, help and command history, public "Jag:"
 * messages, joining and leaving conferences, and listing commands and the conference tree. Each
 * command reads its argument from sessiondata.parameters, asks through sessiondata.userio when
 * that is empty, and writes its answers to the same userio. Conference changes go through Db and
 * are then copied into session state: a move sets currentconf, clears replystack and reloads
 * unreadlist together, and join and leave build a new user.members array. Long loops check
 * userio.userbreak so the user can stop them.
 */
#region Using directives

using System;
using System.Net;
using System.Threading;
using System.Security.Cryptography;
using System.Collections;
using System.Data.SqlClient;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Schema;
using System.Xml.Serialization;

#endregion

namespace RalsaTec {
/// Dispatcher handles the final processsing of commands after they've been
/// parsed.

public partial class Dispatcher
{
	// ////////////////////////////////////////////////////////////////////
	// gå
	// gå till möte (arg0)
	// 'gå ..' - gå upp i hierarkin
	// utför 'var' xfer textstacken och substäng nyheter.

	public static void cmdGo(SessionData sessiondata)
	{
		string parameters = sessiondata.parameters;
		IUserIO userio = sessiondata.userio;
		Conference conference;

		// An empty argument leads to a prompt, and an empty answer returns with no change to the
		// session.
		if (parameters == "") {
			parameters = userio.GetLine("pl", "Vart vill du gå? ", 40);
			if (parameters == "") {
				return;
			}
			sessiondata.userio.NewLine();
		}

		// Both slash forms are taken as the root, which only prints a message.
		if (parameters == "/" || parameters == @"\") {
			userio.WriteLine("Gå till roten är inte implementerat än.");
			return;
		}

		// Gå till dotterkonferens, ".." gå till mor
		if (parameters == "..") {
			// The current conference record is fetched only to read its parent; an empty parent
			// marks the top of the hierarchy.
			conference = Db.GetConference(sessiondata, 
				sessiondata.currentconf);

			if (conference.parent == "") {
				userio.WriteLine("Du kan inte komma längre upp.");
				return;
			}

			// These three steps keep the session consistent: the reply stack of the old conference
			// is dropped and the unread list is reloaded for the new one. Unlike the named-target
			// path, this branch does not call cmdWhere.
			sessiondata.currentconf = conference.parent;
			sessiondata.replystack.Clear();
			sessiondata.unreadlist = Db.GetUnreadList(sessiondata, conference.parent);
			userio.WriteLine("Du går till {0}.", 
				Db.NameFromId(sessiondata, conference.parent));
			return;
		}

		Parser parser = sessiondata.parser;
		string mname;

		// ParseName returns either a matched id or one of the PN_ALTERNATIVE_* marker strings, so
		// the switch below tells the two kinds of result apart by value.
		mname = parser.ParseName(parameters, Parser.MATCH_CONFERENCENAME);

		bool matched = false;
		switch(mname) {
			case Parser.PN_ALTERNATIVE_AMBIGOUS:
				sessiondata.userio.NewLine();
				sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
				return;
			case Parser.PN_ALTERNATIVE_NOMATCH:
				break;
			default:
				matched = true;
				break;
		}

		// The name lookup first uses MATCH_CONFERENCENAME; on no match it tries MATCH_USERNAME, and
		// only when that also fails are the keywords searched by case-insensitive substring.
		if(!matched) {
		// Inget möte med det namnet, skanna nyckelorden.
		mname = parser.ParseName(parameters, Parser.MATCH_USERNAME);
		// If the user-name match succeeds, the keyword search is skipped and mname holds that id
		// when it reaches the shared tail.
		if(mname == Parser.PN_ALTERNATIVE_NOMATCH || 
			mname == Parser.PN_ALTERNATIVE_AMBIGOUS) {

		sessiondata.userio.WriteLine("Okänt mötesnamn: " + parameters);
		sessiondata.userio.Write("Söker bland nyckelorden...");

		ConferenceInfo[] conflist = Db.GetConferenceList(sessiondata);
		ArrayList foundconfs = new ArrayList();

		// The search term is trimmed and lowercased, and each keyword is lowercased too, so "
		// Musik " finds a keyword such as "Klassisk musik" by substring.
		string pmatch = parameters.Trim().ToLower();

		// Conferences with null keywords are skipped, and the inner break adds each conference at
		// most once, however many of its keywords match.
		for(int n = 0; n < conflist.Length; n++) {
			if(conflist[n].keywords == null) {
				continue;
			}

			for(int i = 0; i < conflist[n].keywords.Length; i++) {
				if(conflist[n].keywords[i].ToLower().IndexOf(pmatch) >= 0) {
					foundconfs.Add(conflist[n].ezid);
					break;
				}
			}
		}

		if(foundconfs.Count == 0) {

		// gå till firman tillagd 2005-01-09
		if (sessiondata.user.Flag(User.f_nerd)) {
			// Only for users with the f_nerd flag, and only on Sundays, four extra messages are
			// printed with 750 ms pauses (3 seconds in all) before the same give-up result.
			// Everyone else gets the plain message.
			if (DateTime.Now.DayOfWeek == DayOfWeek.Sunday) {
				sessiondata.userio.Write("binärsöker bland nyckelorden...");
				Thread.Sleep(750);
				sessiondata.userio.Write("trinärsöker bland nyckelorden...");
				Thread.Sleep(750);
				sessiondata.userio.Write("kvartärsöker bland nyckelorden...");
				Thread.Sleep(750);  
				sessiondata.userio.Write("letar riktigt jävla noga...");
				Thread.Sleep(750);
				sessiondata.userio.WriteLine("ger upp.");
				return;
				}
			}
        sessiondata.userio.WriteLine("hittar inga matchande nyckelord.");
        return;
		}
		

		// Several keyword hits are listed by name and the user stays in the current conference.
		if(foundconfs.Count > 1) {
			sessiondata.userio.WriteLine("hittar flera tänkbara möten:");
			for(int i = 0; i < foundconfs.Count; i++) {
				sessiondata.userio.WriteLine("  {0}", 
						Db.NameFromId(sessiondata, (string)foundconfs[i]));
			}
			return;
		}

		sessiondata.userio.WriteLine("hittade ett matchande nyckelord!");
		sessiondata.userio.NewLine();

		// Exactly one hit: its id takes the place of the unmatched name and the move goes on
		// below.
		mname = (string)foundconfs[0];
		}
		}

		// Shared tail for a direct conference match, a user-name match and a single keyword hit:
		// move, clear replies, reload unread texts, then print the new location.
		sessiondata.currentconf = mname;

		sessiondata.replystack.Clear();
		sessiondata.unreadlist = Db.GetUnreadList(sessiondata, mname);

		cmdWhere(sessiondata);
	}







	// google

	public static void cmdGoogle(SessionData sessiondata)
	{
		 // These flags are set by switches embedded in the query text.
		 bool resultelements= false;
		 bool spellcheck= false;
		 bool maljp = false;
		string lang = "";

		 string q;
		 int resultcount = 3;
		 IUserIO userio=sessiondata.userio;

		 // No search can be made without a key from the configuration; null and empty are both
		 // refused.
		 if(Config.GoogleKey == null || Config.GoogleKey == "") {
			  userio.WriteLine("Ingen söknyckel för Google finns angiven - lägg till en nyckel i ralsatec.ini");
			  return;
		 }


		 if(sessiondata.parameters == "") {
			  q=userio.GetLine("pl", "Vad vill du söka på? ", 40);
			  if(q=="") return;
			      userio.NewLine();
		 }
		 else {
			  q = sessiondata.parameters;
		 }

         // Each switch is found by substring anywhere in the query and every occurrence is
         // removed, so "sill /s" searches "sill " restricted to lang_sv.
         if(q.IndexOf("/s")>=0) {
              lang="lang_sv";
              q=q.Replace("/s","");
         }

		 if(q.IndexOf("/c") >= 0) {
			  spellcheck = true;
			  q=q.Replace("/c","");
		 }


		 if(q.IndexOf("/r")>=0) {
			  resultelements=true;
			  q=q.Replace("/r","");
		 }

		// A value of zero or more after "/n:" sets the number of results and also turns on result
		// listing, as "/r" does.
		int val = Util.GetNumericalParameter(ref q, "/n:");
		if(val >= 0) {
			resultcount = val;
			resultelements = true;
		}

		 if(q.IndexOf("/j") >= 0) {
			  maljp = true;
			  q = q.Replace("/j", "");
		 }

		 GoogleSearchService googsrv = new GoogleSearchService();

		 try {
			  userio.Write("Söker...");

			  // A spelling check runs before any other mode and returns without searching. The
			  // leading "\r" returns the cursor so the answer overwrites "Söker...".
			  if(spellcheck) {
				   userio.WriteLine("\rStavningsförslag: "+googsrv.doSpellingSuggestion(Config.GoogleKey, q.Trim()));
				   return;
			  }

			  GoogleSearchResult result;

			  // The "/j" mode runs one search per space-separated word and prints only the
			  // estimated hit count for each word.
			  if(maljp) {
				   q = q.Trim();
				   if(q == "") {
						userio.WriteLine("Du måste ange ett eller flera sökord");
						return;
				   }
				   string[] sp = q.Split(' ');

				   foreach(string p in sp) {
						result = googsrv.doGoogleSearch(
							 Config.GoogleKey,
							 p, //query
							 0,
							 resultcount,
							 false, // filter=false ger dupliceringar
							 "", //restrictions
							 false, // safesearch=false
							 lang, // language = lang_sv, lang_de..
							 "", // inputencoding
							 ""  //oututencodeing
							 );

						userio.WriteLine("\r{0}: {1}",p,result.estimatedTotalResultsCount);
				   }
				   return;
			  }

			  // A normal search asks for resultcount results starting at index 0, with the
			  // duplicate filter and safe search both off.
			  result =
				   googsrv.doGoogleSearch(
				   Config.GoogleKey,
				   q, //query
				   0,
				   resultcount,
				   false, // filter=false ger dupliceringar
				   "", //restrictions
				   false, // safesearch=false
				   lang,
				   "", // inputencoding
				   ""  //oututencodeing
				   );

			  int hits = result.estimatedTotalResultsCount;

			  // "ca" is printed when the service reports the count as an estimate.
			  if(result.estimateIsExact) {
				   userio.WriteLine("\rAntal träffar: "+hits);
			  } else {
				   userio.WriteLine("\rAntal träffar: ca "+hits);
			  }

			  // Result rows are shown only when "/r" or "/n:" was given; HTML is stripped from
			  // summary and snippet, and an empty summary is left out.
			  if(resultelements) {
				foreach(ResultElement re in result.resultElements) {
					userio.WriteLine(re.URL);
					if (re.summary != "") {
						userio.WriteLine("SUMMARY:"+Util.StripHtml(re.summary));
					}
					userio.WriteLine(Util.StripHtml(re.snippet));
					userio.NewLine();
				}
			  }
		 } catch (System.Web.Services.Protocols.SoapException e) {
			  Db.SoapException("cmdGoogle", e, sessiondata);
			userio.WriteLine("Felmeddelande från Google: "+e.Message);
		} catch (System.Net.WebException) { 
			userio.WriteLine("Kunde inte kontakta GOOGLES-söktjänst.  Försök igen lite senare.");
		} catch (System.Exception e) {
			  Db.GeneralException("cmdGoogle", e, sessiondata);
		 }
	}

	// hjälp!

	public static void cmdHelp(SessionData sessiondata)
	{
		// A fixed help screen printed in one write; the "\r\n" endings give it line breaks on the
		// terminal.
		sessiondata.userio.WriteLine(
"Nedan följer de kommandon du kan använda. Det som står inom paranteser\r\n" +
"när endast till för att förtydliga, och ska alltså inte skrivas in. Står\r\n" +
"något inom hakar innebär det ett argument till kommandot som ska bytas\r\n" +
"ut mot lämpligt namn eller nummer. Om argumentet utelämnas antas det\r\n" +
"(efter rimlighet) att man syftar till sig själv, det möte man befinner\r\n" +
"sig i etc. Alla kommandon kan förkortas till minsta unika antal tecken.\r\n" +
"\r\n" +
"\r\n" +
"För att läsa och skriva texter:\r\n" +
"-------------------------------\r\n" +
"Läsa <text>                             (Läsa) nästa (olästa) text\r\n" +
"Brev <mottagare>                        Inlägg <möte>\r\n" +
"Skriva (i) <möte>                       Kommentera <text>\r\n" +
"Personlig (kommentar till) <text>       (Läsa) nästa kommentar\r\n" +
"Gå (till) <möte>                        (Gå till) nästa möte\r\n" +
"Återse kommenterade (texten) <text>     (Läsa senaste texten) igen\r\n" +
"Radera (egen) text <text>               Radera lapp\r\n" +
"Ändra lapp                              (Läsa) alla (texter och logga ut)\r\n" +
"Fortsätt (avbruten editering)           Återse första (texten i trädet)\r\n" +
"\r\n" +
"\r\n" +
"Välja vilka texter man vill läsa\r\n" +
"--------------------------------\r\n" +
"Endast (läsa) <n> (senaste)             Oläs text (till nästa inloggning)\r\n" +
"Oläs träd (till nästa inloggning)       Oläs delträd (till nästa inloggning)\r\n" +
"Hoppa över (resten av kommentarerna)    Hoppa (över hela kommentars-) trädet\r\n" +
"Hoppa ärende (läsmarkera ärende)        Hoppa diskussion (läsmarkera diskussionen)\r\n" +
"Lista filter (texter jag filtrerar)     Radera filter\r\n" +
"\r\n" +
"\r\n" +
"Övrig texthantering\r\n" +
"-------------------\r\n" +
"Addera mottagare <text,mottagare>       Subtrahera mottagare <text,mottagare>\r\n" +
"Flytta text <text,mottagare>            Märk <text>\r\n" +
"Lista hemlösa                           Radera (alla) hemlösa\r\n" +
"Markera <text>                          Avmarkera <text>\r\n" +
"Lista markerade <texter>\r\n" +
"\r\n" +
"\r\n" +
"Hantera möten\r\n" +
"-------------\r\n" +
"Skapa möte                              Radera möte\r\n" +
"Ändra möte <möte>                       Flytta möte\r\n" +
"Lista medlemmar <möte>                  Lista rättigheter <möte>\r\n" +
"Addera rättigheter                      Subtrahera rättigheter\r\n" +
"(Bli) medlem (i) <möte>                 Utträd (ur) <möte>\r\n" +
"Prioritera <möte,plats>                 Avprioritera <möte,plats>\r\n" +
"\r\n" +
"\r\n" +
"För att få information:\r\n" +
"-----------------------\r\n" +
"?                                       (Se) tiden\r\n" +
"Var (är jag?)                           Vilka (är inloggade?)\r\n" +
"Lista möten                             Lista (möten) hierarkiskt\r\n" +
"Lista användare                         Lista kommandon\r\n" +
"Lista nyheter <person>                  Lista medlemmar (i) <möte>\r\n" +
"Lista flaggor <person>                  Lista ärenden\r\n" +
"Lista olästa (texter i mötet)           Lista kritik <antal dagar>\r\n" +
"Lista puckar                            Lista statistik\r\n" +
"Status <person/möte/text>               Hjälp!\r\n" +
"Version [info | sys | sid]\r\n" +
"\r\n" +
"\r\n" +
"Inställningar\r\n" +
"-------------\r\n" +
"Slå av <flagga>                         Slå på <flagga>\r\n" +
"Ändra (alla) flaggor                    Ändra lösenord\r\n" +
"Ändra inställningar                     Ändra terminal (-inställningar)         \r\n" +
"\r\n" +
"\r\n" +
"Övriga kommandon:\r\n" +
"-----------------\r\n" +
"Sluta (för denna gång)                  Logga ut\r\n" +
"Börja om                                Alias                                  \r\n" +
"\r\n" +
"\r\n" +
"Senast uppdaterad 2005-01-15 av Erik Exempelsson.");
	}

	public static void cmdHistory(SessionData sessiondata)
	{
		// The cast requires the session to use TelnetUserIO, which is where the history stack
		// lives; any other IUserIO makes the cast throw.
		TelnetUserIO userio = (TelnetUserIO)sessiondata.userio;
		string[] history = userio.getHistoryStack().getHistory();

		userio.WriteLine("Följande kommandon finns på kommandostacken:");
		userio.NewLine();

		for(int n = 0; n < history.Length && !userio.userbreak; n++) {
			// The first entry is printed even when empty, later ones only when they hold text;
			// numbers are 1-based and padded to three characters, so index 4 prints as "  5: ...".
			if(n == 0 || (history[n] != "" && history[n] != null)) {
				userio.WriteLine("{0}: {1}", 
						(n + 1).ToString().PadLeft(3), history[n]);
			}
		}
	}

	// Jag:

	public static void cmdI(SessionData sessiondata)
	{
		// The prompt label and the "*jag" channel are passed to sendPublicMessage, which does the
		// sending.
		sendPublicMessage(sessiondata, "Jag: ", "*jag");
	}

	// äldre multilineversion
	public static void cmdIOld(SessionData sessiondata)
	{
		// With an argument the message is sent once at the end; without one the loop keeps reading
		// lines until an empty one.
		string parameters = sessiondata.parameters;
		if(parameters == "") {

			string trace = "";
			string cmdstr = "";
			string str = "";

			while(true) {
				// The code treats a non-empty trace after a line as more text to come: lines are
				// joined in str, and they are sent only when trace comes back empty.
				cmdstr = sessiondata.userio.GetLine(
						"plswa",
						ref trace,
						"Jag: ",
						sessiondata.userio.width - 6,
						sessiondata);
				sessiondata.userio.NewLine();
				// An empty line ends the loop; after a user break "(avbruten)" is shown as well.
				if(cmdstr == "") {
					if(sessiondata.userio.userbreak) {
						sessiondata.userio.NewLine();
						sessiondata.userio.WriteLine("(avbruten)");
					}
					return;
				}

				if (str == "") {
					str = cmdstr;
				} else { 
					str += cmdstr;
				}

				if(trace == "") {
					int j = sessiondata.activitylist.
						SendPublicMessage(
						sessiondata,
						"*jag",
						str);

					// SendPublicMessage returns the number of recipients, or a negative value on
					// failure.
					if (j >= 0) {
						sessiondata.userio.WriteLine("Meddelandet sänt till {0} mottagare.", Util.IntToString(sessiondata, j));
					} else { 
						sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
					}

					// The buffer is cleared after each send so the next message starts fresh.
					str="";
				}
			}
		}

		int i = sessiondata.activitylist.SendPublicMessage(
				sessiondata,
				"*jag",
				parameters);
				
		if(i >= 0) {
			sessiondata.userio.WriteLine(
					"Meddelandet sänt till {0} mottagare.", 
					Util.IntToString(sessiondata, i));
		} else {
			sessiondata.userio.WriteLine("Meddelandet kunde inte skickas.");
		}
	}

	

	// 'bli medlem (i) <mötesnamn>'
	// 	medlem i = read/compose  (texterna måste ev göras olästa)
	// 	add_permission_r add_perm_w blir jag inte
	public static void cmdJoin(SessionData sessiondata)
	{
		string parameters = sessiondata.parameters;
		string matchstr;
		string conft = "";
		// quiet starts true and the "/q" switch turns it off. With quiet true and several targets
		// each conference is asked about; with quiet false no questions are asked, each join is
		// reported and a count may follow.
		bool quiet = true;
		int joinc = 0;

		ArrayList mlist = new ArrayList();
		Parser parser = sessiondata.parser;

		if(parameters.IndexOf("/q") >= 0) {
			quiet = false;
			parameters = parameters.Remove(parameters.IndexOf("/q"), 2).Trim();
		}

		// With no argument the current conference is the default, but only when the user is not
		// already a member of it.
		if(parameters == "" && !Util.IsMember(sessiondata, sessiondata.currentconf)) {
			parameters = Db.NameFromId(sessiondata, sessiondata.currentconf);
		}

		if (parameters == "") {
			matchstr = sessiondata.userio.GetLine("pl", "Möte(n) att bli medlem i: ", 64);
		} else {
			matchstr = parameters;
		}

		if (matchstr == "") {
			return;
		}

		// new logic - alla möten som söker matchar skrivs ut och f rågas eller lyckas.

		int mt = matchstr.IndexOf('/');
		// The "parent/pattern" form: "datorer/l*" gives parent "datorer" and pattern "l*". A slash
		// at the very end does not count, so "datorer/" is parsed as a whole name. The parent
		// itself is also added to the targets.
		if(mt >= 0 && mt < matchstr.Length-1) {
			string tconf = matchstr.Substring(0,mt);
			matchstr = matchstr.Remove(0,mt+1).Trim();
			conft=parser.ParseName(tconf, Parser.MATCH_CONFERENCENAME | Parser.MATCH_NONMEMBERS);
		
			switch(conft) {
				case Parser.PN_ALTERNATIVE_AMBIGOUS:
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
				case Parser.PN_ALTERNATIVE_NOMATCH:
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
			}	
			mlist.Add(conft);
		} 

		//match found
		if(matchstr.IndexOf('?')>=0 || matchstr.IndexOf('*') >= 0) {
			// A pattern with wildcards is compared, lowercased, against every conference name, and
			// only conferences the user may read are kept.
			ConferenceInfo[] conflist = Db.GetConferenceList(sessiondata);
			foreach(ConferenceInfo c in conflist) {
				if(Util.WildMatch(matchstr.ToLower(), c.name.ToLower()) &&
					Db.HasPermission(sessiondata, c.ezid, (int)ConferenceAccess.READ_PERMISSION)) {

					// With no parent given, or when the match is a direct child, it is taken at
					// once.
					if(conft == "" || c.parent == conft) {
						mlist.Add(c.ezid);
						continue;
					}

					// walk up the tree
					bool gottaparent = true;
					bool foundmatch = false;
					ConferenceInfo nc = c;
					// Climbs the parent chain one step per pass until it reaches conft or a
					// conference whose parent is not in the list. For datorer/linux/kärna under
					// conft "datorer": nc becomes linux, then datorer, which matches.
					while(foundmatch == false && gottaparent != false) {
						gottaparent = false;
						foreach(ConferenceInfo i in conflist) {
							if(i.ezid == nc.parent) {
								gottaparent = true;
								nc = i;
								break;
							}
						}

						if(nc.ezid == conft) {
							foundmatch = true;
						}
					}

					if(foundmatch) {
						mlist.Add(c.ezid);
					}
				}
			}
		} else {
			// Without wildcards the name must resolve to exactly one conference.
			string mname = parser.ParseName(matchstr, Parser.MATCH_CONFERENCENAME);

			switch(mname) {
				case Parser.PN_ALTERNATIVE_AMBIGOUS:
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
				case Parser.PN_ALTERNATIVE_NOMATCH:
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
			}	
			mlist.Add(mname);
		}

		// A user break stops the remaining targets but keeps the joins already made.
		foreach(string mname in mlist) {
			if(sessiondata.userio.userbreak) {
				sessiondata.userio.WriteLine("Avbryter...");
				break;
			}

			bool alreadymember = false;
			// The "already member" note appears only for a single target when quiet is true.
			foreach(string cme in sessiondata.user.members) {
				if(cme == mname) {
					if(mlist.Count <= 1 && quiet) {
						sessiondata.userio.WriteLine("Du är redan medlem i {0}.", Db.NameFromId(sessiondata, cme));
					}
					alreadymember = true;
					break;
				}
			}
			if(alreadymember) {
				continue;
			}

			// Answers: null aborts the whole loop, any non-empty prefix of "nej" ("n", "ne",
			// "nej") skips this conference, and an empty or other answer joins, matching the
			// "(ja)" default.
			if(quiet && mlist.Count > 1) {
				sessiondata.userio.Write(Db.NameFromId(sessiondata, mname)+" (ja) : ");
				string answer = sessiondata.userio.GetLine("sla", sessiondata, 3);
				if(answer == null) {
					sessiondata.userio.NewLine(2);
					sessiondata.userio.WriteLine("Avbryter...");
					break;
				}
				answer=answer.ToLower();
				if("nej".StartsWith(answer) && answer.Length > 0) {
					continue;
				}
			}

			// Read permission is checked here as well, because the parent and plain-name targets
			// were not checked when they were collected.
			if(!Db.HasPermission(sessiondata, mname, (int)ConferenceAccess.READ_PERMISSION)) {
				sessiondata.userio.WriteLine("Du har inte läsrättigheter i {0}.", Db.NameFromId(sessiondata, mname));
				continue;
			}

			// On failure the local member list is left unchanged.
			if(Db.JoinConference(sessiondata, mname) == -1) {
				sessiondata.userio.WriteLine("Misslyckades bli medlem i {0}",Db.NameFromId(sessiondata, mname));
				continue;
			}



			// Arrays have a fixed size, so a new array one slot longer is built with the new id
			// added last; the session then matches the database join.
			string[] members = new string[sessiondata.user.members.Length + 1];
			for(int i = 0; i < sessiondata.user.members.Length; i++) {
				members[i] = sessiondata.user.members[i];
			}
			members[sessiondata.user.members.Length] = mname;
			sessiondata.user.members = members;
			joinc++;
			
			if(!quiet || mlist.Count <= 1) {
				sessiondata.userio.WriteLine("Du är nu medlem i {0}.", Db.NameFromId(sessiondata, mname));
			}

			// kolla om anv flag f_join_equals_no_unread_texts == markera automatiskt

			if(sessiondata.user.Flag(User.f_join_equals_no_unread_texts)) {
				// With the f_join_equals_no_unread_texts flag the texts of the newly joined
				// conference are marked again via Db.Only; a failure here does not undo the
				// membership.
				if(Db.Only(sessiondata, mname, 0, 0, false, false) == -1) {
					// A failure here does not undo the join; the continue only ends this pass,
					// which is already at its end.
					sessiondata.userio.WriteLine("Misslyckades oläsmarkera alla texter i mötet {0}.", Db.NameFromId(sessiondata, mname));
					continue;
				}
			}
		}

		// The count is printed only with quiet false, and only when nothing was joined or more
		// than 12 were; for example 5 joins give five lines and no count, while 13 give a blank
		// line and the count.
		if(!quiet) {
			 if(joinc > 12 || joinc == 0) {
				if(joinc > 0) {
					sessiondata.userio.NewLine();
				}
				sessiondata.userio.WriteLine("Du blev medlem i {0} nya möten.", joinc);
			}
		}
	}

	// 'utträd (ur) <mötesnamn>'
	// 	ta bort ur lista över medlemsknark
	// 	ta också bort ifrån hotlisten..
	public static void cmdLeave(SessionData sessiondata)
	{
		string parameters = sessiondata.parameters;
		string matchstr;
		string conft = "";
		bool quiet = true;
		int leavec = 0;
		// Set when the user should go on to the next conference once the loop is done.
		bool oc = false; // only current

		ArrayList mlist = new ArrayList();
		Parser parser = sessiondata.parser;

		if(parameters.IndexOf("/q") >= 0) {
			quiet = false;
			parameters = parameters.Remove(parameters.IndexOf("/q"), 2).Trim();
		}

		// With no argument the current conference is the default, but only when the user is a
		// member of it, the opposite test from join.
		if(parameters == "" && Util.IsMember(sessiondata, sessiondata.currentconf)) {
			parameters = Db.NameFromId(sessiondata, sessiondata.currentconf);
		}


		if (parameters == "") {
			matchstr = sessiondata.userio.GetLine("pl", "Möte(n) att bli utträda ur: ", 64);
		} else {
			matchstr = parameters;
		}

		if (matchstr == "") {
			return;
		}

		// new logic - alla möten som söker matchar skrivs ut och f rågas eller lyckas.

		int mt = matchstr.IndexOf('/');
		// The same "parent/pattern" form as in join, here parsed against the user's memberships.
		if(mt >= 0 && mt < matchstr.Length-1) {
			string tconf = matchstr.Substring(0,mt);
			matchstr = matchstr.Remove(0,mt+1).Trim();
			// The parent in leave is parsed with MATCH_CONFERENCENAME | MATCH_MEMBERS, the same set
			// used for the plain name below, while join uses MATCH_CONFERENCENAME |
			// MATCH_NONMEMBERS for the parent and MATCH_CONFERENCENAME for the name.
			conft=parser.ParseName(tconf, Parser.MATCH_CONFERENCENAME | Parser.MATCH_MEMBERS);
		
			switch(conft) {
				case Parser.PN_ALTERNATIVE_AMBIGOUS:
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
				case Parser.PN_ALTERNATIVE_NOMATCH:
					sessiondata.userio.WriteLine("Okänt mötesnamn.");
					return;
			}	

			mlist.Add(conft);
		} 

		//match found
		if(matchstr.IndexOf('?') >= 0 || matchstr.IndexOf('*') >= 0) {
			// Unlike join, there is no permission check here; matches the user is not a member of
			// drop out in the loop below.
			ConferenceInfo[] conflist = Db.GetConferenceList(sessiondata);
			foreach(ConferenceInfo c in conflist) {
				if(Util.WildMatch(matchstr.ToLower(), c.name.ToLower())) {
					if(conft == "" || c.parent == conft) {
						mlist.Add(c.ezid);
						continue;
					}

					// walk up the tree
					bool gottaparent = true;
					bool foundmatch = false;
					ConferenceInfo nc = c;
					while(foundmatch == false && gottaparent != false) {
						gottaparent = false;
						foreach(ConferenceInfo i in conflist) {
							if(i.ezid == nc.parent) {
								gottaparent = true;
								nc = i;
								break;
							}
						}

						if(nc.ezid == conft) {
							foundmatch = true;
						}
					}

					if(foundmatch) {
						mlist.Add(c.ezid);
					}
				}
			}
		} else {
			string mname = parser.ParseName(matchstr, Parser.MATCH_CONFERENCENAME | Parser.MATCH_MEMBERS);

			switch(mname) {
				case Parser.PN_ALTERNATIVE_AMBIGOUS:
					sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
					return;
				case Parser.PN_ALTERNATIVE_NOMATCH:
					sessiondata.userio.WriteLine("Du är inte med i något möte med det namnet.");
					return;
			}	
			mlist.Add(mname);
		}

		// Finds where the conference sits in the member array; -1 means not a member.
		foreach(string mname in mlist) {
			int i = -1;
			for(int n = 0; n < sessiondata.user.members.Length; n++) {
				if(sessiondata.user.members[n] == mname) {
						i = n; 
						break;
				}
			}

			// A non-membership note appears only for a single target and only when quiet is true;
			// otherwise such entries are skipped silently.
			if(i == -1){ // inte med
				if(mlist.Count <= 1) {
					if(quiet) {
						sessiondata.userio.WriteLine("Du var inte medlem i det mötet.");
					}
				}
				continue;
			}

			// The same confirmation rules as in join: null aborts, a prefix of "nej" skips,
			// anything else leaves.
			if(quiet && mlist.Count > 1) {
				sessiondata.userio.Write(Db.NameFromId(sessiondata, mname)+" (ja) : ");
				string answer = sessiondata.userio.GetLine("sla", sessiondata, 3);
				if(answer == null) {
					sessiondata.userio.NewLine(2);
					sessiondata.userio.WriteLine("Avbryter...");
					break;
				}
				answer=answer.ToLower();
				if("nej".StartsWith(answer) && answer.Length > 0) {
					continue;
				}

			}



			// matched
			string[] members = new string[sessiondata.user.members.Length - 1];
			// The new array leaves out index i by copying the entries before it and shifting the
			// ones after it down one; members [a,b,c] with i=1 gives [a,c].
			for(int n = 0; n < i; n++) {
				members[n] = sessiondata.user.members[n];
			}
			for(int n = i; n < sessiondata.user.members.Length - 1; n++) {
				members[n] = sessiondata.user.members[n+1];
			}

			// The local list is changed only after the database call has succeeded.
			if(Db.LeaveConference(sessiondata, mname) == -1) {
				// The prepared array is thrown away, so the session keeps the membership the
				// database still holds.
				sessiondata.userio.WriteLine("Kunde inte utträda ur {0}.", Db.NameFromId(sessiondata, mname));
				continue;
			}
			sessiondata.user.members = members;

			leavec++;
			if(!quiet || mlist.Count <= 1) {
				sessiondata.userio.WriteLine("Du har nu utträtt ur {0}.", Db.NameFromId(sessiondata, mname));
			}

			// Moving to the next conference only happens when exactly one conference was left, it
			// was the current one, and the f_resign_conf_equals_next_conf flag is set.
			if(mlist.Count == 1 && mname == sessiondata.currentconf) {
				// current, if set to read next, then.
				if(sessiondata.user.Flag(User.f_resign_conf_equals_next_conf)) {
					// Only noted here; the move happens after the summary so that the summary
					// prints first.
					oc = true;
				}
			}
		}

		// Same summary rule as in join: printed only with quiet false, and only for 0 or more than
		// 12 leaves.
		if(!quiet) {
			 if(leavec > 12 || leavec == 0) {
				if(leavec > 0) {
					sessiondata.userio.NewLine();
				}
				sessiondata.userio.WriteLine("Du utträdde ur {0} möten.", leavec);
			}
		}

		if(oc) {
			sessiondata.userio.NewLine();
			// The false argument is passed through to cmdNextConference, which moves to the next
			// conference.
			cmdNextConference(sessiondata, false);
		}
	}

	// - lista kömmandon 'lista kommandon <mönster>'

	public static void cmdListCommands(SessionData sessiondata)
	{
		string parameters = sessiondata.parameters;
		IUserIO userio = sessiondata.userio;
		Parser parser = sessiondata.parser;

		string[] cmds=null;

		// No argument lists every command registered in the parser.
		if(parameters == "") {
			// lista alla
			cmds = new string[parser.commands.Count];
			for(int i = 0; i < parser.commands.Count; i++) {
				cmds[i] = ((ParseCommand)parser.commands[i]).command;
			}
		} else {
			// lista de där som matchar 'sökmönstret'
			ArrayList foundcmds = new ArrayList();
			for(int i = 0; i < parser.commands.Count; i++) {
				// Both the pattern and each command are lowercased, so the match ignores case.
				if(Util.MatchStrings(parameters.ToLower(), 
					((ParseCommand)parser.commands[i]).command.ToLower())) {

					foundcmds.Add(((ParseCommand)parser.commands[i]).command);
				}
			}
					
			cmds = new string[foundcmds.Count];

			for(int i = 0; i < foundcmds.Count; i++) {
				cmds[i] = (string)foundcmds[i];
			}

			sessiondata.userio.WriteLine("Listar kommandon som matchar '{0}'.", parameters);
			sessiondata.userio.NewLine();
		}

		// Both branches end here, so all and filtered lists are printed in the default string sort
		// order.
		Array.Sort(cmds);

		// A user break stops printing, but the total below still reports the full count.
		for(int i = 0; i < cmds.Length && !userio.userbreak; i++) {
			sessiondata.userio.WriteLine(cmds[i]);
		}
		if(cmds.Length == 0) {
			sessiondata.userio.WriteLine("Inga kommandon matchade.");
		} else {
			sessiondata.userio.NewLine();
			sessiondata.userio.WriteLine("Totalt {0} kommandon.", cmds.Length);
		}
	}



	/// <summary>
	/// Builds one row of the tree listing: total texts right-aligned in 5 columns, unread texts in
	/// 6, " S" when the user created the conference, "*" when the user is not a member, four spaces
	/// per depth level, then the name. For 120 texts, 7 unread, own conference, member, depth 1 the
	/// row is "  120     7 S     name".
	/// </summary>
	private static void cmdListConferencesRecurseWriteConf(
		SessionData sessiondata,
		ConferenceInfo ci,
		int indent)
	{
		String pstr = ci.totaldocs.ToString().PadLeft(5, ' ')+ci.unreaddocs.ToString().PadLeft(6,' ');

		if(ci.creator == sessiondata.user.ezid) {
			pstr += " S";
		} else {
			pstr += "  ";
		}

		if(Util.IsMember(sessiondata, ci.ezid)) {
			pstr += " ";
		} else {
			pstr += "*";
		}

		for(int i = 0; i < indent; i++) {
			pstr += "    ";
		}

		pstr += ci.name;

		// lista valen hemlig/sluten/skrivskyddad/lässkyddad/anarki.
		if(ci.defaultpermission == 0) {
			pstr += " [hemligt]";
		} else if (ci.defaultpermission == 1) {
			pstr += " [slutet]";
		} else if (ci.defaultpermission == 3) {
			pstr += " [skrivskyddat]";
		} else if (ci.defaultpermission == 5) {
			pstr += " [lässkyddat]";
		} else if (ci.defaultpermission == 15) {
			pstr += " [anarki]";
		}

		// The child count is looked up in conftree by name, not by id, and is shown in parentheses
		// only when it is above zero.
		int childcount = 
			sessiondata.conftree.Childcount(ci.name);

		if(childcount > 0) {
			sessiondata.userio.WriteLine("{0} ({1})", 
				pstr, childcount);
		} else {
			sessiondata.userio.WriteLine(pstr);
		}
	}

	// conflist = alla konfrenser, parent = startpunkt, indent = vart början är, maxindent vart vi ska puttra till.
	private static void cmdListConferencesRecurse(
		SessionData sessiondata,
		ConferenceInfo[] conflist,
		string parent,
		int indent,
		int maxindent)
	{
		// indent counts the depth already printed, so maxindent 2 shows the starting level and one
		// level below it.
		if(indent >= maxindent) {
			return;
		}

		// The whole list is scanned again at each level, and children are printed in conflist
		// order right after their parent; a user break returns from every level in turn.
		foreach(ConferenceInfo ci in conflist) {
			if(sessiondata.userio.userbreak) {
				return;
			}
			if(ci.parent == parent) {
				cmdListConferencesRecurseWriteConf(sessiondata, ci, indent);
				cmdListConferencesRecurse(
					sessiondata,
					conflist,
					ci.ezid,
					indent+1,
					maxindent);
			}
		}
		return;
	}

	// -- lista hierarkin av möten (som forumet)
	public static void cmdListConferenceHierachy(SessionData sessiondata)
	{                     
		// The word "träd" is put in front of any argument and the work is handed to
		// cmdListConferences.
		sessiondata.parameters = "träd " + sessiondata.parameters;
		cmdListConferences(sessiondata);
	}

}
}
