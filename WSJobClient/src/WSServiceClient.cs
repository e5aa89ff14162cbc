/*
 * Calls the service's api/server endpoints to register a server address and to exchange a hello,
 * logging any failure instead of throwing.
 */
using System;
using WSJobService.Model;

namespace WSJobClient
{
    public sealed class WSServiceClient : WSBaseClient
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// register server address for partner
        /// </summary>
        public bool RegisterServer(WSServerInfo request)
        {
            try
            {
                WSResult result = this.POST<WSServerInfo, WSResult>("api/server/register", request);
                // A non-success status leaves result null, so reading Success throws and the catch
                // returns false.
                return result.Success;
            }
            catch (Exception e)
            {
                log.Error("Failed to register server.", e);
                return false;
            }
        }

        /// <summary>
        /// say hello
        /// </summary>
        public string Hello()
        {
            try
            {
                // Returns an empty string when the call throws, but null on a non-success status,
                // since GET then yields default(string).
                string result = this.GET<string>("api/server/hello");
                return result;
            }
            catch (Exception e)
            {
                log.Error("Failed to say hello.", e);
                return "";
            }
        }
    }
}
