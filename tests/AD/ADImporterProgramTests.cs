/*
 * Tests the AD importer program: once run directly under mono, and once run by the job host's AD
 * worker on tasks added through WSADClient, with each task's outcome read back by its token. The
 * worker test copies the test folder's DLLs and the importer into an "ad" folder beside it, and
 * deletes that folder in finally so the next run starts clean. The importer gets a connection
 * string to the test's own wcc.db, so the test can count the accounts the importer wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Tests.Data;
using Tests.Jobs;
using WCDatabase.Models;
using WSJobClient;
using WSJobService.Model.ADImport;
using Xunit;
using ImportRetCode = WCDatabase.Repository.ADServerRepository.ImportRetCode;

namespace Tests.AD
{
    /// <summary>
    /// 010's TTaskADImporter.exe as 007's AD worker runs it (from ad/ beside the service), with the
    /// task added through 023's WSADClient as 018 adds it, and the result read back through api/ad/query.
    /// </summary>
    [Collection("Database")]
    public class ADImporterProgramTests : IClassFixture<LdapDirectory>, IClassFixture<JobServiceFixture>
    {
        private readonly JobServiceFixture _f;

        public ADImporterProgramTests(LdapDirectory directory, JobServiceFixture fixture)
        {
            _f = fixture;
        }

        /// <summary>
        /// Runs the program under mono with the quoted exe path and then the arguments, without a
        /// shell. It blocks until the process exits and returns the exit code.
        /// </summary>
        private static int Run(string exe, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        /// <summary>
        /// The connection string points at wcc.db in the WccDb folder, so the separate importer
        /// process writes the same database the test reads. BinaryGUID=False is a
        /// System.Data.SQLite option that stores GUIDs as text rather than as blobs.
        /// </summary>
        private static WSADImportTask Task(WccDb w, string password)
        {
            return new WSADImportTask
            {
                Host = "127.0.0.1", Port = 389, BaseDN = LdapDirectory.BaseDN, Account = LdapDirectory.ServiceAccount, Password = password,
                IsCreateMyRootCategory = true,
                MainDBConnectionString = "Data Source=" + Path.Combine(w.Folder, "wcc.db") + ";BinaryGUID=False"
            };
        }

        [Fact]
        public void ImporterFailsWithoutItsThreeArguments()
        {
            // "token 1" is only two arguments, so the importer must stop with exit code 1.
            Assert.Equal(1, Run(Path.Combine(JobServiceFixture.Here, "TTaskADImporter.exe"), "token 1"));
        }

        [Fact]
        public void WorkerRunsTheImporterWhichReportsProgressAndItsResult()
        {
            _f.Host.ClearJobs();
            string ad = Path.Combine(JobServiceFixture.Here, "ad");
            Directory.CreateDirectory(ad);
            try
            {
                // The "TTaskADImporter.exe*" pattern also matches files named after the exe, such
                // as its .exe.config. Overwriting lets a rerun copy over files left from an
                // earlier run.
                foreach (string file in Directory.GetFiles(JobServiceFixture.Here, "*.dll").Concat(Directory.GetFiles(JobServiceFixture.Here, "TTaskADImporter.exe*")))
                {
                    File.Copy(file, Path.Combine(ad, Path.GetFileName(file)), true);
                }
                using (var w = new WccDb())
                {
                    // A licence for 10 accounts leaves room for the two enabled directory
                    // accounts.
                    w.Register(10);
                    var client = new WSADClient();
                    string token = client.AddImportTask(Task(w, "svcpw"));
                    _f.Host.RunAdWorker();

                    WSADImportStatusResult result = client.QueryResult(token);
                    Assert.Equal(WSADTaskStatus.Completed, result.QueueStatus);
                    Assert.Equal((int)ImportRetCode.Completed, result.Status.StatusCode);
                    // Total and Current are both 2: alice and bob are imported, and carol, who is
                    // disabled, is not counted.
                    Assert.Equal(2, result.Status.Total);
                    Assert.Equal(2, result.Status.Current);
                    // IsCreateMyRootCategory is set in Task, so each imported account is expected
                    // to have a root category.
                    Assert.Equal(2, w.Db.Set<Account>().Count(a => a.HostType == AccountType.ADServer && a.MyRootCategoryGuid != null));

                    // A wrong service password makes the bind fail. The queue marks the task Error
                    // with the InvalidADServerInfo code.
                    token = client.AddImportTask(Task(w, "wrong"));
                    _f.Host.RunAdWorker();
                    result = client.QueryResult(token);
                    Assert.Equal(WSADTaskStatus.Error, result.QueueStatus);
                    Assert.Equal((int)ImportRetCode.InvalidADServerInfo, result.Status.StatusCode);
                }
            }
            finally
            {
                Directory.Delete(ad, true);
            }
        }
    }
}
