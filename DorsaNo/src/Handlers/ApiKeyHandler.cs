/*
 * Reads a per-client key from the ApiKeyClient cookie, or generates one when the cookie is absent.
 * It stores the key on the request and in the current HTTP context, passes the request down the
 * pipeline, then reissues the cookie on the response.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;

namespace DorsaNo.Handlers {
	internal class ApiKeyHandler : DelegatingHandler {
		public const string ApiKey = "ApiKeyClient";
        public static int ExpireMinutes { get; set; }

        static ApiKeyHandler() {
            ExpireMinutes = 10;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken) {
            string key = string.Empty;
            var sessionKey = request.Headers
                .GetCookies(ApiKeyHandler.ApiKey)
                .FirstOrDefault();

            // A request without the cookie gets a new key; otherwise the cookie's existing value
            // is reused, so the client keeps its key.
            if (sessionKey == null){ // new user
                key = TTCustomSessionStore.TTSessionStore.GenerateApiKey();
            } else {
                key = sessionKey[ApiKeyHandler.ApiKey].Value;
            }
            // The key is stored before the inner handlers run, so downstream code can read it from
            // the request or the context.
            request.Properties[ApiKey] = key;
            HttpContext.Current.Items[ApiKey] = key;

            var response = await base.SendAsync(request, cancellationToken);

            //renew cookie at every request
            var expireSpan = FormsAuthentication.Timeout;
            var cookie = new CookieHeaderValue(ApiKeyHandler.ApiKey, key);
            // The cookie is resent on every response, so expiry slides forward; e.g. a 20-minute
            // forms timeout makes it expire 20 minutes after this response.
            cookie.Expires = DateTime.Now.Add(expireSpan);
            cookie.Path = "/";
            response.Headers.AddCookies(new[] {
                cookie
            });

            return response;
        }
    }
}
