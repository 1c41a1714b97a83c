using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RalsaTec.Tests
{
	[Collection("server")]
	public class SessionTests
	{
		readonly ServerFixture server;

		public SessionTests(ServerFixture server)
		{
			this.server = server;
		}

		[Fact]
		public void ConsoleListsLoggedInUsersAndStatus()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				Assert.Contains("Test " + s.Name, server.Console("ps"));
				Assert.Contains("Sessions in SessionCache", server.Console("status"));
				Assert.Contains("Available commands", server.Console("help"));
				Assert.Matches("Total [1-9][0-9]* threads", server.Console("top"));
				Assert.Contains("Du befinner dig i", s.Command("var"));
			}
			// Another program serves on when its console input ends; one whose setting is no
			// number stops at start.
			int port = ServerFixture.FreePort();
			Process eof = server.StartProgram("Interface: 127.0.0.1\nTelnetPort: " + port + "\nBackendHostname: 127.0.0.1\nBackendPortNumber: 1\n");
			Process bad = server.StartProgram("Interface: 127.0.0.1\nTelnetPort: " + ServerFixture.FreePort() + "\nSoapTimeout: trettio\nBackendHostname: 127.0.0.1\nBackendPortNumber: 1\n");
			try
			{
				ServerFixture.WaitForPort(port);
				eof.StandardInput.Close();
				Assert.True(bad.WaitForExit(20000));
				Assert.Equal(2, bad.ExitCode);
				Assert.False(eof.HasExited);
			}
			finally
			{
				foreach (Process p in new Process[] { eof, bad })
					if (!p.HasExited)
						p.Kill();
			}
		}

		[Fact]
		public void ConsoleKillsASession()
		{
			using (TelnetSession s = server.LoginNewUser())
			{
				Assert.Contains("No session for 'ingen'.", server.Console("kill ingen"));
				Assert.Contains("Session for Test " + s.Name + " killed.", server.Console("kill " + s.Name));
				Assert.DoesNotContain("Test " + s.Name, server.Console("ps"));
			}
		}

		[Fact]
		public void NewUserLogsInAndSettingsSurviveLogout()
		{
			// A client that resets at once leaves the server accepting the next.
			Socket gone = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			gone.LingerState = new LingerOption(true, 0);
			gone.Connect(IPAddress.Loopback, server.TelnetPort);
			gone.Close();
			TelnetSession s = server.LoginNewUser();
			TelnetSession t = server.LoginNewUser();
			string name = s.Name, password = s.Password;
			Assert.Contains("Du befinner dig i", s.Command("var"));
			s.Command("alias xyz var");
			s.Send("logga ut\r");
			s.ReadUntil("Välkommen åter!");
			s.Dispose();
			// The last to stop is not the session whose message checker runs: it stops all the
			// same, and the next login runs one checker only.
			t.Dispose();
			using (TelnetSession again = server.Login(name, password))
			{
				Assert.Contains("xyz", again.Command("alias"));
				Thread.Sleep(3000);
				string log = server.ConsoleOutput();
				Assert.InRange(Regex.Matches(log, "Startar meddelande-").Count - Regex.Matches(log, "Avslutar meddelande-").Count, 0, 1);
			}
		}

		[Fact]
		public void AccountCreationRefusesMismatchedPasswordsAndAt()
		{
			using (TelnetSession s = server.Connect())
			{
				s.ReadUntil("Namn: ");
				s.Send("ny\r");
				s.ReadUntil("Inloggningsnamn: ");
				s.Send("a@b\r");
				s.ReadUntil("Du kan inte använda tecknet @ i namn.");
				s.Send("ny\r");
				s.ReadUntil("Inloggningsnamn: ");
				s.Send("olika\r");
				s.ReadUntil(": ");
				s.Send("Olika Namn\r");
				s.ReadUntil("Lösenord: ");
				s.Send("ett\r");
				s.ReadUntil("igen: ");
				s.Send("två\r");
				s.ReadUntil("Lösenorden stämmer inte överens.");
			}
		}

		[Fact]
		public void WrongPasswordIsRefusedAndFiveBlockTheAccount()
		{
			string name;
			using (TelnetSession s = server.LoginNewUser())
				name = s.Name;
			using (TelnetSession s = server.Connect())
			{
				for (int i = 0; i < 5; i++)
				{
					s.ReadUntil("Namn: ");
					s.Send(name + "\r");
					s.ReadUntil("Lösenord: ");
					s.Send("fel\r");
					s.ReadUntil("Ogiltigt lösenord.");
				}
				s.ReadUntil("För många felaktiga inloggningsförsök.");
			}
			using (TelnetSession s = server.Connect())
			{
				s.ReadUntil("Namn: ");
				s.Send(name + "\r");
				s.ReadUntil("Kontot temporärt avstängt");
			}
		}

		[Fact]
		public void SecondLoginIsToldAndEasyLogonWorks()
		{
			using (TelnetSession first = server.LoginNewUser())
			using (TelnetSession second = server.Connect())
			{
				second.ReadUntil("Namn: ");
				second.Send(first.Name + "\r");
				second.ReadUntil("Lösenord: ");
				second.Send(first.Password + "\r");
				second.ReadUntil("Du är redan inloggad en gång.");
				// The hidden debug commands are for the sysop only.
				Assert.Contains("Okänt kommando", first.Command("active"));
			}
			using (TelnetSession sysop = server.Connect())
			{
				sysop.ReadUntil("Namn: ");
				Assert.Contains("-> ", sysop.Command("§"));
				Assert.Contains("Online: ", sysop.Command("active"));
			}
		}
	}
}
