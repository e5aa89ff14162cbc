/*
 * Handles the signed-in landing page and a flow that gives the administrator account an email
 * address. Index always sends users on to NormalMain. NormalMain reads the current account to set
 * the favorite flag and the login state, and for admins it also reports whether the event file
 * folder exists. EditAdminEmailDialog and EditAdminEmailMethod both find the admin through
 * GetAdmin rather than through the current login: the first shows the admin's data in a partial
 * view, and the second saves only the email. Each action opens its own database context and
 * disposes it together with the repository.
 */
using log4net;
using System;
using System.Web;
using System.Web.Mvc;
using WCDatabase.Models;
using WCDatabase.Repository;
using WCResources;
using WorldCardCloud.Custom;
using WorldCardCloud.ViewModels;

namespace WorldCardCloud.Controllers
{
    [CustomAuthorize]
    [RequireRegister]
    public class MainController : BaseController
    {
        [CustomAuthorize]
        public ActionResult Index()
        {
            Guid currentLoginAccountGuid = GetCurrentLoginAccountGuid();

            using (WCCDbContext dbcontext = new WCCDbContext())
            using (AccountRepository accountRepo = new AccountRepository(dbcontext))
            {
                if (accountRepo.IsAdmin(currentLoginAccountGuid))
                {
                    return RedirectToAction("NormalMain");
                }
                else
                {
                    return RedirectToAction("NormalMain");
                }
            }
        }

        [CustomAuthorize]
        public ActionResult AdminMain()
        {
            Guid currentLoginAccountGuid = GetCurrentLoginAccountGuid();

            return View("AdminMain");
        }

        [CustomAuthorize]
        public ActionResult NormalMain()
        {
            Guid currentLoginAccountGuid = GetCurrentLoginAccountGuid();

            bool isFavoriteEnabled = false;
            bool isNeedEmailOnAdmin = false;

            using (WCCDbContext dbcontext = new WCCDbContext())
            using (AccountRepository accountRepo = new AccountRepository(dbcontext))
            {
                Account account = accountRepo.GetAccountByGuid(currentLoginAccountGuid);
                // A missing account leaves favorites off instead of failing the page.
                isFavoriteEnabled = (account != null) ? account.EnableFavorite : false;

                //Additional Code => Admin账户，Email为空时，需要登陆页面 对Email输入项 进行输入、激活！
                if(account != null && accountRepo.IsAdmin(account.Guid) && string.IsNullOrEmpty(account.Email))
                {
                    // All three conditions must hold: a found account, admin rights in the
                    // repository, and a null or empty email.
                    isNeedEmailOnAdmin = true;
                }
            }

            ViewBag.IsEnabledFavorite = isFavoriteEnabled;

            // This check uses the signed-in user's admin flag, not the repository check above, to
            // choose which login state is reported.
            if (User.IsAdmin)
            {
                var isFileFolderAvailable = ContactRepository.CheckEventFileFolderAvailable();

                ViewBag.LoginState = (isNeedEmailOnAdmin) ? LoginState.LOGIN_SUCCESS_BUT_NEED_EMAIL_ON_ADMIN : LoginState.LOGIN_SUCCESS;

                //Admin模式下，需要检查硬盘上/FileSystem目录是否存在 => 不存在，报错、无法继续!
                ViewBag.FileSystemState = isFileFolderAvailable ? 1 : 0;
            }
            else
            {
                // Non-admins get any login state left in TempData by an earlier request, with
                // LOGIN_SUCCESS as the fallback; reading the entry marks it for removal.
                ViewBag.LoginState = TempData["LOGIN_STATE"] != null ? TempData["LOGIN_STATE"] : LoginState.LOGIN_SUCCESS;
            }
            
            return View("Index");
        }
        

        [CustomAuthorize]
        [HttpPost]
        [WCHandleError]
        [ValidateAntiForgeryToken]
        public ActionResult EditAdminEmailDialog()
        {

            var urlAction = Url.Action("Login", "Authorize");

            if (!User.IsAdmin)
            {
                // Non-admins are not shown the dialog; they get code false, result RetCode.OK and
                // the login URL.
                return Json(new { code = false, result = RetCode.OK, GoToUrl = urlAction });
            }

            using (WCCDbContext dbcontext = new WCCDbContext())
            using (AccountRepository accountRepo = new AccountRepository(dbcontext))
            {
                Account admin = accountRepo.GetAdmin();

                if(admin == null)
                {
                    return  Json(new { code = false, result = RetCode.E_ACCOUNT_NO_ADMIN, GoToUrl = urlAction });
                }

                // Name, email and description are copied for display, but EditAdminEmailMethod
                // writes back only the email.
                EditAccountViewModel viewModel =  new EditAccountViewModel{
                    AccountGuid = admin.Guid,
                    AccountName = admin.GetName(),
                    AccountEMail = admin.Email,
                    AccountDescription = admin.Description,
                };

                return PartialView(viewModel);

            }
        }



        [WCHandleError]
        [HttpPost]
        [ValidateAntiForgeryToken]
        [CustomAuthorize]
        public JsonResult EditAdminEmailMethod(EditAccountViewModel viewModel)
        {
            if (viewModel == null)
            {
                return Json(new { code = false, result = RetCode.D_API_INVALID_REQ });
            }

            if (!User.IsAdmin)
            {
                return Json(new { code = false, result = RetCode.OK, GoToUrl = Url.Action("Login", "Authorize") });
            }

            RetCode ret = RetCode.OK;
            using (WCCDbContext dbcontext = new WCCDbContext())
            using (AccountRepository accountRepo = new AccountRepository(dbcontext))
            {

                Account admin = accountRepo.GetAdmin();
                if (admin == null)
                {
                    return Json(new { code = false, result = RetCode.E_ACCOUNT_NO_ADMIN });
                }

                // Only strEmail is filled in on the update object.
                clsUpdateAccountInfo editAccountInfo = new clsUpdateAccountInfo()
                {
                    strEmail = viewModel.AccountEMail,
                };

                ret = accountRepo.UpdateAccountInfo(admin.Guid, editAccountInfo, true);
            }

            // Success requires exactly RetCode.S_OK; any other code from the update is passed back
            // to the client as result.
            if (ret != RetCode.S_OK)
            {
                return Json(new { code = false, result = ret });
            }

            return Json(new { code = true });
        }
    }
}
