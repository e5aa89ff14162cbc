/*
 * Action filter that replies 400 with the model-state errors when the bound model fails
 * validation, instead of running the action.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace DorsaNo {

    public class ValidateModelAttribute : ActionFilterAttribute {

        public override void OnActionExecuting(HttpActionContext actionContext) {
            if (!actionContext.ModelState.IsValid) {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.BadRequest, actionContext.ModelState);
            } else
                base.OnActionExecuting(actionContext);
        }
    }
}
