/*
 * Exercises the informational commands: time, who is logged in, user and text listings, status,
 * search, marks, URLs, poll results and statistics. Each test logs in fresh users from the shared
 * fixture and matches the printed lines with Contains or with regular expressions. WriteText
 * returns the number of the text it saved, and later commands refer to that number. Where two or
 * three sessions take part, one writes and the others react to the same text.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace RalsaTec.Tests
{
	[Collection("server")]
	public class InfoTests
	{
		ServerFixture server;
		public InfoTests(ServerFixture server) { this.server = server; }

		[Fact]
		public void TidenVilkaAnvandareSenasteVersionHjalp()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				string me = "Test " + s.Name;
				// The pattern needs a time as hh:mm:ss, a weekday word, the day, a month word, a
				// four-digit year and a week number in parentheses.
				Assert.Matches(@"Klockan är \d\d:\d\d:\d\d, \w+ den \d+ \w+ \d{4} \(vecka \d+\)\.", s.Command("tiden"));
				Assert.Contains(me, s.Command("vilka"));
				Assert.Contains("Hittade 1 användare.", s.Command("lista användare " + s.Name));
				Assert.Contains(me + " var senast inloggad", s.Command("lista senaste " + me));
				Assert.Contains("RalsaTec Telnet Client", s.Command("version"));
				s.Send("hjälp\r");
				// The help text is paged. After "[forts]" is read, sending "c" continues the
				// output up to the Status line.
				s.ReadUntil("För att läsa och skriva texter:");
				s.ReadUntil("[forts]");
				s.Send("c");
				s.ReadUntil("Status <person/möte/text>");
			}
		}

		// A person, a conference, a text; an unknown name and text are refused. Reading, writing
		// and a poll count once each in one's own status at once.
		[Fact]
		public void Status()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				// A user that has just been created has logged in exactly once.
				Assert.Contains("Inloggningar    : 1", s.Command("status Test " + s.Name));
				Assert.Contains("Status för Möteslappar", s.Command("status möteslappar"));
				int n = s.WriteText("skriv\rRubrik\rRad.");
				Assert.Contains("Antal kommentarer: 0", s.Command("status " + n));
				// The line "## s:3" followed by !enkät saves the text as a poll, so by the next
				// status this user has written two texts, read one and made one poll.
				s.Command("skriv mötesl\rFrukt\rVilken?\r## s:3\r!enkät\r");
				s.Command("läs " + n);
				// The two ".*\n" parts skip the two lines between the written-texts count and the
				// poll count.
				Assert.Matches("Lästa texter +: 1\n +Skrivna texter +: 2\n.*\n.*\n +Enkäter +: 1\n", s.Command("status Test " + s.Name));
				Assert.Contains("Okänt namn.", s.Command("status zzqqx"));
				Assert.Contains("Text 99999 existerar inte.", s.Command("status 99999"));
			}
		}

		[Fact]
		public void ArendenSokMarkerade()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				Assert.Contains("Du har inga markerade texter.", s.Command("lista markerade"));
				int n = s.WriteText("skriv\rOm " + s.Name + "\rEn kanelbulle.");
				// Ending the pattern with "1 ärenden listade." means the fresh user's own text is
				// the only item listed.
				Assert.Matches(" " + n + " .*Om " + s.Name + "\n\n1 ärenden listade.", s.Command("lista ärenden"));
				Assert.Matches(" " + n + " .*Om " + s.Name + "\n", s.Command("lista texter"));
				Assert.Matches(" " + n + " .*Om " + s.Name + "\n\n1 texter listade.", s.Command("lista texter av Test " + s.Name));
				Assert.Contains("Okänt användarnamn.", s.Command("lista texter av zzqqx"));
				Assert.Matches(" " + n + " .*\n\n1 texter hittade.", s.Command("sök kanelbulle"));
				Assert.Contains("Hittade inga texter som matchade.", s.Command("sök zzqqx"));
				s.Command("markera " + n);
				Assert.Matches(" " + n + " .*Om " + s.Name + "\n\n1 markerade texter.", s.Command("lista markerade"));
			}
		}

		[Fact]
		public void Hemlosa()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				int n = s.WriteText("skriv mötesl\rHem" + s.Name + "\rRad.");
				// Taking away the text's only recipient leaves it without one, and "lista hemlösa"
				// then finds it.
				s.Command("subtrahera mottagare " + n + ",möteslappar");
				Assert.Contains("1 ärenden listade.", s.Command("lista hemlösa Hem" + s.Name));
			}
		}

		[Fact]
		public void Urler()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				s.Send("url\r");
				// The url command asks for the address on a separate prompt. Adding the session
				// name makes the address unique to this test.
				s.ReadUntil("URL: ");
				s.Command("http://example.com/" + s.Name);
				Assert.Matches("/earl/.*http://example.com/" + s.Name + "\n\n1 urler listade.", s.Command("lista urler"));
				Assert.Contains("Hittade inga urler som matchade.", s.Command("lista urler zzqqx"));
			}
		}

		// The writer sees the answers before the poll is over, others do not.
		[Fact]
		public void Resultat()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				// A line of only "## " is no question.
				int n = int.Parse(Regex.Match(a.Command("skriv mötesl\rFrukt\rVilken?\r## \r## s:3\r!enkät\r"), @"Text (\d+) \S+ nu sparad").Groups[1].Value);
				// a reads the poll, answers 2 and confirms with j, which gives choice 2 one
				// answer, that is 100%.
				a.Command("läs " + n + "\r2\rj");
				string o = a.Command("resultat " + n);
				Assert.Contains("Fråga 1 (Envalsfråga, 1-3):\n  2: 1 (100%)", o);
				Assert.Contains("Antal svar: 1", o);
				// b did not write the poll, so it gets only the notice that the results are shown
				// later.
				Assert.Contains("Enkäten redovisas", b.Command("resultat " + n));
				Assert.Contains("Texten är ingen enkät.", a.Command("resultat " + a.WriteText("skriv\rVanlig\rRad.")));
			}
		}

		// A text with both a puck and a diss counts once among its writer's texts.
		[Fact]
		public void PuckarKritikStatistik()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			using (TelnetSession c = server.LoginNewUser())
			{
				int n1 = a.WriteText("skriv mötesl\rBra " + a.Name + "\rRad.");
				int n2 = a.WriteText("skriv mötesl\rDålig " + a.Name + "\rRad.");
				b.Command("pucka " + n1 + ",");
				c.Command("dissa " + n1 + ",\rja");
				b.Command("dissa " + n2 + ",\rja");
				Assert.Matches(" " + n1 + " .*1p 1d +Bra ", b.Command("lista puckar"));
				Assert.Matches(" " + n2 + " .*1d +Dålig ", b.Command("lista kritik 1"));
				// The row for a is matched on the exact figures that follow from the pucks and
				// disses given above.
				Assert.Matches("Test " + a.Name + @" +2 +1 +2 +3", b.Command("lista statistik"));
				// A number of days that is not numeric is refused with an error message.
				Assert.Contains("Parametern antal dagar är felaktig.", b.Command("lista statistik x"));
			}
		}
	}
}
