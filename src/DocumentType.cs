using System;

namespace RalsaTec
{
	/// <summary>
	/// Result of parsing a user's text reference. On failure the document is -1 and the error
	/// string is non-empty.
	/// </summary>
	public class DocumentType
	{
		// text type
		public const int	TYPE_NONE		= 0;
		public const int	TYPE_DOCUMENT	= 1;
		public const int	TYPE_SHORT		= 2;
		public const int	TYPE_PREVIOUS	= 3;
		public const int	TYPE_LATEST		= 4;
		public const int	TYPE_MARK		= 5;

		private bool	review;
		private int		type;

		private string	error;
		private int		document;

		/// <summary>
		/// Private construcor for DocumentType objects. Enforces the use of the parse method in order to
		/// retrieve objects
		/// </summary>
		private DocumentType()
		{
			// Also sets the document to -1, so an object is invalid until parse assigns a
			// document.
			setError("");
		}

		/// <summary>
		/// Retrieves a new object by parsing a user-entered string. If successful the error string will be an empty string
		/// </summary>
		/// <param name="sessiondata">The session object of the user. Needed in order to retrieve latest and previous document</param>
		/// <param name="s">The string to parse</param>
		/// <returns>A DocumentType object representing the user entered string</returns>
		public static DocumentType parse(SessionData sessiondata, string s)
		{
			DocumentType dt = new DocumentType();
			s = s.Trim().ToLower();
			int index;

			// check for text review
			if((index = s.IndexOf("/a")) != -1)
			{
				// Only the first "/a" is removed and flags review; the remaining text is then
				// matched as the reference.
				s = s.Remove(index, 2);
				dt.setReview(true);
			}
			if((index = s.IndexOf("/å")) != -1)
			{
				s = s.Remove(index, 2);
				dt.setReview(true);
			}
				
			// Keywords are checked before numbers, so a string matching a keyword never reaches
			// numeric parsing.
			if(Util.MatchStrings("märket", s))
			{		
				if(sessiondata.markeddoc > 0)
				{
					dt.setDocument(sessiondata.markeddoc);
					return dt;
				}
				else
				{
					dt.setError("märket är inte satt");
					return dt;
				}
			}

			if(Util.MatchStrings("föregående", s))
			{		
				if(sessiondata.previousdoc > 0)
				{
					dt.setDocument(sessiondata.previousdoc);
					return dt;
				}
				else
				{
					dt.setError("föregående är inte satt");
					return dt;
				}
			}

			if(Util.MatchStrings("senaste", s))
			{
				if(sessiondata.senastdoc > 0)
				{
					dt.setDocument(sessiondata.senastdoc);
					return dt;
				}
				else
				{
					dt.setError("senaste är inte satt");
					return dt;
				}
			}

			// re-read text
			if(s[0] == '%')
			{
				// Everything after '%' is the search string; -1 means no entry in the history
				// matched.
				int rec = Util.findDocumentInHistory(sessiondata, s.Substring(1));
				if(rec == -1)
				{
					dt.setError(String.Format("Hittade ingen text som slutade med '{0}'", s.Substring(1)));
					return dt;
				}
				dt.setDocument(rec);
				return dt;
			}

			int docnum = Util.StringToInt(s);
			// -1 from StringToInt is the failure value, so an entered "-1" is rejected as an
			// invalid number.
			if(docnum == -1)
			{
				dt.setError(String.Format("Ogiltigt textnummer: '{0}'", s));
				return dt;
			}
			dt.setDocument(docnum);
			return dt;
		}

		public void setDocument(int document)
		{
			this.document = document;
		}

		public int getDocument()
		{
			return document;
		}

		public void setReview(bool review)
		{
			this.review = review;
		}

		public bool isReview()
		{
			return review;
		}

		public void setType(int type)
		{
			this.type = type;
		}

		public int getType()
		{
			return type;
		}

		public string getError()
		{
			return error;
		}

		private void setError(string error)
		{
			this.setDocument(-1);
			this.error = error;
		}

	}
}
