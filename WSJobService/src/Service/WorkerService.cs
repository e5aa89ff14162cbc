/*
 * Runs the two import loops on dedicated threads: one WorkerThread repeats the WCXF importer's
 * DoPickAndImport, and another repeats the AD account importer's. Start sets each loop's stop flag
 * to false and starts a new thread for it. Stop only sets the flags, so each thread ends after its
 * current action or pause and is not joined.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WSJobService.Service.Tasks;

namespace WSJobService.Service
{
    public class WorkerService : IService
    {
        public WorkerService()
        {
            // WCXF
            _wcxf_worker = new WorkerThread();
            _wcxf_importer = new TWCXFImporter();
            _wcxf_worker.AddWork(_wcxf_importer.DoPickAndImport);

            // AD
            _ad_worker = new WorkerThread();
            _ad_account_importer = new TTADAccountImporter();
            _ad_worker.AddWork(_ad_account_importer.DoPickAndImport);

            taskList = new List<Thread>();
        }

        private void EnableWork(WorkerThread work)
        {
            work.Stop = false;
            // Each call creates a new thread, so calling Start twice runs two loops over the same
            // WorkerThread and importer.
            var _workerThread = new Thread(work.DoWork);
            taskList.Add(_workerThread);
            _workerThread.Start();
        }

        private void DisableWork(WorkerThread work)
        {
            work.Stop = true;
        }

        public void Start()
        {
            Console.WriteLine("Start worker thread.");
            EnableWork(_wcxf_worker);
            EnableWork(_ad_worker);
        }

        public void Stop()
        {
            Console.WriteLine("Stop worker thread.");

            DisableWork(_wcxf_worker);
            DisableWork(_ad_worker);

            // Clearing the list drops the thread references; threads still finishing keep running.
            taskList.Clear();
        }

        private List<Thread> taskList;
        private WorkerThread _wcxf_worker;
        private TWCXFImporter _wcxf_importer;

        private WorkerThread _ad_worker;
        private TTADAccountImporter _ad_account_importer;
    }
}
