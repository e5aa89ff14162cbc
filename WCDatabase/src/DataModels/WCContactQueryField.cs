namespace WCDatabase.DataModels
{
    /// <summary>
    /// Words (separated by spaces) that must all be found in the field.
    /// </summary>
    public class WCContactQueryField
    {
        public WCContactQueryFieldType FieldType { get; set; }
        public string Value { get; set; }
    }
}
