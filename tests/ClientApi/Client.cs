using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Caching;
using System.Web.Http;
using DorsaNo;
using DorsaNo.Helpers;
using DorsaNo.Models;
using GalreRix;
using Newtonsoft.Json;
using Tests.Sqlite;
using TTCustomSessionStore;
using TTCustomSessionStore.Models;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCRegModule.RegInfo;
using Xunit;

namespace Tests.ClientApi
{
    /// <summary>
    /// Sends requests through 013 as its web host joins it (Global.asax): the attribute routes,
    /// the API key handler and Swagger on one in-memory server, an HttpContext for each request
    /// and the ApiKeyClient cookie a client keeps, which the access tokens are bound to.
    /// </summary>
    class Client
    {
        private static readonly HttpServer _server;

        static Client()
        {
            var config = new HttpConfiguration { IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always };
            AttributeRoutingHttpConfig.RegisterRoutes(config.Routes);
            CustomConfig.Config(config);
            SwaggerConfig.Register();
            Swashbuckle.Bootstrapper.Init(config);
            _server = new HttpServer(config);

            // System.Web starts outside a host as the site's tests start it (tests/Web/Site.cs).
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Tests.Web.Browser).TypeHandle);
        }

        public string Cookie { get; private set; }

        public Client()
        {
            Cookie = TTSessionStore.GenerateApiKey();
        }

        /// <summary>A new data folder with the databases made as at the host's start.</summary>
        public static DataFolder Database()
        {
            WCCDbContext.SetMigration();
            return new DataFolder().Initialize<WCCDbContext>().Initialize<TTSessionDbContext>();
        }

        /// <summary>
        /// The registration the [ClientApi] gate reads (a licence server would write it). The API
        /// keys (WCAccessApiKeys) are key-1 and key-2, from the test run's config file.
        /// </summary>
        public static void Register(bool clientApiEnabled)
        {
            using (var db = new WCCDbContext())
            {
                new DbInfoRepository(db).RegDbInfoString = RegInfoChooser.ConvertToDbInfo(new RegInfoDefault { EnableAPI = clientApiEnabled });
                db.SaveChanges();
            }
            ForgetGateAnswer();
        }

        /// <summary>The gate keeps its answer for 30 minutes; a test changing the registration drops it.</summary>
        public static void ForgetGateAnswer()
        {
            MemoryCache.Default.Remove("CAA_IsApiEnabled_1423119352770");
        }

        /// <summary>The API key as a client sends it: encrypted for its clock.</summary>
        public static WSTokenRequest TokenRequest(string apiKey, DateTime clientTimeUTC)
        {
            var time = new WSDateTime(clientTimeUTC);
            return new WSTokenRequest
            {
                ClientTimeUTC = time,
                ApiKey = new AES256Cipher().EncodeToBase64String(apiKey, WSAESCipher.Key, WSAESCipher.GetIV(time))
            };
        }

        public WSToken Obtain(string apiKey = "key-2")
        {
            var result = Post<WSTokenResult>("api/v1/token/obtain", TokenRequest(apiKey, DateTime.UtcNow));
            Assert.True(result.Success, result.Desc);
            return result.Token;
        }

        public HttpResponseMessage Send(HttpMethod method, string path, object body = null)
        {
            return Tests.WebService.Api.SendInContext(_server, method, "http://localhost/" + path, body, "ApiKeyClient=" + Cookie);
        }

        public T Post<T>(string path, object body)
        {
            var response = Send(HttpMethod.Post, path, body);
            var content = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.StatusCode == HttpStatusCode.OK, response.StatusCode + ": " + content);
            return JsonConvert.DeserializeObject<T>(content);
        }
    }
}
