using System.Web.Http;
using Microsoft.Owin.Hosting;
using System;

namespace WSJobService.Service
{
    public class ApiService : IService
    {
        private StartOptions _option;
        private IDisposable _server;

        public ApiService()
        {
            this._option = new StartOptions();
            this._option.Urls.Add("http://localhost:38360");
            this._option.Urls.Add("http://127.0.0.1:38360");
            this._option.Urls.Add(string.Format("http://{0}:38360", Environment.MachineName));
        }

        public void Start()
        {
            this._server = WebApp.Start<WebApi.Startup>(this._option);
        }

        public void Stop()
        {
            // The null check makes Stop do nothing if it runs before Start or a second time.
            if (this._server != null)
            {
                this._server.Dispose();
                this._server = null;
            }
        }
    }
}
