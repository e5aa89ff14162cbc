/*
 * Records that an account uses a category; the constructor assigns a sequential Guid and stamps
 * the UTC creation time.
 */
using System;
using System.Security.Cryptography;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using System.Data.Entity;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    [Table("WCCUsualCategory")]
    public class UsualCategory
    {
        [Key]
        public Guid Guid { get; set; }

        /// <summary>
        /// AccountGuid and CategoryGuid form one unique index, so each account has at most one row
        /// per category, and adding the same pair again is rejected.
        /// </summary>
        [ForeignKey("Account")]
        [Index("idx_account_category_unique", Order=0, IsUnique=true)]
        public Guid AccountGuid { get; set; }
        public virtual Account Account { get; set; }

        [ForeignKey("Category")]
        [Index("idx_account_category_unique", Order=1, IsUnique=true)]
        public Guid CategoryGuid { get; set; }
        public virtual ContactCategory Category { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        public UsualCategory()
        {
            Guid = SequentialGuid.NewGuid();
            CreatedTimeUTC = DateTime.UtcNow;
        }
    }
}
