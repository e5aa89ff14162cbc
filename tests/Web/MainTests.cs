/*
 * Checks as the admin that the main page and its script endpoints answer. It then sets the admin's
 * e-mail, changes the own password and confirms the result through the account repository. Each
 * test runs inside Browser.Database() and signs in with Browser.Admin().
 */
using System;
using System.Web.Mvc;
using WCDatabase.Models;
using WCDatabase.Repository;
using WorldCardCloud.Controllers;
using WorldCardCloud.ViewModels;
using Xunit;

namespace Tests.Web
{
    /// <summary>The main shell, its client scripts and the admin's own account (job 2).</summary>
    [Collection("Database")]
    public class MainTests
    {
        [Fact]
        public void MainShellAndItsScriptsAnswer()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                var main = (ViewResult)admin.Open<MainController>().NormalMain();
                Assert.Equal("Index", main.ViewName);
                // The view bag carries the LoginState the page is rendered with; here only its
                // type is checked.
                Assert.IsType<LoginState>(main.ViewBag.LoginState);

                // The enum scripts are checked by fragments: the object declaration under the
                // requested name, and members written as quoted name and number pairs.
                Assert.Contains("WorldCardCloud.RetCode = {", admin.Open<BaseController>().GetRetCodeEnum("RetCode").Script);
                Assert.Contains("\"SUCCESS\":1", admin.Open<BaseController>().GetRetCodeEnum("RetCode").Script);
                Assert.Contains("\"CardRead\":256", admin.Open<BaseController>().GetPermissionTypeEnum("Perm").Script);
                Assert.Contains("WorldCardCloud.Global = {", admin.Open<BaseController>().GetJSStrings().Script);
                // The global environment script is checked for one route it includes.
                Assert.Contains("/ContactEdit/SelectedContactCategory", admin.Open<BaseController>().SetupGlobalEnvironment().Script);
                Assert.Contains("jquery.jqGrid.min.js", admin.Open<BaseController>().JqGridScripts());
            }
        }

        // The admin gives the e-mail the main page asks for, then changes the own password,
        // which needs the current one.
        [Fact]
        public void AdminSetsEmailAndOwnPassword()
        {
            using (Browser.Database())
            {
                var admin = Browser.Admin();
                var email = admin.Open<MainController>().EditAdminEmailMethod(new EditAccountViewModel { AccountEMail = "admin@example.com" });
                // The e-mail action answers with a boolean code member.
                Assert.True((bool)Browser.Json(email, "code"));
                var main = (ViewResult)admin.Open<MainController>().NormalMain();
                // Once the e-mail is set, NormalMain reports LOGIN_SUCCESS.
                Assert.Equal(LoginState.LOGIN_SUCCESS, main.ViewBag.LoginState);

                var change = new UpdateAccountInfoViewModel
                {
                    AccountGuid = admin.User.AccountGuid, AccountEMail = "admin@example.com", IsResetPassword = true,
                    AccountPWCurrent = "wrong1", AccountPW = "bbbbbb", AccountPWConfirm = "bbbbbb"
                };
                // A wrong current password is refused with its own errCode. The password stays
                // unchanged, since the next call with the old password succeeds.
                Assert.Equal(RetCode.HANDLED_ACCT_UPDATE_WITH_PW_IS_INCORRECT, Browser.Json(admin.Open<BaseController>().UpdateAccountInfo(change), "errCode"));
                change.AccountPWCurrent = "aaaaaa";
                Assert.Equal(RetCode.SUCCESS, Browser.Json(admin.Open<BaseController>().UpdateAccountInfo(change), "errCode"));
                using (var db = new WCCDbContext())
                {
                    Guid guid;
                    // VerifyAccount with the new password proves the change was stored.
                    Assert.Equal(RetCode.True, new AccountRepository(db).VerifyAccount("admin", "bbbbbb", out guid));
                }
            }
        }
    }
}
