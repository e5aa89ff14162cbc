/*
 * Drives the sign-in controller and two authorization filters in-process, each test opening fresh
 * Browser requests and calling actions or filters directly rather than through the MVC pipeline.
 * Filtering builds the AuthorizationContext a filter would receive for a named action, so
 * attributes can run by hand. The sign-in test chains its steps: the forms ticket written by Login
 * is decrypted into a principal, and that principal's guid, name and roles are fed back into
 * Browser.SignIn before the later requests.
 */
using System;
using System.Web.Mvc;
using System.Web.Security;
using WCDatabase.Repository;
using WorldCardCloud.Controllers;
using WorldCardCloud.Custom;
using WorldCardCloud.Exceptions;
using WorldCardCloud.ViewModels;
using Xunit;

namespace Tests.Web
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which matters here because they share
    /// HttpContext.Current and the data folder setup.
    /// </summary>
    [Collection("Database")]
    public class SignInTests
    {
        private static AuthorizationContext Filtering<T>(Controller controller, string action)
        {
            // Type.EmptyTypes selects the action's overload without parameters.
            var descriptor = new ReflectedActionDescriptor(typeof(T).GetMethod(action, Type.EmptyTypes),
                action, new ReflectedControllerDescriptor(typeof(T)));
            // The context reuses the controller's ControllerContext, so the filter sees the same
            // HttpContext, user and route data the Browser set up.
            return new AuthorizationContext(controller.ControllerContext, descriptor);
        }

        // The licence server's stand-in refuses, so the login page answers with the refusal.
        [Fact]
        public void LoginPageAnswersWithTheLicenceRefusal()
        {
            using (Browser.Database())
            {
                // Running the attribute by hand would not prove the controller carries it, so its
                // presence on the type is asserted first.
                Assert.True(typeof(AuthorizeController).IsDefined(typeof(RequireRegisterAttribute), true));
                var context = Filtering<AuthorizeController>(new Browser().Open<AuthorizeController>(), "Login");
                System.Web.HttpContext.Current = null; // no reload is left running after the test

                // On refusal the filter sets context.Result, which the assertions below read.
                new RequireRegisterAttribute().OnAuthorization(context);

                var refusal = Assert.IsType<ViewResult>(context.Result);
                Assert.Equal("~/Views/Authorize/NotSupport.cshtml", refusal.ViewName);
                Assert.Equal(WCCServerException.ErrorCode.NonRegistered, refusal.ViewBag.ErrorCode);
            }
        }

        // Job 1: sign in (forms ticket with the account's roles), keep-alive, language, sign out.
        [Fact]
        public void AdminSignsInAndOut()
        {
            using (Browser.Database())
            {
                var browser = new Browser();
                var login = browser.Open<AuthorizeController>();
                // The user name has a trailing space, yet the assertions expect success.
                var result = login.Login(new LoginModel { UserName = "admin ", Password = "aaaaaa" }, "/Main/Index");

                Assert.Equal("/Main/Index", Assert.IsType<RedirectResult>(result).Url);
                // The roles travel in the ticket's UserData, so the cookie is decrypted with the
                // site's forms settings and deserialized back into a principal.
                var ticket = FormsAuthentication.Decrypt(login.Response.Cookies[FormsAuthentication.FormsCookieName].Value);
                var user = new CustomPrincipal(CustomPrincipalSerializeModel.DeserializeFrom(ticket.UserData));
                Assert.True(user.IsAdmin && user.IsAuthorized);

                // From here on, every Open call runs as the decoded account.
                browser.SignIn(user.AccountGuid, user.AccountName, user.Roles);
                Assert.True(browser.Open<AuthorizeController>().RequireAuthorize());
                var culture = browser.Open<AuthorizeController>();
                Assert.IsType<RedirectToRouteResult>(culture.SetCulture("ja"));
                // The short code "ja" is stored as the full culture name ja-JP.
                Assert.Equal("ja-JP", culture.Response.Cookies["cultureName"].Value);
                browser.Open<AuthorizeController>().Logout();
            }
        }

        [Fact]
        public void WrongPasswordStaysOnTheLoginPage()
        {
            using (Browser.Database())
            {
                var login = new Browser().Open<AuthorizeController>();
                var result = login.Login(new LoginModel { UserName = "admin", Password = "wrong1" }, null);

                Assert.IsType<ViewResult>(result);
                Assert.False(login.ModelState.IsValid);
                // TempData holds the code as an int, so the enum is cast for the object
                // comparison.
                Assert.Equal((int)RetCode.ErrorAccountInvalidPassword, login.TempData["LOGIN_STATE"]);
            }
        }

        // [CustomAuthorize(Administrator)] keeps normal accounts out of the admin pages.
        [Fact]
        public void AdminPagesNeedTheAdministratorRole()
        {
            // The principal is built in memory and only the attribute's role check runs, so no
            // database is needed.
            var browser = new Browser().SignIn(Guid.NewGuid(), "user", AccountRoles.Normal);
            var context = Filtering<ErrorController>(browser.Open<ErrorController>(), "ServerError");

            // The Administrator role is required but only Normal is held, so the filter sets an
            // unauthorized result.
            new CustomAuthorizeAttribute(AccountRoles.Administrator).OnAuthorization(context);
            Assert.IsType<HttpUnauthorizedResult>(context.Result);

            // Result is cleared so the second run's outcome is not confused with the first.
            context.Result = null;
            // With no role named, the same Normal account passes and Result stays null.
            new CustomAuthorizeAttribute().OnAuthorization(context);
            Assert.Null(context.Result);
        }
    }
}
