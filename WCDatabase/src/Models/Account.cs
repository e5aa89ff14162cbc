using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using GalreRix;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    /// <summary>
    /// A login of the system: a local account (HostType Normal) or one imported from an AD server.
    /// The name is unique per host type and AD server; the password is kept as a PBKDF2 hash.
    /// </summary>
    [Table("WCCAccount")]
    public class Account
    {
        [Key]
        public Guid Guid { get; set; }

        [MaxLength(WCStringLength.Normal)]
        [Index("idx_unique_account", IsUnique = true, Order = 0)]
        public string Name { get; set; }

        [Index("idx_unique_account", IsUnique = true, Order = 1)]
        public AccountType HostType { get; set; }

        [Index("idx_unique_account", IsUnique = true, Order = 2)]
        public Guid? ADServerGuid { get; set; }
        public virtual WCADServerInfo ADServer { get; set; }

        [MaxLength(WCStringLength.Normal)]
        public string DisplayName { get; set; }

        /// <summary>
        /// PBKDF2 hash of the password (salt;hash), see SetPassword.
        /// </summary>
        [MaxLength(WCStringLength.Normal * 2)]
        public string Password { get; set; }

        [MaxLength(WCStringLength.Normal)]
        public string Email { get; set; }

        public string Description { get; set; }

        public bool IsDisabled { get; set; }

        public bool ForceUpdate { get; set; }

        public Guid? MyRootCategoryGuid { get; set; }

        public AccountPermissionEnum AccountPermission { get; set; }

        public DateTime FavoriteLastModifiedTimeUTC { get; set; }

        public string Json { get; set; }

        [Timestamp]
        public byte[] db_row_version { get; set; }

        [NotMapped]
        public bool EnableFavorite
        {
            get { return AccountPermission.HasFlag(AccountPermissionEnum.FavoriteEnabled); }
            set { SetPermission(AccountPermissionEnum.FavoriteEnabled, value); }
        }

        [NotMapped]
        public bool EnableExport
        {
            get { return AccountPermission.HasFlag(AccountPermissionEnum.ExportEnabled); }
            set { SetPermission(AccountPermissionEnum.ExportEnabled, value); }
        }

        public Account()
        {
            Guid = SequentialGuid.NewGuid();
            HostType = AccountType.Normal;
            AccountPermission = AccountPermissionEnum.FavoriteEnabled;
            FavoriteLastModifiedTimeUTC = DateTime.UtcNow;
        }

        public Account(string name, string password)
            : this()
        {
            SetName(name);
            SetPassword(password, false);
        }

        /// <summary>
        /// The name is also the display name (an AD import sets its own display name after).
        /// </summary>
        public void SetName(string name)
        {
            Name = name;
            DisplayName = name;
        }

        public string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Stores the hash of the password. byUser is true when a user sets it (account updates)
        /// and false for initial passwords (seed, new account); both are stored the same way, and
        /// callers check the format first (AccountRepository.IsValidPassword).
        /// </summary>
        public void SetPassword(string password, bool byUser)
        {
            Password = PBKDF2Cipher.EncryptPlainText(password);
        }

        public bool IsPasswordEqualTo(string password)
        {
            return PBKDF2Cipher.IsTextEqual(password, Password);
        }

        private void SetPermission(AccountPermissionEnum flag, bool on)
        {
            AccountPermission = on ? (AccountPermission | flag) : (AccountPermission & ~flag);
        }
    }

    public class DbConfAccount : EntityTypeConfiguration<Account>
    {
        public DbConfAccount()
        {
            // Deleting an AD server does not delete its accounts.
            this.HasOptional(a => a.ADServer).WithMany(s => s.AccountSet).HasForeignKey(a => a.ADServerGuid).WillCascadeOnDelete(false);
        }
    }
}
