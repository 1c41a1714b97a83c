// Stand-in for the backend server that cannot be had here. It answers, on 127.0.0.1 only, the
// SOAP calls of the client proxies in src/Soap (session, object, document, earl, messaging) and
// the web search calls of src/GoogleSearchService.cs (which reach it through the ini's httpproxy),
// holding all data in memory. Start: mono Backend.exe <port> <sysop-sysname> <sysop-password>
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RalsaTec;
using RalsaTec.Soap;

namespace Backend
{
	public class Program
	{
		public static int Port;

		public static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("usage: Backend.exe <port> <sysop-sysname> <sysop-password>");
				return 2;
			}
			Port = int.Parse(args[0]);
			Store.Init(args[1], args[2]);
			SoapDispatcher.Register(typeof(SessionProxy), new SessionService());
			SoapDispatcher.Register(typeof(ObjectProxy), new ObjectService());
			SoapDispatcher.Register(typeof(DocumentProxy), new DocumentService());
			SoapDispatcher.Register(typeof(EarlProxy), new EarlService());
			SoapDispatcher.Register(typeof(MessagingProxy), new MessagingService());
			SoapDispatcher.Register(typeof(GoogleSearchService), new SearchService());
			SoapDispatcher.Build();

			// A plain TCP listener rather than HttpListener: the search requests come through the
			// ini's httpproxy with the search API's absolute URI and Host, which Mono's HttpListener
			// refuses unless it listens on every interface.
			TcpListener listener = new TcpListener(IPAddress.Loopback, Port);
			listener.Start();
			Console.WriteLine("Backend stand-in listening on 127.0.0.1:{0}, sysop {1}", Port, args[1]);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				ThreadPool.QueueUserWorkItem(Handle, client);
			}
		}

		/// <summary>One HTTP/1.1 request per connection. POST: a SOAP call, whatever the path or
		/// host (calls are told apart by their namespace). GET /earl/key: a short URL's redirect.</summary>
		static void Handle(object state)
		{
			TcpClient client = (TcpClient)state;
			try
			{
				NetworkStream stream = client.GetStream();
				BufferedStream input = new BufferedStream(stream);
				MemoryStream head = new MemoryStream();
				while (!EndsWith(head, "\r\n\r\n"))
				{
					int b = input.ReadByte();
					if (b < 0)
						return;
					head.WriteByte((byte)b);
				}
				string[] lines = Encoding.ASCII.GetString(head.ToArray()).Split(new string[] { "\r\n" }, StringSplitOptions.None);
				string[] requestLine = lines[0].Split(' ');
				int length = 0;
				foreach (string line in lines)
				{
					if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
						length = int.Parse(line.Substring(15).Trim());
					if (line.StartsWith("Expect:", StringComparison.OrdinalIgnoreCase) && line.IndexOf("100-continue") > 0)
						Send(stream, "HTTP/1.1 100 Continue\r\n\r\n", new byte[0]);
				}
				byte[] body = new byte[length];
				for (int n = 0; n < length; )
				{
					int got = input.Read(body, n, length - n);
					if (got <= 0)
						return;
					n += got;
				}

				string path = requestLine[1].StartsWith("http://") ? new Uri(requestLine[1]).AbsolutePath : requestLine[1];
				int status = 404;
				byte[] reply = new byte[0];
				string headers = "";
				if (requestLine[0] == "POST")
				{
					reply = SoapDispatcher.Handle(body, out status);
					headers = "Content-Type: text/xml; charset=utf-8\r\n";
				}
				else if (requestLine[0] == "GET" && path.StartsWith("/earl/"))
				{
					string url = EarlService.Visit(path.Substring("/earl/".Length));
					if (url != null)
					{
						status = 302;
						headers = "Location: " + url + "\r\n";
					}
				}
				Send(stream, "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 302 ? " Found" : status == 404 ? " Not Found" : " Internal Server Error")
					+ "\r\n" + headers + "Content-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n", reply);
			}
			catch (Exception e)
			{
				Console.WriteLine("request failed: {0}", e);
			}
			finally
			{
				client.Close();
			}
		}

		static bool EndsWith(MemoryStream s, string end)
		{
			if (s.Length < end.Length)
				return false;
			byte[] b = s.GetBuffer();
			for (int i = 0; i < end.Length; i++)
				if (b[s.Length - end.Length + i] != end[i])
					return false;
			return true;
		}

		static void Send(NetworkStream stream, string head, byte[] body)
		{
			byte[] h = Encoding.ASCII.GetBytes(head);
			stream.Write(h, 0, h.Length);
			stream.Write(body, 0, body.Length);
			stream.Flush();
		}
	}
}
