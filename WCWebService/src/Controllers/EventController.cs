/*
 * Exposes an edit session for contact events under api/event, plus read endpoints. A client opens
 * a session with begin, which yields a token guid, and uploads files through upload. It then
 * either saves the edits with commit or discards the session with cancel, both keyed by a
 * WSGuidRequest. get reads one event by guid, get_by_cnt reads the events of one contact, and
 * get_file_limit reports the file limitation. Each endpoint creates a fresh WSContactEventCore,
 * passes it the request and the result, and turns exceptions inside the try into a failed result;
 * no account session is read in this controller.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;

using AttributeRouting;
using AttributeRouting.Web.Http;
using log4net;
using WCWebService.Core.Contact;
using WCWebService.Custom;
using WCWebService.Models;
using WCWebService.Models.Base;
using WCWebService.Models.Contact;
using System.Data.Entity;

namespace WCWebService.Controllers {
    /// <summary>
    /// API: contact event relevant operation
    /// </summary>
    [RouteArea("api/event")]
    [RequireAuthorize]
    public class EventController : ApiController {
        /// <summary>
        /// create an edit session of contact event for uploading a new file
        /// </summary>
        /// <param name="request">request</param>
        /// <returns>token guid</returns>
        [HttpPost]
        [POST("begin")]
        public WSTokenResult EditBegin(WSContactEventEditBeginRequest request) {
            // The token guid returned in this result identifies the session that the later upload,
            // commit and cancel calls work on.
            WSTokenResult result = new WSTokenResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSContactEventCore core = new WSContactEventCore();
                core.EditBegin(request, result);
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
        /// <returns>File guid. The same supplied if provided, otherwise a newly assigned one.</returns>
        [HttpPost]
        [POST("upload")]
        public WSContactEventEditActionResult EditAction(WSContactEventEditActionRequest request) {
            WSContactEventEditActionResult result = new WSContactEventEditActionResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSContactEventCore core = new WSContactEventCore();
                // The request is forwarded unchanged; the core writes the file guid for the
                // uploaded data into the WSContactEventEditActionResult.
                core.EditAction(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// save edited result and end of the edit session
        /// </summary>
        /// <param name="request">request</param>
        /// <returns>function result</returns>
        [HttpPost]
        [POST("commit")]
        public WSResult EditSave(WSGuidRequest request) {
            // commit and cancel take the same WSGuidRequest and the same validation; they differ
            // only in which core method runs, EditSave here and EditCancel below.
            WSResult result = new WSResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSContactEventCore core = new WSContactEventCore();
                core.EditSave(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// cancel edit session
        /// </summary>
        /// <param name="request">request</param>
        /// <returns>function result</returns>
        [HttpPost]
        [POST("cancel")]
        public WSResult EditCancel(WSGuidRequest request) {
            WSResult result = new WSResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSContactEventCore core = new WSContactEventCore();
                core.EditCancel(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// get data object by guid
        /// </summary>
        /// <param name="request">guid</param>
        /// <returns>data object</returns>
        [HttpPost]
        [POST("get")]
        public WSContactEventResult GetByGuid(WSGuidRequest request) {
            WSContactEventResult result = new WSContactEventResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSContactEventCore core = new WSContactEventCore();
                // This read goes straight to the core with the guid request and does not refer to
                // an edit token.
                core.GetByGuid(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// pull events of a contact
        /// </summary>
        /// <param name="request">request</param>
        /// <returns>events list</returns>
		[HttpPost]
        [POST("get_by_cnt")]
        public WSMultiContactEventResult GetByContact(WSGetEventsByContactRequest request) {
            WSMultiContactEventResult result = new WSMultiContactEventResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSContactEventCore core = new WSContactEventCore();
                // The request names the contact, and the core fills a WSMultiContactEventResult
                // with that contact's events.
                core.GetByContact(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// get contact event file limitation
        /// </summary>
        /// <returns>limitation</returns>
		[HttpGet]
        [GET("get_file_limit")]
        public WSContactEventFileLimitResult GetFileLimitation() {
            // The only GET endpoint here takes no input, so there is no validation step and the
            // core is called directly.
            WSContactEventFileLimitResult result = new WSContactEventFileLimitResult();

            try {
                WSContactEventCore core = new WSContactEventCore();
                core.GetFileLimitation(result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

    }
}
