/*
 * Base class for color schemes: a Hashtable maps integer display keys to color values, filled by
 * subclass constructors through add and read with get. colorsToCommaSeparatedString saves the
 * table as text, and colorsFromCommaSeparatedString restores it, replacing every entry. The alias
 * enum and classes at the end give other names to the same key numbers, so a lookup through an
 * alias reads the same entry.
 */
using System;
using System.Collections;

namespace RalsaTec
{
    public abstract class Colorscheme
    {
        public const int SCHEME_STANDARD = 0;
        public const int SCHEME_BOLD = 1;
        /// <summary>
        /// Keys are grouped in blocks of one hundred by name prefix, from the 100s (NORMAL and
        /// PROMPT) up to the 800s (WHO). These numbers are table keys, not colors.
        /// </summary>
        public const int COLOR_NORMAL_TEXT = 100;
        public const int COLOR_NORMAL_HILIGHT = 101;
        public const int COLOR_PROMPT_NORMAL = 102;
        public const int COLOR_PROMPT_HILIGHT = 103;
        public const int COLOR_DOCUMENT_NORMAL = 200;
        public const int COLOR_DOCUMENT_HILIGHT = 201;
        public const int COLOR_DOCUMENT_HEADER_NORMAL = 202;
        public const int COLOR_DOCUMENT_HEADER_HILIGHT = 203;
        public const int COLOR_MESSAGE_NORMAL = 300;
        public const int COLOR_MESSAGE_PRIVATE = 301;
        public const int COLOR_MESSAGE_PRESENCE = 302;
        public const int COLOR_MESSAGE_ANONYMOUS = 303;
        public const int COLOR_MESSAGE_SYSTEM = 304;
        public const int COLOR_EDITOR_NORMAL = 400;
        public const int COLOR_EDITOR_HILIGHT = 401;
        public const int COLOR_HELP_NORMAL = 500;
        public const int COLOR_HELP_HILIGHT = 501;
        public const int COLOR_LIST_CONF_1 = 600;
        public const int COLOR_LIST_CONF_2 = 601;
        public const int COLOR_LIST_CONF_3 = 602;
        public const int COLOR_LIST_CONF_4 = 603;
        public const int COLOR_LIST_CONF_5 = 604;
        public const int COLOR_LIST_SUBJECT_TEXT = 700;
        public const int COLOR_LIST_SUBJECT_DATE = 701;
        public const int COLOR_LIST_SUBJECT_NAME = 702;
        public const int COLOR_LIST_SUBJECT_SUBJECT = 703;
        public const int COLOR_LIST_SUBJECT_NORMAL = 704;
        public const int COLOR_LIST_SUBJECT_FEEDBACK = 705;
        public const int COLOR_WHO_TIME = 801;
        public const int COLOR_WHO_IDLE = 802;
        public const int COLOR_WHO_NAME = 803;
        public const int COLOR_WHO_ACTIVITY = 804;
        public const int COLOR_WHO_NORMAL = 805;
        
        /// <summary>
        /// Left null here; each subclass constructor assigns it before calling add.
        /// </summary>
        protected Hashtable table;

        /// <summary>
        /// Removing first turns add into insert-or-replace, because Hashtable.Add throws
        /// ArgumentException on a key already present; the later value for a key wins.
        /// </summary>
        public void add(int key, int color)
        {
            if (table.ContainsKey(key)) {
                table.Remove(key);
            }
            
            table.Add(key, color);
        }
        
        public int get(int key)
        {
            // For a key that was never added, table[key] is null, and unboxing null to int throws
            // NullReferenceException. Stored values must be boxed ints for this cast to succeed.
            return (int)(table[key]);
        }
        
        public void colorsFromCommaSeparatedString(string s)
        {
            // Clearing first makes the string replace the whole scheme. If a later pair throws,
            // only the pairs read before it remain.
            table.Clear();
            string[] pairs, keyAndColor;
            
            pairs = s.Split(',');
            foreach (string pair in pairs) {
                keyAndColor = pair.Split('=');
                // Both parts of each pair must parse with Convert.ToInt16 (-32768 to 32767) and
                // are widened to int by add. A pair without '=' throws IndexOutOfRangeException,
                // and an empty string throws FormatException. Example: "100=7,101=15" stores 100→7
                // and 101→15.
                add(Convert.ToInt16(keyAndColor[0]),Convert.ToInt16(keyAndColor[1]));
            }
        }
        
        public string colorsToCommaSeparatedString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int i = 0;

            // A comma goes only before entries after the first, giving text such as "100=7,101=15"
            // that colorsFromCommaSeparatedString reads back. Entries come out in Hashtable
            // enumeration order, not in insertion order.
            foreach (int k in table.Keys) {
                sb.Append(String.Format("{0}{1}={2}", i > 0 ? "," : "", k, (int)(table[k])));
                i++;
            }
            
            return sb.ToString();
        }
    }

    // Other names of the COLOR_* keys above, as the callers use them.
    public enum Colors
    {
        LINE_NAME_COLOR = Colorscheme.COLOR_NORMAL_TEXT,
        /// <summary>
        /// NAME_COLOR and FLAG_VALUE_COLOR share the value 101, so both read the same entry, and
        /// Enum.ToString on that value may return either name.
        /// </summary>
        NAME_COLOR = Colorscheme.COLOR_NORMAL_HILIGHT,
        FLAG_VALUE_COLOR = Colorscheme.COLOR_NORMAL_HILIGHT,
        NUM_MESSAGES = Colorscheme.COLOR_LIST_CONF_1,
        DATE_CREATED = Colorscheme.COLOR_LIST_CONF_2,
        CONFERENCE_NAME = Colorscheme.COLOR_LIST_CONF_3,
        CONFERENCE_MARKERS = Colorscheme.COLOR_LIST_CONF_4,
        ATTRIBUTES = Colorscheme.COLOR_LIST_CONF_5
    }

    public class Color
    {
        public const int TEXT = Colorscheme.COLOR_DOCUMENT_NORMAL;
        public const int FOOTER = Colorscheme.COLOR_DOCUMENT_HILIGHT;
    }

    public class ColorType
    {
        public const int PROMPT_COLOR = Colorscheme.COLOR_PROMPT_NORMAL;
        public const int PROMPT_EXTRA_COLOR = Colorscheme.COLOR_PROMPT_HILIGHT;
    }

    public class UserColors
    {
        public const int YELL = Colorscheme.COLOR_MESSAGE_NORMAL;
        public const int TELL = Colorscheme.COLOR_MESSAGE_PRIVATE;
        public const int USERINFO = Colorscheme.COLOR_MESSAGE_PRESENCE;
        public const int ANONYMOUS = Colorscheme.COLOR_MESSAGE_ANONYMOUS;
        public const int SERVER = Colorscheme.COLOR_MESSAGE_SYSTEM;
    }
}
