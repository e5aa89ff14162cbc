/*
 * Runs inside the job service's application domain and gives the tests, which call it across the
 * domain boundary, access to the service's API host, its workers and its task, server and session
 * databases. Start and Stop drive one ApiService held in a field, so Stop needs an earlier Start.
 * The worker methods call the cleaner's and the two importers' work methods on the calling thread.
 * The query methods open a context per call and return strings, ints and bools, which cross the
 * boundary by value.
 */
using System;
using System.Data.Entity;
using System.Linq;
using TTCustomSessionStore.Models;
using TTTaskStore;
using TTTaskStore.ApiModel;
using WSJobService.Model;
using WSJobService.Service;
using WSJobService.Service.Tasks;

namespace Tests.Jobs
{
    /// <summary>
    /// The job service's own parts, run in an application domain that has the service's config
    /// (WSJobService.exe.config) with its data folder in a temporary directory.
    /// </summary>
    public sealed class JobServiceHost : MarshalByRefObject
    {
        private ApiService _api;

        public override object InitializeLifetimeService()
        {
            // Returning null gives the remote object an unlimited lease, so the fixture's
            // long-lived proxy is not disconnected when the default lease runs out.
            return null;
        }

        public void Start()
        {
            _api = new ApiService();
            _api.Start();
        }

        public void Stop()
        {
            _api.Stop();
        }

        public void RunCleaner()
        {
            new TRegularCleaner().DoWork();
        }

        public void RunWcxfWorker()
        {
            new TWCXFImporter().DoPickAndImport();
        }

        public void RunAdWorker()
        {
            new TTADAccountImporter().DoPickAndImport();
        }

        /// <summary>Status of a queued WCXF job, or -1 when it is not in the job database.</summary>
        public int JobStatus(string token)
        {
            using (var db = new TTTaskDbContext())
            {
                var task = new TTTaskDbHelper(db).GetTaskByToken(token);
                // The cast returns the status as a plain number, which the tests compare with
                // casts of TTTaskInQueueStatus.
                return task == null ? -1 : (int)task.Status;
            }
        }

        public void ClearJobs()
        {
            using (var db = new TTTaskDbContext())
            {
                var helper = new TTTaskDbHelper(db);
                // Tokens are copied to a list first so that removals do not run while the query
                // over TaskSet is still being read; TaskV2Set is then emptied in one RemoveRange
                // and a single SaveChanges.
                foreach (string token in db.TaskSet.Select(t => t.Token).ToList())
                {
                    helper.RemoveTask(token);
                }
                db.TaskV2Set.RemoveRange(db.TaskV2Set);
                db.SaveChanges();
            }
        }

        public string RegisteredMainDb(string serverGuid)
        {
            using (var db = new TTTaskDbContext())
            {
                var info = new TTTaskDbHelper(db).GetServerInfo(serverGuid);
                // Null when no server info is stored for that Guid.
                return info == null ? null : info.MainDbConnection;
            }
        }

        /// <summary>Adds a WCXF task to a server's database as 027 does at api/file/begin.</summary>
        public void AddMainTask(string connStr, string token, string wcxfPath, bool expired)
        {
            using (var coord = new TTTaskInfoCoordinator(connStr))
            {
                coord.AddWCXFTask(token, new TAWcxfImportTaskInfo { Token = token, WCXFFilePath = wcxfPath, MainDBConnectionString = connStr });
                // An expired task gets an expiry one day in the past, saved through the
                // coordinator's context, which the regular cleaner test relies on to remove it.
                if (expired)
                {
                    coord.GetTaskByToken(token).ExpiredTimeUTC = DateTime.UtcNow.AddDays(-1);
                    coord.Context.SaveChanges();
                }
            }
        }

        public void AddSession(string connStr, string sessionId, bool expired)
        {
            using (var db = new TTSessionDbContext(Database.DefaultConnectionFactory.CreateConnection(connStr)))
            {
                // The record is created now and expires one day later, or one day earlier when
                // expired is set.
                db.SessionSet.Add(new TTSessionRecord { SessionId = sessionId, CreatedTimeUTC = DateTime.UtcNow, ExpireDateTimeUTC = DateTime.UtcNow.AddDays(expired ? -1 : 1) });
                db.SaveChanges();
            }
        }

        public bool SessionExists(string connStr, string sessionId)
        {
            using (var db = new TTSessionDbContext(Database.DefaultConnectionFactory.CreateConnection(connStr)))
            {
                return db.SessionSet.Any(s => s.SessionId == sessionId);
            }
        }

        /// <summary>Status, summary and execute result of a task in a server's database ("" when gone).</summary>
        public string MainTask(string connStr, string token)
        {
            using (var coord = new TTTaskInfoCoordinator(connStr))
            {
                var task = coord.GetTaskByToken(token);
                if (task == null)
                {
                    return "";
                }
                var sum = task.TaskSummary;
                var res = task.TaskResult;
                // Joins status, summary and result with a bar and leaves a part empty when it is
                // null; for example, summary counts 2, 1 and 3 with no result give
                // "<status>|2/1/3|".
                return string.Format("{0}|{1}|{2}", (int)task.Status,
                    sum == null ? "" : sum.SuccessCount + "/" + sum.FailedCount + "/" + sum.AllCount,
                    res == null ? "" : res.Success + "/" + res.ExitCode + "/" + res.ErrorMessage);
            }
        }
    }
}
