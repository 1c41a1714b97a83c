// Stand-in for the backend server that cannot be had here (see Program.cs). This file answers the
// web search calls of src/GoogleSearchService.cs (the old SOAP search API, urn:GoogleSearch), which
// arrive through the ini's httpproxy. It searches the texts this stand-in stores that anybody may
// read (texts in conferences whose default permission allows reading).
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using RalsaTec;

namespace Backend
{
	public class SearchService
	{
		/// <summary>Texts holding every word of q (ignoring case), most occurrences first, then
		/// newest; at most 10 results from start.</summary>
		public GoogleSearchResult doGoogleSearch(string key, string q, int start, int maxResults, bool filter,
			string restrict, bool safeSearch, string lr, string ie, string oe)
		{
			DateTime began = DateTime.Now;
			string[] terms = Store.OrEmpty(q).ToLower().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			List<Doc> hits = new List<Doc>();
			Dictionary<Doc, int> score = new Dictionary<Doc, int>();
			foreach (Doc d in PublicTexts())
			{
				string text = (d.Subject + "\n" + Store.Body(d)).ToLower();
				int n = 0;
				foreach (string t in terms)
				{
					int count = Regex.Matches(text, Regex.Escape(t)).Count;
					if (count == 0)
					{
						n = 0;
						break;
					}
					n += count;
				}
				if (n > 0)
				{
					hits.Add(d);
					score[d] = n;
				}
			}
			hits.Sort(delegate(Doc a, Doc b) { return score[a] != score[b] ? score[b].CompareTo(score[a]) : b.Id.CompareTo(a.Id); });

			start = Math.Max(start, 0);
			int max = maxResults <= 0 || maxResults > 10 ? 10 : maxResults;
			List<ResultElement> elements = new List<ResultElement>();
			for (int i = start; i < hits.Count && elements.Count < max; i++)
				elements.Add(Element(hits[i], terms));

			GoogleSearchResult r = new GoogleSearchResult();
			r.documentFiltering = false;
			r.searchComments = "";
			r.estimatedTotalResultsCount = hits.Count;
			r.estimateIsExact = true;
			r.resultElements = elements.ToArray();
			r.searchQuery = Store.OrEmpty(q);
			r.startIndex = elements.Count > 0 ? start + 1 : 0;
			r.endIndex = elements.Count > 0 ? start + elements.Count : 0;
			r.searchTips = "";
			r.directoryCategories = new DirectoryCategory[0];
			r.searchTime = (DateTime.Now - began).TotalSeconds;
			return r;
		}

		/// <summary>Texts in a conference that anybody may read.</summary>
		static List<Doc> PublicTexts()
		{
			List<Doc> list = new List<Doc>();
			foreach (Doc d in Store.Docs.Values)
				if (d.Type != Store.DRAFT)
					foreach (string ezid in Store.ReceiverObjects(d))
					{
						Obj o = Store.GetObject(ezid);
						if (o != null && o.Type == Store.CONFERENCE && (o.Permission & Store.READ) != 0)
						{
							list.Add(d);
							break;
						}
					}
			return list;
		}

		static ResultElement Element(Doc d, string[] terms)
		{
			string body = Regex.Replace(Store.Body(d), @"\s+", " ").Trim();
			Obj writer = Store.GetObject(d.Creator);
			ResultElement e = new ResultElement();
			e.URL = "http://127.0.0.1:" + Program.Port + "/text/" + d.Id;
			e.title = Bold(Escape(d.Subject), terms);
			e.snippet = Bold(Escape(Excerpt(body, terms[0])), terms);
			e.summary = Escape("Text " + d.Id + " av " + (writer != null ? writer.Name : d.Creator) + " i "
				+ Store.GetObject(Store.HomeObject(d)).Name);
			e.cachedSize = (body.Length / 1024 + 1) + "k";
			e.relatedInformationPresent = false;
			e.hostName = "127.0.0.1:" + Program.Port;
			e.directoryCategory = new DirectoryCategory();
			e.directoryCategory.fullViewableName = "";
			e.directoryCategory.specialEncoding = "";
			e.directoryTitle = "";
			return e;
		}

		/// <summary>About 150 characters of the text around the first occurrence of the word.</summary>
		static string Excerpt(string body, string word)
		{
			int at = body.ToLower().IndexOf(word);
			int from = Math.Max(0, (at < 0 ? 0 : at) - 60);
			int length = Math.Min(150, body.Length - from);
			return (from > 0 ? "..." : "") + body.Substring(from, length) + (from + length < body.Length ? "..." : "");
		}

		static string Escape(string s)
		{
			return Store.OrEmpty(s).Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		static string Bold(string html, string[] terms)
		{
			foreach (string t in terms)
				html = Regex.Replace(html, Regex.Escape(Escape(t)), "<b>$0</b>", RegexOptions.IgnoreCase);
			return html;
		}

		/// <summary>Each word of the phrase that the texts do not hold is replaced by the nearest
		/// word they hold (edit distance at most a third of its length, the most frequent first);
		/// null when nothing needs correcting.</summary>
		public string doSpellingSuggestion(string key, string phrase)
		{
			Dictionary<string, int> vocabulary = new Dictionary<string, int>();
			foreach (Doc d in PublicTexts())
				foreach (Match m in Regex.Matches((d.Subject + " " + Store.Body(d)).ToLower(), @"\p{L}{2,}"))
					vocabulary[m.Value] = vocabulary.ContainsKey(m.Value) ? vocabulary[m.Value] + 1 : 1;

			bool changed = false;
			string result = Regex.Replace(Store.OrEmpty(phrase), @"\p{L}+", delegate(Match m)
			{
				string word = m.Value.ToLower();
				if (vocabulary.ContainsKey(word))
					return m.Value;
				string best = null;
				int bestDistance = Math.Max(1, word.Length / 3) + 1;
				foreach (KeyValuePair<string, int> v in vocabulary)
				{
					int distance = Distance(word, v.Key);
					if (distance < bestDistance || (distance == bestDistance && best != null
						&& (v.Value > vocabulary[best] || (v.Value == vocabulary[best] && string.CompareOrdinal(v.Key, best) < 0))))
					{
						best = v.Key;
						bestDistance = distance;
					}
				}
				if (best == null)
					return m.Value;
				changed = true;
				return best;
			});
			return changed ? result : null;
		}

		/// <summary>Levenshtein distance.</summary>
		static int Distance(string a, string b)
		{
			int[] row = new int[b.Length + 1];
			for (int j = 0; j <= b.Length; j++)
				row[j] = j;
			for (int i = 1; i <= a.Length; i++)
			{
				int diagonal = row[0];
				row[0] = i;
				for (int j = 1; j <= b.Length; j++)
				{
					int above = row[j];
					row[j] = Math.Min(Math.Min(row[j] + 1, row[j - 1] + 1), diagonal + (a[i - 1] == b[j - 1] ? 0 : 1));
					diagonal = above;
				}
			}
			return row[b.Length];
		}
	}
}
