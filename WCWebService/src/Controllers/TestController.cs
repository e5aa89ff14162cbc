using System.Threading;
using System.Web.Http;

namespace WCWebService.Controllers
{
    /// <summary>Controller used to test undocumented API</summary>
    public abstract class TestController : ApiController
    {
        /// <summary> Sleeps the current thread for the specified number of seconds</summary>
        /// <param name="seconds">Number of seconds to wait</param>
        public string Timeout(int seconds)
        {
            // The seconds are multiplied into milliseconds as an int, so large values overflow,
            // for example 2,147,484 seconds.
            Thread.Sleep(seconds * 1000);

            return "OK";
        }
    }
}
