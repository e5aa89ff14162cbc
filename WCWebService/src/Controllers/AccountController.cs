/*
 * Serves account endpoints under api/account: versioned login, logout, account info and password
 * reset. The unversioned, v1.0.1 and v1.1 logins and the {version} catch-all all return an
 * invalid-version result, so v1.2 is the working login here. Session-based actions read the
 * caller's identity from a new AccountSession. Every action catches exceptions into a failed
 * result, so the response body always carries a result object.
 */
using log4net;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using AttributeRouting;
using AttributeRouting.Web.Http;
using WebAPI.OutputCache;

using WCWebService.Models.Account;
using WCWebService.Sessions;
using WCWebService.Core.Account;
using WCWebService.Models;
using WCWebService.Custom;
using WCWebService.Models.Base;

namespace WCWebService.Controllers
{
    [RouteArea("api/account")]
    public class AccountController : ApiController
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Web API creates a controller per request, so this core instance is used only by the
        /// actions of one request.
        /// </summary>
        private WSAccountCore _core = new WSAccountCore();

        [POST("login")]
        [ActionName("login")]
        [HttpPost]
        public WSServerResult Login(WSAccount account)
        {
            // The request body is ignored; this route exists only to tell clients to use a
            // versioned login.
            var retVal = new WSServerResult();
            retVal.Failed_InvalidVersion();
            return retVal;
        }

        [HttpPost]
        [POST("v1.0.1/login")]
        public WSServerResult Login_v101(WSAccount_v101 account)
        {
            var retVal = new WSServerResult();
            retVal.Failed_InvalidVersion();
            return retVal;
        }

        [HttpPost]
        [POST("v1.1/login")]
        public WSServerResultV11 Login_v11(WSAccount_v101 account)
        {
            var retVal = new WSServerResultV11();
            retVal.Failed_InvalidVersion();
            return retVal;
        }

        [HttpPost]
        [POST("v1.2/login")]
        public WSServerResultV11 Login_v12(WSAccount_v101 account)
        {
            var retVal = new WSServerResultV11();
            try
            {
                // Server info is filled first so it is present in the result even when the
                // parameter check below ends the request.
                _core.FillServerInfo(retVal);

                // PrevCheckParameters writes its own failure into retVal, so a false return just
                // sends that result back.
                if (!_core.PrevCheckParameters(account, retVal))
                {
                    return retVal;
                }

                _core.IsValidAccount(account, retVal);
                // The server time is stamped whatever IsValidAccount decided. It is not set on the
                // early return or after an exception.
                retVal.CurrentServerTimeUTC = new Models.Base.WSDateTime(System.DateTime.UtcNow);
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
        public WSServerResult InvalidLogin(string version, WSAccount_v101 account)
        {
            // A WSServerResultV11 is returned through the WSServerResult signature, so clients get
            // the V11 shape here as well.
            var retVal = new WSServerResultV11();
            retVal.Failed_InvalidVersion();            
            return retVal;
        }


        /// <summary>
        /// [2015-08-01] Account(Login) Session 파기를 위한 API 추가        
        /// </summary>
        [RequireAuthorize]
        [CacheOutput(NoCache = true)]
        [HttpGet]
        [GET("logout")]
        [ActionName("logout")]
        public WSResult LogOut()
        {
            var response = new WSResult();
            try
            {
                var _actSession = new AccountSession();
                // Guid and name are read before Clear so that the logout log records the session
                // being ended.
                var accountGuid = _actSession.AccountGuid;
                var accountName = _actSession.AccountName;

                _core.Log_Logout(accountGuid, accountName);
                _actSession.Clear();

                response.Done("Success");
                return response;
            }
            catch (System.Exception e)
            {
                response.Failed(e);
                return response;
            }
        }

        //폐기될 수 있으나, Smart폰 App에서는 이용중이라 계속 유지되어야 합니다.
        [CacheOutput(NoCache = true)]
        [HttpGet]
        [GET("is_connectable")]
        public WSResult IsConnectable()
        {
            var retVal = new WSResult();
            retVal.Done("[Obsolete] It is connectable.");
            return retVal;
        }
        
        /// <summary>
        /// Check account infomation
        /// - WCWebService.Sessions.AccountSession        
        /// </summary>
        /// <returns>WSAccountInfoResult</returns>
        [CacheOutput(NoCache = true)]
        [HttpGet]
        [GET("info")]
        [RequireAuthorize]
        public WSAccountInfoResult GetAccountInfoResult()
        {
            var retVal = new WSAccountInfoResult();
            try
            {
                var session = new AccountSession();
                var accountGuid = session.AccountGuid;

                // FillAccountInfo loads the data for the session's account. Done is then called,
                // marking success once it returns without throwing.
                _core.FillAccountInfo(accountGuid, retVal);
                retVal.Done("Success");
                return retVal;
            }
            catch (System.Exception e)
            {
                retVal.Failed(e);
                return retVal;
            }
        }

        /// <summary>
        /// Reset Password
        /// </summary>
        [HttpPost]
        [RequireAuthorize]
        [POST("reset_pw")]
        public WSResult ResetPassword([FromBody]WSResetPassword request)
        {
            var retVal = new WSResult();

            // The empty-password case is checked before general validation, so it reports
            // INVALID_PASSWORD_FORMAT rather than INVALID_USER_REQUEST. A null request skips this
            // check and is caught by the next one.
            if (request != null && request.IsEmptyPassword())
            {
                retVal.Failed(WSRetCode.INVALID_PASSWORD_FORMAT, "Please check the format on related documents.");
                return retVal;
            }

            if (request == null || !request.IsValidInputParameter())
            {
                retVal.Failed(WSRetCode.INVALID_USER_REQUEST, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return retVal;
            }

            try
            {
                var core = new WSAccountCore();

                // The encrypted timestamp is checked before the session is read. On false, retVal
                // already holds the failure.
                if (!core.CheckEncryptTimestamp(request, retVal))
                {
                    return retVal;
                }

                var session = new AccountSession();
                var accountGuid = session.AccountGuid;

                // The account whose password is reset comes from the session.
                core.ResetPassword(accountGuid, request, retVal);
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
