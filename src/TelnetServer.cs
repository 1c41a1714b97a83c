/*
 * Runs a console-controlled TCP server. Main starts a listener thread that accepts connections and
 * gives each client its own TelnetClient thread. It can also start a monitor thread and a timed
 * shutdown thread, then reads operator commands from standard input until exit, quit or end of
 * input. The listener's socket is static, so the stop command can close it from the main thread;
 * the blocked Accept then throws and the listener thread ends. The process exits with code 0 after
 * the command loop, 2 when startup fails and 3 after an automatic shutdown.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RalsaTec
{
	/// <summary>
	/// Summary description for TelnetServer.
	/// </summary>

	class TelnetServer
	{
		
		/// <summary>
		/// Printed in the startup banner.
		/// </summary>
		public const string version = "1.00.047";

		[MTAThread]
		static int Main(string[] args)
		{
			Console.WriteLine("");
			Console.WriteLine("RalsaTec Telnet Server version {0}", version);
			Console.WriteLine("Copyright (C) 2001-2014 Anna Berg, All rights reserved.");
			Console.WriteLine("");
			Console.WriteLine("Enter exit, quit or shutdown to exit program.");
			Console.WriteLine("");

			Util.Log("Telnet server started");

			// Caps concurrent outgoing HTTP connections per host for ServicePoint-based requests
			// in this process to the configured value.
			System.Net.ServicePointManager.DefaultConnectionLimit = RalsaTec.Config.MaxConcurrentSoapRequests;

			WaitForConnection wc = new WaitForConnection();
			Thread WaitForConnectionThread = null;
			try
			{
				WaitForConnectionThread = new Thread(new ThreadStart(wc.waitForConnection));
			}
			catch (Exception ex)
			{
				Console.WriteLine("");
				Console.WriteLine("Exception  : " + ex);
				Console.WriteLine("Stacktrace : " + ex.StackTrace);
				Console.WriteLine("");
				// Exit code 2 marks a startup failure here, when the listener thread fails to
				// start, when the monitor thread fails to start, and when the listening socket
				// cannot be bound.
				Environment.Exit(0x02);
			}

			try
			{
				WaitForConnectionThread.Start();
				WaitForConnectionThread.Name = "Wait for connection";
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception: " + e);
				Environment.Exit(0x02);
			}

			// Polls until the listener thread is running before any further threads are started.
			while (!WaitForConnectionThread.IsAlive)
			{
				Thread.Sleep(250);
			}

			//
			// Start the hung monitor...
			//

			if (RalsaTec.Config.MonitorCpu != 0)
			{
				// Only started when MonitorCpu is nonzero; it runs hm.monitor on its own thread at
				// Highest priority.
				hungMonitor hm = new hungMonitor();
				Thread hungThread = null;
				try
				{
					hungThread = new Thread(new ThreadStart(hm.monitor));
				}
				catch (Exception e)
				{
					Console.WriteLine("");
					Console.WriteLine("Exception: " + e);
					Console.WriteLine("Stacktrace:" + e.StackTrace);
					Console.WriteLine("");
					Environment.Exit(0x02);
				}

				try
				{
					hungThread.Start();
					hungThread.Name = "Hung Monitor";
					hungThread.Priority = ThreadPriority.Highest;
				}
				catch (Exception e)
				{
					Console.WriteLine("Exception: " + e);
					Environment.Exit(0x02);
				}

				while (!hungThread.IsAlive)
				{
					Thread.Sleep(100);
				}
			}

			if ((RalsaTec.Config.AutomaticShutdown != null) && (RalsaTec.Config.AutomaticShutdown != ""))
			{
				// A time-only string parses to that time today; if it has already passed, the
				// target moves to tomorrow. Example: "04:00" read at 10:00 gives 04:00 tomorrow,
				// so the target is always less than a day ahead.
				DateTime shutdownTime = DateTime.Parse(RalsaTec.Config.AutomaticShutdown);
				DateTime currentTime = DateTime.Now;

				if (currentTime >= shutdownTime)
					shutdownTime = shutdownTime.AddDays(1);

				Console.WriteLine("Automatic Shutdown is set to {0}.", shutdownTime.ToString());
				AutomaticShutdown a = new AutomaticShutdown(shutdownTime);
				Thread thread = new Thread(new ThreadStart(a.wait));
				thread.Start();
				thread.Name = "Automatic shutdown thread";
			}

			bool done = false;
			while (!done)
			{
				/* command list						*/
				/* SYNC WITH ANYCASE ARRAY VARIABLE		*/
				int[] anycaseValue =
					{
						1, 1, 2, 2, 
						0x06, 0x03, 
						0x04, 0x05, 
						0x07, 0x08, 
						0x09, 0x0a
					};

 				// Paired by index with anycaseValue, so both arrays must keep the same length and
 				// order. Several names can share one code: "?" and "help" map to 1, and "exit" and
 				// "quit" map to 2.
 				string[] anycase =
				{
					"?", "help", "exit", "quit", "shutdown",
					"ps", "kill", "status", "top", "debug",
					"gc", "stop"
				};

				string line = null;
				string command = null;

				/* skip a line */
				Console.WriteLine("");

				/* display command prompt */
				Console.Write(">> ");
				// The prompt repeats after every command. Only exit or quit ends the loop, or the end
				// of standard input once the listener has stopped: the server serves on without a
				// console.
				line = Console.ReadLine();
				// ReadLine returns null at end of input. Join blocks until waitForConnection
				// returns, which happens when Accept fails, for example after stop closes the
				// socket.
				if (line == null)
				{
					WaitForConnectionThread.Join();
					break;
				}

				/* extract command args */
				int i = line.IndexOf(" ");
				command = "";
				// command is everything after the first space. Example: "kill Bob" gives i = 4 and
				// command "Bob"; a line without a space leaves command empty.
				if (i != -1 && i != 0 && i != line.Length)
				{
					command = line.Substring(i + 1);
				}
				command.Trim();

				/* parse command */
				for (i = 0; i < anycase.Length; i++)
				{
					// Matches the whole lowercased line by prefix, so "Status now" runs status and
					// "gcx" runs gc. The first table entry that matches wins, and an empty line
					// matches none.
					if (line.ToLower().StartsWith(anycase[i]))
					{
						int value = anycaseValue[i];
						switch (value)
						{
							case 0x01: /* help */
								Console.WriteLine("");
								Console.WriteLine("Available commands:");
								Console.WriteLine("");
								Console.WriteLine("");
								Console.WriteLine("  ? or help          - displays this help");
								Console.WriteLine("  status             - displays status about the system");
								Console.WriteLine("  ps                 - displays a list of all current active users");
								Console.WriteLine("  gc                 - run garbage collect");
								Console.WriteLine("  debug              - display some debug info");
								Console.WriteLine("  stop               - stop listening for new connections");
								Console.WriteLine("  kill               - kills an active session");
								Console.WriteLine("  top                - shows some info about the system");
								Console.WriteLine("  exit or quit       - exits the program immediately");
								Console.WriteLine("  shutdown           - shuts down the server, logging out active users");
								// Setting i to anycase.Length stops the for loop; its increment
								// then leaves i at Length + 1. The later unknown-command check
								// only fires when the loop ran out with i exactly equal to Length,
								// which means nothing matched.
								i = anycase.Length;
								break;

							case 0x09: /* gc */
								Console.WriteLine("");
								Console.WriteLine("Running garbage collectors...");
								System.GC.Collect();
								i = anycase.Length;
								break;

							case 0x0a: /* stop */
								Console.WriteLine("");
								Console.WriteLine("Killing WaitForConnection-thread.");
								// Closing the listening socket makes the blocked Accept throw. The
								// outer catch in waitForConnection then returns, so the Join below
								// can finish.
								WaitForConnection.listenSocket.Close();
								WaitForConnectionThread.Join();
								Console.WriteLine("WaitForConnection thread killed.");
								i = anycase.Length;
								break;

							case 0x02: /* exit, quit */
								Console.WriteLine("");
								Console.WriteLine("Exiting...");
								done = true;
								i = anycase.Length;
								break;

							case 0x03: /* ps */
								ArrayList sessions = RalsaTec.SessionCache.GetSessionList();
								// A null session list prints nothing, not even the header.
								if (sessions == null)
								{
									i = anycase.Length;
									break;
								}

								Console.WriteLine("");
								Console.WriteLine("{0} {1} {2}", "login".PadRight(10, ' '),
									"namn".PadRight(24, ' '),
									"ip");
								Console.WriteLine("-----      ----                     --");

								foreach (RalsaTec.SessionData sd in sessions)
								{
									Console.WriteLine("{0} {1} {2}", sd.userio.username.PadRight(10, ' '),
										sd.user.name.PadRight(24, ' '),
										sd.userio.clientIp.PadRight(40, ' '));
								}
								i = anycase.Length;
								break;

							case 0x04: /* kill */
								Console.WriteLine("");
								// The argument is a login name, as ps lists it.
								RalsaTec.SessionData victim = null;
								ArrayList active = RalsaTec.SessionCache.GetSessionList();
								if (active != null)
								{
									// The matching session is looked up while the monitor of the
									// SessionCache type object is held. The search stops at the
									// first login name that equals the trimmed argument, ignoring
									// case.
									lock (typeof(RalsaTec.SessionCache))
									{
										foreach (RalsaTec.SessionData sd in active)
										{
											if (sd.userio.username.ToLower() == command.Trim().ToLower())
											{
												victim = sd;
												break;
											}
										}
									}
								}
								if (victim == null)
								{
									Console.WriteLine("No session for '{0}'.", command.Trim());
								}
								else
								{
									// The user's data is saved before the session is removed from
									// the cache and terminated. When no session matches, nothing
									// is changed.
									victim.SaveUserData();
									RalsaTec.SessionCache.Remove(victim);
									RalsaTec.SessionCache.terminateSession(victim);
									Console.WriteLine("Session for {0} killed.", victim.user.name);
								}
								i = anycase.Length;
								break;

							case 0x06: /* shutdown */
								Console.WriteLine("");
								if (!RalsaTec.SessionCache.IsEmpty())
								{
									Console.WriteLine("Terminating active sessions.");
									RalsaTec.SessionCache.Shutdown();
									Console.WriteLine("Sessions terminated.");
								}
								else
								{
									Console.WriteLine("No active connections.");
								}
								i = anycase.Length;
								break;

							case 0x05: /* status */
								String message = "\r\nStatistics:\r\n\n" +
									" System started           : {0}\r\n" +
									" System uptime            : {1}\r\n" +
									" Total number of connects : {2}\r\n" +
									" Sessions in SessionCache : {3}\r\n" +
									" Current connections      : {4}";

								// Uptime is the start time subtracted from now, negated into a
								// positive TimeSpan.
								Console.WriteLine(message, wc.getStartTime(),
									-(wc.getStartTime() - DateTime.Now),
									wc.getNumberOfConnections(),
									RalsaTec.SessionCache.Count(),
									RalsaTec.SessionCache.Count());
								i = anycase.Length;
								break;

							case 0x07: /* top */
								// Reads per-thread CPU times from the operating system for the
								// current process.
								System.Diagnostics.Process p = System.Diagnostics.Process.GetCurrentProcess();
								System.Diagnostics.ProcessThreadCollection threads = p.Threads;

								Console.WriteLine("");
								Console.WriteLine("ThreadId       State      Total CPU            User CPU");
								Console.WriteLine("--------       -----      ---------            --------");

								int totThreads = 0;

								// Lists operating-system threads of the process, not only those
								// this program started. Under Mono some entries are null: they are
								// only counted.
								foreach (System.Diagnostics.ProcessThread thread in threads)
								{
									totThreads++;
									if (thread == null)
										continue;
									Console.WriteLine("Thread {0} {1} {2} {3}",
										thread.Id.ToString().PadRight(7, ' '),
										thread.ThreadState.ToString().PadRight(10, ' '),
										thread.TotalProcessorTime.ToString().PadRight(20, ' '),
										thread.UserProcessorTime.ToString().PadRight(20, ' '));
								}

								Console.WriteLine("");
								Console.WriteLine("Total {0} threads", totThreads);

								i = anycase.Length;
								break;

							case 0x08: /* debug */
								Console.WriteLine("");
								// Each counter is a static field that constructors increment and
								// finalizers decrement, as in ReadThread and WaitForConnection
								// below. Objects that are unreachable but not yet finalized are
								// still counted.
								Console.WriteLine("Instanser av objekt:");
								Console.WriteLine("SessionData: {0}", RalsaTec.SessionData.instances);
								Console.WriteLine("Cache: {0}", RalsaTec.Cache.instances);
								Console.WriteLine("Header: {0}", RalsaTec.Header.instances);
								Console.WriteLine("Document: {0}", RalsaTec.Document.instances);
								Console.WriteLine("ActivityList: {0}", RalsaTec.ActivityList.instances);
								Console.WriteLine("HistoryStack: {0}", RalsaTec.HistoryStack.instances);
								Console.WriteLine("Client: {0}", RalsaTec.Client.instances);
								Console.WriteLine("SessionCache: {0}", RalsaTec.SessionCache.instances);
								Console.WriteLine("DocumentCache: {0}", RalsaTec.DocumentCache.instances);
								Console.WriteLine("TelnetClient: {0}", RalsaTec.TelnetClient.instances);
								Console.WriteLine("TelnetUserIO: {0}", RalsaTec.TelnetUserIO.instances);
								Console.WriteLine("ReadThread: {0}", RalsaTec.ReadThread.instances);
								Console.WriteLine("WaitForConnection: {0}", RalsaTec.WaitForConnection.instances);
								i = anycase.Length;
								break;
						} /* switch */
					} /* if */
				} /* for */

				/* if nothing matched, inform input is unknown */
				if (i == anycase.Length && line != "")
				{
					Console.WriteLine("");
					Console.WriteLine("Unknown command: " + line);
					Console.WriteLine("Use ? or help for help");
				}
			} /* while */

			// Runs after exit or quit, or after the end of input once the listener has stopped. It
			// stops the listener, disposes the session cache, and exits with code 0.
			WaitForConnectionThread.Abort();
			// Interrupt is only tried if Abort left the listener thread alive.
			if (WaitForConnectionThread.IsAlive)
			{
				WaitForConnectionThread.Interrupt();
			}
			RalsaTec.SessionCache.Dispose();

			// Environment.Exit ends the whole process, including any running client threads and
			// the automatic shutdown thread.
			Environment.Exit(0);
			return 0;
		}
	}

	class AutomaticShutdown
	{
		private int millisUntilShutdown;

		public AutomaticShutdown(DateTime time)
		{
			// ToFileTime counts 100-nanosecond ticks, so dividing the difference by 10000 gives
			// milliseconds. Example: a target 6 hours ahead gives 216,000,000,000 ticks, which is
			// 21,600,000 ms.
			millisUntilShutdown = (int)((time.ToFileTime() - DateTime.Now.ToFileTime()) / 10000);
		}

		public void wait()
		{
			// The thread blocks for the whole interval, then shuts sessions down even if the
			// command loop is still running.
			Thread.Sleep(millisUntilShutdown);

			Console.WriteLine("");
			Console.WriteLine("Automatic shutdown in progress...");

			if (!RalsaTec.SessionCache.IsEmpty())
			{
				Console.WriteLine("Terminating active sessions.");
				RalsaTec.SessionCache.Shutdown();
				Console.WriteLine("Sessions terminated.");
			}
			else
			{
				Console.WriteLine("No active connections.");
			}
			Console.WriteLine("Sleeping for 20 seconds.");
			// Waits 20 seconds between terminating sessions and disposing the cache.
			Thread.Sleep(20000);

			RalsaTec.SessionCache.Dispose();

			Console.WriteLine("Exiting with errorlevel 3");
			Environment.Exit(3);
		}
	}

	/// <summary>
	/// Binds the configured interface and port, then accepts clients in a loop on its own thread.
	/// Each accepted socket gets a TelnetClient running on a new named thread.
	/// </summary>
	class WaitForConnection
	{
		public static int instances = 0;
		/// <summary>
		/// Static so that the console stop command can close it from the main thread.
		/// </summary>
		public static Socket listenSocket = null;
		/// <summary>
		/// Only the listener thread writes this; the status command reads it from the main thread.
		/// </summary>
		private long NumberOfConnections = 0;
		private DateTime StartTime = DateTime.Now;

		public WaitForConnection()
		{
			instances++;
		}

		~WaitForConnection()
		{
			instances--;
		}

		public long getNumberOfConnections()
		{
			return NumberOfConnections;
		}

		public System.DateTime getStartTime() 
		{
			return StartTime;
		}

		public void waitForConnection()
		{
			listenSocket = null;

			try
			{
				listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

				IPAddress address = IPAddress.Parse(RalsaTec.Config.Interface);
				IPEndPoint localEndPoint = new IPEndPoint(address,RalsaTec.Config.TelnetPort);
				listenSocket.Bind(localEndPoint);
				// Allows up to 64 pending connections in the accept backlog.
				listenSocket.Listen(64);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Exception: " + ex.Message);
				Console.WriteLine("Bailing out...");
				// A bind or listen failure ends the whole process rather than just this thread.
				Environment.Exit(0x02);
			}

			try
			{
				while (true)
				{
					// Blocks until a client connects; it throws once listenSocket is closed.
					Socket clientSocket = listenSocket.Accept();
					try
					{
						// With linger on, closing the socket waits up to 10 seconds for unsent
						// data. Keepalive probes are also enabled on the connection.
						LingerOption lingerOption = new LingerOption(true, 10);
						clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, lingerOption);
						clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 1);
						// Linux lets only a privileged process set the debug option; for others it stays off.
						try
						{
							clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Debug, 1);
						}
						catch (SocketException)
						{
						}

						// Counted only after the socket options have been set. The count also
						// numbers the thread names, so each client thread gets a distinct name.
						NumberOfConnections++;
						Console.WriteLine("");
						Console.WriteLine("{0} Incoming connection from {1}", RalsaTec.Util.LogDate(), clientSocket.RemoteEndPoint.ToString());

						// TelnetClient takes over the socket; its run method then drives the
						// session on the new thread.
						TelnetClient aTelnetClient = new TelnetClient(clientSocket);

						Thread telnetClientThread = new Thread(new ThreadStart(aTelnetClient.run));
						telnetClientThread.Name = "telnetClient " + NumberOfConnections;

						telnetClientThread.Start();
					}
					catch (Exception e)
					{
						// Only this client is dropped; the loop goes on accepting.
						Console.WriteLine("WaitForConnection Exception: {0}", e.Message);
						// The accepted socket is closed so that a failed setup leaves no open
						// connection behind.
						clientSocket.Close();
					}
				}
			}
			catch (Exception e)
			{
				// Reached when Accept itself fails, such as after stop. The method then returns
				// and the listener thread ends.
				Console.WriteLine("WaitForConnection Exception: {0}", e.Message);
			}
		}
	}
}
