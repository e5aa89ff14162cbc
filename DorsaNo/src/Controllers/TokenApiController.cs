using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using DorsaNo.Models;
using DorsaNo.Core;
using log4net;
using WebAPI.OutputCache;
using AttributeRouting;
using AttributeRouting.Web.Http;

namespace DorsaNo.Controllers
{
    /// <summary>
    /// The ClientApi filter applies here too, so token calls are refused with 403 when the feature
    /// is not licensed.
    /// </summary>
    [RouteArea("api/v1/token")]
    [ClientApi]
    public class TokenApiController : ApiController
    {
        /// <summary>
        /// Get the status code of connection. No access token is necessary. (20s cache)
        /// </summary>
        /// <response code="200">OK</response>
        /// <response code="403">Access forbidden. Client API not enabled.</response>
        [GET("is_connectable")]
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 20, ClientTimeSpan = 20)]
        public HttpResponseMessage IsConnectable()
        {
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Use ApiKey to obtain a Token for further visiting. No access token is necessary.
        /// </summary>
        [HttpPost]
        [POST("obtain")]
        public WSTokenResult GetRequestToken([FromBody]WSTokenRequest request)
        {
            // Failures are returned inside a normal response body rather than as HTTP error codes.
            var r = new WSTokenResult();

            if (request == null || !request.IsValidParameter())
            {
                r.Fail(WSRetCode.InvalidParameter, "The request parameter is invalid. Please check the document about this API.");
                return r;
            }

            try
            {
                WSClientApiCore core = new WSClientApiCore();
                core.AskToken(request, r);

                return r;
            }
            catch (Exception ex)
            {
                r.Fail(ex);
                return r;
            }
        }

        /// <summary>
        /// Release a token. No access token is necessary because of mannual releasing.
        /// </summary>
        [POST("release")]
        [HttpPost]
        public WSResult ReleaseToken([FromBody]WSToken token)
        {
            var r = new WSResult();

            // A null body is rejected before IsValidParameter is called, which would otherwise
            // throw on null.
            if (token == null || !token.IsValidParameter())
            {
                r.Fail(WSRetCode.InvalidParameter, "The request parameter is invalid. Please check the document about this API.");
                return r;
            }

            try
            {
                WSClientApiCore core = new WSClientApiCore();
                core.ReleaseToken(token, r);
                return r;
            }
            catch (Exception ex)
            {
                r.Fail(ex);
                return r;
            }
        }
    }
}
