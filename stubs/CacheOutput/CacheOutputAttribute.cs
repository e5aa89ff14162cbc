// Stand-in for Strathweb CacheOutput (WebAPI.OutputCache.CacheOutputAttribute), which is not
// served: keeps successful GET answers in a MemoryCache for ServerTimeSpan seconds and sets the
// Cache-Control header from ClientTimeSpan / NoCache.
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Caching;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace WebAPI.OutputCache
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class CacheOutputAttribute : ActionFilterAttribute
    {
        private static readonly MemoryCache _cache = new MemoryCache("WebAPI.OutputCache");

        private class CachedAnswer
        {
            public byte[] Body;
            public MediaTypeHeaderValue ContentType;
        }

        /// <summary>
        /// Seconds an answer is kept on the server.
        /// </summary>
        public int ServerTimeSpan { get; set; }

        /// <summary>
        /// Seconds a client may keep an answer (Cache-Control max-age).
        /// </summary>
        public int ClientTimeSpan { get; set; }

        /// <summary>
        /// Tells clients not to keep the answer at all.
        /// </summary>
        public bool NoCache { get; set; }

        private bool IsCachedOnServer(HttpRequestMessage request)
        {
            return ServerTimeSpan > 0 && request.Method == HttpMethod.Get;
        }

        private static string CacheKey(HttpActionContext actionContext)
        {
            var request = actionContext.Request;
            return actionContext.ControllerContext.ControllerDescriptor.ControllerType.FullName + "|" +
                actionContext.ActionDescriptor.ActionName + "|" + request.RequestUri.PathAndQuery + "|" +
                request.Headers.Accept;
        }

        /// <summary>
        /// Unlike CacheOutput, this stub sets no ETag and never answers If-None-Match with 304, so
        /// a client always gets the full cached body.
        /// </summary>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            if (!IsCachedOnServer(actionContext.Request)) return;

            var cached = _cache.Get(CacheKey(actionContext)) as CachedAnswer;
            if (cached == null) return;

            var response = actionContext.Request.CreateResponse(HttpStatusCode.OK);
            response.Content = new ByteArrayContent(cached.Body);
            response.Content.Headers.ContentType = cached.ContentType;
            ApplyClientHeaders(response);
            actionContext.Response = response;
        }

        public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
        {
            var response = actionExecutedContext.Response;
            if (response == null || !response.IsSuccessStatusCode) return;

            var actionContext = actionExecutedContext.ActionContext;
            string key = CacheKey(actionContext);
            if (IsCachedOnServer(actionContext.Request) && response.Content != null && _cache.Get(key) == null)
            {
                var body = response.Content.ReadAsByteArrayAsync().Result;
                var answer = new CachedAnswer { Body = body, ContentType = response.Content.Headers.ContentType };
                _cache.Add(key, answer, DateTimeOffset.UtcNow.AddSeconds(ServerTimeSpan));
            }

            ApplyClientHeaders(response);
        }

        private void ApplyClientHeaders(HttpResponseMessage response)
        {
            if (NoCache)
            {
                response.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MustRevalidate = true };
                response.Headers.Pragma.Add(new NameValueHeaderValue("no-cache"));
            }
            else if (ClientTimeSpan > 0)
            {
                response.Headers.CacheControl = new CacheControlHeaderValue { MaxAge = TimeSpan.FromSeconds(ClientTimeSpan) };
            }
        }
    }
}
