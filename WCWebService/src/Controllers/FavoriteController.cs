/*
 * Exposes one favorite endpoint under api/favorite. It takes a list of guids, reads the caller's
 * account guid from the session, and has WSFavoriteCore create favorite tree links, reporting
 * through a multi-result.
 */
using System;
using System.Net.Http;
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
using WCWebService.Core.Favorite;

namespace WCWebService.Controllers {
    /// <summary>
    /// API: favorite relevant operation
    /// </summary>
	[RouteArea("api/favorite")]
    public class FavoriteController : ApiController {
		/// <summary>
		/// Authorization is required by this method's attribute, since the class itself carries no
		/// RequireAuthorize.
		/// </summary>
		[HttpPost]
        [POST("create_tree_link")]
		[RequireAuthorize]
		public WSMultiResult CreateFavoriteLinks([FromBody]WSMultiGuidRequest request) {
			WSMultiResult result = new WSMultiResult();

			#region param validation

			if (request == null || !request.IsValidInputParameter()) {
				result.Failed(WSRetCode.InvalidClientData, "Invalid request parameters. Check IsValidInputParameter() of request model.");
				return result;
			}

			#endregion

			try {
				AccountSession accSess = new AccountSession();
				Guid accGuid = accSess.AccountGuid;
				WSFavoriteCore core = new WSFavoriteCore();
				// The account guid comes from the session, so the links are created for the
				// calling account and not for an account named in the request.
				core.CreateFavoriteLinks(accGuid, request, result);
				return result;
			}
			catch (Exception ex) {
				result.Failed(ex);
				return result;
			}
		}
    }
}
