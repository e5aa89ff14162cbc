/*
 * Carries the signed-in account through requests. CustomPrincipal holds the name, guid, roles and
 * an authorized flag, and converts to and from CustomPrincipalSerializeModel. That model is stored
 * as JSON in the user data of an encrypted FormsAuthentication ticket kept in the WccAuth cookie.
 * RequireAuthorizeAttribute answers 403 unless the access token in the request's ApiKeyWS property
 * maps to a session account guid that the account repository still reports as valid.
 * VersionNotSupportedAttribute answers 505 for every action it decorates.
 */
using log4net;
using System;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Security;

using WCDbModel = WCDatabase.Models;
using WSModel = WCWebService.Models;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Filters;
using Newtonsoft.Json;
using System.Web.Http.Controllers;

namespace WCWebService.Custom
{
    public class CustomPrincipal : IPrincipal
    {
        #region ctor

        public IIdentity Identity { get; private set; }

        /// <summary>
        /// Checks by role name always return false. Roles are carried in AccountRoles instead.
        /// </summary>
        public bool IsInRole(string role)
        {
            return false;
        }
        /// <summary>
        /// 验证是否已经授权
        /// </summary>
        public bool IsAuthorized { get; private set; }
        /// <summary>
        /// 系统名称
        /// </summary>
        public string AccountName { get; private set; }
        /// <summary>
        /// 系统唯一值
        /// </summary>
        public Guid AccountGuid { get; private set; }
        /// <summary>
        /// 系统角色
        /// </summary>
        public Roles AccountRoles { get; private set; }

        #endregion

        #region private

        /// <summary>
        /// Starts unauthorized with Roles.Invalid, the same defaults the serialize model uses.
        /// </summary>
        internal CustomPrincipal()
        {
            this.AccountRoles = Roles.Invalid;
            this.IsAuthorized = false;
        }

        /// <summary>
        /// Only this constructor sets Identity. The account name becomes the GenericIdentity name.
        /// </summary>
        internal CustomPrincipal(string accountName) : this()
        {
            this.Identity = new GenericIdentity(accountName);
            this.AccountName = accountName;
        }

        internal CustomPrincipalSerializeModel ToSerializeModel()
        {
            CustomPrincipalSerializeModel serialModel = new CustomPrincipalSerializeModel();
            serialModel.AccoungGuid = this.AccountGuid;
            serialModel.AccountName = this.AccountName;
            serialModel.AccountRoles = this.AccountRoles;
            serialModel.IsAuthorized = this.IsAuthorized;
            return serialModel;
        }

        /// <summary>
        /// Reverses ToSerializeModel: every field of the model is copied back onto a new principal.
        /// </summary>
        internal static CustomPrincipal FromSerializedModel(CustomPrincipalSerializeModel model)
        {
            CustomPrincipal cp = new CustomPrincipal(model.AccountName);
            cp.IsAuthorized = model.IsAuthorized;
            cp.AccountGuid = model.AccoungGuid;
            cp.AccountRoles = model.AccountRoles;
            return cp;
        }

        #endregion
    }

    internal class CustomPrincipalSerializeModel
    {
        #region Ctor
        /// <summary>
        /// Get this.AccountName from auth cookie
        /// </summary>
        public string AccountName { get; set; }
        /// <summary>
        /// Get this.AccountGuid from auth cookie
        /// </summary>
        public Guid AccoungGuid { get; set; }
        /// <summary>
        /// Get this.IsAuthorized from auth cookie
        /// </summary>
        public bool IsAuthorized { get; set; }
        /// <summary>
        /// Get this.Roles from auth cookie
        /// </summary>
        public Roles AccountRoles { get; set; }

        /// <summary>
        /// These defaults describe an unauthenticated caller. FromCookie returns exactly this for
        /// an expired ticket.
        /// </summary>
        internal CustomPrincipalSerializeModel()
        {
            AccountName = string.Empty;
            AccoungGuid = Guid.Empty;
            IsAuthorized = false;
            AccountRoles = Roles.Invalid;
        }

        #endregion

        internal const string kAuthCookieKey = "WccAuth";

        /// <summary>
        /// 创建存储了serialModel对象的Cookie对象
        /// </summary>
        internal HttpCookie ToCookie()
        {
            //Add to cookie;
            DateTime now = DateTime.Now;
            // The expiration is local time now plus the configured forms timeout. For example, a
            // 30-minute timeout at 10:00 gives an expiration of 10:30.
            TimeSpan timeout = FormsAuthentication.Timeout;
            DateTime expiration = now.Add(timeout);
            string userData = JsonConvert.SerializeObject(this);
            // The ticket is version 1 and not persistent, and carries the whole model as JSON user
            // data. Encrypt then protects the ticket according to the forms authentication
            // settings.
            FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(1, AccountName, now, expiration,
                                                                false, userData);
            string cookieData = FormsAuthentication.Encrypt(ticket);
            HttpCookie authCookie = new HttpCookie(kAuthCookieKey, cookieData);
            // The cookie is marked Secure exactly when forms authentication requires SSL.
            authCookie.Secure = FormsAuthentication.RequireSSL;
            return authCookie;
        }

        /// <summary>
        /// 从Cookie对象中还原出serialModel对象
        /// </summary>
        internal static CustomPrincipalSerializeModel FromCookie(HttpCookie cookie)
        {
            // Decrypts the ticket from the cookie value. An expired ticket yields a default model
            // (unauthorized, empty guid) instead of the stored data.
            FormsAuthenticationTicket tk = FormsAuthentication.Decrypt(cookie.Value);
            if (tk.Expired)
            {
                return new CustomPrincipalSerializeModel();
            }
            return JsonConvert.DeserializeObject<CustomPrincipalSerializeModel>(tk.UserData);
        }
    }

    public class RequireAuthorizeAttribute : ActionFilterAttribute
    {
        /// <summary>
        /// The 403 error body is built once, on first use, and shared by all rejections from this
        /// attribute.
        /// </summary>
        private static readonly Lazy<HttpError> _errLazy = new Lazy<HttpError>(() =>
        {
            var httpRespExp = new HttpResponseException(HttpStatusCode.Forbidden);
            var err = new HttpError(httpRespExp, true);
            err["Reason"] = "Forbidden. You have no right to access this site.";
            return err;
        });

        private static HttpError _err
        {
            get { return _errLazy.Value; }
        }

        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Reads Properties with the indexer, so the ApiKeyWS key must already be set earlier
            // in the pipeline. A value that is not a string becomes a null token.
            object apiKeyWS = actionContext.Request.Properties["ApiKeyWS"];
            string accessToken = apiKeyWS as string;
            Sessions.AccountSession session = new Sessions.AccountSession(accessToken);
            Guid accountGuid = session.AccountGuid;
            // An empty guid means the session knows no account for the token. The database check
            // that follows rejects accounts the session still holds but the repository no longer
            // reports as valid.
            if (accountGuid.Equals(Guid.Empty))
            {
                var resp = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden, _err);
                actionContext.Response = resp;
                return;
            }
            else
            {
                using (var dbContext = new WCDbModel.WCCDbContext())
                {
                    WCDatabase.Repository.AccountRepository repo = new WCDatabase.Repository.AccountRepository(dbContext);
                    var isValid = repo.IsValidAccountByGuid(accountGuid);
                    if (!isValid)
                    {
                        var resp = actionContext.Request.CreateResponse(HttpStatusCode.Forbidden, _err);
                        actionContext.Response = resp;
                        return;
                    }
                }
            }
            // Reached only when both checks pass.
            base.OnActionExecuting(actionContext);
        }
    }

    public class VersionNotSupportedAttribute : ActionFilterAttribute
    {
        private static readonly Lazy<HttpError> _errLazy = new Lazy<HttpError>(() => 
        {
            string strNotsupported = "The version is not supported anymore. Please upgrade the application.";
            var httpRespExp = new HttpResponseException(HttpStatusCode.HttpVersionNotSupported);
            var err = new HttpError(httpRespExp, true);
            err["Reason"] = err.Message = strNotsupported;
            return err;
        });

        private static HttpError _err
        {
            get { return _errLazy.Value; }
        }

        /// <summary>
        /// Setting Response without calling base means the decorated action does not run. Every
        /// request gets 505 with the shared error.
        /// </summary>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            var resp = actionContext.Request.CreateResponse(HttpStatusCode.HttpVersionNotSupported, _err);
            actionContext.Response = resp;
        }
    }
}
