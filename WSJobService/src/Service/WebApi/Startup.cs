/*
 * Configures the self-hosted Web API on the OWIN pipeline.
 */
using System.Web.Http;
using Owin;

namespace WSJobService.Service.WebApi
{
    public class Startup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            // Configure Web API for self-host. 
            HttpConfiguration config = new HttpConfiguration();
            // Enables the RoutePrefix and Route attributes on the controllers, which define the
            // api/ad, api/job and api/server paths.
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}",
                defaults: new { id = RouteParameter.Optional }
            );

            config.Formatters.Add(new System.Net.Http.Formatting.JsonMediaTypeFormatter());

            appBuilder.UseWebApi(config);
        }

    }
}
