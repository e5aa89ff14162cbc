/*
 * Sends this server's database guid and its main and session connection strings to a local service
 * client so the web server is registered there. Only the client call sits inside the try block. A
 * failure reading the database or a missing connection string propagates to the caller, while a
 * client exception is logged and swallowed.
 */
using log4net;
using System;
using System.Reflection;
using WCDatabase.Models;
using System.Configuration;
using System.Data.SqlClient;
using WCWebService.Models;
using WSJobClient;
using WSJobService.Model;

namespace WCWebService
{
    /// <summary>
    /// Register WCWebService to the local windows service.
    /// </summary>
    internal class RegisterService
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Try to register server info to the local windows service.
        /// </summary>
        public static void RegisterToLocalService()
        {
            string serverGuid = "";
            using (var dbContext = new WCCDbContext())
            {
                var repoDbInfo = new WCDatabase.Repository.DbInfoRepository(dbContext);
                // "N" formats the guid as 32 hex digits without hyphens.
                serverGuid = repoDbInfo.DBServerGuid.ToString("N");
            }

            // The |DataDirectory| placeholder is replaced with the AppDomain's data directory plus
            // a slash, so the receiver gets a literal path rather than the placeholder.
            string mainDbConnection = ConfigurationManager.ConnectionStrings["WCCDbContext"].ConnectionString.Replace("|DataDirectory|", AppDomain.CurrentDomain.GetData("DataDirectory") + "/");
            string sessionDbConnection = ConfigurationManager.ConnectionStrings["TTSessionDbContext"].ConnectionString.Replace("|DataDirectory|", AppDomain.CurrentDomain.GetData("DataDirectory") + "/");
            
            try
            {
                var client = new WSServiceClient();

                var svrInfo = new WSServerInfo();
                svrInfo.ServerGuid = serverGuid;
                svrInfo.MainDbConnection = mainDbConnection;
                svrInfo.SessionDbConnection = sessionDbConnection;

                var retVal = client.RegisterServer(svrInfo);
                // A false result is logged at Info, not Error; only exceptions reach the error
                // log.
                if (retVal)
                {
                    log.Info(string.Format("Register to local windows service successfully."));
                }
                else
                {
                    log.Info(string.Format("Failed to register to local windows service."));
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("Failed to register server to local windows service. "), e);
            }         
        }
    }
}
