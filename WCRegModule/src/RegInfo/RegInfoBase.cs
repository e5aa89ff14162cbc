/*
 * Base type for registration info: it holds account and device limits and an optional validity
 * window. It answers limit, expiry and feature checks with permissive defaults that subclasses
 * override. RegInfoChooser serializes instances whole, so the public settable properties here make
 * up the stored format.
 */
using System;
using WCRegModule.Model;
using System.Data.Common;
using WCRegModule.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;

namespace WCRegModule.RegInfo
{
    internal abstract class RegInfoBase
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public long Accounts { get; set; }
        public long Devices { get; set; }
        public DateTime? ExpireTimeS { get; set; }
        public DateTime? ExpireTimeE { get; set; }

        public RegInfoBase()
        {
            this.Accounts = 0;
            this.Devices = 0;
            this.ExpireTimeE = this.ExpireTimeS = null;
            this.IsRegistered = this.IsModuleLoaded = false;
        }

        /// <summary>
        /// The base never reports unlimited, so the limit checks compare counts against the stored
        /// Accounts or Devices value as is.
        /// </summary>
        protected virtual bool IsNoLimit(long count)
        {
            return false;
        }

        public virtual long GetAccountLimit(out bool bUnlimited)
        {
            long limitCount = this.Accounts;
            bUnlimited = this.IsNoLimit(limitCount);
            // An unlimited result returns long.MaxValue, so a plain count comparison by the caller
            // never reaches it.
            if (bUnlimited) return long.MaxValue;
            return limitCount;
        }

        /*
         * Used on every WCC start
         */
        public virtual void ReloadRegInfo() { }

        /**
         * 刷新服务器ID, 如果不匹配就会失败...
         * 
         * @return
         *      true: 匹配
         *      false: 不匹配
         * 
         * 只有在有 StoreService 模块的情况下才有效...
         */
        public virtual bool SetCurrentServerGuid(string serverGuid) { return true; }

        public virtual bool IsPassCountCheck()
        {
            return true;
        }

        public virtual bool IsExpired()
        {
            // 没有有效期说明是永久的注册码
            if (this.ExpireTimeE == null || this.ExpireTimeS == null) return false;

            // Both bounds are inclusive and compared with local time from DateTime.Now; if only
            // one bound is set, the info is treated as never expiring.
            DateTime now = DateTime.Now;
            DateTime dtStart = this.ExpireTimeS.Value;
            DateTime dtEnd = this.ExpireTimeE.Value;
            bool bInDate = (dtStart <= now && now <= dtEnd);
            return !bInDate;
        }

        public virtual bool IsValidHardwareInfo()
        {
            return true;
        }

        public virtual bool IsEnabled()
        {
            return true;
        }

        #region for account

        public virtual bool IsExceedAccountLimit(long count)
        {
            long limitCount = this.Accounts;
            if (this.IsNoLimit(limitCount)) return false;
            // Reaching the limit counts as exceeding: with Accounts 5, a count of 5 returns true,
            // and with the default 0 any count does.
            return count >= limitCount;
        }
        #endregion // for account

        #region for device
        public virtual bool IsExceedDeviceLimit(long count)
        {
            long limitCount = this.Devices;
            if (this.IsNoLimit(limitCount)) return false;
            return count >= limitCount;
        }
        #endregion // for device

        #region for IsEnableClientAPI

        public virtual bool IsEnableClientAPI()
        {
            return false;
        }
        #endregion // for IsEnableClientAPI

        #region for hardware info

        public bool IsRegistered { get; set; }

        public bool IsModuleLoaded { get; set; }
        #endregion // for hardware info

        #region for version

        /// <summary>
        /// Subclasses must return a fixed string. RegInfoChooser uses it as the row's Version key
        /// and as the prefix of exported strings, so changing it leaves rows stored under the old
        /// value unfound by lookups.
        /// </summary>
        public virtual string GetVersion()
        {
            throw new NotImplementedException("MUST BE implemented on the sub-class");
        }
        #endregion // for version
    }
}
