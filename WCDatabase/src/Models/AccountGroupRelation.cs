using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>
    /// Membership of an account in a group; the pair is the key, so an account is in a group at
    /// most once. Removing the account or the group removes the row.
    /// </summary>
    [Table("WCCAccountGroupMap")]
    public class AccountGroupRelation
    {
        [Key, Column(Order = 0)]
        [ForeignKey("Account")]
        public Guid AccountGuid { get; set; }
        public virtual Account Account { get; set; }

        [Key, Column(Order = 1)]
        [ForeignKey("Group")]
        public Guid GroupGuid { get; set; }
        public virtual AccountGroup Group { get; set; }

        public AccountGroupRelation()
        {
        }
    }
}
