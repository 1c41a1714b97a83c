using Xunit;

namespace RalsaTec.Tests
{
	[Collection("server")]
	public class SettingsTests
	{
		ServerFixture server;
		public SettingsTests(ServerFixture server) { this.server = server; }

		TelnetSession Relogin(TelnetSession s, string password)
		{
			s.Send("logga ut\r");
			s.ReadUntil("lkommen ");
			s.Dispose();
			return server.Login(s.Name, password);
		}

		[Fact]
		public void FlagTurnedOnIsListedAndSurvivesLogout()
		{
			TelnetSession s = server.LoginNewUser();
			Assert.Matches("smart \\(format\\)' .r nu p.slagen", s.Command("slå på smart"));
			Assert.Matches("redan p.slagen", s.Command("slå på smart"));
			Assert.Contains("flagga: 'xyzzy'", s.Command("slå på xyzzy"));
			Assert.Contains("Flertydigt flaggnamn", s.Command("slå av s"));
			s = Relogin(s, s.Password);
			Assert.Matches("P.  \\(Visa datum i\\) smart", s.Command("lista flaggor"));
			Assert.Contains("nu avslagen", s.Command("slå av smart"));
			s.Dispose();
		}

		[Fact]
		public void UpdateFlagsAsksEveryFlag()
		{
			TelnetSession s = server.LoginNewUser();
			s.Send("ändra flaggor\r");
			for (int i = 0; i < 37; i++)
			{
				s.ReadUntil(") : ");
				s.Send("nej\r");
			}
			s.ReadUntil("Flaggorna ");
			s.ReadUntil("-> ");
			Assert.DoesNotMatch("\nP.  ", s.Command("lista flaggor"));
			s.Dispose();
		}

		[Fact]
		public void SettingIsSavedAndShownAfterLogin()
		{
			TelnetSession s = server.LoginNewUser();
			s.Send("ändra inställningar\r");
			s.ReadUntil("1-10: ");
			s.Send("4\r");
			s.ReadUntil("Minuter: ");
			s.Send("\b\b\b99999\r");
			s.ReadUntil("Felaktigt v");
			s.Send("\b\b\b30\r");
			s.ReadUntil("1-10: ");
			s.Send("2\r");
			s.ReadUntil("puckar: ");
			s.Send("fnord\r");
			s.ReadUntil("1-10: ");
			s.Command("");
			s = Relogin(s, s.Password);
			s.Send("ändra inställningar\r");
			string menu = s.ReadUntil("1-10: ");
			Assert.Contains("puckar: fnord", menu);
			Assert.Contains("inaktivitet: 30 minuter", menu);
			s.Command("");
			s.Dispose();
		}

		[Fact]
		public void AliasIsAppliedAndRemoved()
		{
			TelnetSession s = server.LoginNewUser();
			Assert.Contains("Alias '^Lf' skapat.", s.Command("alias ^Lf lista flaggor"));
			Assert.Contains("Diverse", s.Command("Lf"));
			Assert.Contains("krockar med '&alias'", s.Command("alias &al läs"));
			Assert.Contains("Alias '^Lf' borttaget.", s.Command("alias ^Lf"));
			s.Dispose();
		}

		[Fact]
		public void ChangedPasswordIsNeededAtNextLogin()
		{
			TelnetSession s = server.LoginNewUser();
			s.Send("ändra lösenord\r");
			s.ReadUntil("senord: ");
			s.Send(s.Password + "\r");
			s.ReadUntil("senord: ");
			Assert.Contains("tta tecken", s.Command("kort"));
			s.Send("ändra lösenord\r");
			s.ReadUntil("senord: ");
			s.Send(s.Password + "\r");
			s.ReadUntil("senord: ");
			s.Send("nyttlosen1\r");
			s.ReadUntil("igen: ");
			Assert.Matches("senordet .ndrat", s.Command("nyttlosen1"));
			Relogin(s, "nyttlosen1").Dispose();
		}

		[Fact]
		public void StartupCommandsRunAtLogin()
		{
			TelnetSession s = server.LoginNewUser();
			s.Send("ändra uppstartskommandon\r");
			s.ReadUntil("  1:");
			s.Send("echo hej fran start\r");
			s.ReadUntil("  2:");
			Assert.Contains("nu sparad", s.Command("!spara"));
			s.Send("logga ut\r");
			s.ReadUntil("lkommen ");
			s.Dispose();
			TelnetSession t = server.Connect();
			t.ReadUntil("Namn: ");
			t.Send(s.Name + "\r");
			t.ReadUntil("Lösenord: ");
			Assert.Contains("hej fran start", t.Command(s.Password));
			s = t;
			int n = s.WriteText("skriv\rKommandon\rvar");
			Assert.Contains("Du befinner dig i", s.Command("exekvera /p " + n));
			Assert.Contains("raderade", s.Command("radera uppstartskommandon\rja"));
			s.Dispose();
		}

		[Fact]
		public void TimerRings()
		{
			TelnetSession s = server.LoginNewUser();
			Assert.Contains("Felaktig tid.", s.Command("timer x"));
			Assert.Contains("Timern ringer om 0:02.", s.Command("timer 0:02"));
			Assert.Contains("redan en timer", s.Command("timer 5"));
			s.ReadUntil("RING!!!");
			s.Dispose();
		}
	}
}
