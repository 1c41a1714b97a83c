using System;
using System.Collections;

namespace RalsaTec
{
	/// <summary>
	/// Class for storing history for a stream
	/// Has building expand command
	/// </summary>
	public class HistoryStack
	{
		/// <summary>
		/// Counts live objects; decremented only when the finalizer runs, so the count can lag
		/// behind.
		/// </summary>
		public static int instances;
		public const int MAXHISTORYLINES = 100;

		// array of the last commands given
		private string[] stack;
		// entries in stack
		private int stackEntries;

		private int stackPos;

		public HistoryStack()
		{
			System.Threading.Interlocked.Increment(ref instances);
			// allocate stack
			this.stack = new string[MAXHISTORYLINES];
			// push a ""
			this.stack[0] = "";
			// Slot 0 always holds "", so add always has a previous entry to compare with and
			// expand matches it for an empty prefix.
			this.stackEntries = 1;
			this.stackPos = 1;
		}

		~HistoryStack()
		{
			System.Threading.Interlocked.Decrement(ref instances);
		}

		public void	add(string s)
		{
			// only if not equal to last string
			string last = null;
			if(this.stackEntries > 0)
				last = this.stack[this.stackEntries-1];
			// Empty strings and an immediate repeat of the last entry are not stored, but the
			// position is still reset.
			if((last != null) && (s != "") && (last != s))
			{
				// if we're full, push
				if(this.stackEntries == MAXHISTORYLINES)
				{
					// When full, starts at 1 so the "" in slot 0 is kept; the oldest real entry
					// drops and the rest shift down one.
					for(int i=1; i < this.stackEntries-1; i++)
						this.stack[i] = this.stack[i+1];
					this.stack[this.stackEntries-1] = s;
				}
				else
				{
					this.stack[this.stackEntries++] = s;
				}
			}

			// set position to top of stack
			this.stackPos = this.stackEntries;
		}

		/// <summary>
		/// Retrieves all commands in the commands list that starts with the string s
		/// </summary>
		public string[] expand(string s)
		{
			s = s.ToLower();
			ArrayList matches = new ArrayList();
			for(int i=0; i < this.stackEntries; i++)
			{
				if(this.stack[i].ToLower().StartsWith(s))
				{
					matches.Add(this.stack[i]);
				}
			}
			if(matches.Count > 0)
			{
				string [] retur = new string[matches.Count];
				for(int i=0; i < matches.Count; i++)
				{
					retur[i] = (string) matches[i];
				}
				return retur;
			}
			else
			{
				return new string[0];
			}
		}

		public string getCurrent()
		{
			// After add, stackPos equals stackEntries: there is no current entry until
			// getPrevious is called.
			if(this.stackPos >= this.stackEntries)
				return null;
			return this.stack[this.stackPos];
		}

		public string[] getHistory()
		{
			return this.stack;
		}

		/// <summary>
		/// return the previous command from stack, null if none
		/// </summary>
		public string getPrevious()
		{
			// Can step down to slot 0 and return "".
			if(this.stackPos > 0)
			{
				this.stackPos--;
				return this.stack[this.stackPos];
			}
			return null;
		}

		/// <summary>
		/// return the next command from stack, null if none
		/// </summary>
		public string getNext()
		{
			if(this.stackPos < (stackEntries-1))
			{
				this.stackPos++;
				return this.stack[this.stackPos];
			}
			return null;
		}
	}
}
