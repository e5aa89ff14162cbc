/*
 * Logs each Web API request and its response with the client address, full URL, numeric status
 * code and the milliseconds taken by the inner handlers, timed around the awaited base call.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using log4net;

namespace WCWebService.Handlers
{
    public class WebApiLogHandler : DelegatingHandler
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var ip = GetClientIp(request);
            var url = request.RequestUri.ToString();
            var httpContext = HttpContext.Current;
            var time = httpContext.Timestamp;
            var sw = new Stopwatch();

            log.Info("");
            log.Info($"Request from: {ip} Url: {url}");
            sw.Start();
            // If the inner pipeline throws, the exception propagates from here, so only the
            // request line is logged for that call.
            var response = await base.SendAsync(request, cancellationToken);
            sw.Stop();
            log.Info($"Response to: {ip} Url: {url} Status: {(int) response.StatusCode} Spend(ms): {sw.ElapsedMilliseconds}");

            return response;
        }

        private string GetClientIp(HttpRequestMessage request)
        {
            // The address is read from the ASP.NET context through dynamic binding. Without that
            // property the fixed text ip_unknown is logged instead.
            if (request.Properties.ContainsKey("MS_HttpContext"))
            {
                dynamic data = request.Properties["MS_HttpContext"];
                return data.Request.UserHostAddress;
            }
            return "ip_unknown";
        }
    }
}
