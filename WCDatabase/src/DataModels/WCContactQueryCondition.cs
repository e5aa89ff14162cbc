using System.Collections.Generic;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// A contact matches when all query fields match, or any of them when IsOr.
    /// </summary>
    public class WCContactQueryCondition
    {
        public bool IsOr { get; set; }
        public List<WCContactQueryField> QueryFields { get; set; }

        public WCContactQueryCondition()
        {
            QueryFields = new List<WCContactQueryField>();
        }
    }
}
