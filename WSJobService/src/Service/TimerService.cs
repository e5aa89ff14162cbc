/*
 * Runs registered actions on a System.Timers.Timer. The constructor adds TRegularCleaner.DoWork
 * and enables the timer with a two-minute first delay, so it is already running before Start is
 * called. The first tick switches to a randomized interval near one hour, and each tick runs every
 * action, logging and swallowing exceptions.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

using WSJobService.Service.Tasks;

namespace WSJobService.Service
{
    public class TimerService : IService
    {
        public TimerService()
        {
            _action_list.Add(_task01.DoWork);

            double first_interval = _CalcInterval(true);
            _timer = new System.Timers.Timer(first_interval);
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimerElapsed);
            _timer.Enabled = true;
        }

        private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if(_first)
            {
                _first = false;

                // Chosen only once, on the first tick, and later ticks keep it. Setting Interval
                // restarts the countdown from this tick.
                _timer.Interval = _CalcInterval(false);
            }

            log.Info("On timer elapsed.");

            foreach (var action in _action_list)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    log.Error("Timer action failed. ", ex);
                }
            }
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        private List<Action> _action_list = new List<Action>();
        private TRegularCleaner _task01 = new TRegularCleaner();
        private const double kMinute = 60000;
        private const double kHour = kMinute * 60;
        private System.Timers.Timer _timer;
        private volatile bool _first = true;

        /// <summary>
        /// The later interval is one hour plus up to five minutes; with NextDouble 0.5 it is
        /// 3,600,000 + 150,000 = 3,750,000 ms, 62.5 minutes.
        /// </summary>
        private double _CalcInterval(bool first)
        {
            if(first)
            {
                return 2 * kMinute;
            }

            Random rnd = new Random();
            return kHour + (5 * kMinute * rnd.NextDouble());
        }

        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
