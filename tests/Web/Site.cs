using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using Tests.Sqlite;
using WCDatabase.Models;
using WCDatabase.Repository;
using WorldCardCloud;
using WorldCardCloud.Custom;

namespace Tests.Web
{
    /// <summary>
    /// Runs 018's controllers as a request of the site would: an HttpContext with a session that
    /// lasts as long as this browser, the site's routes, and the account the test signs in as
    /// (the principal Global.asax makes from the forms ticket). Actions are called directly, i.e.
    /// behind [RequireRegister]'s licence check, which the licence test runs on its own.
    /// </summary>
    class Browser
    {
        static Browser()
        {
            // Mono's System.Web reads its sections (forms authentication) from the site's folder,
            // here the test run's, and once started reads all configuration as a hosted site's:
            // outside a host the test run's own config file is put back.
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            var field = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            var own = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            if (field != null && own != null)
                field.SetValue(null, Activator.CreateInstance(own, true));
        }

        private readonly HttpSessionStateContainer _session = new HttpSessionStateContainer(
            Guid.NewGuid().ToString("N"), new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
            20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);

        public CustomPrincipal User { get; private set; }

        private Request _request;

        /// <summary>A new data folder with the site's database made and seeded as at its start
        /// (Global.asax), the event store folder inside it.</summary>
        public static DataFolder Database()
        {
            WCCDbContext.SetMigration();
            var folder = new DataFolder().Initialize<WCCDbContext>().Initialize<WCRegModule.Model.RegDbContext>();
            ContactRepository.CreateEventStoreFolder(Path.Combine(folder.Path, "FileSystem"));
            return folder;
        }

        public static Browser Admin()
        {
            using (var db = new WCCDbContext())
            {
                var admin = new AccountRepository(db).GetAdmin();
                return new Browser().SignIn(admin.Guid, admin.Name, AccountRoles.Normal | AccountRoles.Administrator);
            }
        }

        public Browser SignIn(Guid accountGuid, string name, AccountRoles roles)
        {
            User = new CustomPrincipal(new CustomPrincipalSerializeModel { AccountGuid = accountGuid, AccountName = name, Roles = roles });
            return this;
        }

        /// <summary>A controller for one request of this browser (made by page script when ajax),
        /// a POST when it has a body.</summary>
        public T Open<T>(bool ajax = false, byte[] body = null) where T : Controller, new()
        {
            _request = new Request(ajax ? "X-Requested-With=XMLHttpRequest" : "", body);
            var context = new HttpContext(_request);
            SessionStateUtility.AddHttpSessionStateToContext(context, _session);
            context.User = User;
            HttpContext.Current = context;

            var wrapper = new HttpContextWrapper(context);
            var routeData = new RouteData();
            routeData.Values["controller"] = typeof(T).Name.Replace("Controller", "");
            routeData.Values["action"] = "Index";
            var controller = new T();
            controller.ControllerContext = new ControllerContext(wrapper, routeData, controller);
            controller.Url = new UrlHelper(new RequestContext(wrapper, routeData), RouteTable.Routes);
            return controller;
        }

        /// <summary>The bytes the last request wrote to its response.</summary>
        public byte[] Served()
        {
            HttpContext.Current.Response.Flush();
            return _request.Output.ToArray();
        }

        /// <summary>A request of the site rooted at the test run's folder.</summary>
        class Request : SimpleWorkerRequest
        {
            private readonly byte[] _body;
            public readonly MemoryStream Output = new MemoryStream();

            public Request(string query, byte[] body)
                : base("/", AppDomain.CurrentDomain.BaseDirectory, "Main/Index", query, new StringWriter())
            {
                _body = body;
            }

            public override string GetHttpVerbName() => _body == null ? "GET" : "POST";

            public override byte[] GetPreloadedEntityBody() => _body;

            public override string GetKnownRequestHeader(int index) =>
                index == HeaderContentLength && _body != null ? _body.Length.ToString() : base.GetKnownRequestHeader(index);

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                Output.Write(data, 0, length);
            }

            public override string MapPath(string virtualPath)
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, virtualPath.TrimStart('/'));
            }
        }

        /// <summary>A JSON result's data member, e.g. Json(result, "errCode").</summary>
        public static object Json(ActionResult result, string member)
        {
            object data = ((JsonResult)result).Data;
            var type = data.GetType();
            var field = type.GetField(member);
            return field != null ? field.GetValue(data) : type.GetProperty(member).GetValue(data, null);
        }
    }
}
