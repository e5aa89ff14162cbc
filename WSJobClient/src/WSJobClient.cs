/*
 * Calls the service's api/job endpoints to check liveness, read the queue status, enqueue a job
 * and record a job summary. Each call logs its failures. The bool methods return false and the
 * others return null, which also happens when the service answers with a non-success status.
 */
using System;
using WSJobService.Model;

namespace WSJobClient
{
    public sealed class WSJobClient : WSBaseClient
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public WSJobClient() : base()
        {
        }

        public bool Alive()
        {
            try
            {
                // The null request is posted as a JSON null body. A non-success status gives a
                // null result, so reading Success throws and the method returns false.
                WSJobService.Model.WSResult result = this.POST<string, WSJobService.Model.WSResult>("api/job/alive", null);
                return result.Success;
            }
            catch (Exception e)
            {
                log.Error("Failed to connect with service", e);
                return false;
            }
        }

        public WSQueueStatusResult QueryJobQueueStatus()
        {
            try
            {
                WSQueueStatusResult result = this.POST<string, WSQueueStatusResult>("api/job/queue_status", null);
                return result;
            }
            catch (Exception e)
            {
                log.Error("Failed to query job queue status.", e);
                return null;
            }
        }

        public WSResult AddTaskInQueue(WSJobInfoRequest request)
        {
            try
            {
                // The service's WSResult is returned as it is, so the caller must check both for
                // null and for Success.
                WSResult result = this.POST<WSJobInfoRequest, WSResult>("api/job/enqueue", request);
                return result;
            }
            catch (Exception e)
            {
                log.Error("Failed to add task into queue.", e);
                return null;
            }
        }

        public bool AddTaskSummary(WSJobSummary summary)
        {
            try
            {
                log.Info("[WSJobClient-AddTaskSummary] before POST ");
                WSResult result = this.POST<WSJobSummary, WSResult>("api/job/job_summary", summary);
                return result.Success;
            }
            catch (Exception e)
            {
                log.Error("Failed to add task summary", e);
                return false;
            }
        }
    }
}
