/*
 * Grants a permission on a category to an account group. The unique index on GroupGuid and
 * CategoryGuid allows only one entry per group per category, so a second entry for the same pair
 * is rejected.
 */
using System;
using System.Security.Cryptography;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WCDatabase.Models
{
    [Table("WCCGroupPermission")]
    public class WCCGroupPermission
    {
        [Key]
        public long Id { get; set; }

        /// <summary>Group that the permission belongs to</summary>
        [ForeignKey("Group"), Index("idx_grp_permission", Order=0, IsUnique=true)]
        public Guid GroupGuid { get; set; }
        public virtual AccountGroup Group { get; set; }

        /// <summary>Category of the group permission</summary>
        [ForeignKey("Category"), Index("idx_grp_permission", Order=1, IsUnique=true)]
        public Guid CategoryGuid { get; set; }
        public virtual ContactCategory Category { get; set; }

        /// <summary>Permission on category</summary>
        public WCCPermissionType Permission { get; set; }
    }
}
