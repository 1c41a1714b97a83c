/*
 * Holds the listing commands for conferences, their members and feedback. cmdListConferences
 * parses its parameters and then either prints a flat table, sorted by one of six orders or
 * filtered by a search word, or prints the conference tree through the recursive helpers. The two
 * member commands resolve a conference, collect the member names and print them sorted. The
 * feedback commands fetch negative (type 1) or positive (type 0) feedback for an optional number
 * of days. They print it in batches of headers the size of the screen, each entry through
 * PrintSubjectFeedbackData, and the Old variants differ in how a batch advances the index.
 */
using System;
using System.Collections.Generic;

namespace RalsaTec
{
	public partial class Dispatcher
	{
		// Command: List Conferences (LM)
		public static void cmdListConferences(SessionData sessiondata)
		{
			IUserIO userio = sessiondata.userio;
			// The list is fetched once and serves both the flat table and the tree view.
			ConferenceInfo[] list = Db.GetConferenceList(sessiondata);
			bool skipMemberConfs = false;
			bool onlyMemberConfs = false;
			bool sortByCreator = false;
			// curCreator holds the creator of the last group heading, so a new heading is written
			// only when creatorname changes. This relies on sort order 6 having grouped the list
			// by creator.
			string curCreator = "";
			// The depth limit passed to the recursion is 10 unless a "/1" to "/5" switch lowers
			// it.
			int treeLimit = 10;

			string parameters = sessiondata.parameters;

			// "träd" forces the tree view and skips every flat-listing option.
			if (parameters.IndexOf("träd") >= 0)
			{
				parameters = parameters.Replace("träd", "").Trim();
			}
			else
			{
				if (parameters.IndexOf("ejmed") >= 0)
				{
					skipMemberConfs = true;
					parameters = parameters.Replace("ejmed", "").Trim();
				}
				if (parameters.IndexOf("endmed") >= 0)
				{
					onlyMemberConfs = true;
					parameters = parameters.Replace("endmed", "").Trim();
				}
				// Check sort order
				bool useSortOrder = false;
				// With no parameters the user's stored sort order is used, and its heading line is
				// not written.
				if (parameters == "")
				{
					useSortOrder = true;
					if (sessiondata.user.conferenceSortOrder >= 0)
						parameters = sessiondata.user.conferenceSortOrder.ToString();
				}
				int sortOrder = Util.StringToInt(parameters);
				// Only 1 to 6 count as sort orders. The choice is saved on the user, and the
				// parameters are cleared so they are not also taken as a search word. Example: a
				// parameter of "2" sorts by update date and adds a date column.
				if (sortOrder >= 1 && sortOrder <= 6)
				{
					if (!useSortOrder)
					{
						userio.WriteLine("Möteslista sorterad på '{0}'",
										 Util.sortOrderToString(sortOrder));
						userio.NewLine();
					}
					Util.SortConferenceInfoList(ref list, sortOrder);
					sessiondata.user.conferenceSortOrder = sortOrder;
					if (sortOrder == 6)
					{
						sortByCreator = true;
					}
					parameters = ""; // Clear search string since it isn't a search this time
				}

				// Order 0 resets the saved order and falls through to the tree view below. Any
				// other value produces the flat table and returns.
				if (sortOrder == 0)
				{
					sessiondata.user.conferenceSortOrder = 0;
				}
				else
				{
					if (parameters != "")
					{
						userio.WriteLine("Listar möten som innehåller sökordet eller nyckelordet '{0}'",
										parameters);
						userio.NewLine();
					}

					int hitCounter = 0;
					foreach (ConferenceInfo curconf in list)
					{
						if (userio.userbreak) break;
						// The membership filters run before the search match, and rows skipped
						// here are not counted as hits.
						if ((skipMemberConfs && Util.IsMember(sessiondata, curconf.ezid)) ||
							(onlyMemberConfs && !Util.IsMember(sessiondata, curconf.ezid)))
						{
							continue;
						}
						string listString = "";
						if (sortOrder == 1 || sortOrder == 2)
						{
							// Insert created/updated date
							listString += String.Format(" {0}{1} ",
								Term.getColor(sessiondata,
								  sessiondata.user.colors.get((int)Colors.DATE_CREATED)),
								(sortOrder == 1 ?
								  Util.NiceWriteDate(curconf.created, Util.DATE_FMT_LONG_WITHOUT_SECONDS) :
								  Util.NiceWriteDate(curconf.updated, Util.DATE_FMT_LONG_WITHOUT_SECONDS)));
						}
						// Each count is right-aligned in 7 columns, so the numeric part takes 15
						// visible characters after the color code.
						listString += String.Format("{0}{1,7} {2,7}",
							Term.getColor(sessiondata,
							  sessiondata.user.colors.get((int)Colors.NUM_MESSAGES)),
							curconf.totaldocs,
							curconf.unreaddocs);
						listString += Term.getColor(sessiondata,
										sessiondata.user.colors.get((int)Colors.CONFERENCE_MARKERS));

						// The markers are "S" when the user created the conference and "*" when
						// the user is not a member.
						if (curconf.creator == sessiondata.user.ezid)
						{
							listString += " S";
						}
						else
						{
							listString += "  ";
						}

						if (Util.IsMember(sessiondata, curconf.ezid))
						{
							listString += " ";
						}
						else
						{
							listString += "*";
						}

						// Check if this conference matches the searchstring
						if (parameters != "" && curconf.name.ToLower().IndexOf(parameters.ToLower()) == -1)
						{
							// A conference whose name lacks the search word (compared
							// case-insensitively) is still listed if any of its keywords contains
							// the word.
							bool keywordmatched = false;
							for (int i = 0; curconf.keywords != null && i < curconf.keywords.Length; i++)
							{
								if (curconf.keywords[i].ToLower().IndexOf(parameters.ToLower()) != -1)
									keywordmatched = true;
							}
							if (!keywordmatched) continue;
						}

						// The column heading is written just before the first row that passes
						// every filter, so an empty result prints no heading.
						if (hitCounter == 0)
						{
							if (sortOrder == 1)
							{
								userio.WriteLine(" Skapat datum      Texter  Olästa  Mötesnamn");
								userio.WriteLine(" ------------      ------  ------  ---------");
							}
							else if (sortOrder == 2)
							{
								userio.WriteLine(" Senast ändrat     Texter  Olästa  Mötesnamn");
								userio.WriteLine(" -------------     ------  ------  ---------");
							}
							else
							{
								userio.WriteLine(" Texter  Olästa  Mötesnamn");
								userio.WriteLine(" ------  ------  ---------");
							}
						}
						// In creator order a group heading is inserted each time the creator name
						// changes from the previous row.
						if (sortByCreator && curconf.creatorname != curCreator)
						{
							userio.WriteLine("{0} -- Möten skapade av {1}{2}{3} -- ",
											 Term.getColor(sessiondata, sessiondata.user.colors.get((int)Colors.LINE_NAME_COLOR)),
											 Term.getColor(sessiondata, sessiondata.user.colors.get((int)Colors.NAME_COLOR)),
											 curconf.creatorname,
											 Term.getColor(sessiondata, sessiondata.user.colors.get((int)Colors.LINE_NAME_COLOR))
											);
							curCreator = curconf.creatorname;
						}
						userio.Write(listString); 

						string extraString = "";
						int perms = curconf.defaultpermission;
						// AllowAnonymous is kept out of the bracketed attribute text.
						int[] excludedBits = { (int) ConfTypeMasks.AllowAnonymous };
						string str = Util.confTypeToString(perms, excludedBits);
						if (str != "")
							extraString = String.Format(" [{0}]", str);

						// The name gets the terminal width minus the visible row prefix (color
						// codes removed), the attribute text and one column. Example: width 80, a
						// prefix of 18 visible characters (15 for counts, 3 for markers) and an
						// attribute text of 10 leave 51 characters of name.
						int maxWidth = userio.width -
										Util.removeNonPrintableCharactersFromString(listString).Length -
										extraString.Length - 1;
						string nameString;
						if (curconf.name.Length > maxWidth)
							nameString = curconf.name.Substring(0, maxWidth);
						else
							nameString = curconf.name;

						Term.setColor(sessiondata,
							sessiondata.user.colors.get((int)Colors.CONFERENCE_NAME));
						userio.Write(nameString);
						if (extraString.Length > 0)
						{
							userio.Write("{0}{1}",
								Term.getColor(sessiondata,
								   sessiondata.user.colors.get((int)Colors.ATTRIBUTES)),
								extraString);
						}
						Term.setColor(sessiondata,
							sessiondata.user.colors.get((int)Colors.LINE_NAME_COLOR));

						userio.NewLine();                        
						hitCounter++;
					}

					// The summary wording depends on whether a search word was given.
					if (hitCounter > 0)
					{
						userio.NewLine();
						if (parameters != "")
							userio.WriteLine("{0} möten matchade.", hitCounter);
						else
							userio.WriteLine("{0} möten listade.", hitCounter);
					}
					else
					{
						if (parameters != "")
							userio.WriteLine("Inga möten matchade.");
						else
						{
							userio.NewLine();
							userio.WriteLine("Det finns inga möten ännu.");
						}
					}

					// Returning here means the tree code below runs only for "träd" or sort order
					// 0.
					return;
				}
			}

			// The switches are checked in order from /1 to /5, and each is removed from the text.
			// If several are given, the last one checked wins, so "/2 /4" leaves 4.
			if (parameters.IndexOf("/1") >= 0)
			{
				treeLimit = 1;
				parameters = parameters.Replace("/1", "").Trim();
			}
			if (parameters.IndexOf("/2") >= 0)
			{
				treeLimit = 2;
				parameters = parameters.Replace("/2", "").Trim();
			}
			if (parameters.IndexOf("/3") >= 0)
			{
				treeLimit = 3;
				parameters = parameters.Replace("/3", "").Trim();
			}
			if (parameters.IndexOf("/4") >= 0)
			{
				treeLimit = 4;
				parameters = parameters.Replace("/4", "").Trim();
			}
			if (parameters.IndexOf("/5") >= 0)
			{
				treeLimit = 5;
				parameters = parameters.Replace("/5", "").Trim();
			}

			// The conference tree is built on first need and kept on the session for reuse.
			if (sessiondata.conftree == null)
			{
				Db.BuildConfTree(sessiondata);
			}

			int level = 0;
			string startName;
			if (parameters.Trim() == "")
				startName = sessiondata.rootobject.ezid;
			else
			{
				// A name that cannot be resolved falls back to listing from the root.
				startName = sessiondata.parser.ParseName(parameters, Parser.MATCH_CONFERENCENAME, false);
				if (startName == "ambigous" || startName == "nomatch")
					startName = sessiondata.rootobject.ezid;
			}

			if (startName != sessiondata.rootobject.ezid)
			{
				// GetHierarchy is given the conference name and returns ezids along the path, the
				// last being the chosen conference. Each entry is matched against list to find its
				// info.
				object[] hierarchy = sessiondata.conftree.GetHierarchy(Db.NameFromId(sessiondata, startName));
				if (hierarchy == null)
				{
					userio.WriteLine("Kunde inte hämta mötet (2).");
					return;
				}
		
				// A single-element path means the conference sits at root level. The message is
				// written and the listing still continues below.
				if (hierarchy.Length == 1)
				{
					userio.WriteLine(Db.NameFromId(sessiondata, startName) + " är ett rotmöte");
				}
				else
				{
					// Write everything but the last item
					for (int i = 0; i < hierarchy.Length - 1; i++)
					{
						// Each ancestor is written at its depth i. An ancestor that is not found
						// in list is skipped.
						for (int j = 0; j < list.Length; j++)
						{
							if (list[j].ezid == (string)hierarchy[i])
							{
								cmdListConferencesRecurseWriteConf(sessiondata, list[j], i);
								break;
							}
						}
					}
					int last = hierarchy.Length - 1;
					// Write the name of the last conference --
					// but only colorize the meetings on the path
					// when the user wants the full tree.
					for (int i = 0; i < list.Length; i++)
					{
						if (list[i].ezid == (string)hierarchy[last])
						{
							// The chosen conference is highlighted only when treeLimit is above 1,
							// and the color is restored right after it.
							if (treeLimit > 1)
								Term.setColor(sessiondata,
									sessiondata.user.colors.get((int)Colors.NAME_COLOR));

							cmdListConferencesRecurseWriteConf(sessiondata, list[i], last);

							if (treeLimit <= 1)
								break;
							else
								Term.setColor(sessiondata,
									sessiondata.user.colors.get((int)Colors.LINE_NAME_COLOR));
							break;
						}
					}
					// Setting level to the path length makes the children indent one step below
					// the chosen conference.
					level = hierarchy.Length;
				}
	
			}

			// Recursively run through all conferences to write
			// the complete structure, not only the rootobject subtree.
			foreach (ConferenceInfo curconf in list)
			{
				if (userio.userbreak) return;
				// The conferences written here are those with no parent plus the direct children
				// of startName. Each is followed by its subtree, which cmdListConferencesRecurse
				// writes from level + 1.
				if (curconf.parent == "" || curconf.parent == startName)
				{
					// Colorize the top level conferences when the
					// listing starts at the root.
					if (treeLimit > 1 && level == 0)
						Term.setColor(sessiondata,
							  sessiondata.user.colors.get((int)Colors.NAME_COLOR));
					cmdListConferencesRecurseWriteConf(sessiondata, curconf, level);
					if (treeLimit > 1 && level == 0)
						Term.setColor(sessiondata,
							sessiondata.user.colors.get((int)Colors.LINE_NAME_COLOR));

					cmdListConferencesRecurse(sessiondata, list, curconf.ezid, level + 1, treeLimit);
				}
			}
		}


		// Command: List Conference Members, older variant (mötesmedlemmar)
		public static void cmdListConferenceMembersOld(SessionData sessiondata)
		{
			string parameters = sessiondata.parameters;
			string ezfullname = null;
			IUserIO userio = sessiondata.userio;

			// An empty parameter lists the members of the current conference.
			if (parameters == "")
			{
				parameters = Db.NameFromId(sessiondata, sessiondata.currentconf);
			}

			Parser parser = sessiondata.parser;
			// MATCH_BOTH accepts user or conference names, and the same two sentinel strings
			// signal failure.
			ezfullname = parser.ParseName(parameters, Parser.MATCH_BOTH);
			if (ezfullname == "nomatch")
			{
				userio.WriteLine("Okänt möte");
				return;
			}
			if (ezfullname == "ambigous")
			{
				userio.WriteLine("Flertydigt möte");
				return;
			}

			userio.WriteLine("Mötet {0} har följande medlemmar:",
							Db.NameFromId(sessiondata, ezfullname));
			userio.NewLine();

			// The member ezids are turned into names with one NameFromId call each and then
			// sorted, so the output follows name order and not id order.
			string[] ezlist = Db.GetConferenceMemberList(sessiondata, ezfullname);
			if (ezlist == null)
			{
				userio.WriteLine("Fel vid hämtning av medlemslista.");
				return;
			}
			
			string[] fullnameslist = new string[ezlist.Length];
			for (int i=0; i<ezlist.Length; i++)
				fullnameslist[i] = Db.NameFromId(sessiondata, ezlist[i]);
			System.Array.Sort(fullnameslist);

			{
				for (int i=0; i<fullnameslist.Length && !userio.userbreak; i++)
				{
					userio.WriteLine("{0}", fullnameslist[i]);
				}
			}
			userio.NewLine();
			// The total counts every member, even when the output was interrupted.
			userio.WriteLine("Totalt {0} användare.", ezlist.Length);
		}

		// Command: List Conference Members (mötesmedlemmar)
		public static void cmdListConferenceMembers(SessionData sessiondata)
		{
			string parameters = sessiondata.parameters;
			string ezfullname = null;
			IUserIO userio = sessiondata.userio;

			if (parameters == "")
			{
				parameters = Db.NameFromId(sessiondata, sessiondata.currentconf);
			}

			Parser parser = sessiondata.parser;
			ezfullname = parser.ParseName(parameters, Parser.MATCH_BOTH);
			if (ezfullname == "nomatch")
			{
				userio.WriteLine("Okänt möte");
				return;
			}
			if (ezfullname == "ambigous")
			{
				userio.WriteLine("Flertydigt möte");
				return;
			}

			userio.WriteLine("Mötet {0} har följande medlemmar:",
							Db.NameFromId(sessiondata, ezfullname));
			userio.NewLine();

			// The Hashtable values are already names, so no lookup per member is needed, and the
			// keys are not used.
			System.Collections.Hashtable ezHashList = Db.GetConferenceMemberlistByHashtable(sessiondata, ezfullname);
			if (ezHashList == null)
			{
				userio.WriteLine("Fel vid hämtning av medlemslista.");
				return;
			}
			// The values are copied into an array because Hashtable order is unspecified. Sorting
			// the array gives alphabetical output.
			string[] fullnameslist = new string[ezHashList.Count];
			int i = 0;
			foreach (string s in ezHashList.Values)
			{
				fullnameslist[i++] = s;
			}
			System.Array.Sort(fullnameslist);

			for (i=0; i<fullnameslist.Length && !userio.userbreak; i++)
			{
				userio.WriteLine("{0}", fullnameslist[i]);
			}
			userio.NewLine();
			userio.WriteLine("Totalt {0} användare.", fullnameslist.Length);
		}


		public static void cmdListFeedbackNegative(SessionData sessiondata)
		{
			// Parse parameter into number of days to look back
			string parameters = sessiondata.parameters;
			// With no parameter, days stays 0 and no heading is printed. A -1 from StringToInt is
			// treated as the error case.
			int days = 0;
			if (parameters != "")
			{
				days = Util.StringToInt(parameters.Trim());
				if (days == -1)
				{
					sessiondata.userio.WriteLine("Parametern antal dagar är felaktig.");
					return;
				}
				sessiondata.userio.WriteLine("Listar kritik för {0} dagar tillbaka:", days);
				sessiondata.userio.NewLine();
			}

			// Get the list
			// We want the complete date range, so pass 0 in the 3rd argument
			RalsaTec.Soap.FeedbackData[] templist  = Db.GetFeedbackList(sessiondata,
																	   (Int16) 1,
																	   days, 0);
			// When the result is null, the message depends on whether a day limit was given.
			if (templist == null)
			{
				if (days > 0)
				{
					sessiondata.userio.WriteLine("Hittar ingen kritik inom det angivna tidsintervallet.");
					return;
				}
				sessiondata.userio.WriteLine("Hittar ingen kritik.");
				return;
			}
			// Entries are handled in batches of at most userio.height ids. Example: height 24 and
			// 50 entries give full batches at index 0 and 24, then a batch of Math.Min(24, 2) = 2
			// at index 48.
			for (int index = 0; index < templist.Length && !sessiondata.userio.userbreak; index++)
			{
				// Get headers for next screenful
				int[] docnums = new int[Math.Min(sessiondata.userio.height, templist.Length - index)];
				for (int i = 0; i < docnums.Length; i++)
				{
					docnums[i] = templist[index + i].id;
				}
				Header[] headerlist = Db.GetHeaderList(sessiondata, docnums, 0, docnums.Length);
				// For an empty batch, continue lets the loop's ++ move one entry on, so the same
				// ids are not requested forever.
				if (headerlist.Length == 0)
					continue;

				// Insert headers in a hash table
				System.Collections.Hashtable hashlist = new System.Collections.Hashtable(headerlist.Length);
				// Hashtable.Add throws on a repeated key, so the docnums within one batch must be
				// distinct.
				for (int i=0; i<headerlist.Length; i++)
					hashlist.Add(headerlist[i].docnum, headerlist[i]);

				// Run through them again and write the comments
				for (int listindex=0; listindex < headerlist.Length && !sessiondata.userio.userbreak; listindex++)
				{
					// The hash test only checks whether this entry's document came back. The
					// header passed is the one at the same position in the batch, and a missing
					// one is printed as null.
					if (hashlist.ContainsKey(templist[index+listindex].id))
					{
						// The last argument is true only for the very first entry of the whole
						// list.
						PrintSubjectFeedbackData(sessiondata, headerlist[listindex],
								templist[index + listindex], (index+listindex==0));
					}
					else
					{
						// Somebody else has the message
						PrintSubjectFeedbackData(sessiondata, null,
								templist[index + listindex],
								(index+listindex==0));
					}
				} // End for each header in the list
				// Together with the loop's ++, this advances by the number of headers returned.
				// When fewer headers come back than ids were sent, the remaining ids are requested
				// again in the next batch.
				index += headerlist.Length - 1;
			} // End for each block in the complete result list
		}

		// SEG = List FeedBacks (översättning till rimlig kommandobokstavskombination saknas)
		public static void cmdListFeedbackNegativeOld(SessionData sessiondata)
		{
			// Parse parameter into number of days to look back
			string parameters = sessiondata.parameters;
			int days = 0;
			if (parameters != "")
			{
				days = Util.StringToInt(parameters.Trim());
				if (days == -1)
				{
					sessiondata.userio.WriteLine("Parametern antal dagar är felaktig.");
					return;
				}
				sessiondata.userio.WriteLine("Listar kritik för {0} dagar tillbaka:", days);
				sessiondata.userio.NewLine();
			}

			RalsaTec.Soap.FeedbackData[] templist;
			templist = Db.GetFeedbackList(sessiondata, (Int16) 1, days, 0);
			if (templist == null)
			{
				if (days > 0)
				{
					sessiondata.userio.WriteLine("Hittar ingen kritik inom det angivna tidsintervallet.");
					return;
				}
				sessiondata.userio.WriteLine("Hittar ingen kritik.");
				return;
			}

			// Starting at null is fine because the increment runs only after the body has assigned
			// headerlist.
			Header[] headerlist = null;
			// An empty header batch advances by one, so the loop cannot stall on it.
			for (int index = 0; index < templist.Length && !sessiondata.userio.userbreak; index += Math.Max(headerlist.Length, 1))
			{
				// Get headers for next screenful
				int[] docnums = new int[Math.Min(sessiondata.userio.height, templist.Length - index)];
				for (int i = 0; i < docnums.Length; i++)
				{
					docnums[i] = templist[index + i].id;
				}
				headerlist = Db.GetHeaderList(sessiondata, docnums, 0, docnums.Length);

				// Insert headers in a hash table
				System.Collections.Hashtable hashlist = new System.Collections.Hashtable(headerlist.Length);
				for (int i=0; i<headerlist.Length; i++)
					hashlist.Add(headerlist[i].docnum, headerlist[i]);

				// Run through them again and write the comments
				for (int listindex=0; listindex < headerlist.Length && !sessiondata.userio.userbreak; listindex++)
				{
					if (hashlist.ContainsKey(templist[index+listindex].id))
					{
						PrintSubjectFeedbackData(sessiondata, headerlist[listindex],
												 templist[index + listindex], (index+listindex==0));
					}
					else
					{
						// Somebody else has the message
						PrintSubjectFeedbackData(sessiondata, null,
												 templist[index + listindex],
												 (index+listindex==0));
					}
				} // End for each header in the list
			} // End for each block in the complete result list
		}


		public static void cmdListFeedbackPositive(SessionData sessiondata)
		{
			// Parse parameter into number of days to look back
			string parameters = sessiondata.parameters;
			// This matches the negative listing except for feedback type 0 and the message
			// wording.
			int days = 0;
			if (parameters != "")
			{
				days = Util.StringToInt(parameters.Trim());
				if (days == -1)
				{
					sessiondata.userio.WriteLine("Parametern antal dagar är felaktig.");
					return;
				}
				sessiondata.userio.WriteLine("Listar puckar för {0} dagar tillbaka:", days);
				sessiondata.userio.NewLine();
			}

			// Get the list
			// We want the complete date range, so pass 0 in the 3rd argument
			RalsaTec.Soap.FeedbackData[] templist  = Db.GetFeedbackList(sessiondata,
																	   (Int16) 0,
																	   days, 0);
			if (templist == null)
			{
				if (days > 0)
				{
					sessiondata.userio.WriteLine("Hittar inga puckar inom det angivna tidsintervallet.");
					return;
				}
				sessiondata.userio.WriteLine("Hittar inga puckar.");
				return;
			}
			for (int index = 0; index < templist.Length && !sessiondata.userio.userbreak; index++)
			{
				// Get headers for next screenful
				int[] docnums = new int[Math.Min(sessiondata.userio.height, templist.Length - index)];
				for (int i = 0; i < docnums.Length; i++)
				{
					docnums[i] = templist[index + i].id;
				}
				Header[] headerlist = Db.GetHeaderList(sessiondata, docnums, 0, docnums.Length);
				if (headerlist.Length == 0)
					continue;

				// Insert headers in a hash table
				System.Collections.Hashtable hashlist = new System.Collections.Hashtable(headerlist.Length);
				for (int i=0; i<headerlist.Length; i++)
					hashlist.Add(headerlist[i].docnum, headerlist[i]);

				// Run through them again and write the comments
				for (int listindex=0; listindex < headerlist.Length && !sessiondata.userio.userbreak; listindex++)
				{
					if (hashlist.ContainsKey(templist[index+listindex].id))
					{
						PrintSubjectFeedbackData(sessiondata, headerlist[listindex],
								templist[index + listindex], (index+listindex==0));
					}
					else
					{
						// Somebody else has the message
						PrintSubjectFeedbackData(sessiondata, null,
								templist[index + listindex],
								(index+listindex==0));
					}
				} // End for each header in the list
				// As in the negative listing, this together with ++ advances by the number of
				// headers returned.
				index += headerlist.Length - 1;
			} // End for each block in the complete result list
		}

		// SEG = List FeedBacks (översättning till rimlig kommandobokstavskombination saknas)
		public static void cmdListFeedbackPositiveOld(SessionData sessiondata)
		{
			// Parse parameter into number of days to look back
			string parameters = sessiondata.parameters;
			int days = 0;
			if (parameters != "")
			{
				days = Util.StringToInt(parameters.Trim());
				if (days == -1)
				{
					sessiondata.userio.WriteLine("Parametern antal dagar är felaktig.");
					return;
				}
				sessiondata.userio.WriteLine("Listar puckar för {0} dagar tillbaka:", days);
				sessiondata.userio.NewLine();
			}

			RalsaTec.Soap.FeedbackData[] templist;
			templist = Db.GetFeedbackList(sessiondata, (Int16) 0, days, 0);
			if (templist == null)
			{
				if (days > 0)
				{
					sessiondata.userio.WriteLine("Hittar inga puckar inom det angivna tidsintervallet.");
					return;
				}
				sessiondata.userio.WriteLine("Hittar inga puckar.");
				return;
			}

			Header[] headerlist = null;
			// Each step advances by exactly the number of headers returned.
			for (int index = 0; index < templist.Length && !sessiondata.userio.userbreak; index = index + headerlist.Length)
			{
				// Get headers for next screenful
				int[] docnums = new int[Math.Min(sessiondata.userio.height, templist.Length - index)];
				for (int i = 0; i < docnums.Length; i++)
				{
					docnums[i] = templist[index + i].id;
				}
				headerlist = Db.GetHeaderList(sessiondata, docnums, 0, docnums.Length);

				// Insert headers in a hash table
				System.Collections.Hashtable hashlist = new System.Collections.Hashtable(headerlist.Length);
				for (int i=0; i<headerlist.Length; i++)
					hashlist.Add(headerlist[i].docnum, headerlist[i]);

				// Run through them again and write the comments
				for (int listindex=0; listindex < headerlist.Length && !sessiondata.userio.userbreak; listindex++)
				{
					if (hashlist.ContainsKey(templist[index+listindex].id))
					{
						PrintSubjectFeedbackData(sessiondata, headerlist[listindex],
												 templist[index + listindex], (index+listindex==0));
					}
					else
					{
						// Somebody else has the message
						PrintSubjectFeedbackData(sessiondata, null,
												 templist[index + listindex],
												 (index+listindex==0));
					}
				} // End for each header in the list
				// An empty batch ends the command with a line on the server console rather than to
				// the user. This prevents a step of zero from repeating.
				if (headerlist.Length == 0)
				{
					System.Console.WriteLine("Debug: list.Length = 0, VAFAN!!!");
					return;
				}
			} // End for each block in the complete result list
		}
	}
}
