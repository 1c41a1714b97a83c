/*
 * Holds the header of one text (number, author, creation time, line count, reply link, receivers
 * and subject) and prints it to a session's user I/O in Swedish. Display writes the title line, an
 * optional poll deadline and the reply line, then the receivers grouped by type through
 * printReceivers in the order RECEIVER, CC, FWD, FAQ, and finally the subject. Names come from
 * Db.NameFromId, and colors switch between the user's normal and highlight header colors around
 * names and numbers. The static instances counter rises in each constructor and falls in the
 * finalizer.
 */
using System;
using System.Collections;

namespace RalsaTec
{
    public class Header
    {
        public const int SIZE_SUBJECT = 71;
        /// <summary>
        /// Counts headers created minus headers finalized; the finalizer runs only when the garbage
        /// collector reclaims an object, so the count can lag behind objects that are already
        /// unreachable.
        /// </summary>
        public static int instances = 0;
        public string author;
        public DateTime created;
        public int docnum;
        public int discussionId;
        public ArrayList receivers;
        public ArrayList replies;
        public ArrayList spoilerLines;
        public int nReceivers;
        public int nLines;
        public int currentLine;

        public int replyTo;
        public string replyConf;
        public string replyCreator;

        //Subject
        public string subject;

        //For db read/updating
        public bool dbread;

        public int positiveFeedback;
        public int negativeFeedback;

        public DateTime pollTimeLimit;

        public Header()
        {
            instances++;
            receivers = new ArrayList();
            replies = new ArrayList();
            spoilerLines = new ArrayList();
            nReceivers = 0;
            nLines = 0;
            currentLine = 0;
            // A docnum of 0 marks a text not yet stored; Display prints it as a new text instead
            // of with a number.
            this.docnum = 0;
            this.subject = "";
            created = DateTime.Now;
        }

        ~Header()
        {
            instances--;
        }

        /// <summary>
        /// Compares ids with string equality in a linear scan; the parameter hides the field, so
        /// the caller decides which list is searched. Every element must be a Receiver or the
        /// foreach cast throws.
        /// </summary>
        public bool receiverExists(ArrayList receivers, string ezid)
        {
            foreach (Receiver r in receivers)
            {
                if (r.id == ezid)
                {
                    return true;
                }
            }
            return false;
        }

        private void printReceivers(SessionData sessiondata, ArrayList receivers, int type)
        {
            IUserIO userio = sessiondata.userio;
            foreach (Receiver receiver in receivers)
            {
                // Receivers with a null or empty id are left out, and only those of the requested
                // type are printed, one line each.
                if (receiver.tagType == type && receiver.id != null && receiver.id != "")
                {
                    switch (type)
                    {
                        case Receiver.RECEIVER:
                            userio.Write("Mottagare: ");
                            break;
                        case Receiver.CC:
                            userio.Write("Kopia: ");
                            break;
                        case Receiver.FAQ:
                            userio.Write("FAQ: ");
                            break;
                        case Receiver.FWD:
                            userio.Write("Vidarebefordrad: ");
                            break;
                        default:
                            userio.Write("Okänd: ");
                            break;
                    }
                    userio.Write(Db.NameFromId(sessiondata, receiver.id));
                    // The tagger and time are shown only when someone other than the author added
                    // the receiver, for example a forward by another user.
                    if (receiver.tagCreator != null && receiver.tagCreator != "" && this.author != receiver.tagCreator)
                    {
                        // f_smart_date chooses the smart date format instead of the long one, the
                        // same choice Display makes for the creation date.
                        userio.Write(" ({0}, {1})", Db.NameFromId(sessiondata, receiver.tagCreator), (sessiondata.user.Flag(User.f_smart_date)) ? Util.NiceWriteDate(receiver.tagTime, Util.DATE_FMT_SMART) : Util.NiceWriteDate(receiver.tagTime, Util.DATE_FMT_LONG));
                    }
                    userio.NewLine();
                }
            }
        }

        public void Display(SessionData sessiondata, bool showSubject)
        {
            Display(sessiondata, showSubject, false);
        }
        public void Display(SessionData sessiondata, bool showSubject, bool poll)
        {
            IUserIO userio = sessiondata.userio;
            Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_DOCUMENT_HEADER_NORMAL));
            // docnum 0 wins over poll, so an unsaved poll still reads as a new text.
            if (docnum == 0)
                userio.Write("Ny text ");
            else if (poll == true)
                userio.Write("Enkät {0} ", docnum);
            else
                userio.Write("Text {0} ", docnum);
            userio.Write("skriven av ");
            Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_DOCUMENT_HEADER_HILIGHT));
            userio.Write(Db.NameFromId(sessiondata, author));
            Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_DOCUMENT_HEADER_NORMAL));
            userio.WriteLine("; {0}; {1}", Util.NiceWrite(sessiondata, nLines, "inga rader", "rad", "rader"), (sessiondata.user.Flag(User.f_smart_date)) ? Util.NiceWriteDate(created, Util.DATE_FMT_SMART) : Util.NiceWriteDate(created, Util.DATE_FMT_LONG));

            if (poll == true)
                userio.WriteLine(" ** Redovisningsdatum: " + this.pollTimeLimit);

            // There is no reply line when the replied-to creator is empty or sys:root; a replyTo
            // of 0 or less shows the replied-to text as deleted.
            if (replyCreator != null && replyCreator != "" && replyCreator != "sys:root")
            {
                userio.Write("Kommentar till ");
                if (replyTo > 0)
                    userio.Write("text {0} ", replyTo);
                else
                {
                    Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_DOCUMENT_HEADER_HILIGHT));
                    userio.Write("raderad text ");
                    Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_DOCUMENT_HEADER_NORMAL));
                }
                userio.Write("av ");
                Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_DOCUMENT_HEADER_HILIGHT));
                userio.Write(Db.NameFromId(sessiondata, replyCreator));
                Term.setColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_DOCUMENT_HEADER_NORMAL));
                // The conference is named only when it is not a user id and not already listed
                // among the receivers, so it is not printed twice.
                if (replyConf != null && replyConf != "" && !Db.IsUserEzid(sessiondata, replyConf) && !receiverExists(receivers, replyConf))
                    userio.Write(" i {0}", Db.NameFromId(sessiondata, replyConf));
                userio.NewLine();
            }

            printReceivers(sessiondata, receivers, Receiver.RECEIVER);
            printReceivers(sessiondata, receivers, Receiver.CC);
            printReceivers(sessiondata, receivers, Receiver.FWD);
            printReceivers(sessiondata, receivers, Receiver.FAQ);


            if (showSubject)
            {
                userio.WriteLine("Ärende: {0}{1}{2}", Term.getColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_DOCUMENT_HEADER_HILIGHT)), subject, Term.getColor(sessiondata, sessiondata.user.colors.get(Colorscheme.COLOR_DOCUMENT_HEADER_NORMAL)));
                // The label Ärende: plus its space is 8 characters, so the dashes span both label
                // and subject; subject Hej gives 11 dashes. The color codes from getColor are not
                // counted.
                userio.WriteLine("".PadLeft(subject.Length + 8, '-'));
            }
            return;


        }
    }

}
