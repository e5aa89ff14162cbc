/*
 * Finds and renders the site's views inside the test run. Every .cshtml under the site's Views
 * folder is compiled in memory into one type per virtual path. The static constructor installs one
 * instance as the only view engine and as the virtual path factory, so view lookup, layouts,
 * partials and _ViewStart all resolve against that compiled table. Render asks MVC's engines for
 * the view; the engine's file checks go through Exists, which triggers Compile on first use. The
 * Page objects created for a found view instantiate the compiled class at render time. _ViewStart
 * runs only for full views, not for partials.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Mvc;
using System.Web.Mvc.Razor;
using System.Web.Razor;
using System.Web.WebPages;
using System.Xml.Linq;
using Microsoft.CSharp;
using Xunit;

namespace Tests.Views
{
    /// <summary>
    /// Renders 018's views in the test run as the site does: MVC's Razor view engine looks the
    /// view up under ~/Views by its own location rules, and the .cshtml files (with _ViewStart and
    /// the layout) are turned into C# by MVC's Razor host with the namespaces of Views/Web.config and
    /// compiled once, since outside a hosted site there is no BuildManager to do it.
    /// </summary>
    class SiteViews : RazorViewEngine, IVirtualPathFactory
    {
        /// <summary>
        /// The site folder is found from this source file's directory: from tests/Views, two levels
        /// up and then WorldCardCloud. This relies on the source tree still being at the path
        /// recorded when the tests were built.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(Here(), "..", "..", "WorldCardCloud"));
        /// <summary>
        /// Lazy compiles all views only once, on the first lookup, and its default mode lets only
        /// one thread run Compile.
        /// </summary>
        static readonly Lazy<Dictionary<string, Type>> Pages = new Lazy<Dictionary<string, Type>>(Compile);

        /// <summary>
        /// Read once from the site's appSettings in the static constructor and copied into every
        /// ViewContext.
        /// </summary>
        static readonly bool ClientValidation, Unobtrusive;

        /// <summary>
        /// CallerFilePath is filled in at build time with this source file's full path.
        /// </summary>
        static string Here([CallerFilePath] string file = "") { return Path.GetDirectoryName(file); }

        static SiteViews()
        {
            // With the null location cache, every lookup goes through FileExists again and no
            // result is cached between renders.
            var engine = new SiteViews { ViewLocationCache = DefaultViewLocationCache.Null };
            // Clearing first makes this engine the only one asked, so no other engine can find a
            // view the site would not find.
            ViewEngines.Engines.Clear();
            ViewEngines.Engines.Add(engine);
            // Registered as the virtual path factory, the engine also serves the layouts, partials
            // and _ViewStart pages that pages request by path.
            VirtualPathFactoryManager.RegisterVirtualPathFactory(engine);
            // The site's own settings for the HTML helpers (Web.config appSettings).
            var settings = XDocument.Load(Path.Combine(Root, "Web.config")).Descendants("appSettings").Elements("add")
                .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
            string value;
            // A missing key gives false, while a value that is not a boolean makes bool.Parse
            // throw and fails the type's initialization.
            ClientValidation = settings.TryGetValue("ClientValidationEnabled", out value) && bool.Parse(value);
            Unobtrusive = settings.TryGetValue("UnobtrusiveJavaScriptEnabled", out value) && bool.Parse(value);
        }

        /// <summary>Finds the view a view or partial view result names, as MVC does for the action
        /// the controller runs, and renders it with the result's model and ViewBag.</summary>
        public static string Render(ControllerBase controller, string action, ActionResult result)
        {
            // If the action returned anything but a view or partial view result (a redirect or
            // JSON, for example), the test fails here.
            var viewResult = Assert.IsAssignableFrom<ViewResultBase>(result);
            var context = controller.ControllerContext;
            // The action route value is set as MVC's routing would set it, so the lookup and the
            // view see the action being rendered.
            context.RouteData.Values["action"] = action;
            // A result with no view name uses the action's name: View() returned from Index finds
            // the view named Index.
            var name = string.IsNullOrEmpty(viewResult.ViewName) ? action : viewResult.ViewName;
            // Partial results use the partial lookup; full views are looked up with no master
            // name.
            var found = viewResult is PartialViewResult
                ? ViewEngines.Engines.FindPartialView(context, name)
                : ViewEngines.Engines.FindView(context, name, null);
            // A missing view throws with every location that was searched, which shows which
            // folder or name did not match.
            if (found.View == null)
                throw new InvalidOperationException(name + " not found in " + string.Join(", ", found.SearchedLocations));
            var writer = new StringWriter();
            // The site's validation settings are applied so the HTML helpers emit the same
            // attributes as on the site.
            var viewContext = new ViewContext(context, found.View, viewResult.ViewData, viewResult.TempData, writer)
            {
                ClientValidationEnabled = ClientValidation, UnobtrusiveJavaScriptEnabled = Unobtrusive
            };
            found.View.Render(viewContext, writer);
            return writer.ToString();
        }

        protected override bool FileExists(ControllerContext controllerContext, string virtualPath)
        {
            return Exists(virtualPath);
        }

        protected override IView CreateView(ControllerContext controllerContext, string viewPath, string masterPath)
        {
            return new Page(viewPath, true);
        }

        protected override IView CreatePartialView(ControllerContext controllerContext, string partialPath)
        {
            return new Page(partialPath, false);
        }

        public bool Exists(string virtualPath)
        {
            // MVC asks with paths such as "~/Views/Main/Index.cshtml"; trimming the '~' gives the
            // "/Views/..." keys that Compile stores.
            return Pages.Value.ContainsKey(virtualPath.TrimStart('~'));
        }

        public object CreateInstance(string virtualPath)
        {
            // A new page object is created on every call, so no page state carries over between
            // renders.
            return Activator.CreateInstance(Pages.Value[virtualPath.TrimStart('~')]);
        }

        class Page : IView
        {
            private readonly string _path;
            private readonly bool _runViewStart;

            public Page(string path, bool runViewStart)
            {
                _path = path;
                _runViewStart = runViewStart;
            }

            public void Render(ViewContext viewContext, TextWriter writer)
            {
                // CreateInstance reads only the static compiled table, so a throwaway engine
                // instance is enough to reach it.
                var page = (WebViewPage)new SiteViews().CreateInstance(_path);
                page.VirtualPath = _path;
                page.ViewContext = viewContext;
                page.ViewData = viewContext.ViewData;
                // InitHelpers builds the page's helpers from the context, so it must come after
                // ViewContext and ViewData are set.
                page.InitHelpers();
                // Only full views get a start page, looked up as _ViewStart.cshtml; partials get
                // null, so no layout applies to them.
                var start = _runViewStart ? StartPage.GetStartPage(page, "_ViewStart", new[] { "cshtml" }) : null;
                // Runs the start page, then the view, then any layout it names, writing everything
                // into the given writer.
                page.ExecutePageHierarchy(new WebPageContext(viewContext.HttpContext, null, null), writer, start);
            }
        }

        /// <summary>
        /// Converts each view to C# and compiles them all in one in-memory assembly. It then maps
        /// each virtual path to its type, or throws on the first parse failure or on any compile
        /// error.
        /// </summary>
        static Dictionary<string, Type> Compile()
        {
            // The namespaces listed in Views/Web.config are the ones the site's views import, so
            // the generated code needs them too.
            var namespaces = XDocument.Load(Path.Combine(Root, "Views", "Web.config")).Descendants("namespaces")
                .Elements("add").Select(e => (string)e.Attribute("namespace")).ToList();
            var units = new List<System.CodeDom.CodeCompileUnit>();
            var classes = new Dictionary<string, string>();
            foreach (var file in Directory.GetFiles(Path.Combine(Root, "Views"), "*.cshtml", SearchOption.AllDirectories))
            {
                // The path relative to the site, with forward slashes:
                // Root\Views\Main\Index.cshtml becomes "/Views/Main/Index.cshtml". The + 1 skips
                // the separator after Root.
                var virtualPath = "/" + file.Substring(Root.Length + 1).Replace('\\', '/');
                var host = new MvcWebPageRazorHost(virtualPath, file);
                namespaces.ForEach(n => host.NamespaceImports.Add(n));
                // "/Views/Main/Index.cshtml" becomes the class name
                // "_Page_Views_Main_Index_cshtml".
                var className = "_Page" + virtualPath.Replace('/', '_').Replace('.', '_');
                using (var reader = new StreamReader(file))
                {
                    // The classes are generated into the "ASP" namespace, and the file path is
                    // passed as the source name used in the generated code.
                    var generated = new RazorTemplateEngine(host).GenerateCode(reader, className, "ASP", file);
                    // A parse failure throws with the view's path and every parser error.
                    if (!generated.Success)
                        throw new InvalidOperationException(virtualPath + ": " + string.Join("; ", generated.ParserErrors.Select(e => e.ToString())));
                    units.Add(generated.GeneratedCode);
                }
                // The full type name is kept so the compiled type can be found again after the
                // build.
                classes[virtualPath] = "ASP." + className;
            }
            var parameters = new CompilerParameters { GenerateInMemory = true };
            // Microsoft.CSharp is needed for views that use dynamic members such as ViewBag, and
            // the resource and site assemblies hold the types the views use.
            parameters.ReferencedAssemblies.Add(typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly.Location);
            parameters.ReferencedAssemblies.Add(typeof(WCResources.Resource).Assembly.Location);
            parameters.ReferencedAssemblies.Add(typeof(WorldCardCloud.FilterConfig).Assembly.Location);
            // Every loaded assembly that has a file is also referenced; dynamic ones and those
            // without a location are skipped because they have no path to reference.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location)))
                parameters.ReferencedAssemblies.Add(assembly.Location);
            var results = new CSharpCodeProvider().CompileAssemblyFromDom(parameters, units.ToArray());
            // Warnings are ignored. Errors are all reported together with their file and line.
            var errors = results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
            if (errors.Count > 0)
                throw new InvalidOperationException(string.Join(Environment.NewLine, errors.Select(e => e.FileName + "(" + e.Line + "): " + e.ErrorText)));
            // GetType is called with throwOnError, so a class that did not come out of the build
            // fails loudly here.
            return classes.ToDictionary(c => c.Key, c => results.CompiledAssembly.GetType(c.Value, true));
        }
    }
}
