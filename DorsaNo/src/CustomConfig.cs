/*
 * Adds an ApiKeyHandler to the Web API message handler pipeline.
 */
using System.Web.Http;
using DorsaNo.Handlers;

namespace DorsaNo
{
    static class CustomConfig
    {
        public static void Config(HttpConfiguration config)
        {
            config.MessageHandlers.Add(new ApiKeyHandler());
        }
    }
}
