/*
 * Handles one step of a polling import loop. It takes a job from the local task queue, runs
 * PPSaveRun.exe from the application's shell folder to launch PPWcxf2Wcc.exe on the serialized
 * job, and records the outcome. Two stores are used: the queue database through TTTaskDbContext
 * and TTTaskDbHelper, and the main database named by each job's connection string through
 * TTTaskInfoCoordinator. A job is marked Processing in both before the tool runs. Afterwards the
 * main database gets Done or Error with the exit code and a mapped message, and only a successful
 * job has its queue row and file deleted.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using WSJobService.Model;
using TTTaskStore;
using TTTaskStore.Models;
using System.IO;
using System.Text;
using WSJobService.Model.Helper;
using TTTaskDbContext = WSJobService.Model.TTTaskDbContext;

namespace WSJobService.Service.Tasks
{
    internal sealed class TWCXFImporter
    {
        public TWCXFImporter()
        {
        }

        /// <summary>
        /// Returns true only when both PPSaveRun.exe and PPWcxf2Wcc.exe exist under the shell
        /// subfolder of the application base directory; the first missing one returns false at
        /// once.
        /// </summary>
        private bool IsShellReady()
        {
            string shellPath = GetShellPath("shell", "PPSaveRun.exe");
            bool bExist = File.Exists(shellPath);
            if (!bExist)
            {
                return false;
            }

            shellPath = GetShellPath("shell", "PPWcxf2Wcc.exe");
            bExist = File.Exists(shellPath);
            if (!bExist)
            {
                return false;
            }

            return bExist;
        }

        private string GetShellPath(string subDirName, string cmdName)
        {
            return Util.GetShellPath(subDirName, cmdName);
        }

        /// <summary>
        /// Builds the command line for PPSaveRun.exe from three parts: the quoted path of
        /// PPWcxf2Wcc.exe, the serialized job quoted by QuoteArgument, and the number 120000. It
        /// then blocks until PPSaveRun.exe exits and returns its exit code.
        /// </summary>
        private int ExecuteTask(WSJobInfo jobInfo)
        {
            string PPSaveRun_PATH = GetShellPath("shell", "PPSaveRun.exe");
            string PPWcxf2Wcc_path = GetShellPath("shell", "PPWcxf2Wcc.exe");

            string argv1 = jobInfo.SerializeTo();
            string argv2 = "120000";   // 2 mins
            string shell_arg = string.Format("\"{0}\" {1} {2}", PPWcxf2Wcc_path, QuoteArgument(argv1), argv2);
            return Util.ShellExecute(PPSaveRun_PATH, shell_arg);
        }

        /// <summary>
        /// Quotes one argument so a Windows command-line parser reads it back unchanged.
        /// Backslashes before a quote are doubled plus one, kept as they are before other
        /// characters, and doubled before the closing quote. For example a\"b becomes "a\\\"b" and
        /// x\ becomes "x\\". Null or empty input yields two quote characters.
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            if (string.IsNullOrEmpty(arg))
            {
                return "\"\"";
            }

            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }

                backslashes = 0;
                sb.Append(c);
            }

            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Writes the WCXF status for the job's Token into the main database named by the job's own
        /// connection string, opening and disposing a coordinator per call.
        /// </summary>
        private void UpdateTaskStatus(WSJobInfo jobInfo, TTTaskStatus status)
        {
            string db_connstr = jobInfo.MainDBConnectionString;
            string guid = jobInfo.Token;
            using (var tmp = new TTTaskInfoCoordinator(db_connstr))
            {
                tmp.UpdateWCXFTaskStatus(guid, status);
            }
        }

        private void UpdateExecuteResult(WSJobInfo jobInfo, bool success, int exit_code, string errorMessage)
        {
            string db_connstr = jobInfo.MainDBConnectionString;
            string guid = jobInfo.Token;
            using (var tmp = new TTTaskInfoCoordinator(db_connstr))
            {
                tmp.AddWCXFExecuteResult(guid, success, exit_code, errorMessage);
            }
        }

        private WSJobInfo PickOneJob()
        {
            WSJobInfo jobInfo = null;
            using (var tmp = new TTTaskDbContext())
            {
                var coord = new TTTaskDbHelper(tmp);
                var task = coord.PickOneJob();
                if (task != null)
                {
                    jobInfo = task.GetJobInfo();
                }
            }

            return jobInfo;
        }

        // Update task status to processing
        private void SetJobInProcessing(string token)
        {
            using (var tmp = new TTTaskDbContext())
            {
                var coord = new TTTaskDbHelper(tmp);
                coord.UpdateStatus(token, TTTaskInQueueStatus.Processing);
            }
        }

        // Update task status to error
        private void SetJobError(string token)
        {
            using (var tmp = new TTTaskDbContext())
            {
                var coord = new TTTaskDbHelper(tmp);
                coord.UpdateStatus(token, TTTaskInQueueStatus.Error);
            }
        }

        private void RemoveJobFromQueue(string token)
        {
            using (var tmp = new TTTaskDbContext())
            {
                var coord = new TTTaskDbHelper(tmp);
                coord.RemoveTask(token);
            }
        }

        private void RemoveJobFile(WSJobInfo jobInfo)
        {
            string file_path = jobInfo.WCXFFilePath;
            File.Delete(file_path);
        }

        /// <summary>
        /// Returns the text mapped to the exit code, or an empty string for any code not in
        /// _msgMap, so unknown failures are recorded with no message.
        /// </summary>
        private string GetErrorMessage(int exit_code)
        {
            if (_msgMap.ContainsKey(exit_code))
            {
                return _msgMap[exit_code];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Meant to be called repeatedly, for example from a WorkerThread; each call handles at
        /// most one job. When the tools are missing or the queue is empty it sleeps SleepInterval,
        /// 30 seconds, before returning, so an idle loop polls at that pace.
        /// </summary>
        public void DoPickAndImport()
        {
            if (!IsShellReady())
            {
                log.Error("The shell cmd is not ready.");
                Thread.Sleep(SleepInterval);

                return;
            }

            WSJobInfo jobInfo = null;
            try
            {
                jobInfo = PickOneJob();
                if (jobInfo == null)
                {
                    Thread.Sleep(SleepInterval);

                    return;
                }

                log.Info("Execute importing");
                log.Info("Job ID: " + jobInfo.Token);
                log.Info("File Path: " + jobInfo.WCXFFilePath);

                // Update status as "processing"
                UpdateTaskStatus(jobInfo, TTTaskStatus.Processing);
                SetJobInProcessing(jobInfo.Token);

                int exit_code = ExecuteTask(jobInfo);
                // Only exit code 1 counts as success; zero and every negative code are failures,
                // e.g. -2 records Error with "WCXF file is not found."
                bool success = exit_code == 1;
                TTTaskStatus taskStatus = success ? TTTaskStatus.Done : TTTaskStatus.Error;
                log.Info("Job done. Exit code: " + exit_code);
                string errorMessage = GetErrorMessage(exit_code);

                UpdateTaskStatus(jobInfo, taskStatus);
                UpdateExecuteResult(jobInfo, success, exit_code, errorMessage);
                // On failure the queue row and WCXF file are kept; only the main database records
                // the Error.
                if (success)
                {
                    // Remove from queue
                    RemoveJobFromQueue(jobInfo.Token);
                    RemoveJobFile(jobInfo);
                }

                // Finish
                log.Debug("Update job status and clean WCXF file.");
            }
            catch (Exception ex)
            {
                log.Error("Failed to import WCXF. Task is cancelled. ", ex);
                // jobInfo is null when PickOneJob itself threw, so there is no job to mark.
                // Otherwise only the main database status is set to Error, and the queue row is
                // not touched.
                if(jobInfo != null)
                {
                    UpdateTaskStatus(jobInfo, TTTaskStatus.Error);
                }
            }
        }

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static Dictionary<int, string> _msgMap = new Dictionary<int, string>
        {
            { 1, "" },
            { -1, "Unknown error" },
            { -11, "WCXFPath is null or empty" },
            { -2, "WCXF file is not found." },
            { -3, "Failed to connect with database." },
            { -4, "Account guid error" },
            { -5, "Invalid wcxf path" },
            { -7, "Failed to import wcxf." },
            { -8, "WCXF imported. But it encounters error." }
        };
        private const int SleepInterval = 30000;

    }
}
