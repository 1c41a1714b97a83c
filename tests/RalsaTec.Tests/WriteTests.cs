/*
 * Exercises writing and editing commands, one fresh user per test. It covers comments and personal
 * comments, continuing a broken-off draft, deleting texts, footnotes and texts with no recipient,
 * changing recipients and marking. Most tests do an action once, then check that doing it a second
 * time is refused with a message. The last test drives the line editor's !radera and !byt commands
 * and checks the result with !hela.
 */
using Xunit;

namespace RalsaTec.Tests
{
	[Collection("server")]
	public class WriteTests
	{
		ServerFixture server;
		public WriteTests(ServerFixture server) { this.server = server; }

		/// <summary>
		/// The capturing group matches the number in the save confirmation, and the tests check it
		/// only with Assert.Matches.
		/// </summary>
		const string Saved = @"Text (\d+) \S+ nu sparad";

		[Fact]
		public void Kommentera()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				int n = s.WriteText("skriv\rRubrik\rRad ett.");
				string o = s.Command("kommentera " + n + "\rEn kommentar.\r!spara");
				Assert.Contains("Kommentar till text " + n, o);
				Assert.Contains("Mottagare: Test " + s.Name, o);
				Assert.Matches(Saved, o);
				// Commenting on a text number that does not exist is refused before any editor
				// opens.
				Assert.Contains("Text 99999 existerar inte.", s.Command("kommentera 99999"));
			}
		}

		// Another user's text in a conference: a personal comment goes to the persons only, and
		// neither the text nor its footnote may be deleted.
		[Fact]
		public void PersonligAndOthersText()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				int n = a.WriteText("skriv m\u00f6tesl\rLapp\rRad ett.");
				string o = b.Command("personlig " + n + "\rBara till dig.\r!spara");
				Assert.Contains("personlig kommentar till Test " + a.Name, o);
				// A personal comment goes only to the writer, so the conference's name must not
				// show up among the recipients.
				Assert.DoesNotContain("teslappar", o);
				Assert.Matches(Saved, o);
				Assert.Contains("att radera texten.", b.Command("radera text " + n));
				Assert.Contains("bara radera fotnoter", b.Command("radera fotnot " + n));
			}
		}

		[Fact]
		public void Fortsatt()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				// !annat leaves the draft unsaved, and the following "forts" takes it up again,
				// shows its first line and adds a second one.
				s.Command("skriv\rUtkast\rRad ett.\r!annat");
				string o = s.Command("forts\rRad tva.\r!spara");
				Assert.Contains("Rad ett.", o);
				Assert.Matches(Saved, o);
				// Once the draft has been saved, there is nothing left to continue.
				Assert.Contains("Du har inga avbrutna texter.", s.Command("forts"));
			}
		}

		[Fact]
		public void RaderaText()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				int n = s.WriteText("skriv\rBort\rRad.");
				// The "ja" answers the confirmation question. Deleting the same number a second
				// time is reported as a text that does not exist.
				Assert.Contains("Text " + n + " raderad.", s.Command("radera text " + n + "\rja"));
				Assert.Contains("Text " + n + " existerar inte.", s.Command("radera text " + n));
			}
		}

		[Fact]
		public void SubtraheraMottagare()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				int n = s.WriteText("skriv\rMottagare\rRad.");
				// The user name is given in lower case, and the replies show it with a capital T,
				// so the name given here matches regardless of case.
				string me = n + ",test " + s.Name;
				Assert.Contains("Subtraherade mottagare Test " + s.Name, s.Command("subtrahera mottagare " + me));
				Assert.Contains("inte mottagare till text " + n, s.Command("subtrahera mottagare " + me));
				Assert.Contains("Adderade mottagare Test " + s.Name + " till text " + n, s.Command("addera mottagare " + me));
			}
		}

		[Fact]
		public void RaderaHemlosa()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				int n = s.WriteText("skriv\rHeml\rRad.");
				// Removing the writer, who is the only recipient, leaves the text without a
				// recipient, which is what "radera heml" looks for.
				s.Command("subtrahera mottagare " + n + ",test " + s.Name);
				Assert.Contains("Raderade 1 heml", s.Command("radera heml\rja"));
				Assert.Contains("Hittade inga heml", s.Command("radera heml"));
			}
		}

		[Fact]
		public void RaderaFotnot()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				int n = s.WriteText("skriv\rNot\rRad.");
				// The footnote text goes on the line after the command; the deletion below needs a
				// "ja" to confirm it.
				s.Command("fotnot " + n + "\rEn fotnot");
				Assert.Contains("Fotnoten raderad.", s.Command("radera fotnot " + n + "\rja"));
				Assert.Contains("Texten har ingen fotnot.", s.Command("radera fotnot " + n));
			}
		}

		[Fact]
		public void Avmarkera()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				int n = s.WriteText("skriv\rMark\rRad.");
				s.Command("markera " + n);
				Assert.Contains("Text " + n + " avmarkerad.", s.Command("avmarkera " + n));
				Assert.Contains("inte markerad", s.Command("avmarkera " + n));
			}
		}

		// !radera removes a line; !byt changes a word and wraps the paragraph again, and refuses an
		// empty search part.
		[Fact]
		public void EditorRaderaOchByt()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				string o = s.Command("skriv\rRader\rett\rtva\rtre\r!radera 2\r!byt /ett/ETT/\r!byt //x/\r!hela\r!avbryt");
				Assert.Contains("en rad raderad", o);
				Assert.Contains("Felaktig syntax: Skriv !byt", o);
				Assert.Contains("ETT\ntre\n", o);
				// Replacing "beta" with a 24-character word makes the line longer, so the
				// paragraph has to be wrapped again.
				o = s.Command("skriv\rBryt\ralfa beta gamma delta epsilon zeta eta theta iota kappa lambda my ny xi omikron pi rho sigma tau\r" +
					"!byt /beta/BETABETABETABETABETABETA/\r!hela\r!avbryt");
				Assert.Contains("alfa BETABETABETABETABETABETA gamma", o);
				// Every line printed from !hela onwards must be shorter than 80 characters, and
				// the line itself is the failure message.
				foreach (string line in o.Substring(o.IndexOf("!hela")).Split('\n'))
					Assert.True(line.Length < 80, line);
			}
		}
	}
}
