/*
 * Exposes contact endpoints under api/contact, and every endpoint follows one pattern. It creates
 * an empty result model, rejects a null or invalid body with InvalidClientData, then hands the
 * request and the result to a new WSContactCore and returns the result that the core filled.
 * Exceptions raised inside the try are recorded on the result through Failed(ex), so the caller
 * gets a failed result object rather than an unhandled error. Most endpoints take the caller's
 * account guid from a fresh AccountSession and pass it to the core. The page_modified_list
 * endpoints pass no account guid, and three of them form a begin, obtain, end sequence keyed by a
 * token.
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
	/// API: contact relevant operation
	/// </summary>
	[RouteArea("api/contact")]
	[RequireAuthorize]
    public class ContactController : ApiController {
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// multi-operation of contact.
		/// The commiter field in multiple contact object is just a placeholder. It will be filled with the account which call this interface automatically.
		/// </summary>
		/// <param name="op">operation</param>
		/// <param name="request">multi-requests</param>
		/// <returns></returns>
		[RequireAuthorize]
		[POST("multi_op")]
		[HttpPost]
		public WSMultiContactResult DoMultiContactOperation([FromUri]WSContactOpType op, 
			[FromBody]WSMultiContactRequest request) {

			// The result is created before validation so that both the early-return failure and
			// the core's output reach the caller in the same object.
			WSMultiContactResult result = new WSMultiContactResult();

			#region parameter validation

			// Validation takes op, so the same request body can pass for one operation type and
			// fail for another; a null body is refused before IsValidInputParameter would be
			// called on it.
			if (request == null || !request.IsValidInputParameter(op)) {
				result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model."); 
				return result;
			}
            #endregion
            // Only the code inside this try is guarded: validation above runs outside it, so an
            // exception thrown by IsValidInputParameter is not turned into a failed result here.
            try {
				// The account guid comes from the server-side session, not from the request body,
				// so each operation is tied to the account that makes the call.
				AccountSession accSess = new AccountSession();
				Guid accountGuid = accSess.AccountGuid;
				WSContactCore cnt = new WSContactCore();
				// The core returns nothing and writes its outcome into result in place, which is
				// why result is returned directly after the call.
				cnt.DoMultiContactOperations(accountGuid, op, request, result);
				return result;
			}
			catch (Exception ex) {
				// Any exception from the session lookup or the core ends here and is reported
				// through the same result object, not propagated to the HTTP pipeline.
				result.Failed(ex);
				return result;
			}
		}

		/// <summary>
        /// Pull multiple contact result according to guids
		/// </summary>
		/// <param name="type">Registration type</param>
		/// <param name="contactGuidList">Guids</param>
		/// <returns></returns>
		[POST("data")]
		[HttpPost]
        [RequireAuthorize]
		public WSMultiContactResult GetContacts([FromUri]WSContactResultType type,
            [FromBody]WSMultiGuidRequest contactGuidList) {
			// No request check comes before the try here: type is bound from the URI and the guid
			// list from the body, and both go to the core as received, a null list included,
			// together with the session's account guid.
			WSMultiContactResult result = new WSMultiContactResult();
			try {
				AccountSession accSess = new AccountSession();
				Guid accountGuid = accSess.AccountGuid;
				WSContactCore cnt = new WSContactCore();
                cnt.GetContacts(accountGuid, type, contactGuidList, result);
				return result;
			}
			catch (Exception ex) {
				result.Failed(ex);
				return result;
			}
		}

        /// <summary>
        /// get contact list according to different specific requirement
        /// </summary>
        /// <param name="request">request</param>
        /// <returns></returns>
        [HttpPost]
        [POST("list")]
        [RequireAuthorize]
        public WSContactListResult GetContactList([FromBody]WSContactListRequest request) {
            WSContactListResult result = new WSContactListResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters.");
                return result;
            }

            try {
				AccountSession accSess = new AccountSession();
				Guid accountGuid = accSess.AccountGuid;
				WSContactCore cnt = new WSContactCore();
                // The controller only makes sure the list request passed IsValidInputParameter and
                // supplies the account guid; how the list criteria are applied is up to the core.
                cnt.GetContactList(accountGuid, request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

		/// <summary>
		/// Search contacts
		/// </summary>
		/// <param name="request">search condition</param>
		/// <returns></returns>
		[HttpPost]
		[POST("search")]
        [RequireAuthorize]
		public WSContactSearchResult DoSearch([FromBody]WSContactSearchRequest request) {
			WSContactSearchResult result = new WSContactSearchResult();

			if (request == null || !request.IsValidInputParameter()) {
				result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters.");
				return result;
			}

			try {
				AccountSession accSess = new AccountSession();
				Guid accountGuid = accSess.AccountGuid;
				WSContactCore cnt = new WSContactCore();
				// Search conditions are forwarded unchanged, paired with the account guid read
				// from the session.
				cnt.DoSearchContact(accountGuid, request, result);
				return result;
			}
			catch (Exception ex) {
				result.Failed(ex);
				return result;
			}
		}

        /// <summary>
        /// Get modified list synchronously
        /// </summary>
        /// <param name="request">request parameter of modified list</param>
        /// <returns>modified list</returns>
		[RequireAuthorize]
        [HttpPost]
        [POST("modified_list")]
        public WSModifiedResult GetModifiedList([FromBody]WSModifiedDataRequest request) {
            // Returns the modified list in a single response, unlike the paged begin, obtain and
            // end endpoints further down.
            WSModifiedResult result = new WSModifiedResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

			try {
				AccountSession accSess = new AccountSession();
				Guid accountGuid = accSess.AccountGuid;
				WSContactCore cnt = new WSContactCore();
                cnt.FillModifiedResults(accountGuid, request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// Get modified list asynchronously
        /// </summary>
        /// <param name="request">request parameter of multiple modified list</param>
        /// <returns>modified list of multiple operations</returns>
		[RequireAuthorize]
        [HttpPost]
        [POST("multi_modified_list")]
        public WSMultiModifiedResult GetMultiModifiedList([FromBody]WSMultiModifiedDataRequest request) {
            WSMultiModifiedResult result = new WSMultiModifiedResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
				AccountSession accSess = new AccountSession();
				Guid accountGuid = accSess.AccountGuid;
				WSContactCore cnt = new WSContactCore();
                // The multi variant fills a single WSMultiModifiedResult from one
                // WSMultiModifiedDataRequest body, again paired with the session's account guid.
                cnt.FillMultiModifiedResults(accountGuid, request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }


        /// <summary>
        /// assgin token for page modified list
        /// </summary>
        /// <param name="request">page modified list request</param>
        /// <returns>token guid</returns>
		[RequireAuthorize]
        [HttpPost]
        [POST("page_modified_list_begin")]
        public WSPageTokenResult BeginRequestModifiledList(WSPageModifiedDataRequest request) {
            // First step of the paged sequence: the core caches the request, and the result
            // carries the token that page_modified_list_obtain and page_modified_list_end later
            // take.
            WSPageTokenResult result = new WSPageTokenResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                // No AccountSession is read here, so the controller passes only the request to the
                // core, without an account guid.
                WSContactCore core = new WSContactCore();
                core.CachePageModifiedRequest(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// get the results of page modified list information object which is obtained by page modified list token
        /// </summary>
        /// <param name="request">token request</param>
        /// <returns>page modified list result</returns>
		[RequireAuthorize]
        [HttpPost]
        [POST("page_modified_list_obtain")]
        public WSPageModifiedResult GetPageModifiedList(WSPageTokenRequest request) {
            // Second step: the token request identifies data cached by page_modified_list_begin,
            // and the core fills a WSPageModifiedResult from it.
            WSPageModifiedResult result = new WSPageModifiedResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSContactCore core = new WSContactCore();
                core.FillPageModifiedList(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// Clean temp data which created by page modified list operation
        /// </summary>
        /// <param name="token">token guid</param>
        /// <returns>result</returns>
		[RequireAuthorize]
        [HttpPost]
        [POST("page_modified_list_end")]
        public WSResult EndPageModifiedList(WSPageToken token) {
            // Final step of the paged sequence: the token identifies the cached page data that the
            // core cleans up.
            WSResult result = new WSResult();

            if (token == null || !token.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSContactCore core = new WSContactCore();
                core.CleanCachedPageModifiedListInfo(token, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

        /// <summary>
        /// Get modifed list page by page
        /// <remarks>This is a new version for V2 test comparison</remarks>
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
		[RequireAuthorize]
        [HttpPost]
        [POST("page_modified_list_obtain_v2")]
        public WSPageModifiedResult GetPageModifiedListV2(WSPageModifiedDataRequest request) {
            // V2 takes the full WSPageModifiedDataRequest, the same type that
            // page_modified_list_begin caches, instead of a token, and returns the same
            // WSPageModifiedResult type as the token-based obtain endpoint.
            WSPageModifiedResult result = new WSPageModifiedResult();

            if (request == null || !request.IsValidInputParameter()) {
                result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try {
                WSContactCore core = new WSContactCore();
                core.FillPageModifiedList_V2(request, result);
                return result;
            }
            catch (Exception ex) {
                result.Failed(ex);
                return result;
            }
        }

    }
}
