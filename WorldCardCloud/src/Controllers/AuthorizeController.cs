/*
 * Handles sign-in and sign-out for the site using forms authentication. A POST login trims the
 * user name and checks the password against either a local account or a chosen AD server. If the
 * result is accepted, it issues an encrypted forms ticket and a separate "__toc" cookie. The
 * ticket's user data carries the account guid, the name and the role flags. Any other result is
 * logged, turned into a localized message, and the login view is shown again. Every path that
 * renders the login view first loads the AD server list into TempData["ADSERVER_LIST"].
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using WCDatabase.Repository;
using WorldCardCloud.Custom;
using WorldCardCloud.ViewModels;
using System.Web.Security;
using WCDatabase.Models;
using WCDatabase.DataModels;
using WorldCardCloud.Helpers;
using System.Transactions;
using System.Threading;
using System.Web.Routing;
using Newtonsoft.Json;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web.Helpers;

namespace WorldCardCloud.Controllers
{
    [RequireRegister]
    public class AuthorizeController : BaseController
    {
        /// <summary>
        /// Prepares the GET login page by loading the AD server list into TempData and passing the
        /// current culture name to the view through ViewBag.
        /// </summary>
        public ActionResult Login()
        {
            using (var uow = new WCCDbContext())
            using (var srvRepo = new ADServerRepository(uow))
            {
                TempData["ADSERVER_LIST"] = srvRepo.GetServerList();
            }

            string currCulture = CultureHelper.GetCurrentCulture();
            ViewBag.currCultureName = currCulture;

            return View();
        }

        /// <summary>採用Post方法的Login動作</summary>
        /// <param name="model">包含帳號、密碼等資訊</param>
        /// <returns>
        /// 如果驗證成功則導向returnUrl（本站網址）或首頁；
        /// 否則返回登入頁面。
        /// </returns>
        [HttpPost]
        public ActionResult Login(LoginModel model, string returnUrl)
        {
            // actGuid stays Guid.Empty unless a verify call fills it through its out parameter; it
            // is passed on to logging even when login fails.
            Guid actGuid = Guid.Empty;
            string actName = string.Empty;

            if (ModelState.IsValid)
            {
                actName = model.UserName;
                // Trimming makes " bob " and "bob" verify as the same name, but the untrimmed
                // model.UserName is what later goes into the ticket and principal.
                actName = actName.Trim();

                using (var uow = new WCCDbContext())
                {
                    var actRepo = new AccountRepository(uow);
                    var srvRepo = new ADServerRepository(uow);
                    RetCode retCode = RetCode.ERR_NO_DEFINE;

                    // IsADAccount picks the verifier: local accounts go through AccountRepository,
                    // otherwise the AD server named by ADServerGuid is used through
                    // ADServerRepository; both return a RetCode and the account guid.
                    if (!model.IsADAccount)
                    {
                        //一般帳號密碼登入
                        retCode = actRepo.VerifyAccount(actName, model.Password, out actGuid);
                    }
                    else
                    {
                        //AD域帳號（廠商帳號）密碼登入
                        retCode = srvRepo.VerifyAccount(model.ADServerGuid.Value, actName,
                                                        model.Password, out actGuid);
                    }
                    // The raw result code is stored for the next request whether the login
                    // succeeds or fails.
                    TempData["LOGIN_STATE"] = (int)retCode;

                    // Two enterprise-user codes still count as a successful login, so those users
                    // get a ticket and a success log entry; every other code is treated as
                    // failure.
                    if (retCode == RetCode.SUCCESS
                        || retCode == RetCode.ERR_ENT_USER_ROOT_NOT_SHARED
                        || retCode == RetCode.ERR_ENT_USER_PERMISSION_LIMITED)
                    {
                        SetAuthCookie(model, actRepo, actGuid);
                        Log_Login(actGuid, actName);

                        // returnUrl is followed only if it is local, starts with a single slash
                        // and is longer than "/"; "//host" and "/\host" forms are rejected because
                        // browsers can read them as another host. For example "/Contact/List"
                        // redirects there, while "/" or "//x" fall back to Main/Index.
                        if (Url.IsLocalUrl(returnUrl)
                            && returnUrl.Length > 1
                            && returnUrl.StartsWith("/")
                            && !returnUrl.StartsWith("//")
                            && !returnUrl.StartsWith("/\\"))
                        {
                            return Redirect(returnUrl);
                        }
                        else
                        {
                            return RedirectToAction("Index", "Main");
                        }
                    }
                    else
                    {
                        Log_LoginFailed(retCode, actGuid, actName);

                        string loginFailedMsg = "Failed to login";
                        // Only these six codes have a localized message; any other failure code
                        // shows the generic "Failed to login" text.
                        var errDescList = new Dictionary<RetCode, string>
                        {
                            {RetCode.ERR_ACCOUNT_NAME, WCResources.Resource.IDS_Error_Account_InvalidName},
                            {RetCode.ERR_PASSWORD, WCResources.Resource.IDS_Error_Account_InvalidPassword},
                            {RetCode.ERR_ACCOUNT_ROW_VERSION, WCResources.Resource.IDS_Error_Account_Disabled},
                            {RetCode.ERR_ENT_USER_WITHOUT_ROOT, WCResources.Resource.IDS_Error_Account_NoMyRootCategory},
                            {RetCode.ERR_ENT_USER_WITHOUT_PERMISSION, WCResources.Resource.IDS_Error_Account_FavoriteWithoutMyRoot},
                            {RetCode.ERR_AD_SERVER_INFO_EXPIRED, WCResources.Resource.IDS_Error_Account_ADAccountDisabled},
                        };
                        if (errDescList.ContainsKey(retCode))
                        {
                            loginFailedMsg = errDescList[retCode];
                        }
                        ModelState.AddModelError("", loginFailedMsg);

                        // The view is rendered rather than redirected so the model error is shown,
                        // and the server list is reloaded into TempData for it.
                        TempData["ADSERVER_LIST"] = srvRepo.GetServerList();
                        return View();
                    }
                }
            }

            // Reached only when model validation fails; the view shows the validation errors with
            // a freshly loaded server list.
            using (var uow = new WCCDbContext())
            using (var srvRepo = new ADServerRepository(uow))
            {
                TempData["ADSERVER_LIST"] = srvRepo.GetServerList();
            }
            return View();
        }

        /// <summary>Logout the current account</summary>
        [HttpPost]
        public void Logout()
        {
            // The identity is read before SignOut and Abandon so the logout entry can still name
            // the account; with no User, both fall back to empty values.
            string actName = (this.User != null) ? this.User.AccountName : string.Empty;
            Guid actGuid = (this.User != null) ? this.User.AccountGuid : Guid.Empty;

            FormsAuthentication.SignOut();

            Session.RemoveAll();
            Session.Abandon();

            RemoveTimeoutCookie();

            Log_Logout(actGuid, actName);
        }

        /// <summary>
        /// Returns true whenever CustomAuthorize lets the POST through; what a rejected request
        /// receives is decided by that filter.
        /// </summary>
        [CustomAuthorize]
        [AcceptVerbs(HttpVerbs.Post)]
        public bool RequireAuthorize()
        {
            return true;
        }

        public ActionResult NotSupport()
        {
            return View();
        }

        private FormsAuthenticationTicket ToTicket(string name, string userData)
        {
            // The ticket is version 1 and non-persistent, and it expires
            // FormsAuthentication.Timeout after it is issued; a 30-minute timeout gives an expiry
            // 30 minutes from now.
            int ver = 1;
            DateTime now = DateTime.Now;
            TimeSpan timeout = FormsAuthentication.Timeout;
            DateTime expiration = now.Add(timeout);
            bool isPersist = false;

            FormsAuthenticationTicket ticket = new FormsAuthenticationTicket(ver, name,
                                                                             now, expiration,
                                                                             isPersist, userData);

            return ticket;
        } // end of ToTicket

        private void SetAuthCookie(LoginModel model, AccountRepository actRepo, Guid actGuid)
        {
            CustomPrincipalSerializeModel serializeModel = new CustomPrincipalSerializeModel();
            serializeModel.AccountGuid = actGuid;
            serializeModel.AccountName = model.UserName;
            // Roles are bit flags: Normal is always set, and Administrator and ADAccount are OR-ed
            // in, so an AD administrator ends up with all three.
            bool isAdmin = actRepo.IsAdmin(actGuid);

            serializeModel.Roles = AccountRoles.Normal;
            if (isAdmin)
            {
                serializeModel.Roles |= AccountRoles.Administrator;
            }

            var account = actRepo.GetAccountByGuid(actGuid);
            if (account.HostType == AccountType.ActiveDirectory)
            {
                serializeModel.Roles |= AccountRoles.ADAccount;
            }

            // The serialized principal travels as the ticket's user data, and the ticket is
            // encrypted before it becomes the forms cookie value.
            FormsAuthenticationTicket ticket = ToTicket(model.UserName, serializeModel.SerializedTo());
            string cookie = FormsAuthentication.Encrypt(ticket);

            HttpCookie authCookie = new HttpCookie(FormsAuthentication.FormsCookieName, cookie);
            bool requireSSL = FormsAuthentication.RequireSSL;
            // Secure follows the forms RequireSSL setting, so the cookie is sent only over HTTPS
            // when that setting is on.
            authCookie.Secure = requireSSL;

            Response.Cookies.Add(authCookie);

            // for session timeout checking
            SetTimeoutCookie();
        }

        private void Log_Login(Guid accountGuid, string accountName)
        {
            using (var logRepo = new SystemLogRepository())
            {
                logRepo.Log_Login(accountGuid, accountName, null);
            }
        }

        private void Log_LoginFailed(RetCode retCode, Guid accountGuid, string accountName)
        {
            // An unknown name has no account, so the entry gets an empty guid and a null name, and
            // the typed name goes into the description instead.
            if (retCode == RetCode.ERR_ACCOUNT_NAME)
            {
                Log_LoginFailed(Guid.Empty, null, "Failed to log in. No account name: " + accountName);
            }
            else if (retCode == RetCode.ERR_PASSWORD)
            {
                Log_LoginFailed(accountGuid, accountName, "Failed to log in. Invalid password.");
            }
            else if (retCode == RetCode.ERR_ENT_USER_WITHOUT_ROOT)
            {
                Log_LoginFailed(accountGuid, accountName, "Failed to log in. He has no MyRoot category.");
            }
            else if (retCode == RetCode.ERR_ACCOUNT_ROW_VERSION)
            {
                Log_LoginFailed(accountGuid, accountName, "Failed to log in. The account is disabled.");
            }
            else
            {
                // Codes not listed above are logged by their numeric value.
                Log_LoginFailed(accountGuid, accountName, "Failed to log in. Error Code: " + (int)retCode);
            }
        }

        /// <summary>
        /// Each call opens and disposes its own SystemLogRepository, separate from any WCCDbContext
        /// used by the caller.
        /// </summary>
        private void Log_LoginFailed(Guid accountGuid, string accountName, string description)
        {
            using (var logRepo = new SystemLogRepository())
            {
                logRepo.Log_LoginFailed(accountGuid, accountName, description);
            }
        }

        private void Log_Logout(Guid accountGuid, string accountName)
        {
            using (var logRepo = new SystemLogRepository())
            {
                logRepo.Log_Logout(accountGuid, accountName, null);
            }
        }

        private void SetTimeoutCookie()
        {
            // "__toc" is set with value "1" and no expiry, so it lives as a browser-session cookie
            // next to the forms cookie.
            HttpCookie cookie = new HttpCookie("__toc", "1");
            Response.Cookies.Add(cookie);
        }

        private void RemoveTimeoutCookie()
        {
            // Drops "__toc" from the outgoing response's cookie collection.
            Response.Cookies.Remove("__toc");
        }
    }
}
