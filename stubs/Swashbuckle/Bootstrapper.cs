// Stand-in for Swashbuckle 4's Swashbuckle.Bootstrapper (package not served): maps the routes of the
// Swagger 1.2 documents. The Swagger UI pages are not part of this stand-in.
using System.Web.Http;
using Swashbuckle.Application;

namespace Swashbuckle
{
    public static class Bootstrapper
    {
        /// <summary>
        /// Maps swagger/api-docs (the resource listing) and swagger/api-docs/{resourceName} (one API
        /// declaration per group).
        /// </summary>
        public static void Init(HttpConfiguration config)
        {
            var handler = new SwaggerSpecHandler();
            config.Routes.MapHttpRoute("swagger_declaration", "swagger/api-docs/{resourceName}", null, null, handler);
            config.Routes.MapHttpRoute("swagger_listing", "swagger/api-docs", null, null, handler);
        }
    }
}
