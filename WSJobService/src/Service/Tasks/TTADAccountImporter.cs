/*
 * Runs Active Directory import jobs that are queued as V2 tasks. Each call first deletes finished
 * import tasks whose expiry lies more than ten days in the past. It then takes the oldest queued
 * task of each of the two import types and runs it. The status goes to Processing, and the task
 * info is encoded to a string and passed, with the task's token and type, to an external importer
 * executable. An exit code of 0 marks the task Done and any other code marks it Failed. Each step
 * opens its own short-lived context, and each call runs at most one task of each type.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using WSJobService.Model;
using WSJobService.Model.ADImport;
using System.Web;

namespace WSJobService.Service.Tasks
{
    internal sealed class TTADAccountImporter
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public void DoPickAndImport()
        {
            this.CleanOldTasks();
            this._PickAndImport();
            this._PickAndImportV2();
        }

        private void _PickAndImport()
        {
            string token = null;
            WSADImportTask task = null;
            bool bGotTask = this.PickJob(out token, out task);

            if (!bGotTask)
            {
                return;
            }
            log.Info("Execute AD Import task.");

            this.UpdateTaskStatus(token, TTTaskInQueueStatus.Processing);

            int ret = this.Execute(token, task.EncodeTo(), (int)TTTaskV2ClassType.ADImport);

            // Only exit code 0 counts as success; any other value, negative ones included, marks
            // the task Failed.
            this.UpdateTaskStatus(token, (ret == 0 ? TTTaskInQueueStatus.Done : TTTaskInQueueStatus.Failed));
        }

        private void _PickAndImportV2()
        {
            string token = null;
            WSADImportTaskV2 task = null;
            bool bGotTask = this.PickJobV2(out token, out task);

            if (!bGotTask)
            {
                return;
            }
            log.Info("Execute AD Import task.");

            this.UpdateTaskStatus(token, TTTaskInQueueStatus.Processing);

            // The V2 task is encoded by its own EncodeTo override, and the type argument 2
            // tells the importer which format it gets.
            int ret = this.Execute(token, task.EncodeTo(), (int)TTTaskV2ClassType.ADImport_WithAccountList);

            this.UpdateTaskStatus(token, (ret == 0 ? TTTaskInQueueStatus.Done : TTTaskInQueueStatus.Failed));
        }

        private void CleanOldTasks()
        {
            using (TTTaskDbContext dbContext = new TTTaskDbContext())
            {
                // checkTime is midnight UTC ten days back: at 15:00 on day 20 it is 00:00 on day
                // 10. A task finished on day 0 expires on day 7 and is removed only from day 18.
                var checkTime = DateTime.UtcNow.AddDays(-10).Date;
                // The filter uses _taskType because TaskType is not mapped. Queued tasks are kept
                // whatever their expiry, and so are tasks with no expiry at all.
                var ls = dbContext.TaskV2Set.Where(t => 
                                                        (t._taskType == (int)TTTaskV2ClassType.ADImport || t._taskType == (int)TTTaskV2ClassType.ADImport_WithAccountList)
                                                        &&
                                                        t.Status != TTTaskInQueueStatus.InQueue
                                                        &&
                                                        (t.ExpiredTimeUTC != null && t.ExpiredTimeUTC < checkTime)
                                                    ).ToList();
                if (ls == null || (ls.Any() == false)) return;

                dbContext.TaskV2Set.RemoveRange(ls);
                dbContext.SaveChanges();
            }
        }

        private void UpdateTaskStatus(string taskToken, TTTaskInQueueStatus status)
        {
            using (TTTaskDbContext dbContext = new TTTaskDbContext())
            {
                // An unknown token leaves the method without any change or error.
                var task = dbContext.TaskV2Set.SingleOrDefault(obj => obj.Token.Equals(taskToken));
                if (task == null) return;
                task.Status = status;

                var now = DateTime.UtcNow;
                // Processing stamps the execution time and sets a two-day expiry. Any other status
                // moves the expiry to seven days from now and leaves ExecutedTimeUTC as it was.
                if (status == TTTaskInQueueStatus.Processing)
                {
                    task.ExecutedTimeUTC = now;
                    task.ExpiredTimeUTC = now.AddDays(2);
                }
                else
                {
                    task.ExpiredTimeUTC = now.AddDays(7);
                }

                dbContext.SaveChanges();
            }
        }

        bool PickJob(out string token, out WSADImportTask task)
        {
            token = string.Empty;
            task = null;
            using (var dbContext = new TTTaskDbContext())
            {

                // Among queued tasks of the plain import type, the oldest by creation time is
                // taken first.
                var taskV2 = dbContext.TaskV2Set.Where(t 
                                                        => 
                                                        t._taskType == (int)TTTaskV2ClassType.ADImport 
                                                        && 
                                                        t.Status == TTTaskInQueueStatus.InQueue
                                                      ).OrderBy(t => t.CreatedTimeUTC).FirstOrDefault();

                if (taskV2 == null) return false;

                token = taskV2.Token;
                task = taskV2.GetTaskInfo<WSADImportTask>();
            }
            return true;
        }

        bool PickJobV2(out string token, out WSADImportTaskV2 taskV2)
        {
            token = string.Empty;
            taskV2 = null;
            using (var dbContext = new TTTaskDbContext())
            {

                // Same selection as PickJob, for the account-list import type.
                var taskV2_ = dbContext.TaskV2Set.Where(t
                                                        =>
                                                        t._taskType == (int)TTTaskV2ClassType.ADImport_WithAccountList
                                                        &&
                                                        t.Status == TTTaskInQueueStatus.InQueue
                                                      ).OrderBy(t => t.CreatedTimeUTC).FirstOrDefault();

                if (taskV2_ == null) return false;

                token =  taskV2_.Token;
                taskV2 = taskV2_.GetTaskInfo<WSADImportTaskV2>();
            }
            return true;
        }

        int Execute(string token, string taskArgs, int taskType)
        {
            string path = Util.GetShellPath("ad", "TTaskADImporter.exe");

            // The three arguments are passed in a fixed order, token, encoded task and type
            // number, and each is quoted separately.
            string args = string.Format("{0} {1} {2}",
                                            QuoteArgument(token), QuoteArgument(taskArgs), QuoteArgument(taskType));

            return Util.ShellExecute(path, args);

        }

        /// <summary>
        /// Wraps a value in double quotes so the Windows command-line parser reads it back as a
        /// single argument. Backslashes in front of a quote are doubled and the quote is escaped,
        /// so say "hi" becomes "say \"hi\"". Trailing backslashes are doubled so they do not escape
        /// the closing quote, so C:\dir\ becomes "C:\dir\\". A null value becomes "".
        /// </summary>
        private static string QuoteArgument(object value)
        {
            string text = value == null ? string.Empty : value.ToString();
            string escaped = Regex.Replace(text, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
