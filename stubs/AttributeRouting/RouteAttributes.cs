// Stand-in for the AttributeRouting.WebApi package (AttributeRouting, AttributeRouting.Web.Http),
// which is not served: RouteArea, GET and POST hand on to Web API 2's own attribute routing
// (IRoutePrefix, IDirectRouteFactory, IActionHttpMethodProvider).
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

namespace AttributeRouting
{
    /// <summary>
    /// The URL prefix of every route of a controller, e.g. "api/account".
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class RouteAreaAttribute : Attribute, IRoutePrefix
    {
        public RouteAreaAttribute(string areaName)
        {
            AreaName = areaName;
        }

        public string AreaName { get; private set; }

        public string Prefix { get { return AreaName; } }
    }
}

namespace AttributeRouting.Web.Http
{
    /// <summary>
    /// A route template for one HTTP method; the template follows the controller's RouteArea.
    /// </summary>
    public abstract class HttpRouteAttribute : Attribute, IDirectRouteFactory, IActionHttpMethodProvider
    {
        private readonly Collection<HttpMethod> _methods;

        protected HttpRouteAttribute(string routeUrl, HttpMethod method)
        {
            RouteUrl = routeUrl;
            _methods = new Collection<HttpMethod> { method };
        }

        public string RouteUrl { get; private set; }

        public string RouteName { get; set; }

        public int Precedence { get; set; }

        public Collection<HttpMethod> HttpMethods { get { return _methods; } }

        RouteEntry IDirectRouteFactory.CreateRoute(DirectRouteFactoryContext context)
        {
            var builder = context.CreateBuilder(RouteUrl);
            builder.Name = RouteName;
            builder.Order = Precedence;
            return builder.Build();
        }
    }

    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class GETAttribute : HttpRouteAttribute
    {
        public GETAttribute(string routeUrl) : base(routeUrl, HttpMethod.Get) { }
    }

    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class POSTAttribute : HttpRouteAttribute
    {
        public POSTAttribute(string routeUrl) : base(routeUrl, HttpMethod.Post) { }
    }
}

namespace AttributeRouting.Web.Http.WebHost
{
    public static class RouteCollectionExtensions
    {
        /// <summary>
        /// Maps the attribute routes of every controller into the given route collection. The
        /// global configuration's own routes map through it; any other collection through a
        /// configuration made over it, initialized here.
        /// </summary>
        public static void MapHttpAttributeRoutes(this HttpRouteCollection routes)
        {
            var global = GlobalConfiguration.Configuration;
            if (ReferenceEquals(routes, global.Routes))
            {
                global.MapHttpAttributeRoutes();
                return;
            }
            var config = new HttpConfiguration(routes);
            config.MapHttpAttributeRoutes();
            config.EnsureInitialized();
        }
    }
}
