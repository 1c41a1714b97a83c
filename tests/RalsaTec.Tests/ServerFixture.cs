using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RalsaTec.Tests
{
	[CollectionDefinition("server")]
	public class ServerCollection : ICollectionFixture<ServerFixture> { }

	/// <summary>
	/// Starts the backend stand-in and the program itself (mono RalsaTec.exe with a generated ini
	/// on free ports, its console on stdin) once for all tests.
	/// </summary>
	public class ServerFixture : IDisposable
	{
		public readonly string SysopName = "sysop";
		public readonly string SysopPassword = "hemligt";
		public int TelnetPort;
		public string WorkDir;
		Process backend, program;
		readonly StringBuilder console = new StringBuilder();
		static int users;

		public ServerFixture()
		{
			string bin = AppDomain.CurrentDomain.BaseDirectory;
			int backendPort = FreePort();
			TelnetPort = FreePort();
			WorkDir = Path.Combine(Path.GetTempPath(), "ralsatec-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(WorkDir);
			backend = Start(FindBackend(bin), backendPort + " " + SysopName + " " + SysopPassword, null);
			WaitForPort(backendPort);
			string ini = Path.Combine(WorkDir, "test.ini");
			File.WriteAllText(ini, "SystemName: Test\nInterface: 127.0.0.1\nTelnetPort: " + TelnetPort +
				"\nBackendHostname: 127.0.0.1\nBackendPortNumber: " + backendPort +
				"\nUserCreationUsername: " + SysopName + "\nUserCreationPassword: " + SysopPassword +
				"\nEasyLogonUsername: " + SysopName + "\nEasyLogonPassword: " + SysopPassword +
				"\nGoogleKey: test\nHTTPProxy: http://127.0.0.1:" + backendPort + "/\n");
			program = Start(Path.Combine(bin, "RalsaTec.exe"), "\"" + ini + "\"", console);
			WaitForPort(TelnetPort);
		}

		static string FindBackend(string bin)
		{
			// Built by dotnet test into stubs/Backend/bin, or beside the tests under --artifacts-path.
			string config = new DirectoryInfo(bin).Name == "net48" ? new DirectoryInfo(bin).Parent.Name : new DirectoryInfo(bin).Name;
			string artifacts = Path.Combine(bin, "..", "..", "Backend", config, "Backend.exe");
			if (File.Exists(artifacts))
				return artifacts;
			DirectoryInfo dir = new DirectoryInfo(bin);
			while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
				dir = dir.Parent;
			return Path.Combine(dir.FullName, "stubs", "Backend", "bin", config, "net48", "Backend.exe");
		}

		Process Start(string exe, string args, StringBuilder output)
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", "--debug \"" + exe + "\" " + args);
			psi.UseShellExecute = false;
			psi.WorkingDirectory = WorkDir;
			psi.RedirectStandardInput = true;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			Process p = Process.Start(psi);
			DataReceivedEventHandler keep = delegate(object sender, DataReceivedEventArgs e)
			{
				if (e.Data != null && output != null)
					lock (output)
						output.AppendLine(e.Data);
			};
			p.OutputDataReceived += keep;
			p.ErrorDataReceived += keep;
			p.BeginOutputReadLine();
			p.BeginErrorReadLine();
			return p;
		}

		/// <summary>Starts another program with the given settings, its console on stdin.</summary>
		public Process StartProgram(string settings)
		{
			string ini = Path.Combine(WorkDir, Guid.NewGuid().ToString("N") + ".ini");
			File.WriteAllText(ini, settings);
			return Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalsaTec.exe"), "\"" + ini + "\"", null);
		}

		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static void WaitForPort(int port)
		{
			for (int i = 0; i < 300; i++)
			{
				try
				{
					using (TcpClient c = new TcpClient())
					{
						c.Connect(IPAddress.Loopback, port);
						return;
					}
				}
				catch (SocketException)
				{
					Thread.Sleep(100);
				}
			}
			throw new Exception("Nothing listens on port " + port);
		}

		/// <summary>Types a command at the operator console; returns what it printed.</summary>
		public string Console(string command)
		{
			int start;
			lock (console)
				start = console.Length;
			program.StandardInput.WriteLine(command);
			program.StandardInput.Flush();
			int last = -1;
			for (int i = 0; i < 50; i++)
			{
				Thread.Sleep(100);
				int now;
				lock (console)
					now = console.Length;
				if (now > start && now == last)
					break;
				last = now;
			}
			lock (console)
				return console.ToString(start, console.Length - start);
		}

		/// <summary>Everything the program has printed on its console so far.</summary>
		public string ConsoleOutput()
		{
			lock (console)
				return console.ToString();
		}

		public TelnetSession Connect()
		{
			return new TelnetSession(TelnetPort);
		}

		/// <summary>Creates a fresh user with "ny" and logs it in.</summary>
		public TelnetSession LoginNewUser()
		{
			string name = "t" + Interlocked.Increment(ref users) + "x" + Environment.TickCount % 100000;
			TelnetSession s = Connect();
			s.ReadUntil("Namn: ");
			s.Send("ny\r");
			s.ReadUntil("Inloggningsnamn: ");
			s.Send(name + "\r");
			s.ReadUntil(": ");
			s.Send("Test " + name + "\r");
			s.ReadUntil("Lösenord: ");
			s.Send("pw" + name + "\r");
			s.ReadUntil("igen: ");
			s.Send("pw" + name + "\r");
			s.ReadUntil("skapad");
			s.ReadUntil("Namn: ");
			s.Dispose();
			return Login(name, "pw" + name);
		}

		public TelnetSession Login(string name, string password)
		{
			TelnetSession s = Connect();
			s.Name = name;
			s.Password = password;
			s.ReadUntil("Namn: ");
			s.Send(name + "\r");
			s.ReadUntil("Lösenord: ");
			s.Command(password);
			return s;
		}

		public void Dispose()
		{
			foreach (Process p in new Process[] { program, backend })
			{
				try
				{
					if (p != null && !p.HasExited)
						p.Kill();
				}
				catch (Exception) { }
			}
		}
	}

	/// <summary>A telnet connection to the program: Latin-1 text, telnet commands and colours dropped.</summary>
	public class TelnetSession : IDisposable
	{
		public string Name, Password;
		readonly TcpClient client;
		readonly NetworkStream stream;
		readonly StringBuilder seen = new StringBuilder();
		int read;
		static readonly Encoding latin1 = Encoding.GetEncoding("ISO-8859-1");

		public TelnetSession(int port)
		{
			client = new TcpClient();
			client.Connect(IPAddress.Loopback, port);
			stream = client.GetStream();
		}

		public void Send(string text)
		{
			byte[] b = latin1.GetBytes(text);
			stream.Write(b, 0, b.Length);
		}

		bool Fill(int ms)
		{
			stream.ReadTimeout = ms;
			byte[] buf = new byte[4096];
			int n;
			try
			{
				n = stream.Read(buf, 0, buf.Length);
			}
			catch (IOException)
			{
				return false;
			}
			if (n <= 0)
				throw new Exception("Connection closed: " + seen.ToString(read, seen.Length - read));
			seen.Append(latin1.GetString(buf, 0, n));
			string clean = Regex.Replace(seen.ToString(), "\xff[\xfb-\xfe].|\xff\xfa[^\xf0]*\xf0|\x1b\\[[0-9;]*[A-Za-z]|\r|\0|\a", "");
			seen.Length = 0;
			seen.Append(clean);
			// Long output pauses at "[forts]"; "c" lets the rest through.
			if (clean.EndsWith("[forts]"))
				Send("c");
			return true;
		}

		/// <summary>Everything up to and including expected; throws after 15 s.</summary>
		public string ReadUntil(string expected)
		{
			DateTime end = DateTime.Now.AddSeconds(15);
			int at;
			while ((at = seen.ToString().IndexOf(expected, read)) < 0)
			{
				if (DateTime.Now > end)
					throw new Exception("Did not see \"" + expected + "\" in: " + seen.ToString(read, seen.Length - read));
				Fill(500);
			}
			string s = seen.ToString(read, at + expected.Length - read);
			read = at + expected.Length;
			return s;
		}

		/// <summary>Types a line; returns the output until the prompt (ending in "-> ") is back and quiet.</summary>
		public string Command(string line)
		{
			Send(line + "\r");
			return Prompt(line.Split('\r')[0]);
		}

		/// <summary>The output until the prompt is back after the echo of what was typed (its last
		/// run of printable characters, or as many '*' for a password), so a notice that reprints
		/// the prompt does not end the wait.</summary>
		string Prompt(string echo)
		{
			DateTime end = DateTime.Now.AddSeconds(15);
			echo = Regex.Replace(echo, "^.*[\\x00-\\x1f]", "");
			while (true)
			{
				string text = seen.ToString();
				int after = text.IndexOf(echo, read);
				if (after < 0)
					after = text.IndexOf(new string('*', echo.Length), read);
				if (after >= 0 && text.EndsWith("-> ") && text.Length - 3 >= after + echo.Length
					&& text.Length > read && !Fill(300))
					break;
				if (DateTime.Now > end)
					throw new Exception("No prompt after \"" + echo + "\": " + seen.ToString(read, seen.Length - read));
				Fill(500);
			}
			string s = seen.ToString(read, seen.Length - read);
			read = seen.Length;
			return s;
		}

		/// <summary>Types a command and the editor lines after it, then !spara; returns the new text's number.</summary>
		public int WriteText(string input)
		{
			return int.Parse(Regex.Match(Command(input + "\r!spara"), @"Text (\d+) \S+ nu sparad").Groups[1].Value);
		}

		public void Dispose()
		{
			client.Close();
		}
	}
}
