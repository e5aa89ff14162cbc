/*
 * Runs one directory-server import job for a background service and reports the outcome as the
 * process exit code. Main first configures log4net from log.config beside the executable. It then
 * checks for three arguments (task token, encoded task string, import type) and confirms the
 * service answers. Depending on the type it decodes the task as version 1 or version 2. ADImporter
 * opens a database connection from the task's connection string and passes the converted server
 * info to the repository import. It also forwards each progress callback to the service under the
 * same token, and it logs any exception during an import and turns it into the failure code.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Data.SqlClient;
using System.Data.Entity;

using WSJobClient;
using WSJobService.Model.ADImport;
using WCDatabase.Models;
using log4net.Config;
using System.IO;

namespace TTaskADImporter
{
    class Program
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        static int Main(string[] args)
        {
            string dllPath = AppDomain.CurrentDomain.BaseDirectory;
            string logConfigPath = Path.Combine(dllPath, @"log.config");
            FileInfo logConfigFile = new FileInfo(logConfigPath);
            // Logging is configured before the argument checks so that even argument errors are
            // written through the file's settings.
            XmlConfigurator.Configure(logConfigFile);

            // Exactly three arguments are expected: args[0] is the token that identifies this task
            // in status updates, args[1] the encoded task, args[2] the import type.
            if (args.Length != 3)
            {
                log.Error("Invalid args parameters. " + args.Length);
                log.Debug("args: " + string.Join(" ,", args));
                return VAR.Failed;
            }
            var client = new WSADClient();
            // When the service does not answer, the process exits with Failed before any database
            // work starts.
            if (!client.IsAvailable())
            {
                log.Error("Failed to callback window service.");
                return VAR.Failed;
            }

            var taskToken = args[0];
            var argsString = args[1];
            // A non-integer third argument makes int.Parse throw here, so the process ends with an
            // unhandled exception instead of Failed; any integer other than 1 or 2 leaves retCode
            // at Failed.
            int type = int.Parse(args[2]);
            log.Info("Do AD importing, type: " + type);
            int retCode = VAR.Failed;
            if (type == 1)
            {
                retCode = DoADServerImport(client, argsString, taskToken);
            }
            else if (type == 2)
            {
                retCode = DoADServerImportV2(client, argsString, taskToken);
            }

            return retCode;
        }

        static int DoADServerImport(WSADClient client, string argsString, string taskToken)
        {
            var task = WSADImportTask.DecodeFrom(argsString);
            // A null result from DecodeFrom is treated as a malformed task string.
            if (task == null)
            {
                log.Error("Invalid args parameters. Failed to decode args.");
                return VAR.Failed;
            }
            var importer = new ADImporter(taskToken, client);
            bool ret = importer.DoImport(task);
            // DoImport returns false both when the repository reports failure and when it caught
            // an exception, so both cases become exit code 1.
            if (ret)
                return VAR.OK;

            log.Error("Failed when calling DoImport().");
            return VAR.Failed;
        }

        static int DoADServerImportV2(WSADClient client, string argsString, string taskToken)
        {
            var task = WSADImportTaskV2.DecodeFrom(argsString);
            if (task == null)
            {
                log.Error("Invalid args parameters. Failed to decode args.");
                return VAR.Failed;
            }
            var importer = new ADImporter(taskToken, client);
            bool ret = importer.DoImportV2(task);
            if (ret)
                return VAR.OK;

            log.Error("Failed when calling DoImport().");
            return VAR.Failed;
        }
    }

    /// <summary>
    /// Binds one task token to the service client for a single run, so the repository's progress
    /// callbacks reach the right task.
    /// </summary>
    class ADImporter
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string TaskToken { get; set; }
        private WSADClient WSClient { get; set; }
        /// <summary>
        /// Holds the most recent return code passed to ProgressCallback.
        /// </summary>
        private WCDatabase.Repository.ADServerRepository.ImportRetCode CurrentStatus;

        public ADImporter(string taskToken, WSADClient client)
        {
            TaskToken = taskToken;
            WSClient = client;
        }

        private System.Data.Common.DbConnection GetDbConnection(string str)
        {
            // Multiple active result sets let the repository keep a reader open while it issues
            // other queries on the same connection; without it such nested queries fail.
            // The configured connection factory gives the provider (SqlClient unless the config names another);
            // the config's DbConfiguration is loaded first, as the context would load it.
            DbConfiguration.LoadConfiguration(typeof(WCCDbContext));
            System.Data.Common.DbConnection conn = Database.DefaultConnectionFactory.CreateConnection(
                new System.Data.Common.DbConnectionStringBuilder { ConnectionString = str, ["MultipleActiveResultSets"] = true }.ToString());
            return conn;
        }

        public bool DoImport(WSADImportTask task)
        {
            try
            {
                log.Debug("Check connection string.");
                var conn = GetDbConnection(task.MainDBConnectionString);
                // The context is built with contextOwnsConnection set to true, so leaving the
                // using block also disposes the connection from GetDbConnection.
                using (var db = new WCCDbContext(conn, true))
                {
                    var repo = new WCDatabase.Repository.ADServerRepository(db);
                    // Maps the task's host, credentials, port, base DN, flags and excluded account
                    // names into the repository's server model.
                    var info = task.ConvertTo();
                    bool ret = repo.DoImport(info, ProgressCallback);
                    return ret;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception. ", ex);
                return false;
            }
        }

        public bool DoImportV2(WSADImportTaskV2 task)
        {
            try
            {
                log.Debug("Check connection string.");
                var conn = GetDbConnection(task.MainDBConnectionString);
                using (var db = new WCCDbContext(conn, true))
                {
                    var repo = new WCDatabase.Repository.ADServerRepository(db);
                    var info = task.ConvertTo();
                    // Version 2 also passes the task's sAMAccountNameList to the repository
                    // alongside the server info.
                    bool ret = repo.DoImportV2(info, task.sAMAccountNameList, ProgressCallback);
                    return ret;
                }
            }
            catch (Exception ex)
            {
                log.Error("Exception. ", ex);
                return false;
            }
        }

        /// <summary>
        /// Called by the repository during the import; for example, (40, 200, code) sends a status
        /// with Current 40, Total 200 and the code cast to int. It always returns true, whatever
        /// the update does.
        /// </summary>
        private bool ProgressCallback(int current, int total, WCDatabase.Repository.ADServerRepository.ImportRetCode retCode)
        {
            CurrentStatus = retCode;

            var status = new WSADImportStatus();
            status.Current = current;
            status.Total = total;
            status.StatusCode = (int)retCode;

            WSClient.UpdateStatus(TaskToken, status);

            return true;
        }


    }

    static class Extension
    {
        public static WCDatabase.DataModels.ADServerInfo ConvertTo(this WSADImportTask src)
        {
            var ret = new WCDatabase.DataModels.ADServerInfo();
            ret.Host = src.Host;
            ret.Account = src.Account;
            ret.Password = src.Password;
            ret.Port = src.Port;
            ret.BaseDN = src.BaseDN;
            ret.IsCreateMyRootCategory = src.IsCreateMyRootCategory;
            ret.IsBuildGroupRelationship = src.IsBuildGroupRelation;
            // The names are appended to the list the new ADServerInfo already holds; a null
            // src.ExcludedAccounts would make this foreach throw.
            foreach (var acname in src.ExcludedAccounts)
                ret.ExcludedAccounts.Add(acname);
            return ret;
        }
    }

    /// <summary>
    /// Exit codes returned from Main: 0 for success, 1 for every failure handled above.
    /// </summary>
    static class VAR
    {
        public const int OK = 0;
        public const int Failed = 1;
    }
}
