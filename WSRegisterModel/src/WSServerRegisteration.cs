using System;
using System.Collections.Generic;

namespace WSRegisterModel
{
    /// <summary>
    /// A server's registration as the registration side issues it for the WebAPI edition.
    /// </summary>
    public class WSServerRegisteration
    {
        public long Id { get; set; }
        public Guid Guid { get; set; }
        public string HostUrl { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public bool IsSignContract { get; set; }
        public DateTime? SignedDateTimeUTC { get; set; }
        public bool IsEnabled { get; set; }
        public long AccountLimit { get; set; }
        public DateTime? ServerBeginTimeUTC { get; set; }
        public DateTime? ServerEndTimeUTC { get; set; }
        public string Note { get; set; }
        public DateTime CreatedTimeUTC { get; set; }
        public DateTime ModifiedTimeUTC { get; set; }
        public HashSet<string> HardwareUniqueStrSet { get; set; }
    }

    /// <summary>
    /// Travels beside a registration: its hash, whether it answers a query, and when it was made.
    /// </summary>
    public class WSCheckCode
    {
        public string SHA { get; set; }
        public bool Query { get; set; }
        public DateTime Timestamp { get; set; }
    }
}
