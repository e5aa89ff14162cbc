namespace WCDatabase.DataModels
{
    /// <summary>
    /// Page (from 1) and PerPage are asked for; Total is set to the number of matching contacts.
    /// </summary>
    public class WCContactSummaryPageInfo
    {
        public int Page { get; set; }
        public int PerPage { get; set; }
        public int Total { get; set; }
    }
}
