using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    /// <summary>
    /// A group of accounts; group names are unique. System groups (such as Shared) cannot be
    /// renamed or removed.
    /// </summary>
    [Table("WCCAccountGroup")]
    public class AccountGroup
    {
        [Key]
        public Guid Guid { get; set; }

        [MaxLength(WCStringLength.Normal)]
        [Index(IsUnique = true)]
        public string GroupName { get; set; }

        public string Description { get; set; }

        public AccountGroupType GroupType { get; set; }

        /// <summary>
        /// The account that created the group; cleared when that account is removed.
        /// </summary>
        [Index]
        public Guid? CreatorGuid { get; set; }
        public virtual Account Creator { get; set; }

        public AccountGroup()
        {
            Guid = SequentialGuid.NewGuid();
            GroupType = AccountGroupType.Normal;
        }
    }

    public class DbConfAccountGroup : EntityTypeConfiguration<AccountGroup>
    {
        public DbConfAccountGroup()
        {
            this.HasOptional(g => g.Creator).WithMany().HasForeignKey(g => g.CreatorGuid).WillCascadeOnDelete(false);
        }
    }
}
