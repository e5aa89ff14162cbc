using System.Web.Mvc;
using System.Web.Routing;

namespace WorldCardCloud
{
    public class RouteConfig
    {
        /// <summary>
        /// The conventional {controller}/{action}/{id} route; the site starts at Main/Index.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keep this ahead of Default. Routes match in order, and without it a request for an
            // .axd handler would be read as a controller name.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Main", action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
