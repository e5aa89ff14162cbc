// Stand-in for Microsoft.AspNet.WebApi.Owin's Owin.WebApiAppBuilderExtensions (not served):
// UseWebApi makes Web API's own HttpServer the handler that the self-host hands requests to.
using System.Web.Http;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        internal const string HandlerKey = "webapi.HttpServer";

        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            builder.Properties[HandlerKey] = new HttpServer(configuration);
            return builder;
        }
    }
}
