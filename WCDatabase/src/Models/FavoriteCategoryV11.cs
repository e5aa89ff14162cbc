/*
 * Links an account to a category it has marked as a favorite, keyed by a sequential Guid set in
 * the constructor.
 */
using System;
using System.Security.Cryptography;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WCUtilSDK.Helpers;

using System.Data.Entity;

namespace WCDatabase.Models
{
    [Table("FavoriteCategory_v11")]
    public class FavoriteCategoryV11
    {
        [Key]
        public Guid Guid { get; set; }

        /// <summary>
        /// The unique index puts AccountGuid first (Order 0) and CategoryGuid second, so an account
        /// can mark a given category as a favorite only once.
        /// </summary>
        [ForeignKey("Category")]
        [Index("idx_account_favorite", IsUnique = true, Order = 1)]
        public Guid CategoryGuid { get; set; }
        public virtual ContactCategory Category { get; set; }

        [ForeignKey("Account")]
        [Index("idx_account_favorite", IsUnique = true, Order = 0)]
        public Guid AccountGuid { get; set; }
        public virtual Account Account { get; set; }

        public FavoriteCategoryV11()
        {
            Guid = SequentialGuid.NewGuid();
        }
    }
}
