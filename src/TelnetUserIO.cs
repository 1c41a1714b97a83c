using System;
using System.Threading;
using System.Text;
using System.Collections;


namespace RalsaTec
{
	/// <summary>
	/// TelnetUserIO is the implementation of IUserIO that handles IO-operations 
	/// towards the telnet interface.
	/// </summary>
	internal class TelnetUserIO : IUserIO
	{
	#region Public members

	/// <summary>
	/// A static int that gives the amount of active TelnetClients
	/// </summary>
	public static int instances;

	/// <summary>
	/// Sets or returns if event <b>Userbreak</b> should release GetLine --
	/// if so, the user must press space first
	/// </summary>
	public bool userbreak
	{
		set 
		{
			Userbreak = value;
		}
		get 
		{
			return Userbreak;
		}
	}

	/// <summary>
	/// Sets or returns whether the client is capable of sending window size info
	/// </summary>
	public bool autosize
	{
		set 
		{
			Autosize = value;
		}
		get 
		{
			return Autosize;
		}
	}

	/// <summary>
	/// Line counter used for the more question
	/// </summary>
	public int linecount
	{
		set 
		{
			Linecount = value;
		}
		get
		{
			return Linecount;
		}
	}

	public int width
	{
		set 
		{
			Width = value;
		}
		get
		{
			return Width;
		}
	}

	public int height
	{
		set 
		{
			Height = value;
		}
		get
		{
			return Height;
		}
	}

	/// <summary>
	/// The IP address of the client
	/// </summary>
	public string clientIp
	{
		set 
		{
			ClientIp = value;
		}
		get
		{
			return ClientIp;
		}
	}

	public string username
	{
		set 
		{
			Username = value;
		}
		get 
		{
			return Username;
		}
	}


	public int terminalType
	{
		set 
		{
			TerminalType = value;
		}
		get 
		{
			return TerminalType;
		}
	}

	public int detectedEndOfLineCharacter
	{
		set 
		{
			DetectedEndOfLineCharacter = value;
		}
		get 
		{
			return DetectedEndOfLineCharacter;
		}
	}


	/// <summary>
	/// Current character set. Need to be accessable for external access
	/// </summary>
	public int charset
	{
		set 
		{
			Charset = value;
		}
		get 
		{
			return Charset;
		}
	}

	/// <summary>
	/// If true, Space works as enter in reader()-calls
	/// </summary>
	public bool spaceequalsenter
	{
		set 
		{
			SpaceEqualsEnter = value;
		}
		get 
		{
			return SpaceEqualsEnter;
		}
	}

	public bool bold
	{
		set 
		{
			Bold = value;
		}
		get 
		{
			return Bold;
		}
	}

	public DateTime getLastInput()
	{
		return readThread.getLastInput();
	}

	public int getIdleTimeInSeconds()
	{
		// There are 10,000,000 ticks per second, and integer division truncates; for example,
		// 25,000,000 ticks is 2 seconds.
		return (int) ((DateTime.Now.Ticks - getLastInput().Ticks) / 10000000);
	}

	public HistoryStack getHistoryStack()
	{
		return historyStack;
	}

	// This method sets the terminal width and height from telnetserver
	public void SetTerminalSize(int width, int height)
	{
		this.width = width;
		// A height of 0 turns off the more question in NewLine.
		this.height = height;
	}
	#endregion

	#region Private members
	private int currentColor = -1;

	/// <summary>
	/// The index is the low three bits of a foreground or background nibble, and the value is the
	/// ANSI color digit. For example, index 1 gives 4, sent as "34" or "44".
	/// </summary>
	private int[] ANSICOLORS = new int[] 
		{
		Color.BLACK, Color.BLUE,
		Color.GREEN, Color.CYAN,
		Color.RED, Color.MAGENTA,
		Color.YELLOW, Color.WHITE 
		};

	// Get the Ip-adress of the client
	private string ClientIp = "null";

	// Name of the user
	private string Username = "null";

	private TelnetClient telnetClient;

	// We need the linesStack
	private HistoryStack historyStack;

	// The threads main variables.
	private ReadThread readThread;
	private bool gotColorEscapeCharacter;
	private byte[] _inTab;
	private byte[] _outTab;

	// True is event Userbreak happens.
	private bool Userbreak;
	// Client window size autosetting 
	private bool Autosize;
	// Line counter for more question
	private int Linecount;
	// User-defined width of display terminal, default is 80 characters
	private int Width;
	// User-defined height of display terminal, default is 24 lines
	private int Height;

	private int TerminalType;

	private int DetectedEndOfLineCharacter;

	/// <summary>
	/// Current character set.
	/// </summary>
	private int Charset;

	/// <summary>
	/// If true, Space works as enter in reader()-calls. 
	/// </summary>
	private bool SpaceEqualsEnter;

	private bool Bold;
	#endregion

	#region Properties
	
	public byte[] inTab
	{
		get {return _inTab;}
		set {_inTab = value;}
	}

	public byte[] outTab
	{
		get {return _outTab;}
		set {_outTab = value;}
	}
	#endregion

	#region Public Methods
	// This one used to create TelnetUserIO when user are logging in .
	public TelnetUserIO()
	{
		// instances drops only in the finalizer, not in Dispose, so it counts objects until they
		// are collected.
		Interlocked.Increment(ref instances);

		inTab       = new byte[256];
		outTab      = new byte[256];
		historyStack = new HistoryStack();
		// Character set defaultsettings
		Userbreak   = false;
		autosize    = true;
		bold        = false;
		Linecount   = 0;
		DetectedEndOfLineCharacter = 0;
		// Terminal size
		width       = 80;
		height      = 24;
		TerminalType = Constants.TERM_TTY;
		// This instance has no telnetClient or readThread; only its settings and tables are
		// usable, and I/O needs the two-argument constructor.
		SetCharset(Constants.CHARSET_GENERIC, true);
	}

	// This one used to create original TelnetUserIO -- the one the 
	// session uses
	public TelnetUserIO(TelnetClient t, ReadThread r)
	{
		Interlocked.Increment(ref instances);

		inTab       = new byte[256];
		outTab      = new byte[256];
		historyStack = new HistoryStack();
		// Character set defaultsettings
		Userbreak   = false;
		autosize    = true;
		bold        = false;
		Linecount   = 0;
		DetectedEndOfLineCharacter = 0;
		// Terminal size
		height      = t.terminalHeight;
		width       = t.terminalWidth;
		TerminalType = Constants.TERM_TTY;
		SetCharset(Constants.CHARSET_ISO_8859_1, true);

		telnetClient = t;
		readThread = r;
	}

	~TelnetUserIO()
	{
		Interlocked.Decrement(ref instances);
	}

	public void Dispose()
	{
		// Signalling abortEvent wakes any wait in GetChar or GetLine on its abort branch.
		readThread.abortEvent.Set();
	}

	/// <summary>
	/// Select one of the character sets used for translating input and output.
	/// </summary>
	/// <param name="charset">Charset</param>
	/// <param name="setOnly">If true, the translation tables are only set up.<br/><br/>
	/// <b>Charsets:</b>
	/// <ul>
	///   <li>0, 99 - Swedish 7 bit</li>
	///   <li>1 - ISO 8859-1, no translation</li>
	///   <li>2 - IBM PC</li>
	///   <li>3 - Macintosh</li>
	///   <li>4 - IBM PC, also accepting 7 bit and Macintosh input</li>
	///   <li>5 - ISO 8859-1, also accepting 7 bit, IBM PC and Macintosh input</li>
	///   <li>6 - ISO 8859-1, Danish/Norwegian letters read as Swedish</li>
	/// </ul></param>
	public void SetCharset(int charset, bool setOnly)
	{
		// Both tables are rebuilt from identity on each call, so mappings from an earlier charset
		// never carry over. inTab maps received bytes to internal ones, and outTab maps internal
		// bytes to sent ones.
		int t;

		// Initialize transformation table

		for (t=0; t<256; t++) inTab[t]  = (byte) t;
		// Output 255 stays 0: send does not double it, so the client would read it as IAC.
		for (t=0; t<255; t++) outTab[t] = (byte) t;

		// When setOnly is true, only the tables change and charset keeps its previous value.
		switch(charset)
		{
			case Constants.CHARSET_GENERIC: // Swedish 7 bit
			// CHARSET_DETECT builds the generic tables but records CHARSET_GENERIC as the charset.
			case Constants.CHARSET_DETECT:
				outTab[229] = 125;
				outTab[197] = 93;
				outTab[228] = 123;
				outTab[196] = 91;
				outTab[246] = 124;
				outTab[214] = 92;

				// 7 bit input
				inTab[125] = 229;
				inTab[93]  = 197;
				inTab[123] = 228;
				inTab[91]  = 196;
				inTab[124] = 246;
				inTab[92]  = 214;

				// IBM PC input
				inTab[134] = 229;
				inTab[143] = 197;
				inTab[132] = 228;
				inTab[142] = 196;
				inTab[148] = 246;
				inTab[153] = 214;

				// Macintosh input
				inTab[140] = 229;
				inTab[129] = 197;
				inTab[138] = 228;
				inTab[128] = 196;
				inTab[154] = 246;
				inTab[133] = 214;
				if (!setOnly) this.charset = Constants.CHARSET_GENERIC;
				break;

			case Constants.CHARSET_CP437: // IBM PC
				outTab[229] = 134;
				outTab[197] = 143;
				outTab[228] = 132;
				outTab[196] = 142;
				outTab[246] = 148;
				outTab[214] = 153;
				outTab[198] = 146;
				outTab[230] = 145;
				outTab[220] = 154;
				outTab[252] = 129;
				outTab[201] = 144;
				outTab[233] = 130;
				outTab[225] = 160;

				inTab[134] = 229;
				inTab[143] = 197;
				inTab[132] = 228;
				inTab[142] = 196;
				inTab[148] = 246;
				inTab[153] = 214;
				inTab[146] = 198;
				inTab[145] = 230;
				inTab[154] = 220;
				inTab[129] = 252;
				inTab[144] = 201;
				inTab[130] = 233;
				inTab[160] = 225;
				if (!setOnly) this.charset = Constants.CHARSET_CP437;
				break;

			case Constants.CHARSET_MAC: // Macintosh
				outTab[229] = 140;
				outTab[197] = 129;
				outTab[228] = 138;
				outTab[196] = 128;
				outTab[246] = 154;
				outTab[214] = 133;

				inTab[140] = 229;
				inTab[129] = 197;
				inTab[138] = 228;
				inTab[128] = 196;
				inTab[154] = 246;
				inTab[133] = 214;
				if (!setOnly) this.charset = Constants.CHARSET_MAC;
				break;

			case Constants.CHARSET_GENERIC_CP437: // IBM PC, also accepting 7 bit and Macintosh input
				outTab[229] = 134;
				outTab[197] = 143;
				outTab[228] = 132;
				outTab[196] = 142;
				outTab[246] = 148;
				outTab[214] = 153;
				outTab[198] = 146;
				outTab[230] = 145;
				outTab[220] = 154;
				outTab[252] = 129;
				outTab[201] = 144;
				outTab[233] = 130;
				outTab[225] = 160;

				inTab[134] = 229;
				inTab[143] = 197;
				inTab[132] = 228;
				inTab[142] = 196;
				inTab[148] = 246;
				inTab[153] = 214;
				inTab[146] = 198;
				inTab[145] = 230;
				inTab[154] = 220;
				inTab[129] = 252;
				inTab[144] = 201;
				inTab[130] = 233;
				inTab[160] = 225;

				// 7 bit input
				inTab[125] = 229;
				inTab[93]  = 197;
				inTab[123] = 228;
				inTab[91]  = 196;
				inTab[124] = 246;
				inTab[92]  = 214;

				// IBM PC input
				inTab[134] = 229;
				inTab[143] = 197;
				inTab[132] = 228;
				inTab[142] = 196;
				inTab[148] = 246;
				inTab[153] = 214;

				// Macintosh input
				inTab[140] = 229;
				// This overrides the IBM PC mapping of 129 → 252 set above, and 154 is overridden
				// likewise three lines down. The Macintosh meaning wins for both bytes.
				inTab[129] = 197;
				inTab[138] = 228;
				inTab[128] = 196;
				inTab[154] = 246;
				inTab[133] = 214;
				if (!setOnly) this.charset = Constants.CHARSET_GENERIC_CP437;
				break;

			case Constants.CHARSET_GENERIC_ISO_8859_1: // ISO 8859-1, also accepting 7 bit, IBM PC and Macintosh input

				// 7 bit input
				inTab[125] = 229;
				inTab[93]  = 197;
				inTab[123] = 228;
				inTab[91]  = 196;
				inTab[124] = 246;
				inTab[92]  = 214;

				// IBM PC input
				inTab[134] = 229;
				inTab[143] = 197;
				inTab[132] = 228;
				inTab[142] = 196;
				inTab[148] = 246;
				inTab[153] = 214;

				// Macintosh input
				inTab[140] = 229;
				inTab[129] = 197;
				inTab[138] = 228;
				inTab[128] = 196;
				inTab[154] = 246;
				inTab[133] = 214;
				if (!setOnly) this.charset = Constants.CHARSET_GENERIC_ISO_8859_1;
				break;

			case Constants.CHARSET_NORWEIGAN_ISO_8859_1:	// Danish/Norwegian letters read as Swedish
				// Only input is mapped here; output keeps the identity table.
				inTab[216] = 214;
				inTab[248] = 246;
				inTab[198] = 196;
				inTab[230] = 228;
				if (!setOnly) this.charset = Constants.CHARSET_NORWEIGAN_ISO_8859_1;
				break;

			case Constants.CHARSET_ISO_8859_1: // ISO 8859-1, no translation
			// Unknown values fall back to ISO 8859-1 with identity tables.
			default:
				if (!setOnly) this.charset = Constants.CHARSET_ISO_8859_1;
				break;
		}
	}

	/// <summary>
	/// Gets the current color
	/// </summary>
	public int getCurrentColor()
	{
		return currentColor;
	}

	/// <summary>
	/// Gets a char from input stream
	/// </summary>
	public char GetChar()
	{
		char ch = '\0';

		WaitHandle[] handle = new WaitHandle[2];
		handle[0] = readThread.newCharEvent;
		handle[1] = readThread.abortEvent;

		// If input and abort are both signalled, index 0 wins, so a pending character is read
		// before the abort is noticed.
		switch(WaitHandle.WaitAny(handle))
		{
			case 0:
				// Unlike GetLine, the byte is returned without inTab translation.
				ch = (char) readThread.getChar();
				break;

			case 1:
				throw new EKAbortException("ReadThread aborted");
		}

		return ch;
	}

	/// <summary>
	/// Gets a whole line of at most 132 characters from the input stream.
	/// </summary>
	public String GetLine()
	{
		return GetLine(132);
	}

	/// <summary>
	/// Gets a whole line from input-stream. Stops at end of line and is limited
	/// to length characters.
	/// </summary>
	public String GetLine(int length)
	{
		string overflow = "";
		int status      = 0;
		return GetLine("l", ref overflow, out status, length);
	}

	/// <summary>
	/// Read a line from the input stream. The format is described at the
	/// full GetLine overload.
	/// </summary>
	public string GetLine(string format, params object[] args)
	{
		string overflow = "";
		int status;
		return GetLine(format, ref overflow, out status, args);
	}

	/// <summary>
	/// Read a line from the input stream. The format is described at the
	/// full GetLine overload.
	/// </summary>
	/// <param name="format">Format-string</param>
	/// <param name="overflow">Character overflow buffer</param>
	/// <param name="args">Arguments</param>
	public string GetLine(string format, ref string overflow, params object[] args)
	{
		int status;
		Prompt promptstruct;
		promptstruct.command = null;
		promptstruct.name = "";

		return GetLine(format, ref overflow, ref promptstruct, out status, args);
	}

	/// <summary>
	/// Read a line from the input stream. The format is described at the
	/// full GetLine overload.
	/// </summary>
	/// <param name="format">Format-string</param>
	/// <param name="overflow">Character overflow buffer</param>
	/// <param name="status">Status</param>
	/// <param name="args">Arguments</param>
	public string GetLine(string format, ref string overflow, out int status, params object[] args)
	{
		Prompt promptstruct;
		promptstruct.command = null;
		promptstruct.name = "";

		return GetLine(format, ref overflow, ref promptstruct, out status, args);
	}

	/// <summary>
	/// Read a line from the input stream. The format is described at the
	/// full GetLine overload.
	/// </summary>
	/// <param name="format">Format</param>
	/// <param name="overflow">Character overflow buffer</param>
	/// <param name="promptstruct">Contains new parameters for prompt</param>
	/// <param name="args">Arguments</param>
	public string GetLine(string format, ref string overflow, ref Prompt promptstruct, params object[] args)
	{
		int status;
		return GetLine(format, ref overflow, ref promptstruct, out status, args);
	}

	/// <summary>
	/// Read a line from the input stream.<br/><br/>
	/// <b>Format:</b>
	/// <ul>
	/// <li>"a" - Abort on ^C (needs "s")</li>
	/// <li>"b" - Exit on backspace in an empty line (needs "e")</li>
	/// <li>"e" - Enable exits on ALT-keys and function keys</li>
	/// <li>"h" - Use the history stack</li>
	/// <li>"i" - Initial input</li>
	/// <li>"l" - Maximum answer length (default 132)</li>
	/// <li>"m" - Don't show messages while reading</li>
	/// <li>"p" - Prompt</li>
	/// <li>"s" - Session data, enables messages</li>
	/// <li>"t" - Trim result and overflow from spaces</li>
	/// <li>"u" - Enable prompt updates (needs user flag f_automatic_prompt_update)</li>
	/// <li>"w" - No newline on enter; wrap words when the line is full</li>
	/// <li>"*" - Echo '*' instead of the typed characters</li>
	/// <li>"#" - No newline on enter</li>
	/// <li>"!" - Timeout in milliseconds</li>
	/// <li>"c", "d", "f", "g", "j", "k", "n", "o", "q", "r", "v", "\"" - Not used</li>
	/// </ul>
	/// The argument of a format character is taken from args at the same
	/// position as the character in the format string.<br/><br/>
	/// overflow receives the characters that were wrapped when the line got full.
	/// </summary>
	/// <param name="format">Format</param>
	/// <param name="overflow">Character overflow buffer</param>
	/// <param name="promptstruct">Contains new parameters for prompt</param>
	/// <param name="status">Status</param>
	/// <param name="args">Arguments</param>
	public string GetLine(string format, ref string overflow, ref Prompt promptstruct, out int status, params object[] args)
	{
		#region Method variables
		int length = 132;
		string prompt    = "";
		string initial   = "";
		bool returnFlag  = false;
		int pos         = 0;
		int len         = 0;
		bool history    = false;
		bool noecho     = false;
		bool noNewLine  = false;
		bool showMessages = true;
		bool trim       = false;
		bool enableBreak = false;
		bool newLineOnEnter = true;
		bool enableMore = false;
		bool enableAlt  = false;
		bool backspaceExit = false;
		int tmout     = 0;

		DateTime lastPromptUpdate = DateTime.Now;

		// Local objects.
		SessionData sessionData = null;

		// Messages for the session, only used when a session is given.
		ActivityList  eventmessages   = null;
		// Timer for prompt updates.
		EventTimer  timeout = null;
		#endregion

		status = (int) ReadStrErr.OK; 	//  No error found. 
		// A format character takes its argument from args at the same index, so unused letters
		// still take up a position. For example, "pl" needs args[0] as the prompt and args[1] as
		// the length.
		for (int i = 0; i < format.Length; i++)
		{
			switch(format[i])
			{
				case '"':  /* Not used. */
					break;
				case 'c':  /* Not used. */
					break;
				case 'd':  /* Not used. */
					break;
				case 'f':  /* Not used. */
					break;
				case 'g':  /* Not used. */
					break;
				case 'j':  /* Not used. */
					break;
				case 'k':  /* Not used. */
					break;
				case 'n':  /* Not used. */
					break;
				case 'o':  /* Not used. */
					break;
				case 'q':  /* Not used. */
					break;
				case 'r':  /* Not used. */
					break;
				case 'v':  /* Not used. */
					break;
				case 'a':
					enableBreak = true;
					break;
				case 'b':
					backspaceExit = true;
					break;
				case 'e':
					enableAlt = true;
					break;
				case 'h':
					history = true;
					break;
				case 'i':
					initial = (string) args[i];
					break;
				case 'm':
					showMessages = false;
					break;
				case 'l':
					// This unboxes, so the argument must be a boxed int; any other type throws
					// InvalidCastException.
					length = (int) args[i];
					break;
				case 'p':
					prompt = (string) args[i];
					break;
				case 's':
					sessionData = (SessionData) args[i];
					eventmessages = sessionData.activitylist;
					break;
				case 'u':
					enableMore = true;
					break;
				case 'w':
					noNewLine = true;
					break;
				case 't':
					trim = true;
					break;
				case '*':
					noecho = true;
					break;
				case '#':
					newLineOnEnter = false;
					break;
				case '!':
					// The value is the socket ReceiveTimeout in milliseconds. Every exit path
					// below sets it back to 0, which means no timeout.
					tmout = (int) args[i];
					// Start timeout
					telnetClient.clientSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, 
						System.Net.Sockets.SocketOptionName.ReceiveTimeout, tmout);
					break;
			}
		}

		TranslateKey tt = null;

		if (sessionData != null)
		{
			tt = new TranslateKey(sessionData.user.tks);
		}
		else
		{
			tt = new TranslateKey(TranslateKey.DefaultKeyStruct());
		}

		// String from input stream. 
		byte[] input = new byte[length+1];

		if (prompt != "" && prompt != null)
		{
			Write(prompt);
		}

		if (initial != "" && initial != null)
		{
			// An initial text longer than length is ignored entirely, not truncated.
			if (initial.Length <= length)
			{
				for (int index=0; index < initial.Length; ++index) 
				{
					input[index] = (byte) initial[index];

					GetLineWriteChar(noecho, (char)input[index]);
				}

				pos = len = initial.Length;
			}
		}

		if (overflow != "" && overflow != null)
		{
			for (int index = 0; (len < length) && (index < overflow.Length); ++index)
			{
				// With "e", newlines in the overflow are dropped; otherwise they are copied into
				// the line.
				if (!enableAlt || (overflow[index] != '\n'))
				{
					input[len] = (byte) overflow[index];
					GetLineWriteChar(noecho, (char)input[len]);
					len++;
				}
			}
			// The overflow is used up here and is refilled only when the line fills and wraps.
			pos = len;
			// Clear Linebuffer
			overflow = "";
		}

		if (enableMore)
		{
			// "u" needs session data and a user with f_automatic_prompt_update.
			if (sessionData == null || sessionData.user == null || (!sessionData.user.Flag(User.f_automatic_prompt_update)))
			{
				enableMore = false;
			}
		}

		if (enableMore)
		{
			timeout = new EventTimer(5000, 120000);
		}

		// The more question counts lines from the start of this read.
		linecount = 0;

		// Main loop.
		while (!returnFlag)
		{
			int rtn = 0;
			int c = 0;

			try
			{
				if (eventmessages != null)
				{
					WaitHandle[] handle;

					// handle[3] exists only with prompt updates, so case 3 is never hit without a
					// timer.
					if (enableMore == true)
					{
						handle = new WaitHandle[4];
						handle[0] = readThread.newCharEvent;
						handle[1] = eventmessages.newMessageEvent;
						handle[2] = readThread.abortEvent;
						handle[3] = timeout.timer;
					}
					else
					{
						handle = new WaitHandle[3];
						handle[0] = readThread.newCharEvent;
						handle[1] = eventmessages.newMessageEvent;
						handle[2] = readThread.abortEvent;
					}

					// WaitAny returns the lowest signalled index, so pending input wins over
					// messages, messages win over abort, and abort wins over the prompt timer.
					switch(WaitHandle.WaitAny(handle))
					{
						case 0: 
							// Input passes through inTab first, so TranslateKey sees bytes in the
							// internal character set.
							rtn = inTab[readThread.getChar()];
							break;

						case 1:
							// A message resets the session's line counter for the more question.
							sessionData.userio.linecount = 0;

							if ((enableAlt && !sessionData.user.Flag(User.f_editormessages)) ||
								!showMessages)
							{
								// Each break in this case leaves rtn at 0, so the key handling
								// below is skipped and the loop waits again.
								break;
							}

							if (pos > 0)
							{
								break;
							}

							if (prompt != "" && prompt != null)
							{
								eventmessages.CheckMessages(sessionData, prompt);
								break;
							}

							// With no prompt, messages are shown only while the cursor is at
							// column 0. The typed text is then redrawn and the cursor moved back
							// to pos.
							if (eventmessages.CheckMessages(sessionData, ""))
							{
								if (prompt != "" && prompt != null)
								{
									Write(prompt);
								}

								for (int index=0; index<len; index++) 
								{
									GetLineWriteChar(noecho, (char)input[index]);
								}

								for (int index=0; index<(len-pos); index++) 
								{
									Write(((char)0x08).ToString());
								}
							}
							// continue skips the key handling; rtn is 0 anyway.
							continue;

						case 2:
							if (tmout > 0)
							{
								telnetClient.clientSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveTimeout, 0);
							}
							status = (int) ReadStrErr.SESSION_INTERRUPTED; 
							returnFlag = true;
							break;

						// The prompt is refreshed only while the line is empty and a prompt
						// exists, so typed text is never overwritten.
						case 3:
							// update any prompt?
							if (pos > 0 || len > 0 || prompt == null || prompt == "")
							{
								break;
							}

							// lastPromptUpdate is set when the read starts, so these thresholds
							// measure time since GetLine was entered: 10 minutes or more gives one
							// activity, 3 to 10 minutes the other.
							if (lastPromptUpdate <= DateTime.Now.AddMinutes(-10))
							{	
								sessionData.activitylist.Update(sessionData, "sover", lastPromptUpdate.ToString());
							}
							else
							{
								if (lastPromptUpdate <= DateTime.Now.AddMinutes(-3))
								{
									sessionData.activitylist.Update(sessionData, "somnat", "");
								}
							}

							// Update prompt
							Prompt ppt = Db.GetPrompt(sessionData);
							ppt.name = Util.buildPrompt(sessionData, ppt.name);

							// The comparison ignores non-printable characters such as color bytes,
							// so only a change in visible text causes a redraw.
							if (Util.removeNonPrintableCharactersFromString(prompt) != Util.removeNonPrintableCharactersFromString(ppt.name))
							{
								// erase old prompt from the screen
								int lendif = ((Util.removeNonPrintableCharactersFromString(prompt)).Length - (Util.removeNonPrintableCharactersFromString(ppt.name)).Length);
								// If the old prompt is longer, its tail is blanked first. For
								// example, 12 visible characters against 9 erases 3 before "\r"
								// and the new prompt are written.
								if (lendif > 0)
								{
									for(int index = 0; index<lendif; index++)
									{
										Write("\x08 \x08");
									}
								}
								prompt = ppt.name;

								// Print new prompt
								Write("\r" + prompt);  
								// The new prompt is handed back to the caller through the ref
								// parameter.
								promptstruct = ppt;  
							}
							break;

						default:
							Console.WriteLine("GetLine(): Unknown message");
							break;
					}
				}
				else
				{
					WaitHandle[] handle = new WaitHandle[2];
					// Without session messages, the wait uses telnetClient.readThread rather than
					// the readThread field.
					handle[0] = telnetClient.readThread.newCharEvent;
					handle[1] = telnetClient.readThread.abortEvent;

					switch(WaitHandle.WaitAny(handle))
					{
						case 0: 
							rtn = inTab[telnetClient.readThread.getChar()];
							break;

						case 1:
							if (tmout > 0)
							{
								telnetClient.clientSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveTimeout, 0);
							}
							status = (int) ReadStrErr.SESSION_INTERRUPTED;
							returnFlag = true;
							// The loop ends, and the text typed so far is still returned and added
							// to history with status SESSION_INTERRUPTED.
							continue;
					}
				}
			}
			catch (ThreadInterruptedException)
			{
			}
			catch (Exception e)
			{
				throw e;
			}

			// Check for ^C
			if (enableBreak && rtn == 3  && sessionData != null)
			{
				// Get line user break
				sessionData.userio.userbreak = true;
				// ^C is byte 3 after inTab translation. It returns "" right away, skipping
				// history, but still disposes the timer and resets the socket timeout.
				status = (int) ReadStrErr.ENTER_USER_BREAK;
				if (timeout != null)
				{
					timeout.Dispose();
					timeout=null;
				}
				if (tmout > 0)
				{
					telnetClient.clientSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReceiveTimeout, 0);
				}
				return "";
			}

			// A space on an empty line works as Enter if the
			// user has flag f_space_equals_enter set
			if (!enableAlt && 
				rtn == 32 &&
				pos == 0 &&
				len == 0 &&
				sessionData != null   &&
				(sessionData.user.Flag(User.f_space_equals_enter)))
			{
				// The space becomes the detected end-of-line character so it passes the check in
				// the Enter case; before any has been detected, '\r' is used.
				rtn = (DetectedEndOfLineCharacter == 0) ? '\r' : DetectedEndOfLineCharacter;
			}

			// rtn is 0 when nothing was read, for example after a message, a timer tick or an
			// interrupted wait.
			if (rtn != 0)
			{
				// Translate may return codes above 255 (see Keys), or 0 when there is no key to
				// act on.
				c = tt.Translate(rtn);
				if (c != 0)
				{
					#region Switch
					switch(c)
					{
						case Keys.ALT_X:
							// This case is not used.
							break;

						case 0x08:
						case 0x7f:
						case Keys.ALT_DELETEBACKWARD:
							if (pos > 0)
							{
								// Backspace at end of line
								if (pos >= len)
								{
									Write(((char)0x08).ToString() + ' ' + ((char)0x08).ToString());
									pos--;
									len--;
								}
								else
								{
									// Backspace within line
									pos--;
									len--; //  This will move the whole string left 
									for (int index=pos; index < len; index++) 
									{
										input[index] = input[index+1];
									}
									switch (terminalType)
									{
										case Constants.TERM_TTY: // plain terminal
											Write(((char)0x08).ToString());
											for (int index=pos; index<len; index++) 
											{
												GetLineWriteChar(noecho, (char)input[index]);
											}
											Write(" ");
											// This loop runs len-pos+1 times, covering the redrawn
											// tail plus the blank. For example, pos 2 and len 5
											// redraw 3 characters and a space, then step back 4.
											for (int index=pos; index<=len; index++) 
											{
												Write(((char)0x08).ToString());
											}
											break;

										case Constants.TERM_VT100: // ANSI terminal
											Write(((char)0x08).ToString());  // '\b'
											telnetClient.send("\x1b[P");    // Delete character
											break;
									}
								}
							}
							else
							{
								// This exits only on an empty line, since pos is 0 here and must
								// equal len.
								if (enableAlt && backspaceExit && pos == len)
								{
									status = (int) ReadStrErr.USER_EXIT_BACKSPACE;
									returnFlag = true;
								}				
							}
							break;

						case 0x09: // Tab
							if (enableAlt)
							{
								int spaces;
								// This pads to the next multiple of 8; both branches equal 8 - pos
								// % 8. For example, pos 10 gives 6 spaces and pos 8 gives 8. Tab
								// works only with "e", at the end of the line, and while
								// pos+spaces stays under length.
								if (pos < 8)
								{
									spaces = 8 - pos;
								}
								else
								{
									spaces = 8 - (pos - (pos / 8) * 8);
								}

								if ((pos == len) && (pos+spaces < length))
								{
									for (int index=0; index<spaces; index++) 
									{
										input[pos] = (byte)' ';
										Write(' ');
										pos++;
										len++;
									}
								}
							}
							break;

						case 0x0d:
						case 0x0a:
							// The first of CR or LF seen becomes the end-of-line character for
							// this object, and the other is ignored from then on. This way a CR LF
							// pair ends only one line.
							if (DetectedEndOfLineCharacter == 0)
							{
								DetectedEndOfLineCharacter = c;
							} 
							else if (DetectedEndOfLineCharacter != c)
							{
								break;
							}

							// Both "w" and "#" suppress the newline echoed on Enter.
							if (!noNewLine)
							{
								if (newLineOnEnter)
								{
									NewLine();
								}
							}
							status = (int) ReadStrErr.OK;
							returnFlag = true;
							break;

						case Keys.ALT_CURSORRIGHT:
							if (!enableAlt)
							{
								break;
							}	
							status = (int) ReadStrErr.USER_EXIT_ALT_RIGHT;
							returnFlag = true;	
							break;

						case Keys.ALT_CURSORLEFT:
							if (enableAlt)
							{
								status = (int) ReadStrErr.USER_EXIT_ALT_LEFT;
								returnFlag = true;
							}
							else if (len > 0)
							{
								// Redraw the line
								for (int index = 0; index < pos; index++)
									telnetClient.send("\x08"); // cursor left
								for (int index = 0; index < len; index++)
								{
									GetLineWriteChar(noecho, (char)input[index]);
								}
								for (int index = 0; index < (len-pos); index++)
									telnetClient.send("\x08"); // cursor left
							}
							break;

						case Keys.ALT_CONTROL_B:
							// Jump to beginning of the line
							if ((len > 0) && (pos > 0)) 
							{
								for (int index = 0; index < pos; index++)
									telnetClient.send("\x08"); // cursor left
								pos = 0;
							}
							break;

						case Keys.ALT_CONTROL_E:
							// Jump to end of the line
							if ((len > 0) && (pos < len)) 
							{
								for (int index = pos; index < len; index++)
								{
									GetLineWriteChar(noecho, (char)input[index]);
								}
								pos = len;
							}
							break;

						case Keys.ALT_CONTROL_H:
							// Move cursor left within the line 
							if (pos <= 0)
							{
								break;
							}				
							telnetClient.send("\x08"); // cursor left
							pos--;
							break;

						case Keys.ALT_CONTROL_F:
							// Move cursor right within the line 
							if (pos >= len)
							{
								break;
							}				
							// Moving right reprints the character under the cursor instead of
							// sending a cursor escape.
							GetLineWriteChar(noecho, (char)input[pos]);
							pos++;
							break;

						case Keys.ALT_LINEUP:
							if (!history || (enableAlt))
							{
								break;
							}
							// History works only with "h" and without "e". The recalled line is
							// cut to length and the cursor ends after it.
							string p = historyStack.getPrevious();
							if (p != null)
							{
								if (p.Length > length)
								{
									p = p.Substring(0, length);
								}
								for (int index = 0; index < p.Length; index++)
									input[index] = (byte) p[index];
								// Back up to column 0, write the recalled text, then blank and
								// step back over whatever the old line had beyond it.
								for (int index = 0; index < pos; index++)
									Write(((char)0x08).ToString());
								for (int index = 0; index < p.Length; index++)
								{
									GetLineWriteChar(noecho, (char)input[index]);
								}
								if (p.Length < len)
								{
									for (int index=0; index < (len-p.Length); index++)
									{
										Write(" ");
									}
									for (int index=0; index < (len-p.Length); index++)
									{
										Write(((char)0x08).ToString());
									}
								}
								len = pos = p.Length;
							}
							break;

						case Keys.ALT_LINEDOWN:
							if (!history || (enableAlt))
							{
								break;
							}
							string nxt = historyStack.getNext();
							if (nxt != null)
							{
								if (nxt.Length > length)
								{
									nxt = nxt.Substring(0, length);
								}
								for (int index = 0; index < nxt.Length; index++)
									input[index] = (byte) nxt[index];
								for (int index = 0; index < pos; index++)
									Write(((char)0x08).ToString());
								for (int index = 0; index < nxt.Length; index++)
								{
									GetLineWriteChar(noecho, (char)input[index]);
								}
								if (nxt.Length < len)
								{
									for (int index=0; index < (len-nxt.Length); index++)
									{
										Write(" ");
									}
									for (int index=0; index < (len-nxt.Length); index++)
									{
										Write(((char)0x08).ToString());
									}
								}
								len = pos = nxt.Length;
							}
							break;

						case Keys.ALT_DELETEFORWARD:
							// Delete character at cursor position within line 
							if (pos >= len)
							{
								break;
							}
							// Shift left from cursor to end
							for (int index=pos; index<(len-1); index++)  // data stored in memory
							{
								input[index] = input[index+1];
							}
							switch (terminalType)
							{
								case Constants.TERM_TTY: // plain terminal
									// Redraw the shifted tail and a blank, then step back len-pos
									// columns to the cursor.
									for (int index=pos; index<(len-1); index++) 
									{
										GetLineWriteChar(noecho, (char)input[index]);
									}
									Write(" ");
									for (int index=pos; index<len; index++) 
									{
										Write(((char)0x08).ToString());
									}
									break;

								case Constants.TERM_VT100: // ANSI terminal
									telnetClient.send("\x1b[P");		// Delete character
									break;
							}
							len--;
							break;

						case Keys.ALT_WORD_RIGHT:
							// Delete to the end of the next word
							if (pos >= len)
							{
								break;
							}

							int word;
							// Skip spaces, then word characters. For "ab  cd ef" with pos 2, word
							// ends at 6 and backNum is 4, leaving "ab ef".
							for (word = pos; (word < len) && (input[word] == ' '); word++);

							for (; (word < len) && (input[word] != ' '); word++);

							int backNum = (word - pos);

							switch(terminalType)
							{
								case Constants.TERM_TTY: // plain terminal
									for (int index=0; index < (len-word); index++)
									{
										GetLineWriteChar(noecho, (char)input[word+index]);
									}
									for (int index=0; index < backNum; index++)
									{
										Write(" ");
									}
									for (int index=0; index < ((len-word)+backNum); index++)
									{
										Write(((char)0x08).ToString());
									}
									break;

								case Constants.TERM_VT100: // ANSI terminal
									for (int index=0; index<backNum; index++)
										telnetClient.send("\x1b[P");
									break;
							}

							for (int index=0; index < (len-word); index++)
							{
								input[pos+index] = input[word+index];
							}

							len = len - backNum;
							break;

						case Keys.ALT_WORD_LEFT:
							if (pos <= 0)
							{
								break;
							}
							// Delete back to the start of the previous word 
							int moveToWord = 0;
							if (pos>0)
							{
								moveToWord = pos - 1;
							}
							else
							{
								moveToWord = 0;
							}

							// Try to find correct position
							for (;(moveToWord > 0) && (input[moveToWord] == ' ');moveToWord--);

							while((moveToWord > 0) && (input[moveToWord] != ' '))
							{
								moveToWord--;
							}

							if (input[moveToWord] == ' ')
							{
								moveToWord++;
							}

							// For "ab cd" with pos 5, moveToWord stops on the space at 2 and is
							// bumped to 3, so backLen 2 leaves "ab ". If no space is found it
							// reaches 0 and deletes to the start of the line.
							int backLen = pos - moveToWord;
							for (int index=0; index < backLen; index++)
							{
								Write(((char)0x08).ToString());
							}

							switch(terminalType)
							{
								case Constants.TERM_TTY: // plain terminal
									for (int index=0; index<(len-pos); index++)
									{
										GetLineWriteChar(noecho, (char)input[pos+index]);
									}
									for (int index=0; index<backLen; index++)
									{
										Write(" ");
									}

									for (int index=0; index<(backLen+(len-pos)); index++)
									{
										Write(((char)0x08).ToString());
									}
									break;

								case Constants.TERM_VT100: // ANSI terminal
									for (int index=0; index<backLen; index++)
									{
										telnetClient.send("\x1b[P");
									}
									break;
							}

							for (int index=0; index<(len-pos); index++)  // data stored in memory
							{
								input[moveToWord+index] = input[pos+index];  // shift the rest of the string left 
							}
							pos = pos - backLen;
							len = len - backLen;
							break;

						case Keys.ALT_DELETELINE:
							// Erase the whole line 
							if (len <= 0)
							{
								break;
							}
							// These writes go straight to the client, past outTab.
							for (int index=0; index<pos; index++) 
							{
								telnetClient.send("\x08");
							}
							for (int index=0; index<len; index++) 
							{
								telnetClient.send(" ");
							}
							for (int index=0; index<len; index++) 
							{
								telnetClient.send("\x08");
							}
							len = pos = 0;			
							break;

						case Keys.ALT_DELETETOENDOFLINE:
							// Delete from cursor to end of line 
							if (len <= 0)
							{
								break;
							}
							for (int index=pos; index<len; index++) 
							{
								input[index] = (byte)0;
							}
							switch(terminalType)
							{
								case Constants.TERM_TTY: // plain terminal
									for (int index=pos; index<len; index++) 
									{
										Write(" ");
									}
									for (int index=pos; index<len; index++) 
									{
										Write(((char)0x08).ToString());
									}
									break;

								case Constants.TERM_VT100: // ANSI terminal
									telnetClient.send("\x1b[K");
									break;
							}
							len=pos;
							break;

						case Keys.ALT_F2:
							if (enableAlt)
							{
								status = (int) ReadStrErr.USER_EXIT_ALT_F2;
								returnFlag = true;
							}
							break;

						case Keys.ALT_F4:
							if (enableAlt)
							{
								status = (int) ReadStrErr.USER_EXIT_ALT_F4;
								returnFlag = true;
							}
							break;

						default:
							// Codes above 256 that match no case are ignored.
							if (c <= 256)
							{
								if (c >= 32 && len < length)
								{	
									// Append at end of line.
									if (pos == len)
									{
										input[pos] = (byte) c;
										GetLineWriteChar(noecho, (char)input[pos]);
										pos++;
										len++;
									}
									else
									{
										//  Insert within line
										for (int index=(len+1); index > pos; index--)  // data stored in memory
										{
											// The shift starts at len+1, so input needs one slot
											// beyond length. With length 132 the buffer is 133
											// bytes, and an insert at len 131 writes index 132.
											input[index] = input[index-1];
										}
										input[pos] = (byte)c;
										pos++; // increase cursor position ...
										len++; // ... and length

										// This will be visual in the line
										switch (terminalType)
										{
											case Constants.TERM_TTY: // plain terminal
												GetLineWriteChar(noecho, (char)c);
												for (int index=pos; index<len; index++) 
												{
													GetLineWriteChar(noecho, (char)input[index]);
												}
												for (int index=pos; index<len; index++) 
												{
													Write(((char)0x08).ToString());
												}
												break;

											case Constants.TERM_VT100: // ANSI terminal
												telnetClient.send("\x1b[@");	// Insert character
												GetLineWriteChar(noecho, (char)c);
												break;
										}
									}
								}
								else if (len >= length)
								{
									// Line full
									if (noNewLine && (pos == len))
									{
										// The line is full. Only with "w" and the cursor at the
										// end does it wrap into overflow and end the read;
										// otherwise the extra character is dropped.
										byte len2 = 0;
										int index;
										// This scans back for a wrap character. A '-' directly
										// after '(' or ':' is not a break point, so the search
										// goes past it.
										for (index=len; index > 0; index--)
										{
											if (Util.isWrapChar((char)input[index]))
											{
												char c1 = (char)input[index];
												char c2 = (char)input[index-1];
												if (c1 != '-' || 
													(c2 != '(' &&
													c2 != ':'))
												{
													break;
												}
											}
										}

										// If no break point is found, the split falls at length-1.
										// For example, with length 10 the last typed character
										// moves to overflow along with the new one.
										if (index == 0)
										{
											// No break point found,
											// break word at length
											index = length-1;
										}
										else
										{
											// len2 keeps the break character so that a space break
											// can be written back as the line's last character.
											// For "hello world" (len 11) breaking at the space at
											// index 5: count is 5 ("world"), len goes 11 → 10 → 5
											// → 6, the result is "hello " and overflow is "world"
											// plus the new character.
											len2 = input[index];
											index++;
										}

										// Copy the wrap characters (becomes overflow)
										StringBuilder sb1 = new StringBuilder(len-index+1);
										int count = 0;
										for (count=0; count<(len-index); count++)
										{
											sb1.Append((char)input[index+count]);
											// Each character that moves to overflow is erased from
											// the screen with backspace, space, backspace.
											Write(((char)0x08).ToString()+' '+((char)0x08).ToString());
										}

										// Drop the space before the break.
										if (input[index-1] == ' ' && len > 0)
										{
											len--;
										}

										len = len - count;

										if (len2 == ' ')
										{
											input[len++] = (byte) ' ';
										}

										sb1.Append((char)c);
										overflow = sb1.ToString();

										returnFlag = true;
										status = (int) ReadStrErr.USER_EXIT_LINE_FULL;
									}
								}
							}
							break;
					}
					#endregion
				}
			}
		}
		// Each byte becomes the char with the same code, so the result is in the internal
		// character set, not the client's.
		StringBuilder sb = new StringBuilder(len);
		for (int index=0; index < len; index++)
		{
			sb.Append((char)input[index]);
		}

		string ret = sb.ToString();

		// History gets the untrimmed line, including empty and interrupted ones.
		if (history)
		{
			historyStack.add(ret);
		}

		// Trimming happens after the history add and also applies to overflow.
		if (trim)
		{
			ret = ret.Trim();
			overflow = overflow.Trim();
		}

		if (timeout != null)
		{
			timeout.Dispose();
			timeout = null;
		}

		if (tmout > 0)
		{
			telnetClient.clientSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, 
				System.Net.Sockets.SocketOptionName.ReceiveTimeout, 0);
		}

		return ret;
	}

	/// <summary>
	/// Writes a newline and asks the more question when the screen is full.
	/// </summary>
	public void NewLine()
	{
		telnetClient.send("\r\n");
		linecount++;

		if (height == 0)
		{
			return;
		}
	
		// Height 0 turns paging off. Otherwise the question comes after height-1 lines, for
		// example after 23 lines with height 24.
		if (linecount >= height - 1)
		{
			linecount=0;
			// "[forts]" is 7 characters; the "\r       \r" sent afterwards blanks exactly those 7
			// columns.
			telnetClient.send("[forts]");

			// Get either the pending ENTER or a 'q' for more control. 
			try 
			{
				bool loop = false;
				while (!loop)
				{
					int key = -1;

					// GetChar returns the raw byte without inTab translation.
					key = GetChar();
			
					switch(key)
					{
						case (byte) ' ':
							// Space stops further output unless spaceequalsenter is set.
							if (spaceequalsenter)
								userbreak = false;
							else
								userbreak = true;
							loop = true;
							break;
						case (byte) 'c':
						case (byte) 'C':
							// Setting linecount far below zero postpones the next question until
							// GetLine or a message resets it to 0.
							linecount = -47114211;
							loop = true;
							break;
						case (byte) 'N':
						case (byte) 'n':
						case (byte) 'q':
						case (byte) 'Q':
						case 3: 
							userbreak = true;
							loop = true;
							break;
						case (byte) 'Y':
						case (byte) 'y':
						case (byte) 'j':
						case (byte) 'J':
							loop = true;
							break;
						default:
							// Enter is recognized here only as the end-of-line character that
							// GetLine has already detected.
							if (key == DetectedEndOfLineCharacter)
							{
								loop = true;
							}
							break;
					}
				}
			}
			catch (ThreadInterruptedException)
			{
			}
			catch (Exception e)
			{
				throw e;
			}

			// When done, clear the line.
			telnetClient.send("\r       \r");
		}
	}

	/// <summary>
	/// Writes count newlines.
	/// </summary>
	/// <param name="count">Number of newlines</param>
	public void NewLine(int count)
	{
		for (int index = 0; index < count; index++)
		{
			NewLine();
		}
	}

	/// <summary>
	/// Builds the ANSI sequence that changes from the current color to color.
	/// </summary>
	/// <param name="color">Color byte</param>
	/// <returns>The ANSI sequence, or "" if nothing changes</returns>
	private string convertColorToANSI(int color)
	{
		// In a color byte, the low nibble is the foreground, with bit 3 meaning bold, and the high
		// nibble is the background. For example, from the initial state 0x1E gives
		// "\x1b[1;33;44m".
		if (currentColor == color)
		{
			return "";
		}

		// ANSI colors
		// Black = 0
		// Red = 1
		// Green = 2
		// Yellow = 3
		// Blue = 4
		// Magenta = 5
		// Cyan = 6
		// White = 7

		int fgColor    = color & 0x0F;
		int bgColor    = color >> 4;
		int fgCurColor = 0;
		// The background starts at int.MaxValue, so the first color always emits a background
		// code. The foreground starts at 0, so a first color with foreground 0 emits none.
		int bgCurColor = int.MaxValue;

		if (currentColor != -1)
		{
			fgCurColor = currentColor & 0x0F;
			bgCurColor = currentColor >> 4;
		}

		StringBuilder ss = new StringBuilder(32);

		if (color == Color.BOLD || color == Color.RESET)
		{
			ss.Insert(0, "\x1b[");
			ss.Append(color == Color.BOLD ? '1' : '0');
			ss.Append('m');
			currentColor = color;
			return ss.ToString();
		}

		if (fgColor != fgCurColor)
		{
			if (fgColor > 7 && fgCurColor < 8)
			{
				// fg color if set to Bold
				ss.Append('1');
			}
			else if (fgColor < 8 && fgCurColor > 7)
			{
				// fg color is set to Normal
				ss.Append('0');
			}

			if (ss.Length > 0)
			{
				ss.Append(';');
			}

			ss.Append('3');
			// ANSICOLORS holds small ints, and Append writes them as decimal digits after '3' or
			// '4'.
			ss.Append(ANSICOLORS[fgColor & 7]);
		}

		if (bgColor != bgCurColor)
		{
			if (ss.Length > 0)
			{
				ss.Append(';');
			}

			ss.Append('4');
			ss.Append(ANSICOLORS[bgColor & 7]);
		}

		// Nothing changed, so currentColor is left unchanged.
		if (ss.Length <= 0)
		{
			return "";
		}

		currentColor = color;
		ss.Insert(0, "\x1b[");
		ss.Append('m');

		return ss.ToString();
	}

	/// <summary>
	/// Writes a character; character 1 starts a color byte.
	/// </summary>
	/// <param name="ch">Character</param>
	public void Write(char ch)
	{
		// gotColorEscapeCharacter persists between calls and is shared with Write(string), so a
		// color byte may arrive in the next call. Two escape characters in a row send the escape
		// character itself.
		if (ch == Term.ESCAPECHAR)
		{
			// color byte
			if (gotColorEscapeCharacter)
			{
				gotColorEscapeCharacter = false;
				telnetClient.sendChar((char) _outTab[(int)ch]);
				return;
			}

			gotColorEscapeCharacter = true;
			return;
		}

		// A newline goes through NewLine so the more question counts it.
		if (!gotColorEscapeCharacter && (ch == '\n'))
		{
			NewLine();
		}
		else if (gotColorEscapeCharacter)
		{
			int color = (int) ch;
			string ansi = convertColorToANSI(color);
			if (ansi != "")
			{
				telnetClient.send(ansi);
			}

			gotColorEscapeCharacter = false;
		}
		else
		{
			// Characters at 256 or above cannot index outTab and are sent as '?'.
			telnetClient.sendChar(ch < 256 ? (char) _outTab[(int)ch] : '?');
		}
	}

	/// <summary>
	/// Writes a string; character 1 starts a color byte.
	/// </summary>
	/// <param name="s">String</param>
	public void Write(string s)
	{
		ArrayList strings = new ArrayList(2);

		StringBuilder sb = new StringBuilder(256);

		for (int x = 0; x < s.Length; x++)
		{
			if (s[x] == Term.ESCAPECHAR && (!gotColorEscapeCharacter))
			{
				gotColorEscapeCharacter = true;
			}
			else if (!gotColorEscapeCharacter && (s[x] == '\n'))
			{
				strings.Add(sb.ToString());
				sb.Remove(0, sb.Length);

			}
			else if (gotColorEscapeCharacter)
			{
				int color = (int) s[x];
				string ansi = convertColorToANSI(color);
				if (ansi != "")
				{
					sb.Append(ansi);
				}

				gotColorEscapeCharacter = false;
			}
			else
			{
				sb.Append(s[x] < 256 ? (char) _outTab[(int)s[x]] : '?');
			}
		}
		// We have to add it even there are no newline in it
		strings.Add(sb.ToString());

		// Send each line, with a NewLine() between them
		for (int x = 0; x < strings.Count; x++)
		{
			// The last segment is always sent, so "a\n" sends "a", then NewLine, then "".
			telnetClient.send((string) strings[x]);
			if (x < (strings.Count-1))
			{
				// If we have a newline, do NewLine()
				NewLine();
			}
		}
	}
	
	/// <summary>
	/// Writes a formatted string.
	/// </summary>
	/// <param name="format">Format</param>
	/// <param name="args">Arguments</param>
	public void Write(string format, params object[] args)
	{
		// String.Format throws FormatException on a lone '{' or '}' in the text; literal braces
		// must be doubled.
		Write(String.Format(format, args));
	}

	/// <summary>
	/// Writes a string without any translation.
	/// </summary>
	/// <param name="s">String</param>
	public void WriteRaw(string s)
	{
		// This skips outTab, color bytes and the more question.
		telnetClient.send(s);
	}
	
	public void WriteLine()
	{
		NewLine();
	}

	public void WriteLine(string s)
	{
		Write(s);
		NewLine();
	}

	public void WriteLine(int i)
	{
		// This skips outTab and color handling; only the trailing NewLine counts for paging.
		telnetClient.send(i.ToString());
		NewLine();
	}

	public void WriteLine(string format, params object[] args)
	{
		Write(format, args);
		NewLine();
	}
	#endregion
	/// <summary>
	/// Echoes a character, or '*' if noecho is set.
	/// </summary>
	/// <param name="noecho">Echo '*' instead of the character</param>
	/// <param name="ch">Character</param>
	private void GetLineWriteChar(bool noecho, char ch)
	{
		// The '*' also goes through Write, so outTab and the escape state still apply.
		if (noecho)
			Write('*');
		else
			Write(ch);
	}

	#region Subclasses
	//------------------------------------------------------------------------
	/// <summary>
	/// Color values
	/// </summary>
	public struct Color
	{
		public const int BLACK          = 0x00;
		public const int RED            = 0x01;
		public const int GREEN          = 0x02;
		public const int YELLOW         = 0x03;
		public const int BLUE           = 0x04;
		public const int MAGENTA        = 0x05;
		public const int CYAN           = 0x06;
		public const int WHITE          = 0x07;
		/// <summary>
		/// These are above 0xFF, so they cannot collide with a color byte.
		/// </summary>
		public const int BOLD           = 0x100;
		public const int RESET          = 0x110;
	}

	//------------------------------------------------------------------------
	/// <summary>
	/// Translated key codes
	/// </summary>
	private struct Keys
	{
		/// <summary>
		/// ALT_X is inside the byte range, so a translated 155 is taken by that case instead of
		/// being inserted as text. All other codes are above 255.
		/// </summary>
		public const int ALT_X                  = 155;
		public const int ALT_LINEUP             = 270;
		public const int ALT_LINEDOWN           = 272;
		public const int ALT_DELETEBACKWARD     = 257;
		public const int ALT_F2                 = 275;
		public const int ALT_F4                 = 276;
		public const int ALT_WORD_RIGHT         = 259;
		public const int ALT_WORD_LEFT          = 260;
		public const int ALT_CURSORRIGHT        = 273;
		public const int ALT_CURSORLEFT         = 274;
		public const int ALT_DELETEFORWARD      = 258;
		public const int ALT_CONTROL_H          = 266;
		public const int ALT_CONTROL_B          = 264;
		public const int ALT_CONTROL_F          = 267;
		public const int ALT_CONTROL_E          = 265;
		public const int ALT_DELETELINE         = 262;
		public const int ALT_DELETETOENDOFLINE  = 261;
	}
	#endregion
}
}
