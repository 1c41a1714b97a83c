using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RalsaTec.Tests
{
	[Collection("server")]
	public class UnreadTests
	{
		ServerFixture server;
		public UnreadTests(ServerFixture server) { this.server = server; }

		// Writes with the editor ("brev <namn>", "inlägg <möte>", "kommentera <text>"); returns the number.
		static string Write(TelnetSession s, string command, string subject)
		{
			s.Send(command + "\r");
			if (subject != null)
			{
				s.ReadUntil("Ärende: ");
				s.Send(subject + "\r");
			}
			s.ReadUntil("1:");
			s.Send("rad\r!spara\r");
			string saved = s.ReadUntil(" är nu sparad.");
			s.ReadUntil("-> ");
			return Regex.Match(saved, @"Text (\d+) är").Groups[1].Value;
		}

		[Fact]
		public void OnlyListUnreadAndNews()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				for (int i = 0; i < 3; i++)
					Write(a, "brev Test " + b.Name, "Hej");
				Thread.Sleep(3000);
				Assert.Contains("Du har tre olästa texter i ett möte.", b.Command("lista nyheter"));
				Assert.Contains("Du har inte rätt att lista nyheter för Test " + b.Name + ".", a.Command("lista nyheter Test " + b.Name));
				Assert.Contains("Okänt namn", a.Command("lista nyheter zzqqx"));
				using (TelnetSession sysop = server.Login(server.SysopName, server.SysopPassword))
					Assert.Contains("Test " + b.Name + " har tre olästa texter i ett möte.", sysop.Command("lista nyheter Test " + b.Name));
				Assert.Contains("Du har nu en oläst text i Test " + b.Name, b.Command("endast 1"));
				Assert.Contains("Listade en oläst text.", b.Command("lista olästa"));
				Assert.Contains("Felaktigt antal.", b.Command("endast x"));
			}
		}

		[Fact]
		public void UnreadAgainAtNextLogin()
		{
			using (TelnetSession a = server.LoginNewUser())
			{
				TelnetSession b = server.LoginNewUser();
				Write(a, "brev Test " + b.Name, "Hej");
				Thread.Sleep(3000);
				Assert.Contains("Du har inte läst någon text ännu.", b.Command("oläs text"));
				b.Command("nästa text");
				Assert.Contains("blir oläst vid nästa inloggning.", b.Command("oläs text"));
				Assert.Contains("är redan oläsmarkerad.", b.Command("oläs text"));
				Assert.Contains("Trädet (en text) blir oläst", b.Command("oläs träd"));
				Assert.Contains("Delträdet (en text) blir oläst", b.Command("oläs delträd"));
				Assert.Contains("(en text) blir olästa igen", b.Command("oläs olästa"));
				Assert.Contains("existerar inte", b.Command("oläs text 999999"));
				Assert.Contains("Du har inga olästa texter.", b.Command("lista nyheter"));
				b.Send("logga ut\r");
				b.ReadUntil("Välkommen åter");
				b.Dispose();
				using (b = server.Login(b.Name, b.Password))
					Assert.Contains("Du har en oläst text i ett möte.", b.Command("lista nyheter"));
			}
		}

		[Fact]
		public void ChooseAndSkipComments()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				string n = Write(b, "brev Test " + a.Name, "Fråga");
				Write(a, "kommentera " + n, null);
				Write(a, "kommentera " + n, null);
				Assert.Contains("Valde två olästa kommentarer till dina texter.", b.Command("välj"));
				Assert.Contains("Hoppar över två kommentarer.", b.Command("hoppa över"));
				Assert.Contains("Du har inga olästa kommentarer", b.Command("välj"));
				Write(a, "kommentera " + n, null);
				b.Command("läs " + n);
				Assert.Contains("Hoppade över en text i trädet.", b.Command("hoppa träd"));
				Assert.Contains("Du har inga olästa kommentarer", b.Command("välj"));
				Assert.Contains("Syntax: Hoppa", b.Command("hoppa x"));
			}
		}

		[Fact]
		public void SkipSubjectFiltersLaterTextsUntilFilterDeleted()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				Write(a, "brev Test " + b.Name, "Tjat");
				Write(a, "brev Test " + b.Name, "Tjat");
				Thread.Sleep(3000);
				b.Command("nästa text");
				Assert.Contains("Hoppar över ärendet 'Tjat'.", b.Command("hoppa ärende"));
				Write(a, "brev Test " + b.Name, "Tjat");
				Thread.Sleep(3000);
				Assert.Contains("inga olästa texter i detta möte", b.Command("lista olästa"));
				Assert.Contains(" 1) Datum=", b.Command("lista filter"));
				Assert.Contains("Ogiltigt filternummer.", b.Command("radera filter 2"));
				Assert.Contains("Filter 1 raderat.", b.Command("radera filter 1"));
				Assert.Contains("Listade en oläst text.", b.Command("lista olästa"));
			}
		}

		[Fact]
		public void AwaitedConferenceAndAuthorFilter()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				string k = "U" + a.Name;
				a.Send("skapa möte " + k + "\r");
				a.ReadUntil("Skapa mötet under: ");
				a.Send("\r");
				a.ReadUntil("Mötestyp: 7");
				a.Command("");
				Write(a, "inlägg " + k, "Nytt");
				Thread.Sleep(3000);
				b.Command("medlem " + k);
				Assert.Contains("Avvaktar mötet " + k, b.Command("avvakta " + k));
				Assert.Contains(k + " (avvaktas)", b.Command("lista nyheter"));
				Assert.Contains("Hittade inget annat möte", b.Command("nästa möte"));
				b.Command("gå " + k);
				Assert.Contains("Skapade filter", b.Command("filtrera Test " + a.Name));
				Assert.Contains("Du har inga olästa texter.", b.Command("var"));
				Assert.Contains("inga olästa texter i detta möte", b.Command("lista olästa"));
				Assert.Contains("Författare=Test " + a.Name, b.Command("lista filter"));
				Assert.Contains("Filter 1 raderat.", b.Command("radera filter 1"));
				Assert.Contains("Du har en oläst text.", b.Command("var"));
				Assert.Contains("Listade en oläst text.", b.Command("lista olästa"));
				// "gå .." from a conference under k brings back k's unread list.
				b.Send("skapa möte C" + k + "\r");
				b.ReadUntil("Skapa mötet under: ");
				b.Send("\r");
				b.ReadUntil("Mötestyp: 7");
				b.Command("");
				b.Command("gå C" + k);
				b.Command("gå ..");
				Assert.Contains("Listade en oläst text.", b.Command("lista olästa"));
			}
		}
	}
}
