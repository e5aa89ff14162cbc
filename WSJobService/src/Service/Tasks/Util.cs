/*
 * Helpers that locate command-line tools under the application's base directory and run one to
 * completion, returning its exit code.
 */
using log4net;
using System;
using System.IO;
using System.Reflection;

namespace WSJobService.Service.Tasks
{
    internal static class Util
    {
        public static string GetShellPath(string subDirName, string cmdName)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            return Path.Combine(baseDir, subDirName, cmdName);
        }

        public static int ShellExecute(string cmd, string argv)
        {
            log.Info("ShellArg: " + argv);
            using (var pro = new System.Diagnostics.Process())
            {
                pro.StartInfo.UseShellExecute = false;
                pro.StartInfo.FileName = cmd;
                pro.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                pro.StartInfo.CreateNoWindow = true;
                pro.StartInfo.Arguments = argv;

                pro.Start();
                // Blocks the calling thread with no time limit until the process exits; no output
                // is captured.
                pro.WaitForExit();

                // An exit code is one byte on Linux (-7 comes back as 249); the sign makes it -7 again.
                int exit_code = (sbyte)pro.ExitCode;

                // The sbyte cast also wraps codes outside -128..127, so an exit code of 200 comes
                // back as -56.
                return exit_code;
            }
        }

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
