/*
 * Base for controllers that need the logged-in account: it exposes the session's account name and
 * guid and logs post-action events with that identity.
 */
using log4net;
using System.Net.Http;
using System.Web.Http;
using AttributeRouting;
using AttributeRouting.Web.Http;
using WCDatabase.Repository;
using WCWebService.Sessions;

namespace WCWebService.Controllers

{
    public abstract class BaseController : ApiController
    {
        protected void HandlePostAction(
           object sender, PostActionEventArgs args)
        {
            // A fresh session is read here. The log repository is built on the event's DbContext,
            // so the entry is written through that same context.
            var actSession = new AccountSession();
            var accountName = actSession.AccountName;
            var accountGuid = actSession.AccountGuid;

            var logRepo = new WCDatabase.Repository.SystemLogRepository(args.DbContext);
            logRepo.Log_PostActionEvent(accountName, accountGuid, args);
        }

        protected string GetAccountName()
        {
            return _actSession.AccountName;
        }

        protected System.Guid GetAccountGuid()
        {
            return _actSession.AccountGuid;
        }

        private AccountSession _actSession = new AccountSession();
    }
}
