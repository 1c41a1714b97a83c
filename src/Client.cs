/*
 * Runs one interactive terminal session over an IUserIO. It prints a banner and an optional
 * welcome file, then loops on login prompts until the database server returns a session key. With
 * that key it builds the SessionData state (user, activity list, parser, caches, current
 * conference) and loops reading and dispatching commands until logout. A finally block saves the
 * user and removes the session. Exact-match sysop diagnostic strings are tested before normal
 * parsing. A session key that goes invalid mid-session is replaced in place after asking for the
 * password again.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;

namespace RalsaTec {
	/// <summary>
	/// One Client holds one connection's IUserIO and its SessionData; Session is the entry point
	/// and does all the work.
	/// </summary>
	public class Client : ITelnetNotification {
		/// <summary>
		/// Counts Client objects created and not yet finalized, not open sessions: both
		/// constructors increment it and the finalizer decrements it. Interlocked is used because
		/// finalizers run on a different thread. The sysop "debug" command prints it.
		/// </summary>
		public static int instances = 0;

		/// <summary>
		/// Only bumps the counter; userio and sessiondata.userio stay unset on this path.
		/// </summary>
		private Client() {
			System.Threading.Interlocked.Increment(ref Client.instances);
		}

		/// <summary>
		/// Stores the same IUserIO in two places: SetTerminalSize reaches it through sessiondata,
		/// while Session uses the field. The sessiondata field initializer has already run, so
		/// sessiondata is not null here.
		/// </summary>
		public Client(IUserIO userio) {
			sessiondata.userio = userio;
			this.userio = userio;
			System.Threading.Interlocked.Increment(ref Client.instances);
		}

		~Client() {
			System.Threading.Interlocked.Decrement(ref Client.instances);
		}

		private IUserIO userio;

		/// <summary>
		/// Created eagerly for each Client; Session fills it in, registers it in SessionCache and
		/// removes it again on logout.
		/// </summary>
		private SessionData sessiondata = new SessionData();

		/// <summary>
		/// Returns the live object, so callers see every change Session makes to it.
		/// </summary>
		public SessionData getSessionData() {
			return sessiondata;
		}

		/// <summary>
		/// Goes through sessiondata.userio. During login, Session may later overwrite userio.width
		/// and height with the values it captured before connecting.
		/// </summary>
		public void SetTerminalSize(int width, int height) {
			sessiondata.userio.SetTerminalSize(width,height);
		}

		/// <summary>
		/// Returns the name itself when the file exists and null otherwise, so
		/// displayWelcomeMessage can test and capture the result in one expression.
		/// </summary>
		private string fileExists(string filename) {
			if (!File.Exists(filename)) {
				return null;
			} else {
				return filename;
			}
		}

		/// <summary>
		/// Uses the first file found among three candidates: today's full date, then today's month
		/// and day, then plain welcome.txt. If none exists it returns without output. The file is
		/// read as ISO-8859-1 and copied line by line to the user.
		/// </summary>
		public void displayWelcomeMessage() {
			string filename;

			// The "yyy" pattern gives the year with at least three digits, so a four-digit year
			// appears in full. Each nested test runs only when the previous candidate was missing.
			if ((filename = fileExists(String.Format("welcome_{0}.txt",DateTime.Now.ToString("yyy-MM-dd")))) == null) {
				if ((filename = fileExists(String.Format("welcome_{0}.txt",DateTime.Now.ToString("MM-dd")))) == null) {
					if ((filename = fileExists("welcome.txt")) == null) {
						return;
					}
				}
			}

			try {
				// Checked again because the file can disappear between lookup and open; in that
				// case nothing is printed.
				if (File.Exists(filename)) {
					StreamReader f = new StreamReader(filename,System.Text.Encoding.GetEncoding("ISO-8859-1"));
					string line = null;

					while((line = f.ReadLine()) != null) {
						userio.WriteLine(line);
					}
					f.Close();
				}
			} catch (Exception e) {
				// Read errors go only to the server console; the user just sees the welcome text
				// stop.
				System.Console.WriteLine("{0} Fel vid läsning av {1}, avbrott: {2}",Util.LogDate(),filename,e.Message);
			}
		}

		/// <summary>
		/// Returns true only when sessiondata.restart is set after logout, and false in every other
		/// case. That includes shutdown, a blocked account, too many bad passwords and a missing
		/// user record.
		/// </summary>
		public bool Session() {
			string user = "";
			string autocomplete = "";
			string realname = "";
			string password = "";
			string strresult = "";
			bool reLogin = true;
			// Counts bad passwords within this connection only; the fifth one ends the connection.
			int loginAttempts = 0;
			int height;
			int width;

			// Forces ISO-8859-1 before login so the banner and prompts use a known charset; the
			// user's own charset is applied once the user record is loaded.
			userio.SetCharset(Constants.CHARSET_ISO_8859_1,false);
			userio.linecount = 0;

			// Innan vi loggar in skriver vi ut versionsinformation.
			userio.WriteLine();
			userio.WriteLine("{0} ({1})",Constants.Version,Config.SystemName);
			// The underline matches the banner width: the 3 covers " (" and ")". For a
			// 10-character version and a 5-character system name this writes 18 dashes.
			userio.Write("".PadLeft(Constants.Version.Length+Config.SystemName.Length+3,'-'));
			userio.NewLine();

			// Bejja ett par kollar innan vi börjar...
			if (SessionCache.shutdown) {
				// Checked before any prompt, so no login is attempted during shutdown.
				userio.WriteLine("Systemet håller på att stängas ner. Var vänlig återkom senare.");
				return false;
			}

			displayWelcomeMessage();


			//
			// Detta är inloggningsproceduren
			//

			while (true) {
				// The loop leaves by break only after a real session key is obtained, or by return
				// when the account is blocked or attempts run out.
				userio.NewLine();
				user = userio.GetLine("pl!","Namn: ",Constants.MAX_LOGINNAMELEN,Constants.LOGIN_TIMEOUT);
				// An empty name neither counts as an attempt nor touches the block cache.
				if (user == "") {
					// Nej, inget namn angivet, skriv om prompten...
					continue;
				}

				bool easyLogon = false;
				if (user == "§") {
					// #### EasyLogon
					if (userio.clientIp == "console" || userio.clientIp == "127.0.0.1" || userio.clientIp == "localhost") {
						realname = Config.EasyLogonUsername;
						password = Config.EasyLogonPassword;
						easyLogon = true;
					}
				}

				// Skippa här om det är EasyLogon inloggning
				if (!easyLogon) {
					realname = user;

					// "ny" in any letter case starts account creation and then returns to the name
					// prompt, so the new account logs in through the normal path.
					if (realname.ToLower() == "ny") {
						// Kontoskapande
						Dispatcher.createUser(userio);
						continue;
					} else {
						// Kolla om användaren är blockerad
						if (GlobalData.blockedUserCache.isBlocked(realname)) {
							userio.NewLine();
							userio.WriteLine("Kontot temporärt avstängt på grund av för många felaktiga inloggningsförsök.");
							userio.NewLine();
							return false;
						}

						// Normal inloggning
						password = userio.GetLine("pl!*","Lösenord: ",40,Constants.LOGIN_TIMEOUT);
						userio.WriteLine();
					}
				}

				// Captured before the server calls; the autosize step after login reapplies these
				// values.
				height = userio.height;
				width  = userio.width;

				string logindate = "";
				// A non-null array means the user already has sessions; its length is only
				// reported and does not stop the login.
				string[] sresult = Db.GetKeyList(realname,password,out logindate);
				if (sresult != null) {
					if (sresult.Length == 1) {
						userio.WriteLine("Du är redan inloggad en gång.");
					} else if (sresult.Length > 1) {
						userio.WriteLine("Du är redan inloggad {0} gånger.",sresult.Length);
					}
				}
				//
				// #### Skapa ny session med databasservern
				//
				strresult = Db.CreateConnection(realname,password);

				// Each bad password is added to the block cache, which decides when a name counts
				// as blocked, and is followed by a one-second pause. Example: after four failures
				// the fifth failure prints the farewell and returns false.
				if (strresult == "BADPASSWORD") {
					userio.WriteLine("Ogiltigt lösenord.");
					GlobalData.blockedUserCache.add(realname);
					System.Threading.Thread.Sleep(1000);
					if (++loginAttempts == 5) {
						userio.NewLine();
						userio.WriteLine("För många felaktiga inloggningsförsök. Hejdå.");
						userio.NewLine();
						return false;
					}
					continue;
				} else if (strresult == "NOSERVER") {
					userio.WriteLine("Ingen kontakt med backend.");
					continue;
				} else {
					break;
				}
			}

			// #### Kolla om någon länk har skapats
			if (strresult.StartsWith("NEW")) {
				userio.WriteLine("Du är nu upplagd som användare med det lösenord du angav.");
			}

			// #### Spara presetData
			sessiondata.sessionId = strresult;

			// #### spara ti användarkommandon osv
			userio.username = realname;

			// #### Logga
			Util.Log("Login started for user "+realname+" from "+userio.clientIp);

			sessiondata.userio = userio;

			if (!reLogin) {
				// #### VT100, ANSI etc
				if (userio.charset == Constants.CHARSET_DETECT) {
					Term.DetectCharset(userio);
				} else {
					userio.SetCharset(userio.charset,false);
				}
				userio.NewLine();
			}

			Console.WriteLine("{0} Loggar in {1}",Util.LogDate(),realname);

			if (reLogin) {
				// Returning here happens before the try block, so none of the logout and save
				// steps in finally run, and nothing is yet registered in SessionCache.
				sessiondata.user        = Db.GetUser(sessiondata,false);
				if (sessiondata.user == null) {
					userio.WriteLine("sessiondata.user == null. Ett s k fatal error.");
					return false;
				}
				// lastlout is left untouched here, so the welcome line below still shows the
				// previous logout.
				sessiondata.user.lastlogin = System.DateTime.Now;		// Senaste inslogg
				sessiondata.logintime      = System.DateTime.Now;		// Aktuell inslogg

				// Replaces the ISO-8859-1 set before login: CHARSET_DETECT probes the terminal,
				// and any other value is applied directly.
				if (userio.charset == Constants.CHARSET_DETECT) {
					Term.DetectCharset(userio);
				} else {
					userio.SetCharset(userio.charset,false);
				}

				sessiondata.logout       = false;						// Ska vi logga ut?
				sessiondata.replystack   = new System.Collections.Stack();

				// #### Avancerat: Lista vilka möten som vi väntar på i reconnect-läge
				sessiondata.awaitconferencelist.Clear();

				sessiondata.globalDbCache            = DbCache.getInstance();	// Ta den globala databascachen.

				sessiondata.parser = new Parser(sessiondata); // Ny parser. Lägg till första gången!

				// ##### Utseende & state
				sessiondata.user.SetFlag(User.boolFlags.state);		// Markera att du är online

				// ##### Lägg till aktivitylistan
				sessiondata.activitylist                 = new ActivityList();
				// The activity entry is keyed by session key and user id. The filter flags are
				// negated user preferences, so a user who accepts private messages gets false for
				// the first argument.
				sessiondata.activitylist.Add(sessiondata.sessionId,sessiondata.user.ezid);
				sessiondata.activitylist.SetFilter(!sessiondata.user.Flag(User.f_accept_private_messages),
					!sessiondata.user.Flag(User.boolFlags.see_dynamic),
					!sessiondata.user.Flag(User.boolFlags.see_finger));

				if (sessiondata.user.Flag(User.boolFlags.extra_status)) {
					sessiondata.activitylist.Update("loggar_in","");
				} else {
					sessiondata.activitylist.Update("-","");
				}

				// Starta lyckomonstret
				sessiondata.activitylist.StartMessageChecker();

				// #### Rotobjektet
				sessiondata.rootobject = Db.GetRootObject(sessiondata);

				// #### Senaste inlogg
				userio.NewLine();
				// Greets by the first word only when a space appears after the first character:
				// "First Last" becomes "First". A name with no space, or one starting with a
				// space, is printed whole.
				if (sessiondata.user.name.IndexOf(' ') > 0) {
					userio.WriteLine("Välkommen {0}, du var senast inloggad {1}.",
						sessiondata.user.name.Substring(0,sessiondata.user.name.IndexOf(' ')), 
						Util.NiceWriteDate(sessiondata.user.lastlogout,Util.DATE_FMT_LONG_WITHOUT_SECONDS));
				} else {
					userio.WriteLine("Välkommen {0}, du var senast inloggad {1}.",
						sessiondata.user.name,
						Util.NiceWriteDate(sessiondata.user.lastlogout,Util.DATE_FMT_LONG_WITHOUT_SECONDS));
				}

				// Hämta oläst-statistik & listor om allt är normalt...
				Db.GetUnreadCountAll(sessiondata);
				Db.LoadAllObjectInfo(sessiondata);

				// ##### Nuvarande konferens
				string conf = Db.GetNextConference(sessiondata);
				// When GetNextConference returns null, the user lands in the first conference
				// instead.
				if (conf == null) {
					sessiondata.currentconf = Db.GetFirstConferenceId(sessiondata);
				} else { 
					sessiondata.currentconf = conf;
				}

				// Hämta oläst-lista
				sessiondata.unreadlist = Db.GetUnreadList(sessiondata,sessiondata.currentconf);
				sessiondata.userio.NewLine();
			}

			// Första 5 inloggningarna visas här
			if (sessiondata.user.nLogins < 5 && !sessiondata.user.Flag(User.boolFlags.no_help)) {
				sessiondata.userio.WriteLine("Detta meddelande kommer att visas dom fem första gångerna du loggar in");
				sessiondata.userio.WriteLine("och är tänkt att hjälpa dig med att komma igång med systemet.");
				sessiondata.userio.NewLine();
				sessiondata.userio.WriteLine("Några tips:");
				sessiondata.userio.WriteLine("Fråga : Jag kan inte se / skriva svenska tecken (ÅÄÖåäö)?");
				sessiondata.userio.WriteLine("Svar  : Använd kommandot \"terminalinställningar\" för att ändra");
				sessiondata.userio.WriteLine("        teckenuppsättning.");
				sessiondata.userio.NewLine();
				sessiondata.userio.WriteLine("Tips  : Med kommandot \"ändra flaggor\" så kan du förändra utseendet / beteendet");
				sessiondata.userio.WriteLine("        på ett antal funktioner i systemet.");
				sessiondata.userio.NewLine();
			}

			// #### Systemvariabler
			sessiondata.systemValues = Db.GetSystemValues(sessiondata);

			// #### Hantera autosize
			if (width != 80 || height != 24) {
				// Använd det som klienten skickade i ledtiederna...
				if (userio.autosize) {
					userio.width  = width;
					userio.height = height;
				}
			}

			// #### Registrera i sessiondata-cachen
			SessionCache.Add(sessiondata);

			// #### loggaaa, loggaaa
			Util.Log(sessiondata,"Login completed");

			// Kolla om vi ska göra saker först!
			if (reLogin) {
				// Startup commands run once, before the first prompt.
				if (sessiondata.user.startupcommands > 0) {
					sessiondata.userio.NewLine();
					sessiondata.user.ProcessStartupCommands(sessiondata);
					sessiondata.userio.NewLine();
				}
			}

			// NiceWrite picks the zero, singular or plural wording from the draft count.
			if (sessiondata.user.drafts.Length > 0) {
				sessiondata.userio.WriteLine("Du har {0} som du kan fortsätta på.",
					Util.NiceWrite(sessiondata,sessiondata.user.drafts.Length,
					"inga avbrutna texter","avbruten text","avbrutna texter"));
				sessiondata.userio.WriteLine("För att återuppta skrivandet på en text använd kommandot FORTSÄTT.");
				sessiondata.userio.NewLine();
			}

			// Ta bort filter som inte använs längre (istället för var x:e)
			Util.RemoveOldFilters(sessiondata,Constants.FILTER_AUTODELETE_DAYS);

			// Visa var vi är
			Dispatcher.cmdWhere(sessiondata);

			// Hela bibblan börjar här...
			try {
				// Each pass refreshes activity status, resets the break and line counters, shows
				// waiting messages, clears the per-command unread cache, builds the prompt, reads
				// one line and handles it.
				while (!sessiondata.logout) {
					// kolla ytterligare en gång
					if (sessiondata.shutdown) {
						return false;
					}

					// Uppdatera aktivitylistan
					sessiondata.activitylist.Update(sessiondata,"är",sessiondata.currentconf);

					// Nollställ något
					userio.userbreak = false;
					userio.linecount = 0;

					// Skriv kommandoprompt
					userio.NewLine();

					// Visa meddelande
					sessiondata.activitylist.CheckMessages(sessiondata,"");

					// Töm cachen
					sessiondata.unreadlistCache.Clear();

					// Hämta prompttext från databasen
					Prompt prompt = Db.GetPrompt(sessiondata);
					prompt.name = Util.buildPrompt(sessiondata,prompt.name);

					// Hämta kommandorad
					string commandline = userio.GetLine("plshu",ref autocomplete,ref prompt,prompt.name,userio.width-Util.removeNonPrintableCharactersFromString(prompt.name).Length-1,sessiondata);

					// Checked again because GetLine can block for a long time.
					if (sessiondata.shutdown) {
						return false;
					}

					// Återställ ev fördröjd färg
					Term.setColor(sessiondata,sessiondata.user.colors.get(User.uinteger.preamble_color));
					userio.NewLine();

					// Hämta default-kommando & sätt rätt parameterdelning (som gås när lr används)
					ParseCommand defaultcommand = null;
					// On an empty or blank line the prompt's own command is used; otherwise
					// defaultcommand stays null until the parser fills it in.
					if (commandline == null || commandline.Trim().Length == 0) {
						defaultcommand = prompt.command;
					}

					// Dolda test- och felsökningskommandon är bara för Sysop
					bool sysop = sessiondata.user.ezid == "sys:sysop";
					// Times 100 builds of a Tree. Conferences whose parent is the root object are
					// placed first, then each pass adds any conference whose parent is already
					// placed. userbreak only exits the inner foreach.
					if (sysop && commandline == "tree") {
						ConferenceInfo[ ] clist = Db.GetConferenceList(sessiondata);
						DateTime time = System.DateTime.Now;

						for (int i = 0; i < 100; i++) {
							Tree t = new Tree();

							ArrayList placed = new ArrayList();
							foreach (ConferenceInfo con in clist) {
								if (con.parent == sessiondata.rootobject.ezid) {
									t.Add(null,con.name,con.ezid);
									placed.Add(con.ezid);
								}
							}

							while (placed.Count < clist.Length) {
								foreach (ConferenceInfo con in clist) {
									if (!placed.Contains(con.ezid)) {
										if (placed.Contains(con.parent)) {
											t.Add(Db.NameFromId(sessiondata,con.parent),con.name,con.ezid);
											placed.Add(con.ezid);
										}
										if (userio.userbreak) {
											break;
										}
									}
								}
							}
						}

						userio.WriteLine((System.DateTime.Now - time).ToString());
					} else if (sysop && commandline == "tree2") {
						ConferenceInfo[ ] clist = Db.GetConferenceList(sessiondata);
						Tree t = null;
						DateTime time = System.DateTime.Now;

						for (int i = 0; i < 100; i++) {
							string[ ] niva = new string[clist.Length];
							string[ ] nivb = new string[clist.Length];
							Object[ ] ezid = new Object[clist.Length];

							for (int a = 0; a < clist.Length; a++) {
								niva[a] = clist[a].name;
								nivb[a] = Db.NameFromId(sessiondata,clist[a].parent);
								nivb[a] = Db.NameFromId(sessiondata,clist[a].parent);
								nivb[a] = Db.NameFromId(sessiondata,clist[a].parent);
								nivb[a] = Db.NameFromId(sessiondata,clist[a].parent);
								ezid[a] = clist[a].ezid;
							}

							t = new Tree();
							t.Add(nivb,niva,ezid);
						}
						userio.WriteLine((System.DateTime.Now - time).ToString());
						userio.NewLine();

						string id = (string)t.GetFirst();
						while (id != null) {
							string name = Db.NameFromId(sessiondata,id);
							userio.WriteLine(name + "   " + t.Childcount(name));
							if (userio.userbreak) {
								break;
							}
							Object o = t.GetNext();
							if (o == null) {
								id = null;
							} else {
								id = (string)o;
							}
						}
					} else if (sysop && commandline == "header") {
						// Dumps the header of sessiondata.lastdoc, the last text read.
						Document doc = Db.GetHeader(sessiondata,sessiondata.lastdoc);

						userio.WriteLine("Header data:");
						userio.WriteLine("DocumentId: {0}",doc.header.docnum);
						userio.WriteLine("DiscussionId: {0}",doc.header.discussionId);
						userio.WriteLine("Date: {0}",doc.header.created);
						userio.WriteLine("Creator: {0}",Db.NameFromId(sessiondata,doc.header.author));
						userio.WriteLine("ReplyTo: {0}",doc.header.replyTo);
						userio.WriteLine("ReplyToCreator: {0}",Db.NameFromId(sessiondata,doc.header.replyCreator));
						userio.WriteLine("Subject: {0}",doc.header.subject);
					} else if (sysop && commandline == "moff") {
						userio.WriteLine("Total confs: {0}",sessiondata.globalDbCache.conferences.Count);
						userio.WriteLine("Expired confs: {0}",sessiondata.globalDbCache.getNumberOfConferencesExpired(sessiondata));
					} else if (sysop && commandline == "cache") {
						// Lists every cached conference with its expiry date and stops on
						// userbreak.
						sessiondata.userio.WriteLine("Följande möten är cachade:");
						foreach (Conference con in sessiondata.globalDbCache.conferences.Values) {
							if (sessiondata.userio.userbreak) {
								break;
							}

							sessiondata.userio.WriteLine("{0} {1}",con.name.PadRight(50),Util.NiceWriteDate(con.expireDate,Util.DATE_FMT_SMART));
						}
					} else if (sysop && commandline == "debug") {
						userio.NewLine();
						userio.WriteLine("sist lästa text: {0}",sessiondata.lastdoc);
						userio.WriteLine("senast lästa text: {0}",sessiondata.senastdoc);
						userio.WriteLine("args = '{0}'",sessiondata.parameters);
						userio.NewLine();

						userio.WriteLine("Instanser av objekt:");
						userio.WriteLine("SessionData: {0}",SessionData.instances);
						userio.WriteLine("Cache: {0}",Cache.instances);
						userio.WriteLine("Header: {0}",Header.instances);
						userio.WriteLine("Document: {0}",Document.instances);
						userio.WriteLine("ActivityList: {0}",ActivityList.instances);
						userio.WriteLine("HistoryStack: {0}",HistoryStack.instances);
						userio.WriteLine("Client: {0}",Client.instances);
						userio.WriteLine("SessionCache: {0}",SessionCache.Count());
						userio.WriteLine("DocumentCache: {0}",DocumentCache.instances);
						userio.WriteLine("ReadThread: {0}",ReadThread.instances);
						userio.WriteLine("TelnetClient: {0}",TelnetClient.instances);
						userio.WriteLine("TelnetUserIO: {0}",TelnetUserIO.instances);
						userio.WriteLine("WaitForConnection: {0}",WaitForConnection.instances);
					} else if (commandline == "radera alla alias") {
						// Available to every user; it replaces the alias list with an empty array.
						sessiondata.user.aliases = new Alias[0];
					} else if (sysop && commandline == "utf8") {
						// Reads two raw characters and prints their codes and the characters
						// themselves.
						char c1 = userio.GetChar();
						char c2 = userio.GetChar();
						userio.WriteLine("UTF8 sequence: {0:d}, {1:d} -> {2}{3}",(int)c1,(int)c2,c1,c2);
					} else if (sysop && commandline == "unread") {
						// Refetches the unread list for the current conference, then prints its
						// length and each entry.
						sessiondata.unreadlist = Db.GetUnreadList(sessiondata,sessiondata.currentconf);
						if (sessiondata.unreadlist == null) {
							userio.WriteLine("unreadlist == null");
							continue;
						}

						sessiondata.userio.WriteLine("Antal olästa: "+sessiondata.unreadlist.Length);
						foreach (int unread in sessiondata.unreadlist) {
							if (userio.userbreak) {
								break;
							}

							userio.WriteLine(unread);
						}
					} else if (sysop && commandline != null && commandline.StartsWith("debugstat")) {
						userio.NewLine();
						commandline = commandline.Replace("debugstat","").Trim();
						string[ ] parm = commandline.Split(new char[1]{','});

						if (parm.Length != 4) {
							userio.WriteLine("Fel antal parametrar");
							continue;
						}

						Soap.FeedbackData[ ] f;
						try {
							f = Db.GetFeedbackList(sessiondata,Convert.ToInt32(parm[0]),Convert.ToDateTime(parm[1]),Convert.ToDateTime(parm[2]),Convert.ToInt32(parm[3]));
						} catch (Exception e) {
							userio.WriteLine("Nu blev det fel: "+e.Message);
							continue;
						}

						if (f == null) {
							userio.WriteLine("Fick tillbaka null");
							continue;
						}


						// Hämta feedbackdata och skriv ut den...
						for (int i=0; i<f.Length; i++) {
							string str = Db.NameFromId(sessiondata,f[i].ezid).PadRight(25,' ');
							str += f[i].id.ToString().PadLeft(7,' ');
							str += f[i].count.ToString().PadLeft(4,' ');
							str += f[i].positive.ToString().PadLeft(4,' ');
							str += f[i].negative.ToString().PadLeft(4,' ');
							str += f[i].distinct.ToString().PadLeft(4,' ');
							userio.WriteLine(str);
						}
					} else if (sysop && commandline == "statt") {
						userio.WriteLine("login = " + sessiondata.user.nLogins);
						userio.WriteLine("read  = " + sessiondata.user.nRead);
						userio.WriteLine("writt = " + sessiondata.user.nWritten);
						userio.WriteLine("sayli = " + sessiondata.user.nSayLines);
						userio.WriteLine("yelll = " + sessiondata.user.nYellLines);
						userio.WriteLine("quest = " + sessiondata.user.nQuestionaires);
					} else if (sysop && commandline == "active") {
						// Prints only the counts of online and active users.
						ActivityEntry[] online = Db.GetOnlineUsers(sessiondata,false);
						ActivityEntry[] actv = Db.GetActiveUsers(sessiondata,false);

						sessiondata.userio.WriteLine("Online: "+online.Length);
						sessiondata.userio.WriteLine("Active: "+actv.Length);
					} else if (sysop && commandline == "bench") {
						DateTime time = DateTime.Now;
						for (int i=0;i<100;i++) {
							sessiondata.parameters = ""+(800+i);
							Dispatcher.cmdRead(sessiondata);
						}
						userio.WriteLine("Tid för att läsa 100 texter: "+(DateTime.Now-time));
					} else if (sysop && commandline == "bench1") {
						// Profilering av eko.
						while (true) {
							// Has no exit condition of its own; each round reads 300000 texts
							// starting at 800.
							DateTime time = DateTime.Now;

							for (int i=0;i<3*100000;i++) {
								sessiondata.parameters = ""+(800+i);
								Dispatcher.cmdRead(sessiondata);
							}

							userio.WriteLine("Tid för att läsa 100 texter: "+(DateTime.Now-time));
						}
					} else if (sysop && commandline == "bench2") {

						Db.Benchmark4(sessiondata,100,15);

					} else if (sysop && commandline == "olästa") {
						// Prints unread counts per conference, then the current conference's
						// unread list, or a note when that list is null.
						userio.WriteLine("Olästa per möte:");

						foreach (UnreadListRec rec in sessiondata.unreadcountlist) {
							if (userio.userbreak) {
								break;
							}

							userio.WriteLine(Db.NameFromId(sessiondata,rec.ezid)+": "+rec.unreadcount);
						}

						if (sessiondata.unreadlist != null) {
							userio.WriteLine("Olästa i detta möte:");
							for (int i=0;i<sessiondata.unreadlist.Length;i++) {
								if (userio.userbreak) {
									break;
								}

								userio.WriteLine(sessiondata.unreadlist[i]);
							}
						} else {
							userio.WriteLine("Inga olästa i detta möte");
						}
					} else if (sysop && commandline == "foobar") {
						// Echoes the hex code of each key received until carriage return.
						userio.WriteLine("Entering secret mode");
						int c;

						while ( ((char)(c = userio.GetChar())) != '\r') {
							userio.Write("0x{0:X} ",c);
						}
						userio.WriteLine("Leaving secret mode");
					} else if (sysop && commandline == "userstats") {
						// Loads the full record of every user and skips anyone whose last login is
						// older than three months. For the rest it counts each set flag, tallies
						// both sort orders and names users with apu_fixed set.
						ParseItem[ ] users = Db.GetUserNames(sessiondata);
						int    MAX = users.Length;
						int    aktiva = 0;
						int    flags = User.MAX_FLAGS;
						int[ ] stats = new int[flags];
						int[ ] clstats = new int[1000];		// ConferenceListSortOrder
						int[ ] alstats = new int[1000];		// ActivityListSortOrder
						DateTime cutoffdate = DateTime.Now.AddMonths(-3);

						for (int i=0; i<MAX; i++) {
							// The leading carriage return rewrites the progress text on the same
							// line.
							userio.Write("\rLäser användare "+i);
							User u = Db.GetUser(sessiondata,users[i].ezid,true);
							
							if (u.lastlogin < cutoffdate) {
								continue;
							}

							aktiva++;

							for (int a=0; a<flags; a++) {
								if (u.Flag((User.boolFlags)a)) {
									stats[a]++;
								}
							}

							// Sort orders outside 0 to 999 are left out of the tallies, so the
							// arrays cannot be indexed out of range.
							if (u.conferenceSortOrder >= 0 && u.conferenceSortOrder <= 999) {
								clstats[u.conferenceSortOrder]++;
							}

							if (u.activitySortOrder >= 0 && u.activitySortOrder <= 999) {
								alstats[u.activitySortOrder]++;
							}

							if (u.Flag(User.boolFlags.apu_fixed)) {
								userio.WriteLine(" {0} har APU påslaget",u.name);
							}
						}

						userio.NewLine(2);

						for (int i=0; i<flags; i++) {
							// Only flags with a non-empty name are printed, so unnamed flag slots
							// are hidden.
							if (sessiondata.user.flagnames[i].name != null && sessiondata.user.flagnames[i].name != "") {
								userio.WriteLine(stats[i]+" "+sessiondata.user.flagnames[i].name);
							}
						}

						userio.NewLine();
						for (int i=0; i<1000; i++) {
							if (alstats[i] > 0) {
								userio.WriteLine("Vilkalistesortering "+i+": "+alstats[i]+" personer");
							}
						}

						userio.NewLine();
						for (int i=0; i<1000; i++) {
							if (clstats[i] > 0) {
								userio.WriteLine("Möteslistesortering "+i+": "+clstats[i]+" personer");
							}
						}

						userio.WriteLine("Aktiva användare: "+aktiva);
					} else if (sysop && commandline == "garbagecollect") {
						GC.Collect();
					} else if (sysop && commandline == "readrandom") {
						int oldheight = sessiondata.userio.height;
						sessiondata.userio.height = 10000000; // MAX HÖJD

						int sum = 0;
						for (int i=0; i<sessiondata.user.ezid.Length; i++) {
							sum += sessiondata.user.ezid[i];
						}
						Random r = new Random();
						for (int i=0; i<(sum % 100); i++) {
							r.Next();
						}

						for (int i=0; i<100000000; i++) {
							// Reads a random text numbered 1 to 100000, then sleeps 0 to 99 ms.
							int n = (int)(r.NextDouble() * 100000 + 1);
							sessiondata.parameters = n.ToString();
							Dispatcher.cmdRead(sessiondata);
							System.Threading.Thread.Sleep((int)(r.NextDouble() * 100));

							// One roll from 0 to 99 drives the extra actions. The 7 branch
							// replaces n with a value from 0 to 999, and the later tests then use
							// that new value.
							n = (int)(r.NextDouble() * 100);
							if (n == 7) {
								n = (int)(r.NextDouble() * 1000);
								sessiondata.parameters = n.ToString();
								Dispatcher.cmdOnly(sessiondata);
							}
							if (n == 8 || n == 9) {
								sessiondata.parameters = "0";
								Dispatcher.cmdOnly(sessiondata);
							}
							if (n == 20) {
								// 0,1% chans att testa skrikfunktionen i klienterna
								int done = (int)(100L*i/100000000);
								sessiondata.parameters = "lasttestar skrikfunktionen (" + done.ToString() + "% klar)";
								Dispatcher.cmdI(sessiondata);
							}

							// 0,5% chans att göra en inläggning i "Lasttestarnas dumpar"
							if (n >= 21 && n <= 25) {
								// Posts a one-line text to the conference found by name, marked as
								// a plain recipient.
								Document doc = new Document(sessiondata);
								doc.lines[0]           = "Den här texten skapades av lasttestningen.";
								doc.header.nLines      = 1;
								doc.header.subject     = "Automatisk dumptext";

								Receiver rcv           = new Receiver();
								rcv.id                 = Db.IdFromName(sessiondata,"Lasttestarnas dumpar");
								rcv.tagType            = (int)Receiver.Type.Recipient;
								rcv.received           = false;
								rcv.smtp               = false;
								doc.header.receivers.Add(rcv);

								doc.Save();
							}

							// A roll of 0 to 4 moves to one of ten named conferences chosen by a
							// second roll from 0 to 9.
							if (n < 5) {
								// 5% chans att byta möte
								n = (int)(r.NextDouble() * 10);
								string changeto;
								switch (n) {
								case 0:
									changeto = "ralsatec";
									break;
								case 1:
									changeto = "junk";
									break;
								case 2:
									changeto = "schy pu";
									break;
								case 3:
									changeto = "datamöt";
									break;
								case 4:
									changeto = "lasttestarnas dumpar";
									break;
								case 5:
									changeto = "pumpdump 3";
									break;
								case 6:
									changeto = "testmöte";
									break;
								case 7:
									changeto = "felrapporter";
									break;
								case 8:
									changeto = "förslag till förbätt";
									break;
								case 9:
									changeto = "vänthallen";
									break;
								default:
									changeto = "öppet";
									break;
								}
								sessiondata.parameters = changeto;
								Dispatcher.cmdGo(sessiondata);
							}

							sessiondata.activitylist.Update("lasttestar",sessiondata.currentconf);

							// Visa ev meddelande @pb...
							sessiondata.activitylist.CheckMessages(sessiondata,"");

							// Töm cachen
							sessiondata.unreadlistCache.Clear();

							// Hämta prompttext från databasen
							Db.GetPrompt(sessiondata);

							if (userio.userbreak) {
								break;
							}
						}

						// Restores the real height once userbreak ends the run.
						sessiondata.userio.height = oldheight;
					} else if (sysop && commandline != null && commandline.Length > 6 && commandline.StartsWith("sleep")) {
						int n = Util.StringToInt(commandline.Remove(0,6));
						if (n > 0) {
							System.Threading.Thread.Sleep(n);
						}
					// Kommandots koda äntligen. Heh. Bäst och viktigast!
					} else {
						// A non-empty line is parsed into the command to run; otherwise the
						// prompt's default from above is dispatched.
						try {
							if (commandline != null && commandline != "") {
								defaultcommand = sessiondata.parser.ParseCommand(commandline);
							}
							Dispatcher.Dispatch(sessiondata,defaultcommand);

						} catch (ParseCommandNotFoundException) {
							// Hanteras i parser...
						} catch (ParseCommandNotUniqueException) {
							// Hanteras i parser...
						} catch (System.Net.Sockets.SocketException e) {
							// Socket errors from a command go only to the server console, and the
							// session continues.
							Console.WriteLine("{0} Client.Session() Exception: {1}",Util.LogDate(),e.Message);
						} catch (EKAbortException) {
							// Kom hit för att vi gjort ett abort
						} catch (Exception e) {
							// Any other command failure is shown to the user with the version and
							// server name, and the loop carries on.
							userio.NewLine();
							userio.WriteLine("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%");
							userio.WriteLine("Ett oväntat fel uppstod i det senaste kommandot.");
							userio.WriteLine("Rapportera nedanstående felinformation tillsammans med vilken server");
							userio.WriteLine("du var uppkopplad mot samt en beskrivning av vad du gjorde i mötet");
							userio.WriteLine("Felrapporter.");
							userio.WriteLine("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%");
							userio.NewLine();
							userio.WriteLine(Constants.Version);
							userio.WriteLine("Server {0}",Config.SystemName);
							userio.NewLine();
							userio.WriteLine(e.ToString());
						}

						//
						// ##### Gör kollen för reconnect här...
						//
						if (sessiondata.nosession) {
							userio.NewLine();

							userio.WriteLine("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%");
							userio.WriteLine("Din sessionsnyckel har blivit ogiltig.");
							userio.WriteLine("Du får nu möjlighet att återansluta din session.");
							userio.WriteLine(Constants.Version);
							userio.WriteLine("Server {0}",Config.SystemName);
							userio.WriteLine("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%");
							userio.NewLine();

							sessiondata.nosession = false;

							// Unlike the login prompts, this prompt passes no timeout.
							password = userio.GetLine("pl*","Ange ditt lösenord för att ansluta igen: ",40);

							// #### Skapa ny session med databasservern
							string result = Db.CreateConnection(realname,password);

							switch (result) {
								case "NOSERVER":
									userio.WriteLine("Fick inte kontakt med servern.");
									break;
								case "BADPASSWORD":
									userio.WriteLine("Ogiltigt lösenord.");
									break;
								case "GENERALFAILURE":
									userio.WriteLine("Okänt fel vid inloggningen (inte bra).");
									break;
								default:
									// The new key replaces the old one everywhere it matters: the
									// activity entry is re-added under it, caches are cleared and
									// unread counts fetched again.
									sessiondata.sessionId = result;
									userio.WriteLine("Det verkar ha gått bra att återansluta dig, återställer lite grejer...");
									sessiondata.activitylist.Remove();
									sessiondata.activitylist.Add(result,sessiondata.user.ezid);
									Dispatcher.cmdClearCache(sessiondata);
									userio.Write("Hämtar dina olästa...");
									Db.GetUnreadCountAll(sessiondata);
									userio.WriteLine("Klart.");
									break;
							}
						}
					}
				}
			} catch (System.Threading.ThreadInterruptedException) {
				// Hit kommer vi för att Telnetsession.Stop() har använts
				// Vad gör vi med det? Inget verkar det som.
			} catch (System.Net.Sockets.SocketException) {
				// Jag vet inte vad denna fångar upp, men det verkar inte funka...
				Console.WriteLine("Ignorerar socket exception i Client.Session()");
			} catch (Exception e) {
				// nånting går fel...
				try {
					// If telling the user fails too, the error falls back to the server console.
					sessiondata.userio.WriteLine("Avbrott: "+e);
					Util.Log(sessiondata,""+e);
				} catch (Exception o) {
					Console.WriteLine("Avbrott: "+o);
				}
			} finally {
				// #### Hantera avstängning
				try {
					// With shutdown set, or a session key of "INVALID", nothing is saved and only
					// the state is logged. Otherwise the steps run in order: status, message
					// checker, timer, unread queue, user record, activity entry, connection,
					// session cache.
					if (sessiondata.shutdown || sessiondata.sessionId == "INVALID") {
						Util.Log("Finally: sid = "+sessiondata.sessionId);
						Util.Log("Finally: shutdown = "+sessiondata.shutdown);
					} else {
						Console.WriteLine("{0} Börjar Spara användare: {1}",Util.LogDate(),sessiondata.user.name);

						try {
							// Each write to the user sits in its own empty catch, so a dropped
							// connection cannot stop the save steps between them.
							userio.Write("Du loggas nu ut");
						} catch {}

						// Gör lite träddjobb först
						sessiondata.activitylist.Update("loggar_ut","");

						// Stoppa lyckomonstret
						sessiondata.activitylist.StopMessageChecker();

						// Stäng av timern som kolla på timetch
						if (sessiondata.timer != null && sessiondata.timer.IsRunning()) {
							sessiondata.timer.Stop();
						}
						
						// #### Spara läst köerna
						Db.ProcessUnreadQueue(sessiondata,sessiondata.unreadqueue);
						try {
							userio.Write(".");
						} catch {}

						// #### Spara statistik
						sessiondata.user.lastlogout = System.DateTime.Now;
						Db.SaveUser(sessiondata);
						try {
							userio.Write(".");
						} catch {}
						
						// #### Ta bort aktivitylist-info
						sessiondata.activitylist.Remove();
						try {
							userio.Write(".");
						} catch {}

						// Stoppa tråden som tar EID från databaskoppling...
						Db.CloseConnection(sessiondata.sessionId);
						
						// #### Registrera i sessiondata-cachen
						SessionCache.Remove(sessiondata);
						try {
							userio.WriteLine("klart");
							userio.NewLine();
							userio.WriteLine("Välkommen åter!");

							// Förbered för kvitto
							if (sessiondata.user.Flag(User.boolFlags.cluster_logout) && !sessiondata.restart) {
								userio.Write("+++");
								System.Threading.Thread.Sleep(1500);
								userio.NewLine(2);
								userio.WriteLine("NO CARRIER");
							}
						} catch {}

						// #### loggaaa, loggaaa
						Util.Log(sessiondata,"Logout completed");
						Console.WriteLine("{0} Avslutat Spara användare: {1}",Util.LogDate(),sessiondata.user.name);
					}
				} catch (System.Threading.ThreadInterruptedException) {
					// Ignorera Abort, vi har nästan klarat...
					Console.WriteLine("{0} Ignorerar interrupt av tråd pga av att vi måste spara användaren först.",Util.LogDate());
				} catch (System.Threading.ThreadAbortException) {
					// Ignorera Abort, vi har nästan klarat...
					Console.WriteLine("{0} Ignorerar abort av tråd pga av att vi måste spara användaren först.",Util.LogDate());
				} catch (Exception o) {
					// Any other failure while saving is only logged to the console with its
					// message.
					Console.WriteLine("{0} Avbrott vid sparning av användaren vid utloggning: {1}",Util.LogDate(),o.Message);
				}
			}

			// The restart flag is set elsewhere; returning true lets the caller start a fresh
			// session.
			if (sessiondata.restart) {
				// Starta om, för sakens skull och vinna en tid
				return true;
			}

			return false;
		}
	}
}
