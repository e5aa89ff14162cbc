/*
 * Exposes four POST endpoints under api/v1/data that return contacts, vCards and contact images.
 * The ClientApi filter guards each one and answers 403 Forbidden while the client API is disabled.
 * Every action first creates its result object and rejects a null or invalid request with
 * InvalidParameter. It then hands the request and result to a new WSDataApiCore, which fills the
 * result in place. Exceptions from the core are caught and recorded on the result, so the caller
 * gets a result body carrying a failure rather than an unhandled exception.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using DorsaNo.Models;
using DorsaNo.Core;
using AttributeRouting;
using AttributeRouting.Web.Http;

namespace DorsaNo.Controllers
{
    [RouteArea("api/v1/data")]
    [ClientApi]
    public class DataApiController : ApiController
    {
        /// <summary>
        /// Get the number of contact/image. If pass request count parameter, it will return the number equals to or less than the request count.
        /// </summary>
        [POST("info_list")]
        [HttpPost]
        public WSInfoListResult QueryInfoList([FromBody]WSInfoListRequest request)
        {
            WSInfoListResult result = new WSInfoListResult();
            if (request != null)
            {
                // Type is copied before validation, so even an invalid-parameter reply echoes the
                // requested type. The copy is skipped for a null request, which would otherwise
                // throw here.
                result.Type = request.Type;
            }

            // The null test must come first, because the short-circuit keeps IsValidParameter from
            // being called on a null request.
            if (request == null || !request.IsValidParameter())
            {
                result.Fail(WSRetCode.InvalidParameter, "The request parameter is invalid. Please check the document about this API.");
                return result;
            }

            try
            {
                // A new core is built per call; WSDataApiCore has no fields, so nothing carries
                // over between requests.
                WSDataApiCore core = new WSDataApiCore();
                core.GetInfoList(request, result);
                return result;
            }
            catch (Exception ex)
            {
                // Fail(ex) records the exception on the result. This covers conversion errors that
                // the core does not catch per item.
                result.Fail(ex);
                return result;
            }

        }

        [POST("contact")]
        [HttpPost]
        public WSContactListResult QueryContact([FromBody]WSContactRequest request)
        {
            WSContactListResult result = new WSContactListResult();

            if (request == null || !request.IsValidParameter())
            {
                result.Fail(WSRetCode.InvalidParameter, "The request parameter is invalid. Please check the document about this API.");
                return result;
            }

            try
            {
                WSDataApiCore core = new WSDataApiCore();
                core.GetContact(request, result);
                return result;
            }
            catch (Exception ex)
            {
                result.Fail(ex);
                return result;
            }
        }

        /// <summary>
        /// Takes the same request type and checks as QueryContact; only the core call differs, and
        /// it fills vCard results.
        /// </summary>
        [POST("contact_vcard")]
        [HttpPost]
        public WSContactVCardListResult QueryContactVCard([FromBody]WSContactRequest request)
        {
            WSContactVCardListResult result = new WSContactVCardListResult();

            if (request == null || !request.IsValidParameter())
            {
                result.Fail(WSRetCode.InvalidParameter, "The request parameter is invalid. Please check the document about this API.");
                return result;
            }

            try
            {
                WSDataApiCore core = new WSDataApiCore();
                core.GetContactVCard(request, result);
                return result;
            }
            catch (Exception ex)
            {
                result.Fail(ex);
                return result;
            }
        }

        /// <summary>
        /// Looks images up by GUID; the request's Size reaches the core, which uses it only when
        /// filling image data.
        /// </summary>
        [POST("image")]
        [HttpPost]
        public WSContactImageListResult QueryContactImage([FromBody]WSContactImageRequest request)
        {
            WSContactImageListResult result = new WSContactImageListResult();

            if (request == null || !request.IsValidParameter())
            {
                result.Fail(WSRetCode.InvalidParameter, "The request parameter is invalid. Please check the document about this API.");
                return result;
            }

            try
            {
                WSDataApiCore core = new WSDataApiCore();
                core.GetContactImage(request, result);
                return result;
            }
            catch (Exception ex)
            {
                result.Fail(ex);
                return result;
            }
        }
    }
}
