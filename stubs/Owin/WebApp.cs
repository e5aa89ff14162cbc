// Stand-in for Microsoft.Owin.Hosting's WebApp (not served): creates the Startup class, calls its
// Configuration(IAppBuilder) as OWIN does, and serves the registered handler on the given URLs.
using System;
using System.Net.Http;
using Owin;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start<TStartup>(StartOptions options)
        {
            var builder = new AppBuilder();
            object startup = Activator.CreateInstance(typeof(TStartup));
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { builder });

            object handler;
            builder.Properties.TryGetValue(WebApiAppBuilderExtensions.HandlerKey, out handler);
            return new HttpListenerServer(options.Urls, handler as HttpMessageHandler);
        }
    }
}
