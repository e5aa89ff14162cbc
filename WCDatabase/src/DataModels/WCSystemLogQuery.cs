using System;
using WCDatabase.Models;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// Filters of the system log; a null filter is not applied.
    /// </summary>
    public class WCSystemLogQuery
    {
        public string AccountName { get; set; }
        public WCCSysLogActionType? ActionType { get; set; }
        public DateTime? FromUTC { get; set; }
        public DateTime? ToUTC { get; set; }
    }
}
