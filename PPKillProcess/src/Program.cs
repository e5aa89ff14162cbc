/*
 * Waits for every process with the name in the first argument to exit by itself, checking once per
 * second for up to the number of seconds in the second argument, then kills any still running.
 * Nothing happens with fewer than two arguments or when no such process runs at the start.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Linq;

namespace PPKillProcess
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Count() >= 2)
            {
                int idle = 5;
                try
                {
                    // A non-numeric or out-of-range value falls back to 5 seconds; zero or less
                    // skips the wait.
                    idle = Convert.ToInt32(args[1]);
                }
                catch (Exception)
                {
                    idle = 5;
                }
                // Any exception during lookup or killing is swallowed and the program ends
                // quietly.
                try
                {
                    int closed = 0;
                    Process[] processlist = Process.GetProcessesByName(args[0]);
                    if (processlist.Length > 0)
                    {
                        // With idle 3, checks come after 1, 2 and 3 seconds; once the name is
                        // gone, nothing is killed.
                        for (int i = 0; i < idle; i++)
                        {
                            Thread.Sleep(1000);
                            processlist = Process.GetProcessesByName(args[0]);
                            if (processlist.Length == 0)
                            {
                                closed = 1;
                                break;
                            }
                        }
                        if (closed == 0)
                        {
                            // Fetched again so the kill list matches what is running now, even
                            // when the wait was skipped.
                            processlist = Process.GetProcessesByName(args[0]);
                            if (processlist.Length > 0)
                            {
                                for (int i = 0; i < processlist.Length; i++)
                                {
                                    processlist[i].Kill();
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
