/*
 * Drives the server's conference commands through telnet sessions from the shared "server" fixture
 * and checks the text each command prints. Create and Confirm wrap the dialogues that need more
 * than one answer, and the tests reuse the names they return. Every conference name is built from
 * the session's Name, so tests sharing one server never pick the same name. Tests with two
 * sessions wait three seconds after a change before the second session acts on it.
 */
using System.Threading;
using Xunit;

namespace RalsaTec.Tests
{
	/// <summary>
	/// xUnit gives every class in the "server" collection the same ServerFixture and does not run
	/// those classes in parallel with each other.
	/// </summary>
	[Collection("server")]
	public class ConferenceTests
	{
		ServerFixture server;
		public ConferenceTests(ServerFixture server) { this.server = server; }

		// "skapa möte" at the top level; type replaces the offered 7.
		static string Create(TelnetSession s, string name, string type)
		{
			// The empty answer to the "under: " prompt keeps whatever is offered there.
			s.Send("skapa möte " + name + "\r");
			s.ReadUntil("under: ");
			s.Send("\r");
			// The prompt ends with the offered type 7, and the backspace sent on the next line
			// erases that digit before the new type is typed.
			s.ReadUntil("typ: 7");
			// The name followed by a space must appear in the reply, which confirms this exact
			// conference was made and not one whose name only starts with it.
			Assert.Contains(name + " ", s.Command("\b" + type));
			return name;
		}

		/// <summary>
		/// Sends the command, waits for the prompt that asks for JA, answers JA and returns the
		/// server's reply to that answer.
		/// </summary>
		static string Confirm(TelnetSession s, string command)
		{
			s.Send(command + "\r");
			s.ReadUntil("skriv JA: ");
			return s.Command("JA");
		}

		[Fact]
		public void CreateListAndDelete()
		{
			using (TelnetSession a = server.LoginNewUser())
			{
				string name = Create(a, "K" + a.Name, "7");
				Assert.Contains(name, a.Command("lista möten"));
				Assert.Contains(a.Name, a.Command("lista medlemmar " + name));
				// A command picked by number from an ambiguous list keeps its parameters.
				a.Send("li m " + name + "\r");
				// "li m" matches more than one command, so the server lists the choices and asks
				// for a new command instead of running one.
				a.ReadUntil("nytt kommando: ");
				// Answering 3 picks the third listed command, and the reply names the conference,
				// so the parameter typed with "li m" was kept.
				Assert.Contains("Mötet " + name + " har", a.Command("3"));
				Assert.Contains("raderat.", Confirm(a, "radera möte " + name));
				Assert.DoesNotContain(name, a.Command("lista möten"));
				// The stand-in allows five new conferences a day.
				for (int i = 1; i < 5; i++)
					Create(a, "K" + i + a.Name, "7");
				// Worked count: the first conference (deleted again above) plus the four made in
				// the loop, i = 1 to 4, make five created today, so the sixth is refused with
				// "redan skapat 5".
				Assert.Contains("redan skapat 5", a.Command("skapa möte X" + a.Name));
			}
		}

		[Fact]
		public void OtherUserJoinsPrioritisesAndLeaves()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				// b was logged in before the conference existed: a notice tells it.
				string name = Create(a, "M" + a.Name, "7");
				// The wait lets b receive the notice before it tries to join.
				Thread.Sleep(3000);
				// "m*tx" needs "tx" together: it does not name "mt<n>x".
				Assert.DoesNotContain("nu medlem", b.Command("medlem m*tx" + a.Name.Substring(a.Name.IndexOf('x') + 1)));
				Assert.Contains("nu medlem i " + name, b.Command("medlem " + name));
				Assert.Contains("Du har prioriterat " + name, b.Command("prioritera " + name + ",1"));
				Assert.Contains("Du har avprioriterat " + name, b.Command("avprioritera " + name));
				Assert.Contains("Du har nu utt", b.Command("utträd " + name));
				// Only the creator may delete, so b is refused.
				Assert.Contains("att radera m", b.Command("radera möte " + name));
			}
		}

		[Fact]
		public void RightsInClosedConference()
		{
			using (TelnetSession a = server.LoginNewUser())
			using (TelnetSession b = server.LoginNewUser())
			{
				// Type 1 is created here, and the first membership attempt by b is answered with a
				// message about rights.
				string name = Create(a, "S" + a.Name, "1");
				string user = "Test " + b.Name;
				Thread.Sleep(3000);
				Assert.Contains("ttigheter i " + name, b.Command("medlem " + name));
				a.Command("gå " + name);
				Assert.Matches("Inga s.rskilda", a.Command("lista rättigheter"));
				Assert.Contains("ttigheter adderade", a.Command("addera rättigheter " + user));
				// After the rights are added, the listing shows the flags +ls- in front of b's
				// full name.
				Assert.Contains("+ls-  " + user, a.Command("lista rättigheter"));
				// The $21 notice clears b's cached permission.
				Thread.Sleep(3000);
				Assert.Contains("nu medlem i " + name, b.Command("medlem " + name));
				// Being a member does not give b the right to change the conference.
				Assert.Matches("inte r.tt att .ndra m", b.Command("ändra möte " + name));
				a.Send("ändra rättigheter " + user + "\r");
				// The prompt offers the current flags +ls-, and the four backspaces sent next
				// erase exactly those four characters before +lsa is typed.
				a.ReadUntil("(+lsa): +ls-");
				Assert.Matches("ttigheter .ndrade", a.Command("\b\b\b\b+lsa"));
				Assert.Contains("+lsa  " + user, a.Command("lista rättigheter " + name));
				Assert.Contains("ttigheter subtraherade", a.Command("subtrahera rättigheter " + user));
				// After the rights are subtracted, b stays in the list with every flag cleared.
				Assert.Contains("+---  " + user, a.Command("lista rättigheter"));
			}
		}

		[Fact]
		public void UpdateAndMoveConference()
		{
			using (TelnetSession a = server.LoginNewUser())
			{
				string parent = Create(a, "P" + a.Name, "7");
				string child = Create(a, "C" + a.Name, "7");
				a.Send("ändra möte " + child + "\r");
				// The change command offers a menu numbered 1-5; option 1 renames the conference.
				a.ReadUntil("1-5: ");
				a.Send("1\r");
				a.ReadUntil("namn: " + child);
				child = "D" + a.Name;
				// One backspace per character of the old name erases the name that the prompt
				// offers. The old name and the new one have the same length because both are one
				// letter plus a.Name.
				a.Send(new string('\b', child.Length) + child + "\r");
				Assert.Contains("heter nu " + child, a.ReadUntil("1-5: "));
				a.Send("2\r");
				a.ReadUntil("typ: 7");
				// Option 2 offers type 7, and "\b5" replaces it with 5, which the server reports
				// as read-protected.
				a.Send("\b5\r");
				Assert.Matches("nu l.sskyddat", a.ReadUntil("1-5: "));
				// The empty command leaves the change menu.
				a.Command("");
				Assert.Matches(child + " \\[l.sskyddat\\]", a.Command("lista möten"));

				a.Command("gå " + child);
				// At this point a is in the child conference, so "flytta möte" with the child's
				// own name is refused as a move into itself.
				Assert.Contains("till sig sj", a.Command("flytta möte " + child));
				Assert.Matches("Underm.ten +: 0", a.Command("status " + parent));
				// Moving to the parent puts the current conference, the child, under the parent,
				// which now lists it in its hierarchy.
				Assert.Contains("flyttat.", Confirm(a, "flytta möte " + parent));
				Assert.Contains(child, a.Command("lista hierarki " + parent));
				// A conference with a subconference cannot be deleted, so the child has to be
				// deleted before the parent.
				Assert.Contains("har underm", a.Command("radera möte " + parent));
				Assert.Contains("raderat.", Confirm(a, "radera möte " + child));
				Assert.Contains("raderat.", Confirm(a, "radera möte " + parent));
			}
		}
	}
}
