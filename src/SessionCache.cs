/*
 * Keeps one process-wide list of live sessions, guarded by a lock on the SessionCache type, and a
 * background cleaner thread that ends sessions the database no longer accepts or that have been
 * idle too long. Add creates the list and starts the cleaner on demand. Each cleaner pass picks
 * sessions to end while holding the lock, then notifies, saves and disposes them after releasing
 * it, so terminal writes never block Add, Remove or Get. Shutdown and Dispose set a kill flag and
 * interrupt the cleaner. The rest of the code declares plain data structs, terminal key codes and
 * the terminal I/O interface that sessions use.
 */
using System;
using System.Collections;
using System.Threading;

namespace RalsaTec {
    public class SessionCache {

        /// <summary>
        /// Incremented by the private constructor and decremented by the finalizer; nothing else
        /// changes it.
        /// </summary>
        public static int instances = 0;

        /// <summary>
        /// The SessionData objects of all live sessions. It stays null until the first Add, which
        /// is why every reader checks for null. Every member touches it only inside
        /// lock(typeof(SessionCache)).
        /// </summary>
        private static ArrayList cache;

        /// <summary>
        /// The running cleaner thread, or null when none runs. Add starts a new thread when this is
        /// null, and the thread sets it back to null on every exit path.
        /// </summary>
        private static Thread cleaner;

        /// <summary>
        /// Set by Shutdown and Dispose. The cleaner reads it once after each sleep and returns if
        /// it is set.
        /// </summary>
        private static bool killcleaner;

        /// <summary>
        /// Set at the very start of Shutdown, before the lock is taken. Nothing in this class reads
        /// it.
        /// </summary>
        public static bool shutdown;

        // Singleton class
        private SessionCache()
        {
            instances++;
        }
        ~SessionCache()
        {
            instances--;
        }
        
        /// <summary>
        /// Loops forever: sleep, force a garbage collection, check the kill flag, then run one
        /// pass. A pass collects the session ids, asks Db.KeepAlive which ids are still valid, and
        /// moves each invalid or idle session from the cache to a local list. After the lock is
        /// released, each moved session gets a farewell message and is then saved (idle case only)
        /// and disposed. The thread ends through a return, an interrupt or an unexpected exception,
        /// and the finally block clears cleaner in every case.
        /// </summary>
        public static void CleanerThread() {
            // Created lazily in a pass and set back to null at the end of it, so each pass starts
            // with no leftovers.
            ArrayList sessionsToKill = null;
            try {
                Util.ConsoleLog("Startar städ-tråd");
                while (true) {
                    // Interrupt from Shutdown or Dispose makes this Sleep throw
                    // ThreadInterruptedException, which is caught below. The thread therefore
                    // stops at once instead of waiting out the timeout.
                    Thread.Sleep(Constants.CLEANER_THREAD_TIMEOUT);
                    Util.ConsoleLog("Kör städ-tråd");
                    GC.Collect();
                    if (killcleaner) {
                        Util.ConsoleLog("Avslutar städ-tråd");
                        cleaner = null;
                        return;
                    }
                    int countBefore, countAfter;
                    DateTime start = DateTime.Now;
                    // Stays -1 when KeepAlive throws or returns null. In that case nothing is
                    // removed, and the summary log shows -1.
                    countBefore = -1;
                    String[] mySessions;
                    String[] validSessions = null;
                    lock (typeof(SessionCache)) {
                        // Add starts this thread inside its lock before cache is assigned, but the
                        // thread gets here only after taking the same lock, so cache already
                        // exists.
                        mySessions = new String[cache.Count];
                        if (cache.Count == 0) {
                            // Leaving through continue releases the lock and skips the timing log
                            // for an empty cache.
                            continue;
                        }
                        int i = 0;
                        foreach (SessionData sessionData in cache) {
                            mySessions[i++] = sessionData.sessionId;
                        }
                        try {
                            // The database call runs while the lock is held, so Add, Remove, Get
                            // and Count wait for it. If it throws, validSessions stays null and
                            // nothing is removed in this pass.
                            validSessions = Db.KeepAlive(mySessions);
                        } catch (Exception ex) {
                            Console.WriteLine("Exception i CleanerThread vid KeepAlive: " + ex.Message);
                            Util.Log("Exception i CleanerThread vid KeepAlive: " + ex.Message);
                        }
                        try {
                            if (validSessions == null) {
                                Console.WriteLine("CleanerThread: validSessions == null");
                                Util.Log("CleanerThread: validSessions == null");
                            } else {
                                // Counts the ids the database returned, not the cache size. For
                                // example, 5 cached sessions with 3 valid ids gives 3.
                                countBefore = validSessions.Length;
                                // Removing from an ArrayList while a foreach runs over it breaks
                                // the enumerator. Each removal therefore breaks out and the scan
                                // starts again from the top. Removing n sessions takes n+1 scans,
                                // and the loop ends after a scan that removes nothing.
                                bool removed = true;
                                while (removed) {
                                    removed = false;
                                    foreach (SessionData sessionData in cache) {
                                        bool valid = false;
                                        foreach (String mysession in validSessions) {
                                            if (sessionData.sessionId == mysession) {
                                                valid = true;
                                                break;
                                            }
                                        }
                                        DateTime timeout;
                                        // Maximalt till systemets timeout för den som har 0 i idleTimeout
                                        if ((sessionData.user.idleTimeout > 0) && (sessionData.user.idleTimeout < RalsaTec.Config.IdleTimeout)) {
                                            timeout = sessionData.userio.getLastInput().AddMinutes(sessionData.user.idleTimeout);
                                        } else {
                                            timeout = sessionData.userio.getLastInput().AddMinutes(RalsaTec.Config.IdleTimeout);
                                        }
                                        // A session is ended if its id is missing from the
                                        // database's list or its idle limit has passed. A session
                                        // with logout set is never taken here and stays in the
                                        // cache.
                                        if (!valid || (DateTime.Now > timeout)) {
                                            if (!sessionData.logout) {
                                                if (!valid) {
                                                    // The marker carries the reason past the lock. Later
                                                    // steps use it to pick the invalid-session message
                                                    // and to skip saving.
                                                    sessionData.sessionId = "INVALID";
                                                }
                                                if (sessionsToKill == null) {
                                                    sessionsToKill = new ArrayList();
                                                }
                                                sessionsToKill.Add(sessionData);
                                                cache.Remove(sessionData);
                                                removed = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        } catch (Exception ex) {
                            Console.WriteLine("Exception i CleanerThread (inom lock): " + ex.Message);
                            Util.Log("Exception i CleanerThread (inom lock): " + ex.Message);
                        }
                    }
                    // countAfter is the number of sessions removed in this pass, shown to users
                    // whose session was invalid.
                    if (sessionsToKill != null) {
                        countAfter = sessionsToKill.Count;
                    } else {
                        countAfter = 0;
                    }
                    // Runs outside the lock, so slow terminal output or saving does not hold up
                    // other cache users.
                    while (sessionsToKill != null && sessionsToKill.Count > 0) {
                        SessionData sessionData = (SessionData)sessionsToKill[0];
                        sessionsToKill.Remove(sessionData);
                        try {
                            sessionData.userio.linecount = 0;
                            sessionData.userio.NewLine(2);
                            if (sessionData.sessionId == "INVALID") {
                                sessionData.userio.WriteLine("Ditt sessionsid är inte giltigt. Du kopplas nu ner. Dina inställningar sparas inte.");
                                sessionData.userio.WriteLine("Server          : " + RalsaTec.Config.SystemName);
                                sessionData.userio.WriteLine("Inloggad tid    : " + (DateTime.Now - sessionData.logintime));
                                sessionData.userio.WriteLine("Idle-tid        : " + (DateTime.Now - sessionData.userio.getLastInput()));
                                // countBefore is the number of valid ids the database returned.
                                // countAfter is the number of sessions taken out in this pass.
                                sessionData.userio.WriteLine("Antal  sessioner: " + countBefore);
                                sessionData.userio.WriteLine("Dödade sessioner: " + countAfter);
                            } else {
                                // The notice is written in the normal highlight colour, then the
                                // normal text colour is set again.
                                Term.setColor(sessionData, sessionData.user.colors
															.get(Colorscheme.COLOR_NORMAL_HILIGHT));
                                // f_nerd selects the wording of the idle notice. Both texts log
                                // the user out the same way.
                                if (sessionData.user.Flag(User.f_nerd)) {
                                    sessionData.userio.WriteLine("Du loggas ut pga ineffektivitet. Välkommen åter.");
                                } else {
                                    sessionData.userio.WriteLine("Du loggas ut pga inaktivitet. Välkommen åter.");
                                }
                                Term.setColor(sessionData, sessionData.user.colors
															.get(Colorscheme.COLOR_NORMAL_TEXT));
                            }
                        } catch (Exception ex) {
                            // A failed notification is only logged. The session is still saved and
                            // disposed below.
                            Console.WriteLine("{0} CleanerThread: Exception vid notifiering till användare: {1}", Util.LogDate(), ex.Message);
                            Util.Log("CleanerThread: Exception vid notifiering till användare " + ex.Message);
                        }
                        try {
                            Console.WriteLine("{0} Börjar slänga ut inaktiv användare: {1}", Util.LogDate(), sessionData.user.name);
                            // Only idle sessions are saved. Sessions marked INVALID lose their
                            // settings, as the message above tells the user.
                            if (sessionData.sessionId != "INVALID") {
                                Console.WriteLine("{0} Sparar inaktiv användare {1}", Util.LogDate(), sessionData.user.name);
                                sessionData.SaveUserData();
                            }
                            // Dispose runs for both reasons. The session is already out of the
                            // cache, so Remove is not needed.
                            sessionData.Dispose();
                            Console.WriteLine("{0} Avslutat utslängning av inaktiv användare: {1}", Util.LogDate(), sessionData.user.name);
                        } catch (Exception ex) {
                            Util.Log("CleanerThread: Exception vid utslängning av användare: " + ex.Message);
                        }
                    }
                    sessionsToKill = null;
                    Util.ConsoleLog(String.Format("Tid för CleanerThread: {0} ({1} sessioner)",
                                                        Util.TimeDiffString(start, DateTime.Now), 
                                                        countBefore));
                }  
            } catch (ThreadInterruptedException) {
                cleaner = null;
            }  catch (Exception ex) {
                Console.WriteLine("{0} Fatal Exception i cleanerthread: {1}", Util.LogDate(), ex);
                Util.Log("CleanerThread: Fatal Exception (ska inte inträffa, meddela Bertil): " + ex);
                cleaner = null;
            } finally {
                Util.ConsoleLog("Avslutar Cleaner-tråden");
                cleaner = null;
            }  
        }
        
        /// <summary>
        /// Starts the cleaner if none runs, creates the list on first use, then appends. The
        /// ArrayList accepts the same session twice, and Remove takes out only one copy.
        /// </summary>
        public static void Add(SessionData sd) {
            lock(typeof(SessionCache))
            {
                if (cleaner == null) {
                   cleaner = new System.Threading.Thread(CleanerThread);
                   cleaner.Name = "Cleaner";
                   cleaner.Start();
                }
                if (cache == null) {
                    cache = new ArrayList();
                }
                cache.Add(sd);
            }
        }
        
        /// <summary>
        /// ArrayList.Remove drops the first equal entry and does nothing if sd is absent. Whenever
        /// the list is empty afterwards, usernameversion is set to -1 on sd's globalDbCache, even
        /// if sd was not in the list.
        /// </summary>
        public static void Remove(SessionData sd) {
            lock(typeof(SessionCache))
            {
                if (cache == null) {
                    return;
                }
                cache.Remove(sd);
                if (cache.Count <= 0) {
                    sd.globalDbCache.usernameversion = -1;
                }
            }
        }
        
        /// <summary>
        /// A list that was never created counts as empty.
        /// </summary>
        public static bool IsEmpty() {
            lock(typeof(SessionCache))
            {
                if (cache == null) {
                    return true;
                }
                return cache.Count == 0;
            }
        }
        /// <summary>
        /// Returns 0 before the first Add. Otherwise it returns the current list size read under
        /// the lock.
        /// </summary>
        public static int Count() {
            lock(typeof(SessionCache))
            {
                if (cache == null) {
                    return 0;
                }            
                return cache.Count;
            }
        }
        
        /// <summary>
        /// Signals the cleaner, then for each cached session saves its data, sets its shutdown flag
        /// and disposes it, in that order, and finally empties the list. The kill flag and the
        /// interrupt are set under the lock, so a cleaner pass in progress finishes first.
        /// </summary>
        public static void Shutdown() {
            shutdown = true;
            lock(typeof(SessionCache))
            {
                if (cleaner != null) {
                    killcleaner = true;
                    cleaner.Interrupt();
                }
                if (cache != null) {
                    foreach (SessionData sd in cache) {
                        sd.SaveUserData();
                        sd.shutdown = true;
                        sd.Dispose();
                    }
                    cache.Clear();
                }
            }
        }        
        
        /// <summary>
        /// Stops the cleaner and disposes every session like Shutdown, but saves nothing and leaves
        /// the disposed sessions in the list.
        /// </summary>
        public static void Dispose() {
            lock(typeof(SessionCache))
            {
                if (cleaner != null) {
                    killcleaner = true;
                    cleaner.Interrupt();
                }
                if (cache != null) {
                    foreach (SessionData sd in cache) {
                        sd.Dispose();
                    }
                }
            }
        }
        
        /// <summary>
        /// Looks up the first session whose user has this ezid and takes it out of the cache before
        /// returning it, so the caller gets sole ownership. Returning right after Remove ends the
        /// foreach before the enumerator is touched again. Returns null when nothing matches or the
        /// list does not exist yet.
        /// </summary>
        public static SessionData Get(String ezid) {
            lock(typeof(SessionCache))
            {
                if (cache == null) {
                    return null;
                }
                foreach (SessionData sd in cache) {
                    if (sd.user.ezid == ezid) {
                        cache.Remove(sd);
                        return sd;
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// Returns the shared list itself, not a copy, or null before the first Add. The lock
        /// covers only reading the field.
        /// </summary>
        public static ArrayList GetSessionList() {
            ArrayList sessionList;
            lock(typeof(SessionCache))
            {
                sessionList = cache;  
            }
            return sessionList;
        }
        
        /// <summary>
        /// Only disposes the session. The cache entry remains until Remove, Get or a cleaner pass
        /// takes it out.
        /// </summary>
        public static void terminateSession(SessionData sd) {
            sd.Dispose();
        }
    }
    
    /// <summary>
    /// One row of user activity: who, what, from where, and how long they have been logged on and
    /// idle.
    /// </summary>
    public struct ActivityEntry {
        public String userid;
        public String username;
        public String action;
        public String arg;
        public String userip;
        public String servername;
        public String userfrom;
        public DateTime created;
        public DateTime updated;
        public DateTime lastInput;
        public long loggedon;
        public long idle;
    }
    
    public struct Alias {
        public String name; // Två initialer + funktionsnamn (cn-createnote)
        public String content;
    }
    
    public struct ConferenceInfo {
        public DateTime created;
        public DateTime updated;
        public String name;
        public String ezid;
        public String creator;
        public String creatorname;
        public String parent;
        public String[] keywords;
        public int defaultpermission; /* ex. 0x0f */
        public int totaldocs;
        public int unreaddocs;
        public int nChildren;
    }
    
    /// <summary>
    /// accessed and created are long values in the format named in their comments, while accesses
    /// is a plain counter.
    /// </summary>
    public struct EarlDataRec {
        public long accessed;   // donKom-datumformat
        public int accesses;
        public long created;    // donKom-datumformat
        public String earl;
        public String url;
    }
    
    public struct FeedbackItem {
        public int value;
        public DateTime date;
        public String ezid;
    }
    
    public struct Filter {
        public DateTime created;
        public String type;
        public String arg1;
        public String arg2;
    }
        
    /// <summary>
    /// The filter record in numeric form, with a short type code and a long creation time. Filter
    /// holds the string form.
    /// </summary>
    public struct FilterDataRec {
        public int id;
        public String ezid;
        public short type;
        public String object1;
        public String subject;
        public int thread;
        public String creator;
        public String parentcreator;
        public long created;
    }

    public struct HelpEntry {
        public String name; // Functionname
        public String fullname; // Title of help entry
        public String syntax;
        public String seealso;
        public String[] description; // paragraphs
        public String category;
    }
        
    /// <summary>
    /// Identifies one document by conference id and document number.
    /// </summary>
    public struct HistoryRec {
        public String confid;
        public int docnum;
    }
    
    /// <summary>
    /// Values 1 to 127 are the raw ASCII control codes. Several names share one value (BS and
    /// CTRL_H are 8, TAB and CTRL_I 9, LF and CTRL_J 10, CR and CTRL_M 13), which C# enums allow.
    /// The editing keys start at 257, above any single byte value, so they cannot clash with a raw
    /// input character.
    /// </summary>
    public struct Keys {
        public enum KEYS {
            BS     = 8,
            TAB    = 9,
            LF     = 10,
            CR     = 13,
            ESC    = 27,
            SPC    = 32,
            DEL    = 127,
            CTRL_A = 1,
            CTRL_B = 2,
            CTRL_C = 3,
            CTRL_D = 4,
            CTRL_E = 5,
            CTRL_F = 6,
            CTRL_G = 7,
            CTRL_H = 8,
            CTRL_I = 9,
            CTRL_J = 10,
            CTRL_K = 11,
            CTRL_L = 12,
            CTRL_M = 13,
            CTRL_N = 14,
            CTRL_O = 15,
            CTRL_P = 16,
            CTRL_Q = 17,
            CTRL_R = 18,
            CTRL_S = 19,
            CTRL_T = 20,
            CTRL_U = 21,
            CTRL_V = 22,
            CTRL_W = 23,
            CTRL_X = 24,
            CTRL_Y = 25,
            CTRL_Z = 26,
            KEYBS = 257,   // Backspace
            KEYDEL = 258,   // Delete chr
            KEYDELWR = 259,   // Del. word to the right
            KEYDELWL = 260,   // Del. word to the left
            KEYDELEOL = 261,   // Del. to EOL
            KEYDELLINE = 262,   // Del. line
            KEYINSLINE = 263,   // Ins. line
            KEYHOME = 264,   // Home
            KEYEND = 265,   // End
            KEYLEFT = 266,   // Left
            KEYRIGHT = 267,   // Right
            KEYWORDL = 268,   // Word left
            KEYWORDR = 269,   // Word right
            KEYUP = 270,   // Up
            KEYINS = 271,   // Toggle ins/overwrite
            KEYDOWN = 272,   // Down
            KEYREFRESH = 273,   // ^R (toggle refresh of lines etc.)
            KEYREDRAW = 274,   // ^L (refresh input window on screen)
            KEYSAVE = 275,   // ^K (save data to file) (ASG).
            KEYABORT = 276,   // ESC-key
            KEYRESTORE = 277,   // F9-key (restore status lines)
            KEYPGDN = 278,   // PgDn
            KEYPGUP = 279,   // PgUp
            KEYF1 = 280,   // F1
            KEYF2 = 281,   // F2
            KEYF3 = 282,   // ESC, F3 Dump
            KEYF4 = 283,   // F4 Indentera
            KEYINDENT = 284,
            KEYBOF = 285,   // ^ (beginning of file)
            KEYEOF = 286    // $ (end of file)
        }
    }
    
    public struct LastLoggedInRec {
        public DateTime date;
        public String name;
    }
    
    public struct MessageHistoryEntry {
        public String author;
        public String message;
        public String time;
        public int type;
    }
    
    public struct ParseItem {
        public String name;
        public String ezid;
        public int type;
    }

    public struct Permission {
        /// <summary>
        /// Copies values from ConferenceAccess and ConferencePermissions as int constants, so they
        /// can be compared directly with the permission field.
        /// </summary>
        public const int WRITE = (int)ConferenceAccess.WRITE_PERMISSION;
        public const int RESPOND = ConferencePermissions.ALL;
        public String ezid;
        public int permission;
    }
    
    public struct Prompt {
        public String name;
        public ParseCommand command;
    }
    
    public struct Receiver {
        /// <summary>
        /// Value 4 is not used, and Faq is 5. The int constants mirror the enum so tagType can stay
        /// a plain int.
        /// </summary>
        public enum Type { Copy = 0, Recipient = 1, Forward = 2, PresentedTo = 3, Faq = 5 }
        public const int CC = (int)Type.Copy;
        public const int RECEIVER = (int)Type.Recipient;
        public const int FWD = (int)Type.Forward;
        public const int PRESENTED_TIL = (int)Type.PresentedTo;
        public const int FAQ = (int)Type.Faq;
        // ParseName flags for the receivers a text can be moved to, and for its own receivers.
        public const int MOVE = Parser.MATCH_BOTH;
        /// <summary>
        /// ANY matches header names only, while MOVE matches both, as the two Parser flags say.
        /// </summary>
        public const int ANY = Parser.MATCH_HEADER;
        public String id;   // Namn eller ezid.
        public bool received;
        public bool smtp;   // false=namn eller ezid, true=e-mail address
        public int tagType; // Länktyp: CC, RECEIVER, FWD, PRESENTED_TIL eller FAQ
        public String tagCreator;
        public DateTime tagTime;
    }

    /// <summary>
    /// dbread is set separately from docnum and id.
    /// </summary>
    public struct Reply {
        public int docnum;
        public String id;
        public String replyConf;
        public bool dbread;
    }
    
    /// <summary>
    /// Holds ids of system notes and presentations and a creation ratio, as system-wide values.
    /// </summary>
    public struct SystemValues
    {
        public String userNoteEZID;
        public String confNoteEzId;
        public String userPresentatationEZID;
        public String confPresentationEZID;
        public int confCreationRatio;
    }
    
    /// <summary>
    /// A single callback through which a new terminal width and height are passed on.
    /// </summary>
    public interface ITelnetNotification {
        void SetTerminalSize(int width, int height);
    }

    /// <summary>
    /// Terminal input and output for one session. The cleaner uses getLastInput to measure idle
    /// time, and it uses linecount, NewLine and WriteLine to show the farewell text.
    /// </summary>
    public interface IUserIO {
        DateTime getLastInput();
        int getIdleTimeInSeconds();
        bool userbreak {get; set;}
        int linecount {get; set;}
        bool autosize {get; set;}
        int height { get; set; }
        int width { get; set; }
        int charset {get; set;}
        bool spaceequalsenter {get; set;}
        String clientIp {get; set;}
        String username {get; set;}
        int terminalType {get; set;}
        int detectedEndOfLineCharacter {get; set;}
        byte[] inTab {get; set;}
        byte[] outTab {get; set;}
        /// <summary>
        /// Release any resources thatmight be used by the UserIO-object
        /// </summary>
        void Dispose();
            
        char GetChar();
        
        int getCurrentColor();
        
        string GetLine();
        String GetLine(int length);
        string GetLine(string format, params object[] args);
        string GetLine(string format, ref string overflow, params object[] args);
        string GetLine(string format, ref string overflow, out int status, params object[] args);
        string GetLine(string format, ref string overflow, ref Prompt promptstruct, params object[] args);

        void NewLine();
        void NewLine(int count);
        
        void SetCharset(int charset, bool setOnly);
        void SetTerminalSize(int width, int height);
        
        void Write(char ch);
        void Write(string arg);
        void Write(string format, params object[] args);
        /// <summary>
        /// Raw data över 8859-1, som KOM
        /// Man måste undvika att använda positionsmarkörer i strängen...
        /// </summary>
        /// <param name="s"></param>
        void WriteRaw(string s);
        void WriteLine();
        void WriteLine(string arg);
        void WriteLine(int arg);
        void WriteLine(string format,params object[] args);
    }
    
    /// <summary>
    /// Number of unread documents in the conference or item given by ezid.
    /// </summary>
    public struct UnreadListRec {
        public String ezid;
        public int unreadcount;
    }
    
    /// <summary>
    /// Call the supplied function, and provide the supplied arguments
    /// </summary>
    public delegate void parseFuncDelegate(SessionData sessiondata);

}
