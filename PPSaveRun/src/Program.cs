/*
 * Runs the program named by the first argument, with the second argument as its command line, and
 * redirects its standard output. It returns the child's exit code, or -999 if waiting for one
 * output line takes longer than the timeout, in which case the child is killed. The timeout is the
 * optional third argument in milliseconds and defaults to 60000. Main drives the loop, and
 * ReadLine bounds each read by waiting on an asynchronous delegate call.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;

namespace PPSaveRun
{
    class Program
    {
        /// <summary>
        /// Matches the signature of StreamReader.ReadLine so the read can be started with
        /// BeginInvoke and waited on with a timeout.
        /// </summary>
        private delegate string ReadLineDelegate();

        [DllImport("kernel32.dll", EntryPoint = "OutputDebugString", CharSet = CharSet.Auto)]
        public static extern void OutputDebugString(string message);

        static int Main(string[] args)
        {
            // Stays -1 when fewer than two arguments are given, or when an exception is thrown
            // before an exit code is assigned.
            int ret = -1;

            try
            {
                if (args.Length >= 2)
                {
                    string programName = "";
                    string parameter = "";
                    int Timeout_ms = 1000 * 60; // 超时时间1分钟
                    int timeoutFlag = 0; // 程序中途超时退出
                    
                    if (args.Length >= 3)
                    {
                        // A non-numeric value makes Convert.ToInt32 throw, so the catch block
                        // leaves the result at -1.
                        Timeout_ms = Convert.ToInt32(args[2]);
                    }

                    programName = args[0];
                    parameter = args[1];

                    Process oneprocess = new Process();
                    oneprocess.StartInfo.FileName = programName;
                    oneprocess.StartInfo.Arguments = parameter;
                    oneprocess.StartInfo.UseShellExecute = false;
                    oneprocess.StartInfo.RedirectStandardOutput = true;
                    oneprocess.Start();

                    // Each pass reads at most one line, which is discarded; a non-null line only
                    // shows that the child is still producing output.
                    while (false == oneprocess.HasExited)
                    {
                        OutputDebugString("111111");

                        // Read解决方式，防止内存不足
                        int beforetimerun = Environment.TickCount;
                        StreamReader oneST = oneprocess.StandardOutput;
                        string oneST_str = ReadLine(Timeout_ms, oneST);
                        // Null means either the wait ran out or the stream reached its end,
                        // because ReadLine returns null at end of stream.
                        if (null != oneST_str)
                        {
                            OutputDebugString("222222");
                        }
                        else
                        {
                            OutputDebugString("333333");

                            int aftertimerun = Environment.TickCount;
                            // Elapsed time separates the two null cases: with a 60000 ms timeout,
                            // a null after 60010 ms kills the child, while a null after 5 ms is
                            // end of output and falls through to the normal exit wait.
                            if (Math.Abs(aftertimerun - beforetimerun) >= Timeout_ms)
                            {
                                timeoutFlag = 1;
                                ret = -999;
                                oneprocess.Kill(); // 强行退出程序

                                OutputDebugString("444444");
                                break;
                            }

                            OutputDebugString("555555");
                            break;
                        }
                    }

                    if (0 == timeoutFlag)
                    {
                        OutputDebugString("666666");
                        // The output can end before the program does.
                        oneprocess.WaitForExit();
                        ret = oneprocess.ExitCode; // 程序正常退出
                    }
                    
                    OutputDebugString("777777");
                    oneprocess.Close();
                }
            }
            catch (Exception)
            {
                OutputDebugString("88888");
            }

            return ret;
        }

        static string ReadLine(int timeoutms, StreamReader oneSR)
        {
            ReadLineDelegate read = oneSR.ReadLine;

            IAsyncResult result = read.BeginInvoke(null, null);
            
            result.AsyncWaitHandle.WaitOne(timeoutms);

            // IsCompleted is tested instead of the WaitOne result; if the read is still pending,
            // null is returned without calling EndInvoke.
            if (result.IsCompleted)
            {
                string s = read.EndInvoke(result);
                return s;
            }

            return null;
        }
    }
}
