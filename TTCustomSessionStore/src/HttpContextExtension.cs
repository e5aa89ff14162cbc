using System;
using System.Collections.Generic;
using System.Web;

namespace TTCustomSessionStore
{
    /// <summary>
    /// Mono's System.Web has no HttpContext.AddOnRequestCompleted: callbacks are kept with the
    /// request and run by the application at the end of the request (Global.asax of 013 and 027,
    /// which save their sessions that way).
    /// </summary>
    public static class HttpContextExtension
    {
        private const string CallbacksKey = "TTCustomSessionStore.OnRequestCompleted";

        public static void OnRequestCompleted(this HttpContext context, Action<HttpContextBase> callback)
        {
            var callbacks = context.Items[CallbacksKey] as List<Action<HttpContextBase>>;
            if (callbacks == null)
            {
                callbacks = new List<Action<HttpContextBase>>();
                context.Items[CallbacksKey] = callbacks;
            }
            callbacks.Add(callback);
        }

        public static void RunRequestCompleted(this HttpContext context)
        {
            var callbacks = context.Items[CallbacksKey] as List<Action<HttpContextBase>>;
            if (callbacks == null) return;

            context.Items.Remove(CallbacksKey);
            var contextBase = new HttpContextWrapper(context);
            callbacks.ForEach(callback => callback(contextBase));
        }
    }
}
