/*
 * Builds the API, timer and worker services in its constructor, and Start and Stop pass each call
 * on to all three, one after another in that list order.
 */
using System.Collections.Generic;
using WSJobService.Service;

namespace WSJobService
{
    public class MainService : IService
    {
        private List<IService> _services = new List<IService>();

        public MainService()
        {
            this._services.Add(new ApiService());
            this._services.Add(new TimerService());
            this._services.Add(new WorkerService());
        }

        public void Start()
        {
            this._services.ForEach(serv => serv.Start());
        }

        public void Stop()
        {
            this._services.ForEach(serv => serv.Stop());
        }
    }
}
