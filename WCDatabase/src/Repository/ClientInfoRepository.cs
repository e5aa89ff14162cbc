/*
 * Inserts or updates sync-device records and account-device records. Each method opens a
 * serializable transaction through the base repository and a fresh WCCDbContext, looks up a row,
 * and adds one if none exists. It then overwrites the fields that may change and saves. The two
 * methods share no state with each other.
 */
using System;
using System.Data.Entity;
using System.Transactions;
using WCDatabase.DataModels;
using WCDatabase.Models;
using System.Linq;
using WCUtilSDK.Helpers;

namespace WCDatabase.Repository
{
    /// <summary>
    /// 同步设备仓库
    /// </summary>
    public class ClientInfoRepository : Repository<WCCAccountClientInfo>
    {
        public ClientInfoRepository(DbContext db) : base(db)
        {
        }

        /// <summary>
        /// 插入或更新同步设备信息
        /// </summary>
        public void InsertOrUpdateDeviceInfo(WCDeviceInfoDataModel deviceInfo)
        {
            using (var transaction = BeginTransaction(IsolationLevel.Serializable))
            {
                using (var db = new WCCDbContext())
                {
                    // SingleOrDefault returns null when no row has this Guid and throws if more
                    // than one does, so device Guids are treated as unique.
                    var device = db.SyncDeviceInfoSet.SingleOrDefault(o => o.Guid.Equals(deviceInfo.ClientGuid));
                    if (device == null)
                    {
                        // DeviceType and CreatedTimeUTC are set only on creation, so a later call
                        // with a different DeviceType leaves the stored type unchanged.
                        device = new WCCSyncDevice()
                        {
                            Guid = deviceInfo.ClientGuid,
                            DeviceType = deviceInfo.DeviceType,
                            CreatedTimeUTC = DateTime.UtcNow
                        };
                        db.SyncDeviceInfoSet.Add(device);
                    }

                    // This runs for both new and existing rows, so the stored name always follows
                    // the latest call.
                    device.DeviceName = deviceInfo.DeviceName;
                    db.SaveChanges();
                    // This is reached only when SaveChanges returns without throwing.
                    transaction.Complete();
                }
            }


        }

        /// <summary>
        /// 插入或更新账户设备信息
        /// </summary>
        public void InsertOrUpdateAccountClientInfo(WCClientInfoDataModel clientInfo)
        {
            using (var transaction = BeginTransaction(IsolationLevel.Serializable))
            {
                using (var db = new WCCDbContext())
                {
                    // A row is matched by the pair of account and device Guids, not by its own
                    // Guid.
                    var accountClientInfo = db.AccountClientInfoSet.SingleOrDefault(o => o.AccountGuid.Equals(clientInfo.AccountGuid) && o.DeviceGuid.Equals(clientInfo.ClientGuid));
                    if (accountClientInfo == null)
                    {
                        accountClientInfo = new WCCAccountClientInfo()
                        {
                            Guid = SequentialGuid.NewGuid(),
                            AccountGuid = clientInfo.AccountGuid,
                            DeviceGuid = clientInfo.ClientGuid
                        };
                        db.AccountClientInfoSet.Add(accountClientInfo);
                    }

                    // ApplicationName and WillUploadCount are overwritten on every call, whether
                    // the row is new or existing.
                    accountClientInfo.ApplicationName = clientInfo.ApplicationName;
                    accountClientInfo.WillUploadCount = clientInfo.WillUploadCount;
                    db.SaveChanges();
                    transaction.Complete();
                }
            }
        }
    }
}
