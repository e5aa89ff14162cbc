using System.Net;
using System.Web;
using System.Web.Mvc;

namespace WorldCardCloud.Custom
{
    /// <summary>
    /// Lets a request through only for a signed-in CustomPrincipal holding the given roles. A page
    /// request goes to the forms loginUrl; an AJAX request gets 401 when no one is signed in (the
    /// page script tells a timed-out session by the __toc cookie) and 403 when the roles are
    /// missing.
    /// </summary>
    public class CustomAuthorizeAttribute : AuthorizeAttribute
    {
        private readonly AccountRoles _requiredRoles;

        public CustomAuthorizeAttribute()
            : this(AccountRoles.Normal)
        {
        }

        public CustomAuthorizeAttribute(AccountRoles roles)
        {
            _requiredRoles = roles;
        }

        protected override bool AuthorizeCore(HttpContextBase httpContext)
        {
            var user = httpContext.User as CustomPrincipal;
            return user != null && user.IsAuthorized && user.Roles.HasFlag(_requiredRoles);
        }

        protected override void HandleUnauthorizedRequest(AuthorizationContext filterContext)
        {
            if (!filterContext.HttpContext.Request.IsAjaxRequest())
            {
                base.HandleUnauthorizedRequest(filterContext);
                return;
            }

            bool signedIn = filterContext.HttpContext.User is CustomPrincipal;
            filterContext.HttpContext.Response.SuppressFormsAuthenticationRedirect = true;
            filterContext.Result = signedIn
                ? new HttpStatusCodeResult(HttpStatusCode.Forbidden, WCResources.Resource.IDS_Error_401_UnAuthorized_Request)
                : new HttpStatusCodeResult(HttpStatusCode.Unauthorized, WCResources.Resource.IDS_Error_401_Timeout);
        }
    }
}
