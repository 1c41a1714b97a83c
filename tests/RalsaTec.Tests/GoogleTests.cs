/*
 * Writes a text containing a word made unique by the session name and searches for it with the
 * google command. /r must find it once, and /c, given the word without its first letter, must
 * suggest the full word. /j reports a count of 1 for it, and a word that was never written gives
 * zero hits.
 */
using Xunit;

namespace RalsaTec.Tests
{
	[Collection("server")]
	public class GoogleTests
	{
		readonly ServerFixture server;

		public GoogleTests(ServerFixture server)
		{
			this.server = server;
		}

		// The search reaches the stand-in through the ini's httpproxy and finds the stored text.
		[Fact]
		public void SearchFindsStoredTextAndSuggestsSpelling()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				string word = "zebra" + s.Name;
				s.Command("skriv mötesl\rDjur\rEn " + word + " i texten.\r!spara");
				string o = s.Command("google /r " + word);
				Assert.Contains("Antal träffar: 1", o);
				Assert.Contains(word, o);
				Assert.Contains("Stavningsförslag: " + word, s.Command("google /c " + word.Substring(1)));
				Assert.Contains(word + ": 1", s.Command("google /j " + word));
				Assert.Contains("Antal träffar: 0", s.Command("google /r qqqqnothing" + s.Name));
			}
		}
	}
}
