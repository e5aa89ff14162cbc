using System.Web;
using System.Web.Http;
using System.Web.Security;
using TTCustomSessionStore;
using WCDatabase.Models;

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
            // Mono reads <forms timeout> (the ApiKeyClient cookie lifetime) only here, where .NET
            // reads it on first use of FormsAuthentication.Timeout.
            FormsAuthentication.Initialize();

            AttributeRoutingHttpConfig.Start();
            SwaggerConfig.Register();

            GlobalConfiguration.Configuration.EnsureInitialized();

            // The database is shared with the web site and the web API: an empty one is created and
            // seeded by the context's own migration start, as they do.
            WCCDbContext.SetMigration();
        }

        protected void Application_EndRequest()
        {
            Context.RunRequestCompleted();
        }
    }
}
