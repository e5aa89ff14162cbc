using System.Web.Mvc;
using WorldCardCloud.Exceptions;
using WorldCardCloud.Helpers;

namespace WorldCardCloud.Custom
{
    /// <summary>
    /// Runs the server's registration (licence) check before the action. When it fails, the
    /// request is answered with the refusal page (Views/Authorize/NotSupport) naming the failed
    /// check, and the action does not run.
    /// </summary>
    public class RequireRegisterAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            try
            {
                WCCRegHelper.Current.CheckRegisterInformation();
            }
            catch (WCCServerException ex)
            {
                var result = new ViewResult { ViewName = "~/Views/Authorize/NotSupport.cshtml" };
                result.ViewBag.ErrorCode = ex.Code;
                result.ViewBag.Message = ex.Message;
                filterContext.Result = result;
            }
        }
    }
}
