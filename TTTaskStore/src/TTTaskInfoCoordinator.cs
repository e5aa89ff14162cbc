/*
 * Looks up tasks by token and reads or writes their stored import info, per-entry reports, summary
 * counts, execution result and status. Each write is committed at once with SaveChanges. Most
 * lookups go through GetTaskByToken, and a missing task gives false, null or a silent return
 * instead of an exception. A cleanup pass removes expired tasks together with the file named in
 * their import info. All methods share one context, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Data.Common;
using TTTaskStore.Models;
using TTTaskStore.ApiModel;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using log4net;
using GalreRix;

namespace TTTaskStore
{
    public sealed class TTTaskInfoCoordinator : IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Item key under which AddWCXFTask stores the task info and GetWCXFTaskInfo reads it back.
        /// </summary>
        private const string kTaskWCXFInfoKey = "tt_wcxf_import_task_info";
        private TTTaskDbContext _db;
        /// <summary>
        /// Only the connection-string constructor sets this field; the context owns that
        /// connection.
        /// </summary>
        private DbConnection _dbConn;

        public TTTaskInfoCoordinator(TTTaskDbContext db)
        {
            _db = db;
        }

        public TTTaskInfoCoordinator(string connStr)
        {
            // The context takes ownership of this connection, so disposing _db closes it.
            var dbConn = GetSqlDbConnection(connStr);
            _db = new TTTaskDbContext(dbConn);
            _dbConn = dbConn;
        }

        private DbConnection GetSqlDbConnection(string connStr)
        {
            DbConnectionStringBuilder sqlCsb = new DbConnectionStringBuilder();
            sqlCsb.ConnectionString = connStr;
            // Connect Timeout is in seconds; MultipleActiveResultSets lets a lazy load run while
            // another query's reader is still open on the same connection.
            sqlCsb["Connect Timeout"] = 60;
            sqlCsb["MultipleActiveResultSets"] = true;

            // The configured connection factory gives the provider (SqlClient unless the config names another);
            // the config's DbConfiguration is loaded first, as the context would load it.
            DbConfiguration.LoadConfiguration(typeof(TTTaskDbContext));
            return Database.DefaultConnectionFactory.CreateConnection(sqlCsb.ToString());
        }

        public TTTaskDbContext Context
        {
            get
            {
                return _db;
            }
        }

        //========================================================
        //wccbackstage
        //========================================================
        public TTTask GetTaskByToken(string token)
        {
            if (string.IsNullOrEmpty(token)) {
                return null;
            }

            // Token is unique, so at most one row matches; SingleOrDefault would throw if two did.
            return Context.TaskSet.SingleOrDefault(obj => obj.Token.Equals(token));
        }

        public bool IsTaskExist(string token)
        {
            return Context.TaskSet.Any(obj => obj.Token.Equals(token));
        }

        public TTTaskStatus QueryTaskStatus(string token)
        {
            var task = this.GetTaskByToken(token);
            if (task == null) {
                // An unknown or empty token reports None, the same value a task has before any
                // status is set.
                return TTTaskStatus.None;
            }

            return task.Status;
        }

        public bool AddWCXFTask(string token, TAWcxfImportTaskInfo taskInfo)
        {
            if (string.IsNullOrEmpty(token)) {
                return false;
            }

            // A token that is already in use is refused, not overwritten.
            var task = this.GetTaskByToken(token);
            if (task != null) {
                return false;
            }

            task = new TTTask();
            task.Token = token;
            task.Status = TTTaskStatus.Prepare;
            task.Type = 0; //wcxf task
            // taskInfo must be non-null, because its FileInfo supplies the record count.
            task.RecordCount = taskInfo.FileInfo.WCXFRecordCount;
            // The info is serialized to BSON in a new TTTaskItem, which this SaveChanges inserts
            // together with the task.
            task.SetKeyValue<TAWcxfImportTaskInfo>(kTaskWCXFInfoKey, taskInfo);

            this.Context.TaskSet.Add(task);
            this.Context.SaveChanges();
            return true;
        }

        public TAWcxfImportTaskInfo GetWCXFTaskInfo(string token)
        {
            if (string.IsNullOrEmpty(token)) {
                return null;
            }

            var task = this.GetTaskByToken(token);
            return GetWCXFTaskInfo(task);
        }

        private TAWcxfImportTaskInfo GetWCXFTaskInfo(TTTask task)
        {
            if (task == null) {
                return null;
            }
        
            var taskInfo = task.GetKeyValue<TAWcxfImportTaskInfo>(kTaskWCXFInfoKey);
            return taskInfo;
        }

        public void RemoveWCXFTask(string token)
        {
            var task = this.GetTaskByToken(token);
            if (task == null) {
                return;
            }

            this.RemoveWCXFTask(task, save: true);
        }

        private void RemoveWCXFTask(TTTask task, bool save)
        {
            // Summary and result rows use the task's Id as their key, so both are removed
            // explicitly and unlinked before the task itself is removed.
            if (task.TaskSummary != null) {
                this.Context.TaskSummarySet.Remove(task.TaskSummary);
                task.TaskSummary = null;
            }

			if (task.TaskResult != null) {
				this.Context.TaskResultSet.Remove(task.TaskResult);
				task.TaskResult = null;
			}

            this.Context.TaskSet.Remove(task);
            // Every call shown passes save: true, so each removal is committed on its own.
            if (save) {
                this.Context.SaveChanges();
            }
        }

        public bool UpdateWCXFTaskStatus(string token, TTTaskStatus status)
        {
            var task = this.GetTaskByToken(token);
            if (task == null) {
                return false;
            }

            // Any status may be set here; no order of transitions is checked.
            task.Status = status;
            this.Context.SaveChanges();
            return true;
        }

        public bool GetAllWCXFRecordReport(string token, out List<TTTaskReport> reports)
        {
            reports = null;
            var task = this.GetTaskByToken(token);
            if (task == null) {
                return false;
            }

            // Copies the task's reports into a new list; an existing task with no reports gives an
            // empty list and true.
            reports = task.TaskReportSet.ToList();
            return true;
        }

        public bool GetWCXFSummary(string token, out TTTaskSummary report)
        {
            report = null;
            var task = this.GetTaskByToken(token);
            if (task == null) {
                return false;
            }

            // A true result with a null summary means the task exists but UpdateWCXFSummary has
            // not run for it.
            report = task.TaskSummary;
            return true;
        }

		public TTTaskExecuteResult GetExecuteResult(string token)
		{
			var task = this.GetTaskByToken(token);
			if (task == null) {
				return null;
			}

			// Returns null both for an unknown token and for a task that has no result yet.
			return task.TaskResult;
		}

        //success表示录入是否成功
        public void AddWCXFRecordReport(string token, int index, bool success, TTTaskRetCode retCode = TTTaskRetCode.Success, string errorMessage = null)
        {
            var task = this.GetTaskByToken(token);
            if (task == null) {
                return;
            }

            // Works as an upsert keyed by entry number. For example, reporting index 5 first as
            // failed and then as succeeded leaves one row with Success true.
            var report = task.TaskReportSet.SingleOrDefault(obj => obj.EntryIndex == index);
            if (report == null) {
                report = new TTTaskReport();
                report.EntryIndex = index;
                // The report is added to the task's collection and to the context set, so it is
                // linked and tracked before saving.
                report.TaskId = task.Id;
                task.TaskReportSet.Add(report);
                this.Context.TaskReportSet.Add(report);
            }

            report.Success = success;
            report.RetCode = retCode;
            report.ErrorMessage = errorMessage;
            this.Context.SaveChanges();
        }

        public void UpdateWCXFSummary(string token, int successCount, int failedCount, int allCount)
        {
            var task = this.GetTaskByToken(token);
            if (task == null) {
                return;
            }

            var summary = task.TaskSummary;
            if (summary == null) {
                summary = new TTTaskSummary();
                // The summary uses the task's Id as its primary key, which makes it the task's
                // only summary.
                summary.Id = task.Id;
                task.TaskSummary = summary;
                this.Context.TaskSummarySet.Add(summary);
            }

            // These counts replace the stored values; they are not added to them.
            summary.SuccessCount = successCount;
            summary.FailedCount = failedCount;
            summary.AllCount = allCount;
            this.Context.SaveChanges();
        }

		public void AddWCXFExecuteResult(string token, bool success, int exitCode, string errorMessage)
		{
			var task = this.GetTaskByToken(token);
			if (task == null) {
				return;
			}

			var exeResult = task.TaskResult;
			if (exeResult == null) {
				exeResult = new TTTaskExecuteResult();
				// Uses the same shared-key pattern as the summary, so a second call updates the
				// existing result.
				exeResult.Id = task.Id;
				task.TaskResult = exeResult;
				this.Context.TaskResultSet.Add(exeResult);
			}

			exeResult.Success = success;
			exeResult.ExitCode = exitCode;
			exeResult.ErrorMessage = errorMessage;
			this.Context.SaveChanges();
		}

		//========================================================
		//wccdaemonservice
		//========================================================
        #region "Daemon service access"

        public void CleanOldWCXFTasks()
        {
            log.Info("Begin clean old wcxf tasks.");
            DateTime now = DateTime.UtcNow;
            // ToList loads all expired tasks first, so the loop can delete rows and save without a
            // query still open.
            var oldTasks = Context.TaskSet.Where(t => t.ExpiredTimeUTC < now).ToList();
            if (oldTasks == null || !oldTasks.Any()) {
                return;
            }

            log.Info("Old wcxf tasks count: " + oldTasks.Count());
            foreach (var task in oldTasks) {
                var taskInfo = this.GetWCXFTaskInfo(task);
                if (taskInfo != null) {
                    // The file is deleted before the task row, because its path is known only from
                    // the task's stored info.
                    this.TryDeleteFile(taskInfo.WCXFFilePath);
                }

                // Each task is saved separately, so if one removal fails, the tasks removed before
                // it stay deleted.
                this.RemoveWCXFTask(task, save: true);
            }

            log.Info("End clean old wcxf tasks.");
        }

        private void TryDeleteFile(string path)
        {
            // File.Exists returns false for a null or invalid path, so such paths are skipped
            // without an exception; only errors from the delete itself are logged.
            bool exist = File.Exists(path);
            if (!exist) {
                return;
            }

            try {
                File.Delete(path);
            } catch (Exception ex) {
                log.Error("Failed to delete file.", ex);
            }
        }

        #endregion

        public void Dispose()
        {
            // The connection is released when the context that owns it is disposed. A context
            // passed to the first constructor is disposed here as well.
            _dbConn = null;
            if (_db != null) {
                _db.Dispose();
                _db = null;
            }
        }
    }
}
