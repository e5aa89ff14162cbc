/*
 * Writes a system log entry for a repository post-action event. The account name and guid come
 * from the current AccountSession, and logging goes through a SystemLogRepository built on the
 * DbContext carried by the event args.
 */
using System;
using System.Data.Entity;

using WCDbModel = WCDatabase.Models;

using Sessions = WCWebService.Sessions;

namespace WCWebService.Core
{
    using WCDatabase = WCDatabase.Repository;

    internal static class WSSystemLogCore
    {
        public static void DoPostAction(object sender, WCDatabase.PostActionEventArgs args)
        {
            Sessions.AccountSession session = new Sessions.AccountSession();
            string strSystemName = session.AccountName;
            Guid accountGuid = session.AccountGuid;
            WCDatabase.SystemLogRepository logProcesser = new WCDatabase.SystemLogRepository(args.DbContext);
            logProcesser.Log_PostActionEvent(strSystemName, accountGuid, args);
        }
    }
}
