/*
 * Turns a stream of terminal key codes into editing action codes by matching them against a table
 * of key sequences. It also builds, checks, prints and serializes those tables. A table is a
 * TranslateKeyStruct array that ends in an entry with action 0, and Translate and the add and
 * remove helpers use that entry as the terminator. Translate keeps its match position and the
 * previous key between calls, so one instance must receive one stream of keys in order.
 */
using System;
using System.Text;

namespace RalsaTec
{
	public struct TranslateKeyStruct
	{
		public int action;
		public string sequence;

		public TranslateKeyStruct(int action, string sequence)
		{
			this.action = action;
			this.sequence = sequence;
		}
	}

	public class TranslateKey
	{
		public struct keyboardDescription
		{
			public int    key;
			public string description;

			public keyboardDescription(int key, string description)
			{
				this.key = key;
				this.description = description;
			}
		}

		/// <summary>
		/// Counts how many keys of a sequence have been matched so far; prev holds the last of
		/// them.
		/// </summary>
		private int state;
		private char prev;

		private TranslateKeyStruct[] tks;

		private TranslateKey() 
		{
		}

		public TranslateKey(TranslateKeyStruct[] keys)
		{
			state       = 0;
			prev        = '\0';
			// The array is kept by reference, so later changes to it reach this instance.
			tks         = keys;
		}

		public static TranslateKeyStruct[] addKey(TranslateKeyStruct k, TranslateKeyStruct[] keys)
		{
			// Sized for a keys array with exactly one terminator. For example, 3 entries (2 plus
			// the terminator) give 4 slots: the 2 kept entries, then k, then a new terminator.
			TranslateKeyStruct[] newkeys = new TranslateKeyStruct[keys.Length + 1];
			int n = 0;
			for(int i=0;i<keys.Length;i++)
			    if(keys[i].action != 0)
				newkeys[n++] = keys[i];
			newkeys[n++] = k;
			newkeys[n].action = 0;
			newkeys[n].sequence = "";
			return newkeys;
		}

		public static TranslateKeyStruct[] removeKey(TranslateKeyStruct k, TranslateKeyStruct[] keys)
		{
			// Sized for removing one entry from a table with one terminator. For example, 4
			// entries (3 plus the terminator) leave 2 kept entries and a new terminator in 3
			// slots.
			TranslateKeyStruct[] newkeys = new TranslateKeyStruct[keys.Length - 1];

			bool keyfound = false;

			// Check if key exist in array
			for(int i=0;i<keys.Length;i++)
			    if(keys[i].action == k.action && keys[i].sequence == k.sequence)
				keyfound = true;
			// When k is absent, the same array comes back, not a copy.
			if(!keyfound)
			    return keys;
			
			// Key exist, remove it.
			int n = 0;
			for(int i=0;i<keys.Length;i++)
			    if(!(keys[i].action == k.action && keys[i].sequence == k.sequence) && keys[i].action != 0)
				newkeys[n++] = keys[i];
			newkeys[n].action = 0;
			newkeys[n].sequence = "";
			
			return newkeys;
		}

		public static String getDescriptionFromKey(int key)
		{
		        keyboardDescription [] desc = {
		            new keyboardDescription(270, "Upp"),
		            new keyboardDescription(272, "Ner"),
		            new keyboardDescription(266, "Vänster"),
		            new keyboardDescription(267, "Höger"),
		            new keyboardDescription(264, "Början av raden"),
		            new keyboardDescription(265, "Slutet av raden"),
		            new keyboardDescription(258, "Radera tecken höger"),
		            new keyboardDescription(257, "Radera tecken vänster"),
		            new keyboardDescription(271, "Lägg till tecken höger"),
		            new keyboardDescription(260, "Radera ord vänster"),
		            new keyboardDescription(259, "Radera ord höger"),
		            new keyboardDescription(261, "Radera till slut av rad"),
		            new keyboardDescription(262, "Radera rad"),
		            new keyboardDescription(276, "Avbryt text"),
		            new keyboardDescription(275, "Spara text"),
		            new keyboardDescription(273, "Läs hela texten"),
		            new keyboardDescription(274, "Lista alla rader")
		        };

			foreach(keyboardDescription k in desc)
			    if(k.key == key)
				return k.description;
			// Codes that are not in the table get a fixed label instead of null.
			return "Okänd tangent";
		}

		public static bool isValidSequence(String s)
		{
		        // '=' and ',' separate fields in the string form written by
		        // encodeTranslateKeyStructToString and split by decodeString, so a sequence
		        // containing them would not round-trip.
		        if(s.IndexOfAny(new char[]{'=', ','}) != -1)
			    return false;
		    return true;
		}

		public static bool isSequenceUnique(String s, TranslateKeyStruct[] keys)
		{
			for(int i=0;i<keys.Length;i++)
			    if(keys[i].sequence != null && keys[i].sequence.StartsWith(s))
				return false;
		    return true;
		}

		public static bool sequenceExist(String s, TranslateKeyStruct[] keys)
		{
			for(int i=0;i<keys.Length;i++)
			    if(keys[i].sequence == s)
				return true;
		    return false;
		}

		public static String printEncodedString(String s)
		{
			StringBuilder sb = new StringBuilder();
			for(int i=0;i<s.Length;i++)
			{
				switch((int)s[i])
				{
				        case 8   : sb.Append("<BS>"); continue;
				        case 9   : sb.Append("<TAB>"); continue;
				        case 10  : sb.Append("<LF>"); continue;
				        case 13  : sb.Append("<CR>"); continue;
				        case 27  : sb.Append("<ESC>"); continue;
				        case 127 : sb.Append("<DEL>"); continue;
				        // A continue inside the switch moves on to the next character, so these
				        // codes never reach the Ctrl-letter branch; for example, 8 prints <BS>,
				        // not <CTRL_H>.
				        case 0x9B : sb.Append("<CSI>"); continue;
				}
				// Codes 1 to 26 become Ctrl letters; for example, code 1 gives 1 + 'A' - 1 = 'A',
				// which prints <CTRL_A>.
				if(s[i] >= 1 && s[i] <= 26)
				    sb.Append("<CTRL_" + ((char)(s[i] + 'A' - 1)) + ">");
				else
				    sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static TranslateKeyStruct[] decodeString(String s)
		{
			String[] sa = Util.CommaSeparatedStringToStringArray(s);
			
			// There is one slot per part. Parts without '=' are skipped and leave action-0 slots
			// at the end, and those slots act as terminators.
			TranslateKeyStruct[] tk = new TranslateKeyStruct[sa.Length];
			int n = 0;
			foreach(String part in sa)
			{
				int pos;
				if ((pos = part.IndexOf('=')) == -1)
				    continue;
				tk[n].action = Util.StringToInt(part.Substring(0,pos));
				// The text after the first '=' is the sequence, so a part "0=" gives an empty
				// sequence.
				tk[n].sequence = part.Substring(pos==part.Length?pos:pos+1);
				n++;
			}
			return tk;
		}

		public static string encodeBase64(string s)
		{
			// Each char is cut to its low 8 bits, so only chars 0 to 255 survive a round trip
			// through decodeBase64; for example, ESC [ A becomes the bytes 27, 91, 65.
			byte[] b = new byte[s.Length];
			for (int i=0;i<s.Length;i++)
				b[i] = (byte)s[i];
			return Convert.ToBase64String(b);
		}

		public static string decodeBase64(string s)
		{
			byte[] b = Convert.FromBase64String(s);
			string ret = "";
			for (int i=0;i<b.Length;i++)
				ret += (char)b[i];
			return ret; 
		}

		/* Serialize a whole keybindings. */
		public static string encodeTranslateKeyStructToString(TranslateKeyStruct[] k)
		{
			StringBuilder sb = new StringBuilder(k.Length * 10);
			for (int i=0;i<k.Length;++i)
				sb.Append((i==0?"":",") + k[i].action.ToString() + "=" + k[i].sequence);
			return sb.ToString();
		}
	    
	        public static TranslateKeyStruct[] DefaultKeyStruct() {
	                // A new array is built on each call, so callers may change it freely. Several
	                // sequences can share one action; for example, ESC [ D, ESC O D and Ctrl-B all
	                // give 266.
	                TranslateKeyStruct[] tks = {
		                new TranslateKeyStruct(264, "\u0001"), // Ctrl-A
		                new TranslateKeyStruct(264, "\u001B[1~"), // HOME1
		                new TranslateKeyStruct(265, "\u0005"), // Ctrl-E
		                new TranslateKeyStruct(265, "\u001B[4~"), // END1
		                new TranslateKeyStruct(266, "\u001B[D"),
		                new TranslateKeyStruct(266, "\u001BOD"),
		                new TranslateKeyStruct(266, "\u0002"), // Ctrl-B
		                new TranslateKeyStruct(267, "\u001B[C"),
		                new TranslateKeyStruct(267, "\u001BOC"),
		                new TranslateKeyStruct(267, "\u0006"), // Ctrl-F
		                new TranslateKeyStruct(262, "\u0015"), // Ctrl-U
		                new TranslateKeyStruct(262, "\u0018"), // Ctrl-X
		                new TranslateKeyStruct(262, "\u0019"), // Ctrl-Y
		                new TranslateKeyStruct(261, "\u000B"), // Ctrl-K
		                new TranslateKeyStruct(258, "\u0004"), // Ctrl-D
		                new TranslateKeyStruct(258, "\u001B[3~"), // DEL1
		                new TranslateKeyStruct(270, "\u001B[A"),
		                new TranslateKeyStruct(270, "\u001BOA"),
		                new TranslateKeyStruct(270, "\u0010"), // Ctrl-P
		                new TranslateKeyStruct(272, "\u001B[B"),
		                new TranslateKeyStruct(272, "\u001BOB"),
		                new TranslateKeyStruct(272, "\u000E"), // Ctrl-N
		                new TranslateKeyStruct(275, "\u001A"), // Ctrl-Z
		                new TranslateKeyStruct(276, "\u0003"), // Ctrl-C
		                new TranslateKeyStruct(273, "\u0012"), // Ctrl-R
		                new TranslateKeyStruct(274, "\u000C"), // Ctrl-L
		                new TranslateKeyStruct(260, "\u0017"), // Ctrl-W
		                new TranslateKeyStruct(259, "\u000F"), // Ctrl-O
		                new TranslateKeyStruct(257, "\u0008"), // Ctrl-H
		                new TranslateKeyStruct(257, "\u007F"), // DEL2
		                new TranslateKeyStruct(0, null)
	                };
	                return tks;
	        }

		public int Translate(int key)
		{
			int i;
			int length = 0;
			// Takes the first entry before the terminator that is longer than state and whose char
			// at state equals key. Past the first step, the entry's previous char must also equal
			// prev; only that one earlier key is compared.
			for(i=0;tks[i].action != 0 ;i++)
			{
				length = tks[i].sequence.Length;
				if (state < length) // state is zero indexed
				{
					if(state>0)
					{
						if(tks[i].sequence[state-1] == prev && 
						   tks[i].sequence[state] == ((char)key))
						    break;
					}
					else if(tks[i].sequence[state] == (char)key)
					    break;
				}
			}
			// Worked example with the defaults: ESC first matches the HOME1 entry and returns 0
			// with state 1. Then [ matches that entry again and returns 0 with state 2. Then A
			// skips the entries whose third char differs, completes ESC [ A, resets state and
			// returns 270.
			if(tks[i].action != 0)
			{
				if(tks[i].sequence[state] == (char)key && state+1 == length)
				{
				    state = 0;
				    return tks[i].action;
				}
				// A partial match consumes the key: 0 is returned, and the next key must continue
				// the sequence.
				state++;
				prev = (char)key;
				return 0;
			}
			// When no entry matched, matching restarts and the key passes through unchanged.
			state = 0;
			return key;
		}
	}
}
