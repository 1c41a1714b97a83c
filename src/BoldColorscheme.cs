/*
 * Two fixed color schemes fill the inherited key-to-value table in their constructors.
 * BoldColorscheme maps every COLOR_* key to either Term.BOLD or Term.RESET, so output differs by
 * boldness rather than by hue. BoldColorschemeOld maps its keys to the foreground numbers
 * Term.LGREY and Term.WHITE instead. Each constructor creates the Hashtable before its first add
 * call, because Colorscheme leaves the field unset and add reads it.
 */
using System.Collections;

namespace RalsaTec
{
    /// <summary>
    /// Covers all 33 COLOR_* keys declared in Colorscheme, so get finds an entry for any of them.
    /// Highlight keys get BOLD (256) and the rest get RESET (272); both values lie above the 0–255
    /// range of the combined foreground and background numbers in Term.
    /// </summary>
    public class BoldColorscheme : Colorscheme
    {
        public BoldColorscheme() {

            table = new Hashtable();
            add(COLOR_NORMAL_TEXT, Term.RESET);
            add(COLOR_NORMAL_HILIGHT, Term.BOLD);
            add(COLOR_PROMPT_NORMAL, Term.RESET);
            add(COLOR_PROMPT_HILIGHT, Term.RESET);
            add(COLOR_DOCUMENT_NORMAL, Term.RESET);
            add(COLOR_DOCUMENT_HILIGHT, Term.BOLD);
            add(COLOR_DOCUMENT_HEADER_NORMAL, Term.RESET);
            add(COLOR_DOCUMENT_HEADER_HILIGHT, Term.BOLD);
            add(COLOR_MESSAGE_NORMAL, Term.RESET);
            add(COLOR_MESSAGE_PRIVATE, Term.BOLD);
            add(COLOR_MESSAGE_PRESENCE, Term.RESET);
            add(COLOR_MESSAGE_ANONYMOUS, Term.RESET);
            add(COLOR_MESSAGE_SYSTEM, Term.RESET);
            add(COLOR_EDITOR_NORMAL, Term.RESET);
            add(COLOR_EDITOR_HILIGHT, Term.BOLD);
            add(COLOR_HELP_NORMAL, Term.RESET);
            add(COLOR_HELP_HILIGHT, Term.BOLD);
            add(COLOR_LIST_CONF_1, Term.RESET);
            add(COLOR_LIST_CONF_2, Term.RESET);
            add(COLOR_LIST_CONF_3, Term.BOLD);
            add(COLOR_LIST_CONF_4, Term.RESET);
            add(COLOR_LIST_CONF_5, Term.BOLD);
            add(COLOR_LIST_SUBJECT_NORMAL, Term.RESET);
            add(COLOR_LIST_SUBJECT_TEXT, Term.RESET);
            add(COLOR_LIST_SUBJECT_DATE, Term.BOLD);
            add(COLOR_LIST_SUBJECT_NAME, Term.RESET);
            add(COLOR_LIST_SUBJECT_SUBJECT, Term.BOLD);
            add(COLOR_LIST_SUBJECT_FEEDBACK, Term.RESET);
            add(COLOR_WHO_NORMAL, Term.RESET);
            add(COLOR_WHO_TIME, Term.RESET);
            add(COLOR_WHO_IDLE, Term.RESET);
            add(COLOR_WHO_NAME, Term.BOLD);
            add(COLOR_WHO_ACTIVITY, Term.RESET);
        }
    }

    /// <summary>
    /// Defines 28 keys and leaves out the five COLOR_WHO_* keys. Each remaining key gets light grey
    /// (7) where BoldColorscheme uses RESET, and white (15) where it uses BOLD.
    /// </summary>
    public class BoldColorschemeOld : Colorscheme
    {
        public BoldColorschemeOld() {

            // A new table per instance, so two scheme objects never share entries.
            table = new Hashtable();
            add(COLOR_NORMAL_TEXT, Term.LGREY);
            add(COLOR_NORMAL_HILIGHT, Term.WHITE);
            add(COLOR_PROMPT_NORMAL, Term.LGREY);
            add(COLOR_PROMPT_HILIGHT, Term.LGREY);
            add(COLOR_DOCUMENT_NORMAL, Term.LGREY);
            add(COLOR_DOCUMENT_HILIGHT, Term.WHITE);
            add(COLOR_DOCUMENT_HEADER_NORMAL, Term.LGREY);
            add(COLOR_DOCUMENT_HEADER_HILIGHT, Term.WHITE);
            add(COLOR_MESSAGE_NORMAL, Term.LGREY);
            add(COLOR_MESSAGE_PRIVATE, Term.WHITE);
            add(COLOR_MESSAGE_PRESENCE, Term.LGREY);
            add(COLOR_MESSAGE_ANONYMOUS, Term.LGREY);
            add(COLOR_MESSAGE_SYSTEM, Term.LGREY);
            add(COLOR_EDITOR_NORMAL, Term.LGREY);
            add(COLOR_EDITOR_HILIGHT, Term.WHITE);
            add(COLOR_HELP_NORMAL, Term.LGREY );
            add(COLOR_HELP_HILIGHT, Term.WHITE);
            add(COLOR_LIST_CONF_1, Term.LGREY);
            add(COLOR_LIST_CONF_2, Term.LGREY);
            add(COLOR_LIST_CONF_3, Term.WHITE);
            add(COLOR_LIST_CONF_4, Term.LGREY);
            add(COLOR_LIST_CONF_5, Term.WHITE);
            add(COLOR_LIST_SUBJECT_NORMAL, Term.LGREY);
            add(COLOR_LIST_SUBJECT_TEXT, Term.LGREY);
            add(COLOR_LIST_SUBJECT_DATE, Term.WHITE);
            add(COLOR_LIST_SUBJECT_NAME, Term.LGREY);
            add(COLOR_LIST_SUBJECT_SUBJECT, Term.WHITE);
            add(COLOR_LIST_SUBJECT_FEEDBACK, Term.LGREY);
        }
    }
}
