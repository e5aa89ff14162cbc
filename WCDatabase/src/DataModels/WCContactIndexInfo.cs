using WCDatabase.Models;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// Lists only the contacts whose IndexType name part has the key Index in the KeyType scheme.
    /// </summary>
    public class WCContactIndexInfo
    {
        public string Index { get; set; }
        public ContactIndexKeyType KeyType { get; set; }
        public ContactIndexingType IndexType { get; set; }
    }
}
