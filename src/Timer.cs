using System;
using System.Threading;

namespace RalsaTec
{
	/// <summary>
	/// KÖM /klocka /ringa command
	/// </summary>
	public class Timer
	{
		/// <summary>
		/// Sent as a private message to the user's own id when the time is reached.
		/// </summary>
		const string	alarmstring = "RING!!!  RING!!!  RING!!!";

		// reference to sessiondata for user
		private SessionData		sessiondata;
		// timer thread
		private Thread			timer;
		private bool			running;
		private bool			killTimerThread;
		// time to send message
		private DateTime		alarmtime;

		public Timer(SessionData sessiondata)
		{
			this.sessiondata = sessiondata;
		}

		private void TimerThread()
		{
			running = true;
			// sleep while the timer is not stopped and it's not time to send yet
			while(!killTimerThread && (DateTime.Now < alarmtime))
				Thread.Sleep(1000);

			// Checked again so a stopped timer sends nothing unless its time had already passed.
			if(DateTime.Now >= alarmtime && sessiondata.activitylist != null)
			{
				sessiondata.activitylist.SendPrivateMessage(sessiondata, sessiondata.user.ezid, alarmstring, "#timer");
			}
			running = false;
		}

		public bool IsRunning()
		{
			return running;
		}

		public bool Start(int seconds)
		{
			// Allows 1 to 60000 seconds and only one timer at a time.
			if(seconds < 1 || seconds > 60000 || running)
			{
				return false;
			}
			alarmtime = DateTime.Now.AddSeconds(seconds);
			killTimerThread = false;
			running = true;
			timer = new Thread(new ThreadStart(TimerThread));
			timer.Start();
			return true;
		}

		public bool Stop()
		{
			killTimerThread = true;
			// wait for it to be killed
			for(int i=0; i < 10; i++)
				if(running)
					Thread.Sleep(250);
			return !running;
		}

		public override string ToString()
		{
			if(!running)
			{
				return "";
			}
			long sec, min;
			// File times count 100 ns ticks, so dividing by 10,000,000 gives seconds; 90 s left
			// shows "1", 5 s shows ":05".
			sec = (alarmtime.ToFileTime() - DateTime.Now.ToFileTime())/10000000;
			min = sec/60;

			if(sec < 60)
			{
				return ":" + sec.ToString().PadLeft(2, '0');
			}
			else
			{
				return min.ToString();
			}
		}
	}
}
