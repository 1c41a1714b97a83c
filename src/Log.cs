/*
 * Writes messages to the console through one shared instance, and prefixes each line with its
 * level's label from a static table. The three public methods all pass to one private method,
 * which formats and prints under a static lock so that concurrent lines do not interleave.
 */
using System;

namespace RalsaTec
{
	public class Log
	{
		private static Object syncRoot = new Object();

		public static readonly int INFO = 0;
		public static readonly int WARNING = 1;
		public static readonly int ERROR = 2;

		private static System.Collections.Hashtable loglevels = new
		    System.Collections.Hashtable();

		// Declared after the level table and constants, which the constructor uses.
		private static Log instance = new Log();

		private Log()
		{
			loglevels.Add(INFO, "INFO");
			loglevels.Add(WARNING, "WARN");
			loglevels.Add(ERROR, "ERROR");
		}

		public static Log getInstance()
		{
			return instance;
		}

		private void log(int level, string format,
				 params object[] args)
		{
			lock(syncRoot)
			{
				// The arguments go through String.Format, so literal braces in format must be
				// doubled.
				string s = String.Format(format, args);
				Console.WriteLine("{0}: {1}", loglevels[level], s);
			}
		}

		public void info(string format, params object[] args)
		{
			log(INFO, format, args);
		}

		public void warning(string format, params object[] args)
		{
			log(WARNING, format, args);
		}

		public void error(string format, params object[] args)
		{
			log(ERROR, format, args);
		}
	}
}
