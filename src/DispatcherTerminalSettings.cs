using System;

namespace RalsaTec
{
    public partial class Dispatcher
    {

        // Old terminal settings dispatcher
        public static void cmdUpdateTerminalSettingsOld(SessionData sessiondata)
        {
            IUserIO userio = sessiondata.userio;
            // "/c" anywhere in the parameters skips width, height, text width and prompt, asks
            // only for the character set, then returns before the terminal type question.
            bool defaults = sessiondata.parameters.IndexOf("/c") != -1;

            string line = "";
            string overflow = "";
            int number;

            if (!defaults)
            {
                while (true)
                {
                    string autoadjust = "nej";
                    // The current autosize value is offered as the default, so pressing Enter
                    // keeps the setting. The line is lowercased and trimmed, so whitespace alone
                    // also counts as empty and leaves the whole command.
                    if (userio.autosize)
                        autoadjust = "ja";

                    line = userio.GetLine("pil", ref overflow, "Ställ in bredd och höjd automatiskt: ", autoadjust, 5);
                    line = line.ToLower().Trim();
                    if (line == "")
                        return;

                    // The answer is matched as a prefix of "ja" or "nej", so "j" and "n" are
                    // enough. A blank answer has already returned before this check, so an empty
                    // string never reaches a prefix test.
                    if ("ja".StartsWith(line))
                    {
                        sessiondata.userio.autosize = true;
                        userio.WriteLine("Detekterad bredd och höjd: {0}x{1}", userio.width, userio.height);
                        break;
                    }
                    else if ("nej".StartsWith(line))
                    {
                        sessiondata.userio.autosize = false;
                        break;
                    }
                    else
                    {
                        userio.WriteLine("Svara JA eller NEJ");
                    }
                }

                // Width and height are asked for only when autosize is off. With autosize on, the
                // detected values are kept as they are.
                if (!userio.autosize)
                {
                    while (true)
                    {
                        line = userio.GetLine("pil", ref overflow, "Skärmbredd: ", userio.width.ToString(), 5);

                        if (line == "")
                            break;
                        try
                        {
                            number = Convert.ToInt32(line);
                        }
                        catch (Exception)
                        {
                            // Unlike the height, text width and charset loops, a non-numeric width
                            // leaves this loop instead of asking again, and the old width is kept.
                            break;
                        }

                        if (number >= 20)
                        {
                            userio.width = number;
                            break;
                        }
                        else
                        {
                            userio.WriteLine("Skärmbredden måste vara minst 20 tecken.");
                        }
                    }

                    while (true)
                    {
                        line = userio.GetLine("pil", ref overflow, "Skärmhöjd: ", userio.height.ToString(), 3);

                        if (line == "")
                            break;
                        try
                        {
                            number = Convert.ToInt32(line);
                        }
                        catch
                        {
                            // A non-numeric height asks again, while an empty answer keeps the old
                            // height.
                            continue;
                        }

                        // A height of 0 is accepted as a separate value next to 5 and above. For
                        // example 0 and 24 are stored, while 3 asks again.
                        if (number < 5 && number != 0)
                        {
                            userio.WriteLine("Skärmhöjden måste vara 0 eller minst 5.");
                        }
                        else
                        {
                            userio.height = number;
                            break;
                        }
                    }
                }

                while (true)
                {
                    userio.NewLine();
                    userio.WriteLine("Här kan du ange vilken bredd du vill ha när du läser samt skriver texter");
                    userio.WriteLine("Ange 0 om du vill använda samma bredd som skärmbredden.");
                    userio.NewLine();

                    line = userio.GetLine("pil", ref overflow, "läs- och skrivbredd: ", sessiondata.user.textwidth.ToString(), 3);
                    if (line == "")
                        break;

                    try
                    {
                        number = Convert.ToInt32(line);
                    }
                    catch
                    {
                        continue;
                    }

                    // The text width must be strictly less than the screen width. With a width of
                    // 80, the largest text width accepted is 79, and 80 is rejected.
                    if (number >= userio.width)
                    {
                        userio.NewLine();
                        userio.WriteLine("Bredden får inte överstiga terminalbredden ({0})", userio.width);
                    }
                    else if (number < 20 && number != 0)
                    {
                        userio.NewLine();
                        userio.WriteLine("Läsbredden måste vara 0 eller minst 20 tecken.");
                    }
                    else
                    {
                        sessiondata.user.textwidth = number;
                        break;
                    }
                }

                userio.NewLine();
                // Unlike the other prompts, an empty answer here is stored as is, so Enter with
                // nothing typed sets an empty prompt rather than keeping the old one.
                line = userio.GetLine("pil", ref overflow, "Prompt: ", sessiondata.user.prompt, 10);

                userio.WriteLine("Din prompt ändras till \"{0}\"", line);
                sessiondata.user.prompt = line;
            }

            while (true)
            {
                userio.NewLine();
                userio.WriteLine("Välj teckenuppsättning:");
                userio.NewLine();

                userio.WriteLine("0) Fråga vid inloggning");
                userio.WriteLine("1) ISO-8859-1");
                userio.WriteLine("2) IBM CP437");
                userio.WriteLine("3) Macintosh");
                userio.WriteLine("4) Generisk CP437");
                userio.WriteLine("5) Generisk ISO-8859-1");

                userio.NewLine();

                // Charset 99 is the stored form of menu choice 0 ("ask at login"). It is shown as
                // 0 so that the default matches the menu numbering.
                if (userio.charset == Constants.CHARSET_DETECT)
                    userio.charset = 0;

                line = userio.GetLine("pil", ref overflow, "Teckenuppsättning: ", userio.charset.ToString(), 3);
                if (line == "")
                {
                    // The shown 0 is stored as 99 again.
                    if (userio.charset == 0)
                        userio.charset = Constants.CHARSET_DETECT;
                    break;
                }

                try
                {
                    number = Convert.ToInt32(line);
                }
                catch
                {
                    continue;
                }

                if (number < 0 || number > 5)
                {
                    userio.NewLine();
                    userio.WriteLine("Felaktigt val, giltigt intervall är 0 till 5.");
                }
                else
                {
                    switch (number)
                    {
                        case 0:
                            // Choice 0 is stored as 99. Other choices are stored as their own
                            // number.
                            userio.charset = Constants.CHARSET_DETECT;
                            break;
                        case 1:
                            userio.charset = Constants.CHARSET_ISO_8859_1;
                            break;
                        case 2:
                            userio.charset = Constants.CHARSET_CP437;
                            break;
                        case 3:
                            userio.charset = Constants.CHARSET_MAC;
                            break;
                        case 4:
                            userio.charset = Constants.CHARSET_GENERIC_CP437;
                            break;
                        case 5:
                            userio.charset = Constants.CHARSET_GENERIC_ISO_8859_1;
                            break;
                        // This is never reached, because values outside 0 to 5 are rejected above.
                        default:
                            userio.WriteLine("Error: Felaktig teckenuppsättning = '{0}'", number);
                            continue;
                    }
                    // With "ask at login" (0), no charset is applied now. Only an explicit choice
                    // is passed to SetCharset.
                    if (number != 0)
                        userio.SetCharset(userio.charset, false);
                    break;
                }
            }

            // The "/c" path ends here, after the character set question.
            if (defaults)
                return;

            while (true)
            {
                userio.NewLine();
                userio.WriteLine("Välj terminaltyp:");
                userio.NewLine();

                userio.WriteLine("1) TTY");
                userio.WriteLine("2) VT100");

                userio.NewLine();

                // A stored terminal type outside 1 to 2 is reset to 1 (TTY), so the offered
                // default is always a valid menu entry.
                if (userio.terminalType < Constants.TERM_TTY || userio.terminalType > Constants.TERM_VT100)
                    userio.terminalType = Constants.TERM_TTY;

                line = userio.GetLine("pil", ref overflow, "Terminaltyp: ", userio.terminalType.ToString(), 3);
                if (line == "")
                    break;

                try
                {
                    number = Convert.ToInt32(line);
                }
                catch
                {
                    continue;
                }

                if (number < 1 || number > 2)
                {
                    userio.NewLine();
                    userio.WriteLine("Felaktigt val, giltigt intervall är 1 till 2.");
                }
                else
                {
                    switch (number)
                    {
                        case 1:
                            userio.terminalType = Constants.TERM_TTY;
                            // A valid choice returns from the whole method, because this is the
                            // last question.
                            return;
                        case 2:
                            userio.terminalType = Constants.TERM_VT100;
                            return;
                        // This is never reached, because the range check above allows only 1 and
                        // 2.
                        default:
                            userio.WriteLine("Error: Felaktig terminaltyp = '{0}'", number);
                            continue;
                    }
                }
            }
        }

        // New terminal settings dispatcher
        public static void cmdUpdateTerminalSettings(SessionData sessiondata)
        {
            IUserIO userio = sessiondata.userio;
            string line = "";
            int number;
            bool done = false;

            // The menu repeats after each change. Only an empty answer at the "Välj 1-5" prompt
            // leaves the command.
            while (!done)
            {
                userio.WriteLine("Terminalinställningar:");
                userio.NewLine();

                if (userio.autosize)
                {
                    userio.WriteLine("1. Terminalbredd och höjd: {0}x{1} (autodetekterad)",
                        userio.width, userio.height);
                }
                else
                {
                    userio.WriteLine("1. Terminalbredd och skärmhöjd: ({0}x{1})",
                        userio.width, userio.height);
                }
                userio.WriteLine("2. Läs- och skrivbredd: {0}{1}",
                    sessiondata.user.textwidth,
                    sessiondata.user.textwidth == 0 ? " (samma som terminalbredd)" : "");
                userio.WriteLine("3. Teckenuppsättning: {0}", Util.charsetToString(userio.charset));
                userio.WriteLine("4. Terminaltyp: {0}",
                    (userio.terminalType == Constants.TERM_VT100) ? "VT100" : "TTY");
                userio.WriteLine("5. Färgschema");
                userio.NewLine();

                // Input is limited to one character, so only the choices 1 to 5 can be typed.
                line = userio.GetLine("pl", "Välj 1-5: ", 1);
                if (line == "")
                    return;
                userio.NewLine();

                switch (line.Trim())
                {
                    case "1":
                        // Answering yes turns on autosize and skips the width and height
                        // questions. The current autosize value is the default.
                        if (Util.GetYesNo(sessiondata,
                                "Ställ in terminalbredd och höjd automatiskt?",
                                userio.autosize))
                        {
                            userio.autosize = true;
                            break;
                        }

                        userio.autosize = false;
                        while (true)
                        {
                            line = userio.GetLine("pil", "Terminalbredd: ",
                                userio.width.ToString(), 3);
                            try
                            {
                                number = Convert.ToInt32(line);
                            }
                            catch (Exception)
                            {
                                // -1 marks input that is not a number. It fails every range check
                                // below, so the user is asked again and there is no way out of the
                                // loop without a valid value.
                                number = -1;
                            }
                            // Width is limited to 20 to 256 here. The old dispatcher has no upper
                            // limit.
                            if (number >= 20 && number <= 256)
                                break;
                            userio.WriteLine(
                                "Felaktigt värde. Giltigt värde är 20 till 256.");
                        }
                        userio.width = number;

                        while (true)
                        {
                            line = userio.GetLine("pil", "Terminalhöjd: ",
                                userio.height.ToString(), 3);
                            try
                            {
                                number = Convert.ToInt32(line);
                            }
                            catch (Exception)
                            {
                                number = -1;
                            }
                            // Height 0 is allowed here, as in the old dispatcher, but the upper
                            // limit is 256.
                            if (number >= 0 && number <= 256)
                                break;
                            userio.WriteLine(
                                "Felaktigt värde. Giltigt värde är 0 till 256.");
                        }
                        userio.height = number;
                        break;

                    case "2":
                        userio.WriteLine("Här kan du ange om du vill att texter ska radbrytas vid en viss bredd");
                        userio.WriteLine("när du läser och skriver texter. Om du vill använda samma bredd som");
                        userio.WriteLine("inställningen terminalbredd anger du 0 i bredd.");
                        userio.NewLine();

                        while (true)
                        {
                            line = userio.GetLine("pil", "Läs- och skrivbredd: ",
                                sessiondata.user.textwidth.ToString(), 3);
                            try
                            {
                                number = Convert.ToInt32(line);
                            }
                            catch (Exception)
                            {
                                number = -1;
                            }
                            // Unlike the old dispatcher, the text width is not checked against the
                            // terminal width, only against 0 or 20 to 256.
                            if ((number >= 20 && number <= 256) || number == 0)
                                break;
                            userio.WriteLine("Felaktig värde. Giltigtiga värden är 0 eller intervallet 20 till 256.");
                        }
                        sessiondata.user.textwidth = number;
                        break;

                    case "3":
                        userio.WriteLine("Välj teckenuppsättning:");
                        userio.NewLine();

                        userio.WriteLine("0) Fråga vid inloggning");
                        userio.WriteLine("1) ISO-8859-1");
                        userio.WriteLine("2) IBM CP437");
                        userio.WriteLine("3) Macintosh");
                        userio.WriteLine("4) Generisk CP437");
                        userio.WriteLine("5) Generisk ISO-8859-1");
                        // This menu adds choice 6, which the old dispatcher does not offer.
                        userio.WriteLine("6) Norsk ISO-8859-1");

                        userio.NewLine();

                        // 99 ("ask at login") is shown as 0, the same as in the old dispatcher.
                        if (userio.charset == Constants.CHARSET_DETECT)
                            userio.charset = 0;

                        while (true)
                        {
                            line = userio.GetLine("pil", "Teckenuppsättning: ",
                                userio.charset.ToString(), 3);
                            try
                            {
                                number = Convert.ToInt32(line);
                            }
                            catch (Exception)
                            {
                                number = -1;
                            }

                            switch (number)
                            {
                                case 0:
                                    userio.charset = Constants.CHARSET_DETECT;
                                    break;
                                case 1:
                                    userio.charset = Constants.CHARSET_ISO_8859_1;
                                    break;
                                case 2:
                                    userio.charset = Constants.CHARSET_CP437;
                                    break;
                                case 3:
                                    userio.charset = Constants.CHARSET_MAC;
                                    break;
                                case 4:
                                    userio.charset = Constants.CHARSET_GENERIC_CP437;
                                    break;
                                case 5:
                                    userio.charset = Constants.CHARSET_GENERIC_ISO_8859_1;
                                    break;
                                case 6:
                                    userio.charset = Constants.CHARSET_NORWEIGAN_ISO_8859_1;
                                    break;
                            }
                            // The range check comes after the switch, so an invalid value leaves
                            // the charset unchanged and the user is asked again.
                            if (number >= 0 && number <= 6)
                                break;
                            userio.WriteLine("Felaktig värde. Giltigt värde är 0 till 6.");
                        }
                        // For "ask at login", the charset is detected now with Term.DetectCharset
                        // instead of being left for the next login.
                        if (userio.charset != Constants.CHARSET_DETECT)
                        {
                            userio.SetCharset(userio.charset, false);
                        }
                        else
                        {
                            // Use auto-detect character set.
                            userio.NewLine();
                            Term.DetectCharset(userio);
                        }
                        break;

                    case "4":
                        userio.WriteLine("Välj terminaltyp:");
                        userio.NewLine();

                        userio.WriteLine("1) TTY");
                        userio.WriteLine("2) VT100");

                        userio.NewLine();

                        while (true)
                        {
                            line = userio.GetLine("pil", "Terminaltyp: ",
                                userio.terminalType.ToString(), 3);
                            try
                            {
                                number = Convert.ToInt32(line);
                            }
                            catch (Exception)
                            {
                                number = -1;
                            }
                            if (number >= 1 && number <= 2)
                                break;
                            userio.WriteLine("Felaktigt värde. Giltiga värden är 1 eller 2.");
                        }
                        switch (number)
                        {
                            case 1:
                                userio.terminalType = Constants.TERM_TTY;
                                break;
                            case 2:
                                userio.terminalType = Constants.TERM_VT100;
                                break;
                            // This is never reached, because the loop above lets through only 1 or
                            // 2.
                            default:
                                userio.WriteLine("Felaktig terminaltyp.");
                                break;
                        }
                        break;

                    case "5":
                        // Colorscheme
                        cmdChangeColorscheme(sessiondata);
                        break;

                    default:
                        userio.WriteLine("Felaktigt val. Giltigt intervall är 1-5.");
                        break;
                }
                userio.NewLine();
            }
        }

        // Update user settings (contact data)
        public static void cmdUpdateUserSettings(SessionData sessiondata)
        {
            IUserIO userio = sessiondata.userio;
            string line;

            // Each field is offered with its current value as the default and stored exactly as
            // returned, up to 60 characters. The user is saved once, after all fields have been
            // answered.
            line = userio.GetLine("pil", "Adress1: ", sessiondata.user.address1, 60);
            sessiondata.user.address1 = line;

            line = userio.GetLine("pil", "Adress2: ", sessiondata.user.address2, 60);
            sessiondata.user.address2 = line;

            line = userio.GetLine("pil", "Adress3: ", sessiondata.user.address3, 60);
            sessiondata.user.address3 = line;

            line = userio.GetLine("pil", "Adress4: ", sessiondata.user.address4, 60);
            sessiondata.user.address4 = line;

            line = userio.GetLine("pil", "Telefon1: ", sessiondata.user.phone1, 60);
            sessiondata.user.phone1 = line;

            line = userio.GetLine("pil", "Telefon2: ", sessiondata.user.phone2, 60);
            sessiondata.user.phone2 = line;

            line = userio.GetLine("pil", "Telefon3: ", sessiondata.user.phone3, 60);
            sessiondata.user.phone3 = line;

            line = userio.GetLine("pil", "Email1: ", sessiondata.user.email1, 60);
            sessiondata.user.email1 = line;

            line = userio.GetLine("pil", "Email2: ", sessiondata.user.email2, 60);
            sessiondata.user.email2 = line;

            line = userio.GetLine("pil", "Hemsida: ", sessiondata.user.homepage, 60);
            sessiondata.user.homepage = line;

            line = userio.GetLine("pil", "Organisation: ", sessiondata.user.organisation, 60);
            sessiondata.user.organisation = line;

            // If a question is interrupted before this call, the fields changed so far stay in
            // memory but are not saved.
            Db.SaveUser(sessiondata);
        }

        public static void cmdVersion(SessionData sessiondata)
        {
            IUserIO userio = sessiondata.userio;

            userio.WriteLine("{0} ({1})",
                Constants.Version,
                Config.SystemName
            );
            // The parameters are searched as plain substrings, so several of "sid", "info", "stat"
            // and "sys" can be combined in one argument. The blank line is printed before any of
            // those sections when parameters are present.
            if (sessiondata.parameters != "")
                userio.NewLine();

            if (sessiondata.parameters.IndexOf("sid") >= 0)
            {
                userio.WriteLine("  Din sessionsnyckel är : " +
                    sessiondata.sessionId);
                userio.NewLine();
            }

            if (sessiondata.parameters.IndexOf("info") >= 0)
            {
                userio.WriteLine("  Notify poll counter   : {0}",
                    sessiondata.activitylist.checkercounter);
                userio.WriteLine("  Update poll counter   : {0}",
                    sessiondata.activitylist.updatercounter);
                userio.WriteLine("  Highest keylist size  : {0}",
                    sessiondata.activitylist.highestkeylistsize);
                userio.WriteLine("  Current keylist size  : {0}",
                    sessiondata.activitylist.keylistsize);

                userio.NewLine();
                userio.WriteLine("  Cached conferences    : {0}",
                    sessiondata.globalDbCache.conferences.Count);
                userio.WriteLine("  Cached sessiondats    : {0}",
                    SessionCache.Count());


                userio.NewLine();
                userio.WriteLine("  Random numbers        : {0}",
                    Rand.getInstance().getRandomNumbersGenerated());

                // The conference TTL, fuzzy and reload figures are the cache constants, printed as
                // they are.
                userio.NewLine();
                userio.WriteLine("  Conference TTL        : {0} seconds",
                    Constants.CONFERENCE_CACHE_TTL);

                userio.WriteLine("  Conference Fuzzy      : {0} seconds",
                    Constants.CONFERENCE_CACHE_FUZZY);

                userio.WriteLine("  Conference Reload     : {0}",
                    Constants.CONFERENCE_CACHE_RELOAD_LIMIT);
                userio.NewLine();
            }

            // Statistics
            if (sessiondata.parameters.IndexOf("stat") >= 0)
            {
                userio.WriteLine("  doccache Hits         : {0}",
                    sessiondata.doccacheHits);
                userio.WriteLine("  doccache Misses       : {0}",
                    sessiondata.doccacheMisses);
                userio.WriteLine("  confcache Hits        : {0}",
                    sessiondata.globalDbCache.confCacheHits);
                userio.WriteLine("  confcache Misses      : {0}",
                    sessiondata.globalDbCache.confCacheMisses);
                userio.WriteLine("  unreadlistCacheHits   : {0}",
                    sessiondata.unreadlistCacheHits);
                userio.WriteLine("  unreadlistCacheMisses : {0}",
                    sessiondata.unreadlistCacheMisses);
                userio.WriteLine("  activityCacheHits     : {0}",
                    sessiondata.globalDbCache.vilkacachehits);
                userio.WriteLine("  activityCacheMisses   : {0}",
                    sessiondata.globalDbCache.vilkacachemisses);

                userio.NewLine();
            }

            // System info
            if (sessiondata.parameters.IndexOf("sys") >= 0)
            {
                // Environment.TickCount is milliseconds since the machine started, as a signed
                // 32-bit value, so the uptime wraps after about 24.9 days. For example 93784000 ms
                // gives 1 day, 2 hours, 3 minutes, 4 seconds.
                long uptime = System.Environment.TickCount / 1000;
                long ut_mins = uptime / 60;
                uptime %= 60;
                long ut_hours = ut_mins / 60;
                ut_mins %= 60;
                long ut_days = ut_hours / 24;
                ut_hours %= 24;

                string ut_string = ut_hours + " hours, " + ut_mins + " minutes, " + uptime + " seconds";
                // "day" is singular for exactly one day, and days are left out entirely when there
                // are none.
                if (ut_days == 1)
                {
                    ut_string = "1 day, " + ut_string;
                }
                if (ut_days > 1)
                {
                    ut_string = ut_days + " days, " + ut_string;
                }

                // This is the start time of this process, unlike the uptime above, which is for
                // the machine.
                userio.WriteLine("  TelnetServer started  : " +
                    System.Diagnostics.Process.GetCurrentProcess().StartTime);
                // The automatic shutdown line is printed only when the setting is neither null nor
                // empty.
                if (Config.AutomaticShutdown != null && Config.AutomaticShutdown != "")
                {
                    userio.WriteLine("  Automatic shutdown    : " +
                        Config.AutomaticShutdown);
                }
                userio.WriteLine("  Operating System      : " +
                    System.Environment.OSVersion.ToString());
                // Environment.Version is the runtime version, not the assembly's own version.
                userio.WriteLine("  Assembly Version      : " +
                    System.Environment.Version.ToString());
                userio.WriteLine("  Machine Name          : " +
                    System.Environment.MachineName);
                userio.WriteLine("  Machine Uptime        : " +
                    ut_string);
                userio.WriteLine("  Paged Memory          : " +
                    (System.Diagnostics.Process.GetCurrentProcess().PagedMemorySize64 / 1024) + "K");
                userio.WriteLine("  Peak Paged Memory     : " +
                    (System.Diagnostics.Process.GetCurrentProcess().PeakPagedMemorySize64 / 1024) + "K");
                userio.WriteLine("  Max Virtual Memory    : " +
                    (System.Diagnostics.Process.GetCurrentProcess().PeakVirtualMemorySize64 / 1024) + "K");
                userio.WriteLine("  Working Set           : " +
                    (System.Environment.WorkingSet / 1024) + "K");
                userio.WriteLine("  Peak Working Set      : " +
                    (System.Diagnostics.Process.GetCurrentProcess().PeakWorkingSet64 / 1024) + "K");

                userio.WriteLine("  GC Memory             : " +
                    (System.GC.GetTotalMemory(false) / 1024) + "K");
            }
            return;
        }

        /*
				 *************************************************************
				 * cmdWhere.cs
				 *************************************************************
				 * void cmd_where()
				 * Läser reda på hur många olästa som finns i aktuellt möte
				 * (i)
				 **************************************************************
		*/
        public static void cmdWhere(SessionData sessiondata)
        {
            string currentconf = sessiondata.currentconf;
            IUserIO userio = sessiondata.userio;
            int unreads;
            int docs;

            Conference conf = Db.GetConference(sessiondata, currentconf);
            // If the current conference cannot be loaded, only an error message is printed.
            if (conf == null)
            {
                userio.WriteLine("Kunde inte hämta mötet.");
                return;
            }

            string parent = conf.parent;

            string parentName = Db.NameFromId(sessiondata, parent, true);
            docs = Db.GetDocCount(sessiondata, currentconf);
            unreads = Db.GetUnreadCount(sessiondata, currentconf);
            // The freshly counted number of unread texts is written back, so the stored count is
            // updated every time this command runs.
            Db.SetUnreadCount(sessiondata, currentconf, unreads);

            // When f_short_where is set, a short form is printed: the conference name, the unread
            // count and the membership note, without colours, the parent conference or the text
            // count.
            if (sessiondata.user.Flag(User.f_short_where))
            {
                userio.WriteLine(Db.NameFromId(sessiondata, currentconf, true));
                // 0 and 1 get worded sentences. Other counts are printed as digits.
                switch (unreads)
                {
                    case 0:
                        userio.WriteLine("Inga olästa texter.");
                        break;
                    case 1:
                        userio.WriteLine("En oläst text.");
                        break;
                    default:
                        userio.WriteLine(unreads.ToString() + " olästa texter.");
                        break;
                }
                if (!Util.IsMember(sessiondata, sessiondata.currentconf))
                {
                    userio.WriteLine("Du är inte medlem i mötet.");
                }

                return;
            }

            userio.Write("Du befinner dig i ");
            // COLOR_NORMAL_HILIGHT highlights the conference name, and COLOR_NORMAL_TEXT is set
            // again after it for the rest of the line.
            Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_NORMAL_HILIGHT));
            userio.Write(Db.NameFromId(sessiondata, currentconf, true));
            Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_NORMAL_TEXT));

            // An empty parent means the conference is at the top level, so the "under ..." part is
            // left out.
            if (parent == "")
            {
                userio.WriteLine(".");
            }
            else
            {
                userio.WriteLine(", under {0}.", parentName);
            }

            // Displaying the amount of texts in the conference.
            if (docs == 1)
            {
                userio.Write("Det finns en text i mötet. ");
            }
            else
            {
                userio.Write("Det finns {0} texter i mötet. ",
                    Util.IntToString(sessiondata, docs));
            }

            // Displaying the amount of unread texts.
            if (unreads == 1)
            {
                userio.WriteLine("Du har en oläst text.");
            }
            else
            {
                userio.WriteLine("Du har {0} olästa texter.", Util.IntToString(sessiondata, unreads));
            }

            // Message if you are not a member of the conference
            if (!Util.IsMember(sessiondata, sessiondata.currentconf))
            {
                userio.WriteLine("Du är inte medlem i mötet.");
            }
        }
    }
}
