using System;
using System.Net.Sockets;
using System.Threading;
using System.Text;


namespace RalsaTec
{
		
/******** Public class TelnetClient  ************
**
** Created a telnet client instance.
** Used to store data about a specific client as well as make socket communications easier
**
*/


public class TelnetClient : ITelnetNotification
{
	// telnet options
	
	// Definitions for RFC 854, telnet protocol spec
	private const byte STATUS		= 5;


	// Definitions for RFC 1123, telnet protocol spec
	private const byte LF			= 10;
	private const byte CR			= 13;
	

		

	// Definitions for telnet protocol
	private const byte SE			= 240;		// End of sub-negotiation parameters
	private const byte NOP			= 241;		// No operation	
	private const byte DATA_MARK    = 242;      // The data stream portion of a Synch.		
	private const byte BREAK		= 243;      // NVT character BRK.		
	private const byte INTERRUPT_PROCESS 	= 244;		
    private const byte ABORT_OUTPUT = 245;      // The function Abort Output		
	private const byte ARE_YOU_THERE = 246;     // The function Are You There. 		
	private const byte ERASE_CHARACTER = 247;   // The function Erase character.		
	private const byte ERASE_LINE   = 248;      // The function Erase Line		
	private const byte GO_AHEAD     = 249;      // The Go Ahead signal.		
	private const byte SB			= 250;		// sub-negotiation of the indicated option
		


	private const byte WILL			= 251;		// Sender wants to do <option>
	private const byte WONT			= 252;		// Sender won't do <option>
	private const byte DO			= 253;		// Sender wants us to do <option>
	private const byte DONT			= 254;		// Sender wants us not to do <option>
	private const byte IAC			= 255;		// Telnet option
	

	// Common Options as described in RFC 854 (Telnet Protocol)
	// Some of the options are specified in other specs (RFC 856 - Binary Transmission
	// RFC 857 - Echo, RFC 858 - Suppress Go-Ahead, RFC 859 - Status, 
	// RFC 860 - Timing Mark, RFC 861 - Extended Options - List)
	// RFC 1091 - Terminal-type
	// RFC 1073 - Negotiate About Window Size - NAWS

	//Echo			1
	//Suppress Go Ahead	3
	//Status			5
	//Timing Mark		6
	
	//Terminal        24
	//Terminal Speed		32
	//Toggle Flow Control	33
	//Linemode                34
	//Environment Variables	36
	//New Environment Options 39
	
	private const byte ECHO			= 1;
	private const byte SUPPRESS_GO_AHEAD	= 3;
	
	private const byte TERMINAL_TYPE	= 24;		// Terminal type
	private const byte TERMINAL_SPEED 	= 32;	// Terminal subnegotiation
	private const byte TOGGLE_FLOW_CONTROL 	= 33;	// Toggle flow control signals
	private const byte NEW_ENVIRON		= 39;	// New environment
	
	private const byte TRANSMIT_BINARY      = 0;	// Transmit binary
	
	private const byte NAWS			= 31;	// Negotiate about window size
	
	private const byte LINEMODE             = 34;	//  set linemode
	private const byte SLC                  = 3;
	
	//  LINEMODE Suboptions
	private const byte SLC_SYNCH = 1;
	private const byte SLC_BRK   = 2;
	private const byte SLC_IP    = 3;
	private const byte SLC_IPSYNCH =1;
	private const byte SLC_AO    = 4;
	private const byte SLC_AYT   = 5;
	private const byte SLC_EOR   = 6;
	private const byte SLC_ABORT = 7;
	private const byte SLC_EOF   = 8;
	private const byte SLC_SUSP  = 9;
	private const byte SLC_EC    = 10;
	private const byte SLC_EL    = 11;
	private const byte EOF       = 236;
	private const byte SUSP      = 237;
	private const byte ABORT     = 238;
	private const byte NOTHING   = 0;

	
	/// <summary>
	/// Raised by each constructor and lowered only by the finalizer, so it counts objects not yet
	/// collected rather than open connections.
	/// </summary>
	public static int	instances = 0;
	
	
	public Socket		clientSocket;	// Socket for the client to connect to
	
	
	public ReadThread	readThread;

	private Thread	        readThreadId;
	public IUserIO		userio;
	public RalsaTec.Client client;

	private object		telnetNotifyObject; // Allow the socket to alert status changes
	
	private bool		gotIAC = false;
	private byte		state = 0;
	private bool		gotSB = false;
	private bool		gotSE = false;
	private int	 termWidth = 80;
	private int	 termHeight = 24;
	private byte []	sbBuff = new byte[2048];
	private int	 sbPos = 0;
	
	public int terminalHeight {
		get {
			return termHeight;
		}
		set {
			termHeight=value;
		}
	}
	
	public int  terminalWidth {
		get {
			return termWidth;
		}
		set {
			termWidth=value;
		}
	}
	
	/// <summary>
	/// Forwards to the notification object set by SetTelnetNotifyObject. Before that is set, the
	/// size is only logged and dropped.
	/// </summary>
	public void	SetTerminalSize(int width, int height)
	{
		// The cast throws if the stored object does not implement ITelnetNotification.
		ITelnetNotification telnetNotifySys = (ITelnetNotification)telnetNotifyObject;
		if (telnetNotifySys == null)
		{
			Console.WriteLine("SetTerminalSize(): Error notification object is null");
			return;
		}
		telnetNotifySys.SetTerminalSize(width, height);
	}
	
	public void SetTelnetNotifyObject(object o)
	{
		telnetNotifyObject = o;
	}
	
	private TelnetClient()	// Only allow instances with a valid socket etc.
	{
		Interlocked.Increment(ref instances);		// Increment our instance counter
		clientSocket   = null;
	}
	
	public TelnetClient(Socket s)	// Only allow instances with a valid socket etc.
	{
		Interlocked.Increment(ref instances);		// Increment our instance counter
		clientSocket = s;
	}
	
	
	~TelnetClient() // destructor
	{
		Interlocked.Decrement(ref instances);
	}
	
	public void	SetReadThreadObject(ReadThread r,Thread t)
	{
		readThread = r;
		readThreadId = t;
	}
	
	public void run()
	{
		byte []	b = new byte[512];
		try {
			
			readThread	   = new ReadThread(this);
			readThreadId   = new Thread(new ThreadStart(readThread.run));
			readThreadId.Name="readthread";
			userio		   = new TelnetUserIO(this,readThread);
			
			// Negotiate about various options 
			b = new byte[] {IAC,WONT,LINEMODE,IAC,DO,TRANSMIT_BINARY,IAC,DO,SUPPRESS_GO_AHEAD,IAC,WONT,TERMINAL_TYPE,IAC,WILL,ECHO,IAC,DO,NAWS};
			send(b);
	
			string s = this.clientSocket.RemoteEndPoint.ToString();
			s = s.Remove(s.IndexOf(":"),(s.Length - s.IndexOf(":")));
			userio.clientIp = s;
			System.Net.IPHostEntry hostEntry;
			// A failed reverse lookup keeps the numeric address as the client name.
			try {
				hostEntry       = System.Net.Dns.GetHostEntry(s);
				userio.clientIp = hostEntry.HostName;
			} catch (Exception) {
				
				userio.clientIp = s;
			}
			client = new RalsaTec.Client (userio);
			
			// Set before the read thread starts, so a NAWS reply that arrives early has somewhere
			// to report the window size.
			SetTelnetNotifyObject(client);
			// Start listening to the client
			readThreadId.Start();
			bool done=true;
			// Session is rerun for as long as it returns true; false ends the connection.
			while (done)
			{
				try {
					done = client.Session();
				} catch (System.Net.Sockets.SocketException e) {
					done = false;
					throw e;
				}

				
			}
		} catch (System.Threading.ThreadAbortException e) {
			Console.WriteLine("{0} TelnetClient Thread Abort Exception: {1}",Util.LogDate(),e.Message);
		} catch (System.Net.Sockets.SocketException e) {
			Console.WriteLine("{0} TelnetClient SocketException: {1}",Util.LogDate(),e.Message);
		}
			// Reached after a normal end or a caught abort or socket error. Any other exception
			// leaves run before the socket is closed.
			try {
				this.clientSocket.Shutdown(SocketShutdown.Both);
				this.clientSocket.Close();
				return;
			}
			catch (Exception)
			{
				// Shutdown throws once the peer has gone; the socket is still closed.
				this.clientSocket.Close();
			}

	}
		
	//
	// William (WILL YES):    0xff, 0xfb, 0x01
	// Don't    (DON'T NO):   0xff, 0xfe, 0x01
	// Do      (DO YES):    0xff, 0xfd, 0x01
	// Won't  (WONT NO):  0xff, 0xfc, 0x01
	//
	private void	positiveResponse(int state,byte command) {
		byte []b=null;
		switch (state) {
				case DO:b= new byte[]{IAC,WILL,command};
						break;
				case WILL:b= new byte[]{IAC,DO,command};
						break;
				case WONT: return;
				default: return;
				}
		send(b);
	}
	
	/// <summary>
	/// Refuses an option: DO is answered with DONT and WILL with WONT. Other verbs send nothing.
	/// </summary>
	private void	negativeResponse(int state,byte command) {	
		byte []b=null;
		switch (state) {
				case DO:b= new byte[]{IAC,DONT,command};
						  break;
				case WILL:b= new byte[]{IAC,WONT,command};
						  break;
				case WONT: return;
				default: return;
				}
		send(b);
	}
	
	
	
	// Decode the telnet commands in the buffer
	private byte []	decodeTelnet(byte[] b, int len)
	{
		byte []		a = new byte[len];
		int 		aPos = 0;
		
		
		for (int i=0;i<len;i++)
		{
			
			if ( (gotIAC == true) && (gotSB == false) )  // IAC detected, this must be a command!
			{
				switch (b[i])
				{
					case SB:  // Start of sub-negotiation data.
						sbPos=0;
						state  = 0;
						gotIAC = false;
						gotSB  = true;
						gotSE  = false;
						break;
					
					case WILL:
						// A verb is stored only while no verb is pending; a second verb byte in
						// the same command is copied out as data.
						if (state <= 0)
							state = WILL;    // Store the command
						else
						{
							a[aPos] = b[i];
							aPos++;
						}
						break;
					
					case WONT:
						if (state <= 0)
							state = WONT;    // Store the command
						else 
						{
							a[aPos] = b[i];
							aPos++;
						}
						break;
					
					case DO:
						if (state <= 0)
							state = DO;		 // Store the command
						else	
						{
							a[aPos] = b[i];
							aPos++;
						}
						break;
					
					case DONT:
						if (state <= 0)
							state = DONT;	// Store the command
						else 
						{
							a[aPos] = b[i];
							aPos++;
						}
						break;										
					
					
					// Reaching an option byte ends the command: each option case clears gotIAC so
					// the next byte is read as text again.
					case NAWS:
						// The SB packet that contains the terminal height and width
						// information is next
						if (state == DO)
							positiveResponse(state, NAWS);
						gotIAC = false;
						break;
						
					case TERMINAL_TYPE:
						negativeResponse(state,TERMINAL_TYPE);
						gotIAC = false;
						break;
						
					case TERMINAL_SPEED:
						negativeResponse(state,TERMINAL_SPEED);
						gotIAC = false;
						break;
						
					case TOGGLE_FLOW_CONTROL:
						negativeResponse(state,TOGGLE_FLOW_CONTROL);
						gotIAC = false;
						break;
					
					case NEW_ENVIRON:
						negativeResponse(state,NEW_ENVIRON);
						gotIAC = false;
						break;
						
			                case ECHO:
						if (state == DO)		// We can do echo, now, we have no choice
							positiveResponse(state,ECHO);
						gotIAC = false;
						break;
						
					case STATUS:
						if (state == DO)		// I think this is when we should probably say no
							negativeResponse(state,STATUS);
						gotIAC = false;
						break;
						
					case TRANSMIT_BINARY:
						if (state == DO)
							positiveResponse(state,TRANSMIT_BINARY);
						gotIAC = false;
						break;
						
					case SUPPRESS_GO_AHEAD:
						if (state == DO)
							positiveResponse(state,SUPPRESS_GO_AHEAD);
						gotIAC = false;
						break;
						
					case LINEMODE:
						negativeResponse(state,LINEMODE);
						gotIAC = false;
						break;
						
//// keep-alive messages  - This may be ignored, or there may be 
//// an attempt to determine the connection status by attempting 
//// a TELNET link with the client.
                     
					case ARE_YOU_THERE:
						send(new byte[]{CR,LF,(byte)'[',(byte)'Y',(byte)'e',(byte)'s',(byte)']',CR,LF});
						gotIAC = false;
						break;
						
					case NOP:
						gotIAC = false;
						break;
						
					
					// IAC IAC is the data byte 255.
					case IAC:
						a[aPos] = b[i];
						aPos++;
						gotIAC = false;
						break;

					// An unrecognised option is refused if a DO or WILL is pending.
					default:
						Console.WriteLine("\r\nTELNET: Unknown command: 0x{0:x} - {0:d}",b[i],b[i]);
						negativeResponse(state,b[i]);
						gotIAC = false;
						break;
					
					
				}
				
			}
			else
			{
				// Inside SB every byte, IAC included, lands here before the IAC test below. So the
				// IAC of the closing IAC SE is stored in sbBuff, and only an SE right after it ends
				// the block.
				if (gotSB == true)
				{					
					// The first byte after SB names the option. Only NAWS is kept; any other
					// option drops out of SB, and its parameters are then treated as plain text.
					if (state == 0)
					{
						switch (b[i])
						{
							case NAWS:
								state = NAWS;
								gotIAC = false;
							break;
							
							default:
								{
								    Console.WriteLine("\r\nTELNET: Unknown command in SB: {0:d}",b[i]);
								    gotIAC = false;
								    gotSB  = false;
								}
							break;
						
						}
						
					} 
					else
					{
						switch (b[i])
						{
							case SE:
								// Only IAC SE ends the block; a bare 240 is a parameter byte.
								if ((sbPos == 0) || (sbBuff[sbPos-1] != IAC))
									goto default;
								switch (state)
								{
									case NAWS:
										if (!parseTerminalWidthHeight(sbBuff,sbPos))
										{
											Console.WriteLine("\r\nTELNET: decodeTelnet(): Error parsing Terminal Width and Height");
										}
										// Width and height are passed on only when the session
										// asked for autosize. Otherwise they are just stored.
										if ( (userio != null)&&(userio.autosize) ) {
											SetTerminalSize(termWidth,termHeight);
										}
										break;
									default:
										Console.Write("\r\nTELNET: Unknown SE Command({0:d}):  ",state);
									break;
								}
								gotIAC = false;
								gotSB  = false;
								gotSE  = false;
								break;

							default:
								// Parameters beyond 2048 bytes are dropped, but the block still
								// ends on SE.
								if (sbPos < sbBuff.Length)
								{
									sbBuff[sbPos] = b[i];
									sbPos++;
								}
								break;
						}
					}
				} // eo GotSB 
				else
				{
					
					switch (b[i])
					{
						case IAC:		// 255, telnet option
							gotIAC = true;
							gotSB  = false;
							gotSE  = false;
							state  = 0;
							break;



						
						default:        // Probably isn't telnet, so assume text.
							a[aPos]=b[i];
							aPos++;
							break;	
					}
				}
			}
		} // eo for loop

		
		return a;
	}
		
	// Decode the telnet commands in the buffer
	private byte []	decodeTelnet_WORKING(byte[] b, int len)
	{
		byte []	a = new byte[len];
		int 	aPos = 0;
		
		for (int i=0;i<len;i++)
		{
			if ( (gotIAC == true) && (gotSB == false) )  // IAC detected, this must be a command!
			{
				switch (b[i])
				{
					case SB:  // Start of sub-negotiation data.
						sbPos=0;
						state  = 0;
						gotIAC = false;
						gotSB  = true;
						gotSE  = false;
						break;
					
					case WILL:
						if (state <= 0)
							state = WILL;    // Store the command
						else
						{
							a[aPos] = b[i];
							aPos++;
						}
						break;
					
					case WONT:
						if (state <= 0)
							state = WONT;    // Store the command
						else 
						{
							a[aPos] = b[i];
							aPos++;
						}
						break;
					
					case DO:
						if (state <= 0)
							state = DO;	 // Store the command
						else    
						{
							a[aPos] = b[i];
							aPos++;
						}
						break;
					
					case DONT:
						if (state <= 0)
							state = DONT;	// Store the command
						else 
						{
							a[aPos] = b[i];
							aPos++;
						}
						break;   
					
					case NAWS:
						if (state == DO)
							positiveResponse(state, NAWS);
						gotIAC = false;
						break;
						
					case TERMINAL_TYPE:
						negativeResponse(state,TERMINAL_TYPE);
						gotIAC = false;
						break;
						
					case TERMINAL_SPEED:
						negativeResponse(state,TERMINAL_SPEED);
						gotIAC = false;
						break;
						
					case TOGGLE_FLOW_CONTROL:
						negativeResponse(state,TOGGLE_FLOW_CONTROL);
						gotIAC = false;
						break;
					
					case NEW_ENVIRON:
						negativeResponse(state,NEW_ENVIRON);
						gotIAC = false;
						break;
						
					case ECHO:
						if (state == DO)		// We can do echo, now, we have no choice
							positiveResponse(state,ECHO);
						gotIAC = false;
						break;
						
					case STATUS:
						if (state == DO)		// I think this is when we should probably say no
							negativeResponse(state,STATUS);
						gotIAC = false;
						break;
						
					case TRANSMIT_BINARY:
						if (state == DO)
							positiveResponse(state,TRANSMIT_BINARY);
						gotIAC = false;
						break;
						
					case SUPPRESS_GO_AHEAD:
						if (state == DO)
							positiveResponse(state,SUPPRESS_GO_AHEAD);
						gotIAC = false;
						break;
						
					case LINEMODE:
						negativeResponse(state,LINEMODE);
						gotIAC = false;
						break;
						
					// keep-alive messages  - This may be ignored, or there may be 
					// an attempt to determine the connection status by attempting 
					// a TELNET link with the client.
					case ARE_YOU_THERE:
						send(new byte[]{CR,LF,(byte)'[',(byte)'Y',(byte)'e',(byte)'s',(byte)']',CR,LF});
						gotIAC = false;
						break;
						
					case NOP:
						gotIAC = false;
						break;
						
					
					default:
						Console.WriteLine("\r\nTELNET: Unknown command: 0x{0:x} - {0:d}",b[i],b[i]);
						negativeResponse(state,b[i]);
						gotIAC = false;
						break;
				}
				
			}
			else
			{
				if (gotSB == true)
				{					
					if (state == 0)
					{
						switch (b[i])
						{
							case NAWS:
								state = NAWS;
								gotIAC = false;
								break;
							
							default:
								{
								    Console.WriteLine("\r\nTELNET: Unknown command in SB: {0:d}",b[i]);
								    gotIAC = false;
								    gotSB  = false;
								}
								break;
						}
					} 
					else
					{
						switch (b[i])
						{
							case SE:
								switch (state)
								{
									case NAWS:
										if (!parseTerminalWidthHeight(sbBuff,sbPos))
										{
											Console.WriteLine("\r\nTELNET: decodeTelnet(): Error parsing Terminal Width and Height");
										}
										if ( (userio != null)&&(userio.autosize) ) {
											SetTerminalSize(termWidth,termHeight);
										}
										break;
									default:
										Console.Write("\r\nTELNET: Unknown SE Command({0:d}):  ",state);
										break;                                                         
								}
								gotIAC = false;
								gotSB  = false;
								gotSE  = false;
								break;

							default:
								if (sbPos < sbBuff.Length)
								{
									sbBuff[sbPos] = b[i];
									sbPos++;
								}
								break;
						}
					}
				} // eo GotSB 
				else
				{
					switch (b[i])
					{
						case IAC:		// 255, telnet option
							gotIAC = true;
							gotSB  = false;
							gotSE  = false;
							state  = 0;
							break;
    
						default:        // Probably isn't telnet, so assume text.
							a[aPos]=b[i];
							aPos++;
							break;	
					}
				}
			}
		} // eo for loop

		
		return a;
	}

	/// <summary>
	/// NAWS sends width and height as two 16-bit big-endian values, so 80x24 arrives as 0 80 0 24
	/// and 300 columns as 1 44. Out-of-range values leave the previous size unchanged.
	/// </summary>
	private bool parseTerminalWidthHeight(byte[] b,int len)
	{
		if ((b == null) || (len < 4) || (b.Length < 4)) return false;
		int wA	   = b[0] * 256 + b[1];								
		if ((wA < 20)||(wA > 256)) return false;
		int hA     = b[2] * 256 + b[3];
		if ((hA < 10)||(hA > 256)) return false;

		termWidth  = wA;
		termHeight = hA;
	
		return true;
	}
	
	//*******  Winsock Wrappers   ***********
	
	
	public int available()
	{
		int result = 0;
		
		try
		{
			result = clientSocket.Available;
		}
		catch (SocketException e)
		{
			Console.WriteLine("");
			Console.WriteLine("Avbrott: " + e.Message);
			Console.WriteLine("Stacktrace:" + e.StackTrace);
			Console.WriteLine("");
		}
		
		return result;
	}
	
	/// <summary>
	/// Returns false when the socket query fails, after logging the error.
	/// </summary>
	public bool isConnected()
	{
		bool result=false;   // Not connected by default
		
		try
		{
			result = clientSocket.Connected;
		}
		catch (SocketException e)
		{
			Console.WriteLine("");
			Console.WriteLine("Avbrott: " + e.Message);
			Console.WriteLine("Stacktrace:" + e.StackTrace);
			Console.WriteLine("");
		}
		
		return result;
	}
	
	public int send (byte[] buff)
	{
		int result = 0;
		
		try
		{
			result = this.clientSocket.Send(buff);
		}
		catch (SocketException e)
		{
			throw e;
		}
		
		return result;
	}
	
	public int send (string s)
	{
		int result=0;
		
		try
		{
			// Each char is cut to its low 8 bits, so characters above U+00FF do not arrive intact.
			byte[] buff = new byte[s.Length];
			for (int i=0; i < s.Length; i++)
			{
				buff[i] = (byte)s[i];
			}
			
			result = this.clientSocket.Send(buff);
		}
		catch (SocketException e)
		{
			throw e;
		}
		
		return result;
	}
	
	public int sendChar(char c)
	{
		int result = 0;
		
		try
		{
			result = this.clientSocket.Send(new byte[1]{(byte)c},1,SocketFlags.None);
		}
		catch (SocketException e)
		{
			throw e;
		}
		
		return result;
	}
	
	/// <summary>
	/// Reads one byte. If that byte belonged to a telnet command, the decoded buffer holds 0 and
	/// '\0' is returned. A closed connection throws.
	/// </summary>
	public char readChar()	// Read a character from the socket
	{
		byte[] buff = new byte[1];
		char c = '\0';
		
		int received=0;
		
		try
		{
			received	= clientSocket.Receive(buff,1,SocketFlags.None);
			if (received <= 0)
			{
				throw (new Exception("Socket disconnected"));
			}
			buff	= decodeTelnet(buff,1);	// Get the first charcter and check for telnet
			c = (char)buff[0];
		}
		catch (SocketException e)
		{
			throw e;
		}
		
		return c;
		
	}
	
	/// <summary>
	/// Returns null when the peer has closed, unlike the other reads, which throw. The string has
	/// one char per decoded slot, including the zero slots left at the end.
	/// </summary>
	public string readChars(int maxlength)	// Read characters from the socket
	{
		StringBuilder s = new StringBuilder(maxlength);
		byte[] buff = new byte[maxlength];
		
		try
		{
			int received = clientSocket.Receive(buff,maxlength,SocketFlags.None);
			if (received <= 0)
			{
				return null;
			}
			buff = decodeTelnet(buff,received);
			for (int i=0; i < buff.Length; i++)
			{
				s.Append((char)buff[i]);
			}
		}
		catch (SocketException e)
		{
			throw e;
		}
		
		return s.ToString();
	}
	
	/// <summary>
	/// The decoded bytes are read as ISO-8859-1, one byte per char, without the zero slots left at
	/// the end. The return value is the raw byte count before telnet commands were removed.
	/// </summary>
	public int receive(ref string s, int length)
	{
		byte[] buff 	= new byte[length];
		int	   received = 0;
		
		
		try
		{
			received =	clientSocket.Receive(buff,length,SocketFlags.None);
			if (received > 0)
			{
				buff = decodeTelnet(buff,received);
				s = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(buff).TrimEnd('\0');
			}
			else
			{
				throw (new Exception("Socket disconnected"));
			}

		}
		catch (SocketException e)
		{
			throw e;
		}
		return received;
		
	}
	
	/// <summary>
	/// a is replaced by the decoded array. The return value is the raw byte count, not the number
	/// of data bytes left.
	/// </summary>
	public int receive(ref byte[] a)
	{
		int received = 0;
		
		try
		{
			received = clientSocket.Receive(a,a.Length,SocketFlags.None);
			if (received <= 0)
			{	
				throw (new Exception("Socket disconnected"));
			}
		}
		catch (SocketException e)
		{
			throw e;
		}
		
		if (received > 0)
		{
			a = decodeTelnet(a,received);
		}
		
		return received;
	}
}

}
