using Xunit;

namespace RalsaTec.Tests
{
	[Collection("server")]
	public class MessageTests
	{
		ServerFixture server;
		public MessageTests(ServerFixture server) { this.server = server; }

		static string Full(TelnetSession s) { return "Test " + s.Name; }

		[Fact]
		public void SayAnswerAndReviewSay()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				a.ReadUntil(Full(b) + " har loggat in.");
				Assert.Contains("Meddelandet sänt.", a.Command("säg " + Full(b) + ",hej du"));
				b.ReadUntil(Full(a) + ": hej du");
				Assert.Contains("Meddelandet sänt.", b.Command("svara tack"));
				a.ReadUntil(Full(b) + ": tack");
				Assert.Contains(Full(a) + ": hej du", b.Command("återse säg"));
				Assert.Contains("=>" + Full(b) + ": hej du", a.Command("återse säg"));
				Assert.Contains("Inga meddelanden.", a.Command("återse säg xyzzy"));
			}
		}

		// Unknown receivers, and a user who turned private messages off, also after logging in again.
		[Fact]
		public void SayIsRefused()
		{
			using (TelnetSession a = server.LoginNewUser())
			{
				Assert.Contains("ingen sådan inloggad användare", a.Command("säg xyzzy,hej"));
				TelnetSession b = server.LoginNewUser();
				a.ReadUntil(Full(b) + " har loggat in.");
				b.Command("slå av säg");
				Assert.Contains("har stängt av säg-funktionen", a.Command("säg " + Full(b) + ",hej"));
				b.Send("logga ut\r");
				b.ReadUntil("Välkommen åter!");
				b.Dispose();
				using (b = server.Login(b.Name, b.Password))
				{
					a.ReadUntil(Full(b) + " har loggat in.");
					Assert.Contains("har stängt av säg-funktionen", a.Command("säg " + Full(b) + ",hej"));
				}
			}
		}

		[Fact]
		public void YellIMineMyAndReviewYells()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				Assert.Contains("Meddelandet sänt till", a.Command("skrik hallå"));
				b.ReadUntil(Full(a) + " skriker: hallå");
				a.Command("jag vinkar");
				b.ReadUntil(Full(a) + " vinkar");
				a.Command("mina katter");
				b.ReadUntil(Full(a) + "s katter");
				a.Command("mitt hus");
				b.ReadUntil(Full(a) + "s hus");
				string review = b.Command("återse skrik");
				Assert.Contains("skriker: hallå", review);
				Assert.Contains(Full(a) + "s hus", review);
				// With yells hidden only the private message that follows the yell shows.
				b.Command("slå av skrik");
				a.Command("skrik dolt");
				a.Command("säg " + Full(b) + ",synligt");
				Assert.DoesNotContain("dolt", b.ReadUntil("synligt"));
			}
		}

		[Fact]
		public void LoginLogoutAndLetterAreNoticed()
		{
			using (TelnetSession a = server.LoginNewUser())
			{
				TelnetSession b = server.LoginNewUser();
				a.ReadUntil(Full(b) + " har loggat in.");
				b.Command("brev " + Full(a) + "\rHej\rEtt brev.\r!spara");
				a.ReadUntil("Du har fått ett nytt brev.");
				b.Send("logga ut\r");
				a.ReadUntil(Full(b) + " har loggat ut.");
				b.Dispose();
			}
		}

		[Fact]
		public void CreateUserCanLogIn()
		{
			string name = "ny" + System.Environment.TickCount % 100000;
			using (TelnetSession a = server.LoginNewUser())
			{
				a.Send("skapa användare\r");
				a.ReadUntil("Inloggningsnamn: ");
				a.Send(name + "\rNy Person\rpw\rpw\r");
				a.ReadUntil("'Ny Person' skapad");
			}
			using (TelnetSession n = server.Login(name, "pw"))
				Assert.Contains("Du befinner dig", n.Command("var"));
		}

		[Fact]
		public void RestartLogsInAgainAndClearCache()
		{
			using (TelnetSession a = server.LoginNewUser())
			{
				Assert.Contains("Cachen är rensad.", a.Command("rensa cachen"));
				Assert.Contains("tar ingen parameter", a.Command("börja om nu"));
				a.Send("börja om\r");
				a.ReadUntil("Välkommen åter!");
				a.ReadUntil("Namn: ");
				a.Send(a.Name + "\r");
				a.ReadUntil("Lösenord: ");
				Assert.Contains("Välkommen", a.Command(a.Password));
				using (TelnetSession b = server.LoginNewUser())
				{
					// Once a has seen b log in, the who-list that b's "säg" looks a up in is fresh.
					a.ReadUntil(Full(b) + " har loggat in.");
					b.Command("säg " + Full(a) + ",igen");
					a.ReadUntil(Full(b) + ": igen");
				}
			}
		}
	}
}
