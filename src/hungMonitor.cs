/*
 * Samples total processor load every 10 seconds in an endless loop that holds its thread, warning
 * on the console and in the log, with SessionData.instances, at 98 percent or more; it returns
 * only if the counter cannot be created.
 */
using System;

namespace RalsaTec
{
    public class hungMonitor
    {
        public void monitor()
        {
            System.Diagnostics.PerformanceCounter cpuCounter = null;
            try
            {
                cpuCounter = new System.Diagnostics.PerformanceCounter("Processor", "% Processor Time", "_Total", true);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: Could not get performance counter:" + e.Message);
                return;
            }
            while (true)
            {
                // PerformanceCounter.NextValue returns 0 on its first call, so the first sample
                // never warns.
                float cpu = cpuCounter.NextValue();
                if (cpu >= 98.0)
                {
                    Console.WriteLine("{0} WARNING: System load {1}%", Util.LogDate(), cpu);
                    Util.LogWarning(String.Format("System load: {0}%, Sessions: {1}", cpu, SessionData.instances));
                }
                System.Threading.Thread.Sleep(10000); //once every 10 s
            }
        }
    }
}
