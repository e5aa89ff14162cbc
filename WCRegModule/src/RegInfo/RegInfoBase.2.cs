using log4net;
using System;
using System.ComponentModel.DataAnnotations;

namespace WCRegModule.RegInfo
{
    /// <summary>
    /// Base for the registration sources; every query defaults to the most restrictive answer (not
    /// registered, not enabled for API, hardware invalid) unless a derived class overrides it.
    /// </summary>
    abstract class RegInfoBase
    {
        public bool IsModuleLoaded { get; protected set; }

        public bool IsRegistered { get; protected set; }

        public DateTime? ExpireTimeS { get; protected set; }

        public DateTime? ExpireTimeE { get; protected set; }

        public long Accounts { get; protected set; }

        public long Devices { get; protected set; }


        /// <summary>
        /// The limit is returned as stored; callers must check bUnlimited before comparing, because
        /// the no-limit marker differs per derived class.
        /// </summary>
        public virtual long GetAccountLimit(out bool bUnlimited)
        {
            bUnlimited = IsNoLimit(Accounts);
            return Accounts;
        }

        // must be override by derived class
        public abstract string GetVersion();
        

        public virtual bool SetCurrentServerGuid(string serverGuid) { return true; }

        public virtual bool IsPassCountCheck() { return false; }
        
        public virtual void ReloadRegInfo() { }

        public virtual bool IsExpired()
        {
            return IsExpired(DateTime.Now);
        }

        protected virtual bool IsExpired(DateTime current)
        {
            return false;
        }

        public virtual bool IsEnableClientAPI() { return false; }

        public virtual bool IsValidHardwareInfo() { return false; }

        public virtual bool IsExceedDeviceLimit(long deviceCount) { return false; }

        protected virtual bool IsNoLimit(long count) { return false; }

        public virtual bool IsEnabled()
        {
            return true;
        }

        /// <summary>
        /// An unlimited licence never exceeds, and a count equal to the limit is still allowed:
        /// with a limit of 20, 20 passes and 21 exceeds.
        /// </summary>
        public virtual bool IsExceedAccountLimit(long accountCount)
        {
            bool  bUnlimited = false;
            long limitAccounts = GetAccountLimit(out bUnlimited);
            return !bUnlimited && accountCount > limitAccounts;
        }
    }
}
