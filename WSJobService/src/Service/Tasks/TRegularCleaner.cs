/*
 * Periodic cleanup across all registered servers. DoWork reads the registered server guids and
 * each server's info from the task database. For every server it then runs three cleanups in
 * order: old WCXF tasks, old sessions, and contact event records. Each cleanup catches and logs
 * its own exceptions, so a failure in one does not stop the others or the remaining servers.
 * GetDbConnection supplies the connections for the session and contact cleanups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Data.SqlClient;
using System.Data.Common;
using WSJobService.Model;
using WCDatabase.Repository;
using WCDatabase.Models;
using TTTaskStore;
using TTCustomSessionStore;


namespace WSJobService.Service.Tasks
{
    internal sealed class TRegularCleaner
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public TRegularCleaner()
        {

        }

        private DbConnection GetDbConnection(string connStr)
        {
            // Returns null for a null or empty string. Both callers check for that case before
            // calling.
            if (string.IsNullOrEmpty(connStr)) return null;

            // MARS is turned on and the connect timeout set to 120 seconds on top of whatever the
            // given connection string holds.
            // The configured connection factory gives the provider (SqlClient unless the config names another);
            // the config's DbConfiguration is loaded first, as the context would load it.
            System.Data.Entity.DbConfiguration.LoadConfiguration(typeof(WCCDbContext));
            // The builder's indexer replaces any MultipleActiveResultSets or Connect Timeout value
            // already in the given string, so these two settings always win.
            DbConnection conn = System.Data.Entity.Database.DefaultConnectionFactory.CreateConnection(
                new DbConnectionStringBuilder
                { ConnectionString = connStr, ["MultipleActiveResultSets"] = true, ["Connect Timeout"] = 120 }.ToString()
                );
            return conn;
        }
        private void CleanOldWCXFTasks(WSServerInfo servInfo)
        {
            log.Debug("CleanOldWCXFTasks on server:" + servInfo.ServerGuid);

            // Servers without a main database connection string are skipped.
            if (servInfo == null || string.IsNullOrEmpty(servInfo.MainDbConnection)) return;

            try
            {
                // The coordinator receives the raw connection string, not a connection built by
                // GetDbConnection.
                TTTaskInfoCoordinator coor = new TTTaskInfoCoordinator(servInfo.MainDbConnection);
                coor.CleanOldWCXFTasks();
            }
            catch (Exception exp)
            {
                log.Error("Failed to remove old job info on server " + servInfo.ServerGuid + exp.Message);
            }
        }

        private void CleanOldSessions(WSServerInfo servInfo)
        {
            log.Debug("CleanOldSessions on server: " + servInfo.ServerGuid);

            // Servers without a session database connection string are skipped.
            if (servInfo == null || string.IsNullOrEmpty(servInfo.SessionDbConnection)) return;
            try
            {
                DbConnection sessionDbConn = GetDbConnection(servInfo.SessionDbConnection);
                TTSessionStore.ClearOldSession(sessionDbConn);
            }
            catch (Exception exp)
            {
                log.Error("Failed to clean out old session data on server " + servInfo.ServerGuid + exp.Message);
            }

        }

        private void CleanContactEventRelated(WSServerInfo servInfo)
        {
            log.Debug("CleanContactEventRelated on server:" + servInfo.ServerGuid);

            if (servInfo == null || string.IsNullOrEmpty(servInfo.MainDbConnection)) return;
            try
            {
                DbConnection conn = GetDbConnection(servInfo.MainDbConnection);
                using (WCCDbContext dbContext = new WCCDbContext(conn, true))
                {
                    using (ContactRepository repo = new ContactRepository(dbContext))
                    {
                        // Both calls share one context. If the first one throws, the second is
                        // skipped and the catch logs a single message for both.
                        repo.ClearEventActionTable();
                        repo.ClearDeletedEventRecordsAndAssociates();    
                    }
                }
            }
            catch (Exception exp)
            {
                log.Error("Failed to clear expired contact event actions or deleted contact events on server " + servInfo.ServerGuid + exp.Message);
            }

        }

        public void DoWork()
        {
            log.Info("Regular cleaner is working.");
            // WCX tasks, sessions, invalid events, etc.

            List<String> guidListOfServerInfo = null;
            List<WSServerInfo> serverInfoList = new List<WSServerInfo>();
            // The task context is disposed once the server list is read, before any cleanup
            // begins.
            using (TTTaskDbContext dbContext = new TTTaskDbContext())
            {
                TTTaskDbHelper dbHelper = new TTTaskDbHelper(dbContext);

                guidListOfServerInfo = dbHelper.GetRegisterServerGuidList();
                foreach (String guid in guidListOfServerInfo)
                {
                    WSServerInfo servInfo = dbHelper.GetServerInfo(guid);
                    // Guids whose info lookup returns null are left out of the cleanup.
                    if (servInfo != null)
                        serverInfoList.Add(servInfo);
                }
            }
            int serverInfoListCount = serverInfoList.Count();

            log.Info("Server info list count: " + serverInfoListCount);

            foreach (WSServerInfo servInfo in serverInfoList)
            {
                log.Info("Clean task on server: " + servInfo.ServerGuid);
                this.CleanOldWCXFTasks(servInfo);
                this.CleanOldSessions(servInfo);
                this.CleanContactEventRelated(servInfo);

                log.Info("Clean task done on server: " + servInfo.ServerGuid);
                // The pause follows every server, the last one included, so four servers add 20
                // seconds to a run.
                Thread.Sleep(5000);
            }
        }
    }
}
