/*
 * Row in WCLockTable that names a lock and records when it expires. Because Name has a unique
 * index, saving a second row with the same name fails.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using WCUtilSDK.Helpers;

namespace WCDatabase.Models
{
    [Table("WCLockTable")]
    public class WCLock
    {
        /// <summary>
        /// PK
        /// </summary>
        [Key]
        public Guid Guid { get; set; }

        /// <summary>
        /// 锁的名称
        /// </summary>
        [MaxLength(64), Index(IsUnique = true)]
        public String Name { get; set; }

        /// <summary>
        /// 超时时间，最大30分钟
        /// </summary>
        public DateTime ExpireTimeUTC { get; set; }

        public WCLock()
            : this("global_lock", 30)
        {
        }
        /// <summary>
        /// Expiry is the current UTC time plus timeout_minutes. The parameterless form uses
        /// global_lock and 30.
        /// </summary>
        public WCLock(String name, int timeout_minutes)
        {
            Guid = SequentialGuid.NewGuid();
            Name = name;
            ExpireTimeUTC = DateTime.UtcNow.AddMinutes(timeout_minutes);
        }

        /// <summary>
        /// Counts from the current time, not from the old expiry: a value of 5 gives now plus five
        /// minutes, whatever was stored before.
        /// </summary>
        public void ResetExpireTimeUTC(int timeout_minutes)
        {
            ExpireTimeUTC = DateTime.UtcNow.AddMinutes(timeout_minutes);
        }
    }
}
