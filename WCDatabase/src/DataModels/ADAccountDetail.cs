using System.Collections.Generic;

namespace WCDatabase.DataModels
{
    /// <summary>
    /// An AD user as the directory gives it.
    /// </summary>
    public class ADAccountDetail
    {
        public string sAMAccountName { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string DistinguishedName { get; set; }
        public string UserAccountControl { get; set; }

        /// <summary>
        /// Distinguished names of the account's groups.
        /// </summary>
        public List<string> MemberOf { get; set; }
        public string PrimaryGroupID { get; set; }

        public ADAccountDetail()
        {
            MemberOf = new List<string>();
        }
    }
}
