// Stand-in for Microsoft.Owin.Host.HttpListener (not served): an HttpListener on the start URLs that
// turns each request into an HttpRequestMessage for the handler (Web API's HttpServer) and writes
// its HttpResponseMessage back. Without a handler every request gets 404, as in OWIN.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Owin.Hosting
{
    internal sealed class HttpListenerServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly HttpMessageInvoker _invoker;

        public HttpListenerServer(IEnumerable<string> urls, HttpMessageHandler handler)
        {
            if (handler != null)
            {
                _invoker = new HttpMessageInvoker(handler, true);
            }
            foreach (string url in urls)
            {
                _listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            }
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        private void OnContext(IAsyncResult ar)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(ar);
                _listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return; // the listener was stopped
            }
            Task.Run(() => ProcessAsync(context));
        }

        private async Task ProcessAsync(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                if (_invoker == null)
                {
                    response.StatusCode = (int)HttpStatusCode.NotFound;
                    return;
                }

                using (HttpRequestMessage request = ToRequestMessage(context.Request))
                using (HttpResponseMessage result = await _invoker.SendAsync(request, CancellationToken.None))
                {
                    response.StatusCode = (int)result.StatusCode;
                    CopyHeaders(result.Headers, response);
                    // The whole body is read into memory and sent with a Content-Length. The OWIN
                    // HttpListener host, unlike this stub, writes the body to the connection as it
                    // is produced.
                    byte[] body = result.Content == null ? new byte[0] : await result.Content.ReadAsByteArrayAsync();
                    if (result.Content != null)
                    {
                        CopyHeaders(result.Content.Headers, response);
                    }
                    response.ContentLength64 = body.Length;
                    await response.OutputStream.WriteAsync(body, 0, body.Length);
                }
            }
            catch (Exception)
            {
                try { response.StatusCode = (int)HttpStatusCode.InternalServerError; } catch (Exception) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        private static HttpRequestMessage ToRequestMessage(HttpListenerRequest source)
        {
            var request = new HttpRequestMessage(new HttpMethod(source.HttpMethod), source.Url);
            if (source.HasEntityBody)
            {
                request.Content = new StreamContent(source.InputStream);
            }
            foreach (string name in source.Headers.AllKeys)
            {
                string[] values = source.Headers.GetValues(name);
                if (!request.Headers.TryAddWithoutValidation(name, values) && request.Content != null)
                {
                    request.Content.Headers.TryAddWithoutValidation(name, values);
                }
            }
            return request;
        }

        private static void CopyHeaders(System.Net.Http.Headers.HttpHeaders headers, HttpListenerResponse response)
        {
            foreach (var header in headers)
            {
                string value = string.Join(", ", header.Value);
                if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                {
                    response.ContentType = value;
                }
                else if (!header.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) &&
                         !header.Key.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase))
                {
                    response.Headers[header.Key] = value;
                }
            }
        }

        public void Dispose()
        {
            _listener.Close();
            if (_invoker != null)
            {
                _invoker.Dispose();
            }
        }
    }
}
