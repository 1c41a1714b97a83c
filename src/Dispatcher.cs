/*
 * Holds interactive command handlers on the shared Dispatcher class: deprioritising a conference,
 * running a batch of commands, building reading filters, rating texts, adding footnotes to your
 * own texts and setting the session's "from" string. Each handler reads its arguments from
 * sessiondata.parameters, asks for missing input through sessiondata.userio, and reports the
 * result as Swedish messages. Persistent changes go through Db calls, whose return codes decide
 * which message is shown. Some handlers also change session state directly: the member list, the
 * cached unread list, the output height or the from string. The batch command feeds each parsed
 * line back into Dispatch, so it can reach every other handler here.
 */
using System;
using System.Resources;

namespace RalsaTec
{    
    public partial class Dispatcher 
    {
        /// <summary>
        /// Moves a conference to the last slot of the user's member list and records this through
        /// Db.DePrioritiseConference. If the user is not yet a member, the conference is appended,
        /// which both joins and deprioritises it. The argument, the current conference and a prompt
        /// are tried in that order to get the name.
        /// </summary>
        public static void cmdDeprioritise(SessionData sessiondata)
        {
            int i;
            int k = 0;
            int j = 0;

            string confname = sessiondata.parameters;

            // With no argument, the command acts on the conference the user is currently in.
            if (confname == "")
            {
                confname = Db.NameFromId(sessiondata, sessiondata.currentconf);
            }

            string input;

            // The prompt is reached only when there was no argument and the current conference
            // gave no name.
            if (confname == "")
            {
                input = sessiondata.userio.GetLine("pl", "Möte att avprioritera: ", Constants.MAX_CONFERENCENAMELEN);
            }
            else
            {
                input = confname;
            }

            if (input == "") return;

            Parser p = sessiondata.parser;
            // ParseName signals failure with the sentinel strings "ambigous" and "nomatch" rather
            // than null. Any other result is used as the conference id.
            string ezid = p.ParseName(input, Parser.MATCH_CONFERENCENAME);


            switch (ezid) 
            {
            case "ambigous":
                sessiondata.userio.WriteLine("Flertydigt mötesnamn.");
                return;
            case "nomatch":
                sessiondata.userio.WriteLine("Okänt mötesnamn.");
                return;
            }            

            // The user's own ezid is their mailbox, which must keep its place in the list.
            if (sessiondata.user.ezid == ezid) 
            {
                sessiondata.userio.WriteLine("Du kan inte avprioritera din brevlåda.");
                return;
            }

            int found = -1;

            // found stays -1 when the conference is not in the list, and that value selects the
            // join branch below.
            for (i = 0; i < sessiondata.user.members.Length; i++) 
            {
                if (sessiondata.user.members[i] == ezid) 
                {
                    found = i;
                    break;
                }
            }


            string[] newMembers;

            // Not a member: the list grows by one and the new id goes in the last slot. For
            // example, [A,B] with C becomes [A,B,C].
            if (found == -1) 
            {
                newMembers = new string[sessiondata.user.members.Length + 1];

                for (k = 0; k < sessiondata.user.members.Length; k++)  
                {
                    newMembers[k] = sessiondata.user.members[k];
                }

                newMembers[k] = ezid;

                sessiondata.userio.WriteLine("Du har blivit medlem i och avprioriterat {0}.", Db.NameFromId(sessiondata, ezid));
            }
            else 
            {
                // Already a member: the array keeps its length, the entry at found is skipped
                // while copying, and the freed last slot gets the id. For example, [A,B,C] with B
                // (found 1) becomes [A,C,B].
                newMembers = new string[sessiondata.user.members.Length];

                for (j = 0, i = 0; i < sessiondata.user.members.Length; i++) 
                {
                    if (i == found) continue;
                    newMembers[j] = sessiondata.user.members[i];
                    j++;
                }

                newMembers[j] = ezid;
                
                sessiondata.userio.WriteLine("Du har avprioriterat {0}.", Db.NameFromId(sessiondata, ezid));
            }

            // The session's list is replaced here, before the database call below runs.
            sessiondata.user.members = newMembers;


            // Only a return of -1 counts as failure. The success message has already been written
            // above.
            if (Db.DePrioritiseConference(sessiondata, sessiondata.user.ezid, ezid) == -1) 
            {
                sessiondata.userio.WriteLine("Anropet till Db.DePrioritiseConference() misslyckades.");
                return;
            }
        }
        
        /// <summary>
        /// Runs several commands in a row. They come either from the argument split on ';', or from
        /// the lines of a stored text whose number is the first word. In text mode the remaining
        /// words fill the placeholders %0 to %9. A leading "/p" raises the output height for the
        /// duration of the run.
        /// </summary>
        public static void cmdExecute(SessionData sessiondata)
        {
            string parameters = sessiondata.parameters;
            bool talburk = false;
            bool pretty = false;

            string[] satser = null;
            int textno;
            IUserIO io = sessiondata.userio;
            int oldHeight = io.height;

            // "/p" is recognised only at the very start of the argument and is removed together
            // with the following whitespace.
            if (parameters.IndexOf("/p") == 0) 
            {
                pretty = true;
                parameters = parameters.Remove(0, 2).TrimStart();
            }

            if (parameters.Length == 0) 
            {
                io.WriteLine("Exekvera används för att exekvera flera kommandon i följd:");
                io.WriteLine("  Exekvera kommando1 ; kommando2 ; kommando3");
                io.WriteLine("  Exekvera <textnummer> [arg1 arg2 ... arg9]");
                return;
            }

            // Parse nonvariable arguments
            string[] args = parameters.Split(new char [] {' '});
            

            // Always true here, because an empty argument has already returned. Only a positive
            // number whose document exists switches to text mode; anything else falls back to
            // inline commands.
            if (parameters.Length > 0) 
            {
                textno = Util.StringToInt(args[0]);

                if (textno > 0) 
                {
                    Document doc = Db.GetDocument(sessiondata, textno);
                    if (doc != null)
                    {
                        // Exactly doc.header.nLines lines are copied, and each becomes one
                        // command.
                        satser = new string[doc.header.nLines];
                
                        for (int i = 0; i < satser.Length; i++)
                        {
                            satser[i] = doc.lines[i];
                        }
                        talburk = true;
                    }
                }
            }

            // Inline mode clears args, so no placeholder substitution happens. A "\;" is hidden as
            // character 1 before splitting, so that it stays a literal semicolon inside a command.
            if (!talburk) 
            {
                args = new string[0];
                parameters = parameters.Replace(@"\;", "\x0001");

                satser = parameters.Split(new char[] {';'});
            }

            // The height is restored to oldHeight on each return below and at the end.
            if (pretty)
                io.height = 1000000000;                
            
            int cmds = 0;

            // At most 100 non-blank commands run; any further lines are ignored without a message.
            for (int j = 0; j < satser.Length && cmds < 100; j++) 
            {
                string line = satser[j];

                line = line.Trim();

                // Blank lines are skipped and do not count toward the 100.
                if (line.Length == 0) continue;


                // Turns the hidden character back into ';' now that splitting is done.
                line = line.Replace("\x0001", ";");
                

                // args[0] is the text number itself, so %0 becomes that number. For "Exekvera 123
                // foo", %0 becomes "123" and %1 becomes "foo". A double space produces an empty
                // word, so for "123  foo" %1 becomes "" and %2 becomes "foo". "%10" is treated as
                // %1 followed by "0".
                for (int k = 0; k <= 9 && k < args.Length; k++) 
                {
                    string str = "%" + (char)('0' + k);
                    line = line.Replace(str, args[k]);
                }

                ParseCommand pc;

                // A line that fails to parse stops the whole run, but commands executed before it
                // keep their effects.
                try 
                {
                    pc = sessiondata.parser.ParseCommand(line);
                }
                catch (Exception)
                {
                    io.WriteLine("Fel vid tolkning av kommando: "+line);
                    if (pretty)
                        io.height = oldHeight;
                    return;
                }

                // A nested exekvera is refused, and the run ends there. Commands already executed
                // are not undone.
                if (pc.command == "exekvera") 
                {                    
                    io.WriteLine("Du får inte exekvera kommandot 'exekvera'");                    
                    if (pretty)
                        io.height = oldHeight;
                    return;
                }

                // Each command goes through the normal dispatcher, and a blank line is written
                // after its output.
                Dispatch(sessiondata, pc);                

                io.WriteLine();
                cmds++;
            }

            if (pretty)
                io.height = oldHeight;
        }
            
        /// <summary>
        /// Builds a reading filter. With a user name in the argument, an author filter is created
        /// at once. Otherwise a menu loop lets the user set author, comment target, recipient,
        /// subject, type and discussion before creating the filter with "skapa". "/g" makes the
        /// filter global by leaving the recipient empty; without it the recipient is the current
        /// conference.
        /// </summary>
        public static void cmdFilter(SessionData sessiondata)
        {  
            string parameters = sessiondata.parameters.Trim();
            
            bool stop = false;
            
            string filterauthor = "";
            string filtercomment = "";
            string filterrcpt = "";
            string filtersubject = "";
            int filterdiscussion = 0;
            int filtertype = 1;
            
            // "/g" is found anywhere in the argument, in any case, and is removed before the rest
            // is read as a user name.
            int pos = parameters.ToLower().IndexOf("/g");
            
            if (pos != -1) 
            {
                parameters = parameters.Remove(pos, "/g".Length).Trim();
                filterrcpt = "";
            }
            else 
            {            
                // Without "/g", filtering inside a mailbox is refused. In a conference, that
                // conference becomes the recipient.
                if (Db.IsUserEzid(sessiondata, sessiondata.currentconf))
                {
                    sessiondata.userio.WriteLine("Filtrering i brevlådor är ej tillåtet.");
                    return;
                }
                else 
                {
                    filterrcpt = sessiondata.currentconf;
                }
            }

            
            string ezid;
                        
            // ParseName is called here with a third argument true, unlike the menu's own lookups
            // below.
            if (parameters != "") 
            {
                ezid = sessiondata.parser.ParseName(parameters, Parser.MATCH_USERNAME, true);

                if (ezid == "nomatch") 
                {
                    sessiondata.userio.WriteLine("Okänd användare: {0}", parameters);
                    return;
                }

                if (ezid == "ambigous") 
                {
                    sessiondata.userio.WriteLine("Flertydig användare: {0}", parameters);
                    return;
                }
                
                filterauthor = ezid;
            }            

            // Quick path: a resolved author creates the filter immediately with the default type 1
            // and empty subject, comment and discussion, and the menu is skipped.
            if (filterauthor != null && filterauthor.Length > 0)
            {
                int success = Db.SetFilter(sessiondata, sessiondata.user.ezid, filtertype, filterrcpt, filtersubject, filterdiscussion,
                    filterauthor, filtercomment);

                if (success > 0) 
                {
                    sessiondata.userio.WriteLine("Skapade filter med filterId {0}.", success);
                    // A positive return is the new filter id. The session's cached unread list is
                    // then discarded.
                    sessiondata.unreadlist = null;
                }
                else
                {
                    sessiondata.userio.WriteLine("Misslyckaded med att skapa filter.");
                }
                return;
            }

            string cmd = "";

            // The loop ends only on Ctrl-C (userbreak), on "q", or through a return.
            while (!stop) 
            {                
                // The input is limited to the terminal width minus the prompt and one column.
                cmd = sessiondata.userio.GetLine("plsah","Filtrera -> ",sessiondata.userio.width-"Filtrera -> ".Length-1,sessiondata).Trim();

                if (sessiondata.userio.userbreak)
                {
                    sessiondata.userio.NewLine();
                    return; 
                }

                if (cmd.ToLower() == "q") 
                {
                    return;
                }

                // An empty line shows a hint unless the f_expert flag is set. It also has to be
                // caught here, because "".StartsWith holds for every word below and would match the
                // help branch.
                if (cmd == "")
                {
                    if (!sessiondata.user.Flag(User.f_expert))
                    {
                        sessiondata.userio.NewLine();
                        sessiondata.userio.WriteLine("Skriv ? för hjälp");
                        sessiondata.userio.NewLine();
                    }
                    continue;
                }

                // The first word is the menu command and the rest is its argument. Without a
                // space, the whole input is the command and the argument is empty.
                pos = cmd.IndexOf(' ');

                if (pos > 0) 
                {
                    parameters = cmd.Remove(0,pos+1).Trim();                    
                    cmd = cmd.Substring(0,pos);
                }
                else 
                {
                    parameters = "";
                }

                cmd = cmd.ToLower();

                // Commands match by prefix, so "h", "hj" and "hjälp" all select help. The menu
                // words all start with different letters, so one letter is enough for each. An
                // unmatched word reaches the final else.
                if (cmd == "?" || "hjälp".StartsWith(cmd))
                {
                    sessiondata.userio.NewLine();
                    sessiondata.userio.WriteLine("Följande kommandon finns i filtreramenyn:");
                    sessiondata.userio.WriteLine("  Ctrl-C eller q          - avsluta");
                    sessiondata.userio.WriteLine("  författare <person>     - författare att filtrera");
                    sessiondata.userio.WriteLine("  mottagare <möte>        - mottagare");
                    sessiondata.userio.WriteLine("  kommentar <person>      - kommentar till <person>");
                    sessiondata.userio.WriteLine("  ärende <text>           - ärende att filtrera");                    
                    sessiondata.userio.WriteLine("  typ <typ>               - typ, 'alla texter' eller '(inte kommentarer till) egna texter'");
                    sessiondata.userio.WriteLine("  diskussion <textnummer> - diskussion att filtrera");
                    sessiondata.userio.WriteLine("  nollställ               - nollställer samtliga parametrar");
                    sessiondata.userio.WriteLine("  visa                    - visa filtervillkor");
                    sessiondata.userio.WriteLine("  skapa                   - skapa filter");
                    sessiondata.userio.NewLine();
                }
                else if ("visa".StartsWith(cmd))
                {
                    sessiondata.userio.NewLine();
                    sessiondata.userio.WriteLine("Författare : {0}", filterauthor == "" ? "" : 
                                                 Db.NameFromId(sessiondata, filterauthor));
                    sessiondata.userio.WriteLine("Kommentar  : {0}", filtercomment == "" ? "" :
                                                 Db.NameFromId(sessiondata, filtercomment));
                    sessiondata.userio.WriteLine("Mottagare  : {0}", filterrcpt == "" ? "" :
                                                 Db.NameFromId(sessiondata, filterrcpt));
                    sessiondata.userio.WriteLine("Ärende     : {0}", Util.formatSubject(filtersubject));
                    sessiondata.userio.WriteLine("Typ        : {0}", filtertype == 1 ? 
                                                 "alla texter" : 
                                                 "(inte kommentarer till) egna texter");                                                    
                    sessiondata.userio.WriteLine("Diskussion : {0}", filterdiscussion == 0 ? "" :
                                                 filterdiscussion.ToString());
                    sessiondata.userio.NewLine();
                }
                else if ("skapa".StartsWith(cmd))
                {
                    sessiondata.userio.NewLine();
                    // Creates a filter from the current settings. The settings are kept
                    // afterwards, so "skapa" can be repeated with small changes to create further
                    // filters.
                    int success = Db.SetFilter(sessiondata, sessiondata.user.ezid, filtertype, filterrcpt, filtersubject, filterdiscussion,
                        filterauthor, filtercomment);
                    
                    if (success > 0) 
                    {
                        sessiondata.userio.WriteLine("Skapade filter med filterId {0}.", success);
                        sessiondata.unreadlist = null;
                    }
                    else
                    {
                        sessiondata.userio.WriteLine("Misslyckaded med att skapa filter.");
                    }
                    sessiondata.userio.NewLine();
                }
                else if ("nollställ".StartsWith(cmd))
                {
                    // Restores the same defaults the method starts with, including type 1.
                    sessiondata.userio.NewLine();
                    sessiondata.userio.WriteLine("Nollställde samtliga parametrar.");
                    sessiondata.userio.NewLine();
                    filterdiscussion = 0;
                    filterauthor = "";
                    filtercomment = "";
                    filterrcpt = "";
                    filtersubject = "";                    
                    filterdiscussion = 0;
                    filtertype = 1;                    
                }
                else if ("diskussion".StartsWith(cmd))
                {                        
                    sessiondata.userio.NewLine();
                    // Each menu field asks for a value when none was typed after the command. An
                    // empty answer clears the field.
                    if (parameters == "") 
                        parameters = sessiondata.userio.GetLine("pl","Diskussion: ",sessiondata.userio.width-"Diskussion: ".Length-1).Trim();

                    if (parameters == "") 
                    {
                        filterdiscussion = 0;
                        sessiondata.userio.WriteLine("Diskussion nollställd.");
                    }
                    else 
                    {
                        
                        // A text number that does not parse to a positive value leaves the
                        // previous discussion setting unchanged.
                        int text_no = Util.StringToInt(parameters);
                        
                        if (text_no > 0) 
                        {
                            filterdiscussion = text_no;
                        }
                        else 
                        {
                            sessiondata.userio.WriteLine("Felaktigt textnummer");
                        }
                    }                    
                    sessiondata.userio.NewLine();
                }
                else if ("ärende".StartsWith(cmd))
                {                    
                    sessiondata.userio.NewLine();

                    if (parameters == "")
                        parameters = sessiondata.userio.GetLine("pl", "Ärende: ", sessiondata.userio.width - "Ärende: ".Length - 1).Trim();

                    if (parameters == "") 
                    {
                        filtersubject = "";
                        sessiondata.userio.WriteLine("Ärende nollställd.");
                    }
                    else 
                    {
                        // A subject that does not begin with '=', '%' or '/' gets a prefix. "hej"
                        // becomes "=hej", while "50% av" becomes "%50% av" because it contains
                        // '%'. Input that already starts with one of these characters is stored as
                        // typed.
                        if ((parameters[0] != '=' && parameters[0] != '%' && parameters[0] != '/') ) 
                        {
                            if (parameters.IndexOf('%') != -1) 
                            {
                                filtersubject = "%" + parameters;
                            }
                            else
                            {
                                filtersubject = "=" + parameters;
                            }
                        }
                        else 
                        {
                            filtersubject = parameters;
                        }

                        sessiondata.userio.WriteLine("Ärende satt till {0}", Util.formatSubject(filtersubject));
                    }
                    sessiondata.userio.NewLine(); 
                }
                else if ("typ".StartsWith(cmd))
                {
                    sessiondata.userio.NewLine();
                    if (parameters == "") 
                    {
                        sessiondata.userio.WriteLine("Du kan sätta typ till 'alla texter' eller '(inte kommentarer till) egna texter'.");
                        sessiondata.userio.NewLine();
                        parameters = sessiondata.userio.GetLine("pl","Typ: ",sessiondata.userio.width-"Typ: ".Length-1).Trim();
                    }

                    if (parameters == "")
                    {
                        filtertype = 1;
                        sessiondata.userio.WriteLine("Typ satt till standardvärdet (alla texter).");
                    }
                    else if ("alla texter".StartsWith(parameters.ToLower()))
                    {
                        filtertype = 1;
                        sessiondata.userio.WriteLine("Typ satt till alla texter");
                    }
                    else if ("egna texter".StartsWith(parameters.ToLower()))
                    {
                        filtertype = 2;
                        sessiondata.userio.WriteLine("Typ satt till (inte kommentarer till) egna texter");
                    }
                    else 
                    {
                        filtertype = 1;
                        sessiondata.userio.WriteLine("Okänd typ, sätter till standardtyp (alla texter)");
                    }                        
                    sessiondata.userio.NewLine();                    
                }
                else if ("kommentar".StartsWith(cmd))
                {
                    sessiondata.userio.NewLine();
                    if (parameters == "") 
                        parameters = sessiondata.userio.GetLine("pl","Kommentar: ",sessiondata.userio.width-"Kommentar: ".Length-1).Trim();

                    if (parameters == "")
                    {
                        filtercomment = "";
                        sessiondata.userio.WriteLine("Kommentar nollställd.");
                    }
                    else
                    {                        
                        // A failed lookup only prints a message and keeps the earlier comment
                        // setting.
                        ezid = sessiondata.parser.ParseName(parameters, Parser.MATCH_USERNAME);
                        
                        switch (ezid) 
                        {
                        case "ambigous":
                            sessiondata.userio.WriteLine("Flertydigt användarnamn.");
                            break;
                        case "nomatch":
                            sessiondata.userio.WriteLine("Okänt användarnamn.");
                            break;
                        default:
                            // The comment, recipient and author fields each refuse the user's own
                            // ezid.
                            if (ezid == sessiondata.user.ezid) 
                            {
                                sessiondata.userio.WriteLine("Du kan inte filtrera kommentarer till dig själv (duh!)");
                            }
                            else 
                            {
                                filtercomment = ezid;                                
                                sessiondata.userio.WriteLine("Kommentar satt till " + Db.NameFromId(sessiondata, ezid));
                            }
                            break;
                        }
                    }                    
                    sessiondata.userio.NewLine();
                }
                else if ("mottagare".StartsWith(cmd))
                {
                    sessiondata.userio.NewLine();
                    if (parameters == "") 
                        parameters = sessiondata.userio.GetLine("pl","Mottagare: ",sessiondata.userio.width-"Mottagare: ".Length-1).Trim();

                    if (parameters == "")
                    {
                        filterrcpt = "";
                        sessiondata.userio.WriteLine("Mottagare nollställd.");
                    }
                    else
                    {                        
                        // The recipient lookup uses the same name-kind flag as the deprioritise
                        // command, while comment and author use MATCH_USERNAME.
                        ezid = sessiondata.parser.ParseName(parameters, Parser.MATCH_CONFERENCENAME);
                        
                        switch (ezid) 
                        {
                        case "ambigous":
                            sessiondata.userio.WriteLine("Flertydigt mottagarnamn.");
                            break;
                        case "nomatch":
                            sessiondata.userio.WriteLine("Okänd mottagare.");
                            break;
                        default:
                            // The user's own ezid as recipient would be their mailbox, which is
                            // refused here as in the start-up check.
                            if (ezid == sessiondata.user.ezid) 
                            {
                                sessiondata.userio.WriteLine("Du kan inte sätta mottagare till dig själv (duh!)");
                            }
                            else 
                            {
                                filterrcpt = ezid;                                
                                sessiondata.userio.WriteLine("Mottagare satt till " + Db.NameFromId(sessiondata, ezid));
                            }
                            break;
                        }
                    }                    
                    sessiondata.userio.NewLine();
                }
                else if ("författare".StartsWith(cmd)) 
                {
                    sessiondata.userio.NewLine();
                    if (parameters == "") 
                        parameters = sessiondata.userio.GetLine("pl","Författare: ",sessiondata.userio.width-"Författare: ".Length-1).Trim();

                    if (parameters == "")
                    {
                        filterauthor = "";
                        sessiondata.userio.WriteLine("Författare nollställd.");
                    }
                    else
                    {                        
                        // The author lookup uses the same MATCH_USERNAME call as the comment
                        // field. Failures keep the previous author.
                        ezid = sessiondata.parser.ParseName(parameters, Parser.MATCH_USERNAME);
                        
                        switch (ezid) 
                        {
                        case "ambigous":
                            sessiondata.userio.WriteLine("Flertydigt användarnamn.");
                            break;
                        case "nomatch":
                            sessiondata.userio.WriteLine("Okänt användarnamn.");
                            break;
                        default:
                            if (ezid == sessiondata.user.ezid) 
                            {
                                sessiondata.userio.WriteLine("Du kan inte filtrera dig själv (duh!)");
                            }
                            else 
                            {
                                filterauthor = ezid;
                                sessiondata.userio.WriteLine("Författare satt till " + Db.NameFromId(sessiondata, ezid));
                            }
                            break;
                        }
                    }                    
                    sessiondata.userio.NewLine();
                }
                else 
                {
                    sessiondata.userio.NewLine();
                    sessiondata.userio.WriteLine("Okänt kommando: '{0}'.",cmd);
                    sessiondata.userio.NewLine();
                }               
            }
        }
        
        /// <summary>
        /// Creates an author filter from one line, "&lt;name&gt; [global] [egna]". There is no
        /// menu. The filter covers the current conference unless " global" is given, and " egna"
        /// sets type 2.
        /// </summary>
        public static void cmdFilterOldOld(SessionData sessiondata)
        {
            string who = sessiondata.parameters.Trim();
            
            if (who == "") 
            {
                sessiondata.userio.WriteLine("Du måste ange ett användarnamn som du vill filtrera.");
                sessiondata.userio.NewLine();
                sessiondata.userio.WriteLine("Syntax är 'filtrera <användarnamn> [global] [egna]'");
                sessiondata.userio.NewLine();
                sessiondata.userio.WriteLine("Om inte global anges så filtreras användaren i det möte man befinner sig i.");
                sessiondata.userio.WriteLine("Om egna anges så filtreras inte kommentarer till texter skrivna av dig själv.");
                sessiondata.userio.NewLine();
                sessiondata.userio.WriteLine("Exempel:");
                sessiondata.userio.NewLine();
                sessiondata.userio.WriteLine("filtrera gunde svan - filtrerar gunde svan i det möte du befinner dig i.");
                sessiondata.userio.WriteLine("filtrera gunde svan egna - filtrerar gunde svan i det möte du befinner dig i");
                sessiondata.userio.WriteLine("                           förutom kommentarer till dina texter.");
                sessiondata.userio.WriteLine("filtrera gunde svan globalt - filtrerar gunde svan globalt i systemet förutom i brevlådan.");
                sessiondata.userio.WriteLine("filtrera gunde svan globalt egna - filtrerar gunde svan globalt i systemet förutom i");
                sessiondata.userio.WriteLine("                                   brevlådan samt kommentarer till dina texter.");
                return;
            }
            
            bool global = false;
            string currentconf = "";


            int typeFilter = 1;

            // The suffixes are stripped case-insensitively, " egna" first and then " global". So
            // "x global egna" works. "x egna global" removes only " global", and "x egna" is then
            // looked up as the name. Any other trailing word stays part of the name.
            if (who.ToLower().EndsWith(" egna")) 
            {
                typeFilter = 2;
                who = who.Substring(0, who.Length - " egna".Length);
            }

            if (who.ToLower().EndsWith(" global")) 
            {
                global = true;
                who = who.Substring(0, who.Length - " global".Length);
            }
            else 
            {
                currentconf = sessiondata.currentconf;
            }
            

            string ezid = sessiondata.parser.ParseName(who, Parser.MATCH_USERNAME, true);

            if (ezid == "nomatch") 
            {
                sessiondata.userio.WriteLine("Okänd användare: {0}", who);
                return;
            }

            if (ezid == "ambigous") 
            {
                sessiondata.userio.WriteLine("Flertydig användare: {0}", who);
                return;
            }

            // currentconf is empty for a global filter, so this mailbox check applies only to the
            // non-global case.
            if (currentconf == sessiondata.user.ezid) 
            {
                sessiondata.userio.WriteLine("Du kan inte filtrera någon i din brevlåda.");
                return;
            }

            if (global) 
            {
                sessiondata.userio.WriteLine("Filtrerar {0} globalt, förutom i brevlådan.", Db.NameFromId(sessiondata, ezid));
            }
            else 
            {
                sessiondata.userio.WriteLine("Filtrerar {0} i {1}.", Db.NameFromId(sessiondata, ezid), 
                    Db.NameFromId(sessiondata, currentconf));
            }

            // The filter uses the chosen type and the conference (empty when global), with no
            // subject, no discussion and no comment target.
            int success = Db.SetFilter(sessiondata, sessiondata.user.ezid, typeFilter, currentconf, "", 0, ezid, "");

            sessiondata.userio.NewLine();
            if (success != -1) 
            {
                sessiondata.userio.WriteLine("Skapade nytt filter med filternummer {0}.", success);                
            }
            else 
            {
                sessiondata.userio.WriteLine("Något gick fel vid skapandet av filtret.");                
            }
            // The unread list is discarded whether or not the filter was created.
            sessiondata.unreadlist = null;
        }

        /// <summary>
        /// Gives a text a negative rating of 0 to 3 points, with a confirmation prompt when no
        /// rating was typed. The text number comes from a "number," prefix or else from the last
        /// text read.
        /// </summary>
        public static void cmdFeedbackNegative(SessionData sessiondata)
        {
            string parameters = sessiondata.parameters;
            int text_no;
            IUserIO io = sessiondata.userio;

            // "4711,dissa dissa" gives text 4711 and rating 3. A comma at position 0 is not
            // treated as a separator, so the last text is used instead.
            int pos = parameters.IndexOf(",");

            if (pos > 0) 
            {
                text_no = Util.StringToInt( parameters.Substring(0, pos) );
                parameters = parameters.Remove(0,pos+1);
            }
            else 
            {
                text_no = sessiondata.lastdoc;
            }

            if (text_no <= 0) 
            {
                io.WriteLine("Ogiltigt textnummer.");
                return;
            }
            
            parameters = parameters.ToLower().Trim();

            // Confirmation is asked only when no rating was given. Answering "nej" cancels before
            // anything is stored.
            if (parameters == "") 
            {
                if (!Util.getPrompt(sessiondata, string.Format("Vill du verkligen dissa text {0} med 1 poäng? ", text_no), "ja", "nej"))
                {
                    io.NewLine();
                    io.WriteLine("Avbryter");
                    return;
                }
                io.NewLine();
            }
                

            // Word forms map to numbers: empty is 1, "dissa" is 2 and "dissa dissa" is 3. Other
            // input is parsed as a number.
            if (parameters == "")
                parameters = "1";

            if (parameters == "dissa")
                parameters = "2";

            if (parameters == "dissa dissa")
                parameters = "3";

            int value = Util.StringToInt(parameters);

            // 0 passes this range check and is stored like any other value.
            if (value < 0 || value > 3) 
            {
                io.WriteLine("Felaktig parameter.");
                return;
            }

            Document doc = Db.GetHeader(sessiondata, text_no);

            // If the header lookup returns null, the check is skipped and the rating is still
            // attempted.
            if (doc != null && doc.header.author == sessiondata.user.ezid) 
            {
                sessiondata.userio.WriteLine("Du kan inte dissa din egen text.");
                return;
            }
            
            // false marks the rating as negative. A return of 0 means success.
            if (Db.SetDocumentFeedback(sessiondata, text_no, false, (short)value) == 0) 
            {
                io.WriteLine("Dissade text {0} med {1} poäng.", text_no, value);
                // The hint to explain yourself appears from 2 points for negative ratings but only
                // at 3 for positive ones, and not at all when the f_expert flag is set.
                if (value > 1 && !sessiondata.user.Flag(User.f_expert)) io.WriteLine("Motivera gärna din dissning i en kommentar till texten.");
            }
            else 
            {
                io.WriteLine("Misslyckades.");
            }
        }

        /// <summary>
        /// Same flow as the negative rating, with true for a positive rating and the words "pucka"
        /// (2) and "pucka pucka" (3). There is no confirmation prompt: an empty rating stores 1
        /// directly.
        /// </summary>
        public static void cmdFeedbackPositive(SessionData sessiondata)
        {
            string parameters = sessiondata.parameters;
            int text_no;
            IUserIO io = sessiondata.userio;

            int pos = parameters.IndexOf(",");

            if (pos > 0) 
            {
                text_no = Util.StringToInt( parameters.Substring(0, pos) );
                parameters = parameters.Remove(0,pos+1);
            }
            else 
            {
                text_no = sessiondata.lastdoc;
            }

            if (text_no <= 0) 
            {
                io.WriteLine("Ogiltigt textnummer.");
                return;
            }
            

            parameters = parameters.ToLower().Trim();

            if (parameters == "")
                parameters = "1";

            if (parameters == "pucka")
                parameters = "2";

            if (parameters == "pucka pucka")
                parameters = "3";

            int value = Util.StringToInt(parameters);

            if (value < 0 || value > 3) 
            {
                io.WriteLine("Felaktig parameter.");
                return;
            }

            Document doc = Db.GetHeader(sessiondata, text_no);

            if (doc != null && doc.header.author == sessiondata.user.ezid) 
            {
                sessiondata.userio.WriteLine("Du kan inte pucka din egen text.");
                return;
            }
            
            if (Db.SetDocumentFeedback(sessiondata, text_no, true, (short)value) == 0) 
            {
                io.WriteLine("Puckade text {0} med {1} poäng.", text_no, value);
                if (value > 2 && !sessiondata.user.Flag(User.f_expert)) io.WriteLine("Motivera gärna din puckning i en kommentar till texten.");
            }            
            else 
            {
                io.WriteLine("Misslyckades.");
            }
        }


        /// <summary>
        /// Lets the author of a text add or change its footnote. The text number comes from
        /// footerTextArgument, and the prompt starts with the current footnote.
        /// </summary>
        public static void cmdFooter(SessionData sessiondata) 
        {
            int textno = footerTextArgument(sessiondata);
            
            if (textno <= 0) 
            {
                // Users with the f_nerd flag get a different message when no text number is given.
                if (sessiondata.user.Flag(User.f_nerd)) 
                {
                    sessiondata.userio.WriteLine("Do re mi, fa so la, ti to fr lö sö");
                    return;
                }
                sessiondata.userio.WriteLine("Fotnot på vad?");
                return;
            }
            Document doc = Db.GetHeader(sessiondata, textno);
            
            if (doc == null) 
            {
                sessiondata.userio.WriteLine("Texten finns inte.");
                return;
            }
            
            // Only the text's author may add a footnote; everyone else is refused before the
            // prompt appears.
            if (doc.header.author != sessiondata.user.ezid) {
                sessiondata.userio.WriteLine("Du kan bara lägga till en fotnot till dina egna texter.");
                return;
            }

            sessiondata.userio.WriteLine("Lägger till fotnot till text {0}.", textno);
            sessiondata.userio.NewLine();

            // doc.footer is passed in alongside the 70-character limit, so the current footnote is
            // presented for editing.
            string footer = sessiondata.userio.GetLine("pil", "Fotnot: ", doc.footer, 70);

            // An empty answer returns without saving, so the stored footnote stays as it was.
            if (footer == "") return;


            if (Db.SaveDocumentFooter(sessiondata, textno, footer) == 0) 
            {
                sessiondata.userio.WriteLine("Fotnoten sparad.");
            }
            else 
            {
                sessiondata.userio.WriteLine("Kunde inte spara fotnoten.");
            }
        }

        /// <summary>
        /// Sets or clears the session's "from" string, taking it from the argument or from a prompt
        /// of at most 40 characters.
        /// </summary>
        public static void cmdFrom(SessionData sessiondata)
        {
            string from = sessiondata.parameters;

            if (from == "") 
            {
                from = sessiondata.userio.GetLine("pl","Från: ",40);
            }

            // The empty test runs before trimming. Input made only of spaces therefore takes the
            // else branch: it stores an empty string and makes no activity-list update.
            if (from == "") 
            {
                sessiondata.from = "";
                sessiondata.userio.WriteLine("Nollställer från.");

                // The activity list is updated on reset only when the f_activity_updates flag is
                // not set.
                if (!sessiondata.user.Flag(User.f_activity_updates)) 
                    sessiondata.activitylist.Update("-","");
            }
            else 
            {
                // Surrounding whitespace is removed before the string is stored and echoed back.
                sessiondata.from = from.Trim();
                sessiondata.userio.WriteLine("Ändrar frånsträngen till {0}", sessiondata.from);
            }
        }               
    }
}
