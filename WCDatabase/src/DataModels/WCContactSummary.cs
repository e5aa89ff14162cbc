using System;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// One row of a contact list.
    /// </summary>
    public class WCContactSummary
    {
        public Guid Guid { get; set; }
        public string RowVersion { get; set; }
        public DateTime CreatedTimeUTC { get; set; }
        public DateTime ModifiedTimeUTC { get; set; }
        public string SHA1 { get; set; }

        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Name { get; set; }
        public string DisplayFirstLastName { get; set; }
        public string DisplayLastFirstName { get; set; }

        public string Company { get; set; }
        public string Department { get; set; }
        public string Job { get; set; }

        public string Address { get; set; }
        public string Url { get; set; }
        public string Email { get; set; }

        public string Phone { get; set; }
        public string Fax { get; set; }
        public string CellPhone { get; set; }

        public string Creator { get; set; }

        /// <summary>
        /// The category name as a path from the root, e.g. "\Sales".
        /// </summary>
        public string Category { get; set; }
        public Guid CategoryGuid { get; set; }
        public string Favorite { get; set; }
        public WCHasImageType HasImages { get; set; }

        /// <summary>
        /// The account's WCCPermissionType on the category, and its readable path (filled by
        /// ContactListRepository.FillContactPathPermissionInfo).
        /// </summary>
        public long PermissionType { get; set; }
        public string RelativePath { get; set; }
    }
}
