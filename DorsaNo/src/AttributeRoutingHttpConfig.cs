/*
 * Registers the Web API routes declared by attributes on the global configuration, then applies
 * CustomConfig; Start performs both steps in that order.
 */
using System.Web.Http;
using AttributeRouting.Web.Http.WebHost;

namespace DorsaNo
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
            CustomConfig.Config(GlobalConfiguration.Configuration);
        }
	}
}
