/*
 * Static helpers for one terminal conference session. They ask yes/no questions, build the
 * coloured prompt, and count unread documents through Db. They also match wildcards and word
 * prefixes, wrap and trim text, and format dates, counts, time spans and access masks. Other jobs
 * are converting arrays to and from comma-separated strings, sorting conference and activity lists
 * in place, and appending to log files. Most methods read the user, userio and history of the
 * SessionData passed in, and none keeps state of its own. Wordwrap is the line breaker behind
 * WordwrapMessages and NiceWriteStringArrayList, and StringToInt parses numbers for
 * GetNumericalParameter and parseDocumentNumber.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;

namespace RalsaTec
{
	/// <summary>
	/// Holds only static methods and constants, so it is never instantiated for its state; every
	/// per-session value arrives through a SessionData, User or array argument.
	/// </summary>
	public class Util
    {
        /// <summary>
        /// Format codes for NiceWriteDate. DATE_FMT_SHORT has no case there, so passing it yields
        /// the default text "Illegal date format".
        /// </summary>
        public const int DATE_FMT_SHORT = 1;
        public const int DATE_FMT_LONG = 2;
        public const int DATE_FMT_SMART = 3;
        public const int DATE_FMT_DATE = 4;
        public const int DATE_FMT_SHORT_DATE = 5;
        public const int DATE_FMT_LONG_WITHOUT_SECONDS = 6;
        /// <summary>
        /// Uses the "ffff" pattern, which prints four fractional-second digits (tenths of a
        /// millisecond), not three.
        /// </summary>
        public const int DATE_FMT_LONG_WITH_MILLISECONDS = 7;

        /// <summary>
        /// Counts the pieces of a comma-separated string as commas plus one, so "a,,b" gives 3 and
        /// a string with no comma gives 1.
        /// </summary>
        public static int countCommaSeparatedString(string s)
        {
            // Null and empty both count as zero pieces, unlike Split, which would return one empty
            // piece.
            if (s == null || s.Length == 0) return 0;
            int n = 1;
            foreach (char ch in s)
            {
                if (ch == ',') ++n;
            }
            return n;
        }

        /// <summary>
        /// Same as the full overload with printCR set, so GetLine receives the "lm" option string.
        /// </summary>
        public static bool getPrompt(SessionData sessiondata, string prompt, string positive, string negative, bool def)
        {
            return getPrompt(sessiondata, prompt, positive, negative, def, true);
        }

        /// <summary>
        /// The answer defaults to the negative choice when the user just presses return.
        /// </summary>
        public static bool getPrompt(SessionData sessiondata, string prompt, string positive, string negative)
        {
            return getPrompt(sessiondata, prompt, positive, negative, false, true);
        }

        /// <summary>
        /// Divides as float and prints with no decimals, so 2 of 3 gives "67%". A zero val2 is
        /// replaced by 1, so 5 of 0 gives "500%" instead of dividing by zero.
        /// </summary>
        public static string calcPercentage(long val1, long val2)
        {
            return string.Format("{0:F0}%", ((float)val1 / (val2 == 0 ? 1 : val2)) * 100);
        }

        /// <summary>
        /// Writes the prompt with both choices in parentheses, reads one line and turns it into a
        /// bool. An empty answer returns def, and any other answer is true only if it starts
        /// positive.
        /// </summary>
        public static bool getPrompt(SessionData sessiondata, string prompt, string positive, string negative, bool def, bool printCR)
        {
            sessiondata.userio.Write(prompt + "(");
            // The default choice is shown in upper case and the other in lower case, e.g.
            // "(JA/nej)" when def is true.
            if (def)
                sessiondata.userio.Write("{0}/{1}", positive.ToUpper(), negative.ToLower());
            else
                sessiondata.userio.Write("{0}/{1}", positive.ToLower(), negative.ToUpper());

            sessiondata.userio.Write(") ");
            // printCR selects between the two option strings handed to GetLine, "lm" when true and
            // "l#m" when false.
            string options = printCR ? "lm" : "l#m";
            // The input length is capped at the longer of the two choice words, so answers longer
            // than either are cut off by GetLine.
            string answer =
                sessiondata.userio.GetLine(options, (positive.Length > negative.Length ?
                positive.Length : negative.Length));
            // Pressing return with no text keeps the default answer.
            if (answer == "")
                return def;
            // Case-insensitive prefix test against the positive word only, so with "ja" the
            // answers "j" and "JA" give true. Anything else, including text that matches neither
            // word, gives false.
            if (positive.ToLower().StartsWith(answer.ToLower()))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Concatenates the prompt colour code, the prompt text, the extra colour code and the
        /// per-user suffix from CustomUserPrompt, in that order.
        /// </summary>
        public static string buildPrompt(SessionData sessiondata, string prompt)
        {
            return string.Format("{0}{1}{2}{3}", Term.getColor(sessiondata, sessiondata.user.colors.get(ColorType.PROMPT_COLOR)),
                prompt, Term.getColor(sessiondata, sessiondata.user.colors.get(ColorType.PROMPT_EXTRA_COLOR)),
                    CustomUserPrompt(sessiondata));
        }
        
        /// <summary>
        /// Builds the tail of the prompt. It adds an unread count such as " [5]" when the user's
        /// flag asks for it, then the running timer in parentheses, then the user's own prompt
        /// text.
        /// </summary>
        public static string CustomUserPrompt(SessionData sessiondata)
        {
            string userprompt = "";
            if (sessiondata.user.Flag(UserFlags.AVISERING_I_PROMPTEN))
            {
                // The count is for the current conference only, and zero adds nothing.
                int unread = Db.GetUnreadCount(sessiondata, sessiondata.currentconf);
                if (unread > 0)
                    userprompt = " [" + unread + "]";
            }
            // The timer text is shown only while the timer is running.
            if (sessiondata.timer.IsRunning())
                userprompt += " (" + sessiondata.timer.ToString() + ")";
            userprompt += sessiondata.user.prompt;
            return userprompt;
        }

        /// <summary>
        /// Document total for the conference the session is currently in.
        /// </summary>
        public static int getTotalDocumentsOfCurrentConf(SessionData sessiondata)
        {
            return Db.GetDocCount(sessiondata, sessiondata.currentconf);
        }

        /// <summary>
        /// Same unread count that CustomUserPrompt shows in the prompt.
        /// </summary>
        public static int getTotalUnreadDocumentsOfCurrentConf(SessionData sessiondata)
        {
            return Db.GetUnreadCount(sessiondata, sessiondata.currentconf);
        }

        /// <summary>
        /// Sums the unread counts over every conference in the user's member list.
        /// </summary>
        public static int getTotalUnreadDocuments(SessionData sessiondata)
        {
            int unread = 0;

            foreach (string conf in sessiondata.user.members)
            {
                int n = Db.GetUnreadCount(sessiondata, conf);
                // Only positive counts are added, so zero or negative results from Db never lower
                // the total.
                if (n > 0)
                    unread += n;
            }

            return unread;
        }

        /**
		 * GetYesNo, visar en fråga, <b>prompt</b>, och returnerar ett true/false beroende på
		 * hur användaren svarande, ja eller nej.
		 * @param prompt prompten som ska visas för användaren.
		 * @param def defaultvärdet som ska returneras om användaren endast trycker <b>Ångra</b>.
		 * @return true om användaren svarade <b>ja</b> och false om användaren svarade <b>nej</b>
		 */
        public static bool GetYesNo(SessionData sessiondata, string prompt, bool def)
        {
            // Loops until the answer is empty, a prefix of "ja" or a prefix of "nej"; it never
            // returns on other input.
            while (true)
            {
                sessiondata.userio.Write(prompt + " (");
                if (def)
                    sessiondata.userio.Write("ja) : ");
                else
                    sessiondata.userio.Write("nej) : ");

                // Reads at most three characters, enough for "nej", then trims and lowercases so "
                // JA " counts as "ja". Whitespace alone becomes empty and returns def.
                string res = sessiondata.userio.GetLine(3).Trim().ToLower();
                if (res == "")
                    return def;
                // "ja" is tested first; "j" and "ja" give true, while "n", "ne" and "nej" reach
                // the next test and give false.
                if ("ja".StartsWith(res))
                {
                    return true;
                }
                if ("nej".StartsWith(res))
                {
                    return false;
                }
                // Users with this flag get no error line, only the repeated prompt.
                if (!sessiondata.user.Flag(UserFlags.STUMMAD_PROMPT))
                {
                    sessiondata.userio.WriteLine("Ogiltig inmatning. Svara JA eller NEJ.");
                }
            }

        }

        /// <summary>
        /// True when ezid is found in the session's awaitconferencelist.
        /// </summary>
        public static bool isAwaitedConference(SessionData sessiondata, string ezid)
        {
            if (sessiondata.awaitconferencelist.IndexOf(ezid) != -1)
                return true;
            return false;
        }

        /**
		 * Checks if <b>ezid</b> is logged on.
		 * @param sessiondata sessionen som denna gäller.
		 * @param ezid is the user eznr to check
		 * @return if user is logged on, returns a positive number indicating how long this user has
		 * been logged on; otherwise, 0 is returned.
		 */
        public static long isUserLoggedOn(SessionData sessiondata, string ezid)
        {

            // Duplicates are collapsed first, so the value returned comes from the entry with the
            // lowest idle time among non-chat entries for this user.
            ActivityEntry[] activ = removeDuplicateUsersFromActivityList(Db.GetOnlineUsers(sessiondata, true));
            if (activ == null)
                return 0;
            foreach (ActivityEntry act in activ)
            {
                // Returns the loggedon value of the first matching entry, which may itself be
                // zero.
                if (act.userid == ezid)
                {
                    return act.loggedon;
                }
            }
            return 0;
        }

        /**
		 * Checks if <b>ezid</b> is a user.
		 * @param sessiondata sessionen som denna gäller.
		 * @param ezid är användaren som ska kollas.
		 * @return true om användaren finns i användartabellen, annars returneras false;
		 */
        public static bool isUser(SessionData sessiondata, string ezid)
        {
            // Linear scan of the full user name list from Db, comparing ezid values exactly.
            ParseItem[] list = Db.GetUserNames(sessiondata);
            if (list == null)
                return false;

            foreach (ParseItem item in list)
            {
                if (item.ezid == ezid)
                    return true;
            }
            return false;
        }

        /**
		 * Checks, rather primitive, if string <b>s</b> is an SMTP address.
		 */
        public static bool isSMTP(string s)
        {
            // True when the string contains both '@' and '.' anywhere, in any order, so "a.b@c"
            // also passes.
            if (s.IndexOf("@") != -1 && s.IndexOf(".") != -1)
                return true;
            return false;
        }

        /// <summary>
        /// Only the ASCII space counts; tabs and line breaks return false.
        /// </summary>
        public static bool isWhitespace(char ch)
        {
            switch (ch)
            {
                case ' ':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Space and hyphen are the only characters Wordwrap may break after.
        /// </summary>
        public static bool isWrapChar(char ch)
        {
            switch (ch)
            {
                case ' ':
                case '-':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Deletes each filter whose creation time plus days is before now and tells the user which
        /// one is being deleted. With days 7, a filter created ten days ago is removed and one
        /// created three days ago is kept.
        /// </summary>
        public static void RemoveOldFilters(SessionData sessiondata, int days)
        {
            if (sessiondata == null || sessiondata.user == null || sessiondata.user.filtermanager == null)
                return;
            FilterManager fm = sessiondata.user.filtermanager;
            System.DateTime now = System.DateTime.Now;
            // Removing at i shifts the following filter down into slot i, so i steps back to
            // check it. GetFilterAsString and Remove count from 1.
            for (int i = 0; i < fm.Count(); ++i)
            {
                Filter f = fm.Get(i);
                // The age limit is measured from the filter's own created time, so the cutoff
                // differs per filter.
                System.DateTime okBefore = f.created.AddDays(days);
                if (now > okBefore)
                {
                    string s = fm.GetFilterAsString(i + 1);
                    sessiondata.userio.WriteLine("Följande filter raderas nu för att det blivit för gammalt: " + s);
                    fm.Remove(i + 1);
                    --i;
                }
            }
        }

        /**
		 * KillThread(), kill a thread. More "aggressive" than just using Abort(). Calls Abort() up to
		 * five times, and if the thread does not die then Interrupt() is called and the thread is
		 * checked up to five more times.
		 * @param tid the thread object to kill.
		 * @param sleep (in ms) how long to sleep between Abort()/Interrupt() calls.
		 * @return true if thread is successfully killed, false otherwise.
		 */
        public static bool KillThread(Thread tid, int sleep)
        {
            // A thread that is not alive on entry falls through to false, the same result as a
            // thread that survives both phases.
            int n = 0;
            if (tid.IsAlive)
            {
                while (n < 5)
                {
                    // IsAlive is checked right after each Abort, before sleeping, so a thread that
                    // stops at once costs no sleep.
                    tid.Abort();
                    if (!tid.IsAlive)
                        return true;
                    Thread.Sleep(sleep);
                    ++n;
                }
                if (n >= 5)
                {
                    n = 0;
                    // Interrupt is called once; the following loop only polls IsAlive up to five
                    // more times.
                    tid.Interrupt();
                    while (n < 5)
                    {
                        if (!tid.IsAlive)
                            return true;
                        Thread.Sleep(sleep);
                        ++n;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Formats the absolute gap between two times as seconds with one decimal and a comma
        /// separator.
        /// </summary>
        public static string TimeDiffString(DateTime t0, DateTime t1)
        {
            long diff = t1.ToFileTime() - t0.ToFileTime();
            // ToFileTime counts 100-nanosecond units, so dividing by 1,000,000 yields tenths of a
            // second; a 2.5 second gap becomes 25 and prints "2,5".
            diff /= 1000000;
            if (diff < 0)
                diff = -diff;
            // The integer division truncates, so 2.58 seconds also prints "2,5".
            return string.Format("{0},{1}", (diff / 10), (diff % 10));
        }

        /// <summary>
        /// Signed whole seconds from t0 to t1, negative when t1 is earlier.
        /// </summary>
        public static int TimeDiffInSeconds(DateTime t0, DateTime t1)
        {
            try
            {
                // 10,000,000 file-time units make one second; ToFileTime throws
                // ArgumentOutOfRangeException for times it cannot represent, which is mapped to 0.
                return (int)((t1.ToFileTime() - t0.ToFileTime()) / 10000000L);
            }
            catch (System.ArgumentOutOfRangeException)
            {
                return 0;
            }
        }
        /**
		 * WildMatch, pattern matching.
		 * 
		 * @param templ is the wildcard pattern. May contain * and ?
		 * @param str is the matching string.
		 * @return true if a match, false otherwise.
		 */
        public static bool WildMatch(string templ, string str)
        {
            // Matches str against a pattern where '?' takes one character and '*' takes any run.
            // The first loop consumes equal characters and single '?' marks until a mismatch or a
            // '*'.
            int i = 0;
            int j = 0;
            int tl = templ.Length;
            int sl = str.Length;
            while (true)
            {
                // Advances both indexes over identical characters; a '*' in the pattern stops this
                // because it does not equal the text character.
                while (i < tl && j < sl && templ[i] == str[j])
                {
                    ++i; ++j;
                }
                // Leaves the loop unless the pattern is at a '?'.
                if (i >= tl || templ[i] != '?')
                    break;
                ++i;
                // A '?' past the end of the text consumes nothing, so "ab?" matches "ab".
                if (j < sl)
                    ++j;
            }
            // At a '*', the rest is tried recursively; without a '*', both strings must have been
            // used up exactly.
            if (i < tl && templ[i] == '*')
            {
                // Skips a run of '*' and '?' together, so '?' marks after a '*' do not require
                // characters of their own.
                while (i < tl && (templ[i] == '*' || templ[i] == '?'))
                    ++i;
                // A pattern ending in '*' matches whatever text is left.
                if (i == tl)
                    return true;
                do
                {
                    // Tries each text position holding the next literal pattern character and
                    // matches the remainders after it. For "a*c" against "abc", 'b' is skipped,
                    // 'c' matches and the empty remainders succeed.
                    if (j < sl && i < tl && str[j] == templ[i])
                    {
                        if (WildMatch(templ.Substring(i + 1), str.Substring(j + 1)))
                        {
                            return true;
                        }
                    }
                } while (++j < sl);
                return false;
            }
            else if (i != tl || j != sl)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Splits s in place so it fits width, returning the overflow in remainder. A string of
        /// width characters or fewer is left alone with an empty remainder.
        /// </summary>
        public static void Wordwrap(ref string s, out string remainder, int width)
        {
            int pos = 0;
            int len = s.Length;
            if (len <= width)
            {
                remainder = "";
                return;
            }
            // The search for a break goes back at most width/5 positions from width. With width
            // 20, positions 20, 19, 18 and 17 are tried.
            int limit = width / 5;
            for (pos = width; pos > 0 && ((width - pos) < limit); --pos)
            {
                // A break character at pos ends the search. A hyphen right after '(' or ':' does
                // not count as one, so the scan moves on.
                if (pos > 0 && isWrapChar(s[pos]))
                {
                    char ch0 = s[pos];
                    char ch1 = s[pos - 1];
                    if (ch0 != '-' || (ch1 != '(' && ch1 != ':'))
                        break;
                }
            }
            // The cut falls after the break character, so a hyphen stays on the first line. If
            // nothing is found the loop ends at width-limit, giving 17 characters for width 20.
            ++pos;
            remainder = s.Substring(pos, len - pos);
            // TrimEnd with an empty array strips trailing white space, dropping the space the line
            // broke at. For "hello world foo bar baz" at width 20 the result is "hello world foo
            // bar" with remainder "baz".
            s = s.Remove(pos, len - pos).TrimEnd(new char[] { });
        }

        /// <summary>
        /// Three-pass wrapper that looks for a break only between width-1 and just above three
        /// fifths of width. With width 10, indexes 9, 8 and 7 are checked.
        /// </summary>
        public static void WordwrapOldWordWrap(ref string s, out string remainder, int width)
        {
            if ((s.Length <= width))
            {
                remainder = "";
                return;
            }
            string newstr;

            // First preference is a space, which is dropped from both halves.
            for (int i = (width - 1); i > ((width * 3) / 5); --i)
            {
                if (s[i] == ' ')
                {
                    newstr = s.Substring(0, i);
                    remainder = s.Remove(0, i + 1);
                    s = newstr;
                    return;
                }
            }

            // Next a '/' or ':'. The character starts the remainder, so it moves to the next line.
            for (int i = (width - 1); i > ((width * 3) / 5); --i)
            {
                if (s[i] == '/' || s[i] == ':')
                {
                    newstr = s.Substring(0, i);
                    remainder = s.Remove(0, i);
                    s = newstr;
                    return;
                }
            }

            // Then a hyphen not right after '(' or ':', which also moves to the next line.
            for (int i = (width - 1); i > ((width * 3) / 5); --i)
            {
                if ((s[i] == '-') && (s[i - 1] != '(') && (s[i - 1] != ':'))
                {
                    newstr = s.Substring(0, i);
                    remainder = s.Remove(0, i);
                    s = newstr;
                    return;
                }
            }

            // With no break found the string is cut hard at exactly width characters.
            newstr = s.Substring(0, width);
            remainder = s.Remove(0, width);
            s = newstr;
        }

        /// <summary>
        /// Wraps a chat-style message. The first line uses the full width and later lines are
        /// indented by the width of the name plus its separator, so text lines up under the
        /// message: "name skriker: " for a yell, "name: " for a say, otherwise "name ".
        /// </summary>
        public static string WordwrapMessages(string username,
				string s, int width, int type)
        {
            // The indent is the username length plus its separator; for "anna" that is 14 for a
            // yell, 6 for a say and 5 otherwise.
            int dent = 0;
            switch (type)
            {
                case Constants.MESSAGE_TYPE_YELL: dent += username.Length + " skriker: ".Length; break;
                case Constants.MESSAGE_TYPE_SAY: dent = username.Length + ": ".Length; break;
                case Constants.MESSAGE_TYPE_I:
                default: dent = username.Length + " ".Length; break;
            }
            string wrapped = "";
            string remainder;
            // The first line uses the full width because the caller prints the name before it.
            Wordwrap(ref s, out remainder, width);
            wrapped = s;
            s = remainder;
            while (s != "")
            {
                wrapped += "\n";
                // Continuation lines get width minus dent, so with width 40 and dent 6 they hold
                // 34 characters after 6 spaces of padding.
                Wordwrap(ref s, out remainder, width - dent);
                wrapped = wrapped + "".PadLeft(dent, ' ') + s;
                s = remainder;
            }
            return wrapped;
        }
        /// <summary>
        /// Same loop as WordwrapMessages, but only type 1 gets an indent, username length plus 10.
        /// Other types wrap flush left, and short strings return unchanged.
        /// </summary>
        public static string WordwrapPublicMessagesOld(string username, string s, int width, int type)
        {
            if (s.Length <= width)
                return s;

            int dent = 0;
            switch (type)
            {
                case 1: dent += username.Length + "skriker:".Length + 2; break;
            }
            string wrapped = "";
            string remainder;

            Wordwrap(ref s, out remainder, width);

            wrapped = s;
            s = remainder;
            while (s != "")
            {
                wrapped += "\n";
                Wordwrap(ref s, out remainder, width - dent);
                wrapped = wrapped + "".PadLeft(dent, ' ') + s;
                s = remainder;
            }
            return wrapped;
        }

        /// <summary>
        /// Removes each "(...)" span and the first space found from where it started. "a (b) c"
        /// first becomes "a  c", then loses one space to give "a c", and the result is trimmed.
        /// </summary>
        public static String RemoveParenthesisOld(String s)
        {
            int i;
            string s0 = s;
            for (i = 0; i < s0.Length; ++i)
            {
                int p1 = s0.IndexOf('(');
                int p2 = 0;
                if (p1 != -1)
                {
                    p2 = s0.IndexOf(')');
                    if (p2 != -1)
                    {
                        // p1 and p2 are the first '(' and first ')' in the current text, not a
                        // nested pair.
                        s0 = s0.Remove(p1, p2 - p1 + 1);
                        int p3 = s0.IndexOf(' ', p1);
                        if (p3 != -1)
                        {
                            s0 = s0.Remove(p3, 1);
                        }
                        // Restarts the scan from where the span was removed, because the text
                        // after it has shifted left.
                        i = p1;
                    }
                }
            }
            s0 = s0.Trim();
            return s0;
        }

        /// <summary>
        /// Repeatedly cuts from the first '(' to the first ')' while that ')' comes later, then
        /// trims the ends. "x (a) y (b)" ends as "x  y" with its inner double space kept.
        /// </summary>
        public static String RemoveParenthesis(String s)
        {
            int p1 = s.IndexOf('(');
            // Both positions are recomputed after each removal; the loop stops once either mark is
            // missing or the first ')' lies before the first '('.
            for (int p2 = s.IndexOf(')'); p1 >= 0 && p2 > p1; p2 = s.IndexOf(')'), p1 = s.IndexOf('('))
                s = s.Remove(p1, p2 - p1 + 1);

            return s.Trim();
        }

        /// <summary>
        /// Finds prompt in s and reads the text after it up to the next space as a number through
        /// StringToInt. It removes the prompt and number from s and returns -1 when prompt is
        /// absent.
        /// </summary>
        public static int GetNumericalParameter(ref string s, string prompt)
        {
            int idx = s.IndexOf(prompt);
            if (idx == -1)
                return -1;
            int start = idx + prompt.Length;
            int len = 0;
            // Counts characters until a space or the end of s; an empty count leads StringToInt to
            // return -1.
            for ( ; (start + len) < s.Length && s[start + len]!=' '; ++len) ;
            int ret;
            ret = StringToInt(s.Substring(start, len));
            // Only the prompt and its value are removed, so surrounding spaces stay. "visa -n5 x"
            // with prompt "-n" returns 5 and leaves "visa  x".
            s = s.Remove(idx, len + prompt.Length);
            return ret;
        }

        /// <summary>
        /// Returns a new sorted copy using the default string comparer; the input array is not
        /// reordered.
        /// </summary>
        public static string[] Sort_NOT_USED(string[] s)
        {
            Array res = Array.CreateInstance(typeof(string), s.Length);
            int i = 0;
            for (i = 0; i < s.Length; ++i)
            {
                res.SetValue(s[i], i);
            }
            Array.Sort(res);
            string[] results = new string[s.Length];
            for (int j = 0; j < s.Length; ++j)
            {
                results[j] = (string)res.GetValue(j);
            }

            return results;
        }

        /// <summary>
        /// Removes only the exact lower-case tags &lt;b&gt;, &lt;/b&gt;, &lt;p&gt;, &lt;/p&gt; and
        /// &lt;br&gt;, then decodes "&amp;amp;" to "&amp;"; other tags and entities remain.
        /// </summary>
        public static string StripHtml(string s)
        {
            s = s.Replace("<b>", "");
            s = s.Replace("</b>", "");
            s = s.Replace("<p>", "");
            s = s.Replace("</p>", "");
            s = s.Replace("<br>", "");
            s = s.Replace("&amp;", "&");
            return s;
        }

        /*
		 * formatSubject, returns a string with subject <b>s</b> formatted 'pretty',
		 * returns null if subject is not value.
		 * @param s the subject to format.
		 * @returns string
		 */
        public static string formatSubject(string s)
        {
            // Null or empty subjects yield null, and callers get no label for them.
            if (s == null || s.Length == 0)
                return null;
            // The first character selects the match kind and is dropped from the display: "%foo"
            // gives "foo (sql-like)". Any other first character is kept and labelled "(okänd)".
            switch (s[0])
            {
                case '%':
                    return string.Format("{0} (sql-like)", s.Substring(1));
                case '/':
                    return string.Format("{0} (regex)", s.Substring(1));
                case '=':
                    return string.Format("{0} (exakt)", s.Substring(1));
            }
            return string.Format("{0} (okänd)", s);
        }

        /// <summary>
        /// Looks for a document number in the session history by its last digits, newest entry
        /// first, and returns -1 if none matches.
        /// </summary>
        public static int findDocumentInHistory(SessionData sessiondata, string num)
        {
            for (int i = sessiondata.history.Count - 1; i >= 0; --i)
            {
                HistoryRec hist = (HistoryRec)sessiondata.history[i];
                string x = hist.docnum.ToString();
                // Suffix test on the decimal text. "23" finds 1123 or 523, whichever was added
                // later, and an empty num matches the most recent entry.
                if (x.EndsWith(num))
                    return hist.docnum;
            }
            return -1;
        }

        /*
		 * FixString removes extra spaces from a string.
		 * 
		 * @param s the string to fix.
		 * @returns a fixed string.
		 */
        public static string FixString(string s)
        {
            // Trims the ends and collapses every run of spaces to a single space, so "  a   b "
            // becomes "a b"; tabs are not treated as spaces.
            StringBuilder s0 = new StringBuilder(s.Length);
            int i = 0;
            string s1 = s.Trim();
            while (i < s1.Length)
            {
                while (i < s1.Length && s1[i] != ' ')
                    s0.Append(s1[i++]);
                while (i < s1.Length && s1[i] == ' ')
                    ++i;
                // A separator is written only when another word follows, so no trailing space is
                // added.
                if (i < s1.Length)
                    s0.Append(" ");
            }
            return s0.ToString();
        }

        /// <summary>
        /// Reduces the online list to one entry per userid. Non-chat entries are preferred, with
        /// the lowest idle time among them.
        /// </summary>
        public static ActivityEntry[] removeDuplicateUsersFromActivityList(ActivityEntry[] list)
        {
            // Vi kollar alla förutom chatten av någon konstig anledning
            Hashtable result = new Hashtable();
            // The first pass ignores chat entries and, for a repeated user, keeps whichever entry
            // has the smaller idle value.
            for (int i = 0; i < list.Length; ++i)
            {
                if (list[i].action == "chat")
                    continue;
                if (result.ContainsKey(list[i].userid))
                {
                    ActivityEntry o = (ActivityEntry)result[list[i].userid];
                    if (o.idle > list[i].idle)
                    {
                        result.Remove(o.userid);
                        result.Add(list[i].userid, list[i]);
                    }
                }
                else
                {
                    result.Add(list[i].userid, list[i]);
                }
            }
            // The second pass adds users seen only in chat, using their first chat entry.
            for (int i = 0; i < list.Length; ++i)
            {
                if (result.ContainsKey(list[i].userid))
                    continue;
                else
                    result.Add(list[i].userid, list[i]);
            }

            // Entries come out in Hashtable enumeration order, not in the order of the input list.
            ActivityEntry[] resulttable = new ActivityEntry[result.Count];
            int n = 0;
            IDictionaryEnumerator e = result.GetEnumerator();
            while (e.MoveNext())
            {
                resulttable[n++] = (ActivityEntry)e.Value;
            }
            result = null;

            return resulttable;
        }

        /// <summary>
        /// Appends add to s, and when the visible length would reach maxLen, drops visible
        /// characters of add beyond that limit. Control pairs starting with '\x1' are always kept
        /// so formatting codes survive.
        /// </summary>
        public static string smartTrim(SessionData sessiondata, string s, string add, int maxLen)
        {
            int n = Util.removeNonPrintableCharactersFromString(s).Length;
            // Lengths are measured without control codes. With visible s of 8, add "abcdef" and
            // maxLen 10, the sum 14 is too long and only "ab" is appended.
            if (n + Util.removeNonPrintableCharactersFromString(add).Length < maxLen)
            {
                return s + add;
            }

            StringBuilder sb = new StringBuilder();
            bool inBold = false;
            for (int i = 0; i < add.Length; ++i)
            {
                // '\x1' and the character after it are copied without counting towards the length.
                if (!inBold && add[i] == '\x1')
                {
                    inBold = true;
                    sb.Append(add[i]);
                }
                else if (inBold)
                {
                    inBold = false;
                    sb.Append(add[i]);
                }
                else if (n < maxLen)
                {
                    // n counts visible characters of s and add together, so once it reaches maxLen
                    // the remaining plain characters are skipped.
                    sb.Append(add[i]);
                    ++n;
                }
            }
            return s + sb.ToString();
        }

        /// <summary>
        /// Returns the visible text. Each '\x1' and the one character following it are left out,
        /// and bell characters '\a' are dropped.
        /// </summary>
        public static string removeNonPrintableCharactersFromString(string s)
        {
            StringBuilder sb = new StringBuilder();
            bool inBold = false;
            for (int i = 0; i < s.Length; ++i)
            {
                // Entering a control pair; the next character is taken as its code and also
                // skipped.
                if (!inBold && s[i] == '\x1')
                {
                    inBold = true;
                }
                else if (inBold && s[i] != '\x1')
                {
                    inBold = false;
                }
                else if (s[i] != '\a')
                {
                    sb.Append(s[i]);
                }
            }
            return sb.ToString();

        }

        // t = template
        // s = string to match against
        public static bool MatchStrings(string t, string s)
        {
            // Both strings are normalised with FixString and split into words. Each template word
            // must be a prefix of the word at the same place, and the template may not have more
            // words.
            string[] first = FixString(t).Split(new char[] { ' ' });

            string[] second = FixString(s).Split(new char[] { ' ' });

            // "ko me" matches "kom med mig", but "kom med mig" does not match "ko me" because it
            // has more words.
            if (first.Length > second.Length)
                return false;

            for (int i = 0; (i < first.Length) && (i < second.Length); ++i)
            {
                // An empty template word is skipped, so an empty template matches any string.
                if ((first[i] != "") &&
                      (!second[i].StartsWith(first[i])))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Renders a date in one of the DATE_FMT_ styles; unknown codes produce the text "Illegal
        /// date format" and not an exception.
        /// </summary>
        public static string NiceWriteDate(DateTime date, int format)
        {
            string s = "";
            switch (format)
            {
                case DATE_FMT_SMART:
                    {
                        DateTime now = DateTime.Now;

                        // A DateTime with zero ticks is shown as never, which lets an unset date
                        // pass through.
                        if (date.Ticks == 0)
                        {
                            s = "aldrig";
                            break;
                        }

                        // Builds midnight at the start of today; "yyy" prints the year with at
                        // least three digits, i.e. the full year.
                        DateTime isoNow = DateTime.Parse(string.Format("{0}-{1}-{2} 00:00:00", now.ToString("yyy"), now.ToString("MM"), now.ToString("dd")));

                        // Anything more than seven days before today's midnight gets the full date
                        // and time, and newer dates get a relative form.
                        if (isoNow.Ticks - date.Ticks > TimeSpan.TicksPerDay * 7)
                        {
                            s = String.Format("{0}-{1}-{2} {3}:{4}:{5}",
                                date.ToString("yyy"), date.ToString("MM"), date.ToString("dd"),
                                date.ToString("HH"), date.ToString("mm"), date.ToString("ss")
                                );
                            break;
                        }

                        // Same calendar day as now, shown with an "idag" prefix and the time.
                        if (now.Year == date.Year && date.Month == now.Month && date.Day == now.Day)
                        {
                            s = string.Format("idag {0}:{1}:{2}", date.ToString("HH"), date.ToString("mm"), date.ToString("ss"));
                        }
                        else if (now.Year == date.Year && now.Month == date.Month && (Convert.ToInt16(date.DayOfWeek) + 1) % 7 == Convert.ToInt16(now.DayOfWeek))
                        {
                            // Reached when year and month match and the weekday is the one before
                            // today's. A previous day in another month falls through to the
                            // weekday form.
                            s = string.Format("igår {0}:{1}:{2}", date.ToString("HH"), date.ToString("mm"), date.ToString("ss"));
                        }
                        else
                        {
                            // Indexed by DayOfWeek with Sunday as 0, giving e.g. "onsdags
                            // 14:05:09".
                            string[] dayOfWeekText = { "söndags", "måndags", "tisdags", "onsdags", "torsdags", "fredags", "lördags" };
                            s += string.Format("{0} {1}:{2}:{3}",
                                dayOfWeekText[((int)date.DayOfWeek)], date.ToString("HH"), date.ToString("mm"), date.ToString("ss"));
                        }
                        break;
                    }
                case DATE_FMT_SHORT_DATE:
                    // Two-digit year, unlike DATE_FMT_DATE which prints the full year.
                    s = string.Format("{0}-{1}-{2}", date.ToString("yy"), date.ToString("MM"), date.ToString("dd"));
                    break;
                case DATE_FMT_DATE:
                    s = string.Format("{0}-{1}-{2}", date.ToString("yyy"), date.ToString("MM"), date.ToString("dd"));
                    break;
                case DATE_FMT_LONG:
                    {
                        s = string.Format("{0}-{1}-{2} {3}:{4}:{5}",
                            date.ToString("yyy"), date.ToString("MM"), date.ToString("dd"),
                            date.ToString("HH"), date.ToString("mm"), date.ToString("ss"));
                        break;
                    }
                case DATE_FMT_LONG_WITHOUT_SECONDS:
                    {
                        s = string.Format("{0}-{1}-{2} {3}:{4}",
                            date.ToString("yyy"), date.ToString("MM"), date.ToString("dd"),
                            date.ToString("HH"), date.ToString("mm"));
                        break;
                    }
                case DATE_FMT_LONG_WITH_MILLISECONDS:
                    {
                        s = string.Format("{0}-{1}-{2} {3}:{4}:{5}.{6}",
                            date.ToString("yyy"), date.ToString("MM"), date.ToString("dd"),
                            date.ToString("HH"), date.ToString("mm"), date.ToString("ss"), date.ToString("ffff")
                            );
                        break;
                    }
                default:
                    s = "Illegal date format";
                    break;
            }
            return s;
        }

        /**
		 * NiceWrite, a number to its 'printable' string.
		 * 
		 * @param val integer to convert.
		 * @param none what to be written if val=0
		 * @param one what to be written if val=1
		 * @param many what to be written if val >=2
		 * @returns a string representing the nicly formatted 'val'.
		 */
        public static string NiceWrite(SessionData sessiondata, int val, string none, string one, string many)
        {
            // Number words for 0 to 12, indexed by the value itself.
            string res = "";
            string[] num = {
								   "noll", "en", "två", "tre", "fyra", "fem",
								   "sex", "sju", "åtta", "nio", "tio", "elva",
								   "tolv"
							   };

            // Zero prints only the none text, without any number in front.
            if (val == 0)
                res = none;
            else if (val > 0 && val < 13)
            {
                // With the user's number-as-text flag, 3 becomes "tre" followed by many; without
                // it the digits are used. The value 1 takes the one form.
                if (sessiondata.user.Flag(UserFlags.SKIVA_UT_TAL_SOM_TEXT))
                    res = num[val] + " " + ((val == 1) ? one : many);
                else
                    res = val.ToString() + " " + ((val == 1) ? one : many);
            }
            else if (val > 12)
                res = val.ToString() + " " + many;
            else
                res = "error";
            return res;
        }

        public static void NiceWriteStringArrayList(SessionData sessiondata, ArrayList list)
        {
            // Uses ", " between items and one column less than the terminal width.
            NiceWriteStringArrayList(sessiondata, list, ", ", sessiondata.userio.width - 1);
        }

        /// <summary>
        /// Joins all items with the delimiter into one string, then prints it line by line,
        /// breaking each line with Wordwrap at maxWidth.
        /// </summary>
        public static void NiceWriteStringArrayList(SessionData sessiondata, ArrayList list, string delimiter, int maxWidth)
        {
            if (list == null || list.Count == 0)
                return;

            string line = "";
            int strIndex;
            for (strIndex = 0; strIndex < list.Count; ++strIndex)
            {
                if (strIndex != 0)
                    line += delimiter;
                line += (string)list[strIndex];
            }

            string remainder = "";
            // Wordwrap the line
            do
            {
                // Each pass prints the part that fits and continues with the remainder until
                // nothing is left.
                Wordwrap(ref line, out remainder, maxWidth);
                sessiondata.userio.WriteLine(line);
                line = remainder;
            }
            while (remainder.Length > 0);
        }

        /// <summary>
        /// With the number-as-text flag, 0 is "inga" and 2 to 12 are words. The value 1 and
        /// everything outside 0 to 12 stay as digits, and so does every value without the flag.
        /// </summary>
        public static string IntToString(SessionData sessiondata, int i)
        {
            string res;
            if (sessiondata.user.Flag(UserFlags.SKIVA_UT_TAL_SOM_TEXT))
                switch (i)
                {
                    case 0:
                        res = "inga";
                        break;
                    case 2:
                        res = "två";
                        break;
                    case 3:
                        res = "tre";
                        break;
                    case 4:
                        res = "fyra";
                        break;
                    case 5:
                        res = "fem";
                        break;
                    case 6:
                        res = "sex";
                        break;
                    case 7:
                        res = "sju";
                        break;
                    case 8:
                        res = "åtta";
                        break;
                    case 9:
                        res = "nio";
                        break;
                    case 10:
                        res = "tio";
                        break;
                    case 11:
                        res = "elva";
                        break;
                    case 12:
                        res = "tolv";
                        break;
                    default:
                        res = i.ToString();
                        break;
                }
            else
                res = i.ToString();
            return res;
        }

        /// <summary>
        /// Parses Swedish number words 0 to 12 or decimal digits into an int; any value that cannot
        /// be read, including too large a number, returns -1.
        /// </summary>
        public static int StringToInt(string str)
        {
            int res;
            // Words are matched case-insensitively after trimming, so " Tre " gives 3, and several
            // forms map to 0 and to 1.
            switch (str.ToLower().Trim())
            {
                case "noll":
                    res = 0;
                    break;
                case "inga":
                    res = 0;
                    break;
                case "ingen":
                    res = 0;
                    break;
                case "inget":
                    res = 0;
                    break;
                case "en":
                    res = 1;
                    break;
                case "ett":
                    res = 1;
                    break;
                case "två":
                    res = 2;
                    break;
                case "tre":
                    res = 3;
                    break;
                case "fyra":
                    res = 4;
                    break;
                case "fem":
                    res = 5;
                    break;
                case "sex":
                    res = 6;
                    break;
                case "sju":
                    res = 7;
                    break;
                case "åtta":
                    res = 8;
                    break;
                case "nio":
                    res = 9;
                    break;
                case "tio":
                    res = 10;
                    break;
                case "elva":
                    res = 11;
                    break;
                case "tolv":
                    res = 12;
                    break;
                default:
                    try
                    {
                        // Digits go through Convert.ToInt32 on the original text; an empty string
                        // throws FormatException and ends as -1, the same result as the input
                        // "-1".
                        res = Convert.ToInt32(str);
                    }
                    catch (System.OverflowException)
                    {
                        return -1; // Inmatningen = för stort tal är ogiltigt
                    }
                    catch (System.Exception)
                    {
                        return -1;
                    }
                    break;
            }
            return res;
        }

        /// <summary>
        /// Casts each element to string into a new array of the same length; an empty list gives an
        /// empty array.
        /// </summary>
        public static string[] ArrayListToStringArray(ArrayList list)
        {
            if (list.Count == 0)
                return new string[0] { };
            string[] res = new string[list.Count];
            int i;
            for (i = 0; i < list.Count; ++i)
                res[i] = (string)list[i];
            return res;
        }

        /// <summary>
        /// Joins the list with "," using Convert.ToString on each item, so [1, "a", 3] becomes
        /// "1,a,3" and an empty list gives "".
        /// </summary>
        public static string ArrayListToCommaSeparatedString(ArrayList list)
        {
            string res = "";
            if (list.Count == 1)
                res = Convert.ToString(list[0]);
            else if (list.Count > 1)
            {
                StringBuilder sb = new StringBuilder(list.Count * 8);
                int i;
                for (i = 0; i < list.Count - 1; ++i)
                {
                    sb.Append(Convert.ToString(list[i])).Append(",");
                }
                sb.Append(Convert.ToString(list[i]));
                res = sb.ToString();
            }
            else
                res = "";
            return res;
        }

        public static int[] CommaSeparatedStringToIntArray(string str)
        {
            string[] s = str.Split(new char[] { ',' });
            int[] res = new int[s.Length];
            // Each piece must be an integer; an empty piece, such as from "" or "1,,2", makes
            // Convert.ToInt32 throw.
            for (int i = 0; i < s.Length; ++i)
                res[i] = Convert.ToInt32(s[i]);
            return res;
        }

        /// <summary>
        /// Plain split on commas; empty pieces are kept, so "a,,b" yields three entries.
        /// </summary>
        public static string[] CommaSeparatedStringToStringArray(string str)
        {
            return str.Split(new char[] { ',' });
        }

        /// <summary>
        /// Picks the conference to reply in. It prefers currentConf when it is one of the
        /// receivers, otherwise the first receiver's id, and falls back to currentConf if that id
        /// is null.
        /// </summary>
        public static string getBestMatchedConferenceFromReceiver(ArrayList receivers, string currentConf)
        {
            if (receivers.Count == 0)
            {
                return "";
            }

            string recp;
            // Exact id comparison; the list is cast to Receiver on enumeration.
            foreach (Receiver r in receivers)
            {
                if (r.id == currentConf)
                    return r.id;
            }
            recp = ((Receiver)receivers[0]).id;
            if (recp == null)
                recp = currentConf;
            return recp;
        }

        /// <summary>
        /// Wraps two counts in a FeedbackData so both overloads share one formatter.
        /// </summary>
        public static string getFeedbackString(int positive, int negative)
        {
            RalsaTec.Soap.FeedbackData fd = new RalsaTec.Soap.FeedbackData();
            fd.positive = positive;
            fd.negative = negative;
            return getFeedbackString(fd);
        }

        /// <summary>
        /// Shows positive counts with "p" and negative with "d", e.g. 3 and 1 give "3p 1d", 0 and 2
        /// give "2d", and two zeros give "".
        /// </summary>
        public static string getFeedbackString(RalsaTec.Soap.FeedbackData fd)
        {
            string reply;

            if (fd.positive > 0 && fd.negative > 0)
            {
                reply = string.Format("{0}p {1}d", fd.positive, fd.negative);
            }
            else if (fd.positive > 0)
            {
                reply = string.Format("{0}p", fd.positive);
            }
            else if (fd.negative > 0)
            {
                reply = string.Format("{0}d", fd.negative);
            }
            else
            {
                reply = "";
            }

            return reply;
        }

        /// <summary>
        /// Maps each DocumentData to a new Header at the same index, field by field.
        /// </summary>
        public static Header[] convertDocumentDataToHeader(RalsaTec.Soap.DocumentData[] dd)
        {
            Header[] header = new Header[dd.Length];
            for (int i = 0; i < header.Length; ++i)
            {
                header[i] = new Header();
                header[i].author = dd[i].creator;
                // created is a millisecond count since 1970 and is converted to local time.
                header[i].created = Util.UnixTimeToDateTime(dd[i].created);
                header[i].subject = dd[i].subject;
                header[i].docnum = dd[i].id;
                header[i].replyConf = dd[i].@object;
                header[i].replyTo = dd[i].parent;
                header[i].replyCreator = dd[i].parentcreator;
                header[i].discussionId = dd[i].thread;
            }

            return header;
        }

        /// <summary>
        /// Joins with "," and no spaces; a null array gives "" and an empty one also gives "".
        /// </summary>
        public static string StringArrayToCommaSeparatedString(string[] list)
        {
            if (list == null)
                return "";

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Length; ++i)
            {
                sb.Append(string.Format("{0}{1}", i == 0 ? "" : ",", list[i]));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Integer counterpart of ArrayListToCommaSeparatedString, so {4, 5} becomes "4,5".
        /// </summary>
        public static string IntArrayToCommaSeparatedString(int[] list)
        {
            string res = "";
            if (list.Length == 1)
                res = Convert.ToString(list[0]);
            else if (list.Length > 1)
            {
                StringBuilder sb = new StringBuilder((list.Length * 8));
                int i;
                for (i = 0; i < list.Length - 1; ++i)
                {
                    sb.Append(Convert.ToString(list[i])).Append(",");
                }
                sb.Append(Convert.ToString(list[i]));
                res = sb.ToString();
            }
            else
                res = "";
            return res;
        }


        /// <summary>
        /// Takes milliseconds since 1970: multiplying by 10,000 gives 100-nanosecond units, and the
        /// added constants total the file-time offset from 1601 to 1970. FromFileTime then returns
        /// local time.
        /// </summary>
        public static DateTime UnixTimeToDateTime(long unixtime)
        {
            return DateTime.FromFileTime((unixtime * 10000) + 116444700000000000 + 36000000000);
        }

        /// <summary>
        /// Inverse of UnixTimeToDateTime: subtracts the 1601-to-1970 offset and divides by 10,000,
        /// giving milliseconds since 1970, not seconds.
        /// </summary>
        public static long DateTimeToUnixTime(DateTime t)
        {
            return (t.ToFileTime() - 116444736000000000L) / 10000L;
        }

        /// <summary>
        /// Compact timestamp "yyMMdd HH:mm:ss" for console log lines.
        /// </summary>
        public static string LogDate()
        {
            DateTime t = DateTime.Now;
            return string.Format("{0}{1}{2} {3}:{4}:{5}",
                t.ToString("yy"), t.ToString("MM"), t.ToString("dd"), t.ToString("HH"), t.ToString("mm"), t.ToString("ss")
                );
        }

        // OBS: ANVÄND INTE DENNA!
        public static string DateTimeToString_DO_NOT_USE(DateTime dt)
        {
            // ToShortDateString depends on the current culture; a leading "20" is dropped and the
            // result padded to ten characters.
            string s = dt.ToShortDateString();
            if (s.StartsWith("20"))
                s = s.Remove(0, 2);
            return s.PadRight(10, ' ');
        }

        /// <summary>
        /// Positive when t0 is later than t1; the sign is discarded by the formatter anyway.
        /// </summary>
        public static string TimeDiffToString(DateTime t0, DateTime t1)
        {
            long diffInSeconds = (t0.ToFileTime() - t1.ToFileTime()) / 10000000L;
            return TimeDiffToString(diffInSeconds);
        }

        /// <summary>
        /// Formats a span into a five-character field for aligned tables: blanks under a minute,
        /// minutes under an hour, "h:mm" under 100 hours, then hours with "t", then days with "d".
        /// </summary>
        public static string TimeDiffToString(long seconds)
        {
            if (seconds < 0)
                seconds = -seconds;

            long minutes = seconds / 60;
            long hours = minutes / 60;
            long days = hours / 24;

            if (minutes < 1)
            {
                return "     ";
            }
            if (minutes < 60)
            {
                // Right-aligned minutes, e.g. 45 minutes gives "   45".
                return minutes.ToString().PadLeft(5, ' ');
            }
            if (hours < 100)
            {
                // 3725 seconds is 62 minutes or 1 hour, giving " 1:02" with minutes zero-padded.
                return hours.ToString().PadLeft(2, ' ') + ":" + (minutes % 60).ToString().PadLeft(2, '0');
            }
            if (hours < (100 * 100))
            {
                // 150 hours gives " 150t".
                return hours.ToString().PadLeft(4, ' ') + "t";
            }
            if (days < (100 * 100))
            {
                return days.ToString().PadLeft(4, ' ') + "d";
            }
            // 10,000 days or more is capped at this fixed text.
            return "9999d";
        }

        public static bool IsMember(SessionData sessiondata, string confid)
        {
            return IsMember(sessiondata.user, confid);
        }

        /// <summary>
        /// Linear search of the user's member list. A null user or null list writes an error line
        /// to the console and returns false rather than throwing.
        /// </summary>
        public static bool IsMember(User user, string confid)
        {
            if (user == null)
            {
                Console.WriteLine("Error: IsMember(): user == null");
                return false;
            }

            if (user.members == null)
            {
                Console.WriteLine("Error: IsMember(): user.members == null");
                return false;
            }

            foreach (string s in user.members)
            {
                if (s == confid)
                    return true;
            }
            return false;
        }

        /*
		 * PermissionToShortString, Bihåller kom++-sättet att representera access rättigheter.
		 * @param permission is the mask representing the access.
		 * @return a string of length 4 representing the current access. It will be
		 * any combination of +|- followed by l|-, s|- and a|- reserved for each bit
		 * in the permission mask, respectivly. So this function will return
		 * a string possible values being (++++, +l--, +ls-, +lsa, +-sa, --s-, etc)
		 */
        public static string PermissionToShortString(int permission)
        {
            // Each bit is tested on its own, so READ and WRITE together give "-ls-".
            string res = "";
            res += ((permission & (int)ConferenceAccess.STATUS_PERMISSION) == (int)ConferenceAccess.STATUS_PERMISSION) ? "+" : "-";
            res += ((permission & (int)ConferenceAccess.READ_PERMISSION) == (int)ConferenceAccess.READ_PERMISSION) ? "l" : "-";
            res += ((permission & (int)ConferenceAccess.WRITE_PERMISSION) == (int)ConferenceAccess.WRITE_PERMISSION) ? "s" : "-";
            res += ((permission & (int)ConferenceAccess.ADMIN_PERMISSION) == (int)ConferenceAccess.ADMIN_PERMISSION) ? "a" : "-";

            return res;
        }

        /// <summary>
        /// Returns -1 for null, empty or text not starting with a digit after trimming; otherwise
        /// StringToInt decides, which also returns -1 for "12x".
        /// </summary>
        public static int parseDocumentNumber(SessionData sessiondata, string s)
        {
            if (s == null || s.Length == 0)
                return -1;
            s = s.Trim();

            int docid = -1;

            if (char.IsDigit(s[0]))
            {
                docid = Util.StringToInt(s);
            }
            return docid;
        }

        /*
		 * PermissionToLongString, Bihåller kom++-sättet att representera access rättigheter.
		 * @param permission is the mask representing the access.
		 * @return a string describing what access is allowed.
		 * 
		 */
        public static string PermissionToLongString(int permission)
        {
            string res = "";
            // Only these exact masks have names; any other combination, such as READ plus ADMIN,
            // gives "okänt" with the number.
            switch (permission)
            {
                case 0:
                    res = "hemligt";
                    break;
                case (int)ConferenceAccess.STATUS_PERMISSION:
                    res = "slutet";
                    break;
                case (int)ConferenceAccess.READ_PERMISSION:
                    res = "skrivskyddat";
                    break;
                case (int)ConferenceAccess.WRITE_PERMISSION:
                    res = "lässkyddat";
                    break;
                case (int)ConferenceAccess.READ_PERMISSION | (int)ConferenceAccess.WRITE_PERMISSION:
                    res = "öppet";
                    break;
                case (int)ConferenceAccess.ADMIN_PERMISSION | (int)ConferenceAccess.READ_PERMISSION | (int)ConferenceAccess.WRITE_PERMISSION | (int)ConferenceAccess.STATUS_PERMISSION:
                    res = "vidöppet";
                    break;
                default:
                    res = "okänt (" + permission + ")";
                    break;

            }
            return res;
        }

        /// <summary>
        /// Only a mask of zero, no bits at all, counts as secret.
        /// </summary>
        public static bool isConferenceSecret(int permission)
        {
            return (permission == 0 ? true : false);
        }

        /// <summary>
        /// Always allocates a new array one longer than list and appends value at the end.
        /// </summary>
        public static int[] AddValueToIntArray(int[] list, int value)
        {
            int[] newlist = new int[list.Length + 1];
            list.CopyTo(newlist, 0);
            newlist[newlist.Length - 1] = value;
            return newlist;
        }

        /// <summary>
        /// Appends values parsed as integers after the existing items in a new array.
        /// </summary>
        public static int[] AddValuesToIntArray(int[] list, string[] values)
        {
            // Null or empty values returns a new empty array, not a copy of list.
            if (values == null || values.Length == 0)
                return new int[] { };
            int[] newlist = new int[list.Length + values.Length];
            list.CopyTo(newlist, 0);
            for (int i = 0; i < values.Length; ++i)
            {
                // Empty strings leave their slot at 0; any other text must parse or
                // Convert.ToInt32 throws.
                if (values[i] != "")
                {
                    int n = Convert.ToInt32(values[i]);
                    newlist[list.Length + i] = n;
                }
            }
            return newlist;

        }

        /// <summary>
        /// Returns a copy without the element at index. Null returns null, and a list of one or
        /// fewer elements or an index out of range returns an empty array.
        /// </summary>
        public static int[] DeleteIndexFromIntArray(int[] list, int index)
        {
            if (list == null)
                return null;
            if (list.Length <= 1)
                return new int[] { };
            if (index < 0 || index >= list.Length)
                return new int[] { };

            int[] newlist = new int[list.Length - 1];
            int n;
            // Copies the part before index, then shifts the rest one left; [4, 5, 6] with index 1
            // becomes [4, 6].
            for (n = 0; n < index; ++n)
                newlist[n] = list[n];
            for (; n < list.Length - 1; ++n)
                newlist[n] = list[n + 1];
            return newlist;
        }

        /**
		 * DeleteValueFromIntArray, removes the first occurence of value in list.
		 * 
		 * @param list the list.
		 * @param value the value to be removed.
		 * @return int[] the new integer array, unchanged <b>list</b> if value nos found, null <b>list</b> is null.
		 */
        public static int[] DeleteValueFromIntArray(int[] list, int value)
        {
            // Removes only the first occurrence of value. If value is absent, the same array
            // instance comes back, not a copy.
            if (list == null)
                return null;
            if (list.Length == 0)
                return new int[] { };
            for (int i = 0; i < list.Length; ++i)
                if (list[i] == value)
                    return DeleteIndexFromIntArray(list, i);
            return list;
        }

        /// <summary>
        /// Writes one line prefixed by the LogDate timestamp to standard output.
        /// </summary>
        public static void ConsoleLog(string s)
        {
            Console.WriteLine("{0} {1}", LogDate(), s);
        }

        /*
		 * Log(), static function to do "log", that is, writes to some file.
		 * 
		 * @param s the string to log
		 */
        public static void Log(string s)
        {
            // Logs with an empty username.
            Log("", s);
        }

        /// <summary>
        /// Returns the last second, 23:59:59, of the given day, not the time since midnight.
        /// </summary>
        public static DateTime getDateSinceMidnight(DateTime now)
        {
            return new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
        }

        /*
		 * Log(), static function to do "log", that is, writes to some file.
		 * 
		 * @param sessiondata the object of the current session to be logged.
		 * @param s the string to log
		 */
        public static void Log(SessionData sessiondata, string s)
        {
            // Logs under the session user's name; sessiondata and its user must not be null.
            Log(sessiondata.user.name, s);
        }

        /*
		 * Log(), static function to do "log", that is, writes to a monthly log file
		 * the current time and the user name followed by the string <b>s</b>.
		 */
        public static void Log(string username, string s)
        {
            // Appends to a monthly file named from the year and unpadded month, such as "log" +
            // year + "-3.txt", in the working directory.
            DateTime t = DateTime.Now;
            string filename = "log" + t.Year + "-" + t.Month + ".txt";
            FileStream fs = null;
            TextWriter w = null;
            try
            {
                fs = new FileStream(filename, FileMode.Append, FileAccess.Write);
                // Writes in ISO-8859-1 with a blank line, a timestamp with the username, and the
                // message on its own line.
                w = new StreamWriter(fs, Encoding.GetEncoding("ISO-8859-1"), 4096);
                w.WriteLine();
                w.WriteLine(System.DateTime.Now.ToString() + " " + username);
                w.WriteLine(s);
            }
            catch (Exception e)
            {
                // Any failure to open or write is reported on the console and swallowed, so
                // logging never throws to the caller.
                Console.WriteLine("Exception i Util.log: " + e.Message);
            }
            finally
            {
                // The writer is closed before the stream so its buffer is flushed into the file
                // first.
                if (w != null)
                    w.Close();

                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Writes nothing unless extended logging is on; otherwise appends a timestamped line to a
        /// daily "cmds" file.
        /// </summary>
        public static void LogPerformance(string s)
        {
            if (Config.ExtendedLogging == 0)
                return;

            DateTime t = DateTime.Now;
            FileStream fs = null;
            TextWriter w = null;
            string filename = "cmds" + t.Year + "-" + t.Month + "-" + t.Day + ".txt";
            try
            {
                fs = new FileStream(filename, FileMode.Append, FileAccess.Write);
                w = new StreamWriter(fs, Encoding.GetEncoding("ISO-8859-1"), 4096);
                w.WriteLine("{0} {1}", System.DateTime.Now.ToString(), s);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception i Util.LogPerformance: " + e.Message);
            }
            finally
            {
                if (w != null)
                    w.Close();

                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Same pattern as LogPerformance, but into a monthly "warning" file and only with extended
        /// logging on.
        /// </summary>
        public static void LogWarning(string s)
        {
            if (Config.ExtendedLogging == 0)
                return;

            DateTime t = DateTime.Now;
            FileStream fs = null;
            TextWriter w = null;
            string filename = "warning" + t.Year + "-" + t.Month + ".txt";
            try
            {
                fs = new FileStream(filename, FileMode.Append, FileAccess.Write);
                w = new StreamWriter(fs, Encoding.GetEncoding("ISO-8859-1"), 4096);
                w.WriteLine("{0} {1}", System.DateTime.Now.ToString(), s);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception i Util.LogWarning: " + e.Message);
            }
            finally
            {
                if (w != null)
                    w.Close();

                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// True when the user appears in the reduced online list with idle time at or above limit.
        /// The reduced list keeps the lowest idle time among non-chat entries.
        /// </summary>
        public static bool checkIdleTime(SessionData sessiondata, string userid, int limit)
        {
            ActivityEntry[] activ = Db.GetOnlineUsers(sessiondata, false);
            activ = Util.removeDuplicateUsersFromActivityList(activ);
            foreach (ActivityEntry act in activ)
            {
                if (act.userid == userid && act.idle >= limit)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the raw online list and the smallest idle time over all of the user's entries, chat
        /// included. If that exceeds limit, it prints how long the user has been idle and returns
        /// 1; otherwise it returns 0.
        /// </summary>
        public static int CheckUserIdleTime(SessionData sessiondata, string userid, int limit)
        {
            ActivityEntry[] activ = Db.GetOnlineUsers(sessiondata, true);
            bool hit = false;
            int idle = int.MaxValue;
            foreach (ActivityEntry act in activ)
            {
                if (act.userid == userid)
                {
                    if (act.idle < idle)
                        idle = (int)act.idle;
                    hit = true;
                }
            }
            // The limit is strict, so idle equal to limit counts as active; an absent user also
            // returns 0.
            if (hit && idle > limit)
            {
                // idle is in seconds and is shown in whole minutes, so 600 prints 10.
                sessiondata.userio.WriteLine(Db.NameFromId(sessiondata, userid) + " är inaktiv sedan {0} minuter", idle / 60);
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns how many of the given users were reported inactive, printing one line for each.
        /// </summary>
        public static int CheckUserIdleTime(SessionData sessiondata, string[] userids, int limit)
        {
            int numinactive = 0;
            foreach (string userid in userids)
            {
                numinactive += CheckUserIdleTime(sessiondata, userid, limit);
            }
            return numinactive;
        }

        /// <summary>
        /// Like PermissionToLongString but returns "" for any mask listed in ignore, so callers can
        /// hide common types.
        /// </summary>
        public static string confTypeToString(int permission, int[] ignore)
        {
            for (int i = 0; i < ignore.Length; ++i)
            {
                if (permission == ignore[i])
                    return "";
            }

            switch (permission)
            {
                case 0:
                    return "hemligt";
                case (int)ConferenceAccess.STATUS_PERMISSION:
                    return "slutet";
                case (int)ConferenceAccess.READ_PERMISSION:
                    return "skrivskyddat";
                case (int)ConferenceAccess.WRITE_PERMISSION:
                    return "lässkyddat";
                case (int)ConferenceAccess.READ_PERMISSION | (int)ConferenceAccess.WRITE_PERMISSION:
                    return "öppet";
                // The full mask is named "anarki" here and unknown masks "okänd", unlike
                // PermissionToLongString.
                case (int)ConferenceAccess.ADMIN_PERMISSION | (int)ConferenceAccess.READ_PERMISSION
                        | (int)ConferenceAccess.WRITE_PERMISSION | (int)ConferenceAccess.STATUS_PERMISSION:
                    return "anarki";
                default:
                    return "okänd";
            }
        }

        /// <summary>
        /// Human-readable name for a charset code; unknown codes get a generic text.
        /// </summary>
        public static string charsetToString(int charset)
        {
            switch (charset)
            {
                case Constants.CHARSET_DETECT: return "Fråga vid inloggning";
                case Constants.CHARSET_GENERIC: return "Generisk 7-bitars";
                case Constants.CHARSET_CP437: return "IBM CP437";
                case Constants.CHARSET_GENERIC_CP437: return "Generisk IBM CP437";
                case Constants.CHARSET_GENERIC_ISO_8859_1: return "Generisk ISO-8859-1";
                case Constants.CHARSET_ISO_8859_1: return "ISO-8859-1";
                case Constants.CHARSET_MAC: return "Machintosh";
            }
            return "Okänd teckenuppsättning";
        }

        /// <summary>
        /// Labels for the order codes used by SortConferenceInfoList.
        /// </summary>
        public static string sortOrderToString(int order)
        {
            switch (order)
            {
                case 1:
                    return "senast skapat";
                case 2:
                    return "senaste ändrat";
                case 3:
                    return "namn";
                case 4:
                    return "antal texter";
                case 5:
                    return "antal olästa texter";
                case 6:
                    return "skapare av mötet";
                default:
                    return "okänd";
            }
        }

        /// <summary>
        /// Sorts in place by comparing each slot with every later one and swapping when out of
        /// order. Orders 1, 2, 4 and 5 put the largest value first, 3 sorts by name ascending, and
        /// 6 by creator name then name; other codes leave the list unchanged.
        /// </summary>
        public static void SortConferenceInfoList(ref ConferenceInfo[] list, int order)
        {
            ConferenceInfo temp;
            int n = list.Length;
            if (n < 2)
                return;
            for (int i = 0; i < n - 1; ++i)
            {
                for (int j = i + 1; j < n; ++j)
                {
                    switch (order)
                    {
                        // senast skapat
                        case 1:
                            // Order 1 puts the newest created first; equal values are not swapped.
                            if (list[i].created >= list[j].created)
                                continue;
                            temp = list[i];
                            list[i] = list[j];
                            list[j] = temp;
                            break;
                        // senaste ändrat
                        case 2:
                            if (list[i].updated >= list[j].updated)
                                continue;
                            temp = list[i];
                            list[i] = list[j];
                            list[j] = temp;
                            break;
                        // namn
                        case 3:
                            if (list[i].name.CompareTo(list[j].name) <= 0)
                                continue;
                            temp = list[i];
                            list[i] = list[j];
                            list[j] = temp;
                            break;
                        // antal texter
                        case 4:
                            if (list[i].totaldocs >= list[j].totaldocs)
                                continue;
                            temp = list[i];
                            list[i] = list[j];
                            list[j] = temp;
                            break;
                        // antal olästa texter
                        case 5:
                            if (list[i].unreaddocs >= list[j].unreaddocs)
                                continue;
                            temp = list[i];
                            list[i] = list[j];
                            list[j] = temp;
                            break;
                        // Skapare av mötet
                        case 6:
                            // Order 6 swaps when the creator name sorts later, or the creator is
                            // the same and the conference name sorts later.
                            if (list[i].creatorname.CompareTo(list[j].creatorname) > 0
                                ||
                                (list[i].creatorname == list[j].creatorname &&
                                list[i].name.CompareTo(list[j].name) > 0)
                                )
                            {
                                temp = list[i];
                                list[i] = list[j];
                                list[j] = temp;
                            }
                            break;

                    }

                }

            }
        }

        /// <summary>
        /// Same in-place exchange sort for activity entries. Order 1 puts the newest created first,
        /// 2 the lowest idle time first, 3 sorts by username, 4 by action, and 5 puts the latest
        /// updated first.
        /// </summary>
        public static void SortActvityList(ref ActivityEntry[] list, int order)
        {
            ActivityEntry temp;
            int n = list.Length;
            if (n < 2)
                return;
            for (int i = 0; i < n - 1; ++i)
            {
                for (int j = i + 1; j < n; ++j)
                {
                    switch (order)
                    {
                        // senast uppmärksammat
                        case 1:
                            if (list[i].created >= list[j].created)
                                continue;
                            temp = list[i];
                            list[i] = list[j];
                            list[j] = temp;
                            break;
                        // inaktivitet
                        case 2:
                            // Idle time ascending, so the most recently active user ends up first.
                            if (list[i].idle <= list[j].idle)
                                continue;
                            temp = list[i];
                            list[i] = list[j];
                            list[j] = temp;
                            break;
                        // namn
                        case 3:
                            if (list[i].username.CompareTo(list[j].username) <= 0)
                                continue;
                            temp = list[i];
                            list[i] = list[j];
                            list[j] = temp;
                            break;
                        // aktivitet
                        case 4:
                            // A pair where either action is null is never swapped, so entries
                            // without an action are not moved by that comparison.
                            if (list[i].action == null || list[j].action == null || list[i].action.CompareTo(list[j].action) <= 0)
                                continue;
                            temp = list[i];
                            list[i] = list[j];
                            list[j] = temp;
                            break;
                        // senaste inmatning
                        case 5:
                            if (list[i].updated >= list[j].updated)
                                continue;
                            temp = list[i];
                            list[i] = list[j];
                            list[j] = temp;
                            break;

                    }

                }

            }
        }
    }
}
