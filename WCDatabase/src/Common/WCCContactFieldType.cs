/*
 * Numbers the kinds of contact field, grouped by how often a person has them. The last three names
 * share values with Company, InstantMessage and CustomField, so a switch cannot list both
 * spellings as separate cases.
 */
namespace WCDatabase.Common
{
    public enum WCCContactFieldType
    {
        Undefined = 0,

        #region Person always has
        Name = 1,

        Company = 2,
        #endregion

        #region Person may have however, can use default value.

        Phone = 3,
        Email = 4,
        Url = 5,
        Address = 6,
        InstantMessage = 7,

        #endregion

        #region Person may have but, can not back default value.
        Date = 8,
        #endregion

        #region Person does not have much.

        Other = 9,
        #endregion

        Note = 10,

        Birthday = 11,

        CustomField = 100,

        // Names the web API (027) uses for the fields above.
        Organization = Company,
        IM = InstantMessage,
        Custom = CustomField
    }
}
