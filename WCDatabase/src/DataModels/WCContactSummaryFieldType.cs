using System.Linq.Expressions;

namespace WCDatabase.DataModels
{
    /// <summary>WorldCard Enterprise Contact Summary Fields.
    /// </summary>
    /// <remarks>
    /// <para>The last event which has updated the contact only, not include CustomFields and Note.
    /// Note "Contact" means:
    /// 1. Contact text data
    /// 2. Contact but not include images.
    /// 10 to 19 for Name Display format.
    /// 20 to 29 for Name fields and Company fields.
    /// 30 to 39 for Company fields.
    /// 40 to 49 for text fields.
    /// 50 to 59 for phone like fields.
    /// </para>
    /// Note:"CreateTimeUTC" and "ModifiedTimeUTC", not include CommonField and Note.
    /// </remarks>
    public enum WCContactSummaryFieldType
    {
        Default = 0,                //GUID

        CreateTimeUTC = 1,
        ModifiedTimeUTC = 2,
        /// <summary>
        /// Declared out of numeric order. The number, not the position in the list, identifies each
        /// member.
        /// </summary>
        ContactOrImageModifiedTimeUTC = 6,
        Category = 3,                // the category that a contact belongs to
        Favorite = 4,               // {true | false}
        HasImages = 5,              // {true | false}, for CJK Cache

        FirstName = 10,
        LastName = 11,
        MiddleName = 12,
        DisplayName = 20,
        DisplayFirstLastName = 21,
        DisplayLastFirstName = 22,

        Company = 30,
        Department = 31,
        Job = 32,

        Email = 40,
        Url = 41,
        Address = 42,

        Phone = 50,
        Fax = 51,
        CellPhone = 52,

        /// <summary>
        /// Falls outside the documented decade groups, as Creator (70) does.
        /// </summary>
        PermissionType = 60,

        Creator = 70,

        // Other names of the same fields.
        CreatedTimeUTC = CreateTimeUTC,
        InsertTime = CreateTimeUTC,
        ModifiedTime = ModifiedTimeUTC,
    }
}
