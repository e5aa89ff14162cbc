namespace WCDatabase.DataModels
{
    /// <summary>
    /// The index keys of one name part of a contact (see Models.ContactIndexing).
    /// </summary>
    public class WCContactIndexDataModel
    {
        public string English { get; set; }
        public string Stroke { get; set; }
        public string Zuyin { get; set; }
        public string Hanpin { get; set; }
        public string Japanese { get; set; }
        public string Korea { get; set; }
    }
}
