/*
 * Keeps one process-wide registration checker, created on first use of Current, which refreshes
 * the shared WCRegInfoHelper and records the database server's Guid in it.
 * CheckRegisterInformation runs a fixed chain of registration checks and throws WCCServerException
 * for the first failure. Every call, passing or failing, schedules a Reload for when the current
 * request completes.
 */
using log4net;
using System;
using System.Web;
using WCRegModule;
using WorldCardCloud.Exceptions;
using WCDatabase.Models;
using TTCustomSessionStore;

namespace WorldCardCloud.Helpers
{
    sealed class WCCRegHelper
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once even under concurrent first
        /// access, and Reload runs before Current returns it.
        /// </summary>
        private static Lazy<WCCRegHelper> _lazy = new Lazy<WCCRegHelper>(() => { var helper = new WCCRegHelper(); helper.Reload(); return helper;}); 

        public static WCCRegHelper Current 
        { 
            get 
            {
                 return _lazy.Value;
            } 
        }

        private object _lock = new object();
        private WCCRegHelper()
        {
        }

        private WCRegInfoHelper GetRegInfo()
        {
            return WCRegInfoHelper.SharedInstance;
        }

        /// <summary>
        /// Reloads the shared registration info and passes it the database server Guid in "N"
        /// format (32 hex digits, no hyphens). It then stores regInfo's db info string in the
        /// repository's RegDbInfoString and disposes the context.
        /// </summary>
        internal void Reload()
        {
            WCRegInfoHelper regInfo = this.GetRegInfo();
            regInfo.Reload();

            using (WCCDbContext dbContext = new WCCDbContext())
            {
                WCDatabase.Repository.DbInfoRepository dbRepo = new WCDatabase.Repository.DbInfoRepository(dbContext);
                string currentServerGuid = dbRepo.DBServerGuid.ToString("N");
                regInfo.SetCurrentServerGuid(currentServerGuid);
                string dbInfo = regInfo.GetDbInfoString();
                dbRepo.RegDbInfoString = dbInfo;
            }
        }

        /// <summary>
        /// The lock covers only fetching the shared instance. The checks run in a fixed order and
        /// the first failure decides the error code, so an install that is both unregistered and
        /// expired reports NonRegistered.
        /// </summary>
        internal void CheckRegisterInformation()
        {
            WCRegInfoHelper regInfo = null;
            lock (_lock)
            {
                regInfo = this.GetRegInfo();
            }

            Action exposeCallback = () =>
            {
                // Without a current HttpContext, as outside a request, no reload is scheduled.
                if (HttpContext.Current != null)
                {
                    HttpContext.Current.OnRequestCompleted((context) =>
                    {
                        this.Reload();
                    });
                }
            };

            if (regInfo == null)
            {
                exposeCallback();
                throw new WCCServerException(WCCServerException.ErrorCode.NoRegInfo);
            }
            if (!regInfo.IsCOMInstalled())
            {
                exposeCallback();
                throw new WCCServerException(WCCServerException.ErrorCode.ComNotLoaded);
            }
            if (!regInfo.IsRegistered())
            {
                exposeCallback();
                throw new WCCServerException(WCCServerException.ErrorCode.NonRegistered);
            }
            if (!regInfo.IsEnabled())
            {
                exposeCallback();
                throw new WCCServerException(WCCServerException.ErrorCode.NotEnabled);
            }
            if (!regInfo.IsValidHardwareInfo())
            {
                exposeCallback();
                throw new WCCServerException(WCCServerException.ErrorCode.InvalidHardwareInfo);
            }
            if (regInfo.IsExpired())
            {
                exposeCallback();
                throw new WCCServerException(WCCServerException.ErrorCode.Expired);
            }
            if (!regInfo.IsPassCountCheck())
            {
                exposeCallback();
                throw new WCCServerException(WCCServerException.ErrorCode.ExceedServerCount);
            }

            // A reload is queued on success too, so registration changes are picked up after each
            // checked request.
            exposeCallback();
        }

        /// <summary>
        /// Opens its own context for each call and disposes it once the repository answers.
        /// </summary>
        internal bool IsAccountExceed()
        {
            using (var dbContext = new WCCDbContext())
            {
                var repo = new WCDatabase.Repository.AccountRepository(dbContext);
                return repo.IsExceedAccountLimit();
            }
        }
    }
}
