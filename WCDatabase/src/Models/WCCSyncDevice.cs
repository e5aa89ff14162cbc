/*
 * Entity for a client device row in WCCSyncDeviceInfo, plus the fluent mapping that ties each
 * device to its account client-info rows. A new instance already has its key, creation time, empty
 * collection and Undefined type, so it can be added to the context without further setup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using WCDatabase.Common;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    [Table("WCCSyncDeviceInfo")]
    public class WCCSyncDevice
    {
        /// <summary>
        /// PK
        /// </summary>
        [Key]
        public Guid Guid { get; set; }

        /// <summary>
        /// 客户端设备的名称
        /// </summary>
        [MaxLength(256)]
        public string DeviceName { get; set; }

        /// <summary>
        /// 客户端设备的类型，如IPhone设备，IPad设备，Android设备等
        /// <remarks>default is Undefined</remarks>
        /// </summary>
        public WCDeviceType DeviceType { get; set; }

        public DateTime CreatedTimeUTC { get; set; }

        /// <summary>
        /// The client set managed by each account.
        /// </summary>
        public virtual ICollection<WCCAccountClientInfo> ClientInfoSet { get; set; }

        public WCCSyncDevice()
        {
            Guid = SequentialGuid.NewGuid();
            CreatedTimeUTC = DateTime.UtcNow;
            ClientInfoSet = new HashSet<WCCAccountClientInfo>();
            DeviceType = WCDeviceType.Undefined;
        }
    }

    public class DbConfSyncDevice : EntityTypeConfiguration<WCCSyncDevice>
    {
        public DbConfSyncDevice()
        {
            // One device has many client-info rows, and each row must point to a device through
            // DeviceGuid. Deleting a device also deletes its rows.
            this.HasMany(lt => lt.ClientInfoSet).WithRequired(rt => rt.Device).HasForeignKey(rt => rt.DeviceGuid).WillCascadeOnDelete(true);
        }
    }
}
