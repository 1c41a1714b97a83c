using System;

namespace RalsaTec
{
	// Rand implements the singleton pattern
	// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dnpatterns/html/ImplementingSingleton.asp
	public class Rand
	{
		// Rand is cleaned up after 5000
		private const int MAX_NUMBERS = 5000;


		/// <summary>
		/// Replaced by a fresh Random after MAX_NUMBERS draws.
		/// </summary>
		private Random r;
		private int nNumbers;

		// Instantiate ONE Rand when class is loaded
		private static Rand instance = new Rand();


		// Private constructor prevents instantiation through other 
		private Rand ()
		{
			r = new Random();
		}
		
		public static Rand getInstance()
		{
			return instance;
		}

		public int getRandomNumbersGenerated()
		{
			return nNumbers;
		}

		/// <summary>
		/// Returns a value with min included and max excluded. The counter is not thread-safe.
		/// </summary>
		public int getRandomNumber(int min, int max)
		{
			if (nNumbers++ >= MAX_NUMBERS)
			{
				r = new Random();
				nNumbers = 0;
			}
				

			return r.Next(min, max);			
		}
	}
}
