using System;
using System.Linq;
using System.Web.Http.Filters;
using System.Web.Http.Controllers;
using System.Web.Http;
using System.Net.Http;
using System.Net;
using WCDatabase.Repository;
using WCDatabase.Models;
using WCRegModule.RegInfo;
using System.Runtime.Caching;

namespace DorsaNo
{
    /// <summary>
    /// Blocks every action of a marked controller with 403 unless the registration information
    /// enables the client API.
    /// </summary>
    class ClientApiAttribute : ActionFilterAttribute
    {
        private static readonly ObjectCache cache = MemoryCache.Default;
        /// <summary>
        /// The key must not be shared with anything else stored in MemoryCache.Default, because the
        /// whole process uses that cache.
        /// </summary>
        private const string Key_Cached = "CAA_IsApiEnabled_1423119352770";

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            //check api is enabled.
            if (!IsApiEnabled())
            {
                actionContext.Response = new HttpResponseMessage(HttpStatusCode.Forbidden);
                return;
            }

            base.OnActionExecuting(actionContext);
        }

        private bool IsApiEnabled()
        {
            // Between the Contains check and the read the entry can expire, so the indexer can
            // return null and the cast then throws.
            if (cache.Contains(Key_Cached))
            {
                return (bool)cache[Key_Cached];
            }
            
            bool r = false;
            using (WCCDbContext dbContext = new WCCDbContext())
            {
                DbInfoRepository dbRepo = new DbInfoRepository(dbContext);
                string dbInfoString = dbRepo.RegDbInfoString;

                // The registration data is read from the database only when the cache is empty or
                // expired, at most about once every 30 minutes per process.
                // No or unreadable registration data gives null: the client API is then not enabled.
                RegInfoBase regInfo = RegInfoChooser.ConvertFromDbInfo(dbInfoString);
                r = regInfo != null && regInfo.IsEnableClientAPI();
                
                // An absolute expiry of 30 minutes means a licence change can take up to that long
                // to take effect. Add does nothing if another request already stored a value.
                cache.Add(Key_Cached, r, DateTime.Now.AddMinutes(30));
            }
            
            return r;
        }

    }
}
