/*
 * Exposes a three-step contact creation flow under api/create: begin yields a token, upload sends
 * data, and commit creates the contact from what was uploaded under the token guid. Each step
 * checks its request for null and IsValidInputParameter, delegates to a fresh WSUploadCore that
 * fills the result, and turns exceptions thrown inside the try into a failed result instead of
 * letting them propagate.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Web;
using System.Web.Http;

using AttributeRouting;
using AttributeRouting.Web.Http;
using WCWebService.Models;
using WCWebService.Models.Base;
using WCWebService.Models.Contact;
using log4net;
using WCWebService.Sessions;
using WCWebService.Core.Contact;
using WCWebService.Custom;

namespace WCWebService.Controllers {
    /// <summary>
    /// API: contact creation
    /// Support multiple file upload
    /// Support resume upload
    /// </summary>
	[RouteArea("api/create")]
    [RequireAuthorize]
    public class CreateController : ApiController {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// client request to create contact file uploaded temp directory
        /// </summary>
        /// <returns>token guid</returns>
        [HttpPost]
        [POST("begin")]
        public WSTokenResult Begin(WSTokenRequest request) {
            // The token guid placed in this result is the value the client later sends to commit
            // as tokenGuid.
            WSTokenResult result = new WSTokenResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSUploadCore core = new WSUploadCore();
                core.DoBegin(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// upload chunk to server temp dierctory
        /// </summary>
        /// <param name="request">upload request</param>
        /// <returns>result</returns>
        [HttpPost]
        [POST("upload")]
        public WSResult Upload(WSUploadRequest request) {
            WSResult result = new WSResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSUploadCore core = new WSUploadCore();
                // A new WSUploadCore is built per call, and the controller has no state except the
                // logger, so whatever links successive upload calls is held outside these objects.
                core.CacheUploadData(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// commit the uploaded contact
        /// </summary>
        /// <param name="tokenGuid"></param>
        /// <returns></returns>
        [HttpPost]
        [POST("commit")]
        public WSUploadCommitResult Commit(WSGuidRequest tokenGuid) {
            WSUploadCommitResult result = new WSUploadCommitResult();

            if (tokenGuid == null || !tokenGuid.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSUploadCore core = new WSUploadCore();
                // Only the guid inside the request is passed on; the outcome of the commit is
                // written into a WSUploadCommitResult.
                core.Commit(tokenGuid.Guid, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

    }
}
