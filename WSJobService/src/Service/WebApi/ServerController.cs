/*
 * Exposes server endpoints under api/server: a GET hello check that always returns true and a POST
 * register call handed to TTServCore.
 */
using System.Net.Http;
using System.Web.Http;
using WSJobService.Model;

namespace WSJobService.Service.WebApi
{
    [RoutePrefix("api/server")]
    public class ServerController : ApiController
    {
        [HttpGet]
        [Route("hello")]
        public bool Hello()
        {
            return true;
        }

        [Route("register")]
        [HttpPost]
        public WSResult RegisterServer([FromBody] WSServerInfo serverInfo)
        {
            WSResult result = new WSResult();

            // A missing body or parameters rejected by IsValidParameters return
            // InvalidRequestParameter without touching the database; exceptions later become
            // failed results.
            if (serverInfo == null || !serverInfo.IsValidParameters())
            {
                result.Failed(WSJobRetCode.InvalidRequestParameter, "Invalid request parameter.");

                return result;
            }

            try
            {
                var core = new WebApi.Core.TTServCore();
                core.RegisterServer(serverInfo, result);
                
                return result;
            }
            catch (System.Exception ex)
            {
                result.Failed(ex);
                return result;
            }
        }
    }
}
