namespace WCDatabase.DataModels
{
    /// <summary>Contact query field types.
    /// </summary>
    public enum WCContactQueryFieldType
    {
        /// <summary>
        /// AllFields (0) searches every field. The other values each narrow the search to one
        /// field.
        /// </summary>
        AllFields = 0,
        Name = 1,
        Company = 2,
        Phone = 3,
        Email = 4,
        Address = 5,
        Url = 6,
        IM = 7,
        CustomField = 8,
        PublicNote = 9,
        Event = 10,

        // Other names of the same fields.
        FreeText = AllFields,
        Note = PublicNote,
    }
}
