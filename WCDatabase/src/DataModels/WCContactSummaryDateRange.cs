using System;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// Both ends inclusive; on the created time when IsCreateTime, else on the modified time.
    /// </summary>
    public class WCContactSummaryDateRange
    {
        public bool IsCreateTime { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
