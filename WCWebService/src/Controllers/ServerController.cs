/*
 * Exposes server-level information and registration under api/server: database usage, custom field
 * and global settings, last modified times, version, server GUID, registration and its query, a
 * connectivity probe and the admin email. Most actions build a fresh WSServerCore, let it fill a
 * result object and turn any exception into a failed result; Version and IsConnectable answer
 * without a core. Several GET actions carry CacheOutput attributes, so repeated requests within
 * the given number of seconds may be answered from the server or client cache without running the
 * action. Only some actions require authorization, since the class itself carries no authorization
 * attribute.
 */
using AttributeRouting;
using AttributeRouting.Web.Http;
using log4net;
using System;
using System.Reflection;
using System.Web.Http;
using WebAPI.OutputCache;
using AppErrors = WCWebService.Models.WSRetCode;
using WCWebService.Core.Server;
using WCWebService.Models.Base;
using WCWebService.Models.Server;
using WCWebService.Sessions;

namespace WCWebService.Controllers
{
    /// <summary>
    /// Controller for Server
    /// </summary>
    [RouteArea("api/server")]
    public class ServerController : ApiController
    {
        /// <summary>
        /// Get the usage of the database.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// GET /api/server/usage
        /// </remarks>
        [HttpGet]
        [GET("usage")]
        [CacheOutput(ServerTimeSpan = 120, ClientTimeSpan = 120)]
        public WSStringResult Usage()
        {
            // With ServerTimeSpan and ClientTimeSpan both at 120 seconds, the usage a client sees
            // can be up to two minutes old.
            var result = new WSStringResult();
            try
            {
                var core = new WSServerCore();
                string usage = core.GetDatabaseUsage();
                // A null or empty usage string is not passed on; Value is set to an empty string
                // instead and the result is marked failed with the message below.
                if (!string.IsNullOrEmpty(usage))
                {
                    result.Value = usage;
                    result.Done("Success");
                }
                else
                {
                    result.Value = "";
                    result.Failed(AppErrors.Success, "Failed to get the database usage.");
                }
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }

        /// <summary>
        /// 取得联系人类型的自定义字段配置信息
        /// </summary>
        /// <returns>返回自定义字段实体和消息</returns>
        /// <remarks>
        /// GET /api/server/custom_fields_setting
        /// </remarks>
        [HttpGet]
        [GET("custom_fields_setting")]
        [CacheOutput(ClientTimeSpan = 30)]
        [Custom.RequireAuthorize]
        public WSCustomFieldSettingResult CustomFields()
        {
            var result = new WSCustomFieldSettingResult();

            try
            {
                var core = new WSServerCore();
                // The settings come entirely from the core; with only ClientTimeSpan set to 30,
                // the client caches this, and every request that reaches the server runs the core
                // again.
                core.FillCustomFieldSetting(result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }

        /// <summary>
        /// 从客户端拿到请求，得到服务端存储的全局设定
        /// </summary>
        /// <returns>返回 WSGlobalSettingResult，包含的信息有code、msg、设定项ID</returns>
        [HttpGet]
        [GET("global_settings")]
        [Custom.RequireAuthorize]
        [CacheOutput(ClientTimeSpan = 30)]
        public WSGlobalSettingResult GlobalSetting()
        {
            var result = new WSGlobalSettingResult();
            try
            {
                var core = new WSServerCore();
                core.FillGlobalSetting(result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }
            return result;
        }

        /// <summary>
        /// 【服务器】返回和本服务端账号关联的联系人和ScreenSaver最后更新时间
        /// </summary>
        /// <remarks>返回和本服务端账号关联的联系人的最后修改时间，格式与UnixTime格式相匹配</remarks>
        [HttpGet]
        [GET("global_last_modified_time")]
        [CacheOutput(ServerTimeSpan = 5 ,ClientTimeSpan = 5)]
        public WSModifiedTimeResult ServerModifiedTime()
        {
            // The account GUID is read before the try block, so an exception from AccountSession
            // leaves the action instead of becoming a failed result.
            var session = new AccountSession();
            Guid account = session.AccountGuid;
            var result = new WSModifiedTimeResult();
            try
            {
                var core = new WSServerCore();
                // The core fills the last modified times for this account, and the five second
                // server and client cache bounds how stale they can be.
                core.FillModifiedTimeResult(account, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }
            return result;
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);



        /// <summary>
        /// Get the server version
        /// </summary>
        /// <returns>Return current version and allowed minidum version</returns>
        /// <remarks>
        /// GET /api/server/version
        /// </remarks>
        [HttpGet]
        [GET("version")]
        [CacheOutput(ServerTimeSpan = 300, ClientTimeSpan = 300)]
        public WSVersionResult Version()
        {
            // Both version strings are literals set here, and with the 300 second cache a changed
            // value can take up to five minutes to reach clients.
            var result = new WSVersionResult();
            result.CurrentVersion = "1.8.0";
            result.AllowedMinVersion = "1.2.0";
            result.Done("Success");
            return result;
        }

        /// <summary>
        /// 返回服务端GUID
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// GET /api/server/guid
        /// </remarks>
        [HttpGet]
        [GET("guid")]
        [CacheOutput(ServerTimeSpan = 300, ClientTimeSpan = 300)]
        public WSGuidResult ServerGuid()
        {
            var result = new WSGuidResult();
            // Unlike the other core-backed actions, this call has no try/catch around it, so an
            // exception from FillServerId propagates out of the action.
            var core = new WSServerCore();
            core.FillServerId(result);

            return result;
        }

        /// <summary>
        /// Do a registration from client
        /// </summary>
        /// <param name="regInfo">Data for registration</param>
        /// <returns>Return the code and message about the registration status</returns>
        /// <remarks>
        /// POST /api/server/register
        /// </remarks>
        [HttpPost]
        [POST("register")]
        public WSRegisterResult PostRegister(WSRegister regInfo)
        {
            var result = new WSRegisterResult();

            // 首先确认传进来的request对象是否符合模型的规范，如果不符合，直接返回错误数据
            if (regInfo == null || !regInfo.IsValidInputParameter())
            {
                result.Failed(AppErrors.InvalidRequestContent, "Invalid request parameters. Check IsValidInputParameter() of request model.");
                return result;
            }

            try
            {
                var core = new WSServerCore();
                // DoRegister writes the registration outcome into result; the validation above
                // keeps a null or malformed regInfo from reaching it.
                core.DoRegister(regInfo, result);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }

        /// <summary>
        /// Query the registration information of this server
        /// </summary>
        /// <returns>Return the registration information if it is registered</returns>
        /// <remarks>
        /// POST /api/server/query_register_info
        /// </remarks>
        [HttpPost]
        [POST("query_register_info")]
        public WSRegisterResult PostQueryRegisterInfo()
        {
            var result = new WSRegisterResult();
            try
            {
                var core = new WSServerCore();
                // Nothing is read from the request; the core fills result from the server's own
                // registration data, with the flag set to true.
                core.QueryRegisterInfo(result, true);
            }
            catch (Exception ex)
            {
                result.Failed(ex);
            }

            return result;
        }
        /// <summary>
        ///     服务器得到请求后直接返回响应码204
        /// </summary>
        /// <returns>WSRet</returns>
        /// <remarks>
        ///    GET api/server/is_connectable
        /// </remarks>
        [HttpGet]
        [GET("is_connectable")]
        [CacheOutput(NoCache = true)]
        public WSResult IsConnectable()
        {
            var result = new WSResult();
            // Done is called unconditionally, so any response at all tells the client the service
            // is reachable, and NoCache keeps a cached answer from standing in for a live one.
            result.Done("It is connectable.");
            return result;
        }
        /// <summary>
        /// 返回管理员邮箱
        /// </summary>
        /// <returns></returns>
        [Custom.RequireAuthorize]
        [GET("sys_email")]
        [HttpGet]
        [CacheOutput(ClientTimeSpan = 60)]
        public WSStringResult AdminEmail()
        {
            var result = new WSStringResult();

            try
            {
                var core = new WSServerCore();               
                // The controller sets neither Value nor status on success, leaving both to
                // GetAdminEmail, and both the success and catch paths return this same result.
                core.GetAdminEmail(result);
                return result;
            }
            catch (Exception ex)
            {
                result.Failed(ex);
                return result;
            }

        }

    }
}
