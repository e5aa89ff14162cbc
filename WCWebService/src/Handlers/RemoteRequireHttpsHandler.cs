/*
 * Rejects Web API requests that do not use HTTPS unless they come from the local machine. Locality
 * is read from the ASP.NET context stored under MS_HttpContext. When that property is missing or
 * is not an HttpContextBase, the request counts as remote. A rejected request is logged and
 * answered with 403 Forbidden and a plain-text body, and the inner handlers never see it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using log4net;

namespace WCWebService.Handlers
{
    public class RemoteRequireHttpsHandler : DelegatingHandler
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var isForbidden = false;
            var isLocal = false;
            object context;
            if (request.Properties.TryGetValue("MS_HttpContext", out context))
            {
                var httpContext = context as HttpContextBase;
                if (httpContext != null && httpContext.Request.IsLocal)
                {
                    // allow non-secure localhost traffic
                    isForbidden = false;
                    isLocal = true;
                }
            }

            // Local requests pass on any scheme, while remote ones must be https.
            if (!isLocal && !request.RequestUri.Scheme.Equals(Uri.UriSchemeHttps))
            {
                log.Error("SSL is required.");
                isForbidden = true;
            }

            if (isForbidden)
            {
                return Task<HttpResponseMessage>.Factory.StartNew(
                    () => new HttpResponseMessage(HttpStatusCode.Forbidden)
                    {
                        Content = new StringContent("SSL is required.")
                    });
            }

            return base.SendAsync(request, cancellationToken);
        }
    }
}
