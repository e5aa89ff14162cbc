/*
 * Serves the AD login and server-list endpoints under api/ad. Each action builds its own result
 * object and hands it to a new WSADAccountCore, which fills it. Any exception is turned into a
 * failed result, so callers always get a result body instead of an error response. The {version}
 * login route answers other versions with an invalid-version result.
 */
using log4net;
using System.Net.Http;
using System.Web.Http;
using AttributeRouting;
using AttributeRouting.Web.Http;

using WCWebService.Models.Account;
using WCWebService.Sessions;
using WCWebService.Core.Account;
using WCWebService.Models;
using WCWebService.Custom;
using WCWebService.Models.ADAccount;
using WCWebService.Core.ADAccount;
using WCWebService.Models.Base;
using WCWebService.Core;

namespace WCWebService.Controllers
{
    [RouteArea("api/ad")]
    public class ADController : ApiController
    {
        [POST("v1.5/login")]
        [HttpPost]
        public WSServerResultV11 Login_v15(WSADAccount account)
        {
            var retVal = new WSServerResultV11();

            // Null or invalid input is rejected with INVALID_USER_REQUEST before any core work
            // runs.
            if (account == null || !account.IsValidInputParameter())
            {
                retVal.Failed(WSRetCode.INVALID_USER_REQUEST, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return retVal;
            }

            try
            {
                var core = new WSADAccountCore();
                // LoginV15 reports its outcome by filling retVal rather than returning a value, so
                // the same object is sent back.
                core.LoginV15(account, retVal);
                return retVal;
            }
            catch (System.Exception e)
            {
                retVal.Failed(e);
                return retVal;
            }            
        }

        [POST("{version}/login")]
        [HttpPost]
        public WSServerResultV11 InvalidLogin(string version, WSADAccount account)
        {
            var retVal = new WSServerResultV11();
            // Both the version and the account are ignored; this route only ever yields the
            // invalid-version failure.
            retVal.Failed_InvalidVersion();
            return retVal;
        }



        [POST("list")]
        [HttpPost]
        public WSADServerResult GetADServerList()
        {
            var retVal = new WSADServerResult();
            try
            {
                var core = new WSADAccountCore();
                core.FillADServerList(retVal);
                return retVal;
            }
            catch (System.Exception e)
            {
                retVal.Failed(e);
                return retVal;
            }
        }
    }

 }
