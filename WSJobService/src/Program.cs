/*
 * Runs MainService in one of two ways: in the foreground as a console program, or hosted by the
 * service control manager through JobService. Both paths create one MainService, call Start, and
 * later call Stop on that same instance.
 */
using System;
using System.ServiceProcess;
using System.Threading;

[assembly: log4net.Config.XmlConfigurator]

namespace WSJobService
{
    internal static class Program
    {
        /// <summary>
        /// "--console" runs MainService in the foreground until Ctrl+C; without it the program is a
        /// service (mono-service or the service control manager).
        /// </summary>
        private static void Main(string[] args)
        {
            // The first argument has leading dashes and slashes trimmed and is compared without
            // regard to case, so "--console", "-Console" and "/console" all choose console mode.
            if (args.Length > 0 && args[0].TrimStart('-', '/').Equals("console", StringComparison.OrdinalIgnoreCase))
            {
                var service = new MainService();
                var stop = new ManualResetEvent(false);
                // Setting e.Cancel keeps the process from ending at Ctrl+C, so that the wait below
                // returns and service.Stop() runs before Main exits.
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                service.Start();
                Console.WriteLine("WSJobService is running. Press Ctrl+C to stop.");
                stop.WaitOne();
                service.Stop();
                return;
            }

            ServiceBase.Run(new JobService());
        }
    }

    internal sealed class JobService : ServiceBase
    {
        private MainService _service;

        public JobService()
        {
            this.ServiceName = "WSJobService";
        }

        /// <summary>
        /// A new MainService is made on every start, and OnStop stops the instance that the last
        /// start created.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            this._service = new MainService();
            this._service.Start();
        }

        protected override void OnStop()
        {
            this._service.Stop();
        }
    }
}
