/*
 * Registers a server through the task database helper, reporting Done when it returns true and a
 * failed result with an empty message otherwise.
 */
using WSJobService.Model;

namespace WSJobService.Service.WebApi.Core
{
    internal sealed class TTServCore
    {
        public void RegisterServer(WSServerInfo request, WSResult result)
        {
            using (var db = new TTTaskDbContext())
            {
                var coord = new TTTaskDbHelper(db);
                bool ret = coord.RegisterServer(request);
                if (ret)
                {
                    result.Done("");
                }
                else
                {
                    result.Failed(WSJobRetCode.Error, "");
                }
            }
        }
    }
}
