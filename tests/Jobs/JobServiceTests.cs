/*
 * Drives the job service through its HTTP clients against the host that JobServiceFixture starts
 * once in a separate domain, and checks results through that host's database helpers. The tests
 * share the fixture's data folder and name their own SQLite files through Db. Those that count or
 * run queued jobs begin with ClearJobs so that jobs left by earlier tests do not interfere. Worker
 * tests write small shell scripts where the service looks for its importer programs, so each case
 * can choose an exit code and output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using Tests.Sqlite;
using TTTaskStore.Models;
using WCDatabase.Models;
using WCDatabase.Repository;
using WSJobClient;
using WSJobService.Model;
using WSJobService.Model.ADImport;
using Xunit;

namespace Tests.Jobs
{
    /// <summary>
    /// Starts the job service's API (port 38360, where 023's clients call it) in a domain of its own
    /// with the service's config and a temporary data folder. The domain is made once per test
    /// process and never unloaded: Mono can crash on a thread-pool callback after AppDomain.Unload.
    /// </summary>
    public sealed class JobServiceFixture
    {
        /// <summary>
        /// Lazy builds the domain and host once per process, however many fixtures ask for them,
        /// and Start runs on the first access to Value.
        /// </summary>
        private static readonly Lazy<JobServiceHost> Shared = new Lazy<JobServiceHost>(Start);

        /// <summary>
        /// One data folder per test process, shared by every test class through this static field.
        /// </summary>
        private static readonly string Data = Path.Combine(Path.GetTempPath(), "jobs-" + Guid.NewGuid().ToString("N"));

        public static string Here => Path.GetDirectoryName(typeof(JobServiceFixture).Assembly.Location);

        public string DataDir => Data;

        public JobServiceHost Host => Shared.Value;

        public JobServiceFixture()
        {
            // Touching Value here starts the service before any test of the class runs, not on its
            // first Host access.
            _ = Shared.Value;
        }

        private static JobServiceHost Start()
        {
            Directory.CreateDirectory(Data);
            // The folder is removed at process exit rather than per fixture, because the domain,
            // which is never unloaded, keeps using it until then.
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try { Directory.Delete(Data, true); } catch (IOException) { }
            };
            // The new domain loads the service's assemblies and config from the test output
            // folder.
            var setup = new AppDomainSetup { ApplicationBase = Here, ConfigurationFile = Path.Combine(Here, "WSJobService.exe.config") };
            var domain = AppDomain.CreateDomain("WSJobService", null, setup);
            // Connection strings that use |DataDirectory| in the service's domain resolve into
            // Data through this value.
            domain.SetData("DataDirectory", Data);
            // The host is created inside the new domain and comes back as a proxy, since it
            // derives from MarshalByRefObject.
            var host = (JobServiceHost)domain.CreateInstanceAndUnwrap(typeof(JobServiceHost).Assembly.FullName, typeof(JobServiceHost).FullName);
            host.Start();
            return host;
        }

        /// <summary>
        /// Names a SQLite file in the shared data folder, with foreign key enforcement turned on.
        /// </summary>
        public string Db(string name) => "Data Source=" + Path.Combine(DataDir, name) + ";Foreign Keys=True";
    }

    public class JobServiceTests : IClassFixture<JobServiceFixture>
    {
        private readonly JobServiceFixture _f;

        public JobServiceTests(JobServiceFixture fixture)
        {
            _f = fixture;
        }

        private static string NewToken() => Guid.NewGuid().ToString("N");

        /// <summary>
        /// FileSize 100 and WCXFRecordCount 2 are what the queue status test reads back as its
        /// totals.
        /// </summary>
        private static WSJobInfoRequest Job(string token, string mainDb, string path) => new WSJobInfoRequest
        {
            Token = new WSToken(token),
            JobInfo = new WSJobInfo { Token = token, AccountGuid = Guid.NewGuid(), MainDBConnectionString = mainDb, WCXFFilePath = path, FileSize = 100, WCXFRecordCount = 2 }
        };

        private static WSADImportTask AdTask() => new WSADImportTask { Host = "127.0.0.1", Port = 389, Account = "admin", Password = "secret", BaseDN = "dc=example,dc=org" };

        private static void WriteProgram(string path, string script)
        {
            // The shebang line and chmod +x let the service start the script as a program, and
            // waiting for chmod makes sure the file is executable before the test goes on.
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        [Fact]
        public void HelloAndAliveAnswerTheClients()
        {
            Assert.True(new WSJobClient.WSJobClient().Alive());
            Assert.True(new WSADClient().IsAvailable());
            Assert.True(bool.Parse(new WSServiceClient().Hello()));
        }

        [Fact]
        public void RegisterKeepsTheServerAndRefusesMissingConnections()
        {
            var guid = Guid.NewGuid();
            var info = new WSServerInfo(guid) { MainDbConnection = _f.Db("reg-main.db"), SessionDbConnection = _f.Db("reg-session.db") };
            Assert.True(new WSServiceClient().RegisterServer(info));
            Assert.Equal(info.MainDbConnection, _f.Host.RegisteredMainDb(guid.ToString("N")));

            info.SessionDbConnection = null;
            // The same server info without a session connection is refused.
            Assert.False(new WSServiceClient().RegisterServer(info));
        }

        // 027's start (Global.asax) registers its databases at the local job service.
        [Fact]
        public void WebServiceRegistersItsDatabasesAtItsStart()
        {
            WCCDbContext.SetMigration();
            using (var folder = new DataFolder().Initialize<WCCDbContext>())
            {
                // With the temporary database in place, the server Guid read from it must map to a
                // main connection inside that folder.
                WCWebService.RegisterService.RegisterToLocalService();
                string guid;
                using (var db = new WCCDbContext())
                {
                    guid = new DbInfoRepository(db).DBServerGuid.ToString("N");
                }
                Assert.StartsWith("Data Source=" + folder.Path + "/", _f.Host.RegisteredMainDb(guid));
            }
        }

        [Fact]
        public void EnqueuedJobShowsInQueueStatusAndItsSummaryReachesTheServerDatabase()
        {
            _f.Host.ClearJobs();
            string token = NewToken(), main = _f.Db("job-main.db");
            _f.Host.AddMainTask(main, token, "/nowhere.wcxf", false);
            var client = new WSJobClient.WSJobClient();

            Assert.True(client.AddTaskInQueue(Job(token, main, "/nowhere.wcxf")).Success);
            // Two requests with the same token leave one job in the queue, so the totals count it
            // once: 100 bytes and 2 records.
            Assert.True(client.AddTaskInQueue(Job(token, main, "/nowhere.wcxf")).Success);
            var status = client.QueryJobQueueStatus();
            Assert.Equal(1, status.InQueueTask);
            Assert.Equal(100, status.AllFileSize);
            Assert.Equal(2, status.AllRecordCount);

            Assert.True(client.AddTaskSummary(new WSJobSummary { Token = token, SuccessCount = 2, FailedCount = 1, TotalCount = 3 }));
            // The summary reaches the server's task record while its status stays Prepare, and the
            // third part stays empty because no result is set yet.
            Assert.Equal((int)TTTaskStatus.Prepare + "|2/1/3|", _f.Host.MainTask(main, token));
        }

        [Fact]
        public void EnqueueAndSummaryRefuseBadRequests()
        {
            var client = new WSJobClient.WSJobClient();
            // A null WCXF path is refused as InvalidRequestParameter.
            var result = client.AddTaskInQueue(Job(NewToken(), _f.Db("bad.db"), null));
            Assert.False(result.Success);
            Assert.Equal(WSJobRetCode.InvalidRequestParameter, result.RetCode);
            // A summary for a token with no task is refused.
            Assert.False(client.AddTaskSummary(new WSJobSummary { Token = NewToken() }));
        }

        [Fact]
        public void AdImportTaskIsAddedQueriedAndUpdated()
        {
            var client = new WSADClient();
            string token = client.AddImportTask(AdTask());
            Assert.NotEmpty(token);
            // A new AD task gets a token and starts InQueue.
            Assert.Equal(WSADTaskStatus.InQueue, client.QueryResult(token).QueueStatus);

            // The progress update of 3 of 10 is read back through QueryResult.
            Assert.True(client.UpdateStatus(token, new WSADImportStatus { Current = 3, Total = 10 }));
            var result = client.QueryResult(token);
            Assert.Equal(3, result.Status.Current);
            Assert.Equal(10, result.Status.Total);

            var v2 = new WSADImportTaskV2 { Host = "127.0.0.1", Account = "admin" };
            v2.sAMAccountNameList.Add("alice");
            Assert.NotEmpty(client.AddImportTaskV2(v2));
        }

        [Fact]
        public void AdImportRefusesAWrongCheckCodeAndUnknownTokens()
        {
            using (var http = new HttpClient())
            {
                // Posting directly lets the test send a wrong CheckCode; the service refuses it
                // and returns no token.
                var request = new WSADImportTaskRequest { Info = AdTask().EncodeTo(), CheckCode = "wrong" };
                var result = http.PostAsJsonAsync("http://localhost:38360/api/ad/add", request).Result.Content.ReadAsAsync<WSTokenResult>().Result;
                Assert.False(result.Success);
                Assert.Null(result.Token);
            }
            var client = new WSADClient();
            // Unknown tokens report NotFound, and updating them returns false.
            Assert.Equal(WSADTaskStatus.NotFound, client.QueryResult(NewToken()).QueueStatus);
            Assert.False(client.UpdateStatus(NewToken(), new WSADImportStatus()));
        }

        [Fact]
        public void RegularCleanerRemovesExpiredTasksAndSessionsOfARegisteredServer()
        {
            string main = _f.Db("clean-main.db"), session = _f.Db("clean-session.db"), file = Path.Combine(_f.DataDir, "old.wcxf");
            string expired = NewToken(), current = NewToken();
            File.WriteAllText(file, "wcxf");
            _f.Host.AddMainTask(main, expired, file, true);
            // The current task points at a file that was never written, so only the expired task's
            // file can show deletion.
            _f.Host.AddMainTask(main, current, file + ".new", false);
            _f.Host.AddSession(session, expired, true);
            _f.Host.AddSession(session, current, false);
            // Registering the server hands the cleaner these two databases.
            Assert.True(new WSServiceClient().RegisterServer(new WSServerInfo(Guid.NewGuid()) { MainDbConnection = main, SessionDbConnection = session }));

            _f.Host.RunCleaner();

            // The expired task is gone together with its WCXF file, while the current task and
            // session remain.
            Assert.Equal("", _f.Host.MainTask(main, expired));
            Assert.False(File.Exists(file));
            Assert.NotEqual("", _f.Host.MainTask(main, current));
            Assert.False(_f.Host.SessionExists(session, expired));
            Assert.True(_f.Host.SessionExists(session, current));
        }

        [Fact]
        public void WcxfWorkerWaitsWhileItsProgramsAreMissing()
        {
            _f.Host.ClearJobs();
            string token = NewToken();
            new WSJobClient.WSJobClient().AddTaskInQueue(Job(token, _f.Db("wait-main.db"), "/nowhere.wcxf"));

            var watch = Stopwatch.StartNew();
            _f.Host.RunWcxfWorker();

            // With no importer programs present, the worker is expected to take at least 29
            // seconds and to leave the job InQueue.
            Assert.True(watch.ElapsedMilliseconds >= 29000);
            Assert.Equal((int)TTTaskInQueueStatus.InQueue, _f.Host.JobStatus(token));
        }

        [Fact]
        public void WcxfWorkerRunsTheJobAndRecordsItsResult()
        {
            _f.Host.ClearJobs();
            // The importer is looked for in a shell folder beside the test assemblies, and the
            // helper files are copied there, overwriting, when they exist.
            string shell = Path.Combine(JobServiceFixture.Here, "shell"), importer = Path.Combine(shell, "PPWcxf2Wcc.exe");
            Directory.CreateDirectory(shell);
            try
            {
                foreach (string name in new[] { "PPSaveRun.exe", "PPSaveRun.exe.config", "libkernel32.so" })
                {
                    if (File.Exists(Path.Combine(JobServiceFixture.Here, name)))
                        File.Copy(Path.Combine(JobServiceFixture.Here, name), Path.Combine(shell, name), true);
                }
                string main = _f.Db("run-main.db"), done = NewToken(), failed = NewToken();
                string doneFile = Path.Combine(_f.DataDir, "done.wcxf"), failedFile = Path.Combine(_f.DataDir, "failed.wcxf");
                File.WriteAllText(doneFile, "wcxf");
                File.WriteAllText(failedFile, "wcxf");
                var client = new WSJobClient.WSJobClient();

                // A script that exits 1 leaves the task Done with result True/1 and no message,
                // removes its queue entry and deletes its WCXF file.
                WriteProgram(importer, "echo imported; exit 1");
                _f.Host.AddMainTask(main, done, doneFile, false);
                client.AddTaskInQueue(Job(done, main, doneFile));
                _f.Host.RunWcxfWorker();
                Assert.Equal((int)TTTaskStatus.Done + "||True/1/", _f.Host.MainTask(main, done));
                Assert.Equal(-1, _f.Host.JobStatus(done));
                Assert.False(File.Exists(doneFile));

                // Exit 249 is recorded as Error with exit code -7 and the message "Failed to
                // import wcxf.", and the WCXF file is kept.
                WriteProgram(importer, "echo failed; exit 249");
                _f.Host.AddMainTask(main, failed, failedFile, false);
                client.AddTaskInQueue(Job(failed, main, failedFile));
                _f.Host.RunWcxfWorker();
                Assert.Equal((int)TTTaskStatus.Error + "||False/-7/Failed to import wcxf.", _f.Host.MainTask(main, failed));
                Assert.True(File.Exists(failedFile));
            }
            finally
            {
                // The folder is removed even when an assertion fails, so later runs find no
                // leftover importer.
                Directory.Delete(shell, true);
            }
        }

        [Fact]
        public void AdWorkerMarksTasksByTheImportersExitCode()
        {
            _f.Host.ClearJobs();
            string ad = Path.Combine(JobServiceFixture.Here, "ad"), importer = Path.Combine(ad, "TTaskADImporter.exe");
            Directory.CreateDirectory(ad);
            try
            {
                var client = new WSADClient();
                // Here exit 0 gives Completed and exit 1 gives Error, unlike the WCXF worker, for
                // which exit 1 was recorded as success.
                WriteProgram(importer, "exit 0");
                string done = client.AddImportTask(AdTask());
                _f.Host.RunAdWorker();
                Assert.Equal(WSADTaskStatus.Completed, client.QueryResult(done).QueueStatus);

                WriteProgram(importer, "exit 1");
                string failed = client.AddImportTask(AdTask());
                _f.Host.RunAdWorker();
                Assert.Equal(WSADTaskStatus.Error, client.QueryResult(failed).QueueStatus);
            }
            finally
            {
                Directory.Delete(ad, true);
            }
        }
    }
}
