/*
 * Builds, writes and strips in-band color codes, and reads a key press to choose a character set.
 * A color code is two characters: the escape character 1, then the color value as a char. getColor
 * builds the code, setColor sends it through the session's user I/O, and
 * stripColorCodesFromString2 removes such pairs from text; these methods and getCurrentColor share
 * one static lock. DetectCharset reads key codes until one matches a listed letter code, Enter is
 * pressed, or reading fails.
 */
using System;
using System.Text;

namespace RalsaTec
{
    public class Term
    {
        public const int ESCAPECHAR = 1;
        public const int BLACK = 0;
        public const int BLUE = 1;
        public const int GREEN = 2;
        public const int CYAN = 3;
        public const int RED = 4;
        public const int MAGENTA = 5;
        public const int BROWN = 6;
        public const int LGREY = 7;
        public const int DGREY = 8;
        public const int LBLUE = 9;
        public const int LGREEN = 10;
        public const int LCYAN = 11;
        public const int LRED = 12; 
        public const int LMAGENTA = 13;
        public const int YELLOW = 14;
        public const int WHITE = 15;
        
        public const int _BLACK = BLACK;
        /// <summary>
        /// Background values are the foreground numbers times 16 (_BLUE 16 = 1×16, _WHITE 240 =
        /// 15×16). Adding one of each therefore gives a distinct value from 0 to 255, e.g. YELLOW +
        /// _BLUE = 14 + 16 = 30.
        /// </summary>
        public const int _BLUE = 16;
        public const int _GREEN = 32;
        public const int _CYAN = 48;
        public const int _RED = 64;
        public const int _MAGENTA = 80;
        public const int _BROWN = 96;
        public const int _LGREY = 112;
        public const int _DGREY = 128;
        public const int _LBLUE = 144;
        public const int _LGREEN = 160;
        public const int _LCYAN = 176;
        public const int _LRED = 192;
        public const int _LMAGENTA = 208;
        public const int _YELLOW = 224;
        public const int _WHITE = 240;
        /// <summary>
        /// BOLD (256) and RESET (272) lie above that range, yet still fit in the single char that
        /// getColor writes.
        /// </summary>
        public const int BOLD = 256;
        public const int RESET = 272;

        private static int[] ANSICOLORS = new int[] { BLACK, RED, GREEN, BROWN, BLUE,
                                                      MAGENTA, CYAN, LGREY };

        /// <summary>
        /// Shared by getColor, getCurrentColor, setColor and stripColorCodesFromString2. setColor
        /// holds it while calling getColor, which takes it again; this works because a C# lock is
        /// re-entrant on the same thread.
        /// </summary>
        private static object syncRoot = new Object();

        private Term() {}

        /// <summary>
        /// Returns "" when the user's f_show_color flag is unset or color is -1, so callers can
        /// append the result unconditionally.
        /// </summary>
        public static string getColor(SessionData sessiondata, int color)
        {
            string code;
            
            lock (syncRoot) {
                if(!sessiondata.user.Flag(User.f_show_color) || color == -1) {
                    code = "";
                } else {
                    code = new string(new char[] { (char)ESCAPECHAR, (char)color });
                }
            }
            
            return code;
        }

        public static int getCurrentColor(SessionData sessiondata)
        {
            int color;
            
            lock (syncRoot) {
                color = sessiondata.userio.getCurrentColor();
            }
                
            return color;
        }

        public static void setColor(SessionData sessiondata, int color)
        {
            string esccode;
            
            lock (syncRoot) {
                esccode = getColor(sessiondata, color);
                if(esccode != "") {
                    sessiondata.userio.Write(esccode);
                }
            }
        }

        public static string stripColorCodesFromString2(string s)
        {
            StringBuilder sb;
            bool doskip;
            int i;
            string stripped;
            
            lock (syncRoot) {
                sb = new StringBuilder();
                doskip = false; // Not skipping
                
                for(i=0; i<s.Length; i++) {
                    if(!doskip && s[i] == ESCAPECHAR) {
                        doskip = true;
                    } else if(doskip) {
                        doskip = false;
                    } else {
                        // Normalt tecken...
                        sb.Append(s[i]);
                    }
                }
                stripped = sb.ToString();
            }
            
            return stripped;
        }

        public static void DetectCharset(IUserIO userio) {

            int c;
            bool quit;

            userio.WriteLine("Tryck på något svenskt tecken för att detektera " +
                "teckenuppsättning");

            quit=false;
            // Key codes that match no case are ignored, and the loop reads again.
            while(!quit) {
                c = -1;
                try {
                    // If GetChar throws, the message goes to the process console, the loop ends,
                    // and no charset is set.
                    c = userio.GetChar();
                } catch(Exception e) {
                    Console.WriteLine("Exception: {0}", e.Message);
                    break;
                }

                // Switch labels must be distinct, so each code selects at most one charset.
                switch(c) {
                    
                // Enter
                case 13:
                    // Enter ends the loop without calling SetCharset.
                    userio.WriteLine("Skippar detekteringen, använder " +
                        "generisk tabell.");
                    quit = true;
                    break;
                
                // [ 
                case 91: 
                // \ 
                case 92: 
                // ] 
                case 93: 
                // { 
                case 123: 
                    // | 
                case 124: 
                    // } 
                case 125: 
                    // These ASCII codes are the positions that 7-bit Swedish (ISO 646) variants
                    // use for the Swedish letters, so receiving one selects the generic table.
                    userio.SetCharset(Constants.CHARSET_GENERIC, true);
                    userio.WriteLine("Generisk teckentabell detekterad.");
                    quit=true;
                    break;

                // Ö in ISO-8859-1
                case 214: 
                // ö
                case 246: 
                // Ä
                case 196: 
                // ä
                case 228: 
                // Å
                case 197: 
                // å
                case 229: 
                    userio.SetCharset(Constants.CHARSET_ISO_8859_1, true);
                    userio.WriteLine("ISO-8859-1 teckentabell detekterad.");
                    quit=true;
                    break;
                
                // ä in IBM-CP437
                case 132: 
                // Ä
                case 142: 
                // Ö
                case 153: 
                // ö
                case 148: 
                // Å
                case 143: 
                // å
                case 134: 
                    userio.SetCharset(Constants.CHARSET_CP437, true);
                    userio.WriteLine("IBM CP437 teckentabell detekterad.");
                    quit=true;
                    break;
                
                // Ä in MAC  
                case 128: 
                // ö
                case 154: 
                // ä
                case 138: 
                // Å
                case 129: 
                // å
                case 140: 
                // Ö
                case 133:
                    userio.SetCharset(Constants.CHARSET_MAC, true);
                    userio.WriteLine("Machintosh teckentabell detekterad.");
                    quit=true;
                    break;

                // Æ, æ, Ø, ø i Norge
                case 198:
                case 230:
                case 216:
                case 248:
                    // 198, 230, 216 and 248 are Æ, æ, Ø and ø in ISO-8859-1, the same encoding as
                    // the Swedish group above, but these codes select the Norwegian variant.
                    userio.SetCharset(Constants.CHARSET_NORWEIGAN_ISO_8859_1, true);
                    userio.WriteLine("Norsk teckentabell detekterad.");
                    quit=true;
                    break;
                }
            }
        }
    }
}
