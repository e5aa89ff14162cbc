/*
 * Exposes the AD import endpoints under api/ad: a GET hello check that always returns true, and
 * POST calls to add a task, add an account-list task, query a task by token and update its status.
 * Each action creates a TTADCore, passes it a fresh result object and returns that object. Any
 * exception, including one from a null request body, is turned into a failed result by
 * result.Failed rather than an HTTP error.
 */
using System.Net.Http;
using System.Web.Http;
using WSJobService.Model;
using WSJobService.Model.ADImport;

namespace WSJobService.Service.WebApi
{
    [RoutePrefix("api/ad")]
    public class ADController : ApiController
    {
        [Route("hello")]
        [HttpGet]
        public bool Hello()
        {
            return true;
        }

        [HttpPost]
        [Route("add")]
        public WSTokenResult AddImportTask(WSADImportTaskRequest request)
        {
            WSTokenResult result = new WSTokenResult();

            try
            {
                var core = new WebApi.Core.TTADCore();
                // The ADServer type makes TTADCore decode Info as WSADImportTask and store the
                // task as ADImport.
                core.AddTask(request, result, WebApi.Core.TTADCore.ADTaskType.ADServer);
                
                return result;
            }
            catch (System.Exception ex)
            {
                result.Failed(ex);
                return result;
            }
        }

        [Route("add_v2")]
        [HttpPost]
        public WSTokenResult AddImportAccountTask(WSADImportTaskRequest request)
        {
            WSTokenResult result = new WSTokenResult();

            try
            {
                var core = new WebApi.Core.TTADCore();
                // Same as add, but Info is decoded as WSADImportTaskV2 and stored as
                // ADImport_WithAccountList.
                core.AddTask(request, result, WebApi.Core.TTADCore.ADTaskType.ADServer_AccountList);

                return result;
            }
            catch (System.Exception ex)
            {
                result.Failed(ex);
                return result;
            }
        }

        [Route("query")]
        [HttpPost]
        public WSADImportStatusResult QueryResult(WSToken token)
        {
            WSADImportStatusResult result = new WSADImportStatusResult();
            try
            {
                var core = new WebApi.Core.TTADCore();
                core.QueryResult(token, result);

                return result;
            }
            catch(System.Exception ex)
            {
                result.Failed(ex);
                return result;
            }
        }

        [HttpPost]
        [Route("update")]
        public WSResult UpdateStatus(WSADImportUpdateStatusRequest request)
        {
            WSResult result = new WSResult();
            try
            {
                var core = new WebApi.Core.TTADCore();
                // Replaces the stored import status for the token; the queue status is not
                // changed.
                core.UpdateStatus(request, result);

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
