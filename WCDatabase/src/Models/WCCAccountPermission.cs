using System;
using System.Security.Cryptography;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    /// <summary>Account assigned permission</summary>
    [Table("WCCAccountPermission")]
    public class WCCAccountPermission
    {
        /// <summary>Id of account permission db entry</summary>
        [Key]
        public long Id { get; set; }

        /// <summary>Account object</summary>
        [ForeignKey("Account"), Index("idx_act_permission", IsUnique=true, Order=0)]
        public Guid AccountGuid { get; set; }
        /// <summary>
        /// Navigation property filled in from AccountGuid; the unique account and folder index
        /// allows one permission row per account for each folder.
        /// </summary>
        public virtual Account Account { get; set; }

        /// <summary>Category of the account permission</summary>
        [ForeignKey("Category"), Index("idx_act_permission", IsUnique=true, Order=1)]
        public Guid CategoryGuid { get; set; }
        public virtual ContactCategory Category { get; set; }

        /// <summary>Permission on category</summary>
        public WCCPermissionType Permission { get; set; }
    }
}
