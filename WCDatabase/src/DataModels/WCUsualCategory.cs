using System;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// A category an account keeps at hand, with its name, path and contact count.
    /// </summary>
    public class WCUsualCategory
    {
        public Guid Guid { get; set; }
        public Guid AccountGuid { get; set; }
        public Guid CategoryGuid { get; set; }
        public string Name { get; set; }
        public DateTime CreateTimeUTC { get; set; }
        public long Count { get; set; }
        public string PublicCategoryPath { get; set; }
    }
}
