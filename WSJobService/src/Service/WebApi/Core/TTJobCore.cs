/*
 * Implements the job endpoints over the queue database: counting queued tasks and file statistics,
 * enqueuing a job under a token, and recording a job's import summary. The summary takes two
 * steps. First the job is found in the queue by token to get its WSJobInfo, then the counts are
 * written to the main database named by that job's connection string.
 */
using System.Linq;
using System.Reflection;
using WSJobService.Model;
using WSJobService.Model.Helper;
using log4net;
using TTTaskStore;

namespace WSJobService.Service.WebApi.Core
{
    internal sealed class TTJobCore
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void GetJobQueueStatus(WSQueueStatusResult result)
        {
            using (var db = new TTTaskDbContext())
            {
                var coord = new TTTaskDbHelper(db);

                result.InQueueTask = coord.GetQueueTaskCount();
  
                // Statistics
                long total_size = 0, total_count = 0;
                coord.GetFileSizeAndWCXFRecordCount(out total_size, out total_count);

                result.AllFileSize = total_size;
                result.AllRecordCount = total_count;


                result.Done("");
            }
        }

        public void AddToJobQueue(WSJobInfoRequest request, WSResult result)
        {
            using (var db = new TTTaskDbContext())
            {
                string token = request.Token.Token;
                var job_co = new TTTaskDbHelper(db);
                job_co.AddJobInQueue(token, request.JobInfo);
            }

            // Done is set only after AddJobInQueue returns; its exceptions reach the controller,
            // which reports a failed result.
            result.Done("");
        }

        public void AddTaskSummary(WSJobSummary summary, WSResult result)
        {
            string token = summary.Token;
            WSJobInfo jobInfo = null;

            using (var db = new TTTaskDbContext())
            {
                var coord = new TTTaskDbHelper(db);

                var task = coord.GetTaskByToken(token);
                if (task == null)
                {
                    result.Failed(WSJobRetCode.Error, "No this job in queue.");
                    return;
                }

                // The queue context is closed before the main database is opened, so the two
                // connections never overlap.
                jobInfo = task.GetJobInfo();
            }

            // A queue row whose job info cannot be read back fails here rather than writing a
            // summary.
            if(jobInfo == null)
            {
                result.Failed(WSJobRetCode.Error, "Failed to get job info from queue.");
                return;
            }

            string db_connstr = jobInfo.MainDBConnectionString;
            using (var tmp = new TTTaskInfoCoordinator(db_connstr))
            {
                tmp.UpdateWCXFSummary(token, summary.SuccessCount, summary.FailedCount, summary.TotalCount);
            }

            result.Done("");
        }
    }
}
