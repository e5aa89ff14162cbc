using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Security;
using WCDatabase.Models;
using TTCustomSessionStore;
using WCDatabase.Repository;

namespace WCWebService
{
    public class WebApiApplication : HttpApplication
    {
        /// <summary>
        /// Event images and attachments are kept under the site's App_Data, beside the database.
        /// </summary>
        private const string EventStoreFolder = "~/App_Data/FileSystem";

        protected void Application_Start()
        {
            log4net.Config.XmlConfigurator.Configure();
            // Mono reads the forms settings (the ApiKeyWS cookie's lifetime) only when asked to.
            FormsAuthentication.Initialize();

            AttributeRoutingHttpConfig.Start();
            GlobalConfiguration.Configuration.EnsureInitialized();

            // An empty database is created and seeded by the context's own migration start.
            WCCDbContext.SetMigration();
            ContactRepository.CreateEventStoreFolder(HostingEnvironment.MapPath(EventStoreFolder));

            RegisterService.RegisterToLocalService();
        }

        /// <summary>
        /// Runs what the request asked to run once it completes, such as saving its session.
        /// </summary>
        protected void Application_EndRequest()
        {
            Context.RunRequestCompleted();
        }
    }
}
