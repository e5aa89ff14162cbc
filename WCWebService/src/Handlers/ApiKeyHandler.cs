/*
 * Gives every Web API request a session key kept in a cookie named by ApiKey. If the request
 * carries that cookie, its value is reused; otherwise the session store generates a new key. The
 * key is stored in the request properties and in the ASP.NET per-request items before the inner
 * handlers run, so code reading either place sees the same value. After the response comes back,
 * the cookie is written onto it again.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using TTCustomSessionStore;

namespace WCWebService.Handlers
{
    /// <summary>
    /// 维持全局的用户session使用
    /// </summary>
    class ApiKeyHandler : DelegatingHandler
    {
        public const string ApiKey = "ApiKeyWS";

        /// <summary>
        /// 过期时间，单位为分钟。
        /// </summary>
        /// <value>
        /// The minutes.
        /// </value>
        public static int ExpireMinutes { get; set; }

        static ApiKeyHandler()
        {
            ExpireMinutes = 10;
        }

        protected async override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var strApiKey = string.Empty;

            #region ApiKeyWS的管理
            // GetCookies returns the cookie headers that contain this name, and only the first one
            // found is used.
            var cookie = request.Headers.GetCookies(ApiKey).FirstOrDefault();
            if (cookie == null)
            {
                strApiKey = TTSessionStore.GenerateApiKey();
            }
            else
            {
                strApiKey = cookie[ApiKey].Value;
            }
            request.Properties[ApiKey] = strApiKey;
            HttpContext.Current.Items[ApiKey] = strApiKey;
            #endregion

            var response = await base.SendAsync(request, cancellationToken);

            var timeout = FormsAuthentication.Timeout;

            var apiCookie = new CookieHeaderValue(ApiKey, strApiKey);
            // The expiry slides forward on each response to now plus the forms-authentication
            // timeout. With a 20-minute timeout, a request at time t keeps the key alive until t +
            // 20 minutes.
            apiCookie.Expires = DateTime.Now.Add(timeout);
            apiCookie.Path = "/";
            response.Headers.AddCookies(new CookieHeaderValue[] { apiCookie });

            return response;
        }


    }
}
