using Xunit;

namespace RalsaTec.Tests
{
	[Collection("server")]
	public class ReadTests
	{
		ServerFixture server;
		public ReadTests(ServerFixture server) { this.server = server; }

		[Fact]
		public void Las()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				int n = s.WriteText("skriv\rRubrik\rRad ett.");
				string o = s.Command("l\u00e4s " + n);
				Assert.Contains("Text " + n + " skriven av Test " + s.Name, o);
				Assert.Contains("Rad ett.", o);
				Assert.Contains("Text 99999 existerar inte.", s.Command("l\u00e4s 99999"));
				Assert.Contains("Felaktigt textnummer.", s.Command("l\u00e4s 0"));
				Assert.Contains("inte satt", s.Command("l\u00e4s m\u00e4rket"));
			}
		}

		// "senaste" reads the newest text; "återse senaste" shows the latest read one, which a
		// review ("%NN" from the history) does not change.
		[Fact]
		public void SenasteAndAterseSenaste()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				int n = s.WriteText("skriv\rEtt\rRad ett.");
				s.WriteText("skriv\rTva\rRad tva.");
				s.Command("l\u00e4s " + n);
				Assert.Contains("Rad tva.", s.Command("senaste"));
				Assert.Contains("Rad ett.", s.Command("%" + n));
				Assert.Contains("Rad tva.", s.Command("\u00e5terse senaste"));
			}
		}

		// "visa träd", "-" (återse kommenterade) and "återse första" on a text with a comment.
		[Fact]
		public void CommentTree()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				int n = s.WriteText("skriv\rRubrik\rRad ett.");
				int c = s.WriteText("kommentera " + n + "\rEn kommentar.");
				Assert.Matches("\n " + n + " Test \\S+: Rubrik\n  \\*" + c + " Test ", s.Command("visa tr\u00e4d"));
				Assert.Contains("Texten \u00e4r ingen kommentar.", s.Command("\u00e5terse kommenterade -5"));
				Assert.Contains("Rad ett.", s.Command("-"));
				Assert.Contains("ingen kommentar.", s.Command("-"));
				Assert.Contains("Text " + n + " skriven", s.Command("\u00e5terse f\u00f6rsta " + c));
				Assert.Contains("Text 99999 existerar inte.", s.Command("visa tr\u00e4d 99999"));
			}
		}

		// Reading a text puts its unread comments on the reply stack; reviewing it does not. Enter
		// reads the comment, and then nothing unread is left.
		[Fact]
		public void ReplyStack()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				int n = a.WriteText("brev Test " + b.Name + "\rTill dig\rHej.");
				int c = a.WriteText("kommentera " + n + "\rSvar.");
				Assert.Contains("Kommentar i text " + c, b.Command("\u00e5terse text " + n));
				Assert.Contains("r tom.", b.Command("visa kommentarsstacken"));
				b.Command("l\u00e4s " + n);
				Assert.Contains("\n" + c + "\n", b.Command("visa kommentarsstacken"));
				string o = b.Command("");
				Assert.Contains("Text " + c + " skriven", o);
				Assert.DoesNotContain("(L\u00e4s n\u00e4sta text)", o);
				Assert.Contains("r tom.", b.Command("visa kommentarsstacken"));
			}
		}

		[Fact]
		public void Cls()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				Assert.True(s.Command("cls").Split('\n').Length > 20);
			}
		}

		[Fact]
		public void AterseLappAndPresentation()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				Assert.Contains("Du har ingen lapp.", s.Command("\u00e5terse lapp"));
				Assert.Contains("ingen presentation.", s.Command("\u00e5terse presentation"));
				s.Command("\u00e4ndra lapp\rBortrest.\r!spara");
				s.Command("\u00e4ndra presentation\rJag heter Test.\r!spara");
				string o = s.Command("\u00e5terse lapp Test " + s.Name);
				Assert.Contains("Test " + s.Name + " har en lapp:", o);
				Assert.Contains("Bortrest.", o);
				Assert.Contains("Jag heter Test.", s.Command("\u00e5terse presentation"));
				Assert.Contains("nt namn", s.Command("\u00e5terse lapp Ingen Alls"));
			}
		}
	}
}
