/*
 * Runs a fixed list of actions round after round on one thread until the volatile stop flag is
 * set, pausing two seconds before each round and before each action.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace WSJobService.Service.Tasks
{
    public class WorkerThread
    {
        public volatile bool _stop;

        public void AddWork(Action action)
        {
            _action_list.Add(action);
        }

        // 在一个线程里依次执行一组动作
        public void DoWork()
        {
            // Clears the flag on entry, so a stop requested before the loop starts is discarded.
            // Otherwise stopping takes effect before the next action or round, never in the middle
            // of an action.
            _stop = false;
            while (!_stop)
            {
                System.Threading.Thread.Sleep(2 * 1000);

                var action_list = _action_list;

                foreach (var action in action_list)
                {
                    System.Threading.Thread.Sleep(2 * 1000);
                    if (_stop)
                    {
                        break;
                    }

                    // A throwing action is logged and skipped; the thread keeps running.
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        log.Error("Worker Thread encoutner error. ", ex);
                        continue;
                    }
                }
            }
        }

        public bool Stop
        {
            get { return _stop; }
            set { _stop = value; }
        }

        private List<Action> _action_list = new List<Action>();
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
