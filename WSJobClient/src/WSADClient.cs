/*
 * Calls the service's api/ad endpoints through the inherited POST and GET helpers, and turns every
 * failure into a logged, plain return value. An import task is posted as its encoded form plus a
 * check code, and the service answers with a token string. QueryResult and UpdateStatus send that
 * token back to read or change the task's status. Callers test for false, an empty string or null
 * rather than catching exceptions.
 */
using System;
using WSJobService.Model;
using WSJobService.Model.ADImport;

namespace WSJobClient
{
    public sealed class WSADClient : WSBaseClient
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public bool IsAvailable()
        {
            try
            {
                // The returned bool is discarded, so the result depends only on whether the call
                // throws, for example when nothing listens on the host URL.
                this.GET<bool>("api/ad/hello");
                return true;
            }
            catch (Exception e)
            {
                log.Error("AD window service is not available.", e);
                return false;
            }
        }

        public string AddImportTask(WSADImportTask task)
        {
            try
            {
                WSADImportTaskRequest request = new WSADImportTaskRequest();
                // Info and CheckCode are both taken from the same task, pairing the encoded
                // payload with its check code.
                request.Info = task.EncodeTo();
                request.CheckCode = task.GetSHA();
                WSTokenResult result = this.POST<WSADImportTaskRequest, WSTokenResult>("api/ad/add", request);
                // A non-success HTTP status makes POST return null, so reading Success throws and
                // the catch returns the empty string as well.
                if (result.Success)
                {
                    return result.Token;
                }
                else
                {
                    log.ErrorFormat("Failed to add task. Msg:{0}, RetCode:{1}.", result.Description, result.RetCode);
                    return string.Empty;
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to add import task.", e);
                return string.Empty;
            }
        }

        public string AddImportTaskV2(WSADImportTaskV2 task)
        {
            try
            {
                WSADImportTaskRequest request = new WSADImportTaskRequest();
                request.Info = task.EncodeTo();
                request.CheckCode = task.GetSHA();
                // Same flow as AddImportTask, but for the V2 task type and the api/ad/add_v2
                // endpoint.
                WSTokenResult result = this.POST<WSADImportTaskRequest, WSTokenResult>("api/ad/add_v2", request);
                if (result.Success)
                {
                    return result.Token;
                }
                else
                {
                    log.ErrorFormat("Failed to add task. Msg:{0}, RetCode:{1}.", result.Description, result.RetCode);
                    return string.Empty;
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to add import task.", e);
                return string.Empty;
            }
        }

        public WSADImportStatusResult QueryResult(string token)
        {
            try
            {
                WSToken query = new WSToken(token);
                // Null comes back both when the call throws and on a non-success status, since
                // POST then returns the default value.
                WSADImportStatusResult result = this.POST<WSToken, WSADImportStatusResult>("api/ad/query", query);
                return result;
            }
            catch (Exception e)
            {
                log.Error("Failed to get any result.", e);
                return null;
            }
        }

        public bool UpdateStatus(string token, WSADImportStatus status)
        {
            WSADImportUpdateStatusRequest request = new WSADImportUpdateStatusRequest();
            request.Token = token;
            request.Status = status;
            try
            {
                WSResult result = this.POST<WSADImportUpdateStatusRequest, WSResult>("api/ad/update", request);
                // As in the add methods, a non-success status leaves result null, so reading
                // Success throws and the catch returns false.
                if (result.Success)
                {
                    return true;
                }
                else
                {
                    log.ErrorFormat("Failed to update status. Msg: {0}, RetCode: {1}.", result.Description, result.RetCode);
                    return false;
                }
            }
            catch (Exception e)
            {
                log.Error("Failed to update status.", e);
                return false;
            }
        }
    }
}
