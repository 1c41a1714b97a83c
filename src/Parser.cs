/*
 * Turns a typed line into one registered command plus a parameter string, and turns typed names
 * into ids. InitParser fills the command list from built-in entries and '&' user aliases, and
 * splits each command's text into words ahead of time. ParseCommand rewrites the line through user
 * aliases and shorthand forms and prefers an exact whole-line match. Otherwise it keeps the prefix
 * matches that match the most words, asks the user when several remain, and stores the rest of the
 * line in sessiondata.parameters. ParseName does a similar lookup over user, conference and header
 * names. commands, commandwords and matches are aligned by position, so every change to the list
 * must rebuild both arrays.
 */
using System;
using System.Collections;

namespace RalsaTec
{
	public class Parser
	{
		/// <summary>
		/// Built apart from the command list, so they never take part in matching, but a dispatcher
		/// can hand one of these commands out directly.
		/// </summary>
		public ParseCommand TIME;
		public ParseCommand NEXT_REPLY;
		public ParseCommand NEXT_DOCUMENT;
		public ParseCommand NEXT_CONFERENCE;

		/// <summary>
		/// Session state this parser reads and writes: the user's aliases and flags, the document
		/// pointers used by smart aliases, userio for prompts, and the parameters and
		/// unparsedcommand outputs.
		/// </summary>
		private SessionData sessiondata;
		private IUserIO userio;

		//  kommandon och kommandostrukturer
		private const int MAXCMD = 20;

		/// <summary>
		/// Holds ParseCommand objects in registration order. When several commands tie in a prefix
		/// match, they are listed to the user in this order, and '&amp;' aliases bind to the first
		/// command in this order whose text prefixes them.
		/// </summary>
		public ArrayList commands;

		/// <summary>
		/// commandwords[i] holds the words of commands[i].command, split on single spaces, so
		/// prefix matching does not re-split every command on each call.
		/// </summary>
		public string[][] commandwords;
		/// <summary>
		/// The last line that went to matching, lowercased and split on spaces, after alias and
		/// shorthand rewriting.
		/// </summary>
		public string[] input;
		
		/// <summary>
		/// Scratch buffer for ParseCommand, one slot per command, which is enough because each
		/// command adds at most one match per pass.
		/// </summary>
		private Match[] matches;

		/// <summary>
		/// Bit flags that choose which name lists ParseName searches and how partial matches are
		/// filtered; they can be OR-ed, so MATCH_BOTH (1 | 4 = 5) searches users and conferences.
		/// </summary>
		public const int MATCH_USERNAME =				1;
		public const int MATCH_ACTIVEUSERNAME =			2;
		public const int MATCH_CONFERENCENAME =			4;
		public const int MATCH_SMTPNAME =				8;
		public const int MATCH_BOTH =					MATCH_USERNAME | MATCH_CONFERENCENAME;
		/// <summary>
		/// Membership filters applied in CheckName; if both MATCH_MEMBERS and MATCH_NONMEMBERS are
		/// set, only the member filter takes effect.
		/// </summary>
		public const int MATCH_MEMBERS	=				32;
		public const int MATCH_NONMEMBERS =				64;
		public const int MATCH_HEADER =					128;
		/// <summary>
		/// ParseName returns these exact string values for no match and for an unresolved
		/// ambiguity, so callers can compare its result against these constants.
		/// </summary>
		public const string PN_ALTERNATIVE_NOMATCH = "nomatch";
		public const string PN_ALTERNATIVE_AMBIGOUS = "ambigous";
		/// <summary>
		/// Cap on partial name matches; ParseName allocates MAX_MATCHES + 1 slots, and CheckName
		/// stops adding once they are full.
		/// </summary>
		public const int MAX_MATCHES =					20;



		public Parser(SessionData sessiondata)
		{
			InitParser(sessiondata);
		}

		/// <summary>
		/// Fills a template with words from arg. %1..%8 become the first eight space-separated
		/// words, %* becomes the whole of arg, and the session tokens become the current document
		/// numbers or the current conference name. For example, template "säg %1 hej" with arg
		/// "kalle" gives "säg kalle hej". A numbered placeholder with no word to match stays in the
		/// result as literal text.
		/// </summary>
		private string SmartAlias(string alias, string arg)
		{
			string[] args;
			int i;
			string placeholder;
			
			args = arg.Split(' ');

			// i runs 0..7, so only %1 through %8 are handled; '1' + i builds the digit character.
			for(i = 0; i < 8; i++)
			{
				placeholder = "%";

				placeholder += (char) ('1' + i);

				if(alias.IndexOf(placeholder) >= 0 && args != null && i < args.Length && args[i] != null)
				{
					alias = alias.Replace(placeholder, args[i]);
				}
			}

			// Numbered placeholders are replaced before %*, so %* always receives the untouched
			// full argument string.
			if(alias.IndexOf("%*") >= 0)
			{
				alias = alias.Replace("%*", arg);
			}

			if(alias.IndexOf("%aktuell") >= 0)
			{
				alias = alias.Replace("%aktuell", sessiondata.lastdoc.ToString());
			}

			if(alias.IndexOf("%senaste") >= 0)
			{
				alias = alias.Replace("%senaste", sessiondata.senastdoc.ToString());
			}
			
			if(alias.IndexOf("%föregående") >= 0)
			{
				alias = alias.Replace("%föregående", sessiondata.previousdoc.ToString());
			}
			
			if(alias.IndexOf("%märket") >= 0)
			{
				alias = alias.Replace("%märket", sessiondata.markeddoc.ToString());
			}

			if(alias.IndexOf("%möte") >= 0)
			{
				alias = alias.Replace("%möte", Db.NameFromId(sessiondata, sessiondata.currentconf));
			}
			
			return alias;
		}
		
		/// <summary>
		/// Applies each alias in list order, and each alias sees the output of the ones before it.
		/// A '^name' alias replaces a leading prefix, so "^xx" → "lista nyheter" turns "xx foo"
		/// into "lista nyheter foo". A '%name' alias treats the rest of the line as arguments for
		/// SmartAlias. Any other name is replaced wherever it occurs in the line.
		/// </summary>
		private string ReplaceAliases(string str)
		{
			string prefix, smartPrefix;
			
			foreach(Alias alias in sessiondata.user.aliases)
			{
				// '&' aliases are skipped here because InitParser registers them as commands of
				// their own.
				if(alias.name != null && alias.name.Length != 0 && !alias.name.StartsWith("&"))
				{
					if(alias.name.StartsWith("^"))
					{
						prefix = alias.name.Remove(0, 1);
						
						if(str.StartsWith(prefix))
						{
							str = alias.content + str.Remove(0, prefix.Length);
						}
					}
					else if(alias.name[0] == '%')
					{
						smartPrefix = alias.name.Remove(0, 1);
						
						if(str.StartsWith(smartPrefix))
						{
							// TrimStart with an empty array trims whitespace, so the space between
							// the alias word and its arguments does not become an empty first
							// argument.
							str = SmartAlias(alias.content, str.Remove(0, smartPrefix.Length).TrimStart(new char[]{}));
						}
					}
					else
					{
						if(str.IndexOf(alias.name) >= 0)
						{
							str = str.Replace(alias.name, alias.content);
						}
					}
				}
			}

			return str;
		}
		
		/// <summary>
		/// Must run before any parse call: it builds the command list, appends alias commands, and
		/// only then sizes matches and commandwords to the final count.
		/// </summary>
		private void InitParser(SessionData sessiondata)
		{
			//  initiera
			this.sessiondata = sessiondata;
			userio = sessiondata.userio;

			commands = new ArrayList();

			//  lägg till alla kommandon i kommandostrukturen
			commands.Add(new ParseCommand("(Se) tiden", "tiden", null,  new parseFuncDelegate(Dispatcher.cmdTime)));
			commands.Add(new ParseCommand("Vilka (är inloggade)", "vilka", null,  new parseFuncDelegate(Dispatcher.cmdWho)));
			commands.Add(new ParseCommand("Sluta (logga ut)", "sluta", null,  new parseFuncDelegate(Dispatcher.cmdLogout)));
			commands.Add(new ParseCommand("(Visa) status (för)", "status", null,  new parseFuncDelegate(Dispatcher.cmdStatus)));
			commands.Add(new ParseCommand("Säg (till användare)", "säg", null,  new parseFuncDelegate(Dispatcher.cmdSay)));
			commands.Add(new ParseCommand("Logga ut", "logga ut", null,  new parseFuncDelegate(Dispatcher.cmdLogout)));
			commands.Add(new ParseCommand("Läs (text)", "läs", null,  new parseFuncDelegate(Dispatcher.cmdRead)));
			commands.Add(new ParseCommand("Lista (alla) nyheter", "lista nyheter", null,  new parseFuncDelegate(Dispatcher.cmdListNews)));
			commands.Add(new ParseCommand("Lista (alla) möten", "lista möten", null,  new parseFuncDelegate(Dispatcher.cmdListConferences)));
			commands.Add(new ParseCommand("Lista (alla) kommandon", "lista kommandon", null,  new parseFuncDelegate(Dispatcher.cmdListCommands)));
			commands.Add(new ParseCommand("Var (befinner jag mig?)", "var", null,  new parseFuncDelegate(Dispatcher.cmdWhere)));
			commands.Add(new ParseCommand("Gå (till möte)", "gå", null,  new parseFuncDelegate(Dispatcher.cmdGo)));
			commands.Add(new ParseCommand("Endast", "endast", null,  new parseFuncDelegate(Dispatcher.cmdOnly)));
			commands.Add(new ParseCommand("Lista ärenden", "lista ärenden", null,  new parseFuncDelegate(Dispatcher.cmdListSubjects)));
			commands.Add(new ParseCommand("(Läs) nästa kommentar", "nästa kommentar", null,  new parseFuncDelegate(Dispatcher.cmdNextReply)));
			commands.Add(new ParseCommand("(Läs) nästa text", "nästa text", null,  new parseFuncDelegate(Dispatcher.cmdNextDocument)));
			commands.Add(new ParseCommand("(Gå till) nästa möte", "nästa möte", null,  new parseFuncDelegate(Dispatcher.cmdNextConference)));
			commands.Add(new ParseCommand("(Visa) version", "version", null, new parseFuncDelegate(Dispatcher.cmdVersion)));
			commands.Add(new ParseCommand("Radera text", "radera text", null,  new parseFuncDelegate(Dispatcher.cmdDeleteDocument)));
			commands.Add(new ParseCommand("Alias", "alias", null,  new parseFuncDelegate(Dispatcher.cmdAlias)));
			commands.Add(new ParseCommand("Skapa möte", "skapa möte", null,  new parseFuncDelegate(Dispatcher.cmdCreateConference)));
			commands.Add(new ParseCommand("Radera möte", "radera möte", null,	 new parseFuncDelegate(Dispatcher.cmdDeleteConference)));
			commands.Add(new ParseCommand("Ändra möte", "ändra möte", null,	 new parseFuncDelegate(Dispatcher.cmdUpdateConference)));
			commands.Add(new ParseCommand("Flytta möte", "flytta möte", null,	 new parseFuncDelegate(Dispatcher.cmdMoveConference)));
			commands.Add(new ParseCommand("(Ändra) terminalinställningar", "terminalinställningar", null, new parseFuncDelegate(Dispatcher.cmdUpdateTerminalSettings)));
			commands.Add(new ParseCommand("Ändra personuppgifter", "ändra personuppgifter", null,  new parseFuncDelegate(Dispatcher.cmdUpdateUserSettings)));
			commands.Add(new ParseCommand("(Skriv) inlägg", "inlägg", null,  new parseFuncDelegate(Dispatcher.cmdWrite)));
			commands.Add(new ParseCommand("kommentera (inlägg)", "kommentera", null,  new parseFuncDelegate(Dispatcher.cmdReply)));
			commands.Add(new ParseCommand("Flytta text", "flytta text", null,  new parseFuncDelegate(Dispatcher.cmdMoveDocument)));
			commands.Add(new ParseCommand("Flytta träd", "flytta träd", null,  new parseFuncDelegate(Dispatcher.cmdMoveTree)));
			commands.Add(new ParseCommand("Återse kommenterade", "återse kommenterade", null,  new parseFuncDelegate(Dispatcher.cmdReadOriginal)));
			commands.Add(new ParseCommand("Återse första", "återse första", null,  new parseFuncDelegate(Dispatcher.cmdReviewFirstDocumentInTree)));
			commands.Add(new ParseCommand("(Visa) hjälp", "hjälp", null,  new parseFuncDelegate(Dispatcher.cmdHelp)));
			commands.Add(new ParseCommand("(Bli) medlem (i möte)", "medlem", null,  new parseFuncDelegate(Dispatcher.cmdJoin)));
			commands.Add(new ParseCommand("Utträd (ur möte)", "utträd", null,  new parseFuncDelegate(Dispatcher.cmdLeave)));
			commands.Add(new ParseCommand("Prioritera (möte)", "prioritera", null,  new parseFuncDelegate(Dispatcher.cmdPrioritise)));
			commands.Add(new ParseCommand("Avprioritera (möte)", "avprioritera", null,  new parseFuncDelegate(Dispatcher.cmdDeprioritise)));
			commands.Add(new ParseCommand("Markera (text)", "markera", null,  new parseFuncDelegate(Dispatcher.cmdMarkDocument)));
			commands.Add(new ParseCommand("Avmarkera (text)", "avmarkera", null,  new parseFuncDelegate(Dispatcher.cmdUnmarkDocument)));	 
			commands.Add(new ParseCommand("Hoppa", "hoppa", null,  new parseFuncDelegate(Dispatcher.cmdSkip)));	 
			commands.Add(new ParseCommand("Välj (texter till mig)", "välj", null,  new parseFuncDelegate(Dispatcher.cmdChoose)));	 
			commands.Add(new ParseCommand("Lista markerade (texter)", "lista markerade", null,  new parseFuncDelegate(Dispatcher.cmdListMarked)));
			commands.Add(new ParseCommand("Lista användare (i systemet)", "lista användare", null,  new parseFuncDelegate(Dispatcher.cmdListUsers)));
			commands.Add(new ParseCommand("Rensa cachen", "rensa cachen", null,  new parseFuncDelegate(Dispatcher.cmdClearCache)));
			commands.Add(new ParseCommand("Addera faq (till text)", "addera faq", null,  new parseFuncDelegate(Dispatcher.cmdAddFaq)));
			commands.Add(new ParseCommand("Addera mottagare (till text)", "addera mottagare", null,  new parseFuncDelegate(Dispatcher.cmdAddReceiver)));
			commands.Add(new ParseCommand("Addera kopiemottagare (till text)", "addera kopiemottagare", null,  new parseFuncDelegate(Dispatcher.cmdAddReceiverCopy)));
			commands.Add(new ParseCommand("Subtrahera mottagare (för text)", "subtrahera mottagare", null,  new parseFuncDelegate(Dispatcher.cmdSubtractReceiver)));
			commands.Add(new ParseCommand("Ändra lösenord", "ändra lösenord", null,  new parseFuncDelegate(Dispatcher.cmdChangePassword)));
			commands.Add(new ParseCommand("(Läs text) igen", "igen", null,  new parseFuncDelegate(Dispatcher.cmdAgain)));
			commands.Add(new ParseCommand("Märk", "märk", null,  new parseFuncDelegate(Dispatcher.cmdMarkSet)));
			commands.Add(new ParseCommand("Svara (på senaste meddelande)", "svara", null,  new parseFuncDelegate(Dispatcher.cmdRespond)));
			commands.Add(new ParseCommand("Skrik (meddelande)", "skrik", null,  new parseFuncDelegate(Dispatcher.cmdYell)));
			commands.Add(new ParseCommand("Jag (meddelande)", "jag", null,  new parseFuncDelegate(Dispatcher.cmdI)));
			commands.Add(new ParseCommand("Mina (meddelande)", "mina", null,  new parseFuncDelegate(Dispatcher.cmdMine)));
			commands.Add(new ParseCommand("Mitt (meddelande)", "mitt", null,  new parseFuncDelegate(Dispatcher.cmdMy)));
			commands.Add(new ParseCommand("Återse säg", "återse säg", null,  new parseFuncDelegate(Dispatcher.cmdReviewPrivateMessages)));
			commands.Add(new ParseCommand("Återse skrik", "återse skrik", null,  new parseFuncDelegate(Dispatcher.cmdReviewPublicMessages)));
			commands.Add(new ParseCommand("Lista filter", "lista filter", null,  new parseFuncDelegate(Dispatcher.cmdListFilters)));
			commands.Add(new ParseCommand("Radera filter", "radera filter", null,  new parseFuncDelegate(Dispatcher.cmdDeleteFilter)));
			commands.Add(new ParseCommand("Backa", "backa", null,  new parseFuncDelegate(Dispatcher.cmdBack))); 
			commands.Add(new ParseCommand("Oläs text", "oläs text", null,  new parseFuncDelegate(Dispatcher.cmdUnreadText)));
			commands.Add(new ParseCommand("(Skriv) brev", "brev", null,  new parseFuncDelegate(Dispatcher.cmdMail)));
			commands.Add(new ParseCommand("(Skriv) personlig (kommentar)", "personlig", null,  new parseFuncDelegate(Dispatcher.cmdPersonalReply)));
			commands.Add(new ParseCommand("Börja (om)", "börja", null,  new parseFuncDelegate(Dispatcher.cmdRestart)));
			commands.Add(new ParseCommand("(Sätt) timer", "timer", null,  new parseFuncDelegate(Dispatcher.cmdTimer)));
			commands.Add(new ParseCommand("Slå av (flagga)", "slå av", null,  new parseFuncDelegate(Dispatcher.cmdTurnOff)));
			commands.Add(new ParseCommand("Slå på (flagga)", "slå på", null,  new parseFuncDelegate(Dispatcher.cmdTurnOn)));
			commands.Add(new ParseCommand("Lista flaggor", "lista flaggor", null,  new parseFuncDelegate(Dispatcher.cmdListFlags)));
			commands.Add(new ParseCommand("Ändra flaggor", "ändra flaggor", null,  new parseFuncDelegate(Dispatcher.cmdUpdateFlags)));
			commands.Add(new ParseCommand("Spara ändringar", "spara ändringar", null,  new parseFuncDelegate(Dispatcher.cmdSaveChanges)));
			commands.Add(new ParseCommand("Pucka (text)", "pucka", null,  new parseFuncDelegate(Dispatcher.cmdFeedbackPositive)));
			commands.Add(new ParseCommand("Dissa (text)", "dissa", null,  new parseFuncDelegate(Dispatcher.cmdFeedbackNegative)));
			commands.Add(new ParseCommand("Lista hemlösa (texter)", "lista hemlösa", null,  new parseFuncDelegate(Dispatcher.cmdListOrphants)));
			commands.Add(new ParseCommand("Ändra uppstartskommandon", "ändra uppstartskommandon", null,  new parseFuncDelegate(Dispatcher.cmdUpdateStartupCommands)));
			commands.Add(new ParseCommand("Lista senaste (inloggade)", "lista senaste", null,  new parseFuncDelegate(Dispatcher.cmdListLastLoggedIn)));
			commands.Add(new ParseCommand("Cls", "cls", null,  new parseFuncDelegate(Dispatcher.cmdCls)));
			commands.Add(new ParseCommand("Addera rättigheter (för användare)", "addera rättigheter", null,  new parseFuncDelegate(Dispatcher.cmdAddRights)));
			commands.Add(new ParseCommand("Subtrahera rättigheter (för användare)", "subtrahera rättigheter", null,  new parseFuncDelegate(Dispatcher.cmdRemoveRights)));
			commands.Add(new ParseCommand("Lista olästa (texter i mötet)", "lista olästa", null,  new parseFuncDelegate(Dispatcher.cmdListUnread)));
			commands.Add(new ParseCommand("Lista rättigheter (i möte)", "lista rättigheter", null,  new parseFuncDelegate(Dispatcher.cmdListRights)));	 
			commands.Add(new ParseCommand("(Läg till) fotnot (till text)", "fotnot", null,  new parseFuncDelegate(Dispatcher.cmdFooter)));
			commands.Add(new ParseCommand("Lista hierarki", "lista hierarki", null,  new parseFuncDelegate(Dispatcher.cmdListConferenceHierachy)));
			commands.Add(new ParseCommand("Lista medlemmar (i mötet)", "lista medlemmar", null,  new parseFuncDelegate(Dispatcher.cmdListConferenceMembers)));
			commands.Add(new ParseCommand("Radera uppstartskommandon", "radera uppstartskommandon", null,  new parseFuncDelegate(Dispatcher.cmdDeleteStartupCommands)));
			commands.Add(new ParseCommand("Radera fotnot (på text)", "radera fotnot", null,	 new parseFuncDelegate(Dispatcher.cmdDeleteFooter)));
			commands.Add(new ParseCommand("Skriv (text)", "skriv", null,  new parseFuncDelegate(Dispatcher.cmdWrite)));
			commands.Add(new ParseCommand("Skapa (ny) användare", "skapa användare", null,  new parseFuncDelegate(Dispatcher.cmdCreateUser)));
			commands.Add(new ParseCommand("Ändra terminalinställningar", "ändra terminalinställningar", null,  new parseFuncDelegate(Dispatcher.cmdUpdateTerminalSettings)));
			commands.Add(new ParseCommand("Återse senaste (lästa text)", "återse senaste", null,  new parseFuncDelegate(Dispatcher.cmdReviewLastDocument)));
			commands.Add(new ParseCommand("Oläs träd", "oläs träd", null,  new parseFuncDelegate(Dispatcher.cmdUnreadTree)));	 
			commands.Add(new ParseCommand("Oläs delträd", "oläs delträd", null,  new parseFuncDelegate(Dispatcher.cmdUnreadSubTree)));		 
			commands.Add(new ParseCommand("Fortsätt (skriva på avbruten text)", "fortsätt", null,  new parseFuncDelegate(Dispatcher.cmdContinue)));		 
			commands.Add(new ParseCommand("Ändra lapp", "ändra lapp", null,  new parseFuncDelegate(Dispatcher.cmdChangeNote)));
			commands.Add(new ParseCommand("Återse lapp (för användare)", "återse lapp", null,  new parseFuncDelegate(Dispatcher.cmdReviewNote)));
			commands.Add(new ParseCommand("Ändra presentation", "ändra presentation", null,  new parseFuncDelegate(Dispatcher.cmdChangePresentation)));
			commands.Add(new ParseCommand("Återse presentation", "återse presentation", null,  new parseFuncDelegate(Dispatcher.cmdReviewPresentation)));
			commands.Add(new ParseCommand("Visa kommentarsstacken", "visa kommentarsstacken", null,  new parseFuncDelegate(Dispatcher.cmdShowReplystack)));
			commands.Add(new ParseCommand("Google", "google", null,  new parseFuncDelegate(Dispatcher.cmdGoogle)));
			commands.Add(new ParseCommand("(Ändra) från (-rad)", "från", null,  new parseFuncDelegate(Dispatcher.cmdFrom)));
			commands.Add(new ParseCommand("Återse text", "återse text", null,  new parseFuncDelegate(Dispatcher.cmdReviewText)));
			commands.Add(new ParseCommand("Ändra tangentbordsdefinitioner", "ändra tangentbordsdefinitioner", null,  new parseFuncDelegate(Dispatcher.cmdUpdateKeyboardDefinitions)));
			commands.Add(new ParseCommand("Ändra rättigheter", "ändra rättigheter", null,  new parseFuncDelegate(Dispatcher.cmdUpdateRights)));
			commands.Add(new ParseCommand("history", "history", null,  new parseFuncDelegate(Dispatcher.cmdHistory)));
			commands.Add(new ParseCommand("Sök (i alla möten)", "sök", null,  new parseFuncDelegate(Dispatcher.cmdSearchGlobal)));
			commands.Add(new ParseCommand("Lista kritik", "lista kritik", null,  new parseFuncDelegate(Dispatcher.cmdListFeedbackNegative)));
			commands.Add(new ParseCommand("Ändra inställningar", "ändra inställningar", null,  new parseFuncDelegate(Dispatcher.cmdSettings)));
			commands.Add(new ParseCommand("(Visa) Resultat (för enkät)", "resultat", null,  new parseFuncDelegate(Dispatcher.cmdResults)));
			commands.Add(new ParseCommand("Lista puckar", "lista puckar", null,  new parseFuncDelegate(Dispatcher.cmdListFeedbackPositive)));
			commands.Add(new ParseCommand("Lista statistik", "lista statistik", null,  new parseFuncDelegate(Dispatcher.cmdStatistics)));
			commands.Add(new ParseCommand("Exekvera (kommandon)", "exekvera", null, new parseFuncDelegate(Dispatcher.cmdExecute)));
			commands.Add(new ParseCommand("?", "?", null,  new parseFuncDelegate(Dispatcher.cmdHelp))); 
			commands.Add(new ParseCommand("Oläs olästa", "oläs olästa", null,  new parseFuncDelegate(Dispatcher.cmdUnreadUnreadDocuments)));
			commands.Add(new ParseCommand("Avvakta (möte)", "avvakta", null,  new parseFuncDelegate(Dispatcher.cmdAwaitConference)));
			commands.Add(new ParseCommand("Ändra färgschema", "ändra färgschema", null,  new parseFuncDelegate(Dispatcher.cmdChangeColorscheme)));
			commands.Add(new ParseCommand("Radera (alla) hemlösa", "radera hemlösa", null,  new parseFuncDelegate(Dispatcher.cmdDeleteOrphants)));
			commands.Add(new ParseCommand("(Läsa) senaste (texten)", "senaste", null,  new parseFuncDelegate(Dispatcher.cmdReadLastDocument)));
			commands.Add(new ParseCommand("Visa (text) träd", "visa träd", null,  new parseFuncDelegate(Dispatcher.cmdShowDocumentTree)));
			commands.Add(new ParseCommand("Lista (alla) texter", "lista texter", null,  new parseFuncDelegate(Dispatcher.cmdListTexts)));
			commands.Add(new ParseCommand("Filtrera (användare)", "filtrera", null,  new parseFuncDelegate(Dispatcher.cmdFilter)));
			commands.Add(new ParseCommand("(Skapa) url", "url", null,  new parseFuncDelegate(Dispatcher.cmdUrl)));
			commands.Add(new ParseCommand("Lista (mina) urler", "lista urler", null,  new parseFuncDelegate(Dispatcher.cmdListUrls)));

			//  lägg till aliaserade kommandon i kommandostrukturen
			foreach(Alias alias in sessiondata.user.aliases)
			{
				if(alias.name != null && alias.name.Length != 0 && alias.name.StartsWith("&"))
				{
					// commands.Count is read on every pass, so an alias can also bind to an '&'
					// command added by an earlier alias; break keeps only the first command in
					// list order that matches.
					for(int i = 0; i < commands.Count; i++)
					{
						if(alias.content.StartsWith(((ParseCommand) commands[i]).command))
						{
							ParseCommand otherCmd = (ParseCommand) commands[i];

							string cmd = alias.name.Substring(1);
							// Only the leading command text is removed.
							string args = alias.content.Substring(((ParseCommand) commands[i]).command.Length).TrimStart(new char[] {});

							// null parameters means the typed remainder is passed through
							// unchanged, instead of being run through SmartAlias.
							if(args == "")
							{
								args = null;
							}

							ParseCommand cmd2 = new ParseCommand(otherCmd.description, cmd, args, otherCmd.func);
	
							commands.Add(cmd2);
							break;
						}
					}
				}
			}

			TIME = new ParseCommand("(Se) tiden", "tiden", null,  new parseFuncDelegate(Dispatcher.cmdTime));
			NEXT_CONFERENCE = new ParseCommand("(Gå till) nästa möte", "nästa möte", null,  new parseFuncDelegate(Dispatcher.cmdNextConference));
			NEXT_DOCUMENT = new ParseCommand("(Läs) nästa text", "nästa text", null,  new parseFuncDelegate(Dispatcher.cmdNextDocument));
			NEXT_REPLY = new ParseCommand("(Läs) nästa kommentar", "nästa kommentar", null,  new parseFuncDelegate(Dispatcher.cmdNextReply));

			//  initiera vektorerna för matchning av kommandon
			matches = new Match[commands.Count];

			commandwords = new string[commands.Count][];

			for(int i = 0; i < commands.Count; i++)
			{
				commandwords[i] = ((ParseCommand) commands[i]).command.Split(' ');
			}
		}

		
		/// <summary>
		/// Appends a command and rebuilds matches and commandwords so they stay aligned with
		/// commands by index.
		/// </summary>
		public void addCommand(ParseCommand cmd)
		{
			commands.Add(cmd);

			matches = new Match[commands.Count];

			commandwords = new string[commands.Count][];

			for(int i = 0; i < commands.Count; i++)
			{
				commandwords[i] = ((ParseCommand) commands[i]).command.Split(' ');
			}
		}

		/// <summary>
		/// Removes every entry whose command text and delegate are both equal to cmd's, not just
		/// the same object, so passing a separately built copy such as TIME removes matching list
		/// entries too. Nothing is rebuilt when nothing matched.
		/// </summary>
		public void removeCommand(ParseCommand cmd)
		{
			ArrayList removeCmds = new ArrayList();
			ParseCommand pcmd = null;
			int i = 0;

			for(i = 0; i < commands.Count; i++)
			{
				pcmd = (ParseCommand) commands[i];

				if(pcmd.command == cmd.command && pcmd.func == cmd.func)
				{
					removeCmds.Add(pcmd);
				}
			}

			if(removeCmds.Count > 0)
			{
				// remove them all
				foreach(ParseCommand prm in removeCmds)
				{
					commands.Remove(prm);
				}

				matches = new Match[commands.Count];

				commandwords = new string[commands.Count][];
	
				for(i = 0; i < commands.Count; i++)
				{
					commandwords[i] = ((ParseCommand) commands[i]).command.Split(' ');
				}
			}
		}

		/// <summary>
		/// Adds partial matches from names to matches. The text is compared in lowercase against
		/// each name with its parentheses removed by Util.RemoveParenthesis. nMatches is shared
		/// across calls, so several lists can feed one result set, and nothing is added once
		/// matches is full.
		/// </summary>
		private void CheckName(ParseItem[] names, ref ParseItem[] matches, string str, ref int nMatches, int flags)
		{
			int i;
			string s = str.ToLower();
			string name;
			
			for(i = 0; i < names.Length; i++)
			{
				name = Util.RemoveParenthesis(names[i].name).ToLower();

				if(Util.MatchStrings(s, name) && nMatches < matches.Length)
				{
					// Membership is checked only for names that already matched, so each candidate
					// costs one Util.IsMember call at most.
					if((flags & MATCH_MEMBERS) > 0)
					{
						if(Util.IsMember(sessiondata, names[i].ezid))
						{
							matches[nMatches].name = names[i].name;
							matches[nMatches++].ezid = names[i].ezid;
						}
					}
					else if((flags & MATCH_NONMEMBERS) > 0)
					{
						if(!Util.IsMember(sessiondata, names[i].ezid))
						{
							matches[nMatches].name = names[i].name;
							matches[nMatches++].ezid = names[i].ezid;
						}
					}
					else
					{
						matches[nMatches].name = names[i].name;
						matches[nMatches++].ezid = names[i].ezid;
					}
				}
			}
		}

		/// <summary>
		/// Convenience overloads: not quiet (ambiguity prompts the user) and no header for
		/// MATCH_HEADER lookups.
		/// </summary>
		public string ParseName(string str, int flags)
		{
			return ParseName(str, flags, false);
		}

		public string ParseName(string str, int flags, bool quiet)
		{
			return ParseName(str, flags, quiet, null);
		}
		
		//  letar upp argument fr nr eller namn
		public string ParseName(string str, int flags, bool quiet, Header header)
		{
			while(true)
			{
				ParseItem[] matches;
				int nMatches, i;
				string answer;

				str = str.ToLower().Trim();
				matches = new ParseItem[ MAX_MATCHES + 1];
				nMatches = 0;
	
				// With MATCH_SMTPNAME, any input containing '@' is returned as an address,
				// lowercased and trimmed, before any list is searched.
				if(((flags & MATCH_SMTPNAME) > 0) && str.IndexOf('@') >= 0)
				{
					return str;
				}
				
				//  kolla efter exakt matchning mot användarnamn
				if((flags & MATCH_USERNAME) > 0)
				{
					foreach(ParseItem item in Db.GetUserNames(sessiondata))
					{
						if(item.name.ToLower() == str)
						{
							return item.ezid;
						}
					}
			
					// Reached only when no exact user name was found; the list is fetched again
					// here so partial matches can be collected.
					CheckName(Db.GetUserNames(sessiondata), ref matches, str, ref nMatches, flags);
				}

				//  kolla efter exakt matchning mot aktiva användarnamn
				if((flags & MATCH_ACTIVEUSERNAME) > 0)
				{
					foreach(ParseItem item in Db.GetActiveUserNames(sessiondata))
					{
						if(item.name.ToLower() == str)
						{
							return item.ezid;
						}
					}
				
					CheckName(Db.GetActiveUserNames(sessiondata), ref matches, str, ref nMatches, flags);
				}

				//  kolla efter exakt matchning mot mötesnamn
				if((flags & MATCH_CONFERENCENAME) > 0)
				{
					foreach(ParseItem item in Db.GetConferenceNames(sessiondata))
					{
						if(item.name.ToLower() == str)
						{
							return item.ezid;
						}
					}
				
					CheckName(Db.GetConferenceNames(sessiondata), ref matches, str, ref nMatches, flags);
				}

				if((flags & MATCH_HEADER) > 0)
				{
					foreach(ParseItem item in Db.GetHeaderNames(sessiondata, header))
					{
						if(item.name.ToLower() == str)
						{
							return item.ezid;
						}
					}
				
					CheckName(Db.GetHeaderNames(sessiondata, header), ref matches, str, ref nMatches, flags);
				}

				// Counts come only from partial matches, because an exact hit has already
				// returned.
				if(nMatches == 0)
				{
					return "nomatch";
				}
				//  exakt en match (förutom exakta...) ska ge ett resultat
				else if(nMatches == 1)
				{
					return matches[0].ezid;
				}
				else if(quiet)
				{
					return "ambigous";
				}
				//  flera matchningar, fr fråga
				else
				{
					int res;
					
					sessiondata.userio.WriteLine("Flertydigt namn:");
					sessiondata.userio.NewLine();				

					for(i = 0; i < nMatches; i++)
					{
						sessiondata.userio.WriteLine((i + 1) + ") " + matches[i].name);
					}

					sessiondata.userio.NewLine();

					// Prompts for a number from the printed list or a new name; a blank answer
					// gives up with "ambigous".
					answer = sessiondata.userio.GetLine("pl", "Ange nummer eller namn: ", 64);
					sessiondata.userio.NewLine();
		
					if(answer == "")
					{
						return "ambigous";
					}

					// A number from 1 to nMatches picks that entry, e.g. "2" gives
					// matches[1].ezid. Any other answer, including an out-of-range number, is
					// searched again as a name on the next pass.
					res = Util.StringToInt(answer);

					if(res >= 1 && res <= nMatches)
					{
						return matches[res - 1].ezid;
					}
					else
					{
						str = answer;
					}
				}
			}
		}

		/// <summary>
		/// One candidate command together with its score, the number of leading input words it
		/// matched; ParseCommand keeps only the highest scores.
		/// </summary>
		protected struct Match
		{
			public ParseCommand command;
			public int matchedwords;
		}

		/// <summary>
		/// Non-quiet form: unknown or ambiguous input prints messages and may prompt the user
		/// before giving up.
		/// </summary>
		public ParseCommand ParseCommand(string str)
		{
			return this.ParseCommand(str, false);
		}
		
		/// <summary>
		/// Returns the chosen command and sets sessiondata.parameters to the rest of the line.
		/// Throws ParseCommandNotFoundException for empty or unknown input. In quiet mode it throws
		/// ParseCommandNotUniqueException when the choice is ambiguous, and it prints nothing.
		/// </summary>
		public ParseCommand ParseCommand(string str, bool quiet)
		{
			int i, j, k;
			int nMatches;
			string s;
			string[] w;
			bool exact;
			bool matched;

			while(true)
			{
				str = Util.FixString(str);

				// Saved before alias expansion and shorthand rewriting, and saved again on each
				// pass after an ambiguity prompt.
				sessiondata.unparsedcommand = str;
				
				str = ReplaceAliases(str.Trim());
	
				// The shorthand tests use the lowercased, trimmed line s, while the rewrites build
				// on str so the case of any arguments is kept.
				s = str.ToLower().Trim();

				if(s == "-")
				{
					if(sessiondata.user.Flag(FlagTypes.UF_AlwaysReview))
					{
						str = "återse kommenterade";
					}
					else
					{
						str = "återse kommenterade";
					}
				}
				else if(s == "+")
				{
					str = "nästa möte";
				}
				else if(s == "=")
				{
					str = "läs senaste";
				}
				else if(s == "sta")
				{
					str = "status";
				}
				else if(s == "sl")
				{
					str = "sluta";
				}
				else if(s.Length > 0 && s[0] == 'e')
				{
					if(s.Length > 1 && s[1] == ' ')
					{
						str = "endast" + str.Substring(1);
					}
				}
				else if(s == "k")
				{
					str = "kommentera";
				}
				else if(s == "h t")
				{
					str = "hoppa träd";
				}
				else if(s == "h ö")
				{
					str = "hoppa över";
				}
				else if(s == "h ä")
				{
					str = "hoppa ärende";
				}
				else if(s == "vi")
				{
					str = "vilka";
				}
				else if(s.Length > 0 && s[0] == '#')
				{
					str = "brev " + str.Substring(1);
				}
				else if(s.Length > 0 && s[0] == '%')
				{
					str = "återse text " + str;
				}

				// A line that Util.StringToInt reads as a positive number becomes a read command,
				// e.g. "123" → "läs 123", or "läs /å 123" when UF_AlwaysReview is set.
				i = Util.StringToInt(str);

				if(i > 0)
				{
					if(sessiondata.user.Flag(FlagTypes.UF_AlwaysReview))
					{
						str = "läs /å " + str;
					}
					else
					{
						str = "läs " + str;
					}
				}

				// A leading '/' means go to a conference: "/kalle" → "gå kalle".
				if(str.Trim().Length > 0 && str.Trim()[0] == '/')
				{
					str = "gå " + str.Substring(1);
				}

				if(str.Trim() == "")
				{
					throw new ParseCommandNotFoundException();
				}
				
				// input is lowercased, but the exact-match test below compares against str as it
				// is, so exact matching is case-sensitive.
				input = str.ToLower().Split(' ');

				//  antalet matchningar som finns
				nMatches = 0;
				exact = false;

				//  kolla efter exakta matchningar i kommandona
				for(i = 0; i < commands.Count; i++)
				{
					// An exact match needs the whole line to equal a command's text, so its score
					// is the number of input words; removing that many words later leaves empty
					// parameters.
					if(((ParseCommand) commands[i]).command == str)
					{
						matches[nMatches].command = (ParseCommand) commands[i];
						matches[nMatches++].matchedwords = input.Length;
						exact = true;
						break;
					}
				}

				if(exact)
				{
					break;
				}

				//  gå igenom alla kommandon och räkna matchande ord
				for(i = 0; i < commands.Count; i++)
				{
					w = commandwords[i];

					j = 0;
					matched = true;
				
					while(j < input.Length && j < w.Length && matched)
					{
						if(!w[j].StartsWith(input[j]))
						{
							matched = false;
						}

						j++;
					}

					if(matched)
					{
						matches[nMatches].command = (ParseCommand) commands[i];
						matches[nMatches].matchedwords = 1;

						// The score counts matching word positions up to index 4. For example, "l
						// n" scores 2 for "lista nyheter" and 1 for "läs", so only "lista nyheter"
						// survives the filtering below.
						for(j = 1; j < 5; j++)
						{
							if(input.Length > j && w.Length > j && w[j].StartsWith(input[j]))
							{
								matches[nMatches].matchedwords++;
							}
						}

						nMatches++;
					}
				}

				if(nMatches == 0)
				{
					if(!quiet)
					{
						if(sessiondata.user.Flag(FlagTypes.UF_LangEnglish))
						{
							sessiondata.userio.WriteLine("Arfle Barfle Gloop?");
						}
						else
						{
							sessiondata.userio.WriteLine("Okänt kommando: '" + str + "'.");
						}
					}
					throw new ParseCommandNotFoundException();
				}

				//  kolla efter matchningar som är troligast
				k = 0;

				for(i = 0; i < nMatches; i++)
				{
					if(matches[i].matchedwords > k)
					{
						k = matches[i].matchedwords;
					}
				}

				//  ta bort matchningar som är mindre troliga
				for(i = 0; i < nMatches; i++)
				{
					if(matches[i].matchedwords < k)
					{
						// Shifts the rest of the array down by one, and i-- re-examines the entry
						// that moved into slot i.
						for(j = i; j < nMatches - 1; j++)
						{
							matches[j].command = matches[j + 1].command;
							matches[j].matchedwords = matches[j + 1].matchedwords;
						}

						nMatches--;
						i--;
					}
				}
				//  om det bara finns ett lämpligt kommando, kolla det

				if(nMatches <= 1)
				{
					break;
				}
				//  finns flera kommandon igen, fr fråga
				else
				{
					int res;
					
					if(quiet) throw new ParseCommandNotUniqueException();

					sessiondata.userio.WriteLine("Flertydigt kommando:");
					sessiondata.userio.NewLine();				

					for(i = 0; i < nMatches; i++)
					{
						sessiondata.userio.WriteLine((i + 1) + ") " + matches[i].command.command);
					}

					sessiondata.userio.NewLine();

					string answer = sessiondata.userio.GetLine("pl", "Ange nummer eller nytt kommando: ", 64);
					
					if(answer == "")
					{
						throw new ParseCommandNotFoundException();
					}

					sessiondata.userio.NewLine();


					try
					{
						// Convert.ToInt32 throws on non-numeric text and the catch swallows it, so
						// such an answer falls through and is parsed as a new command line. An
						// out-of-range number falls through too, and the numeric rewrite above
						// then turns it into a read command.
						res = Convert.ToInt32(answer);

						if(res >= 1 && res <= nMatches)
						{
							// Moves the chosen candidate to slot 0, where the parameter extraction
							// below expects to find it.
							matches[0] = matches[res - 1];
							nMatches = 1;
							break;
						}
					}
					catch
					{
					}

					// Anything but a picked number is parsed as a new command; a picked number
					// keeps the typed line, and its parameters, in str.
					str = answer;
				}
			}

			//  ta bort ordet som är matchat
			if(nMatches == 1)
			{
				// Drops as many leading space-separated words from str as the command matched,
				// e.g. "l n foo" with score 2 leaves "foo"; if the line runs out of words first,
				// the parameters are empty.
				for(j = 0; j < matches[0].matchedwords; j++)
				{
					i = str.IndexOf(' ');
					
					if(i == -1)
					{
						str = "";
					}
					else
					{
						str = str.Remove(0, i + 1);
					}
				}

				// Ordinary commands get the rest of the line as it is; '&' alias commands run it
				// through their stored template with SmartAlias.
				if(matches[0].command.parameters == null)
				{
					sessiondata.parameters = str;
				}
				else
				{
					sessiondata.parameters = SmartAlias(matches[0].command.parameters, str);
				}
			
				return matches[0].command;
			}

			if(nMatches == 0)
			{
				throw new ParseCommandNotFoundException();
			}
			else
			{
				throw new ParseCommandNotUniqueException();
			}
		}
	}
}
