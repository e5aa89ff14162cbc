/*
 * Stores per-device client details for an account: a user-chosen device name, the application name
 * and an upload counter. The unique index on AccountGuid and DeviceGuid allows one row per account
 * per device.
 */
using System;
using System.Security.Cryptography;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using WCDatabase.Common;

namespace WCDatabase.Models
{
    [Table("WCCAccountClientInfo")]
    public class WCCAccountClientInfo
    {
        /// <summary>Account client info guid</summary>
        [Key]
        public Guid Guid { get; set; }

        /// <summary>Account</summary>
        [ForeignKey("Account"), Index("idx_account_device_unique", IsUnique=true, Order=0)]
        public Guid AccountGuid { get; set; }
        /// <summary>
        /// Account and Device are not virtual, so Entity Framework does not lazy-load them; they
        /// must be included in the query or loaded explicitly.
        /// </summary>
        public Account Account { get; set; }

        /// <summary>Device object</summary>
        [ForeignKey("Device"), Index("idx_account_device_unique", IsUnique=true, Order=1)]
        public Guid DeviceGuid { get; set; }
        public WCCSyncDevice Device { get; set; }

        /// <summary>User defined device name</summary>
        [MaxLength(256)]
        public string UserDefinedDeviceName { get; set; }

        /// <summary>Application name</summary>
        [MaxLength(256)]
        public string ApplicationName { get; set; }

        /// <summary>Counter of data that client can upstream</summary>
        public int WillUploadCount { get; set; }

        [MaxLength(1024)]
        public string JsonReversed { get; set; }
    }
}
