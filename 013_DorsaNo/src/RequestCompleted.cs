using System;
using System.Collections.Generic;
using System.Web;

namespace DorsaNo
{
    /// <summary>
    /// Callbacks run when a request has been handled, in place of HttpContext.AddOnRequestCompleted,
    /// which Mono's System.Web lacks; Global.asax runs them at EndRequest.
    /// </summary>
    internal static class RequestCompleted
    {
        private const string Key = "DorsaNo_RequestCompleted";

        public static void Add(HttpContext context, Action<HttpContext> callback)
        {
            var callbacks = context.Items[Key] as List<Action<HttpContext>>;
            if (callbacks == null)
            {
                callbacks = new List<Action<HttpContext>>();
                context.Items[Key] = callbacks;
            }
            callbacks.Add(callback);
        }

        public static void Run(HttpContext context)
        {
            var callbacks = context.Items[Key] as List<Action<HttpContext>>;
            if (callbacks == null)
                return;

            context.Items.Remove(Key);
            foreach (var callback in callbacks)
                callback(context);
        }
    }
}
