/*
 * Carries the figures one administrator query returns: when it ran, the licence's start and end,
 * account usage, category and contact counts overall, this month and this week, and a database
 * usage text.
 */
using System;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// The server's licence period and usage figures for the administrator
    /// (DbInfoRepository.QueryAdminInformation). AccountLimit null means no limit.
    /// </summary>
    public class WCCServerInfo
    {
        public DateTime QueryTimestamp { get; set; }

        public DateTime? ServerFromTimeUTC { get; set; }
        public DateTime? ServerToTimeUTC { get; set; }

        public long? AccountLimit { get; set; }
        public int AccountUsed { get; set; }
        public int AccountDisabled { get; set; }

        public int CategoryCountTotal { get; set; }
        public int CategoryCountThisMonth { get; set; }
        public int CategoryCountThisWeek { get; set; }

        public int ContactCountTotal { get; set; }
        public int ContactCountThisMonth { get; set; }
        public int ContactCountThisWeek { get; set; }
        public int ContactCountRecycled { get; set; }

        /// <summary>
        /// Usage arrives as a ready-formatted string, not as a number.
        /// </summary>
        public string DatabaseUsage { get; set; }
    }
}
