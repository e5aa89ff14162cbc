using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using Newtonsoft.Json;
using TTCustomSessionStore;
using TTCustomSessionStore.Models;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCRegModule.Model;
using WCWebService;
using WCWebService.Sessions;
using Tests.Sqlite;

namespace Tests.WebService
{
    /// <summary>
    /// Sends requests through 027 as its web host joins it: the routes and message handlers of
    /// AttributeRoutingHttpConfig on one in-memory server, an HttpContext for each request (the
    /// handlers keep the API key in it), HTTPS (RemoteRequireHttpsHandler refuses remote plain
    /// HTTP) and the ApiKeyWS cookie the session is keyed on. A signed-in client is made behind
    /// the licence check: the test writes the account into the session itself, as a login would.
    /// </summary>
    class Api
    {
        private static readonly HttpServer _server;

        static Api()
        {
            // System.Web starts outside a host as the site's tests start it (tests/Web/Site.cs), which
            // keeps the test run's configuration (connection strings, SQLite) for the requests.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Tests.Web.Browser).TypeHandle);
            // The routes as AttributeRoutingHttpConfig.Start maps them on the global configuration,
            // over 027's controllers only: this process also holds other parts' controllers, which
            // the web host's bin does not.
            var config = new HttpConfiguration();
            config.Services.Replace(typeof(IAssembliesResolver), new WebServiceAssemblies());
            config.MapHttpAttributeRoutes();
            CustomWebApiConfig.SetupConfig(config);
            _server = new HttpServer(config);
        }

        public string ApiKey { get; private set; }

        /// <summary>A new data folder with the databases 027 uses made and seeded as at the host's start
        /// (Global.asax), its event store folder inside it.</summary>
        public static DataFolder Database()
        {
            WCCDbContext.SetMigration();
            var folder = new DataFolder().Initialize<WCCDbContext>().Initialize<RegDbContext>().Initialize<TTSessionDbContext>();
            ContactRepository.CreateEventStoreFolder(Path.Combine(folder.Path, "FileSystem"));
            return folder;
        }

        public static Api SignedIn(Guid accountGuid, string accountName)
        {
            var api = new Api { ApiKey = TTSessionStore.GenerateApiKey() };
            var session = new AccountSession(api.ApiKey);
            session.AccountGuid = accountGuid;
            session.AccountName = accountName;
            session.SaveChanges();
            return api;
        }

        public static Api Admin()
        {
            using (var db = new WCCDbContext())
            {
                var admin = new AccountRepository(db).GetAdmin();
                return SignedIn(admin.Guid, admin.Name);
            }
        }

        public static Api WithKey(string apiKey)
        {
            return new Api { ApiKey = apiKey };
        }

        public HttpResponseMessage Send(HttpMethod method, string path, object body = null)
        {
            return SendInContext(_server, method, "https://localhost/" + path, body, ApiKey == null ? null : "ApiKeyWS=" + ApiKey);
        }

        /// <summary>
        /// Sends a request to an API's server within an HttpContext of its own, as the host does,
        /// and runs the request-end callbacks (the session save) after it.
        /// </summary>
        public static HttpResponseMessage SendInContext(HttpServer server, HttpMethod method, string url, object body, string cookie)
        {
            var request = new HttpRequestMessage(method, url);
            if (body != null)
            {
                request.Content = new ObjectContent(body.GetType(), body, new JsonMediaTypeFormatter());
            }
            if (cookie != null)
            {
                request.Headers.Add("Cookie", cookie);
            }
            var context = new HttpContext(new HttpRequest("", url, ""), new HttpResponse(new StringWriter()));
            HttpContext.Current = context;
            try
            {
                return new HttpMessageInvoker(server).SendAsync(request, CancellationToken.None).Result;
            }
            finally
            {
                context.RunRequestCompleted();
                HttpContext.Current = null;
            }
        }

        public T Post<T>(string path, object body)
        {
            return Read<T>(Send(HttpMethod.Post, path, body));
        }

        public T Get<T>(string path)
        {
            return Read<T>(Send(HttpMethod.Get, path));
        }

        private class WebServiceAssemblies : IAssembliesResolver
        {
            public ICollection<Assembly> GetAssemblies()
            {
                return new[] { typeof(AttributeRoutingHttpConfig).Assembly };
            }
        }

        private static T Read<T>(HttpResponseMessage response)
        {
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw new InvalidOperationException(response.StatusCode + ": " + response.Content.ReadAsStringAsync().Result);
            }
            return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
        }
    }
}
