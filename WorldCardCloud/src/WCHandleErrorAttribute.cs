using System.Net;
using System.Web.Mvc;

namespace WorldCardCloud
{
    /// <summary>
    /// Exception filter of the actions called by page script: an AJAX request that throws gets
    /// status 500 and JSON { result = false, message } with the exception's message, which the
    /// script shows; other requests are handled as by HandleErrorAttribute (the Error view).
    /// </summary>
    public class WCHandleErrorAttribute : HandleErrorAttribute
    {
        public override void OnException(ExceptionContext filterContext)
        {
            if (filterContext.ExceptionHandled || !filterContext.HttpContext.Request.IsAjaxRequest())
            {
                base.OnException(filterContext);
                return;
            }

            filterContext.Result = new JsonResult
            {
                Data = new { result = false, message = filterContext.Exception.Message },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet
            };
            filterContext.ExceptionHandled = true;
            filterContext.HttpContext.Response.Clear();
            filterContext.HttpContext.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
            filterContext.HttpContext.Response.TrySkipIisCustomErrors = true;
        }
    }
}
