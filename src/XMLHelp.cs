/*
 * Keeps help entries read from easyhelp.xml in a static list and prints the one a user asks for.
 * getInstance creates the single instance on first use. It reloads the list when none is loaded or
 * when the file's write time is newer than the last load, so edits take effect at the next
 * getInstance. Load rebuilds the list in place, and printHelp only reads it.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections;

namespace RalsaTec
{
	public class XMLHelp
	{
		private static XMLHelp instance = null;
		private const string filename = "easyhelp.xml";
		/// <summary>
		/// Tick 0 is earlier than any file time, and a null helpEntries forces the first load
		/// anyway.
		/// </summary>
		private static DateTime lastUpdated = new DateTime(0);

		private static ArrayList helpEntries = null;

		public static XMLHelp getInstance()
		{
			if (instance == null)
			    instance = new XMLHelp();
			if (helpEntries == null || lastUpdated < File.GetLastWriteTime(filename))
			{
				Load();
				// Set even when Load fails; a broken file is not reread until its write time changes
				// again.
				lastUpdated = File.GetLastWriteTime(filename);
			}
			return instance;
		}

		private XMLHelp()
		{
		}

		public static void Load()
		{
			XmlTextReader r = null;
			XmlDocument   doc = null;

			try
			{
				r = new XmlTextReader(filename);
				// Stops the reader from resolving external DTDs or entities named in the file.
				r.XmlResolver = null;
				doc = new XmlDocument();
				
				Console.WriteLine("Laddar XML...");
				DateTime now = DateTime.Now;
				// The whole file is parsed here, before the list is cleared, so a malformed file
				// raises XmlException while the previous entries are still in place.
				doc.Load(r);
				Console.WriteLine("XML-data laddat ({0}ms)",(long)new TimeSpan(DateTime.Now.Ticks - now.Ticks).TotalMilliseconds);
				now = DateTime.Now;
			
				ArrayList descriptionList = new ArrayList();	// As there could be many <description> tags in a single help entry
				if(helpEntries == null)
				    helpEntries = new ArrayList();
				else
				    helpEntries.Clear();

				// Each element directly under the root is one entry, whatever its tag; only its
				// attributes and child elements are read.
				foreach (XmlNode helpEntry in doc.DocumentElement.ChildNodes)
				{
					// Comments and other non-element nodes have no attributes and are no entries.
					if(helpEntry.NodeType != XmlNodeType.Element)
					    continue;
					HelpEntry h = new HelpEntry();
					descriptionList.Clear();

					// Attributes other than name, fullname and category are ignored, and a missing
					// one leaves its field null.
					foreach (XmlAttribute attr in helpEntry.Attributes) 
					{
					    switch(attr.Name) 
					    {
					        case "name":
						    h.name = attr.Value;
						    break;
					        case "fullname":
						    h.fullname = attr.Value;
						    break;
					        case "category":
						    h.category = attr.Value;
						    break;
					    }
					}
					if(helpEntry.HasChildNodes)
					{
					    foreach (XmlNode helpData in helpEntry.ChildNodes) 
					    {
					        switch(helpData.Name) 
					        {
						    case "syntax":
						        // InnerXml keeps any markup inside the element as text. When
						        // syntax or seealso is repeated, only the last one is kept, while
						        // every description is collected in order.
						        h.syntax = helpData.InnerXml;
						        break;
						    case "description":
						        descriptionList.Add(helpData.InnerXml);
						        break;
						    case "seealso":
						        h.seealso = helpData.InnerXml;
						        break;
					        }
					    }
					}
					// An entry without descriptions keeps description null, which printHelp checks
					// for.
					if(descriptionList.Count > 0)
					{
					    h.description = new string[descriptionList.Count];
					    for(int i=0;i<descriptionList.Count;i++)
						h.description[i] = (string)descriptionList[i];
					}
					helpEntries.Add(h);
				}
			}
			catch(XmlException e)
			{
				Console.WriteLine("XmlException in Load(): " + e.Message);
				// A file broken at the first load leaves no entries, not a null list.
				if(helpEntries == null)
				    helpEntries = new ArrayList();
				return;
			}
			finally
			{
				if(r != null)
				    r.Close();
				doc = null;
			}
		}

		/// <summary>
		/// helpEntries is loaded by the time this runs, because the only instance comes from
		/// getInstance, which loads before returning it.
		/// </summary>
		public void printHelp(SessionData sessiondata, string s)
		{
			ArrayList matches = new ArrayList();

			if(s == null || s == "")
			{
				sessiondata.userio.WriteLine("Du måste ange ett sökord.");
				return;
			}

			for(int i=0;i<helpEntries.Count;i++)
			{
				HelpEntry help = (HelpEntry)helpEntries[i];
				// The search word and the name are both lowercased first, so matching through
				// Util.MatchStrings ignores case.
				if(Util.MatchStrings(s.ToLower(),help.name.ToLower()))
				    matches.Add(help);
			}

			// When there are several matches, only their names are listed, one per line, and no
			// entry is shown.
			if(matches.Count > 1)
			{
				sessiondata.userio.WriteLine("Flertydigt, följande hjälp finns som matchar '{0}':",s);
				sessiondata.userio.NewLine();
				foreach(HelpEntry h in matches)
				    sessiondata.userio.WriteLine("{0}",h.name);
			}
			else if (matches.Count == 1)
			{
				HelpEntry h = (HelpEntry)matches[0];
				// Each section appears only when its field is non-empty. It shows a heading in the
				// highlight colour, then its text in the normal colour, indented eight spaces, and
				// each section after the first starts with a blank line.
				if(h.fullname != null && h.fullname != "")
				{
					Term.setColor(sessiondata,sessiondata.user.colors.get(Colorscheme.COLOR_HELP_HILIGHT));
				    sessiondata.userio.WriteLine("KOMMANDO");
					Term.setColor(sessiondata,sessiondata.user.colors.get(Colorscheme.COLOR_HELP_NORMAL));
				    sessiondata.userio.WriteLine("        {0}",h.fullname);
				}
				if(h.syntax != null && h.syntax != "")
				{
				    sessiondata.userio.NewLine();
					Term.setColor(sessiondata,sessiondata.user.colors.get(Colorscheme.COLOR_HELP_HILIGHT));
				    sessiondata.userio.WriteLine("SYNTAX");
					Term.setColor(sessiondata,sessiondata.user.colors.get(Colorscheme.COLOR_HELP_NORMAL));
				    sessiondata.userio.WriteLine("        {0}", h.syntax);
				}
				if(h.description != null && h.description.Length > 0)
				{
				    sessiondata.userio.NewLine();
					Term.setColor(sessiondata,sessiondata.user.colors.get(Colorscheme.COLOR_HELP_HILIGHT));
				    sessiondata.userio.WriteLine("BESKRIVNING");
					Term.setColor(sessiondata,sessiondata.user.colors.get(Colorscheme.COLOR_HELP_NORMAL));
				    // Each description element prints as its own indented line, in file order.
				    for(int i=0;i<h.description.Length;i++)
					    sessiondata.userio.WriteLine("        {0}",h.description[i]);
				}
				if(h.seealso != null && h.seealso != "")
				{
				    sessiondata.userio.NewLine();
					Term.setColor(sessiondata,sessiondata.user.colors.get(Colorscheme.COLOR_HELP_HILIGHT));
				    sessiondata.userio.WriteLine("SE OCKSÅ");
					Term.setColor(sessiondata,sessiondata.user.colors.get(Colorscheme.COLOR_HELP_NORMAL));
				    sessiondata.userio.WriteLine("        {0}", h.seealso);
				}
			}
			else
			    sessiondata.userio.WriteLine("Hittade ingen hjälp som matchade '{0}'.", s);
		}
	}
}
