using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using WCDatabase.DataModels;

namespace Tests.AD
{
    /// <summary>
    /// The local directory of the AD tests (slapd, see ldap/start.sh and ldap/directory.ldif) on
    /// ldap://127.0.0.1:389, started for the tests that use it and stopped after them.
    /// </summary>
    public sealed class LdapDirectory : IDisposable
    {
        public const string BaseDN = "DC=corp,DC=test";
        public const string ServiceAccount = "CN=svc,CN=Users,DC=corp,DC=test";

        private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "wcc_slapd_" + Guid.NewGuid().ToString("N"));

        public LdapDirectory()
        {
            var start = Process.Start(new ProcessStartInfo("sh", "\"" + Path.Combine(SourceDir(), "ldap", "start.sh") + "\" \"" + _dataDir + "\"") { UseShellExecute = false });
            start.WaitForExit();
            if (start.ExitCode != 0)
            {
                throw new InvalidOperationException("The test directory (slapd) did not start.");
            }
        }

        /// <summary>The import settings of the test directory, read with the service account.</summary>
        public static ADServerInfo Server(string password = "svcpw")
        {
            return new ADServerInfo { Host = "127.0.0.1", Port = 389, BaseDN = BaseDN, Account = ServiceAccount, Password = password };
        }

        public static string SourceDir([CallerFilePath] string path = null)
        {
            return Path.GetDirectoryName(path);
        }

        public void Dispose()
        {
            // Only a slapd this fixture started has its pid file in its data folder.
            string pidFile = Path.Combine(_dataDir, "slapd.pid");
            if (File.Exists(pidFile))
            {
                Process.Start("kill", File.ReadAllText(pidFile).Trim()).WaitForExit();
                // A stopping slapd still answers for a while (the next fixture's start.sh would take
                // it for a running directory); it removes its pid file once it has closed.
                for (int i = 0; i < 100 && File.Exists(pidFile); i++)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            try { Directory.Delete(_dataDir, true); } catch (IOException) { }
        }
    }
}
