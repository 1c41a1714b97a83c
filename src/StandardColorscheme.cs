/*
 * Color scheme that gives each of the 33 COLOR_* keys a foreground color number from Term (0–15).
 * It uses several hues, where the bold schemes use only two values.
 */
using System.Collections;

namespace RalsaTec
{
    public class StandardColorscheme : Colorscheme
    {
        public StandardColorscheme() 
        {
            // The table must exist before the first add, because Colorscheme does not create it.
            table = new Hashtable();
            // Values here are plain foreground numbers with no background added, so each stays
            // within 0–15 and fits in the single code character that getColor emits.
            add(COLOR_NORMAL_TEXT, Term.LGREY);
            add(COLOR_NORMAL_HILIGHT, Term.WHITE);
            add(COLOR_PROMPT_NORMAL, Term.YELLOW);
            add(COLOR_PROMPT_HILIGHT, Term.WHITE);
            add(COLOR_DOCUMENT_NORMAL, Term.LGREY);
            add(COLOR_DOCUMENT_HILIGHT, Term.WHITE);
            add(COLOR_DOCUMENT_HEADER_NORMAL, Term.LCYAN);
            add(COLOR_DOCUMENT_HEADER_HILIGHT, Term.WHITE);
            add(COLOR_MESSAGE_NORMAL, Term.LCYAN);
            add(COLOR_MESSAGE_PRIVATE, Term.WHITE);
            add(COLOR_MESSAGE_PRESENCE, Term.LGREEN);
            add(COLOR_MESSAGE_ANONYMOUS, Term.LMAGENTA);
            add(COLOR_MESSAGE_SYSTEM, Term.LRED);
            add(COLOR_EDITOR_NORMAL, Term.LGREY);
            add(COLOR_EDITOR_HILIGHT, Term.WHITE);
            add(COLOR_HELP_NORMAL, Term.LGREY);
            add(COLOR_HELP_HILIGHT, Term.WHITE);
            add(COLOR_LIST_CONF_1, Term.WHITE);
            add(COLOR_LIST_CONF_2, Term.YELLOW);
            add(COLOR_LIST_CONF_3, Term.LGREEN);
            add(COLOR_LIST_CONF_4, Term.LGREY);
            add(COLOR_LIST_CONF_5, Term.WHITE);
            add(COLOR_LIST_SUBJECT_NORMAL, Term.LGREY);
            add(COLOR_LIST_SUBJECT_TEXT, Term.LGREY);
            add(COLOR_LIST_SUBJECT_DATE, Term.YELLOW);
            add(COLOR_LIST_SUBJECT_NAME, Term.LGREEN);
            add(COLOR_LIST_SUBJECT_SUBJECT, Term.WHITE);
            add(COLOR_LIST_SUBJECT_FEEDBACK, Term.LCYAN);
            add(COLOR_WHO_NORMAL, Term.LGREY);
            add(COLOR_WHO_TIME, Term.LGREY);
            add(COLOR_WHO_IDLE, Term.LGREY);
            add(COLOR_WHO_NAME, Term.WHITE);
            add(COLOR_WHO_ACTIVITY, Term.LGREY);
        }
    }
}
