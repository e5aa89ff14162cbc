using System;
using System.Web;
using System.Web.Http;

namespace DorsaNo
{
    /// <summary>
    /// Starts the client API: logging, the attribute routes with the API key handler, and Swagger.
    /// </summary>
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            log4net.Config.XmlConfigurator.Configure();

            AttributeRoutingHttpConfig.Start();
            SwaggerConfig.Register();

            GlobalConfiguration.Configuration.EnsureInitialized();
        }

        protected void Application_EndRequest(object sender, EventArgs e)
        {
            RequestCompleted.Run(Context);
        }
    }
}
