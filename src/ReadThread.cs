using System;
using System.Net.Sockets;
using System.Threading;

namespace RalsaTec
{
	/// <summary>
	/// From Monitor.Wait: When a thread calls Wait, it releases the lock it is holding but remains blocked. 
	/// It remains blocked until it is woken by a call to Pulse from another thread. 
	/// When a call to Pulse is received, the waiting thread moves toward the head of a queue. 
	/// When it reaches the head of the queue, it waits for the lock to be released by the thread that called Pulse, 
	/// and then reacquires the lock and resumes execution.
	/// </summary>
	
	public class ReadThread
	{
		public static int instances = 0;
		private System.WeakReference telnetClient;
		private char[] buff;

		// most recent timestamp for buffered data
		private DateTime lastInput = DateTime.Now;

		// size of current buffer
		private int size;
		
		// AutoResetEvent that is set when 1 or more chars
		// is ready in the buffer
		public AutoResetEvent newCharEvent = new AutoResetEvent(false);

		// AutoResetEvent that is set when we're about to
		// abort
		public AutoResetEvent abortEvent = new AutoResetEvent(false);

		private ReadThread()
		{
			Interlocked.Increment(ref instances);
			init();
		}

		public ReadThread(TelnetClient tc)
		{
			Interlocked.Increment(ref instances);
			// A weak reference, so this reader does not keep the client alive. Target can become
			// null once the client is collected.
			telnetClient = new System.WeakReference(tc, false);
			init();
		}

		~ReadThread()
		{
			Interlocked.Decrement(ref instances);
		}

		private void init()
		{
			size = 0;
			// Fixed capacity of 8192 chars. run() never writes beyond it.
			buff = new char[Constants.READTHREAD_BUFFERT_SIZE];
		}

		public DateTime getLastInput()
		{
			return lastInput;
		}
		
		public int getChar()
		{
			lock(this)
			{
				if (size > 0) 
				{
					// we've got data in the buffer
					char c = buff[0];

					// copy the buffer down one char
					for (int i=1; i<size; i++) 
					{
						// Shifts the buffer down one place on each read. The cost is linear in the
						// number of buffered chars.
						buff[i-1] = buff[i];
					}
					
					// adjust and store size
					size--;
					
					// optimization: when removing a char from a full buffer
					// pulse to wake up anyone in run() who is waiting to read more data 
					if (size >= Constants.READTHREAD_BUFFERT_SIZE-1)
						Monitor.Pulse(this);

                    // newCharEvent auto-resets after one wait, so it is set again while chars
                    // remain. Otherwise the reader would block with data still buffered.
                    if (size > 0)
                    	newCharEvent.Set();

					return (int)c;
				} 
				else 
				{
					// Callers must wait on newCharEvent before calling, because an empty buffer
					// throws.
					throw new Exception("Buffer underrun: No more characters to read from read buffer");
				}
			}
		}
		
		public void run() 
		{
			bool done = false;

			// The run() function reads chars off the wire and puts'em in
			// a buffer which later will be accessed by getChar().
			// We always make sure we read as many bytes as 
			// possible (thus avoiding the overhead of going to the network layer).

			while (!done)
			{
				try 
				{
					lock(this)
					{
						// The buffer is full. Wait releases the lock until getChar pulses after
						// freeing a slot.
						if (size >= Constants.READTHREAD_BUFFERT_SIZE)
						{
							// wait until there's more room in buffer (read buffer has shrunk)
							Monitor.Wait(this);
						}
					}
					
					// At least 1 so the read blocks for the first byte even when nothing is
					// pending yet.
					int available = Math.Max(((TelnetClient)telnetClient.Target).available(), 1);

					// Never asks for more than the free space. For example, with size 8000 and 500
					// available, it reads 192.
					int toread = Math.Min(Constants.READTHREAD_BUFFERT_SIZE-size, available);
					
					// this will block until the first byte is read
					// be sure to check the return value to see how many bytes
					// have been read.
					// Note that toRead is in a very real sense simply a
					// suggestion only to the OS.
					
					string szReadString = ((TelnetClient)telnetClient.Target).readChars(toread);
					if (szReadString == null)
					{
						throw new Exception("Socket disconnected");
					}

					char[] readbuff = szReadString.ToCharArray();

					lock(this)
					{
						for (int i=0; i<szReadString.Length; i++) 
						{
							// Char 3 (Ctrl-C) raises the user-break flag but is still stored in
							// the buffer.
							if (readbuff[i] == (char)3)
							{
								((TelnetClient)telnetClient.Target).userio.userbreak = true;
							}
							buff[size++] = readbuff[i];
						}
						// Input time is updated only when data arrives, so it measures idle time.
						lastInput = DateTime.Now;

						newCharEvent.Set();
					}
				} 
				catch (Exception e) 
				{
					if (e.Message.IndexOf("A connection attempt failed because the connected party did not properly respond after a period of time") != -1) 
					{
						Console.WriteLine("{0} Kopplar ner användaren på grund av inaktivitet", Util.LogDate());
						((TelnetClient)telnetClient.Target).clientSocket.Shutdown(SocketShutdown.Both);
					}

					// Cancelled blocking calls happen during normal shutdown and are not logged.
					if (e.Message.IndexOf("A blocking operation was interrupted by a call to WSACancelBlockingCall") == -1)
					{
						Console.WriteLine("{0} ReadThread Exception: {1}", Util.LogDate(), e.Message);
					}
					
					// Tells waiters that no more input will arrive for this connection.
					abortEvent.Set();
					done = true;

					return;
				} // catch
 			} // while (!done)

			abortEvent.Set();
		}
	} // class
} // namespace
