/*
 * Configures the global Web API pipeline at startup. Start maps attribute-declared routes onto the
 * global route table and then applies SetupConfig, while Init applies only SetupConfig.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using WCWebService.Handlers;
using AttributeRouting.Web.Http.WebHost;

namespace WCWebService
{
    public static class AttributeRoutingHttpConfig
    {
        public static void RegisterRoutes(HttpRouteCollection routes)
        {
            routes.MapHttpAttributeRoutes();
        }

        public static void Start()
        {
            RegisterRoutes(GlobalConfiguration.Configuration.Routes);
            CustomWebApiConfig.SetupConfig(GlobalConfiguration.Configuration);
        }
    }

    public static class CustomWebApiConfig
    {
        public static void Init()
        {
            SetupConfig(GlobalConfiguration.Configuration);
        }

        private static void RegisterRoutes(HttpRouteCollection routes)
        {
        }

        /// <summary>
        /// Handlers see a request in the order they are added, so logging sees each request before
        /// the HTTPS and API-key handlers can reject it. Each call appends another set of handlers.
        /// </summary>
        public static void SetupConfig(HttpConfiguration config)
        {
            //WebApi Logging message added
            config.MessageHandlers.Add(new WebApiLogHandler());

            //Remote Https added
            config.MessageHandlers.Add(new RemoteRequireHttpsHandler());

            //Authorize - ApiKey
            config.MessageHandlers.Add(new ApiKeyHandler());

            //Use only JSON Formatter
            config.Formatters.XmlFormatter.SupportedMediaTypes.Clear();
            // With its media types cleared, the XML formatter can never be chosen by content
            // negotiation, so responses are JSON.
            config.Formatters.Add(new System.Net.Http.Formatting.JsonMediaTypeFormatter());
        }
    }
}
