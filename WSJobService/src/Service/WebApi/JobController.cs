/*
 * Exposes the job queue endpoints under api/job: enqueue, alive, queue_status and job_summary, all
 * POST. Each action fills a fresh result object, delegating to TTJobCore where work is needed, and
 * turns any exception into a failed result instead of an HTTP error.
 */
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using WSJobService.Model;
using log4net;

namespace WSJobService.Service.WebApi
{
    [RoutePrefix("api/job")]
    public class JobController : ApiController
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public JobController()
        {
        }

        [Route("enqueue")]
        [HttpPost]
        public WSResult Enqueue([FromBody]WSJobInfoRequest request)
        {
            WSResult result = new WSResult();

            // A missing body or parameters rejected by IsValidParameters return
            // InvalidRequestParameter before any database work.
            if (request == null || !request.IsValidParameters())
            {
                result.Failed(WSJobRetCode.InvalidRequestParameter, "Invalid request parameter.");

                return result;
            }

            try
            {
                var core = new WebApi.Core.TTJobCore();
                core.AddToJobQueue(request, result);
                
                return result;
            }
            catch (System.Exception ex)
            {
                result.Failed(ex);

                return result;
            }
        }

        [Route("alive")]
        [HttpPost]
        public WSResult Alive()
        {
            WSResult result = new WSResult();
            result.Done("");
            
            return result;
        }

        [Route("queue_status")]
        [HttpPost]
        public WSQueueStatusResult QueueStatus()
        {
            WSQueueStatusResult result = new WSQueueStatusResult();
            try
            {
                var core = new WebApi.Core.TTJobCore();
                core.GetJobQueueStatus(result);
                
                return result;
            }
            catch(System.Exception ex)
            {
                result.Failed(ex);
                return result;
            }
        }

        [Route("job_summary")]
        [HttpPost]
        public WSResult AddTaskSummary(WSJobSummary request)
        {
            WSResult result = new WSResult();
            try
            {
                var core = new WebApi.Core.TTJobCore();
                core.AddTaskSummary(request, result);

                return result;
            }
            catch (System.Exception ex)
            {
                result.Failed(ex);
                return result;
            }
        }
    }
}
